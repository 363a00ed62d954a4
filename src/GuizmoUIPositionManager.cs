/*
 * Drives a panel of six numeric input fields that show and edit the position and rotation of the
 * current shapes. A user edit parses its group of three fields and passes the result to the
 * callback set through onPositionMoved or onRotationMoved. It then records a before/after entry
 * with Historique, whose before half comes from snapshots taken in show(), setValues or the
 * previous edit. Code that writes field text sets lockTriggers so the listeners ignore it.
 * setPosition, addRotation and the two send methods swap y and z, so the second field holds world
 * Z and the third world Y; setValues and getValues do not swap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuizmoUIPositionManager : SingletonUI<GuizmoUIPositionManager>
{
    public GameObject mainContainer;
    public GameObject[] go_otherContainer;
    public InputField if_pos_x;
    public InputField if_pos_y;
    public InputField if_pos_z;
    public InputField if_rot_x;
    public InputField if_rot_y;
    public InputField if_rot_z;

    /// <summary>
    /// Single receivers of the parsed values, and registering again replaces the earlier one. The
    /// position callback gets absolute coordinates; the rotation one gets a per-edit change in
    /// degrees.
    /// </summary>
    private Action<Vector3> _functionOnPositionIfChanged;
    private Action<Vector3> _functionOnRotationIfChanged;

    /// <summary>
    /// True while code rather than the user writes field text, so the onValueChanged listeners
    /// added in Start return without sending or recording history.
    /// </summary>
    private bool lockTriggers = false;

    /// <summary>
    /// Before-state for the next history entry: the current shapes' positions and rotations in
    /// getCurrentShapeName() order, the gizmo position and the panel values. Each successful send
    /// replaces it with the after-state it just recorded.
    /// </summary>
    List<Vector3> _prevPosition;
    List<Quaternion> _prevRotation;
    Vector3 _prevPositionGizmo;
    Tuple<Vector3, Vector3> _prevUiGuizmoValues;

    // Start is called before the first frame update
    void Start()
    {
        lockTriggers = false;
        hide();
        clearValues();
        // DecimalNumber allows a leading minus, so a field can briefly hold just "-" while a
        // negative number is typed; the parsers read that, like an empty field, as 0.
        if_pos_x.contentType = InputField.ContentType.DecimalNumber;
        if_pos_y.contentType = InputField.ContentType.DecimalNumber;
        if_pos_z.contentType = InputField.ContentType.DecimalNumber;
        if_rot_x.contentType = InputField.ContentType.DecimalNumber;
        if_rot_y.contentType = InputField.ContentType.DecimalNumber;
        if_rot_z.contentType = InputField.ContentType.DecimalNumber;
        // Each change to any one field re-reads all three fields of its group, so typing "12"
        // sends once for "1" and again for "12", each time with its own history entry.
        if_pos_x.onValueChanged.AddListener((value) =>
        {
            sendNewPosition();
        });
        if_pos_y.onValueChanged.AddListener((value) =>
        {
            sendNewPosition();
        });
        if_pos_z.onValueChanged.AddListener((value) =>
        {
            sendNewPosition();
        });

        if_rot_x.onValueChanged.AddListener((value) =>
        {
            sendNewRotation();
        });
        if_rot_y.onValueChanged.AddListener((value) =>
        {
            sendNewRotation();
        });
        if_rot_z.onValueChanged.AddListener((value) =>
        {
            sendNewRotation();
        });
    }

    /// <summary>
    /// Shows the panel and snapshots the shapes, gizmo position and field values as the
    /// before-state of the first edit.
    /// </summary>
    public void show()
    {
        mainContainer.SetActive(true);
        if (this._prevPosition != null)
        {
            this._prevPosition.Clear();
        }
        if (this._prevRotation != null)
        {
            this._prevRotation.Clear();
        }
        this._prevPosition = new List<Vector3>();
        this._prevRotation = new List<Quaternion>();
        this._prevPositionGizmo = SharedShapes.getGizmoPosition();
        this._prevUiGuizmoValues = this.getValues();
        foreach (string name in SharedShapes.getCurrentShapeName())
        {
            this._prevPosition.Add(SharedShapes._shapesGo[name].transform.position);
            this._prevRotation.Add(SharedShapes._shapesGo[name].transform.rotation);
        }
    }
    public void hide()
    {
        mainContainer.SetActive(false);
    }

    /// <summary>
    /// Fills the position fields without firing the listeners, rounded to two decimals in invariant
    /// culture; world (1, 2, 3) shows as 1.00, 3.00, 2.00.
    /// </summary>
    public void setPosition(Vector3 pos)
    {
        lockTriggers = true;
        if_pos_x.text = pos.x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        if_pos_y.text = pos.z.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        if_pos_z.text = pos.y.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        lockTriggers = false;
    }

    /// <summary>
    /// Rotation in field order and degrees that the next typed rotation is measured against.
    /// </summary>
    public Vector3 currentEulerValues;
    /// <summary>
    /// Adds a rotation to what the fields show and moves currentEulerValues along, so the addition
    /// is not sent back as a typed change. Each Euler angle is first folded into -180..180: an x
    /// angle of 270 becomes -90, so a field holding 10 turns into -80. Each sum is then reduced
    /// with %, which keeps its sign (-400 becomes -40). If a field can't be parsed, nothing is
    /// written.
    /// </summary>
    public void addRotation(Quaternion rot)
    {
        bool pX = string.IsNullOrEmpty(if_rot_x.text) || if_rot_x.text == "-";
        bool pY = string.IsNullOrEmpty(if_rot_y.text) || if_rot_y.text == "-";
        bool pZ = string.IsNullOrEmpty(if_rot_z.text) || if_rot_z.text == "-";

        try
        {
            float vX = pX ? 0 : float.Parse(if_rot_x.text, System.Globalization.CultureInfo.InvariantCulture);
            float vY = pY ? 0 : float.Parse(if_rot_y.text, System.Globalization.CultureInfo.InvariantCulture);
            float vZ = pZ ? 0 : float.Parse(if_rot_z.text, System.Globalization.CultureInfo.InvariantCulture);
            vX += rot.eulerAngles.x % 360 > 180 ? rot.eulerAngles.x % 360 - 360 : rot.eulerAngles.x % 360;
            vZ += rot.eulerAngles.y % 360 > 180 ? rot.eulerAngles.y % 360 - 360 : rot.eulerAngles.y % 360;
            vY += rot.eulerAngles.z % 360 > 180 ? rot.eulerAngles.z % 360 - 360 : rot.eulerAngles.z % 360;
            vX %= 360;
            vY %= 360;
            vZ %= 360;
            lockTriggers = true;
            if_rot_x.text = vX.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            if_rot_y.text = vY.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            if_rot_z.text = vZ.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            lockTriggers = false;
            currentEulerValues = new Vector3(vX,vY,vZ);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Writes the fields as given without firing the listeners, then re-snapshots the shapes so the
    /// next edit's entry starts from what is now shown.
    /// </summary>
    public void setValues(Vector3 pos, Vector3 rot)
    {
        lockTriggers = true;
        if_pos_x.text = pos.x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        if_pos_y.text = pos.y.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        if_pos_z.text = pos.z.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        if_rot_x.text = rot.x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        if_rot_y.text = rot.y.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        if_rot_z.text = rot.z.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        lockTriggers = false;
        // Undo and redo set the fields after the shapes: the next typed rotation and the next
        // edit's before-state start from here, as after show() and addRotation.
        currentEulerValues = rot;
        this._prevPosition = new List<Vector3>(SharedShapes.getCurrentShapePositions());
        this._prevRotation = new List<Quaternion>(SharedShapes.getCurrentShapeRotation());
        this._prevPositionGizmo = SharedShapes.getGizmoPosition();
        this._prevUiGuizmoValues = this.getValues();
    }

    /// <summary>
    /// Reads the six fields in on-screen order; empty or "-" counts as 0, and text float.Parse
    /// cannot read throws to the caller.
    /// </summary>
    public Tuple<Vector3, Vector3> getValues()
    {
        bool pX = string.IsNullOrEmpty(if_pos_x.text) || if_pos_x.text=="-";
        bool pY = string.IsNullOrEmpty(if_pos_y.text) || if_pos_y.text == "-";
        bool pZ = string.IsNullOrEmpty(if_pos_z.text) || if_pos_z.text == "-";
        float vPX = pX ? 0 : float.Parse(if_pos_x.text, System.Globalization.CultureInfo.InvariantCulture);
        float vPY = pY ? 0 : float.Parse(if_pos_y.text, System.Globalization.CultureInfo.InvariantCulture);
        float vPZ = pZ ? 0 : float.Parse(if_pos_z.text, System.Globalization.CultureInfo.InvariantCulture);
        Vector3 pos = new Vector3(vPX, vPY, vPZ);

        bool rX = string.IsNullOrEmpty(if_rot_x.text) || if_rot_x.text == "-";
        bool rY = string.IsNullOrEmpty(if_rot_y.text) || if_rot_y.text == "-";
        bool rZ = string.IsNullOrEmpty(if_rot_z.text) || if_rot_z.text == "-";
        float vRX = rX ? 0 : float.Parse(if_rot_x.text, System.Globalization.CultureInfo.InvariantCulture);
        float vRY = rY ? 0 : float.Parse(if_rot_y.text, System.Globalization.CultureInfo.InvariantCulture);
        float vRZ = rZ ? 0 : float.Parse(if_rot_z.text, System.Globalization.CultureInfo.InvariantCulture);
        Vector3 rot = new Vector3(vRX, vRY, vRZ);
        return new Tuple<Vector3, Vector3>(pos, rot);
    }

    public void onPositionMoved(Action<Vector3> _function)
    {
        this._functionOnPositionIfChanged = _function;
    }

    public void onRotationMoved(Action<Vector3> _function)
    {
        this._functionOnRotationIfChanged = _function;
    }

    /// <summary>
    /// Sends the world position, turning the second and third fields back into Z and Y, then
    /// records the shapes' state before and after the callback as one history entry.
    /// </summary>
    private void sendNewPosition()
    {
        if (lockTriggers) return;
        bool pX = string.IsNullOrEmpty(if_pos_x.text) || if_pos_x.text == "-";
        bool pY = string.IsNullOrEmpty(if_pos_y.text) || if_pos_y.text == "-";
        bool pZ = string.IsNullOrEmpty(if_pos_z.text) || if_pos_z.text == "-";
        // On any exception here the before-state is kept, so the next successful edit's entry
        // spans from the last recorded state.
        try
        {
            float vX = pX ? 0 : float.Parse(if_pos_x.text, System.Globalization.CultureInfo.InvariantCulture);
            float vY = pY ? 0 : float.Parse(if_pos_y.text, System.Globalization.CultureInfo.InvariantCulture);
            float vZ = pZ ? 0 : float.Parse(if_pos_z.text, System.Globalization.CultureInfo.InvariantCulture);
            this._functionOnPositionIfChanged(new Vector3(vX, vZ, vY));

            List<Vector3> currentPosition = new List<Vector3>();
            List<Quaternion> currentRotation = new List<Quaternion>();
            var currentPositionGizmo= SharedShapes.getGizmoPosition();
            var currentGuizmoValues = this.getValues();
            foreach (string name in SharedShapes.getCurrentShapeName())
            {
                currentPosition.Add(SharedShapes._shapesGo[name].transform.position);
                currentRotation.Add(SharedShapes._shapesGo[name].transform.rotation);
            }
            SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateMoveRotate(
                            SharedShapes.getCurrentShapeName(),
                            _prevPosition.ToArray(),
                            currentPosition.ToArray(),
                            _prevRotation.ToArray(),
                            currentRotation.ToArray(),
                            _prevPositionGizmo,
                            currentPositionGizmo,
                            _prevUiGuizmoValues.Item1,
                            _prevUiGuizmoValues.Item2,
                            currentGuizmoValues.Item1,
                            currentGuizmoValues.Item2
                        ));
            // The after-state becomes the next edit's before-state, so consecutive entries chain
            // without gaps.
            this._prevPosition = currentPosition;
            this._prevRotation = currentRotation;
            this._prevPositionGizmo = currentPositionGizmo;
            this._prevUiGuizmoValues = currentGuizmoValues;
        }
        catch (System.Exception) { Debug.Log("error parsing"); }
    }

    /// <summary>
    /// Like sendNewPosition, but the callback gets a change, not an absolute value. With
    /// currentEulerValues (0, 10, 0) and the fields now reading 0, 25, 0, the change is (0, 15, 0),
    /// passed as (0, 0, 15). Exceptions are dropped without logging.
    /// </summary>
    private void sendNewRotation()
    {
        if (lockTriggers) return;
        bool rX = string.IsNullOrEmpty(if_rot_x.text) || if_rot_x.text == "-";
        bool rY = string.IsNullOrEmpty(if_rot_y.text) || if_rot_y.text == "-";
        bool rZ = string.IsNullOrEmpty(if_rot_z.text) || if_rot_z.text == "-";
        try
        {
            float vRX = rX ? 0 : float.Parse(if_rot_x.text, System.Globalization.CultureInfo.InvariantCulture);
            float vRY = rY ? 0 : float.Parse(if_rot_y.text, System.Globalization.CultureInfo.InvariantCulture);
            float vRZ = rZ ? 0 : float.Parse(if_rot_z.text, System.Globalization.CultureInfo.InvariantCulture);

            float finalRotation_x = vRX - currentEulerValues.x;
            float finalRotation_y = vRY - currentEulerValues.y;
            float finalRotation_z = vRZ - currentEulerValues.z;
            // Stored before the callback runs, so the next keystroke's change is measured from
            // these values.
            currentEulerValues = new Vector3(vRX, vRY, vRZ);
            this._functionOnRotationIfChanged(new Vector3(finalRotation_x, finalRotation_z, finalRotation_y));
            List<Vector3> currentPosition = new List<Vector3>();
            List<Quaternion> currentRotation = new List<Quaternion>();
            var currentPositionGizmo = SharedShapes.getGizmoPosition();
            var currentGuizmoValues = this.getValues();
            foreach (string name in SharedShapes.getCurrentShapeName())
            {
                currentPosition.Add(SharedShapes._shapesGo[name].transform.position);
                currentRotation.Add(SharedShapes._shapesGo[name].transform.rotation);
            }
            SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateMoveRotate(
                            SharedShapes.getCurrentShapeName(),
                            _prevPosition.ToArray(),
                            currentPosition.ToArray(),
                            _prevRotation.ToArray(),
                            currentRotation.ToArray(),
                            _prevPositionGizmo,
                            currentPositionGizmo,
                            _prevUiGuizmoValues.Item1,
                            _prevUiGuizmoValues.Item2,
                            currentGuizmoValues.Item1,
                            currentGuizmoValues.Item2
                        ));
            this._prevPosition = currentPosition;
            this._prevRotation = currentRotation;
            this._prevPositionGizmo = currentPositionGizmo;
            this._prevUiGuizmoValues = currentGuizmoValues;
        }
        catch (System.Exception) { }
    }

    /// <summary>
    /// Sets every field to "0.0" and the rotation baseline to zero without firing the listeners;
    /// the before-state snapshots stay as they were.
    /// </summary>
    public void clearValues()
    {
        currentEulerValues = new Vector3(0, 0, 0);
        lockTriggers = true;
        if_pos_x.text = "0.0";
        if_pos_y.text = "0.0";
        if_pos_z.text = "0.0";
        if_rot_x.text = "0.0";
        if_rot_y.text = "0.0";
        if_rot_z.text = "0.0";
        lockTriggers = false;
    }
}
