/*
 * Turns Unity's per-collider mouse messages into callbacks that other scripts register by passing
 * delegates, and each callback is tagged with this object's idKey. When useZOrder is on, the
 * object registers with MouseEventDispatcher in Start and forwards every mouse message to it
 * instead of handling the message here. The public Override* methods hold the handling that runs
 * when z-ordering is off. A press sets _clickBegin, and the release fires the up callback, then
 * the click callback only if the pointer is still over the object. Drags feed three two-sample
 * queues that yield a world-space delta, a signed angle around one axis, and a vertical screen
 * distance.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class Button3D : MonoBehaviour
{
    /// <summary>
    /// Passed unchanged as the string argument of every click, over, exit, down and up callback;
    /// setIdKey replaces it.
    /// </summary>
    public string idKey;
    /// <summary>
    /// Defaults to 1; inside this class it is only written, by disableZOrder.
    /// </summary>
    public int zOrder = 1;
    /// <summary>
    /// Decides, for each mouse message, between forwarding to MouseEventDispatcher and running the
    /// matching Override method here; Start also reads it once to decide registration.
    /// </summary>
    public bool useZOrder = true;

    /// <summary>
    /// Each *_defined flag becomes true when its setter stores a delegate and is never cleared
    /// here, so registering again only replaces the delegate.
    /// </summary>
    public bool _dragFunction_defined = false;
    /// <summary>
    /// The three drag queues each keep at most two samples; they are created in Start, so the drag
    /// and up handling rely on Start having run.
    /// </summary>
    private Queue<Vector3> _dragPosition;
    private Queue<Vector3> _dragCircularPosition;
    private Queue<Vector3> _dragLinearPosition;
    /// <summary>
    /// Receives the world-space difference between the last two drag samples.
    /// </summary>
    private Action<Vector3> _dragFunction;

    public bool _dragCWFunction_defined = false;
    private Action<float> _dragCWFunction;

    public bool _dragCCWFunction_defined = false;
    private Action<float> _dragCCWFunction;

    public bool _dragUpFunction_defined = false;
    private Action<float> _dragUpFunction;

    public bool _dragDownFunction_defined = false;
    private Action<float> _dragDownFunction;

    /// <summary>
    /// Maps the axis letter given to onDragCW or onDragCCW to the normal used for SignedAngle; it
    /// is only indexed after a projection for X, Y or Z succeeded, so other letters never reach it.
    /// </summary>
    private Dictionary<string, Vector3> _axis = new Dictionary<string, Vector3>()
    {
        { "X" , new Vector3(1f,0f,0f)},
        { "Y" , new Vector3(0f,1f,0f)},
        { "Z" , new Vector3(0f,0f,1f)}
    };
    /// <summary>
    /// Shared by onDragCW and onDragCCW, so whichever of the two was called last sets the axis for
    /// both directions.
    /// </summary>
    private string _axisChoice;


    /// <summary>
    /// True from a press on this object until the next release; it gates the click callback and
    /// holds back the cursor reset in the exit coroutine.
    /// </summary>
    private bool _clickBegin;
    private bool _clickFunction_defined = false;
    private Action<string> _clickFunction;

    //Mouse over:
    private bool _mouseOver = false;
    /// <summary>
    /// The over callback runs on every OverrideOnMouseOver call, and Unity sends OnMouseOver each
    /// frame the pointer stays on the collider.
    /// </summary>
    private bool _overFunctionDefined = false;
    private Action<string> _overFunction;

    //Mouse exit:
    private bool _exitFunctionDefined = false;
    private Action<string> _exitFunction;

    //Mouse down:
    private Action<string> _mouseDownFunction;
    private bool _mouseDownFunctionDefined = false;

    //Mouse up:
    private Action<string> _mouseUpFunction;
    private bool _mouseUpFunctionDefined = false;

    /// <summary>
    /// Optional; showDebugText and hideDebugText do nothing while it is null.
    /// </summary>
    public TextMesh _text3D;

    public GameObject[] _targetGraphic;

    // Start is called before the first frame update
    void Start()
    {
        // A capacity of 3 is only an initial size; the trimming loops in OverrideOnMouseDrag keep
        // two entries.
        _dragPosition = new Queue<Vector3>(3);
        _dragCircularPosition = new Queue<Vector3>(3);
        _dragLinearPosition = new Queue<Vector3>(3);

        // The ?. operator skips registration silently when no dispatcher instance exists;
        // disableZOrder and OnDestroy remove the registration again.
        if (useZOrder)
        {
            MouseEventDispatcher.Instance()?.AddMouseTarget(this.gameObject);
        }
    }

    /// <summary>
    /// The callback receives angles below zero, in degrees, between the last two projected samples.
    /// </summary>
    public void onDragCW(Action<float> fct, string axis)
    {
        this._dragCWFunction = fct;
        this._dragCWFunction_defined = true;
        this._axisChoice = axis;
    }


    /// <summary>
    /// The callback receives angles of zero or more, so a drag frame with no movement still calls
    /// it with 0.
    /// </summary>
    public void onDragCCW(Action<float> fct, string axis)
    {
        this._dragCCWFunction = fct;
        this._dragCCWFunction_defined = true;
        this._axisChoice = axis;
    }

    /// <summary>
    /// Receives half the vertical pixel distance of an upward move; it only fires while the axis
    /// projection succeeds, so it needs an axis set through onDragCW or onDragCCW.
    /// </summary>
    public void onDragUp(Action<float> fct)
    {
        this._dragUpFunction = fct;
        this._dragUpFunction_defined = true;
    }

    public void onDragDown(Action<float> fct)
    {
        this._dragDownFunction = fct;
        this._dragDownFunction_defined = true;
    }

    public void onClick(Action<string> fct)
    {
        this._clickFunction = fct;
        this._clickFunction_defined = true;
    }

    public void onOver(Action<string> fct)
    {
        this._overFunction = fct;
        this._overFunctionDefined = true;
    }


    public void onExit(Action<string> fct)
    {
        this._exitFunction = fct;
        this._exitFunctionDefined = true;
    }

    public void onDrag(Action<Vector3> fct)
    {
        this._dragFunction = fct;
        this._dragFunction_defined = true;
    }

    public void onMouseDown(Action<string> fct)
    {
        this._mouseDownFunction = fct;
        this._mouseDownFunctionDefined = true;
    }

    public void onMouseUp(Action<string> fct)
    {
        this._mouseUpFunction = fct;
        this._mouseUpFunctionDefined = true;
    }

    public void OnDestroy()
    {
        MouseEventDispatcher.Instance()?.RemoveMouseTarget(this.gameObject);
    }


    public void OnMouseDown()
    {

        // Presses over an EventSystem UI element are ignored, so clicks on panels do not reach the
        // 3D object.
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) { return; }

        // When forwarding, the dispatcher decides which target handles the press;
        // OverrideOnMouseDown is not called here.
        if (useZOrder)
        {
            MouseEventDispatcher.Instance()?.TriggerMouseDown(this);
            return;
        }

        OverrideOnMouseDown();
    }

    public void OnMouseEnter()
    {

        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) { return; }

        if (useZOrder)
        {
            MouseEventDispatcher.Instance()?.TriggerMouseEnter(this);
            return;
        }

        OverrideOnMouseEnter();
    }

    /// <summary>
    /// No UI-over check: leaving the button onto a panel is still an exit.
    /// </summary>
    public void OnMouseExit()
    {

        if (useZOrder)
        {
            MouseEventDispatcher.Instance()?.TriggerMouseExit(this);
            return;
        }

        OverrideOnMouseExit();
    }

    private void OnMouseOver()
    {

        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) { return; }

        if (useZOrder)
        {
            MouseEventDispatcher.Instance()?.TriggerMouseOver(this);
            return;
        }

        OverrideOnMouseOver();
    }

    /// <summary>
    /// Unlike enter and over, there is no UI check here, so a release over a panel still ends the
    /// click and clears the drag samples.
    /// </summary>
    private void OnMouseUp()
    {
        if (useZOrder)
        {
            MouseEventDispatcher.Instance()?.TriggerOnMouseUp(this);
            return;
        }

        OverrideOnMouseUp();
    }

    private void OnMouseDrag()
    {
        if (useZOrder)
        {
            MouseEventDispatcher.Instance()?.TriggerOnMouseDrag(this);
            return;
        }

        OverrideOnMouseDrag();
    }

    public void OverrideOnMouseDown()
    {
        if (_mouseDownFunctionDefined)
        {
            this._mouseDownFunction.Invoke(this.idKey);
        }

        // Set after the down callback, and the click callback depends on it. The next up clears
        // it, so a later up without a press on this button is no click.
        this._clickBegin = true;
    }

    /// <summary>
    /// Sets _mouseOver, which OverrideOnMouseUp requires for a click; no callback is invoked on
    /// enter.
    /// </summary>
    public void OverrideOnMouseEnter()
    {
        if (!_clickBegin) // si clic over on determine le clickeable
        {
            bool click = Input.GetMouseButtonDown(0);

        }
        this._mouseOver = true;
    }

    public void OverrideOnMouseExit()
    {
        // The coroutine waits while a click is in progress (until the up), then resets the cursor.
        StartCoroutine(coroutineWaitBeforeMouseExit());
        // Cleared at once, not after the coroutine, so a release after leaving the object produces
        // no click.
        this._mouseOver = false;
        if (this._exitFunctionDefined)
        {
            _exitFunction.Invoke(this.idKey);
        }

    }

    /// <summary>
    /// Checks at each frame end. Several exits during one click start several coroutines, and they
    /// all finish at the same release. Unity stops them if the object is disabled or destroyed
    /// first.
    /// </summary>
    private IEnumerator coroutineWaitBeforeMouseExit()
    {
        while (_clickBegin)
        {
            yield return new WaitForEndOfFrame();
        }
        Cursor.SetCursor(null, new Vector2(5, 5), CursorMode.Auto);// la taille du curseur dépend de la résolution de l'image

        yield return 0;
    }

    public void OverrideOnMouseOver()
    {
        if (!_clickBegin) // si clic over on determine le clickeable
        {
            bool click = Input.GetMouseButtonDown(0);

        }

        if (_overFunctionDefined)
        {
            this._overFunction.Invoke(this.idKey);
        }

    }

    /// <summary>
    /// Clears and replaces all three drag queues, so the first drag frame of the next drag has no
    /// earlier sample and reports no movement.
    /// </summary>
    public void OverrideOnMouseUp()
    {

        _dragCircularPosition.Clear();
        _dragLinearPosition.Clear();
        _dragPosition.Clear();
        _dragCircularPosition = new Queue<Vector3>(3);
        _dragLinearPosition = new Queue<Vector3>(3);
        _dragPosition = new Queue<Vector3>(3);

        // message up

        if (_mouseUpFunctionDefined)
        {
            this._mouseUpFunction.Invoke(this.idKey);
        }

        // Example: press here, drag off (exit clears _mouseOver), come back (enter sets it),
        // release: the click fires. If the release happens off the object, no click fires.
        if (this._mouseOver && this._clickBegin)
        {
            if (this._clickFunction_defined)
            {
                this._clickFunction.Invoke(this.idKey);
            }
        }
        // Cleared after both callbacks, which lets any waiting exit coroutine reset the cursor at
        // its next frame check.
        this._clickBegin = false;


    }

    public void OverrideOnMouseDrag()
    {
        if (_dragFunction_defined)
        {
            // The first drag frame has a single sample and sends Vector3.zero; after that, each
            // call compares only the previous and current sample.
            _dragPosition.Enqueue(Camera.main.ViewportToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, Camera.main.nearClipPlane)));
            while (_dragPosition.Count > 2)
            {
                _dragPosition.Dequeue();
            }
            Vector3 movement = Vector3.zero;
            if (_dragPosition.Count >= 2)
            {
                // Example: samples (1, 2, 0) then (1.5, 2, 0) give movement (0.5, 0, 0).
                movement = _dragPosition.ElementAt(1) - _dragPosition.ElementAt(0);
            }
            this._dragFunction.Invoke(movement);
        }

        // drag avec rotation

        Nullable<Vector3> mousePositionInWorldSpace;

        // The axis letter picks the plane that the mouse ray meets; any other value, including
        // null when no axis was set, skips both the rotation and the up/down sections.
        if (this._axisChoice == "X")
        {
            mousePositionInWorldSpace = this.getProjectedMousePosition_XAXIS();
        }
        else if (this._axisChoice == "Y")
        {
            mousePositionInWorldSpace = this.getProjectedMousePosition_YAXIS();
        }
        else if (this._axisChoice == "Z")
        {
            mousePositionInWorldSpace = this.getProjectedMousePosition_ZAXIS();
        }
        else
        {
            mousePositionInWorldSpace = null;
        }


        if (mousePositionInWorldSpace.HasValue)
        {
            this._dragCircularPosition.Enqueue(mousePositionInWorldSpace.Value);
            while (_dragCircularPosition.Count > 2)
            {
                _dragCircularPosition.Dequeue();
            }

            if (this._dragCircularPosition.Count >= 2)
            {
                Vector3 center = this.gameObject.transform.position;
                // SignedAngle turns from the older to the newer sample around the axis, centred on
                // the object, in the range -180 to 180. Example with axis Y and the centre at the
                // origin: (1,0,0) then (0,0,1) gives -90, so the CW callback runs.
                float angle = Vector3.SignedAngle(_dragCircularPosition.ElementAt(0) - center, _dragCircularPosition.ElementAt(1) - center, this._axis[this._axisChoice]);

                if (angle < 0)
                {
                    if (_dragCWFunction_defined)
                    {
                        this._dragCWFunction.Invoke(angle);
                    }
                }
                else
                {
                    if (_dragCCWFunction_defined)
                    {
                        this._dragCCWFunction.Invoke(angle);
                    }
                }
            }
        }



        // drag up and drag down

        if (mousePositionInWorldSpace.HasValue)
        {
            // Stores raw screen coordinates in pixels, not the projected point, even though the
            // section only runs when the projection succeeds.
            _dragLinearPosition.Enqueue(Input.mousePosition);
            while (_dragLinearPosition.Count > 2)
            {
                _dragLinearPosition.Dequeue();
            }
            
            if (_dragLinearPosition.Count >= 2)
            {
                // Example: y 100 then 110 pixels gives a distance of 10, so the up callback
                // receives 5; equal heights fire neither callback.
                if (_dragUpFunction_defined && _dragLinearPosition.ElementAt(0).y < _dragLinearPosition.ElementAt(1).y)
                {
                    Vector3 v1 = new Vector3(0, _dragLinearPosition.ElementAt(0).y, 0);
                    Vector3 v2 = new Vector3(0, _dragLinearPosition.ElementAt(1).y, 0);

                    this._dragUpFunction.Invoke(Vector3.Distance(v1, v2) * 0.5f);
                    
                }

                if (_dragDownFunction_defined && _dragLinearPosition.ElementAt(0).y > _dragLinearPosition.ElementAt(1).y)
                {
                    Vector3 v1 = new Vector3(0, _dragLinearPosition.ElementAt(0).y, 0);
                    Vector3 v2 = new Vector3(0, _dragLinearPosition.ElementAt(1).y, 0);

                    this._dragDownFunction.Invoke(Vector3.Distance(v1, v2) * 0.5f);
                }
            }
            
        }
    }

    /// <summary>
    /// SetNormalAndPosition defines the plane used, a plane through the object with normal Z, and
    /// replaces what the constructor set. Raycast fails and null is returned when the mouse ray is
    /// parallel to the plane or points away from it.
    /// </summary>
    private Nullable<Vector3> getProjectedMousePosition_ZAXIS()
    {
        Plane mPlane = new Plane(this.gameObject.transform.position, new Vector3(0, 0, 1));
        mPlane.SetNormalAndPosition(new Vector3(0, 0, 1), this.gameObject.transform.position);
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        float hitDist = 0.0f;
        if (mPlane.Raycast(ray, out hitDist))
        {
            return ray.GetPoint(hitDist);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same steps as the Z version, with a plane of normal Y through the object.
    /// </summary>
    private Nullable<Vector3> getProjectedMousePosition_YAXIS()
    {
        Plane mPlane = new Plane(this.gameObject.transform.position, new Vector3(0, 1, 0));
        mPlane.SetNormalAndPosition(new Vector3(0, 1, 0), this.gameObject.transform.position);
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        float hitDist = 0.0f;
        if (mPlane.Raycast(ray, out hitDist))
        {
            return ray.GetPoint(hitDist);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same steps as the Z version, with a plane of normal X through the object.
    /// </summary>
    private Nullable<Vector3> getProjectedMousePosition_XAXIS()
    {
        Plane mPlane = new Plane(this.gameObject.transform.position, new Vector3(1, 0, 0));
        mPlane.SetNormalAndPosition(new Vector3(1, 0, 0), this.gameObject.transform.position);
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        float hitDist = 0.0f;
        if (mPlane.Raycast(ray, out hitDist))
        {
            return ray.GetPoint(hitDist);
        }
        else
        {
            return null;
        }
    }

    public void showDebugText(string text)
    {
        // if exist, display
        if (this._text3D != null)
        {
            this._text3D.gameObject.SetActive(true);
            this._text3D.text = text;
        }
    }

    public void hideDebugText()
    {
        // if exist, hide
        if (this._text3D != null)
        {
            this._text3D.gameObject.SetActive(false);
        }
    }

    public void setIdKey(string key)
    {
        this.idKey = key;
    }

    /// <summary>
    /// After this, every mouse message is handled locally through the Override methods; Start's
    /// registration is not repeated.
    /// </summary>
    public void disableZOrder()
    {
        useZOrder = false;
        MouseEventDispatcher.Instance()?.RemoveMouseTarget(this.gameObject);
        zOrder = int.MaxValue; // pour que l'élément ne soit pas pris en compte dans les calculs de zorder
    }
}
