/*
 * Tests two geometry parts on boxes built by Box. The sinter cage built around a box's corners is
 * checked for size, placement, closedness and wall openings. The genetic search is checked for
 * lowering a tall box, for keeping each search's callbacks apart, and for obeying the static abort
 * flag. Every test in the assembly runs one at a time, since they share static state such as
 * Engine and MainRun._abortGenetic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Geometry
{
    /// <summary>
    /// Bit 0 of the index picks x, bit 1 picks y and bit 2 picks z, taking max when the bit is set
    /// and min otherwise; i = 5 (binary 101) gives (max.x, min.y, max.z).
    /// </summary>
    static Vector3[] Box(Vector3 min, Vector3 max)
    {
        var v = new Vector3[8];
        for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
        return v;
    }

    [Fact]
    public void SinterBoxCageAroundVertices()
    {
        Engine.Reset();
        var box = new GameObject("sinter").AddComponent<sinterBox>();
        var res = box.generateAround(Box(new Vector3(0, 0, 0), new Vector3(40, 30, 20)), new Vector3(5, 0, 0), 2f,
            out float w, out float h, out float d, out float wc, out float hc);
        // The cage is the input extent 40 x 30 x 20 grown by 5 on each axis, and both cell sizes
        // come back equal.
        Assert.Equal(45f, w, 3); Assert.Equal(35f, h, 3); Assert.Equal(25f, d, 3);
        Assert.Equal(5f, wc, 3); Assert.Equal(wc, hc);
        Vector3[] v = res.Item1;
        int half = v.Length / 2;
        // the joined shell holds the back surface, then the front one: the cage 45 x 35 x 25 about
        // the input's centre (20, 15, 10) moved by (5, 0, 0), the back one the thickness outside it
        Vector3 min = v.Skip(half).Aggregate(Vector3.Min), max = v.Skip(half).Aggregate(Vector3.Max);
        Assert.True(new Vector3(25, 15, 10) == (min + max) / 2);
        Assert.True(new Vector3(45, 35, 25) == max - min);
        // The back surface lies the thickness 2 beyond the front one on every axis.
        Assert.True(v.Take(half).Aggregate(Vector3.Min) == min - new Vector3(2, 2, 2));
        Assert.True(v.Take(half).Aggregate(Vector3.Max) == max + new Vector3(2, 2, 2));
        int[] t = res.Item2;
        Assert.True(t.All(i => i >= 0 && i < v.Length));
        // one closed solid: every rim joined to the other surface, every triangle side used twice,
        // once each way
        Assert.Equal(416, Enumerable.Range(0, t.Length / 3).Count(k => new[] { t[3 * k], t[3 * k + 1], t[3 * k + 2] }.Any(i => i < half) && new[] { t[3 * k], t[3 * k + 1], t[3 * k + 2] }.Any(i => i >= half)));
        // Sides are keyed by vertex position, not index, so coincident vertices at different
        // indices count as one point.
        var sides = new Dictionary<(Vector3, Vector3), int>();
        for (int k = 0; k < t.Length; k += 3)
            for (int j = 0; j < 3; j++)
            {
                var side = (v[t[k + j]], v[t[k + (j + 1) % 3]]);
                sides[side] = sides.GetValueOrDefault(side) + 1;
            }
        // Lists each directed side seen other than once, or whose reverse is not seen exactly
        // once, so a failure names the offending sides.
        Assert.Empty(sides.Where(e => e.Value != 1 || sides.GetValueOrDefault((e.Key.Item2, e.Key.Item1)) != 1).Select(e => e.Key));
        // cell openings: along the middle of the far wall some points are covered by no triangle
        float wallZ = min.z;
        // Keeps the triangles lying within 0.01 of the far wall's plane, which are then tested in
        // x and y only.
        var front = Enumerable.Range(0, t.Length / 3).Select(k => new[] { v[t[3 * k]], v[t[3 * k + 1]], v[t[3 * k + 2]] })
            .Where(tri => tri.All(p => Mathf.Abs(p.z - wallZ) < 0.01f)).ToList();
        Assert.NotEmpty(front);
        Func<Vector2, bool> covered = p => front.Any(tri => Inside(p, tri));
        Assert.True(covered(new Vector2(min.x + 2.5f, min.y + 2.5f)));
        // Samples the 45 unit steps across the wall at mid-height, at x offsets 0.5 to 44.5, and
        // requires at least one to fall in a hole.
        Assert.Contains(Enumerable.Range(0, 45), i => !covered(new Vector2(min.x + i + 0.5f, (min.y + max.y) / 2)));
    }

    static bool Inside(Vector2 p, Vector3[] t)
    {
        // Twice the signed area of a, b and p; its sign tells which side of the edge from a to b
        // the point lies on.
        float s(Vector3 a, Vector3 b) => (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
        float d1 = s(t[0], t[1]), d2 = s(t[1], t[2]), d3 = s(t[2], t[0]);
        // Rejects only when the signs mix, so either winding works and a point on an edge (a zero)
        // counts as inside.
        return !((d1 < 0 || d2 < 0 || d3 < 0) && (d1 > 0 || d2 > 0 || d3 > 0));
    }

    [Fact]
    public void GeneticSearchLowersAnUprightBox()
    {
        MainRun._abortGenetic = false;
        Vector3[] upright = Box(new Vector3(0, 0, 0), new Vector3(10, 100, 10));
        var genetic = new MainGenetic(20, 15, 0.1, 0.5) { ThreadKey = "shape-1" };
        genetic.setObjectToMinimise(upright);
        var progress = new List<string>();
        Vector3[] best = null; string doneKey = null;
        var done = new ManualResetEventSlim();
        // The callbacks may run off the test thread, so the list is locked and completion is
        // signalled through events the test waits on.
        genetic.onPopulationEvolve((v, key) => { lock (progress) progress.Add(key); });
        genetic.onGeneticDone((v, key) => { best = v; doneKey = key; done.Set(); });
        // a second search, for another shape, set up before the first runs keeps its own callbacks
        var other = new MainGenetic(20, 15, 0.1, 0.5) { ThreadKey = "shape-2" };
        other.setObjectToMinimise(upright);
        var otherDone = new ManualResetEventSlim();
        other.onPopulationEvolve((v, key) => { });
        other.onGeneticDone((v, key) => otherDone.Set());
        genetic.launchGenetic();
        other.launchGenetic();
        Assert.True(done.Wait(60000));
        Assert.True(otherDone.Wait(60000));
        Assert.Equal(15, progress.Count);
        // Every evolve callback carries the first search's key, so none came from the second
        // search.
        Assert.All(progress, k => Assert.Equal("shape-1", k));
        Assert.Equal("shape-1", doneKey);
        float height = best.Max(p => p.y) - best.Min(p => p.y);
        // The input stands 100 high, and the fittest shape must be lower.
        Assert.True(height < 99f, "fittest height " + height);

        // With the flag set before launch, a 1000-step search must make no step and not finish
        // within half a second.
        MainRun._abortGenetic = true;
        var aborted = new MainGenetic(20, 1000, 0.1, 0.5);
        aborted.setObjectToMinimise(upright);
        bool finished = false; int steps = 0;
        aborted.onPopulationEvolve((v, key) => steps++);
        aborted.onGeneticDone((v, key) => finished = true);
        aborted.launchGenetic();
        Thread.Sleep(500);
        // The flag is cleared before the asserts so it is false again for later tests even if one
        // fails.
        MainRun._abortGenetic = false;
        Assert.False(finished);
        Assert.Equal(0, steps);
    }
}
