using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Operations on raw vertex and triangle arrays. Each returns new arrays and leaves its input as it is.
/// </summary>
public static class MeshOp
{
    /// <summary>
    /// Turns the vertices about the origin by three angles in degrees, as the gizmo's arcs and the
    /// sinter box's walls give them: the first about z, the second about x, the third about -y.
    /// </summary>
    public static Vector3[] rotateTo(Vector3[] vertices, float aboutZ, float aboutX, float aboutMinusY)
    {
        return rotateTo(vertices, aboutZ, aboutX, aboutMinusY, Vector3.zero);
    }

    /// <summary>
    /// The same turn about the pivot.
    /// </summary>
    public static Vector3[] rotateTo(Vector3[] vertices, float aboutZ, float aboutX, float aboutMinusY, Vector3 pivot)
    {
        Quaternion rotation = Quaternion.Euler(aboutX, -aboutMinusY, aboutZ);
        Vector3[] res = new Vector3[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            res[i] = pivot + rotation * (vertices[i] - pivot);
        }
        return res;
    }

    public static Vector3[] rotateTo(Vector3[] vertices, Quaternion rotation)
    {
        Vector3[] res = new Vector3[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            res[i] = rotation * vertices[i];
        }
        return res;
    }

    public static Vector3[] moveTo(Vector3[] vertices, Vector3 translation)
    {
        Vector3[] res = new Vector3[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            res[i] = vertices[i] + translation;
        }
        return res;
    }

    /// <summary>
    /// The second mesh's vertices follow the first's, and its indices are shifted by the first's vertex count.
    /// </summary>
    public static Tuple<Vector3[], int[]> mergeMesh(Vector3[] v1, int[] t1, Vector3[] v2, int[] t2)
    {
        Vector3[] vertices = new Vector3[v1.Length + v2.Length];
        v1.CopyTo(vertices, 0);
        v2.CopyTo(vertices, v1.Length);
        int[] triangles = new int[t1.Length + t2.Length];
        t1.CopyTo(triangles, 0);
        for (int i = 0; i < t2.Length; i++)
        {
            triangles[t1.Length + i] = t2[i] + v1.Length;
        }
        return new Tuple<Vector3[], int[]>(vertices, triangles);
    }

    /// <summary>
    /// Flips every triangle by swapping its second and third indices.
    /// </summary>
    public static int[] reverseNormals(int[] triangles)
    {
        int[] res = (int[])triangles.Clone();
        for (int i = 0; i + 2 < res.Length; i += 3)
        {
            res[i + 1] = triangles[i + 2];
            res[i + 2] = triangles[i + 1];
        }
        return res;
    }

    /// <summary>
    /// For each vertex of the selection, the selected vertices it shares a triangle side with.
    /// </summary>
    public static Dictionary<int, HashSet<int>> toConnectedList(int[] triangles, Vector3[] vertices, HashSet<int> selection)
    {
        Dictionary<int, HashSet<int>> res = new Dictionary<int, HashSet<int>>();
        foreach (int v in selection)
        {
            res[v] = new HashSet<int>();
        }
        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            for (int k = 0; k < 3; k++)
            {
                int a = triangles[i + k], b = triangles[i + (k + 1) % 3];
                if (selection.Contains(a) && selection.Contains(b))
                {
                    res[a].Add(b);
                    res[b].Add(a);
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Moves each vertex along its normal (the sum of its triangles' normals, normalised) by the thickness.
    /// </summary>
    public static Vector3[] scaleMesh(Vector3[] vertices, int[] triangles, float thickness)
    {
        Vector3[] normals = zennerel.Utils.calculateNormals(vertices, triangles);
        Vector3[] res = new Vector3[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            res[i] = vertices[i] + normals[i] * thickness;
        }
        return res;
    }

    /// <summary>
    /// Min, max and centre of the vertices' bounding box.
    /// </summary>
    public static Tuple<Vector3, Vector3, Vector3> getMinMaxCenter(Vector3[] vertices)
    {
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        for (int i = 0; i < vertices.Length; i++)
        {
            min = Vector3.Min(min, vertices[i]);
            max = Vector3.Max(max, vertices[i]);
        }
        return new Tuple<Vector3, Vector3, Vector3>(min, max, (min + max) / 2);
    }

    /// <summary>
    /// Unit normal of the triangle a, b, c.
    /// </summary>
    public static Vector3 computeNormal(Vector3 a, Vector3 b, Vector3 c)
    {
        return Vector3.Cross(b - a, c - a).normalized;
    }

    /// <summary>
    /// The importers swap x and z; export swaps them back (the swap is its own inverse).
    /// </summary>
    public static Vector3[] UnityToStandardRepere(Vector3[] vertices)
    {
        Vector3[] res = new Vector3[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            res[i] = new Vector3(vertices[i].z, vertices[i].y, vertices[i].x);
        }
        return res;
    }
}
