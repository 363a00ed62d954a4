using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scene the way the Unity scene held it: the GameObjects, their components and their
/// inspector fields. Prefabs hang under the inactive "Prefabs" object, so they never run.
/// </summary>
public static partial class Scene
{
    public static Transform canvas;
    public static Transform prefabs;

    public static void Build()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
    }

    /// <summary>A UI object under the parent, with the components.</summary>
    public static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    public static Text Label(string name, Transform parent, string text)
    {
        Text t = Ui(name, parent, typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>A button with an image and a "Text" child holding its label.</summary>
    public static Button Button(string name, Transform parent, string label = null)
    {
        GameObject go = Ui(name, parent, typeof(Image), typeof(Button));
        if (label != null) Label("Text", go.transform, label);
        return go.GetComponent<Button>();
    }

    public static InputField Field(string name, Transform parent, string text = "")
    {
        GameObject go = Ui(name, parent, typeof(Image));
        InputField f = go.AddComponent<InputField>();
        f.textComponent = Label("Text", go.transform, text);
        f.text = text;
        return f;
    }

    /// <summary>A component on a new scene object (not UI).</summary>
    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}
