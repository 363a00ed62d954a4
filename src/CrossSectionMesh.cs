using UnityEngine;

/// <summary>
/// Passes the cut plane (the quad's position and normal) to the shape's cross-section material.
/// </summary>
public class CrossSectionMesh : MonoBehaviour
{
    public GameObject plane;
    public MeshRenderer rend;

    void Update()
    {
        if (plane == null || rend == null)
        {
            return;
        }
        rend.material.SetVector("_PlanePosition", plane.transform.position);
        rend.material.SetVector("_PlaneNormal", plane.transform.forward);
    }
}
