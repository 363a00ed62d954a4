using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The scene's views and 3D interaction: the main camera, the UI's event system, the RTG focus
/// camera and the view of its orientation cube, the floating value field.
/// </summary>
public static partial class Scene
{
    /// <summary>Where the orientation cube of the focus camera sits, out of the main camera's reach.</summary>
    public static readonly Vector3 rtgCubeCentre = new Vector3(0, -10000, 0);

    public static void BuildViews()
    {
        // The main camera looks at the build volume's centre (the origin) from the front right, above.
        GameObject main = Engine.AllObjects().First(g => g.tag == "MainCamera");
        Camera camera = main.AddComponent<Camera>();
        camera.farClipPlane = 5000;
        main.AddComponent<CAO_controller>().setAngles(new Vector2(-40, 30));
        new GameObject("EventSystem", typeof(EventSystem));

        // The RTG focus camera turns about the build volume's centre.
        GameObject focus = new GameObject("Focus Camera", typeof(Camera));
        focus.GetComponent<Camera>().enabled = false;
        focus.transform.rotation = main.transform.rotation;
        focus.transform.position = main.transform.position;
        focus.AddComponent<RTG.RTFocusCamera>().focusDistance = 500;

        // The view of the focus camera's cube, in the bottom right corner: a pivot on the cube's
        // centre turned as the main camera is, its camera behind it.
        Transform pivot = Add<RTG_CameraFollower>("RTG Cube View").transform;
        pivot.position = rtgCubeCentre;
        Camera cube = Add<Camera>("RTG Cube Camera", pivot);
        cube.transform.localPosition = new Vector3(0, 0, -3);
        cube.fieldOfView = 40;
        cube.farClipPlane = 10;
        cube.depth = 1;
        cube.rect = new Rect(0.89f, 0.02f, 0.1f, 0.18f);

        // The floating value field: a title, the field and its unit, shown by its manager.
        GameObject field = new GameObject("WorldTextField");
        field.transform.SetParent(prefabs, false);
        WorldTextField wtf = field.AddComponent<WorldTextField>();
        wtf._title = Label("Title", field.transform, "x :");
        wtf._if = Field("Value", field.transform, "0");
        wtf._if.contentType = InputField.ContentType.DecimalNumber;
        wtf._unit = Label("Unit", field.transform, "mm");
        Add<WorldTextFieldManager>("WorldTextFieldManager")._prefabWorldTextField = field;
    }
}
