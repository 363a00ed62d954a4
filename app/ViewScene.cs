using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's views and 3D interaction: the floating value field.
/// </summary>
public static partial class Scene
{
    public static void BuildViews()
    {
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
