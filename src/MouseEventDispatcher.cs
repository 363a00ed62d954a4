/*
 * Routes mouse input among overlapping 3D buttons and handles clicks on empty space. Each Trigger
 * method raycasts from the main camera through the cursor and picks the Button3D hit with the
 * lowest zOrder. It forwards the event to that button only if the button was registered with
 * AddMouseTarget. LateUpdate treats a left press that no button, UI element or
 * RTG_OrientationGenerale click has claimed as a click outside: it starts a selection rectangle,
 * records an empty selection in the history, and clears shape highlights and the file list
 * selection. Static flags, shared by every instance, let a button press or a lockFuturClickTrigger
 * call suppress that outside click until the button is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MouseEventDispatcher : MonoBehaviour
{
    /// <summary>
    /// Used by the outside-click branch of LateUpdate to unselect all listed items, so it must be
    /// assigned whenever that branch can run.
    /// </summary>
    public FileLister fileLister;
    public bool isPersistant;

    /// <summary>
    /// Registry of GameObjects that may receive forwarded events; it is static, so every dispatcher
    /// shares it. List.Add accepts duplicates and Remove drops a single occurrence, so a target
    /// added twice needs two removals.
    /// </summary>
    private static List<GameObject> mouseActionItems = new List<GameObject>();
    private static MouseEventDispatcher _instance = null;

    /// <summary>
    /// Button that currently owns a drag; it is set in TriggerOnMouseDrag and cleared in
    /// TriggerOnMouseUp.
    /// </summary>
    private GameObject LastButton3DDraged = null;

    /// <summary>
    /// Both static flags block the outside-click branch of LateUpdate, and both are reset when the
    /// left button is released.
    /// </summary>
    private static bool _lockFuturClickTrigger = false;
    private static bool _isTrigged = false;
    /// <summary>
    /// Holds up to the last five cursor positions, filled in Update; First() is the oldest of them.
    /// </summary>
    private Queue<Vector3> _currentMousePosition;

    void Start()
    {
        // Static fields outlive objects from earlier scenes, so the flags are reset here.
        _lockFuturClickTrigger = false;
        _isTrigged = false;
        if (isPersistant)
        {
            DontDestroyOnLoad(this);
        }
    }

    private void Awake()
    {
        
        if (isPersistant)
        {
            // Unity's overloaded null check also treats a destroyed instance as missing, so a new
            // persistent dispatcher can take its place.
            if (!_instance)
            {
                _instance = this;
            }
            else
            {
                DestroyObject(gameObject);
            }

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A non-persistent dispatcher replaces any earlier one as the singleton.
            _instance = this;
        }
    }

    private void Update()
    {
        if (_currentMousePosition == null)
            _currentMousePosition = new Queue<Vector3>();

        _currentMousePosition.Enqueue(Input.mousePosition);
        // One position is added per frame, so Count is at most 6 here; the loop then runs once
        // (i=0 < 6-5) and leaves 5.
        if (_currentMousePosition.Count > 5)
        {
            for (int i = 0; i < _currentMousePosition.Count - 5; i++)
            {
                _currentMousePosition.Dequeue();
            }
            
        }
    }

    private void LateUpdate()
    {
        if (Input.GetMouseButtonDown(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() && !_isTrigged && !_lockFuturClickTrigger && !RTG_OrientationGenerale._isClicked)
        {
            // The rectangle starts at the oldest buffered position, up to four frames back, not at
            // the current cursor.
            SingletonUI<SelectionRectangle>.instance.beginSelection(_currentMousePosition.First());
            Debug.Log("clic outside : " + SharedShapes.getCurrentShapeName() + " selection");
  
            // Records a selection with no shape names in the history, then clears the outlines and
            // both kinds of gizmo.
            SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateSelection(SharedShapes.getCurrentShapeName(), new string[0]));

           SharedShapes.clearShapesOutlines(false);
           SharedShapes.clearShapesGuizmo();
           SharedShapes.clearShapesUIGizmo();
            fileLister.unSelectAllItems();
        }

        if (Input.GetMouseButtonUp(0))
        {
             // Releasing the left button re-arms outside-click detection and also clears the
             // RTG_OrientationGenerale click flag.
             _isTrigged = false;
            RTG_OrientationGenerale._isClicked = false;
            _lockFuturClickTrigger = false;
        }


    }

    public static bool Exists()
    {
        return (_instance != null);
    }

    /// <summary>
    /// Returns null when no dispatcher has registered itself.
    /// </summary>
    public static MouseEventDispatcher Instance()
    {
        if (!Exists())
        {
            return null;
        }

        return _instance;
    }

    public void AddMouseTarget(GameObject mouseTarget)
    {
        mouseActionItems.Add(mouseTarget);
    }

    public void RemoveMouseTarget(GameObject mouseTarget)
    {
        mouseActionItems.Remove(mouseTarget);
    }

    public static void lockFuturClickTrigger()
    {
        _lockFuturClickTrigger = true;
    }

    public static void unlockFuturClickTrigger()
    {
        _lockFuturClickTrigger = false;
    }

    public void TriggerMouseDown(Button3D caller)
    {
        // Stops LateUpdate's outside-click branch while the button stays down.
        _isTrigged = true;
        // Keeps the ray hits that carry a Button3D and sorts them by ascending zOrder, so the
        // lowest zOrder wins; the result is null when no button is hit.
        GameObject target = (from i in Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition)).AsEnumerable()
                                    select i.collider.gameObject.GetComponent<Button3D>() into i
                                    where i != null
                                    orderby i.zOrder
                                    select i.gameObject).FirstOrDefault();
        if (target != null && mouseActionItems.Contains(target))
        {
            target.GetComponent<Button3D>().OverrideOnMouseDown();
        }
    }

    internal void TriggerMouseEnter(Button3D caller)
    {
        GameObject target = (from i in Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition)).AsEnumerable()
                                 select i.collider.gameObject.GetComponent<Button3D>() into i
                                 where i != null
                                 orderby i.zOrder
                                 select i.gameObject).FirstOrDefault();
        if (target != null && mouseActionItems.Contains(target)) 
        {
            target.GetComponent<Button3D>().OverrideOnMouseEnter();
        }
    }

    internal void TriggerMouseExit(Button3D caller)
    {
        GameObject target = (from i in Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition)).AsEnumerable()
                                    select i.collider.gameObject.GetComponent<Button3D>() into i
                                    where i != null
                                    orderby i.zOrder
                                    select i.gameObject).FirstOrDefault();
        if (target != null && mouseActionItems.Contains(target))
        {
            target.GetComponent<Button3D>().OverrideOnMouseExit();
        }
        else 
        {
           // With no registered button under the cursor, the button being left still gets its exit
           // event.
           caller.OverrideOnMouseExit();
        }
    }

    internal void TriggerMouseOver(Button3D caller)
    {
        GameObject target = (from i in Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition)).AsEnumerable()
                                    select i.collider.gameObject.GetComponent<Button3D>() into i
                                    where i != null
                                    orderby i.zOrder
                                    select i.gameObject).FirstOrDefault();
        if (target != null && mouseActionItems.Contains(target))
        {
            target.GetComponent<Button3D>().OverrideOnMouseOver();
        }
    }

    internal void TriggerOnMouseUp(Button3D button3D)
    {

        // A set lock swallows this one mouse-up and is cleared, so the next release is handled
        // normally.
        if (_lockFuturClickTrigger)
        {
            _lockFuturClickTrigger = false;
            return;
        }



        GameObject target = (from i in Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition)).AsEnumerable()
                                    select i.collider.gameObject.GetComponent<Button3D>() into i
                                    where i != null
                                    orderby i.zOrder
                                    select i.gameObject).FirstOrDefault();
        if (target != null && mouseActionItems.Contains(target))
        {
            target.GetComponent<Button3D>().OverrideOnMouseUp();
        }

        // A drag that ends over another button, or over nothing, still delivers mouse-up to the
        // dragged button as well.
        if(LastButton3DDraged != null && LastButton3DDraged != target && mouseActionItems.Contains(LastButton3DDraged)) 
        {
            
            LastButton3DDraged.GetComponent<Button3D>().OverrideOnMouseUp();
        }

        LastButton3DDraged = null;

    }

    internal void TriggerOnMouseDrag(Button3D button3D)
    {
        
        GameObject target = (from i in Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition)).AsEnumerable()
                                 select i.collider.gameObject.GetComponent<Button3D>() into i
                                 where i != null
                                 orderby i.zOrder
                                 select i.gameObject).FirstOrDefault();


        if (LastButton3DDraged != null && mouseActionItems.Contains(LastButton3DDraged)) // Dragable doit gagner la priorité lors d'un mouvement en cours
        {

            LastButton3DDraged.GetComponent<Button3D>().OverrideOnMouseDrag();
            return;
        }


        if (target != null && mouseActionItems.Contains(target))
        {
           

            // Only a button with at least one drag handler flag set becomes the drag owner; drag
            // is ignored on others.
            if (target.GetComponent<Button3D>()._dragCCWFunction_defined || 
                target.GetComponent<Button3D>()._dragCWFunction_defined || 
                target.GetComponent<Button3D>()._dragDownFunction_defined || 
                target.GetComponent<Button3D>()._dragUpFunction_defined || 
                target.GetComponent<Button3D>()._dragFunction_defined)
            {
                target.GetComponent<Button3D>().OverrideOnMouseDrag();
                // From here on, this button takes each drag event through the branch above until
                // the next mouse-up.
                LastButton3DDraged = target;
            }

        }
    }
}
