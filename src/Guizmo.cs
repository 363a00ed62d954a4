/*
 * Wires the six handles of a move-and-rotate gizmo to the selection it edits by registering
 * Button3D callbacks in Start, so each handle needs a Button3D and a MeshRenderer. The straight
 * handles shift either the gizmo itself, when no selection exists, or every selected object along
 * one world axis. The arcs rotate the mesh vertices of each selected object around the gizmo
 * position and rebuild colliders on release. _parentGO and _parentGoPath are parallel lists, and
 * the path at an index is what SharedShapes receives for the object at that index. Update shows or
 * hides the arcs each frame from CAO_controller.xDeg and yDeg.
 */
using System.Collections.Generic;
using UnityEngine;

public class Guizmo : MonoBehaviour
{
    /// <summary>
    /// Moved directly by the straight handles only while no selection is set; with a selection, the
    /// arc handlers shift it by the vector SharedShapes returns.
    /// </summary>
    public GameObject _gizmo;
    public GameObject _x;
    public GameObject _y;
    public GameObject _z;
    public GameObject _arcX;
    public GameObject _arcY;
    public GameObject _arcZ;
    /// <summary>
    /// Null until setObjectToMove or addObjectToMove runs, and no method here sets it back to null.
    /// Null makes the straight handles move the gizmo and the arcs do nothing. It keeps the same
    /// length and order as _parentGoPath.
    /// </summary>
    private List<GameObject> _parentGO = null;
    private List<string> _parentGoPath = null;

