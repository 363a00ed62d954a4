using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The scene's views and 3D interaction: the main camera and its controller, the UI's event
/// system, the two orientation cubes each in a corner view turned as the main camera is (one moves
/// the camera controllers, the other the RTG focus camera), the floating value field.
/// </summary>
public static partial class Scene
{
    static readonly string[] sides = { "Front", "Back", "Left", "Right", "Top", "Bottom" };

    public static void BuildViews()
    {
        // The main camera looks at the build volume's centre (the origin) from the front right, above.
        GameObject main = Engine.AllObjects().First(g => g.tag == "MainCamera");
        main.AddComponent<Camera>().farClipPlane = 5000;
        CAO_controller controller = main.AddComponent<CAO_controller>();
        controller.distance = 500;
        CAO_controller.xDeg = -40;
        CAO_controller.yDeg = 30;
        new GameObject("EventSystem", typeof(EventSystem));

        // The RTG focus camera turns about the build volume's centre too.
        GameObject focus = new GameObject("Focus Camera", typeof(Camera));
        focus.GetComponent<Camera>().enabled = false;
        focus.transform.rotation = Quaternion.Euler(CAO_controller.yDeg, CAO_controller.xDeg, 0);
        focus.transform.position = -focus.transform.forward * controller.distance;
        focus.AddComponent<RTG.RTFocusCamera>().focusDistance = controller.distance;

        // Top right: the cube that moves the camera controllers.
        GameObject cube = CubeView("Orientation", new Vector3(0, -20000, 0), new Rect(0.89f, 0.8f, 0.1f, 0.18f), "orientationGeneralWhite", false);
        cube.AddComponent<OritentationGeneral>()._cameraControllers = new CAO[] { controller };
        // Bottom right: the focus camera's cube, with a side marker beside each face.
        cube = CubeView("RTG Orientation", new Vector3(0, -10000, 0), new Rect(0.89f, 0.02f, 0.1f, 0.18f), "orientationGeneralDark", true);
        RTG_OrientationGenerale rtg = cube.AddComponent<RTG_OrientationGenerale>();
        rtg._focusCamera = RTG.RTFocusCamera.Get;
        rtg._cameraOrientationGenerale = Commands.Find("RTG Orientation View/Camera").GetComponent<Camera>();

        // The floating value field: a title, the field and its unit, shown by its manager.
        GameObject field = new GameObject("WorldTextField");
        field.transform.SetParent(prefabs, false);
        WorldTextField wtf = field.AddComponent<WorldTextField>();
        wtf._title = Label("Title", field.transform, "x :");
        wtf._if = Field("Value", field.transform, "0");
        wtf._if.contentType = InputField.ContentType.DecimalNumber;
        wtf._unit = Label("Unit", field.transform, "mm");
        At(wtf._title, 0.5f, 0.5f, -70, 0, 40, 24); At(wtf._if, 0.5f, 0.5f, 0, 0, 100, 24); At(wtf._unit, 0.5f, 0.5f, 70, 0, 40, 24); // in a row
        Add<WorldTextFieldManager>("WorldTextFieldManager")._prefabWorldTextField = field;
    }

    /// <summary>
    /// A unit cube of six faces (buttons named after their side; the Front face looks toward -z,
    /// the side a Front view looks from) far from the build volume, and its corner view: a pivot on
    /// the cube turned as the main camera is, with a camera behind it that sees only the cube.
    /// </summary>
    static GameObject CubeView(string name, Vector3 centre, Rect corner, string material, bool markers)
    {
        GameObject cube = new GameObject(name);
        cube.transform.position = centre;
        Vector3[] normals = { Vector3.back, Vector3.forward, Vector3.left, Vector3.right, Vector3.up, Vector3.down };
        for (int i = 0; i < sides.Length; i++)
        {
            GameObject face = GameObject.CreatePrimitive(PrimitiveType.Quad);
            face.name = sides[i];
            face.transform.SetParent(cube.transform, false);
            face.transform.localRotation = Quaternion.LookRotation(-normals[i], normals[i].y == 0 ? Vector3.up : Vector3.forward);
            face.transform.localPosition = normals[i] * 0.5f;
            face.GetComponent<MeshRenderer>().material = Material_manager.get(material);
            Button3D button = face.AddComponent<Button3D>();
            button._targetGraphic = markers ? new[] { face, Marker(sides[i] + " marker", face.transform) } : new[] { face };
        }
        GameObject pivot = new GameObject(name + " View", typeof(RTG_CameraFollower));
        pivot.transform.position = centre;
        Camera camera = Add<Camera>("Camera", pivot.transform);
        camera.transform.localPosition = new Vector3(0, 0, -3);
        camera.fieldOfView = 40;
        camera.farClipPlane = 10;
        camera.depth = 1;
        camera.rect = corner;
        return cube;
    }

    /// <summary>A small triangle beyond the face, pointing at it; no collider.</summary>
    static GameObject Marker(string name, Transform face)
    {
        GameObject marker = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        marker.transform.SetParent(face, false);
        marker.transform.localPosition = new Vector3(0, 0, -0.3f);
        Mesh mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(-0.15f, -0.1f, 0), new Vector3(0.15f, -0.1f, 0), new Vector3(0, 0.1f, 0) };
        mesh.triangles = new[] { 0, 2, 1 };
        marker.GetComponent<MeshFilter>().mesh = mesh;
        marker.GetComponent<MeshRenderer>().material = Material_manager.get("orientationGeneralDark");
        marker.SetActive(false);
        return marker;
    }
}
