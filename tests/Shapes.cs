/*
 * Runs the whole program through Run to check the print chamber drawing, imports of every file
 * format, the free shape cap, the folder button, file drops, a model given on the command line,
 * the file list, and the density and height displays. Shapes are checked through SharedShapes'
 * meshes and objects and through the names of list rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class Shapes
{
    [Fact]
    public void StartDrawsTheChamberAndRedrawsItOnANewSize()
    {
        Run.Start();
        // The chamber is 200 on each side about the origin, so the bottom plate's top is at -100.
        Assert.Equal(-100f, Run.Find("Volume/bottomPlate").GetComponent<MeshRenderer>().bounds.max.y, 3);
        Assert.Equal("0 %", Run.Text("Density"));
        Run.Cmd("type PrinterWidth 300");
        // A width of 300 puts the right plate's inner side at half of that.
        Assert.Equal(150f, Run.Find("Volume/rightPlate").GetComponent<MeshRenderer>().bounds.min.x, 3);
    }

    [Fact]
    public void AddButtonImportsEveryFormatAndRenamesARepeat()
    {
        Run.Start();
        Run.Import(Run.Stl("cube.stl", 20), Run.AsciiStl("ascii.stl", 10, new Vector3(0, 0, 50)), Run.Obj("box.obj", 10), Run.ThreeMf("two.3mf", 10, 5, 30));
        // The 3MF holds two objects, so the four files give five shapes.
        Assert.Equal(5, SharedShapes._shapes.Count);
        // The second shape from the same file gets a "(1)" suffix on its row name.
        Assert.NotNull(Run.Find("Items/li_two.3mf(1)"));
        // every format comes in with the file's x, y, z as the scene's z, y, x: the ASCII cube at
        // x 50, the 3MF build items move the 10 mm cube to z 30 and the 5 mm one to z -30
        Assert.Equal(50f, Run.World("ascii.stl").min.x, 3);
        // The 10 mm cube moved to z 30 reaches 40.
        Assert.Equal(40f, SharedShapes._shapes.Where(s => s.Key.Contains("two.3mf")).Max(s => s.Value.bounds.max.z), 3);
        Assert.Equal(-30f, SharedShapes._shapes.Where(s => s.Key.Contains("two.3mf")).Min(s => s.Value.bounds.min.z), 3);
        // unreadable files each give an alert, and the next import works
        Run.Import(Run.Write("bad.stl", "not a model"), Run.Write("bad.3mf", "not a zip"), Path.Combine(Run.Dir, "gone.obj"));
        // One alert for each unreadable or absent file.
        Assert.Equal(3, Engine.AllObjects().Count(g => g.activeInHierarchy && g.name.StartsWith("Alert : ")));
        Run.Import(Path.Combine(Run.Dir, "cube.stl"));
        // Importing the same file again gives a suffixed row, not a replaced shape.
        Assert.NotNull(Run.Find("Items/li_cube.stl(1)"));
        Assert.Equal(6, SharedShapes._shapes.Count);
        // a read-only STL, and box.obj again as quads in v/vt/vn form with texture coordinates
        string ro = Run.Stl("ro.stl", 10);
        File.SetAttributes(ro, FileAttributes.ReadOnly);
        string uv = Run.Write("uv.obj", string.Concat(Run.Corners(10, Vector3.zero).Select(p => $"v {p.x} {p.y} {p.z}\nvt 0 1\n")) + "vn 0 0 1\n"
            + string.Concat("1 4 3 2,5 6 7 8,1 2 6 5,3 4 8 7,2 3 7 6,1 5 8 4".Split(',').Select(f => "f " + string.Join(" ", f.Split(' ').Select(i => i + "/" + i + "/1")) + "\n")));
        Run.Import(ro, uv);
        Assert.Equal(8, SharedShapes._shapes.Count);
        // The six quads split into twelve triangles, 36 indices, and the result has the same
        // bounds as the triangle form.
        Assert.Equal(36, SharedShapes._shapes.First(s => s.Key.EndsWith("uv.obj")).Value.triangles.Length);
        Assert.True(Run.World("uv.obj").min == Run.World("box.obj").min && Run.World("uv.obj").max == Run.World("box.obj").max);
    }

    [Fact]
    public void FreeCapStopsTheImportAndShowsTheUpgrade()
    {
        Run.Start();
        // Twelve files against a cap of 10: the import stops at the cap and shows the upgrade
        // popup.
        Run.Import(Enumerable.Range(0, 12).Select(i => Run.Stl("c" + i + ".stl", 5)).ToArray());
        Assert.Equal(BuildConfig.Free_maximumShapes, SharedShapes._shapes.Count);
        Assert.True(SingletonUI<AlertUpgradeToPro>.instance.popupPanel.activeInHierarchy);
    }

    [Fact]
    public void FolderButtonAndDropImport()
    {
        Run.Start();
        Run.Stl("a.stl", 10);
        Run.Obj("b.obj", 10);
        Run.Answer(Run.Dir + "\n");
        Run.Cmd("click AddFolder");
        // Waiting on the count as well as the progress object, since the progress object may not
        // yet exist right after the click.
        Run.Until(() => SharedShapes._shapes.Count == 2 && !Run.Find("Loading/Progress"));
        Assert.Equal(2, SharedShapes._shapes.Count);
        Run.Cmd("drop " + Run.Stl("c.stl", 10));
        Run.Until(() => SharedShapes._shapes.Count == 3 && !Run.Find("Loading/Progress"));
        Assert.NotNull(Run.Find("Items/li_c.stl"));
        // a folder that does not exist: the error is logged and the program goes on
        Run.Answer(Path.Combine(Run.Dir, "gone") + "\n");
        Run.Cmd("click AddFolder");
        // Being the only error also shows the earlier imports logged none.
        Assert.IsType<DirectoryNotFoundException>(Engine.errors.Single());
    }

    [Fact]
    public void CommandLineFileLoadsOnce()
    {
        Run.Start();
        string model = Run.Stl("cmd.stl", 10);
        // Starts the test assembly's program as a separate process with the model's path as its
        // argument. It shares this test's prefs through the environment variable.
        var start = new ProcessStartInfo("dotnet", "\"" + typeof(Scene).Assembly.Location + "\" " + model)
        { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        start.Environment["PLAYERPREFS_PATH"] = PlayerPrefs.path;
        using (Process app = Process.Start(start))
        {
            // Closing standard input after quit ends the script, and ReadToEnd then returns the
            // whole screen dump.
            app.StandardInput.Write("wait 1\nscreen\nquit\n");
            app.StandardInput.Close();
            string screen = app.StandardOutput.ReadToEnd();
            app.WaitForExit();
            // Exactly one row for the file shows it was loaded once.
            Assert.Single(screen.Split('\n'), l => l.Trim().StartsWith("li_cmd.stl"));
        }
    }

    [Fact]
    public void FileListSelectsHidesAndSorts()
    {
        Run.Start();
        Run.Import(Run.Stl("big.stl", 30), Run.Stl("mid.stl", 20), Run.Stl("small.stl", 10));
        Run.Cmd("click li_mid.stl/Name");
        Assert.Equal(Layers.SELECTED, Run.Shape("mid.stl").layer);
        Assert.True(Run.Find("li_mid.stl/Selected"));
        // The gizmo moves to the selected shape's centre.
        Assert.True(Run.Find("Guizmo/Gizmo").transform.position == Run.World("mid.stl").center);
        Run.Cmd("click li_big.stl/Name", "hold shift", "click li_small.stl/Name", "release shift");
        // Shift-clicking small after big selects the range between them, mid included, so names
        // are sorted before comparing.
        Assert.Equal(new[] { "big.stl", "mid.stl", "small.stl" }, SharedShapes.getCurrentShapeName().Select(Path.GetFileName).OrderBy(n => n));
        Run.Cmd("click li_small.stl/Shown");
        Assert.False(Run.Shape("small.stl").activeSelf);
        // Hiding a shape drops it from the selection.
        Assert.Empty(SharedShapes.getCurrentShapeName());
        Run.Cmd("click li_small.stl/Hidden");
        Assert.True(Run.Shape("small.stl").activeSelf);
        // Row names in child order, which is the list's display order.
        string[] Rows() => Run.Find("FileList/Panel/Items").transform.Cast<Transform>().Select(t => t.name).ToArray();
        Run.Cmd("click SortSmallBig");
        Assert.Equal(new[] { "li_small.stl", "li_mid.stl", "li_big.stl" }, Rows());
        Run.Cmd("click SortBigSmall");
        Assert.Equal(new[] { "li_big.stl", "li_mid.stl", "li_small.stl" }, Rows());
    }

    [Fact]
    public void DensityAndHeightDisplays()
    {
        Run.Start();
        Run.Import(Run.Stl("c.stl", 20, new Vector3(-10, -100, -10)));
        // the 20 mm cube's top is 20 mm above the bed; it fills 8000 of 200 x 200 x 20 mm: 1 %,
        // and never more while the height is not known yet
        Run.Until(() => float.Parse(Run.Text("Density").Split(' ')[0]) > 100 || Run.Text("Height") == "20 mm" && Run.Text("Density") == "1 %");
        Assert.Equal("20 mm", Run.Text("Height"));
        Assert.Equal("1 %", Run.Text("Density"));
        Run.Cmd("type PrinterHeight 10");
        // With the chamber height set to 10, lower than the 20 mm shape, the density reads "-- %".
        Run.Until(() => Run.Text("Density") == "-- %");
        Assert.Equal("-- %", Run.Text("Density"));
    }
}
