/*
 * xUnit tests of the toolbar checks (collision, cross section and density graph) and of two debug
 * components, all run through commands. Shapes are loaded through the Add dialog and awaited until
 * the loading progress object is gone. Toggle state is read from which of its Play and Stop icons
 * exist. Alert messages are counted by their text.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Checks
{
    static void Import(params string[] files)
    {
        // Several files are given in one answer, separated by '|'.
        Run.Answer(string.Join("|", files) + "\n");
        Run.Cmd("click Add");
        // Loading runs over frames; the step is done when the progress object no longer exists.
        Run.Until(() => !Run.Find("Loading/Progress"));
    }

    static int Alerts(string content)
    {
        // Line breaks are read as spaces, so a message wrapped on screen still matches the text on
        // one line.
        return Engine.AllObjects().Count(g => g.activeInHierarchy && g.name == "Content" && g.GetComponent<Text>().text.Replace("\n", " ") == content);
    }

    /// <summary>
    /// A toggle counts as on only when its Play icon is gone and its Stop icon is present.
    /// </summary>
    static bool On(string toggle) { return !Run.Find("Toolbar/" + toggle + "/Play") && Run.Find("Toolbar/" + toggle + "/Stop"); }

    static Material Material(GameObject g) { return g.GetComponent<MeshRenderer>().material; }

    [Fact]
    public void CollisionCheckDrawsTheOverlapAndTurnsItselfOffWhenApart()
    {
        Run.Start();
        Run.Cmd("click Collision");
        // With nothing loaded, the check only raises an alert.
        Assert.Equal(1, Alerts("There is no shape inside the build volume"));
        // file x, y, z come in as scene z, y, x: b spans x 2..22, y 5..25, z 10..30
        Import(Run.Stl("a.stl", 20), Run.Stl("b.stl", 20, new Vector3(10, 5, 2)));
        Run.Cmd("click Collision");
        // The check runs over frames, so the test waits for its alert.
        Run.Until(() => Alerts("1 collision found") == 1);
        Assert.True(On("Collision"));
        Bounds box = Run.Find("intersection").GetComponent<MeshRenderer>().bounds;
        Assert.Equal("RedLightCollision", Material(Run.Find("intersection")).name);
        // a spans 0 to 20 on each axis, so the overlap is x 2..20, y 5..20 and z 10..20, centred
        // at (11, 12.5, 15).
        Assert.True(box.center == new Vector3(11, 12.5f, 15), box.center.ToString());
        Vector3 size = box.max - box.min;
        // The drawn box is a little over the 18 x 15 x 10 overlap, but less than 1 mm over on each
        // side.
        Assert.True(size.x > 18 && size.x < 19 && size.y > 15 && size.y < 16 && size.z > 10 && size.z < 11);

        // pressed again with the boxes shown, it stops and clears them
        Run.Cmd("click Collision");
        Assert.False(On("Collision"));
        Assert.DoesNotContain(Engine.AllObjects(), g => g.name == "intersection");

        Run.Cmd("click li_b.stl/Name", "type PosX 60", "click Collision");
        // With b moved to x 60 the shapes are apart, and the check switches itself off and puts
        // the button colour back to white.
        Run.Until(() => Alerts("No collision found") == 1);
        Assert.False(On("Collision"));
        Assert.Equal(Color.white, Run.Find("Toolbar/Collision").GetComponent<Image>().color);

        // two dense plates lying in one plane: a long check, pressed again at once while it runs
        Import(Plate("p.obj", -60), Plate("q.obj", -40));
        // Both presses go through Commands.Run with no wait between them, so the second one comes
        // while the first check is still running.
        Commands.Run("click Collision");
        Commands.Run("click Collision");
        Run.Cmd("wait 1");
        Assert.False(On("Collision"));
        Assert.False(Run.Find("Loading/Progress"));
        // The three alerts counted are the ones raised earlier in this test.
        Assert.Equal(3, Engine.AllObjects().Count(g => g.activeInHierarchy && g.name == "Content")); // no new alert
    }

    /// <summary>A 100 x 100 mm plate of 1 mm squares at height -50, from x.</summary>
    static string Plate(string name, int x, int n = 100)
    {
        var sb = new System.Text.StringBuilder();
        // The vertices form an (n+1) x (n+1) grid spanning x to x+n and z -50 to 50; with n = 100,
        // that is 10201 vertices.
        for (int i = 0; i <= n; i++) for (int j = 0; j <= n; j++) sb.Append($"v {x + i} -50 {j - 50}\n");
        // OBJ indices start at 1, hence the +1. Each grid square gives two triangles, so n = 100
        // makes 20000 faces.
        for (int i = 0; i < n; i++) for (int j = 0; j < n; j++) { int a = i * (n + 1) + j + 1; sb.Append($"f {a} {a + n + 1} {a + 1}\nf {a + 1} {a + n + 1} {a + n + 2}\n"); }
        return Run.Write(name, sb.ToString());
    }

    [Fact]
    public void CrossSectionCutsTheShapesAtTheSlidersHeight()
    {
        Run.Start();
        Import(Run.Stl("a.stl", 20));
        GameObject shape = SharedShapes._shapesGo.Values.Single();
        Run.Cmd("click CrossSection");
        Assert.True(On("CrossSection"));
        Assert.Equal("MeshCrossSection", Material(shape).name);
        Assert.Equal("TransparentQuad", Material(Run.Find("CrossSectionCutter")).name);
        // The cutter starts at y 0, halfway up, and the label reads its height above the bed at
        // -100.
        Assert.Equal(0f, Run.Find("CrossSectionCutter").transform.position.y, 3);
        Assert.Equal("100 mm", Run.Text("CrossSectionSlider/Label"));
        Run.Cmd("slide CrossSectionSlider 0.25", "wait 0.5");
        // Slider 0.25 of the 200 mm height is 50 mm above the bed: -100 + 50 = -50.
        Assert.Equal(-50f, Run.Find("CrossSectionCutter/CrossSectionMask").transform.position.y, 3);
        Assert.Equal("50 mm", Run.Text("CrossSectionSlider/Label"));
        // The shape's own cut plane follows the slider too.
        Assert.Equal(-50f, shape.GetComponent<CrossSectionMesh>().plane.transform.position.y, 3);
        Assert.Equal(Layers.COUPEVIEW, shape.layer);

        Run.Cmd("click CrossSection");
        Assert.False(On("CrossSection"));
        Assert.Equal("default", Material(shape).name);
        Assert.Equal(Layers.DEFAULT, shape.layer);
        Assert.Null(shape.GetComponent<CrossSectionMesh>());
        Assert.DoesNotContain(Engine.AllObjects(), g => g.name == "CrossSectionCutter");
        // Found through the canvas's transform.
        Assert.False(Run.Find("Canvas").transform.Find("CrossSectionSlider").gameObject.activeSelf);
    }

    [Fact]
    public void DensityGraphPlotsEachSlabsFillAndMovesTheHeightPlane()
    {
        Run.Start();
        Run.Cmd("click DensityGraph");
        Assert.Equal(1, Alerts("There is no shape inside the build volume"));
        // a 50 mm cube on the bed of the 200 x 200 x 200 volume, in 3 mm slices
        Import(Run.Stl("c.stl", 50, new Vector3(-25, -100, -25)));
        Run.Cmd("click DensityGraph");
        Assert.True(On("DensityGraph"));
        Run.Until(() => !Run.Find("Loading/Progress"));

        RectTransform graph = Run.Find("Graph").GetComponent<RectTransform>();
        Vector2[] dots = Run.Find("Graph/graph_container").transform.Cast<Transform>().Where(t => t.name == "dot")
            .Select(t => ((RectTransform)t).anchoredPosition).ToArray();
        Assert.Equal(68, dots.Length);
        foreach (Vector2 dot in dots)
        {
            // the graph fills from its right edge over 30 %, and upward over the printer height
            float height = dot.y / graph.rect.height * 200, value = 30 - dot.x / graph.rect.width * 30;
            // The cube's volume inside the 3 mm slab starting at that height: at height 0, 3 x 50
            // x 50 = 7500 mm³; at 48, only 2 mm is filled; from 50 up, nothing.
            float filled = Mathf.Clamp(50 - height, 0, 3) * 50 * 50;
            // The value is that volume as a percentage of the slab: 7500 x 100 / 120000 = 6.25.
            Assert.Equal(filled * 100 / (200 * 200 * 3), value, 2);
        }

        Rect area = graph.screenRect;
        // Pointing 25 mm above the bed shows that slab's 6.25 and moves the height plane to -100 +
        // 25 = -75.
        Run.Cmd("point " + (int)area.center.x + " " + (area.y + area.height * 25 / 200));
        Assert.Equal("6.25", Run.Text("Graph/graph_container/TextValue"));
        Assert.Equal(-75f, Run.Find("DensityHeight").transform.position.y, 2);

        // the plotted area's mesh goes with the graph it was drawn for
        Mesh plotted = Run.Find("Graph/graph_container/polygon").GetComponent<CanvasRenderer>().mesh;
        Run.Cmd("click DensityGraph", "type PrinterHeight 40", "click DensityGraph");
        // A destroyed mesh compares equal to null, so the old graph's mesh is gone once the graph
        // is drawn again.
        Assert.True(plotted == null);
        Assert.False(On("DensityGraph"));
        // The 50 mm cube no longer fits in a 40 mm printer height, so the graph stays off and only
        // alerts.
        Assert.Equal(1, Alerts("Somme shapes are outise de volume"));
        Assert.DoesNotContain(Engine.AllObjects(), g => g.name == "dot" || g.name == "DensityHeight");
    }

    [Fact]
    public void DebugComponentsDrawTheSegmentTestAndA3mf()
    {
        Run.Start();
        Test test = new GameObject("Test").AddComponent<Test>();
        test.min = -Vector3.one;
        test.max = Vector3.one;
        test.P1 = new Vector3(-5, 0.5f, 0);
        test.P2 = new Vector3(5, 0.5f, 0);
        // One engine step lets the component draw its box and segment.
        Engine.Step();
        // The segment at y 0.5 from x -5 to 5 passes through the box from -1 to 1.
        Assert.Equal("bleu", Material(Run.Find("box")).name);
        Assert.Equal("rouge", Material(Run.Find("line")).name);
        test.P2 = new Vector3(-2, 0.5f, 0);
        Engine.Step();
        // Ending at x -2, the segment no longer reaches the box, and the line is redrawn rather
        // than added.
        Assert.Equal("vert", Material(Engine.AllObjects().Single(g => g.name == "line")).name);
        // Redrawing replaces the box instead of adding a second one.
        Assert.Single(Engine.AllObjects(), g => g.name == "box");

        test3mf loader = new GameObject("test3mf").AddComponent<test3mf>();
        loader.dir = Run.ThreeMf("two.3mf", 10, 5, 30);
        Engine.Step();
        // The meshes are sorted by width, so the checks below do not depend on their order in the
        // file.
        Bounds[] meshes = Engine.AllObjects().Where(g => g.name == "mesh").Select(g => g.GetComponent<MeshRenderer>().bounds).OrderBy(b => b.max.x - b.min.x).ToArray();
        Assert.Equal(2, meshes.Length);
        Assert.Equal(5f, meshes[0].max.x - meshes[0].min.x, 3);
        Assert.Equal(10f, meshes[1].max.x - meshes[1].min.x, 3);
        Assert.Equal("default", Material(Engine.AllObjects().First(g => g.name == "mesh")).name);
    }
}
