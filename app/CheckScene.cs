using UnityEngine;

public static partial class Scene
{
    /// <summary>
    /// The checks: the density graph's toggle in the toolbar and its graph panel, a tall strip at
    /// the right of the screen (the graph hit-tests the pointer against its anchors, so it sits
    /// under the canvas with zero offsets). The toggles' stop icons start hidden, as in the scene.
    /// </summary>
    public static void BuildChecks()
    {
        Transform toolbar = canvas.Find("Toolbar");
        RunLoading loading = canvas.Find("Loading").GetComponent<RunLoading>();

        RectTransform panel = Ui("Graph", canvas).transform as RectTransform;
        panel.anchorMin = new Vector2(0.85f, 0.1f);
        panel.anchorMax = new Vector2(0.98f, 0.9f);
        panel.sizeDelta = Vector2.zero;
        Graph graph = panel.gameObject.AddComponent<Graph>();
        graph._DotSprite = new Sprite { name = "dot" };

        GameObject button = Button("DensityGraph", toolbar).gameObject;
        At(button, 0, 0.5f, 4 + 124 * (toolbar.childCount - 1), 0, 120, 32); // next in the toolbar's row
        button.AddComponent<ButtonSupervised>();
        DensityGraph density = button.AddComponent<DensityGraph>();
        density._iconPlay = Label("Play", button.transform, "density graph").gameObject;
        density._iconStop = Label("Stop", button.transform, "stop").gameObject;
        density._loading = loading;
        density._graph = graph;

        foreach (string toggle in new[] { "Collision", "CrossSection", "DensityGraph" })
            toolbar.Find(toggle + "/Stop").gameObject.SetActive(false);
    }
}
