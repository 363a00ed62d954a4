/*
 * Tests the view widgets through the running program: the floating value field under a
 * comma-decimal culture, the orientation cube and the focus camera cube, hover, click, shift, band
 * selection with undo, and the gizmo's move handles and rotation arcs. Shapes are found by file
 * name in SharedShapes, and results are read from layers, materials, camera directions and the
 * selection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class Views
{
    [Fact]
    public void FloatingFieldShowsTheValueAndReportsTypedOnes()
    {
        Run.Start();
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR"); // a comma as decimal mark
        var got = new List<float>();
        // The title follows the component shown: y for (0, 12.5, 4) and later z for (0, 0, -3).
        WorldTextFieldManager.instance.drawTextField(new Vector3(1, 2, 3), new Vector3(0, 12.5f, 4), "mm", got.Add);
        Engine.Step();
        WorldTextField wtf = Commands.Find("WorldTextField(Clone)").GetComponent<WorldTextField>();
        // The value is shown with a dot even under a French culture.
        Assert.Equal(new[] { "y :", "12.5", "mm" }, new[] { wtf._title.text, wtf._if.text, wtf._unit.text });
        Commands.Run("type WorldTextField(Clone)/Value 7.25");
        WorldTextFieldManager.instance.UpdateValue(new Vector3(0, 0, -3)); // set by code
        Assert.Equal(new[] { "z :", "-3" }, new[] { wtf._title.text, wtf._if.text });
        // Only the typed value is reported; the value set by code through UpdateValue is not.
        Assert.Equal(new[] { 7.25f }, got);
    }

    static string Material(string path) { return Commands.Find(path).GetComponent<MeshRenderer>().material.name; }

    [Fact]
    public void OrientationCubeHighlightsAndMovesTheCamera()
    {
        Run.Start();
        // pressed on a face, released over the file list: no click
        Camera view = Commands.Find("Orientation View/Camera").GetComponent<Camera>();
        Vector3 front = view.WorldToScreenPoint(Commands.Find("Orientation/Front").transform.position);
        Vector2 angles = Camera.main.GetComponent<CAO_controller>().getAngles();
        // The pointer is pressed on the front face and released at y 560, over the file list.
        Run.Cmd("drop " + Run.Stl("c.stl", 10), "wait 1", $"point {front.x} {front.y}", "down", $"point {front.x} 560", "up", "wait 1");
        // Unchanged angles and a white front face show the release away from the cube made no
        // click.
        Assert.Equal(angles, Camera.main.GetComponent<CAO_controller>().getAngles());
        Assert.Equal("orientationGeneralWhite", Material("Orientation/Front"));
        Run.Cmd("click Orientation/Top", "wait 1");
        Assert.Equal(new[] { "orientationGeneralblue", "orientationGeneralWhite" }, new[] { Material("Orientation/Top"), Material("Orientation/Front") });
        // Clicking the top face turns the main camera to look straight down, and the second
        // orientation view's camera follows.
        Assert.Equal(new Vector2(0, 90), Camera.main.GetComponent<CAO_controller>().getAngles());
        Assert.True(Camera.main.transform.forward == Vector3.down);
        Assert.True(Commands.Find("RTG Orientation View/Camera").transform.forward == Vector3.down);
    }

    [Fact]
    public void FocusCameraCubeTurnsItAndShowsMarkersOverItsView()
    {
        Run.Start();
        Transform focus = RTG.RTFocusCamera.Get.transform;
        Run.Cmd("click RTG Orientation/Top"); // from above: looking straight down
        Assert.True(focus.forward == Vector3.down);
        // The main cube's front face is clicked first, then the focus camera cube's own front
        // face.
        Run.Cmd("click Orientation/Front", "wait 1", "click RTG Orientation/Front");
        Assert.Equal("orientationGeneralblue", Material("RTG Orientation/Front"));
        Assert.True(focus.forward == Vector3.forward);
        // seen from the front: the four faces around it, while the pointer is on the view
        System.Func<string> markers = () => string.Join(",", Commands.Find("RTG Orientation").GetComponentsInChildren<MeshFilter>().Select(m => m.name).Where(n => n.EndsWith("marker")));
        // The markers are found by the names of mesh filters ending in "marker", in child order.
        Assert.Equal("Left marker,Right marker,Top marker,Bottom marker", markers());
        Run.Cmd("point 10 10");
        // With the pointer moved off the view to (10, 10), no markers show.
        Assert.Equal("", markers());
    }

    static GameObject Shape(string file) { return SharedShapes._shapesGo.First(p => p.Key.EndsWith(file)).Value; }
    /// <summary>
    /// The selected shapes' file names, joined by spaces.
    /// </summary>
    static string Selected() { return string.Join(" ", SharedShapes.getCurrentShapeName().Select(System.IO.Path.GetFileName)); }

    [Fact]
    public void ShapesAreHoveredClickedAndBandedIn3D()
    {
        Run.Start();
        // a in the middle of the volume, b beside it, c behind a (loaded first)
        Run.Cmd("drop " + Run.Stl("c.stl", 20, new Vector3(19, -25, -55)) + "|" + Run.Stl("a.stl", 30, new Vector3(-15, -15, -15)) + "|" + Run.Stl("b.stl", 30, new Vector3(30, -15, -15)), "wait 1");
        // A point near a's top edge, where the ray also passes through c.
        Vector3 a = Camera.main.WorldToScreenPoint(Shape("a.stl").GetComponent<Renderer>().bounds.center + new Vector3(-10, 14, -10)); // on its top, c behind
        // Two hits, a and c, so the hover check below means only the nearest shape is hovered.
        Assert.Equal(2, Physics.RaycastAll(Camera.main.ScreenPointToRay(a)).Length);
        Run.Cmd($"point {a.x} {a.y}");
        Assert.Equal(Layers.HOVER, Shape("a.stl").layer);
        Assert.Equal(Layers.DEFAULT, Shape("c.stl").layer);
        Run.Cmd("click a.stl");
        Assert.Equal("a.stl", Selected());
        Run.Cmd("hold shift", "click b.stl", "release shift");
        Assert.Equal("a.stl b.stl", Selected());
        // After the short wait the press lands on empty space, which clears the selection.
        Run.Cmd("point 300 620", "wait 0.2", "down", "up"); // on empty space
        Assert.Equal("", Selected());
        Run.Cmd("key ctrl+z");
        // Ctrl+Z restores the cleared selection.
        Assert.Equal("a.stl b.stl", Selected());
        Run.Cmd("click a.stl", "point 300 620", "wait 0.2", "down", "point 1000 100", "up"); // a band over all
        // The band from empty space to (1000, 100) covers all three shapes, listed in load order
        // with c first.
        Assert.Equal("c.stl a.stl b.stl", Selected());
        // pressed on b, released on a (clicked before): neither is clicked
        Vector3 b = Camera.main.WorldToScreenPoint(Shape("b.stl").GetComponent<Renderer>().bounds.center + new Vector3(0, 15, 0));
        // Pressing on b and releasing on a clicks neither, so the band's selection stays.
        Run.Cmd($"point {b.x} {b.y}", "down", $"point {a.x} {a.y}", "up");
        Assert.Equal("c.stl a.stl b.stl", Selected());
    }

    [Fact]
    public void GizmoHandlesMoveAndArcsTurnTheSelection()
    {
        Run.Start();
        Run.Cmd("drop " + Run.Stl("a.stl", 30, new Vector3(-15, -15, -15)), "wait 1", "click a.stl", "drag AxisZ 0 100");
        // The AxisZ handle moves the shape up along the scene's y.
        Assert.True(Shape("a.stl").GetComponent<Renderer>().bounds.center.y > 30);
        // the position panel follows (its third field is the scene's y)
        Assert.Equal(Shape("a.stl").GetComponent<Renderer>().bounds.center.y.ToString("F2"), Run.Find("PosZ").GetComponent<UnityEngine.UI.InputField>().text);
        Assert.Equal(Layers.SELECTED, Shape("a.stl").layer);
        Run.Cmd("drag AxisX -100 0");
        // Dragging along x by -100 gives the shape the outside layer while it stays selected.
        Assert.Equal(Layers.OUTSIDE_SELECTED, Shape("a.stl").layer);
        string height = Run.Text("Height");
        // each arc turns the shape (the raw mesh too) about its own axis: every vertex keeps its
        // coordinate along that axis
        Vector3[] World() => SharedShapes._shapes.Values.First().vertices.Select(Shape("a.stl").transform.localToWorldMatrix.MultiplyPoint3x4).ToArray();
        foreach (var (arc, axis) in new[] { ("ArcX", Vector3.right), ("ArcY", Vector3.forward), ("ArcZ", Vector3.up) })
        {
            Vector3[] before = World();
            // pressed on the arc's middle and drawn along it (its eight segments' centres)
            GameObject g = Run.Find(arc);
            Vector3[] v = g.GetComponent<MeshCollider>().sharedMesh.vertices;
            // Averages the k-th eighth of the arc collider's vertices and projects the result to
            // the screen. The drag runs from the third eighth's centre to the sixth's in ten
            // steps.
            Vector3 Along(int k) => Camera.main.WorldToScreenPoint(g.transform.localToWorldMatrix.MultiplyPoint3x4(v.Skip(k * v.Length / 8).Take(v.Length / 8).Aggregate((p, q) => p + q) / (v.Length / 8)));
            Run.Cmd($"point {Along(2).x} {Along(2).y}", "down");
            for (int i = 1; i <= 10; i++) Run.Cmd($"point {Vector3.Lerp(Along(2), Along(5), i / 10f).x} {Vector3.Lerp(Along(2), Along(5), i / 10f).y}");
            Run.Cmd("up");
            Vector3[] after = World();
            // At least one vertex moves by more than 1.
            Assert.Contains(Enumerable.Range(0, after.Length), i => Vector3.Distance(before[i], after[i]) > 1);
            // Each vertex keeps its coordinate along the arc's axis to 2 decimals, so the turn is
            // about that axis only.
            Assert.All(Enumerable.Range(0, after.Length), i => Assert.Equal(Vector3.Dot(before[i], axis), Vector3.Dot(after[i], axis), 2));
        }
        Run.Cmd("wait 1");
        // The turns change the shape's height reading once a second has run.
        Assert.NotEqual(height, Run.Text("Height"));
        // a drag released on the arc itself ends once
        int ups = 0;
        Run.Find("ArcX").GetComponent<Button3D>().onMouseUp(s => ups++);
        Run.Cmd("drag ArcX 1 0");
        // The callback registered on the arc fires exactly once for one drag.
        Assert.Equal(1, ups);
    }
}