    void Start()
    {
        // Only the x part of the drag delta is used. Orthographic mode scales it by 1/500 and
        // perspective mode by 2; for example, a delta x of 0.01 moves 0.00002 or 0.02 units.
        _x.GetComponent<Button3D>().onDrag((Vector3 vect) => {
            if (_parentGO is null)
            {
                Vector3 t1 = _gizmo.transform.position;
                t1.x = OptionsManager.isOrthographic ? t1.x + (vect.x / 500) : t1.x + (vect.x * 2);
                _gizmo.transform.position = t1;
            }
            else
            {
                for (int i = 0; i < _parentGO.Count; i++)
                {
                    Vector3 t1 = _parentGO[i].transform.position;
                    t1.x = OptionsManager.isOrthographic ? t1.x + (vect.x / 500) : t1.x + (vect.x * 2);
                    _parentGO[i].transform.position = t1;
                    // Runs after each object is moved, with that object's path.
                    SharedShapes.checkShapeIsOutside(_parentGoPath[i]);
                }
            }
        });

        // The _y handle changes world z, and the _z handle below changes world y.
        _y.GetComponent<Button3D>().onDrag((Vector3 vect) => {
            if (_parentGO is null)
            {
                Vector3 t1 = _gizmo.transform.position;
                t1.z = OptionsManager.isOrthographic ? t1.z + (vect.z / 500) : t1.z + (vect.z * 2);
                _gizmo.transform.position = t1;
            }
            else
            {
                for (int i = 0; i < _parentGO.Count; i++)
                {
                    Vector3 t1 = _parentGO[i].transform.position;
                    t1.z = OptionsManager.isOrthographic ? t1.z + (vect.z / 500) : t1.z + (vect.z * 2);
                    _parentGO[i].transform.position = t1;
                    SharedShapes.checkShapeIsOutside(_parentGoPath[i]);
                }
            }
        });

        _z.GetComponent<Button3D>().onDrag((Vector3 vect) => {
            if (_parentGO is null)
            {
                Vector3 t1 = _gizmo.transform.position;
                t1.y = OptionsManager.isOrthographic ? t1.y + (vect.y / 500) : t1.y + (vect.y * 2);
                _gizmo.transform.position = t1;
            }
            else
            {
                for (int i = 0; i < _parentGO.Count; i++)
                {
                    Vector3 t1 = _parentGO[i].transform.position;
                    t1.y = OptionsManager.isOrthographic ? t1.y + (vect.y / 500) : t1.y + (vect.y * 2);
                    _parentGO[i].transform.position = t1;
                    SharedShapes.checkShapeIsOutside(_parentGoPath[i]);
                }
            }
        });

        // Each arc registers the same body for both directions, because the signed angle carries
        // the direction. The letter passed along picks the projection plane: arcX uses X, arcY
        // uses Z and arcZ uses Y.
        _arcX.GetComponent<Button3D>().onDragCW((float angle)=> {
            // "is object" is a non-null test, so arc drags do nothing without a selection.
            if (_parentGO is object)
            {
                for (int i = 0; i < _parentGO.Count; i++)
                {
                    // Only the last object's returned vector is added to the gizmo position, and
                    // that happens before the last object is rotated, so each rotation is centred
                    // on the gizmo position at that moment.
                    Vector3 currentPosition = SharedShapes.clearRelativePositionAndRotation(_parentGoPath[i]);
                    _gizmo.transform.position = _gizmo.transform.position + (i == _parentGO.Count - 1 ? currentPosition : Vector3.zero);
                    Vector3[] temp = _parentGO[i].GetComponent<MeshFilter>().mesh.vertices;
                    // The angle goes into the second argument of MeshOp.rotateTo for arcX, the
                    // first for arcY and the third, negated, for arcZ; the result is written back
                    // to the same MeshFilter.
                    _parentGO[i].GetComponent<MeshFilter>().mesh.vertices = MeshOp.rotateTo(temp, 0, angle, 0, _gizmo.transform.position);
                    SharedShapes.checkShapeIsOutside(_parentGoPath[i]);
                }
            }
        }, "X");
        _arcX.GetComponent<Button3D>().onDragCCW((float angle) => {
            if (_parentGO is object)
            {
                for (int i = 0; i < _parentGO.Count; i++)
                {
                    Vector3 currentPosition = SharedShapes.clearRelativePositionAndRotation(_parentGoPath[i]);
                    _gizmo.transform.position = _gizmo.transform.position + (i == _parentGO.Count - 1 ? currentPosition : Vector3.zero);
                    Vector3[] temp = _parentGO[i].GetComponent<MeshFilter>().mesh.vertices;
                    _parentGO[i].GetComponent<MeshFilter>().mesh.vertices = MeshOp.rotateTo(temp, 0, angle, 0, _gizmo.transform.position);
                    SharedShapes.checkShapeIsOutside(_parentGoPath[i]);
                }
            }
        }, "X");
        _arcY.GetComponent<Button3D>().onDragCW((float angle) => {
            if (_parentGO is object)
            {
                for (int i = 0; i < _parentGO.Count; i++)
                {
                    Vector3 currentPosition = SharedShapes.clearRelativePositionAndRotation(_parentGoPath[i]);
                    _gizmo.transform.position = _gizmo.transform.position + (i == _parentGO.Count - 1 ? currentPosition : Vector3.zero);
                    Vector3[] temp = _parentGO[i].GetComponent<MeshFilter>().mesh.vertices;
                    _parentGO[i].GetComponent<MeshFilter>().mesh.vertices = MeshOp.rotateTo(temp, angle, 0, 0, _gizmo.transform.position);
                    SharedShapes.checkShapeIsOutside(_parentGoPath[i]);
                }
            }
        }, "Z");
        _arcY.GetComponent<Button3D>().onDragCCW((float angle) => {
            if (_parentGO is object)
            {
                for (int i = 0; i < _parentGO.Count; i++)
                {
                    Vector3 currentPosition = SharedShapes.clearRelativePositionAndRotation(_parentGoPath[i]);
                    _gizmo.transform.position = _gizmo.transform.position + (i == _parentGO.Count - 1 ? currentPosition : Vector3.zero);
                    Vector3[] temp = _parentGO[i].GetComponent<MeshFilter>().mesh.vertices;
                    _parentGO[i].GetComponent<MeshFilter>().mesh.vertices = MeshOp.rotateTo(temp, angle, 0, 0, _gizmo.transform.position);
                    SharedShapes.checkShapeIsOutside(_parentGoPath[i]);
                }
            }
        }, "Z");
        _arcZ.GetComponent<Button3D>().onDragCW((float angle) => {
            if (_parentGO is object)
            {
                for (int i = 0; i < _parentGO.Count; i++)
                {
                    Vector3 currentPosition = SharedShapes.clearRelativePositionAndRotation(_parentGoPath[i]);
                    _gizmo.transform.position = _gizmo.transform.position + (i == _parentGO.Count - 1 ? currentPosition : Vector3.zero);
                    Vector3[] temp = _parentGO[i].GetComponent<MeshFilter>().mesh.vertices;
                    _parentGO[i].GetComponent<MeshFilter>().mesh.vertices = MeshOp.rotateTo(temp, 0, 0, -angle, _gizmo.transform.position);
                    SharedShapes.checkShapeIsOutside(_parentGoPath[i]);
                }
            }
        }, "Y");
        _arcZ.GetComponent<Button3D>().onDragCCW((float angle) => {
            if (_parentGO is object)
            {
                for (int i = 0; i < _parentGO.Count; i++)
                {
                    Vector3 currentPosition = SharedShapes.clearRelativePositionAndRotation(_parentGoPath[i]);
                    _gizmo.transform.position = _gizmo.transform.position + (i == _parentGO.Count - 1 ? currentPosition : Vector3.zero);
                    Vector3[] temp = _parentGO[i].GetComponent<MeshFilter>().mesh.vertices;
                    _parentGO[i].GetComponent<MeshFilter>().mesh.vertices = MeshOp.rotateTo(temp, 0, 0, -angle, _gizmo.transform.position);
                    SharedShapes.checkShapeIsOutside(_parentGoPath[i]);
                }
            }
        }, "Y");

        _arcX.GetComponent<Button3D>().onMouseUp((string s) => {
            // The colliders are rebuilt once per drag, for every selected shape (the current
            // shape names are the whole selection).
            SharedShapes.updateCollider(SharedShapes.getCurrentShapeName());
        });

        _arcY.GetComponent<Button3D>().onMouseUp((string s) => {
            SharedShapes.updateCollider(SharedShapes.getCurrentShapeName());
        });

        _arcZ.GetComponent<Button3D>().onMouseUp((string s) => {
            SharedShapes.updateCollider(SharedShapes.getCurrentShapeName());
        });

        // Each over callback first resets all six materials and clears shape outlines, so only the
        // handle under the pointer stays highlighted.
        _x.GetComponent<Button3D>().onOver((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
            // The highlight name pairs with the base name that clearHighlight sets for the same
            // handle.
            _x.GetComponent<MeshRenderer>().material = Material_manager.get("RedX_highlight");
        });
        _y.GetComponent<Button3D>().onOver((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
            _y.GetComponent<MeshRenderer>().material = Material_manager.get("GreenY_highlight");
        });
        _z.GetComponent<Button3D>().onOver((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
            _z.GetComponent<MeshRenderer>().material = Material_manager.get("BlueZ_highlight");
        });
        // Exit only restores the base materials and clears outlines; a drag in progress keeps its
        // callbacks.
        _x.GetComponent<Button3D>().onExit((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
        });
        _y.GetComponent<Button3D>().onExit((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
        });
        _z.GetComponent<Button3D>().onExit((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
        });

        _arcX.GetComponent<Button3D>().onOver((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
            _arcX.GetComponent<MeshRenderer>().material = Material_manager.get("RedX_highlight");
        });
        _arcY.GetComponent<Button3D>().onOver((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
            _arcY.GetComponent<MeshRenderer>().material = Material_manager.get("GreenY_highlight");
        });
        _arcZ.GetComponent<Button3D>().onOver((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
            _arcZ.GetComponent<MeshRenderer>().material = Material_manager.get("BlueZ_highlight");
        });
        _arcX.GetComponent<Button3D>().onExit((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
        });
        _arcY.GetComponent<Button3D>().onExit((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
        });
        _arcZ.GetComponent<Button3D>().onExit((string s) => {
            this.clearHighlight();
            SharedShapes.clearShapesOutlines(true);
        });
    }

