// Stand-in for the Unity engine: Mesh, MeshFilter, Renderer/MeshRenderer, Material, colliders and
// Physics.RaycastAll (a ray against the MeshColliders' triangles in world space).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        int[] _triangles = new int[0];
        Vector3[] _normals = new Vector3[0];
        Color[] _colors = new Color[0];
        public IndexFormat indexFormat = IndexFormat.UInt16;
        public Bounds bounds;

        // The getters return copies, as Unity's do.
        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }
        public int[] triangles
        {
            get { return (int[])_triangles.Clone(); }
            set
            {
                if (value.Any(i => i < 0 || i >= _vertices.Length)) throw new ArgumentException("Mesh.triangles: an index is out of the vertices' range");
                if (indexFormat == IndexFormat.UInt16 && _vertices.Length > 65535) throw new ArgumentException("Mesh.triangles: more than 65535 vertices need IndexFormat.UInt32");
                _triangles = (int[])value.Clone();
            }
        }
        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])value.Clone(); } }
        public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = (Color[])value.Clone(); } }
        public int vertexCount { get { return _vertices.Length; } }

        /// <summary>Each vertex's normal: the normalised sum of the normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                Vector3 a = _vertices[_triangles[i]], b = _vertices[_triangles[i + 1]], c = _vertices[_triangles[i + 2]];
                Vector3 f = Vector3.Cross(b - a, c - a).normalized;
                n[_triangles[i]] += f; n[_triangles[i + 1]] += f; n[_triangles[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }
        /// <summary>
        /// An empty body: unlike Unity, which computes the mesh's tangents from its normals and
        /// UVs, this stub leaves the mesh unchanged.
        /// </summary>
        public void RecalculateTangents() { }
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) / 2, max - min);
        }

        internal Mesh Copy()
        {
            var m = (Mesh)MemberwiseClone();
            m.name = name;
            return m;
        }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;
        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
        /// <summary>
        /// In this stub mesh gives the same instance as sharedMesh. In Unity, reading
        /// MeshFilter.mesh makes a copy of the shared mesh on first access and assigns it to this
        /// filter alone.
        /// </summary>
        public Mesh mesh { get { return _mesh; } set { _mesh = value; } }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; color = source.color; foreach (var p in source.values) values[p.Key] = p.Value; }
        public void SetVector(string key, Vector4 v) { values[key] = v; }
    }

    public partial class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>
        /// A plain field here. In Unity, reading Renderer.material instantiates a copy of the
        /// shared material for this renderer.
        /// </summary>
        public Material material;
        public Bounds bounds
        {
            get
            {
                Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Matrix4x4 w = transform.localToWorldMatrix;
                Bounds b = new Bounds(w.MultiplyPoint3x4(m.bounds.center), Vector3.zero);
                Vector3 mn = m.bounds.min, mx = m.bounds.max;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(w.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class MeshCollider : Collider
    {
        Mesh _mesh;
        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
        internal override void Activated() { if (_mesh == null) _mesh = GetComponent<MeshFilter>()?.sharedMesh; }
        internal override void OnCloned(Component from) { _mesh = ((MeshCollider)from)._mesh; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        /// <summary>Every hit of the ray on an active MeshCollider's triangles, one per collider (the nearest), nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity)
        {
            var hits = new List<RaycastHit>();
            foreach (GameObject g in Engine.AllObjects())
            {
                if (!g.activeInHierarchy) continue;
                foreach (MeshCollider c in g.GetComponents<MeshCollider>())
                {
                    if (!c.enabled || c.sharedMesh == null) continue;
                    float best = float.PositiveInfinity;
                    Vector3[] v = c.sharedMesh.vertices;
                    int[] t = c.sharedMesh.triangles;
                    Matrix4x4 w = c.transform.localToWorldMatrix;
                    for (int i = 0; i + 2 < t.Length; i += 3)
                    {
                        float d = Intersect(ray, w.MultiplyPoint3x4(v[t[i]]), w.MultiplyPoint3x4(v[t[i + 1]]), w.MultiplyPoint3x4(v[t[i + 2]]));
                        if (d < best) best = d;
                    }
                    if (best <= maxDistance && best < float.PositiveInfinity) hits.Add(new RaycastHit { collider = c, distance = best, point = ray.GetPoint(best) });
                }
            }
            // Sorting by distance is this stub's own choice: Unity documents the order of the
            // results of RaycastAll as undefined.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>Distance along the ray to the triangle (both faces), or infinity.</summary>
        static float Intersect(Ray r, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(r.direction, e2);
            float det = Vector3.Dot(e1, p);
            // Only the absolute value of det is checked, so a triangle is hit from either side.
            // Unity by default (Physics.queriesHitBackfaces false) reports no hits on the back
            // faces of a mesh collider.
            if (Mathf.Abs(det) < 1e-9f) return float.PositiveInfinity;
            Vector3 s = r.origin - a;
            float u = Vector3.Dot(s, p) / det;
            if (u < 0 || u > 1) return float.PositiveInfinity;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(r.direction, q) / det;
            if (v < 0 || u + v > 1) return float.PositiveInfinity;
            float d = Vector3.Dot(e2, q) / det;
            return d >= 0 ? d : float.PositiveInfinity;
        }
    }
}
