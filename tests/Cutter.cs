using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using zennerel;

public class Cutter
{
    // A 10 x 10 x 10 block on a 3 x 3 grid (x, z cut at 3 and 7); with a hole, the middle cell is
    // left out: a square hole 4 x 4 through it. Welded, triangles wound outward.
    static Tuple<Vector3[], int[]> Block(bool hole)
    {
        float[] g = { 0, 3, 7, 10 };
        var v = new List<Vector3>(); var index = new Dictionary<Vector3, int>(); var t = new List<int>();
        void quad(params Vector3[] q) { foreach (var p in new[] { q[0], q[1], q[2], q[0], q[2], q[3] }) { if (!index.TryGetValue(p, out int k)) { index[p] = k = v.Count; v.Add(p); } t.Add(k); } }
        bool full(int i, int j) => i >= 0 && j >= 0 && i < 3 && j < 3 && !(hole && i == 1 && j == 1);
        for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) if (full(i, j))
        {
            float x0 = g[i], x1 = g[i + 1], z0 = g[j], z1 = g[j + 1];
            quad(new Vector3(x0, 10, z0), new Vector3(x0, 10, z1), new Vector3(x1, 10, z1), new Vector3(x1, 10, z0));
            quad(new Vector3(x0, 0, z0), new Vector3(x1, 0, z0), new Vector3(x1, 0, z1), new Vector3(x0, 0, z1));
            if (!full(i - 1, j)) quad(new Vector3(x0, 0, z0), new Vector3(x0, 0, z1), new Vector3(x0, 10, z1), new Vector3(x0, 10, z0));
            if (!full(i + 1, j)) quad(new Vector3(x1, 0, z0), new Vector3(x1, 10, z0), new Vector3(x1, 10, z1), new Vector3(x1, 0, z1));
            if (!full(i, j - 1)) quad(new Vector3(x0, 0, z0), new Vector3(x0, 10, z0), new Vector3(x1, 10, z0), new Vector3(x1, 0, z0));
            if (!full(i, j + 1)) quad(new Vector3(x0, 0, z1), new Vector3(x1, 0, z1), new Vector3(x1, 10, z1), new Vector3(x0, 10, z1));
        }
        return Tuple.Create(v.ToArray(), t.ToArray());
    }

    static ZenneRel Cut(Tuple<Vector3[], int[]> m) => new ZenneRel(m.Item1, m.Item2, Utils.calculateNormals(m.Item1, m.Item2));

    static IEnumerable<Vector3[]> Faces(Tuple<Vector3[], int[]> m) =>
        Enumerable.Range(0, m.Item2.Length / 3).Select(k => new[] { m.Item1[m.Item2[3 * k]], m.Item1[m.Item2[3 * k + 1]], m.Item1[m.Item2[3 * k + 2]] });

    static float Volume(Tuple<Vector3[], int[]> m) => Faces(m).Sum(f => Vector3.Dot(f[0], Vector3.Cross(f[1], f[2])) / 6);

    static float Area(Vector3[] f) => Vector3.Cross(f[1] - f[0], f[2] - f[0]).magnitude / 2;

    // Area of the triangles lying flat at the height.
    static float CapArea(Tuple<Vector3[], int[]> m, float y) => Faces(m).Where(f => f.All(p => Mathf.Abs(p.y - y) < 1e-4f)).Sum(Area);

    // Area enclosed by a ring of points, seen from above.
    static float RingArea(IList<Vector3> r) => Mathf.Abs(Enumerable.Range(0, r.Count).Sum(i => r[i].x * r[(i + 1) % r.Count].z - r[(i + 1) % r.Count].x * r[i].z) / 2);

    // A closed ring of edges through the points, numbered from k.
    static List<Edge> Ring(int k, params Vector3[] p) => Enumerable.Range(0, p.Length).Select(i => new Edge(k + i, k + (i + 1) % p.Length, p[i], p[(i + 1) % p.Length])).ToList();

    static bool Chained(List<Edge> l) => Enumerable.Range(0, l.Count).All(i => l[i].P2 == l[(i + 1) % l.Count].P1);

    [Fact]
    public void CutsACubeAndARingAtAHeight()
    {
        Engine.Reset();
        foreach (bool hole in new[] { false, true })
        {
            var block = Block(hole);
            float area = hole ? 84 : 100;
            var top = Cut(block).getTop(4.5f, out List<int[]> loops, true);
            var bottom = Cut(block).getBottom(4.5f, out _, true);
            var slice = Cut(block).getSlice(2.5f, 4f, out List<int[]> sliceLoops, true);
            // closed parts on their side of the cut, capped flat at the height with the hole left open
            Assert.Equal(area * 5.5f, Volume(top), 1);
            Assert.Equal(area * 4.5f, Volume(bottom), 1);
            Assert.Equal(area * 4f, Volume(slice), 1);
            Assert.Equal(4.5f, top.Item1.Min(p => p.y), 4);
            Assert.Equal(4.5f, bottom.Item1.Max(p => p.y), 4);
            Assert.Equal(area, CapArea(top, 4.5f), 2);
            Assert.Equal(area, CapArea(bottom, 4.5f), 2);
            Assert.Equal(area, CapArea(slice, 2.5f), 2);
            Assert.Equal(area, CapArea(slice, 6.5f), 2);
            // the slice's open polygons point at its own vertices, each at one of its two heights
            Assert.All(sliceLoops, l => Assert.Single(l.Select(i => slice.Item1[i].y).Distinct()));
            Assert.Equal(new[] { 2.5f, 6.5f }, sliceLoops.Select(l => slice.Item1[l[0]].y).Distinct().OrderBy(y => y));

            // every side of the block once, with its corners
            var connected = Edge.toConnectedEdges(block.Item2, block.Item1);
            Assert.Equal(Triangle.toConnectedTriangle(block.Item2, block.Item1).Count, connected.Count);
            Assert.All(connected.Keys, e => Assert.True(e.Coord1 == block.Item1[e.P1] && e.Coord2 == block.Item1[e.P2]));

            // the rings at the height: closed, with every corner of the block (and of the hole)
            var lines = Cut(block).getCutLines(4.5f);
            foreach (var line in lines)
            {
                Assert.All(line, e => Assert.True(e.Coord1.y == 4.5f && e.Coord2.y == 4.5f));
                Assert.All(Enumerable.Range(0, line.Count), i => Assert.True(line[i].Coord2 == line[(i + 1) % line.Count].Coord1));
            }
            Assert.Equal(hole ? new[] { 100f, 16f } : new[] { 100f }, lines.Select(l => RingArea(l.Select(e => e.Coord1).ToList())).OrderByDescending(a => a).Select(a => (float)Math.Round(a, 3)));

            // the top's open polygons (indices into its vertices): the inner ring is the outer one's hole
            var rings = loops.Select(l => Enumerable.Range(0, l.Length).Select(i => new Edge(l[i], l[(i + 1) % l.Length], top.Item1[l[i]], top.Item1[l[(i + 1) % l.Length]])).ToList()).ToList();
            var analyser = new LoopAnalyser(rings);
            analyser.findHoles();
            var outer = Assert.Single(analyser._output_loops);
            Assert.Equal(100f, RingArea(outer._edges.Select(e => e.Coord1).ToList()), 3);
            if (hole) Assert.All(Assert.Single(outer._holes)._edges, e => Assert.True(e.Coord1.x >= 3 && e.Coord1.x <= 7 && e.Coord1.z >= 3 && e.Coord1.z <= 7));
            else Assert.Null(outer._holes);
        }

        // the rim of a pyramid without its base, its sides given from different corners
        Vector3[] pv = { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10), new Vector3(5, 10, 5) };
        var rim = Assert.Single(Utils.getLoops(pv, new[] { 4, 1, 0, 2, 1, 4, 2, 4, 3, 0, 3, 4 }));
        Assert.True(rim.Item2);
        Assert.Equal(4, rim.Item1.Count);
        Assert.True(Chained(rim.Item1));

        // a diamond is cut into its upper and lower triangles
        var diamond = new Trapezoidation(Ring(0, new Vector3(5, 0, 0), new Vector3(10, 0, 5), new Vector3(5, 0, 10), new Vector3(0, 0, 5))).trapezoid();
        Assert.Equal(50f, diamond.Sum(t => RingArea(new[] { t.P1.Coord, t.P2.Coord, t.P3.Coord, t.P4.Coord })), 3);

        // a hole, large or tiny, joined into its outline: one closed sequence, in and out by a bridge
        Vector3[] square = { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10) };
        foreach (float side in new[] { 4f, 0.1f })
        {
            Vector3[] hole = { new Vector3(3, 0, 3), new Vector3(3, 0, 3 + side), new Vector3(3 + side, 0, 3 + side), new Vector3(3 + side, 0, 3) };
            var joined = Assert.Single(Trapezoidation.TestIncludeLoopV2(new List<List<Edge>> { Ring(0, square), Ring(4, hole) }));
            Assert.Equal(10, joined.Count);
            Assert.True(Chained(joined));
            var linker = new LoopAnalyser(new List<List<Edge>> { Ring(0, square), Ring(4, hole) });
            linker.link();
            var linked = Assert.Single(linker._output_loops_edged);
            Assert.Equal(10, linked.Count);
            Assert.True(Chained(linked));
        }
        List<Dictionary<int, Tuple<Triangle, bool>[]>> none = null;
        Assert.Equal(8, Assert.Single(Trapezoidation.TestIncludeLoop(new List<List<Edge>> { Ring(0, square), Ring(4, square.Select(p => p * 0.4f + new Vector3(3, 0, 3)).ToArray()) }, ref none)).Count);

        // comparing with null, and a triangle moved along the indices
        Assert.False(new Edge(0, 1) == null);
        Assert.True(new Triangle(0, 1, 2) != null);
        var moved = new Triangle(0, 1, 2).increment(3);
        Assert.True(moved.containEdge(new Edge(4, 5)));
        Assert.Equal(new Edge(3, 4), moved.e1);
    }
}
