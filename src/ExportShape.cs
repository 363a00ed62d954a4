/*
 * Writes the loaded shapes to disk in the format picked by the extension chosen in a save dialog.
 * export applies each shape's game-object rotation and then position, and merges all shapes into
 * one mesh. It then converts axes and triangle order with MeshOp before writing a binary STL or a
 * 3MF archive. The separate-files choice writes one STL per shape into a new folder. export3mf and
 * exportSeparateFiles each read and transform the shapes from SharedShapes themselves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Crosstales.FB;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class ExportShape : MonoBehaviour
{
    private Button b_export;

    /// <summary>
    /// The third filter is not a file format; its extension only marks the choice of one STL per
    /// shape.
    /// </summary>
    private ExtensionFilter[] EXTENSION = new ExtensionFilter[]
    {
        new ExtensionFilter("3mf", new string[] { "3mf" }),
        new ExtensionFilter("stl", new string[] { "stl" }),
        new ExtensionFilter("Separate files", new string[] { "separate_files" })
    };

    private void Start()
    {
        b_export = GetComponent<Button>();
        b_export.onClick.AddListener(export);
    }

    private void export()
    {
        if (SharedShapes._shapes.Count <= 0)
        {
            return;
        }

        // The first entry seeds the merge, which is why the loop below skips index 0.
        Vector3[] vertices = SharedShapes._shapes.First().Value.vertices;
        int[] triangles = SharedShapes._shapes.First().Value.triangles;
        vertices = MeshOp.rotateTo(vertices, SharedShapes._shapesGo.First().Value.transform.rotation);
        vertices = MeshOp.moveTo(vertices, SharedShapes._shapesGo.First().Value.transform.position);

        int index = 0;
        foreach (KeyValuePair<string, Mesh> shape in SharedShapes._shapes)
        {
            if (index > 0)
            {
                // A temporary Mesh holds the other shape's arrays while they are rotated and moved
                // into world placement.
                Mesh other = new Mesh();
                other.vertices = shape.Value.vertices;
                other.triangles = shape.Value.triangles;
                other.vertices = MeshOp.rotateTo(other.vertices, SharedShapes._shapesGo[shape.Key].transform.rotation);
                other.vertices = MeshOp.moveTo(other.vertices, SharedShapes._shapesGo[shape.Key].transform.position);
                Tuple<Vector3[], int[]> merged = MeshOp.mergeMesh(vertices, triangles, other.vertices, other.triangles);
                vertices = merged.Item1;
                triangles = merged.Item2;
            }
            index++;
        }

        Mesh mesh = new Mesh();
        // Large merged meshes switch to 32-bit indices, since Unity's default 16-bit format cannot
        // address more than 65,535 vertices.
        if (vertices.Length > 32766)
        {
            mesh.indexFormat = IndexFormat.UInt32;
        }
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        // Normals are computed while the mesh is still in Unity axes; the STL branch converts them
        // itself with UnityToStandardRepere.
        mesh.RecalculateNormals();
        mesh.vertices = MeshOp.UnityToStandardRepere(mesh.vertices);
        mesh.triangles = MeshOp.reverseNormals(mesh.triangles);

        string defaultPath = PlayerPrefs.GetString("defaultPath");
        string path = FileBrowser.SaveFile("Save", defaultPath, "Print", EXTENSION);
        // A cancelled dialog gives an empty path, and nothing is written.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        Debug.Log("save : " + path);

        // The comparison is exact and case-sensitive, so only these three lowercase extensions
        // lead to a write.
        if (Path.GetExtension(path) == ".stl")
        {
            byte[] stl = exportBinaryStl(mesh.vertices, mesh.triangles, MeshOp.UnityToStandardRepere(mesh.normals), "");
            File.WriteAllBytes(path, stl);
            return;
        }
        if (Path.GetExtension(path) == ".3mf")
        {
            byte[] threeMf = export3mf(mesh.vertices, mesh.triangles);
            File.WriteAllBytes(path, threeMf);
            return;
        }
        if (Path.GetExtension(path) == ".separate_files")
        {
            Debug.Log("save separate files : " + path);
            Tuple<string, byte[]>[] files = exportSeparateFiles();
            // The folder takes the chosen file name without its extension and sits beside where
            // that file would have gone.
            string directory = Path.GetDirectoryName(path) + "/" + Path.GetFileNameWithoutExtension(path);
            int suffix = 1;
            string baseDirectory = directory;
            // Suffixes are added to a fixed base: if "Print" exists, "Print(1)" is tried, then
            // "Print(2)", never "Print(1)(2)".
            while (Directory.Exists(directory))
            {
                directory = baseDirectory + "(" + suffix + ")";
                suffix++;
            }
            Directory.CreateDirectory(directory);
            foreach (Tuple<string, byte[]> file in files)
            {
                Debug.Log("new shape  : " + directory + "/" + file.Item1);
                File.WriteAllBytes(directory + "/" + file.Item1, file.Item2);
            }
        }
    }

    /// <summary>
    /// Builds a binary STL: an 80-byte header with the UTF-8 comment cut or zero-padded to fit, a
    /// 4-byte triangle count, then 50 bytes per triangle. Each triangle holds a normal and three
    /// vertices as three floats each, plus a 2-byte zero attribute. When n is empty, normals come
    /// from a temporary mesh. n must be indexed like v.
    /// </summary>
    public static byte[] exportBinaryStl(Vector3[] v, int[] t, Vector3[] n, string comment = "")
    {
        if (n.Length == 0)
        {
            Mesh mesh = new Mesh { vertices = v, triangles = t };
            mesh.RecalculateNormals();
            n = mesh.normals;
        }

        byte[] header = new byte[80];
        byte[] commentBytes = Encoding.UTF8.GetBytes(comment);
        for (int i = 0; i < header.Length; i++)
        {
            header[i] = i < commentBytes.Length ? commentBytes[i] : (byte)0;
        }

        // A cube with 36 indices gives 12 triangles, so the file is 84 + 12 × 50 = 684 bytes.
        byte[] triangleCount = BitConverter.GetBytes(t.Length / 3);

        List<byte> body = new List<byte>();
        for (int i = 0; i < t.Length; i += 3)
        {
            // The facet normal is the average of the normals of its three vertices.
            body.AddRange(BitConverter.GetBytes((n[t[i]].x + n[t[i + 1]].x + n[t[i + 2]].x) / 3f));
            body.AddRange(BitConverter.GetBytes((n[t[i]].y + n[t[i + 1]].y + n[t[i + 2]].y) / 3f));
            body.AddRange(BitConverter.GetBytes((n[t[i]].z + n[t[i + 1]].z + n[t[i + 2]].z) / 3f));
            addVertex(body, v[t[i]]);
            addVertex(body, v[t[i + 1]]);
            addVertex(body, v[t[i + 2]]);
            body.Add(0);
            body.Add(0);
        }

        return header.Concat(triangleCount).Concat(body.ToArray()).ToArray();
    }

    private static void addVertex(List<byte> bytes, Vector3 vertex)
    {
        bytes.AddRange(BitConverter.GetBytes(vertex.x));
        bytes.AddRange(BitConverter.GetBytes(vertex.y));
        bytes.AddRange(BitConverter.GetBytes(vertex.z));
    }

    /// <summary>
    /// Packs a 3MF archive with three fixed entries: relationships, content types and the model
    /// XML. Each shape becomes an object numbered from 1, in world placement and converted axes.
    /// The build section then lists one item per object with the same numbering, so both loops must
    /// walk SharedShapes in the same order.
    /// </summary>
    public static byte[] export3mf(Vector3[] v, int[] t)
    {
        string[] fileNames = new string[] { "_rels/.rels", "[Content_Types].xml", "3D/3dmodel.model" };
        string rels = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Type=\"http://schemas.microsoft.com/3dmanufacturing/2013/01/3dmodel\" Target=\"/3D/3dmodel.model\" Id=\"rel0\" /></Relationships>";
        string contentTypes = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"></Default><Default Extension=\"model\" ContentType=\"application/vnd.ms-package.3dmanufacturing-3dmodel+xml\"></Default></Types>";

        StringBuilder model = new StringBuilder();
        model.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><model unit=\"millimeter\" xml:lang=\"en-US\" xmlns=\"http://schemas.microsoft.com/3dmanufacturing/core/2015/02\" xmlns:m=\"http://schemas.microsoft.com/3dmanufacturing/material/2015/02\" xmlns:p=\"http://schemas.microsoft.com/3dmanufacturing/production/2015/06\" requiredextensions=\"\"><resources><m:colorgroup id=\"2\"><m:color color=\"#FFFFFFFF\" /></m:colorgroup>");

        int objectId = 1;
        // Forces "." as the decimal separator whatever the system culture, as XML numbers require.
        NumberFormatInfo format = new NumberFormatInfo();
        format.NumberDecimalSeparator = ".";

        foreach (KeyValuePair<string, Mesh> shape in SharedShapes._shapes)
        {
            Vector3[] vertices = shape.Value.vertices;
            int[] triangles = shape.Value.triangles;
            vertices = MeshOp.rotateTo(vertices, SharedShapes._shapesGo[shape.Key].transform.rotation);
            vertices = MeshOp.moveTo(vertices, SharedShapes._shapesGo[shape.Key].transform.position);
            vertices = MeshOp.UnityToStandardRepere(vertices);
            triangles = MeshOp.reverseNormals(triangles);

            // pid="2" and pindex="0" point at the single colour in the colorgroup with id 2
            // declared above. New GUIDs are drawn on each export.
            model.Append("<object id=\"" + objectId + "\" name=\"b\" type=\"model\" p:UUID=\"" + Guid.NewGuid().ToString() + "\" pid=\"2\" pindex=\"0\"><mesh><vertices>");
            for (int i = 0; i < vertices.Length; i++)
            {
                model.Append("<vertex x=\"" + vertices[i].x.ToString(format) + "\" y=\"" + vertices[i].y.ToString(format) + "\" z=\"" + vertices[i].z.ToString(format) + "\" />");
            }
            model.Append("</vertices><triangles>");
            for (int i = 0; i < triangles.Length; i += 3)
            {
                // Triangle indices refer to this object's own vertex list, starting at 0, so
                // shapes need no index offset.
                model.Append("<triangle v1=\"" + triangles[i] + "\" v2=\"" + triangles[i + 1] + "\" v3=\"" + triangles[i + 2] + "\" pid=\"2\" p1=\"0\" />");
            }
            model.Append("</triangles></mesh></object>");
            objectId++;
        }

        model.Append("</resources><build p:UUID=\"" + Guid.NewGuid().ToString() + "\">");
        objectId = 1;
        foreach (KeyValuePair<string, Mesh> shape in SharedShapes._shapes)
        {
            model.Append("<item objectid=\"" + objectId + "\" p:UUID=\"" + Guid.NewGuid().ToString() + "\" />");
            objectId++;
        }
        model.Append("</build></model>");

        byte[] relsBytes = Encoding.UTF8.GetBytes(rels);
        byte[] contentTypesBytes = Encoding.UTF8.GetBytes(contentTypes);
        byte[] modelBytes = Encoding.UTF8.GetBytes(model.ToString());

        // Entries are paired by position with fileNames, so both lists must keep the same order.
        return ZipManager.Zip(new byte[][] { relsBytes, contentTypesBytes, modelBytes }.ToList(), fileNames.ToList());
    }

    /// <summary>
    /// Produces one named STL per shape, transformed and converted like the merged export.
    /// GetFileNameWithoutExtension turns a key such as "models/cube.stl" into "cube". If the key
    /// cannot be resolved as a path, the key itself is used.
    /// </summary>
    public Tuple<string, byte[]>[] exportSeparateFiles()
    {
        List<Tuple<string, byte[]>> files = new List<Tuple<string, byte[]>>();
        HashSet<string> usedNames = new HashSet<string>();

        foreach (KeyValuePair<string, Mesh> shape in SharedShapes._shapes)
        {
            string name = "";
            try
            {
                name = Path.GetFullPath(shape.Key);
                name = Path.GetFileNameWithoutExtension(name);
            }
            catch (Exception)
            {
                name = shape.Key;
            }

            int suffix = 1;
            string baseName = name;
            // Two shapes both named "cube" become "cube" and "cube(1)".
            while (usedNames.Contains(name))
            {
                name = baseName + "(" + suffix + ")";
                suffix++;
            }
            usedNames.Add(name);
            name += ".stl";

            // Normals are recalculated on the shape's own mesh in local space, then rotated but
            // not moved, since they are directions.
            shape.Value.RecalculateNormals();
            Transform shapeTransform = SharedShapes._shapesGo[shape.Key].transform;
            byte[] stl = exportBinaryStl(MeshOp.UnityToStandardRepere(MeshOp.moveTo(MeshOp.rotateTo(shape.Value.vertices, shapeTransform.rotation), shapeTransform.position)), MeshOp.reverseNormals(shape.Value.triangles), MeshOp.UnityToStandardRepere(MeshOp.rotateTo(shape.Value.normals, shapeTransform.rotation)), "");
            files.Add(new Tuple<string, byte[]>(name, stl));
        }
        return files.ToArray();
    }
}