    /// <summary>
    /// Folds the degrees into 0 to 360: xDeg -30 gives 360 + (-30) = 330, 400 gives 40, and 0 takes
    /// the second branch and becomes 360.
    /// </summary>
    private void Update()
    {
        float newXDegree = (CAO_controller.xDeg > 0) ? CAO_controller.xDeg % 360 : 360 + CAO_controller.xDeg % 360;
        float newYDegree = (CAO_controller.yDeg > 0) ? CAO_controller.yDeg % 360 : 360 + CAO_controller.yDeg % 360;

        // When y folds into 50–130 or 230–310, bounds excluded, arcX and arcY are hidden whatever
        // x is.
        if ((newYDegree > 50 && newYDegree < 130) || (newYDegree > 230 && newYDegree < 310))
        {
            _arcX.SetActive(false);
            _arcY.SetActive(false);
        }
        else
        {
            // arcY is hidden for x in 60–120 or 240–300, and arcX is shown for x in 30–150 or
            // 210–330. For example, x = 90 shows arcX and hides arcY, while x = 0 (folded to 360)
            // hides arcX and shows arcY.
            if ((newXDegree < 120 && newXDegree > 60) || (newXDegree > 240 && newXDegree < 300))
            {
                _arcY.SetActive(false);
            }
            else
            {
                _arcY.SetActive(true);
            }
            if ((newXDegree > 30 && newXDegree < 150) || (newXDegree > 210 && newXDegree < 330))
            {
                _arcX.SetActive(true);
            }
            else
            {
                _arcX.SetActive(false);
            }
        }
        // arcZ depends only on y: it is shown in 20–160 or 200–340, bounds excluded, so y = 10
        // hides it.
        if ((newYDegree > 20 && newYDegree < 160) || (newYDegree > 200 && newYDegree < 340))
        {
            _arcZ.SetActive(true);
        }
        else
        {
            _arcZ.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces any earlier selection with this single object.
    /// </summary>
    public void setObjectToMove(GameObject go, string path)
    {
        _parentGO = new List<GameObject>();
        _parentGoPath = new List<string>();
        _parentGO.Add(go);
        _parentGoPath.Add(path);
    }

    /// <summary>
    /// Replaces the selection with copies of both arrays. They need the same length and order,
    /// since the handlers index _parentGoPath with the _parentGO index.
    /// </summary>
    public void setObjectToMove(GameObject[] go, string[] path)
    {
        _parentGO = new List<GameObject>();
        _parentGoPath = new List<string>();
        _parentGO.AddRange(go);
        _parentGoPath.AddRange(path);
    }

    /// <summary>
    /// Starts a new one-item selection when none exists; otherwise it appends to both lists
    /// together.
    /// </summary>
    public void addObjectToMove(GameObject go, string path)
    {
        if (_parentGO is null || _parentGoPath is null)
        {
            this.setObjectToMove(go, path);
            return;
        }
        _parentGO.Add(go);
        _parentGoPath.Add(path);
    }

    /// <summary>
    /// Resets all six handle materials to their base names; the over and exit handlers call it
    /// before changing anything.
    /// </summary>
    public void clearHighlight()
    {
        _x.GetComponent<MeshRenderer>().material = Material_manager.get("RedX");
        _y.GetComponent<MeshRenderer>().material = Material_manager.get("GreenY");
        _z.GetComponent<MeshRenderer>().material = Material_manager.get("BlueZ");
        _arcX.GetComponent<MeshRenderer>().material = Material_manager.get("RedX");
        _arcY.GetComponent<MeshRenderer>().material = Material_manager.get("GreenY");
        _arcZ.GetComponent<MeshRenderer>().material = Material_manager.get("BlueZ");
    }
}
