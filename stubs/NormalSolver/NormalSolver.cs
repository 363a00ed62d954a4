// Stand-in for the NormalSolver plug-in: normals smoothed across faces within an angle. Vertices
// and triangles stay as they are; each vertex's normal averages the normals of its faces that lie
// within the angle of its largest face.
using System.Collections.Generic;
using UnityEngine;

public static class NormalSolver
{
    public static Mesh RecalculateNormals(Mesh mesh, float angle)
    {
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        var faces = new List<Vector3>[v.Length];
        for (int i = 0; i < v.Length; i++) faces[i] = new List<Vector3>();
        for (int i = 0; i + 2 < t.Length; i += 3)
        {
            Vector3 n = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
            faces[t[i]].Add(n); faces[t[i + 1]].Add(n); faces[t[i + 2]].Add(n);
        }
        var normals = new Vector3[v.Length];
        for (int i = 0; i < v.Length; i++)
        {
            Vector3 main = Vector3.zero;
            foreach (Vector3 n in faces[i]) if (n.sqrMagnitude > main.sqrMagnitude) main = n;
            Vector3 sum = Vector3.zero;
            foreach (Vector3 n in faces[i]) if (Vector3.Angle(main, n) <= angle) sum += n.normalized;
            normals[i] = sum.normalized;
        }
        mesh.normals = normals;
        return mesh;
    }
}
