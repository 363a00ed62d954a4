using UnityEngine;

/// <summary>
/// The main camera's controller: the camera turns about a point (its position) by two angles,
/// xDeg about the vertical and yDeg above the horizon, looking at the point from the distance.
/// It is placed every frame, orthographic or perspective as the options say; the orthographic
/// picture shows what the perspective one shows at the point.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CAO_controller : CAO
{
    public static float xDeg = 0.0f;
    public static float yDeg = 0.0f;
    public float distance = 500.0f;

    private Vector3 position = Vector3.zero;
    private Camera _camera;

    void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    void Update()
    {
        Quaternion rotation = Quaternion.Euler(yDeg, xDeg, 0);
        transform.rotation = rotation;
        transform.position = position - rotation * Vector3.forward * distance;
        _camera.orthographic = OptionsManager.isOrthographic;
        _camera.orthographicSize = distance * Mathf.Tan(_camera.fieldOfView * Mathf.Deg2Rad / 2);
    }

    public override Vector2 getAngles()
    {
        return new Vector2(xDeg, yDeg);
    }

    public override void setAngles(Vector2 v)
    {
        xDeg = v.x;
        yDeg = v.y;
    }

    public override Vector3 getPosition()
    {
        return position;
    }

    public override void setPosition(Vector3 v)
    {
        position = v;
    }
}
