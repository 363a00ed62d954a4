// Stand-in for the mattatz Triangulation2DSystem plug-in: the segment-crossing test the scripts call.
// It takes the project's V2, so it compiles with src/.
namespace mattatz.Triangulation2DSystem
{
    public static class Utils2D
    {
        /// <summary>True when segment p1-p2 and segment p3-p4 cross (touching counts).</summary>
        public static bool Intersect(V2 p1, V2 p2, V2 p3, V2 p4)
        {
            float d1 = Side(p3, p4, p1), d2 = Side(p3, p4, p2), d3 = Side(p1, p2, p3), d4 = Side(p1, p2, p4);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
            return (d1 == 0 && Within(p3, p4, p1)) || (d2 == 0 && Within(p3, p4, p2)) || (d3 == 0 && Within(p1, p2, p3)) || (d4 == 0 && Within(p1, p2, p4));
        }

        static float Side(V2 a, V2 b, V2 p) { return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x); }

        static bool Within(V2 a, V2 b, V2 p)
        {
            return p.x >= System.Math.Min(a.x, b.x) && p.x <= System.Math.Max(a.x, b.x) && p.y >= System.Math.Min(a.y, b.y) && p.y <= System.Math.Max(a.y, b.y);
        }
    }
}
