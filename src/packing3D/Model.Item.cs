using UnityEngine;

namespace packing3D
{
    public partial class Model
    {
        /// <summary>
        /// A mesh ready for the checks. Its trees are built about Pivot, the centre of the mesh's
        /// bounds, and placed by adding Translation; its triangles keep the mesh's positions, so
        /// they are placed by adding Translation - Pivot. Built, Translation is Pivot: the item
        /// stands where its mesh is.
        /// </summary>
        public class Item
        {
            public Vector3 Translation;
            public Vector3 Pivot;
            public Mesh Mesh;
            public Tree[] Trees;

            internal Item(Mesh mesh, Vector3 pivot, Tree[] trees)
            {
                Mesh = mesh;
                Pivot = pivot;
                Translation = pivot;
                Trees = trees;
            }
        }
    }
}
