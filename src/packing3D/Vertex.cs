using UnityEngine;

namespace packing3D
{
    /// <summary>
    /// A mesh vertex, shared by the triangles that use it.
    /// </summary>
    public class Vertex
    {
        public Vector3 Position;

        internal Vertex(Vector3 position)
        {
            Position = position;
        }
    }
}
