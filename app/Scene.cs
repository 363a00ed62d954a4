using UnityEngine;

/// <summary>
/// Builds the scene the way the Unity scene held it: the GameObjects, their components and their
/// inspector fields.
/// </summary>
public static class Scene
{
    public static void Build()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
    }
}
