using UnityEngine;

/// <summary>
/// Makes the displayed copy of a raw mesh: the same vertices in the same order and the same
/// triangles, so the raw mesh and the display stay index for index.
/// </summary>
public static class BeautifyMesh
{
    public static Mesh beautify(Mesh raw, bool recalculateNormals = false)
    {
        Mesh mesh = new Mesh();
        mesh.name = raw.name;
        mesh.indexFormat = raw.indexFormat;
        mesh.vertices = raw.vertices;
        mesh.triangles = raw.triangles;
        Vector3[] normals = raw.normals;
        if (recalculateNormals || normals.Length != mesh.vertexCount)
        {
            mesh.RecalculateNormals();
        }
        else
        {
            mesh.normals = normals;
        }
        mesh.RecalculateBounds();
        return mesh;
    }
}
