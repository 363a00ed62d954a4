using System;
using System.Collections.Generic;
using UnityEngine;

namespace packing3D
{
    /// <summary>
    /// Bounding boxes of a set of triangles as an implicit binary heap: node k has children 2k+1
    /// and 2k+2, and a node whose first child index is past the end is a leaf. Every level is
    /// full, each leaf holds the box of its run of triangles, and each parent the union of its
    /// children.
    /// </summary>
    public class Tree
    {
        public List<Box> tree;

        public Box this[int k]
        {
            get { return tree[k]; }
        }

        /// <summary>
        /// At most the given number of levels, and no more leaves than triangles, so no leaf is
        /// empty. Each node's triangles are split at the median of their centres along the
        /// longest side of the centres' box. Leaf boxes are grown by margin on every side.
        /// </summary>
        internal Tree(List<Vector3[]> triangles, int levels, float margin)
        {
            int n = Math.Max(1, triangles.Count);
            int depth = 1;
            while (depth < levels && (1 << depth) <= n)
            {
                depth++;
            }

            tree = new List<Box>();
            for (int k = 0; k < (1 << depth) - 1; k++)
            {
                tree.Add(null);
            }

            List<Vector3[]> order = new List<Vector3[]>(triangles);
            build(0, order, 0, order.Count, margin);
        }

        Box build(int k, List<Vector3[]> triangles, int from, int to, float margin)
        {
            Box box = new Box();
            int left = 2 * k + 1;
            if (left >= tree.Count)
            {
                for (int i = from; i < to; i++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        box = box.ExtendForce(new Box(triangles[i][c], triangles[i][c]));
                    }
                }
                Vector3 grow = new Vector3(margin, margin, margin);
                box = new Box(box.Min - grow, box.Max + grow);
            }
            else
            {
                Box centres = new Box();
                for (int i = from; i < to; i++)
                {
                    Vector3 c = centre(triangles[i]);
                    centres = centres.ExtendForce(new Box(c, c));
                }
                Vector3 size = centres.Max - centres.Min;
                int axis = size.x >= size.y && size.x >= size.z ? 0 : (size.y >= size.z ? 1 : 2);
                triangles.Sort(from, to - from, Comparer<Vector3[]>.Create((a, b) => centre(a)[axis].CompareTo(centre(b)[axis])));

                int middle = from + (to - from) / 2;
                box = build(left, triangles, from, middle, margin).ExtendForce(build(left + 1, triangles, middle, to, margin));
            }
            tree[k] = box;
            return box;
        }

        static Vector3 centre(Vector3[] triangle)
        {
            return (triangle[0] + triangle[1] + triangle[2]) / 3f;
        }
    }
}
