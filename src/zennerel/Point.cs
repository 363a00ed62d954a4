/*
 * Represents a mesh point, known by a vertex index or a set of edge indices, with a position and
 * an optional table of substitute positions keyed by source coordinate. addApprox fills that
 * table, and getApprox and getAllApproxAndCoord read it, falling back to Coord.
 * sortNearestNeighbor orders other points by their distance from this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace zennerel
{
    public class Point
    {
        public Vector3 Coord;
        public int VerticeIndex;
        public HashSet<int> EdgeIndex;

        public Dictionary<Vector3, bool> isAproximation;
        public Dictionary<Vector3, Vector3> unaproximedCoord;

        /// <summary>
        /// Selection sort by distance: each pass finds the remaining point closest to Coord,
        /// appends it and removes it, so ties keep the earlier entry and an empty list comes back
        /// empty. Example: points at distances 3, 1 and 2 come back ordered 1, 2, 3.
        /// </summary>
        public List<Point> sortNearestNeighbor(List<Point> n)
        {
            var ordered = new List<Point>();
            var narr = new List<Point>(n);

            while (ordered.Count < n.Count)
            {
                float dist = float.MaxValue;
                int ind = -1;
                for (int i = 0; i < narr.Count; i++)
                {
                    var newdist = Vector3.Distance(Coord, narr[i].Coord);
                    if (newdist < dist)
                    {
                        dist = newdist;
                        ind = i;
                    }
                }
                ordered.Add(narr[ind]);
                narr.RemoveAt(ind);
            }
            return ordered;
        }

        /// <summary>
        /// Any key present in isAproximation selects its stored coordinate, whatever its bool
        /// value; unknown keys, or a point without approximations, return Coord.
        /// </summary>
        public Vector3 getApprox(Vector3 from)
        {
            bool v = false;
            if (isAproximation != null && isAproximation.TryGetValue(from, out v))
                return unaproximedCoord[from];
            return Coord;
        }


        public HashSet<Vector3> getAllApproxAndCoord()
        {
            HashSet<Vector3> U;
            if (unaproximedCoord != null)
            {
                U = new HashSet<Vector3>(unaproximedCoord.Values.ToList());
                U.Add(Coord);
            }
            else
            {
                U = new HashSet<Vector3>(new Vector3[] { Coord });
            }
            return U;
        }

        /// <summary>
        /// Both dictionaries are created together, so a non-null isAproximation means
        /// unaproximedCoord exists, which getApprox relies on.
        /// </summary>
        public void addApprox(Vector3 from, Vector3 to)
        {
            if (isAproximation == null)
            {
                isAproximation = new Dictionary<Vector3, bool>();
                unaproximedCoord = new Dictionary<Vector3, Vector3>();
            }
            isAproximation[from] = true;
            unaproximedCoord[from] = to;
        }

        public bool Equals(Point other)
        {
            // A point with a vertex index other than -1 equals only a point with the same index;
            // otherwise, edge sets where either contains the other, or identical coordinates, are
            // enough.
            if (VerticeIndex != -1)
                return VerticeIndex == other.VerticeIndex;

            var point_edge =
                EdgeIndex != null && other.EdgeIndex != null &&
                (EdgeIndex.IsSubsetOf(other.EdgeIndex) || other.EdgeIndex.IsSubsetOf(EdgeIndex));
            var point_coord = Coord == other.Coord;
            return point_edge || point_coord;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Point)obj);
        }
    }
}
