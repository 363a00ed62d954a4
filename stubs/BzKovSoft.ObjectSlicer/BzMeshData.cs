// Stand-in for the BzKovSoft object slicer plug-in: a slice's result mesh.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BzKovSoft.ObjectSlicer
{
    public class BzMeshData
    {
        List<Vector3> _vertices = new List<Vector3>();
        List<int> _triangles = new List<int>();
        Dictionary<Vector3, int> _index = new Dictionary<Vector3, int>();

        /// <summary>
        /// The mesh's vertices, each position once, and its triangles.
        /// </summary>
        public Tuple<Vector3[], int[]> GenerateMeshTuple()
        {
            return new Tuple<Vector3[], int[]>(_vertices.ToArray(), _triangles.ToArray());
        }

        // Adds the triangle a, b, c unless two of its corners are the same point.
        internal void add(Vector3 a, Vector3 b, Vector3 c)
        {
            if (a.Equals(b) || b.Equals(c) || c.Equals(a))
                return;
            _triangles.Add(indexOf(a));
            _triangles.Add(indexOf(b));
            _triangles.Add(indexOf(c));
        }

        int indexOf(Vector3 p)
        {
            int i;
            if (!_index.TryGetValue(p, out i))
            {
                i = _vertices.Count;
                _vertices.Add(p);
                _index[p] = i;
            }
            return i;
        }
    }
}
