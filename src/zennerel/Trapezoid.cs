/*
 * Stores four corner points, gives index access to them, and checks whether repeated coordinates
 * reduce the shape to a triangle.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace zennerel
{
	public class Trapezoid
	{
		public Point P1, P2, P3, P4;

		/// <summary>
		/// Indices 0 to 3 map to P1 through P4, and any other index returns a new Point.
		/// </summary>
		public Point P(int i) 
		{            
			if (i == 0) { return P1; }
			if (i == 1) { return P2; }
			if (i == 2) { return P3; }
			if (i == 3) { return P4; }
			return new Point();
		}

		public bool isTriangle(out Point[] triangle) {
            int uniqueP = 0;

            List<Point> verifyTriangleP = new List<Point>();
            HashSet<Vector3> verifyTriangleV = new HashSet<Vector3>();
            verifyTriangleV.Add(P1.Coord);
            // A point is kept only if its coordinate grows the set, so a corner that repeats an
            // earlier one is skipped.
            if (verifyTriangleV.Count > uniqueP) { uniqueP++; verifyTriangleP.Add(P1); }
            verifyTriangleV.Add(P2.Coord);
            if (verifyTriangleV.Count > uniqueP) { uniqueP++; verifyTriangleP.Add(P2); }
            verifyTriangleV.Add(P3.Coord);
            if (verifyTriangleV.Count > uniqueP) { uniqueP++; verifyTriangleP.Add(P3); }
            verifyTriangleV.Add(P4.Coord);
            if (verifyTriangleV.Count > uniqueP) { uniqueP++; verifyTriangleP.Add(P4); }

            triangle = verifyTriangleP.ToArray();
            // For example, if P2 equals P1, the set sizes run 1, 1, 2, 3, giving a triangle of P1,
            // P3, P4.
            if (verifyTriangleP.Count == 3) { return true; }
            
            return false;
        }

	}
}
