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
        Add<ThreadDispatch>("ThreadDispatch");
        BuildViews();
        BuildShapes();
        BuildLicence();
        BuildChecks();
    }

    /// <summary>
    /// The shapes: their tables and selection, the printer volume, the import buttons, the file
    /// list with its row prefab, the history, the progress panel, the position panel, the gizmo and
    /// the displays.
    /// </summary>
    static void BuildShapes()
    {
        Transform toolbar = Ui("Toolbar", canvas).transform;
        Strip(toolbar, 0, 40); // along the top of the screen
        RunLoading loading = Ui("Loading", canvas).AddComponent<RunLoading>();
        loading._container = Ui("Progress", loading.transform);
        loading._status = Label("Status", loading._container.transform, "");
        loading._statusBis = Label("File", loading._container.transform, "");
        loading._container.SetActive(false);
        At(loading, 0.5f, 0.5f, 0, 0, 320, 60); Fill(loading._container); Stack(loading._container.transform, 30, 30);

        OptionsManager options = Ui("Options", canvas).AddComponent<OptionsManager>();
        options.if_width = Field("PrinterWidth", options.transform);
        options.if_height = Field("PrinterHeight", options.transform);
        options.if_depth = Field("PrinterDepth", options.transform);
        Add<BuildChamber>("BuildChamber")._om = options;
        At(options, 0, 1, 4, -48, 200, 92); Stack(options.transform, 28, 32); // top left, under the toolbar

        GuizmoUIPositionManager panel = Ui("PositionPanel", canvas).AddComponent<GuizmoUIPositionManager>();
        panel.mainContainer = Ui("Fields", panel.transform);
        panel.go_otherContainer = new GameObject[0];
        panel.if_pos_x = Field("PosX", panel.mainContainer.transform);
        panel.if_pos_y = Field("PosY", panel.mainContainer.transform);
        panel.if_pos_z = Field("PosZ", panel.mainContainer.transform);
        panel.if_rot_x = Field("RotX", panel.mainContainer.transform);
        panel.if_rot_y = Field("RotY", panel.mainContainer.transform);
        panel.if_rot_z = Field("RotZ", panel.mainContainer.transform);
        At(panel, 0, 1, 4, -152, 200, 188); Fill(panel.mainContainer); Stack(panel.mainContainer.transform, 28, 32); // left, under the options

        Guizmo guizmo = BuildGizmo();

        SharedShapes shapes = Add<SharedShapes>("SharedShapes");
        shapes._guizmo = guizmo;

        FileLister lister = Ui("FileList", canvas).AddComponent<FileLister>();
        lister._mainContainer = Ui("Panel", lister.transform);
        lister._itemContainer = Ui("Items", lister._mainContainer.transform, typeof(VerticalLayoutGroup));
        lister._action_fall = Button("Fall", lister._mainContainer.transform, "Fall");
        lister._action_duplicate = Button("Duplicate", lister._mainContainer.transform, "Duplicate");
        lister._action_join = Button("Join", lister._mainContainer.transform, "Join");
        lister._action_remove = Button("Remove", lister._mainContainer.transform, "Remove");
        lister._action_sortBS = Button("SortBigSmall", lister._mainContainer.transform, "Big to small");
        lister._action_sortSB = Button("SortSmallBig", lister._mainContainer.transform, "Small to big");
        // right, between the two orientation cubes' corner views: the rows, under them the actions in two rows of three
        At(lister, 1, 1, -4, -150, 260, 420); Fill(lister._mainContainer); Fill(lister._itemContainer, 0, 64, 0, 0);
        for (int i = 1; i < lister._mainContainer.transform.childCount; i++)
            At(lister._mainContainer.transform.GetChild(i), 0, 0, 2 + 86 * ((i - 1) % 3), 2 + 30 * (1 - (i - 1) / 3), 84, 28);
        lister._prefabLineFile = BuildRow();
        lister._sharedShapes = shapes;
        shapes._fileLister = lister;

        Historique history = Add<Historique>("Historique");
        history._sharedShapes = shapes;
        history._fileLister = lister;
        Add<ShortcutListenner>("ShortcutListenner");
        Add<MouseEventDispatcher>("MouseEventDispatcher").fileLister = lister;
        SelectionRectangle band = Add<SelectionRectangle>("SelectionRectangle");
        band._sharedShapes = shapes;
        band._rectangle = Ui("SelectionBand", canvas, typeof(Image)).transform as RectTransform;
        band._rectangle.gameObject.SetActive(false);

        foreach (ImportShape.TypeToOpen type in new[] { ImportShape.TypeToOpen.Files, ImportShape.TypeToOpen.Folders })
        {
            GameObject button = Button(type == ImportShape.TypeToOpen.Files ? "Add" : "AddFolder", toolbar).gameObject;
            button.AddComponent<ButtonSupervised>();
            button.SetActive(false);
            ImportShape import = button.AddComponent<ImportShape>();
            import.typeToOpen = type;
            import._sharedShapes = shapes;
            import._fileLister = lister;
            import._loading = loading;
            button.SetActive(true);
        }
        Button("Export", toolbar).gameObject.AddComponent<ExportShape>();

        GameObject collisionButton = Button("Collision", toolbar).gameObject;
        collisionButton.AddComponent<ButtonSupervised>();
        Collision collision = collisionButton.AddComponent<Collision>();
        collision._iconPlay = Label("Play", collisionButton.transform, "check collisions").gameObject;
        collision._iconStop = Label("Stop", collisionButton.transform, "stop").gameObject;
        collision._loading = loading;
        collision._displayedBoxCollisions = new System.Collections.Generic.List<GameObject>();

        GameObject sectionButton = Button("CrossSection", toolbar).gameObject;
        sectionButton.AddComponent<ButtonSupervised>();
        CrossSection section = sectionButton.AddComponent<CrossSection>();
        section._iconPlay = Label("Play", sectionButton.transform, "cross-section").gameObject;
        section._iconStop = Label("Stop", sectionButton.transform, "stop").gameObject;
        section._slider = Ui("CrossSectionSlider", canvas).AddComponent<Slider>();
        section._sliderText = Label("Label", section._slider.transform, "");
        section._fileLister = lister;
        for (int i = 0; i < toolbar.childCount; i++) At(toolbar.GetChild(i), 0, 0.5f, 4 + 124 * i, 0, 120, 32);
        At(section._slider, 0.5f, 0, 0, 8, 400, 20); At(section._sliderText, 1, 0.5f, 88, 0, 80, 20); // bottom middle, its value beside it

        Label("Density", canvas, "0 %").gameObject.AddComponent<DensityDisplay>();
        Label("Height", canvas, "0 mm").gameObject.AddComponent<HeightDisplay>();
        At(canvas.Find("Density"), 0, 0, 4, 68, 200, 22); At(canvas.Find("Height"), 0, 0, 4, 44, 200, 22); // bottom left, over the licence panel
    }

    /// <summary>
    /// A row of the file list: selected and unselected backgrounds, the name button, hide and show.
    /// </summary>
    static GameObject BuildRow()
    {
        GameObject row = Ui("Row", prefabs);
        FileItem item = row.AddComponent<FileItem>();
        item.p_background_selected = Ui("Selected", row.transform, typeof(Image)).GetComponent<Image>();
        item.p_background_unselected = Ui("Unselected", row.transform, typeof(Image)).GetComponent<Image>();
        item.b_main = Button("Name", row.transform);
        item.t_fileName = Label("FileName", item.b_main.transform, "");
        item.b_hide = Button("Hidden", row.transform, "hidden: show");
        item.b_show = Button("Shown", row.transform, "shown: hide");
        Strip(row, 0, 24); Fill(item.p_background_selected); Fill(item.p_background_unselected); Fill(item.b_main, 0, 0, 90, 0);
        At(item.b_hide, 1, 0.5f, -2, 0, 86, 22); At(item.b_show, 1, 0.5f, -2, 0, 86, 22);
        return row;
    }

    /// <summary>
    /// The gizmo: three axis handles and three arcs, each with a mesh, a collider and its colour.
    /// </summary>
    static Guizmo BuildGizmo()
    {
        GameObject root = new GameObject("Guizmo");
        root.SetActive(false);
        Guizmo guizmo = root.AddComponent<Guizmo>();
        guizmo._gizmo = new GameObject("Gizmo");
        guizmo._gizmo.transform.SetParent(root.transform, false);
        float size = 30f;
        guizmo._x = Handle(guizmo._gizmo, "AxisX", "RedX", Vector3.zero, Vector3.right * size);
        guizmo._y = Handle(guizmo._gizmo, "AxisY", "GreenY", Vector3.zero, Vector3.forward * size);
        guizmo._z = Handle(guizmo._gizmo, "AxisZ", "BlueZ", Vector3.zero, Vector3.up * size);
        // each arc in the plane about whose axis its drag is measured (Guizmo: X about x, Y about z, Z about y)
        guizmo._arcX = Handle(guizmo._gizmo, "ArcX", "RedX", Arc(size, Vector3.up, Vector3.forward));
        guizmo._arcY = Handle(guizmo._gizmo, "ArcY", "GreenY", Arc(size, Vector3.right, Vector3.up));
        guizmo._arcZ = Handle(guizmo._gizmo, "ArcZ", "BlueZ", Arc(size, Vector3.right, Vector3.forward));
        // Hidden until a shape is selected, as clearShapesGuizmo leaves it.
        guizmo._gizmo.SetActive(false);
        root.SetActive(true);
        return guizmo;
    }

    /// <summary>A quarter circle of the radius in the plane of the two axes.</summary>
    static Vector3[] Arc(float radius, Vector3 a, Vector3 b)
    {
        Vector3[] points = new Vector3[9];
        for (int i = 0; i < points.Length; i++)
        {
            float angle = Mathf.PI / 2 * i / (points.Length - 1);
            points[i] = (a * Mathf.Cos(angle) + b * Mathf.Sin(angle)) * radius;
        }
        return points;
    }

    static GameObject Handle(GameObject gizmo, string name, string material, params Vector3[] points)
    {
        GameObject handle = Drawer.create_ligne(points, material, name, 2f, false);
        handle.transform.SetParent(gizmo.transform, false);
        handle.AddComponent<MeshCollider>();
        // The handles come before the shapes (zOrder 1) where both are under the pointer.
        handle.AddComponent<Button3D>().zOrder = 0;
        return handle;
    }

    /// <summary>A UI object under the parent, with the components.</summary>
    public static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>A text; on a button or a field it fills it.</summary>
    public static Text Label(string name, Transform parent, string text)
    {
        Text t = Ui(name, parent, typeof(Text)).GetComponent<Text>();
        t.text = text;
        if (parent.GetComponent<Selectable>() != null) Fill(t);
        return t;
    }

    static RectTransform RectOf(UnityEngine.Object o) { return (RectTransform)(o is GameObject g ? g.transform : ((Component)o).transform); }

    /// <summary>Places a UI object w × h at a point of its parent (ax, ay from 0 to 1; also its own pivot), moved by x, y pixels.</summary>
    public static void At(UnityEngine.Object o, float ax, float ay, float x, float y, float w, float h)
    {
        RectTransform r = RectOf(o);
        r.anchorMin = r.anchorMax = r.pivot = new Vector2(ax, ay);
        r.anchoredPosition = new Vector2(x, y);
        r.sizeDelta = new Vector2(w, h);
    }

    /// <summary>Stretches a UI object over its parent, less the margins in pixels.</summary>
    public static void Fill(UnityEngine.Object o, float left = 0, float bottom = 0, float right = 0, float top = 0)
    {
        RectTransform r = RectOf(o);
        r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.pivot = new Vector2(0.5f, 0.5f);
        r.sizeDelta = new Vector2(-left - right, -bottom - top);
        r.anchoredPosition = new Vector2((left - right) / 2, (bottom - top) / 2);
    }

    /// <summary>A strip h high across the parent's width, top pixels down from its top.</summary>
    public static void Strip(UnityEngine.Object o, float top, float h)
    {
        RectTransform r = RectOf(o);
        r.anchorMin = new Vector2(0, 1); r.anchorMax = Vector2.one; r.pivot = new Vector2(0.5f, 1);
        r.anchoredPosition = new Vector2(0, -top);
        r.sizeDelta = new Vector2(0, h);
    }

    /// <summary>The parent's children from the first one on, as strips h high, a step apart, top down.</summary>
    public static void Stack(Transform parent, float h, float step, int first = 0)
    {
        for (int i = first; i < parent.childCount; i++) Strip(parent.GetChild(i), (i - first) * step, h);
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
