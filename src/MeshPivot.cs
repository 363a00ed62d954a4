using UnityEngine;

/// <summary>
/// Keeps the bounds of the shape's mesh up to date.
/// </summary>
public class MeshPivot : MonoBehaviour
{
    public void RecalculateBounds()
    {
        GetComponent<MeshFilter>().mesh.RecalculateBounds();
    }
}
