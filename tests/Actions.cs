/*
 * xUnit tests that drive the whole program through text commands and check the shapes it holds.
 * Each test calls Run.Start, loads STL files made by Run.Stl through Run.Import, then sends
 * clicks, typed field values, keys and waits through Run.Cmd. Results are read back from
 * SharedShapes, from world bounds given by Run.World and from panel fields. Ctrl+z and ctrl+y run
 * between steps, so every action is also checked as undo and redo steps.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class Actions
{
    /// <summary>
    /// File names of all loaded shapes, sorted so that comparisons do not depend on the order of
    /// the dictionary; the keys can carry folders, so only the file name is kept.
    /// </summary>
    static string[] Names() { return SharedShapes._shapes.Keys.Select(Path.GetFileName).OrderBy(n => n).ToArray(); }

    [Fact]
    public void FallDropsOntoTheBedAndBackInside()
    {
        Run.Start();
        // file z becomes the scene's x: the cube spans x 90..110, past the side at 100
        Run.Import(Run.Stl("c.stl", 20, new Vector3(0, 0, 90)));
        Run.Cmd("click li_c.stl/Name", "click Fall");
        // The bottom of the 20 mm cube lands at y -100, which the later tests also treat as the
        // bed.
        Assert.Equal(-100f, Run.World("c.stl").min.y, 3);
        // The cube is pushed back so that its far side sits exactly at 100, so it spans x 80 to
        // 100.
        Assert.Equal(100f, Run.World("c.stl").max.x, 3);
        // the panel shows where it fell (its third field is the scene's y); the gizmo goes with each step
        Assert.Equal("-90.00", Run.Find("PosZ").GetComponent<UnityEngine.UI.InputField>().text);
        Run.Cmd("key ctrl+z");
        // One undo returns the cube to the height it was imported at.
        Assert.Equal(0f, Run.World("c.stl").min.y, 3);
        Assert.True(SharedShapes.getGizmoPosition() == Run.World("c.stl").center);
        Run.Cmd("key ctrl+y");
        Assert.Equal(-100f, Run.World("c.stl").min.y, 3);
        Assert.True(SharedShapes.getGizmoPosition() == Run.World("c.stl").center);
        // a script error (a lone point in the field) is logged and the program goes on
        Run.Cmd("type PosX .", "click Fall", "type PosX 1a0");
        // Single also proves that the click and the later typing logged nothing more than the one
        // FormatException.
        Assert.IsType<System.FormatException>(Engine.errors.Single());
        // The x centre ends at 10 after typing 1a0, so the letter is not kept as part of the
        // number.
        Assert.Equal(10f, Run.World("c.stl").center.x, 3);
    }

    [Fact]
    public void DuplicateLiftsTheCopiesAndSelectsThem()
    {
        Run.Start();
        Run.Import(Run.Stl("c.stl", 10));
        Run.Cmd("click li_c.stl/Name", "click Duplicate");
        Assert.Equal(2, SharedShapes._shapes.Count);
        // After Duplicate, only the copy is selected.
        string copy = SharedShapes.getCurrentShapeName().Single();
        Assert.EndsWith("duplicated", copy);
        // The copy's bottom is expected at 12, above the 10 mm original.
        Assert.Equal(12f, Run.World(copy).min.y, 3);
        Run.Cmd("key ctrl+z");
        // One undo removes the copy as a single step.
        Assert.Single(SharedShapes._shapes);
        // at the free cap the upgrade shows and nothing more is copied
        Run.Import(Enumerable.Range(0, 9).Select(i => Run.Stl("d" + i + ".stl", 5)).ToArray());
        // The popup is closed and given half a second to hide, so the later check shows that
        // Duplicate opened it again.
        Run.Cmd("click UpgradeToProClose", "wait 0.5");
        Assert.False(SingletonUI<AlertUpgradeToPro>.instance.popupPanel.activeInHierarchy);
        Run.Cmd("click li_c.stl/Name", "click Duplicate");
        // With nine more shapes the count already stands at the cap, and Duplicate adds nothing.
        Assert.Equal(BuildConfig.Free_maximumShapes, SharedShapes._shapes.Count);
        Assert.True(SingletonUI<AlertUpgradeToPro>.instance.popupPanel.activeInHierarchy);
    }

    [Fact]
    public void JoinMakesOneShapeInWorldCoordinates()
    {
        Run.Start();
        Run.Import(Run.Stl("a.stl", 10), Run.Stl("b.stl", 10, new Vector3(0, 0, 30)));
        // Shift held while clicking adds b to the selection, so Join takes both shapes, with a
        // already dropped.
        Run.Cmd("click li_a.stl/Name", "click Fall", "hold shift", "click li_b.stl/Name", "release shift", "click Join");
        Mesh joined = SharedShapes._shapes.Single().Value;
        // 16 vertices means 8 per cube, so the vertices are shared between faces.
        Assert.Equal(16, joined.vertexCount);
        // Vertices are in world coordinates: the lowest one is where a fell, and the highest x is
        // b's far side at 40.
        Assert.Equal(-100f, joined.vertices.Min(v => v.y), 3);
        Assert.Equal(40f, joined.vertices.Max(v => v.x), 3);
        // The joined shape becomes the selection.
        Assert.Equal(SharedShapes._shapes.Keys.Single(), SharedShapes.getCurrentShapeName().Single());
        Run.Cmd("key ctrl+z");
        // One undo brings back both originals, and a keeps the position it fell to.
        Assert.Equal(new[] { "a.stl", "b.stl" }, Names());
        Assert.Equal(-100f, Run.World("a.stl").min.y, 3);
    }

    [Fact]
    public void RemoveAndUndoRedoOfImportRemoveAndSelection()
    {
        Run.Start();
        Run.Import(Run.Stl("a.stl", 10), Run.Stl("b.stl", 10, new Vector3(0, 0, 30)));
        Run.Cmd("click li_a.stl/Name", "click Remove");
        Assert.Equal(new[] { "b.stl" }, Names());
        // The list item goes with the shape.
        Assert.Null(Run.Find("Items/li_a.stl"));
        Run.Cmd("key ctrl+z");
        Assert.Equal(new[] { "a.stl", "b.stl" }, Names());
        Run.Cmd("key ctrl+y");
        Assert.Equal(new[] { "b.stl" }, Names());
        // Selection changes are undo steps too: choosing a after b is undone back to b and redone
        // back to a.
        Run.Cmd("key ctrl+z", "click li_b.stl/Name");
        Assert.Equal("b.stl", Path.GetFileName(SharedShapes.getCurrentShapeName().Single()));
        Run.Cmd("click li_a.stl/Name", "key ctrl+z");
        Assert.Equal("b.stl", Path.GetFileName(SharedShapes.getCurrentShapeName().Single()));
        Run.Cmd("key ctrl+y");
        Assert.Equal("a.stl", Path.GetFileName(SharedShapes.getCurrentShapeName().Single()));
        // undoing the import takes both shapes away; redo brings them back
        for (int i = 0; i < 10; i++) Run.Cmd("key ctrl+z");
        Assert.Empty(SharedShapes._shapes);
        for (int i = 0; i < 10; i++) Run.Cmd("key ctrl+y");
        Assert.Equal(new[] { "a.stl", "b.stl" }, Names());
    }

    [Fact]
    public void ExportWritesStlThreeMfAndSeparateFiles()
    {
        Run.Start();
        Run.Import(Run.Stl("a.stl", 10), Run.Stl("b.stl", 10, new Vector3(0, 0, 30)));
        // b is turned a quarter turn about y and dropped before export.
        Run.Cmd("click li_b.stl/Name", "type RotY 90", "click Fall");
        // A name ending in .separate_files writes a folder named Print with one file per shape.
        // The second export of that name goes to Print(1) instead of overwriting.
        string stl = Path.Combine(Run.Dir, "out.stl"), mf = Path.Combine(Run.Dir, "out.3mf"), sep = Path.Combine(Run.Dir, "Print.separate_files");
        foreach (string path in new[] { stl, mf, sep, sep })
        {
            // The answer must be queued before the click, because the export asks for the path.
            Run.Answer(path + "\n");
            Run.Cmd("click Export");
        }
        // Binary STL layout: an 80 byte header and a 4 byte facet count make 84 bytes, and then
        // each facet takes 50 bytes. Two cubes of 12 triangles give 24 facets, so 84 + 1200 = 1284
        // bytes.
        Assert.Equal(84 + 24 * 50, new FileInfo(stl).Length);
        Assert.Equal(2, Directory.GetFiles(Path.Combine(Run.Dir, "Print")).Length);
        Assert.True(Directory.Exists(Path.Combine(Run.Dir, "Print(1)")));
        // each facet's normal points out of its face in the file's axes, the turned shape's too
        foreach (byte[] d in new[] { stl, Path.Combine(Run.Dir, "Print", "b.stl") }.Select(File.ReadAllBytes))
            for (int i = 84; i < d.Length; i += 50)
            {
                // F(0) is the facet's normal and F(1) to F(3) its corners: three floats each, 12
                // bytes apart.
                Vector3 F(int k) => new Vector3(System.BitConverter.ToSingle(d, i + 12 * k), System.BitConverter.ToSingle(d, i + 12 * k + 4), System.BitConverter.ToSingle(d, i + 12 * k + 8));
                // A dot product above 0.5 keeps the stored normal within 60 degrees of the normal
                // given by the corners' winding.
                Assert.True(Vector3.Dot(F(0).normalized, Vector3.Cross(F(2) - F(1), F(3) - F(1)).normalized) > 0.5f);
            }
        // every export imports back to where the shapes stood
        Bounds b = Run.World("b.stl");
        Run.Import(stl, mf, Path.Combine(Run.Dir, "Print", "b.stl"));
        Bounds back = Run.World("out.stl");
        // The combined STL spans y -100 (the dropped b) to 10 (the top of a).
        Assert.Equal(-100f, back.min.y, 3);
        Assert.Equal(10f, back.max.y, 3);
        Assert.Equal(40f, back.max.x, 3);
        // The 3MF gives two shapes; the second shape's key carries the suffix (1).
        Assert.Equal(2, SharedShapes._shapes.Keys.Count(k => k.Contains("out.3mf")));
        foreach (string key in new[] { "out.3mf(1)", "Print/b.stl" })
            Assert.True(Run.World(key).min == b.min && Run.World(key).max == b.max, key);
    }

    [Fact]
    public void PositionPanelMovesAndTurnsTheSelectionOneUndoStepEach()
    {
        Run.Start();
        // The current culture is changed for the rest of this test.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR"); // a comma as decimal mark
        Run.Import(Run.Stl("c.stl", 10));
        Run.Cmd("click li_c.stl/Name");
        // The 10 mm cube is centred at x 5, and the panel still writes a point under fr-FR.
        Assert.Equal("5.00", Run.Find("PosX").GetComponent<UnityEngine.UI.InputField>().text);
        // the second field is the scene's z, the third its y
        Run.Cmd("type PosZ 50");
        Assert.Equal(50f, Run.World("c.stl").center.y, 3);
        Run.Cmd("type RotX 90");
        Assert.True(Quaternion.Euler(90, 0, 0) == Run.Shape("c.stl").transform.rotation);
        // Undo goes back one field at a time: first the turn, then the move.
        Run.Cmd("key ctrl+z");
        Assert.True(Run.Shape("c.stl").transform.rotation == Quaternion.identity);
        Assert.Equal(50f, Run.World("c.stl").center.y, 3);
        Run.Cmd("key ctrl+z");
        Assert.Equal(5f, Run.World("c.stl").center.y, 3);
        // after undo, typed values measure from what the panel then shows
        Run.Cmd("type RotX 90", "key ctrl+z", "type RotX 90");
        Assert.True(Quaternion.Euler(90, 0, 0) == Run.Shape("c.stl").transform.rotation);
        // The second move's undo returns to 5, not to the undone 50.
        Run.Cmd("key ctrl+z", "type PosX 50", "key ctrl+z", "type PosX 70", "key ctrl+z");
        Assert.Equal(5f, Run.World("c.stl").center.x, 3);
    }
}
