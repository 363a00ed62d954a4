// Stand-in for the BzKovSoft object slicer plug-in: the adapter that places a mesh's vertices in the world.
using UnityEngine;

namespace BzKovSoft.ObjectSlicer
{
    public class BzSliceColliderAdapter
    {
        // The vertices in world space, in the mesh's order; read by the dissectors of every thread.
        internal readonly Vector3[] worldPositions;

        public BzSliceColliderAdapter(Vector3[] vertices, Matrix4x4 localToWorld)
        {
            worldPositions = new Vector3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                worldPositions[i] = localToWorld.MultiplyPoint3x4(vertices[i]);
            }
        }
    }
}
