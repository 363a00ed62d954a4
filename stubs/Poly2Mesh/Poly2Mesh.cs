// Stand-in for the Poly2Mesh plug-in: triangulates a polygon with holes (ear clipping, each hole
// bridged to the outline first). It takes the project's zennerel.Point, so it compiles with src/.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using mattatz.Triangulation2DSystem;
using zennerel;

public static class Poly2Mesh
{
    /// <summary>An outline and its holes; each Point's Coord.x and Coord.y are its plane coordinates.</summary>
    public class Polygon
    {
        public List<Point> outside = new List<Point>();
        public List<List<Point>> holes = new List<List<Point>>();
    }

    /// <summary>
    /// Item1: the vertices (the outline's points, then each hole's, in the mesh's axes (x, 0, z));
    /// Item2: the triangles; Item3: per vertex, the VerticeIndex of the Point it came from. No
    /// vertex is created, so no entry is -1.
    /// </summary>
    public static Tuple<Vector3[], int[], int[]> build(Polygon polygon)
    {
        List<Vector2> p = new List<Vector2>();
        List<int> map = new List<int>();
        List<int> ring = Add(polygon.outside, p, map, true);
        List<List<int>> holes = polygon.holes.Select(h => Add(h, p, map, false)).ToList();
        foreach (List<int> hole in holes.OrderByDescending(h => h.Max(i => p[i].x)))
        {
            ring = Bridge(ring, hole, p);
        }
        int[] triangles = Clip(ring, p);
        return new Tuple<Vector3[], int[], int[]>(p.Select(v => new Vector3(v.x, 0, v.y)).ToArray(), triangles, map.ToArray());
    }

    // Adds the points and returns their indices, counter-clockwise for the outline, clockwise for a hole.
    static List<int> Add(List<Point> points, List<Vector2> p, List<int> map, bool ccw)
    {
        List<int> ring = Enumerable.Range(p.Count, points.Count).ToList();
        p.AddRange(points.Select(q => new Vector2(q.Coord.x, q.Coord.y)));
        map.AddRange(points.Select(q => q.VerticeIndex));
        float area = 0;
        for (int i = 0; i < ring.Count; i++) area += Cross(Vector2.zero, p[ring[i]], p[ring[(i + 1) % ring.Count]]);
        if ((area > 0) != ccw) ring.Reverse();
        return ring;
    }

    static float Cross(Vector2 o, Vector2 a, Vector2 b) { return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x); }

    // Joins the hole to the ring at the nearest ring vertex that its rightmost vertex sees: the ring
    // goes to the hole, round it and back.
    static List<int> Bridge(List<int> ring, List<int> hole, List<Vector2> p)
    {
        int m = hole.IndexOf(hole.OrderByDescending(i => p[i].x).First());
        Vector2 M = p[hole[m]];
        int best = -1;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < ring.Count; i++)
        {
            Vector2 V = p[ring[i]];
            float distance = (V - M).sqrMagnitude;
            if (V.x < M.x || distance >= bestDistance || V == M) continue;
            if (!LocallyInside(p[ring[(i + ring.Count - 1) % ring.Count]], V, p[ring[(i + 1) % ring.Count]], M)) continue;
            if (Blocked(M, V, ring, p) || Blocked(M, V, hole, p)) continue;
            best = i;
            bestDistance = distance;
        }
        if (best == -1) return ring;
        List<int> res = ring.Take(best + 1).ToList();
        for (int k = 0; k <= hole.Count; k++) res.Add(hole[(m + k) % hole.Count]);
        res.Add(ring[best]);
        res.AddRange(ring.Skip(best + 1));
        return res;
    }

    // True when the direction from vertex b to q starts inside the ring's angle at b (a before, c after).
    static bool LocallyInside(Vector2 a, Vector2 b, Vector2 c, Vector2 q)
    {
        if (Cross(a, b, c) >= 0) return Cross(b, c, q) >= 0 && Cross(b, q, a) >= 0;
        return !(Cross(b, a, q) > 0 && Cross(b, q, c) > 0);
    }

    // True when segment m-v touches a side of the ring other than the sides at m or v.
    static bool Blocked(Vector2 m, Vector2 v, List<int> ring, List<Vector2> p)
    {
        for (int i = 0; i < ring.Count; i++)
        {
            Vector2 a = p[ring[i]], b = p[ring[(i + 1) % ring.Count]];
            if (a == m || a == v || b == m || b == v) continue;
            if (Utils2D.Intersect(new V2(m), new V2(v), new V2(a), new V2(b))) return true;
        }
        return false;
    }

    // Ear clipping of a counter-clockwise ring (bridged holes appear as repeated vertices).
    static int[] Clip(List<int> ring, List<Vector2> p)
    {
        List<int> r = new List<int>(ring);
        List<int> triangles = new List<int>();
        int i = 0;
        while (r.Count > 3)
        {
            int ear = -1;
            for (int k = 0; k < r.Count && ear == -1; k++)
            {
                int at = (i + k) % r.Count;
                if (IsEar(r, at, p)) ear = at;
            }
            // No ear for rounding's sake: the corner is cut anyway, so the clipping ends.
            if (ear == -1) ear = i % r.Count;
            triangles.AddRange(new int[] { r[(ear + r.Count - 1) % r.Count], r[ear], r[(ear + 1) % r.Count] });
            r.RemoveAt(ear);
            i = ear % r.Count;
        }
        if (r.Count == 3 && Cross(p[r[0]], p[r[1]], p[r[2]]) > 0) triangles.AddRange(r);
        return triangles.ToArray();
    }

    // A convex corner (not flat, within rounding) whose triangle holds no other vertex, even on its sides.
    static bool IsEar(List<int> r, int at, List<Vector2> p)
    {
        int n = r.Count;
        Vector2 a = p[r[(at + n - 1) % n]], b = p[r[at]], c = p[r[(at + 1) % n]];
        float size = (b - a).magnitude + (c - b).magnitude + (a - c).magnitude;
        float e = 1e-5f * size * size;
        if (Cross(a, b, c) <= e) return false;
        for (int k = 0; k < n; k++)
        {
            Vector2 q = p[r[k]];
            if (q == a || q == b || q == c) continue;
            if (Cross(a, b, q) >= -e && Cross(b, c, q) >= -e && Cross(c, a, q) >= -e) return false;
        }
        return true;
    }
}
