using UnityEngine;

/// <summary>
/// Keeps the shape's mesh bounds and its pivot, the centre of those bounds.
/// </summary>
public class MeshPivot : MonoBehaviour
{
    public Bounds bounds;
    public Vector3 pivot;

    public void RecalculateBounds()
    {
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        mesh.RecalculateBounds();
        bounds = mesh.bounds;
        pivot = bounds.center;
    }
}
