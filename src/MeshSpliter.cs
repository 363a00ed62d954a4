using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using zennerel;

namespace MeshSpliter
{
    /// <summary>
    /// A cutting plane through a point; the normal points to the side that is cut away.
    /// </summary>
    public class Plane
    {
        public Vector3 point;
        public Vector3 normal;

        public Plane(Vector3 point, Vector3 normal)
        {
            this.point = point;
            this.normal = normal.normalized;
        }

        /// <summary>
        /// Signed distance: above 0 on the side the normal points to.
        /// </summary>
        public float distance(Vector3 v)
        {
            return Vector3.Dot(v - point, normal);
        }
    }

    /// <summary>
    /// Cuts a triangle mesh with a plane and keeps the part on the side the normal points away from.
    /// The kept part is welded: each position is one vertex, cut points included.
    /// </summary>
    public class Spliter
    {
        private Vector3[] _vertices;
        private int[] _triangles;
        private Plane _plane;

        private List<Vector3> _keptVertices;
        private List<int> _keptTriangles;
        private Dictionary<Vector3, int> _index;
        // Kept vertices lying on the plane: cut points and vertices the plane goes through.
        private HashSet<int> _onPlane;

        public Spliter(Vector3[] vertices, int[] triangles)
        {
            this._vertices = vertices;
            this._triangles = triangles;
        }

        public void UpdatePlane(Plane plane)
        {
            this._plane = plane;
        }

        /// <summary>
        /// Keeps the triangles on the kept side (a vertex on the plane counts as kept), drops those on
        /// the other side, and clips the ones that cross the plane to their kept part, winding kept.
        /// </summary>
        public void Split()
        {
            _keptVertices = new List<Vector3>();
            _keptTriangles = new List<int>();
            _index = new Dictionary<Vector3, int>();
            _onPlane = new HashSet<int>();

            List<Vector3> poly = new List<Vector3>();
            List<bool> polyOnPlane = new List<bool>();
            float[] d = new float[3];
            for (int t = 0; t + 2 < _triangles.Length; t += 3)
            {
                poly.Clear();
                polyOnPlane.Clear();
                for (int k = 0; k < 3; k++)
                {
                    d[k] = _plane.distance(_vertices[_triangles[t + k]]);
                }
                for (int k = 0; k < 3; k++)
                {
                    int n = (k + 1) % 3;
                    Vector3 a = _vertices[_triangles[t + k]];
                    Vector3 b = _vertices[_triangles[t + n]];
                    if (d[k] <= 0)
                    {
                        poly.Add(a);
                        polyOnPlane.Add(d[k] == 0);
                    }
                    // The cut point is always computed from the kept end, so the two triangles that
                    // share the edge get the very same position.
                    if (d[k] < 0 && d[n] > 0)
                    {
                        poly.Add(a + (b - a) * (d[k] / (d[k] - d[n])));
                        polyOnPlane.Add(true);
                    }
                    else if (d[k] > 0 && d[n] < 0)
                    {
                        poly.Add(b + (a - b) * (d[n] / (d[n] - d[k])));
                        polyOnPlane.Add(true);
                    }
                }
                // The clipped part is convex (a triangle or a quad): a fan from its first corner.
                for (int i = 1; i + 1 < poly.Count; i++)
                {
                    int i0 = weld(poly[0], polyOnPlane[0]);
                    int i1 = weld(poly[i], polyOnPlane[i]);
                    int i2 = weld(poly[i + 1], polyOnPlane[i + 1]);
                    if (i0 != i1 && i1 != i2 && i2 != i0)
                    {
                        _keptTriangles.AddRange(new int[] { i0, i1, i2 });
                    }
                }
            }
        }

        private int weld(Vector3 v, bool onPlane)
        {
            int index;
            if (!_index.TryGetValue(v, out index))
            {
                index = _keptVertices.Count;
                _index[v] = index;
                _keptVertices.Add(v);
            }
            if (onPlane)
            {
                _onPlane.Add(index);
            }
            return index;
        }

        /// <summary>
        /// The kept part: its vertices (each position once) and its triangles.
        /// </summary>
        public Tuple<Vector3[], int[]> getMesh()
        {
            return new Tuple<Vector3[], int[]>(_keptVertices.ToArray(), _keptTriangles.ToArray());
        }

        /// <summary>
        /// Position → index in getMesh's vertices.
        /// </summary>
        public Dictionary<Vector3, int> getMeshAsVector3Reference()
        {
            return new Dictionary<Vector3, int>(_index);
        }

        /// <summary>
        /// The cut's loops: the kept triangles' sides on the plane that no other kept triangle
        /// shares, chained in the triangles' winding. Each loop is an array of vertex indices walked as
        /// consecutive pairs; a closed loop ends with its first index again.
        /// </summary>
        public List<int[]> sortBorders()
        {
            Dictionary<Edge, int> uses = new Dictionary<Edge, int>();
            for (int t = 0; t < _keptTriangles.Count; t += 3)
            {
                for (int k = 0; k < 3; k++)
                {
                    Edge e = new Edge(_keptTriangles[t + k], _keptTriangles[t + (k + 1) % 3]);
                    int count;
                    uses.TryGetValue(e, out count);
                    uses[e] = count + 1;
                }
            }

            Dictionary<int, List<int>> next = new Dictionary<int, List<int>>();
            HashSet<int> hasPrevious = new HashSet<int>();
            for (int t = 0; t < _keptTriangles.Count; t += 3)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = _keptTriangles[t + k];
                    int b = _keptTriangles[t + (k + 1) % 3];
                    if (uses[new Edge(a, b)] == 1 && _onPlane.Contains(a) && _onPlane.Contains(b))
                    {
                        if (!next.ContainsKey(a))
                        {
                            next[a] = new List<int>();
                        }
                        next[a].Add(b);
                        hasPrevious.Add(b);
                    }
                }
            }

            // Open chains (an open mesh) start where no side comes in; closed loops anywhere.
            List<int[]> borders = new List<int[]>();
            foreach (int start in next.Keys.OrderBy(k => hasPrevious.Contains(k)).ToList())
            {
                while (next[start].Count > 0)
                {
                    List<int> loop = new List<int>() { start };
                    int current = start;
                    List<int> outgoing;
                    while (next.TryGetValue(current, out outgoing) && outgoing.Count > 0)
                    {
                        current = outgoing[outgoing.Count - 1];
                        outgoing.RemoveAt(outgoing.Count - 1);
                        loop.Add(current);
                        if (current == start)
                        {
                            break;
                        }
                    }
                    borders.Add(loop.ToArray());
                }
            }
            return borders;
        }
    }
}
