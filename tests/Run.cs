/*
 * Helpers that drive the program as a user would. Start resets the engine into a fresh temporary
 * folder with default statics and builds the scene. Cmd, Answer, Until and Import then feed it
 * commands, dialog answers and frames. The model writers place cube files in STL, ASCII STL, OBJ
 * and 3MF form in that folder, so Start must run before any of them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Starts the program's scene as the start does and types the start's commands; writes model files.
/// </summary>
static class Run
{
    public static string Dir;

    public static void Start(string dialogAnswers = "")
    {
        Engine.Reset();
        // A new folder per start keeps each test's files and prefs apart.
        Dir = Path.Combine(Path.GetTempPath(), "sinter-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        PlayerPrefs.path = Path.Combine(Dir, "prefs.txt");
        // a new process: the static defaults as the program starts with them
        OptionsManager._printerWidth = OptionsManager._printerHeight = OptionsManager._printerDepth = 200;
        HeightDisplay._heightValue = 0;
        // The invariant culture makes the interpolated floats in the ASCII STL, OBJ and 3MF text
        // use a dot as the decimal mark.
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        // Set before the scene is built, so any dialog opened at start reads these lines.
        Answer(dialogAnswers);
        Scene.Build();
        Engine.Step();
        Engine.Step();
    }

    /// <summary>The lines the file dialogs will read.</summary>
    public static void Answer(string lines) { Console.SetIn(new StringReader(lines)); }

    public static void Cmd(params string[] lines)
    {
        foreach (string line in lines)
        {
            Commands.Run(line);
            // One frame after each command lets it take effect before the next one.
            Engine.Step();
        }
    }

    /// <summary>Runs frames until the condition holds (10 s at most).</summary>
    public static void Until(Func<bool> condition)
    {
        // Runs at most 2000 frames with a 2 ms pause each, and returns without failing when the
        // limit is reached, so callers assert afterwards.
        for (int i = 0; i < 2000 && !condition(); i++) { Engine.Step(); System.Threading.Thread.Sleep(2); }
    }

    /// <summary>The Add button, its dialog answered with the files; runs until the import ends.</summary>
    public static void Import(params string[] files)
    {
        // The dialog reads one line: all the paths, separated by "|".
        Answer(string.Join("|", files) + "\n");
        Cmd("click Add");
        // The negation uses UnityEngine.Object's bool conversion, so the loop ends once the
        // progress object is gone or destroyed.
        Until(() => !Find("Loading/Progress"));
    }

    /// <summary>The loaded shape whose key ends so, and its world bounds.</summary>
    public static GameObject Shape(string key) { return SharedShapes._shapesGo.First(s => s.Key.EndsWith(key)).Value; }
    public static Bounds World(string key) { return Shape(key).GetComponent<MeshRenderer>().bounds; }

    public static GameObject Find(string path) { return Commands.Find(path); }
    public static string Text(string path) { return Find(path).GetComponent<UnityEngine.UI.Text>().text; }

    /// <summary>
    /// Thirty-six indices into Corners, making twelve triangles, two for each face of the cube.
    /// </summary>
    static readonly int[] Faces = { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 2, 3, 7, 2, 7, 6, 1, 2, 6, 1, 6, 5, 0, 4, 7, 0, 7, 3 };

    public static Vector3[] Corners(float size, Vector3 origin)
    {
        // The index list remaps the bit pattern so corners 0 to 3 run round the bottom square and
        // 4 to 7 round the top. Position 2 takes i = 3, giving (size, size, 0).
        return new[] { 0, 1, 3, 2, 4, 5, 7, 6 }.Select(i => origin + new Vector3((i & 1) * size, ((i >> 1) & 1) * size, ((i >> 2) & 1) * size)).ToArray();
    }

    /// <summary>A cube as a binary STL (file axes: z up).</summary>
    public static string Stl(string name, float size, Vector3 origin = default)
    {
        Vector3[] v = Corners(size, origin);
        string path = Path.Combine(Dir, name);
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // Binary STL layout: an 80-byte header, then the triangle count as 4 bytes. Each
            // triangle is a 12-byte normal (all zero here), nine floats and a 2-byte attribute.
            w.Write(new byte[80]);
            w.Write(Faces.Length / 3);
            for (int i = 0; i < Faces.Length; i += 3)
            {
                w.Write(new byte[12]);
                for (int k = 0; k < 3; k++) { w.Write(v[Faces[i + k]].x); w.Write(v[Faces[i + k]].y); w.Write(v[Faces[i + k]].z); }
                w.Write((short)0);
            }
        }
        return path;
    }

    public static string AsciiStl(string name, float size, Vector3 origin = default)
    {
        Vector3[] v = Corners(size, origin);
        var sb = new StringBuilder("solid a\n");
        for (int i = 0; i < Faces.Length; i += 3)
            sb.Append("facet normal 0 0 0\nouter loop\n" + string.Concat(Enumerable.Range(0, 3).Select(k => $"vertex {v[Faces[i + k]].x} {v[Faces[i + k]].y} {v[Faces[i + k]].z}\n")) + "endloop\nendfacet\n");
        return Write(name, sb.Append("endsolid a\n").ToString());
    }

    public static string Obj(string name, float size)
    {
        Vector3[] v = Corners(size, Vector3.zero);
        // OBJ face indices start at 1, so each index is shifted by one.
        return Write(name, string.Concat(v.Select(p => $"v {p.x} {p.y} {p.z}\n")) + string.Concat(Enumerable.Range(0, Faces.Length / 3).Select(i => $"f {Faces[3 * i] + 1} {Faces[3 * i + 1] + 1} {Faces[3 * i + 2] + 1}\n")));
    }

    /// <summary>A 3MF of two cubes (sizes a and b) placed by build items moved along x.</summary>
    public static string ThreeMf(string name, float a, float b, float offset)
    {
        string Obj3(int id, float s) => $"<object id=\"{id}\" type=\"model\"><mesh><vertices>" + string.Concat(Corners(s, Vector3.zero).Select(p => $"<vertex x=\"{p.x}\" y=\"{p.y}\" z=\"{p.z}\"/>"))
            + "</vertices><triangles>" + string.Concat(Enumerable.Range(0, Faces.Length / 3).Select(i => $"<triangle v1=\"{Faces[3 * i]}\" v2=\"{Faces[3 * i + 1]}\" v3=\"{Faces[3 * i + 2]}\"/>")) + "</triangles></mesh></object>";
        // Each build item's transform is a 3 x 4 matrix whose last three numbers are the
        // translation. This moves the first object by +offset and the second by -offset along the
        // file's x.
        string model = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><model unit=\"millimeter\" xmlns=\"http://schemas.microsoft.com/3dmanufacturing/core/2015/02\"><resources>" + Obj3(1, a) + Obj3(2, b)
            + $"</resources><build><item objectid=\"1\" transform=\"1 0 0 0 1 0 0 0 1 {offset} 0 0\"/><item objectid=\"2\" transform=\"1 0 0 0 1 0 0 0 1 {-offset} 0 0\"/></build></model>";
        string path = Path.Combine(Dir, name);
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("3D/3dmodel.model").Open())) w.Write(model);
        return path;
    }

    public static string Write(string name, string text)
    {
        string path = Path.Combine(Dir, name);
        File.WriteAllText(path, text);
        return path;
    }
}
