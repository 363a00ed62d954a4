// Stand-in for the BzKovSoft object slicer plug-in: the dissector, which here cuts a mesh to the
// slab between its plane and the plane moved by a step along its normal, and closes the cuts.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BzKovSoft.ObjectSlicer
{
    public class BzMeshDataDissector
    {
        int[] _triangles;
        BzSliceColliderAdapter _adapter;
        Plane _plane;
        BzMeshData _sliceResultPos = new BzMeshData();

        /// <summary>
        /// Materials and configuration are not used. The mesh's triangles are read here, so a
        /// dissector can then slice on a worker thread.
        /// </summary>
        public BzMeshDataDissector(Mesh mesh, Plane plane, Material[] materials, BzSliceColliderAdapter adapter, object configuration)
        {
            _triangles = mesh.triangles;
            _adapter = adapter;
            _plane = plane;
        }

        public void UpdatePlane(Plane plane)
        {
            _plane = plane;
        }

        /// <summary>
        /// The last slice: the part of the mesh in the slab, closed, in world space.
        /// </summary>
        public BzMeshData SliceResultPos
        {
            get { return _sliceResultPos; }
        }

        /// <summary>
        /// Keeps the part of the closed mesh whose distance d to the plane has 0 &lt;= d &lt;= step:
        /// each triangle is clipped to the slab, and each cut face is capped by its loops (cut
        /// edges walked against the clipped faces' edges, so the caps face out of the slab). A
        /// point where an edge crosses a plane is computed the same way from both triangles of
        /// the edge, so the loops close and the result is watertight.
        /// </summary>
        public void Slice(float step)
        {
            Vector3[] p = _adapter.worldPositions;
            float[] d = new float[p.Length];
            for (int i = 0; i < p.Length; i++)
            {
                d[i] = _plane.GetDistanceToPoint(p[i]);
            }

            BzMeshData result = new BzMeshData();
            // Per cut face: entry point -> exit points of the cut edges (start -> end).
            Dictionary<Vector3, List<Vector3>> bottom = new Dictionary<Vector3, List<Vector3>>();
            Dictionary<Vector3, List<Vector3>> top = new Dictionary<Vector3, List<Vector3>>();
            List<Vector3> polygon = new List<Vector3>();
            for (int t = 0; t + 2 < _triangles.Length; t += 3)
            {
                polygon.Clear();
                Vector3? bottomIn = null, bottomOut = null, topIn = null, topOut = null;
                for (int e = 0; e < 3; e++)
                {
                    int u = _triangles[t + e], w = _triangles[t + (e + 1) % 3];
                    if (d[u] >= 0 && d[u] <= step)
                        polygon.Add(p[u]);
                    bool crossBottom = (d[u] >= 0) != (d[w] >= 0);
                    bool crossTop = (d[u] <= step) != (d[w] <= step);
                    Vector3 atBottom = crossBottom ? cross(p, d, d[u] >= 0 ? u : w, d[u] >= 0 ? w : u, 0) : Vector3.zero;
                    Vector3 atTop = crossTop ? cross(p, d, d[u] <= step ? u : w, d[u] <= step ? w : u, step) : Vector3.zero;
                    // Along the edge from u, the distance grows when d[w] > d[u]: 0 is met first.
                    if (crossBottom && (d[u] < d[w] || !crossTop))
                        polygon.Add(atBottom);
                    if (crossTop)
                        polygon.Add(atTop);
                    if (crossBottom && d[u] > d[w] && crossTop)
                        polygon.Add(atBottom);
                    if (crossBottom)
                    {
                        if (d[u] >= 0) bottomOut = atBottom; else bottomIn = atBottom;
                    }
                    if (crossTop)
                    {
                        if (d[u] <= step) topOut = atTop; else topIn = atTop;
                    }
                }
                for (int i = 1; i + 1 < polygon.Count; i++)
                {
                    result.add(polygon[0], polygon[i], polygon[i + 1]);
                }
                // The clipped face runs from the exit to the entry along the cut; the cap, back.
                link(bottom, bottomIn, bottomOut);
                link(top, topIn, topOut);
            }

            cap(bottom, _plane.normal, result);
            cap(top, _plane.normal, result);
            _sliceResultPos = result;
        }

        /// <summary>
        /// The point at distance level on the edge from inside vertex a to outside vertex b.
        /// </summary>
        static Vector3 cross(Vector3[] p, float[] d, int a, int b, float level)
        {
            return p[a] + (p[b] - p[a]) * ((d[a] - level) / (d[a] - d[b]));
        }

        static void link(Dictionary<Vector3, List<Vector3>> cut, Vector3? from, Vector3? to)
        {
            if (from == null || to == null || from.Value.Equals(to.Value))
                return;
            List<Vector3> ends;
            if (!cut.TryGetValue(from.Value, out ends))
            {
                ends = new List<Vector3>();
                cut[from.Value] = ends;
            }
            ends.Add(to.Value);
        }

        /// <summary>
        /// Walks the cut edges into loops and fills each loop by ear clipping, in the loop's own
        /// turn. A hole's loop turns the other way, so its fill takes its area off the outer one.
        /// </summary>
        static void cap(Dictionary<Vector3, List<Vector3>> cut, Vector3 normal, BzMeshData result)
        {
            Vector3 u = Vector3.Cross(normal, Mathf.Abs(normal.x) < 0.9f ? Vector3.right : Vector3.up).normalized;
            Vector3 v = Vector3.Cross(normal, u);
            foreach (Vector3 start in cut.Keys.ToList())
            {
                while (cut[start].Count > 0)
                {
                    List<Vector3> loop = new List<Vector3>();
                    Vector3 current = start;
                    List<Vector3> ends;
                    while (cut.TryGetValue(current, out ends) && ends.Count > 0)
                    {
                        loop.Add(current);
                        current = ends[ends.Count - 1];
                        ends.RemoveAt(ends.Count - 1);
                        if (current.Equals(start))
                            break;
                    }
                    if (!current.Equals(start))
                        loop.Add(current);
                    earClip(loop, u, v, result);
                }
            }
        }

        static void earClip(List<Vector3> loop, Vector3 u, Vector3 v, BzMeshData result)
        {
            int n = loop.Count;
            if (n < 3)
                return;
            Vector2[] q = loop.Select(p => new Vector2(Vector3.Dot(p, u), Vector3.Dot(p, v))).ToArray();
            float area = 0;
            for (int i = 0; i < n; i++)
            {
                area += turn(Vector2.zero, q[i], q[(i + 1) % n]);
            }
            if (area == 0)
                return;
            float sign = Mathf.Sign(area);
            int[] prev = new int[n], next = new int[n];
            for (int i = 0; i < n; i++)
            {
                prev[i] = (i + n - 1) % n;
                next[i] = (i + 1) % n;
            }

            int k = 0, left = n, tried = 0;
            while (left > 3)
            {
                int a = prev[k], c = next[k];
                bool ear = turn(q[a], q[k], q[c]) * sign > 0;
                // Only a reflex corner can lie in a convex corner's triangle.
                for (int j = next[c]; ear && j != a; j = next[j])
                {
                    ear = turn(q[prev[j]], q[j], q[next[j]]) * sign > 0 || q[j].Equals(q[a]) || q[j].Equals(q[k]) || q[j].Equals(q[c])
                        || !(turn(q[a], q[k], q[j]) * sign >= 0 && turn(q[k], q[c], q[j]) * sign >= 0 && turn(q[c], q[a], q[j]) * sign >= 0);
                }
                // After a whole round without an ear (rounding), the corner is cut anyway: the
                // fill's area still adds up to the loop's.
                if (ear || tried > left)
                {
                    result.add(loop[a], loop[k], loop[c]);
                    next[a] = c;
                    prev[c] = a;
                    left--;
                    tried = 0;
                    k = a;
                }
                else
                {
                    tried++;
                    k = c;
                }
            }
            result.add(loop[prev[k]], loop[k], loop[next[k]]);
        }

        // Twice the signed area of the triangle a, b, c.
        static float turn(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }
    }
}
