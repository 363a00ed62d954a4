using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug and scene drawing: each call makes a GameObject with a mesh and the named material.
/// </summary>
public static class Drawer
{
    /// <summary>
    /// A small sphere of the given diameter at the position.
    /// </summary>
    public static GameObject create_sphere(Vector3 position, string material, string name, float size = 1f)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        int rings = 6, sectors = 8;
        for (int r = 0; r <= rings; r++)
        {
            float phi = Mathf.PI * r / rings;
            for (int s = 0; s < sectors; s++)
            {
                float theta = 2 * Mathf.PI * s / sectors;
                vertices.Add(position + new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta)) * (size / 2));
            }
        }
        for (int r = 0; r < rings; r++)
        {
            for (int s = 0; s < sectors; s++)
            {
                int a = r * sectors + s, b = r * sectors + (s + 1) % sectors;
                triangles.AddRange(new int[] { a, b, a + sectors, b, b + sectors, a + sectors });
            }
        }
        return create_mesh(vertices.ToArray(), triangles.ToArray(), material, name);
    }

    /// <summary>
    /// A polyline through the points, as thin bars of the given width; closed joins the last point to the first.
    /// </summary>
    public static GameObject create_ligne(Vector3[] points, string material, string name, float width, bool closed)
    {
        Tuple<Vector3[], int[]> mesh = new Tuple<Vector3[], int[]>(new Vector3[0], new int[0]);
        int count = closed ? points.Length : points.Length - 1;
        for (int i = 0; i < count; i++)
        {
            Tuple<Vector3[], int[]> bar = segment(points[i], points[(i + 1) % points.Length], width);
            mesh = MeshOp.mergeMesh(mesh.Item1, mesh.Item2, bar.Item1, bar.Item2);
        }
        return create_mesh(mesh.Item1, mesh.Item2, material, name);
    }

    /// <summary>
    /// The twelve edges of the box, moved by offset, as bars of the given width.
    /// </summary>
    public static GameObject create_box(packing3D.Box box, Vector3 offset, string material, string name, float width)
    {
        Vector3 min = box.Min + offset, max = box.Max + offset;
        Tuple<Vector3[], int[]> mesh = new Tuple<Vector3[], int[]>(new Vector3[0], new int[0]);
        for (int i = 0; i < 8; i++)
        {
            Vector3 from = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
            // Each corner joins the corners one axis away that lie on the max side of it.
            for (int axis = 0; axis < 3; axis++)
            {
                if ((i & (1 << axis)) != 0)
                    continue;
                Vector3 to = from;
                to[axis] = max[axis];
                Tuple<Vector3[], int[]> bar = segment(from, to, width);
                mesh = MeshOp.mergeMesh(mesh.Item1, mesh.Item2, bar.Item1, bar.Item2);
            }
        }
        return create_mesh(mesh.Item1, mesh.Item2, material, name);
    }

    /// <summary>
    /// A box of the given size centred on the position.
    /// </summary>
    public static GameObject create_wallCube(Vector3 position, string material, string name, Vector3 size)
    {
        Tuple<Vector3[], int[]> box = cube(position - size / 2, position + size / 2);
        return create_mesh(box.Item1, box.Item2, material, name);
    }

    /// <summary>
    /// A grid of 10 mm squares lying on the top face of the plate of the given size centred on the position.
    /// </summary>
    public static GameObject create_WallGrid(Vector3 position, string material, string name, Vector3 size)
    {
        float step = 10f, width = 0.2f;
        float y = position.y + size.y / 2 + width;
        Vector3 min = new Vector3(position.x - size.x / 2, y, position.z - size.z / 2);
        Tuple<Vector3[], int[]> grid = new Tuple<Vector3[], int[]>(new Vector3[0], new int[0]);
        for (float x = 0; x <= size.x; x += step)
        {
            Tuple<Vector3[], int[]> bar = segment(min + new Vector3(x, 0, 0), min + new Vector3(x, 0, size.z), width);
            grid = MeshOp.mergeMesh(grid.Item1, grid.Item2, bar.Item1, bar.Item2);
        }
        for (float z = 0; z <= size.z; z += step)
        {
            Tuple<Vector3[], int[]> bar = segment(min + new Vector3(0, 0, z), min + new Vector3(size.x, 0, z), width);
            grid = MeshOp.mergeMesh(grid.Item1, grid.Item2, bar.Item1, bar.Item2);
        }
        return create_mesh(grid.Item1, grid.Item2, material, name);
    }

    public static GameObject create_mesh(Vector3[] vertices, int[] triangles, string material, string name = "mesh")
    {
        GameObject go = new GameObject(name);
        go.AddComponent<MeshRenderer>().material = material == null ? Material_manager.getDefault() : Material_manager.get(material);
        Mesh mesh = new Mesh();
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        go.AddComponent<MeshFilter>().mesh = mesh;
        return go;
    }

    /// <summary>
    /// An axis-aligned box from min to max, its faces turned outward.
    /// </summary>
    static Tuple<Vector3[], int[]> cube(Vector3 min, Vector3 max)
    {
        Vector3[] v = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            v[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
        }
        int[] t = {
            0, 2, 1, 1, 2, 3,   4, 5, 6, 5, 7, 6,
            0, 1, 4, 1, 5, 4,   2, 6, 3, 3, 6, 7,
            0, 4, 2, 2, 4, 6,   1, 3, 5, 3, 7, 5 };
        return new Tuple<Vector3[], int[]>(v, t);
    }

    /// <summary>
    /// A square bar of the given width from a to b.
    /// </summary>
    static Tuple<Vector3[], int[]> segment(Vector3 a, Vector3 b, float width)
    {
        Vector3 dir = (b - a).normalized;
        Vector3 side = Vector3.Cross(dir, Mathf.Abs(dir.y) > 0.9f ? Vector3.right : Vector3.up).normalized * (width / 2);
        Vector3 up = Vector3.Cross(side, dir).normalized * (width / 2);
        Vector3[] corners = { -side - up, side - up, side + up, -side + up };
        Vector3[] v = new Vector3[8];
        for (int i = 0; i < 4; i++)
        {
            v[i] = a + corners[i];
            v[i + 4] = b + corners[i];
        }
        List<int> t = new List<int>();
        for (int i = 0; i < 4; i++)
        {
            int j = (i + 1) % 4;
            t.AddRange(new int[] { i, j, i + 4, j, j + 4, i + 4 });
        }
        t.AddRange(new int[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7 });
        return new Tuple<Vector3[], int[]>(v, t.ToArray());
    }
}
