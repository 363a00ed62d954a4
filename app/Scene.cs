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
        RunLoading loading = Ui("Loading", canvas).AddComponent<RunLoading>();
        loading._container = Ui("Progress", loading.transform);
        loading._status = Label("Status", loading._container.transform, "");
        loading._statusBis = Label("File", loading._container.transform, "");
        loading._container.SetActive(false);

        OptionsManager options = Ui("Options", canvas).AddComponent<OptionsManager>();
        options.if_width = Field("PrinterWidth", options.transform);
        options.if_height = Field("PrinterHeight", options.transform);
        options.if_depth = Field("PrinterDepth", options.transform);
        Add<BuildChamber>("BuildChamber")._om = options;

        GuizmoUIPositionManager panel = Ui("PositionPanel", canvas).AddComponent<GuizmoUIPositionManager>();
        panel.mainContainer = Ui("Fields", panel.transform);
        panel.go_otherContainer = new GameObject[0];
        panel.if_pos_x = Field("PosX", panel.mainContainer.transform);
        panel.if_pos_y = Field("PosY", panel.mainContainer.transform);
        panel.if_pos_z = Field("PosZ", panel.mainContainer.transform);
        panel.if_rot_x = Field("RotX", panel.mainContainer.transform);
        panel.if_rot_y = Field("RotY", panel.mainContainer.transform);
        panel.if_rot_z = Field("RotZ", panel.mainContainer.transform);

        Guizmo guizmo = BuildGizmo();

        SharedShapes shapes = Add<SharedShapes>("SharedShapes");
        shapes._guizmo = guizmo;

        FileLister lister = Ui("FileList", canvas).AddComponent<FileLister>();
        lister._mainContainer = Ui("Panel", lister.transform);
        lister._itemContainer = Ui("Items", lister._mainContainer.transform);
        lister._action_fall = Button("Fall", lister._mainContainer.transform, "Fall");
        lister._action_duplicate = Button("Duplicate", lister._mainContainer.transform, "Duplicate");
        lister._action_join = Button("Join", lister._mainContainer.transform, "Join");
        lister._action_remove = Button("Remove", lister._mainContainer.transform, "Remove");
        lister._action_sortBS = Button("SortBigSmall", lister._mainContainer.transform, "Big to small");
        lister._action_sortSB = Button("SortSmallBig", lister._mainContainer.transform, "Small to big");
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

        Label("Density", canvas, "0 %").gameObject.AddComponent<DensityDisplay>();
        Label("Height", canvas, "0 mm").gameObject.AddComponent<HeightDisplay>();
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
        guizmo._arcX = Handle(guizmo._gizmo, "ArcX", "RedX", Arc(size, Vector3.right, Vector3.forward));
        guizmo._arcY = Handle(guizmo._gizmo, "ArcY", "GreenY", Arc(size, Vector3.up, Vector3.forward));
        guizmo._arcZ = Handle(guizmo._gizmo, "ArcZ", "BlueZ", Arc(size, Vector3.right, Vector3.up));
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
        handle.AddComponent<Button3D>();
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
