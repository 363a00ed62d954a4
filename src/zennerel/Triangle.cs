/*
 * Represents a mesh triangle by three vertex indices with their coordinates, its three edges, and
 * an index set used for membership tests. Equality and hashing ignore vertex order, so triangles
 * can be gathered in hash sets. toConnectedTriangle relies on this to turn a flat index array and
 * a vertex array into a map from each edge to the triangles that contain it. increment shifts
 * every index by an offset, and opposite and containEdge answer adjacency questions about an Edge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace zennerel
{
    public class Triangle
    {
        public readonly int P1;
        public readonly int P2;
        public readonly int P3;

        private HashSet<int> hsPoints;

        public Vector3 Coord1;
        public Vector3 Coord2;
        public Vector3 Coord3;

        public Edge e1;
        public Edge e2;
        public Edge e3;

        public Vector3 normal;

        /// <summary>
        /// Edges follow the winding order P1-P2, P2-P3, P3-P1 but carry no coordinates here;
        /// increment and toConnectedTriangle set coordinates on their own Edge objects.
        /// </summary>
        public Triangle(int p1, int p2, int p3)
        {
            P1 = p1;
            P2 = p2;
            P3 = p3;
            hsPoints = new HashSet<int>();
            hsPoints.Add(P1);
            hsPoints.Add(P2);
            hsPoints.Add(P3);
            e1 = new Edge(P1, P2);
            e2 = new Edge(P2, P3);
            e3 = new Edge(P3, P1);
        }
        public static Triangle empty()
        {
            return new Triangle(-1, -1, -1);
        }

        /// <summary>
        /// Sorting both index triples makes the comparison order-independent: (3,1,2) and (2,3,1)
        /// both become 1,2,3 and compare equal.
        /// </summary>
        public bool Equals(Triangle other)
        {
            var a = new List<int>();
            a.Add(P1); a.Add(P2); a.Add(P3);
            a.Sort();

            var b = new List<int>();
            b.Add(other.P1); b.Add(other.P2); b.Add(other.P3);
            b.Sort();


            if (b[0].Equals(a[0]))
                if (b[1].Equals(a[1]))
                    return b[2].Equals(a[2]);
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Triangle)obj);
        }

        /// <summary>
        /// XOR over the sorted indices agrees with Equals, because equal triangles hold the same
        /// three values; unequal triangles may still share a hash, as (1,2,3) and (1,4,5) both give
        /// 0.
        /// </summary>
        public override int GetHashCode()
        {
            var a = new List<int>();
            a.Add(P1); a.Add(P2); a.Add(P3);
            a.Sort();
            return a[0].GetHashCode() ^ a[1].GetHashCode() ^ a[2].GetHashCode();
        }
        public static bool operator ==(Triangle left, Triangle right)
        {
            // The cast to object sends the call through the override above, which returns false
            // for a null right side.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals((object)right);
        }

        public static bool operator !=(Triangle left, Triangle right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns a copy with every index moved by i, e.g. i=10 turns (0,1,2) into (10,11,12),
        /// while the corner coordinates stay the same. The initializer replaces the edges the
        /// constructor built, so the new edges keep the coordinates of the current ones.
        /// </summary>
        public Triangle increment(int i)
        {
            return new Triangle(P1 + i, P2 + i, P3 + i)
            {
                hsPoints = new HashSet<int>() { P1 + i, P2 + i, P3 + i },
                Coord1 = Coord1,
                Coord2 = Coord2,
                Coord3 = Coord3,
                e1 = new Edge(e1.P1 + i, e1.P2 + i, e1.Coord1, e1.Coord2),
                e2 = new Edge(e2.P1 + i, e2.P2 + i, e2.Coord1, e2.Coord2),
                e3 = new Edge(e3.P1 + i, e3.P2 + i, e3.Coord1, e3.Coord2)
            };
        }


        public GameObject draw(string color, float width, string name = "tirangle")
        {

            return Drawer.create_ligne(new Vector3[] { Coord1, Coord2, Coord3 }, color, name, width, true);
        }

        /// <summary>
        /// Returns the first corner not on e, checked in P1, P2, P3 order; the result is -1 when
        /// every corner lies on the edge, as in a triangle with repeated indices.
        /// </summary>
        public int opposite(Edge e)
        {
            var edgeEnds = new HashSet<int>();
            edgeEnds.Add(e.P1); edgeEnds.Add(e.P2);

            if (!edgeEnds.Contains(P1))
                return P1;
            if (!edgeEnds.Contains(P2))
                return P2;
            if (!edgeEnds.Contains(P3))
                return P3;

            return -1;
        }

        /// <summary>
        /// Tested through hsPoints, so the edge's direction does not matter.
        /// </summary>
        public bool containEdge(Edge e)
        {
            return hsPoints.Contains(e.P1) && hsPoints.Contains(e.P2);
        }


        public static Dictionary<Edge, HashSet<Triangle>> toConnectedTriangle(int[] triangleArray, Vector3[] vertices)
        {
            var edgeTriangles = new Dictionary<Edge, HashSet<Triangle>>();

            // Each group of three consecutive entries is one triangle, and its corner positions
            // are looked up in vertices.
            for (int i = 0; i < triangleArray.Length; i += 3)
            {
                int index1 = triangleArray[i];
                int index2 = triangleArray[i + 1];
                int index3 = triangleArray[i + 2];



                Vector3 p1 = vertices[index1];
                Vector3 p2 = vertices[index2];
                Vector3 p3 = vertices[index3];


                // This centroid, (p1+p2+p3)/3, is what the normal field receives.
                var center = (p1 + p2 + p3) / 3.0f;
                Triangle tri = new Triangle(index1, index2, index3);
                {
                    tri.Coord1 = p1;
                    tri.Coord2 = p2;
                    tri.Coord3 = p3;
                    tri.normal = center;
                }

                Edge e1 = new Edge(index1, index2);
                {
                    e1.Coord1 = p1;
                    e1.Coord2 = p2;
                }
                Edge e2 = new Edge(index2, index3);
                {
                    e2.Coord1 = p2;
                    e2.Coord2 = p3;
                }
                Edge e3 = new Edge(index3, index1);
                {
                    e3.Coord1 = p3;
                    e3.Coord2 = p1;
                }

                // An edge's set is created the first time that edge appears, so an edge shared by
                // two triangles ends up holding both; which edges count as the same key depends on
                // Edge's equality.
                if (!edgeTriangles.ContainsKey(e1))
                    edgeTriangles[e1] = new HashSet<Triangle>();
                if (!edgeTriangles.ContainsKey(e2))
                    edgeTriangles[e2] = new HashSet<Triangle>();
                if (!edgeTriangles.ContainsKey(e3))
                    edgeTriangles[e3] = new HashSet<Triangle>();
                edgeTriangles[e1].Add(tri);
                edgeTriangles[e2].Add(tri);
                edgeTriangles[e3].Add(tri);
            }
            return edgeTriangles;
        }


    }
}
