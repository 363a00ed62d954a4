/*
 * Drives a small orientation cube shown by its own camera. Hovering a face highlights its target
 * graphics, clicking a face passes a rotation to RTG.RTFocusCamera.Get.PerformRotationSwitch, and
 * pressing a face sets a static flag. After wiring every Button3D child, Start indexes each
 * button's second target graphic by the side word in its name. Each frame, Update shows the side
 * markers that fit the cube camera's current angle while the mouse is inside that camera's
 * viewport, and hides all of them otherwise. All six side keys must be registered, or a matching
 * case in displayTrianglesMarkers throws on lookup.
 */
using System;
using System.Collections.Generic;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class RTG_OrientationGenerale : MonoBehaviour
{
    public RTG.RTFocusCamera _focusCamera;

    // subcameras
    public Camera _cameraOrientationGenerale;

    Button3D[] _cubeButton;

    Dictionary<string, GameObject> _sortedTrianglesMarker;

    /// <summary>
    /// Being static, one flag is shared by every instance, and this class only ever sets it to
    /// true.
    /// </summary>
    public static bool _isClicked = false;

    // Start is called before the first frame update
    void Start()
    {
        _cubeButton = GetComponentsInChildren<Button3D>();
        foreach (var bbtn in _cubeButton)
        {
            bbtn.disableZOrder();

            bbtn.onOver((s) =>
            {
                clearCubeHighlight();
                // Only the hovered button's own graphics turn blue; clearCubeHighlight has just
                // returned every button's graphics to the dark material.
                if (bbtn._targetGraphic != null)
                {
                    foreach (var go in bbtn._targetGraphic)
                    {
                        go.GetComponent<MeshRenderer>().material = Material_manager.get("orientationGeneralblue");
                    }
                }
            });
            bbtn.onExit((s) =>
            {
                clearCubeHighlight();
                if (bbtn._targetGraphic != null)
                {
                    foreach (var go in bbtn._targetGraphic)
                    {
                        go.GetComponent<MeshRenderer>().material = Material_manager.get("orientationGeneralDark");
                    }
                }
            });
            bbtn.onClick((s) =>
            {
                // Vector3.up is the fallback for a name with no side word. The first match sets
                // the direction: Front gives +z, Back -z, Left +x, Right -x, Top -y and Bottom +y.
                Vector3 dir = Vector3.up;

                if (bbtn.name.Contains("Front"))
                {
                    dir = new Vector3(0, 0, 1);
                }
                else if (bbtn.name.Contains("Back"))
                {
                    dir = new Vector3(0, 0, -1);
                }
                else if (bbtn.name.Contains("Left"))
                {
                    dir = new Vector3(1, 0, 0);
                }
                else if (bbtn.name.Contains("Right"))
                {
                    dir = new Vector3(-1, 0, 0);
                }
                else if (bbtn.name.Contains("Top"))
                {
                    dir = new Vector3(0, -1, 0);
                }
                else if (bbtn.name.Contains("Bottom"))
                {
                    dir = new Vector3(0, 1, 0);
                }

                // Builds a rotation whose forward axis is dir, with world up as the up hint.
                Quaternion angle = Quaternion.LookRotation(dir, Vector3.up); //quaternion from dir and dir up
                RTG.RTFocusCamera.Get.PerformRotationSwitch(angle);

            });
            bbtn.onMouseDown((s) =>
            {
                _isClicked = true;
            });
        }

        // set markers
        _sortedTrianglesMarker = new Dictionary<string, GameObject>();
        foreach (var bbtn in _cubeButton)
        {
            // Only buttons with at least two target graphics supply a marker, taken from index 1.
            // A later marker named for the same side overwrites the earlier entry.
            if (bbtn._targetGraphic != null && bbtn._targetGraphic.Length > 1)
            {
                GameObject go = bbtn._targetGraphic[1];
                // Lowercasing makes the match ignore case, and the first side word found in this
                // order wins.
                if (go.name.ToLower().Contains("front"))
                {
                    _sortedTrianglesMarker["front"] = go;
                }
                else if (go.name.ToLower().Contains("back"))
                {
                    _sortedTrianglesMarker["back"] = go;
                }
                else if (go.name.ToLower().Contains("left"))
                {
                    _sortedTrianglesMarker["left"] = go;
                }
                else if (go.name.ToLower().Contains("right"))
                {
                    _sortedTrianglesMarker["right"] = go;
                }
                else if (go.name.ToLower().Contains("top"))
                {
                    _sortedTrianglesMarker["top"] = go;
                }
                else if (go.name.ToLower().Contains("bottom"))
                {
                    _sortedTrianglesMarker["bottom"] = go;
                }
                else
                {
                    // A marker whose name has no side word is left out of the dictionary, and
                    // displayTrianglesMarkers lookups of that side would then throw.
                    Debug.Log("Triangles marker wrong names");
                }
            }
        }
    }

    private void Update()
    {
        // pixelRect and Input.mousePosition are both in screen pixels, so this tests whether the
        // pointer is over the cube camera's viewport.
        if (_cameraOrientationGenerale.pixelRect.Contains(Input.mousePosition))
        {
            // display triangles markers given camera orientation
            displayTrianglesMarkers();
        }
        else
        {
            clearAllTrianglesMarkers();
        }
    }

    private void clearCubeHighlight()
    {
        foreach (var bbtn in _cubeButton)
        {
            foreach (var go in bbtn._targetGraphic)
            {
                go.GetComponent<MeshRenderer>().material = Material_manager.get("orientationGeneralDark");
            }
        }
    }

    private void displayTrianglesMarkers()
    {
        // Hiding everything first leaves only the markers of the matched case visible, and none
        // when no case matches.
        clearAllTrianglesMarkers();

        Vector3 angle = _cameraOrientationGenerale.transform.rotation.eulerAngles;

        // Euler angles come in the range 0 to 360. Values above 180 are shifted down by 360, so
        // 350 becomes -10 and the ±15 windows below work around zero.
        float angle_x = angle.x > 180 ? -(360 - angle.x) : angle.x;
        float angle_y = angle.y > 180 ? -(360 - angle.y) : angle.y;

        // Each case is a 30-degree window. Level pitch with yaw near 0, 90, ±180 or -90 shows the
        // four markers around the face in view, and pitch near ±90 shows the four side markers.
        // For example, x = 5 and y = 88 match the second case: top, bottom, back and front.
        if (angle_x <= 15 && angle_x >= -15 && angle_y <= 15 && angle_y >= -15)
        {
            // top
            _sortedTrianglesMarker["top"].SetActive(true);

            // bottom
            _sortedTrianglesMarker["bottom"].SetActive(true);

            // left
            _sortedTrianglesMarker["left"].SetActive(true);

            // right
            _sortedTrianglesMarker["right"].SetActive(true);
        }
        else if (angle_x <= 15 && angle_x >= -15 && angle_y <= 105 && angle_y >= 75)
        {
            // top
            _sortedTrianglesMarker["top"].SetActive(true);

            // bottom
            _sortedTrianglesMarker["bottom"].SetActive(true);

            // backs
            _sortedTrianglesMarker["back"].SetActive(true);

            // front
            _sortedTrianglesMarker["front"].SetActive(true);
        }
        else if (angle_x <= 15 && angle_x >= -15 && ((angle_y <= -165 && angle_y >= -180) || (angle_y <= 180 && angle_y >= 165)))
        {
            // top
            _sortedTrianglesMarker["top"].SetActive(true);

            // bottom
            _sortedTrianglesMarker["bottom"].SetActive(true);

            // left
            _sortedTrianglesMarker["left"].SetActive(true);

            // right
            _sortedTrianglesMarker["right"].SetActive(true);
        }
        else if (angle_x <= 15 && angle_x >= -15 && angle_y >= -105 && angle_y <= -75)
        {
            // top
            _sortedTrianglesMarker["top"].SetActive(true);

            // bottom
            _sortedTrianglesMarker["bottom"].SetActive(true);

            // backs
            _sortedTrianglesMarker["back"].SetActive(true);

            // front
            _sortedTrianglesMarker["front"].SetActive(true);
        }
        else if (angle_x <= 105 && angle_x >= 75)
        {
            // front
            _sortedTrianglesMarker["front"].SetActive(true);

            // backs
            _sortedTrianglesMarker["back"].SetActive(true);

            // left
            _sortedTrianglesMarker["left"].SetActive(true);

            // right
            _sortedTrianglesMarker["right"].SetActive(true);
        }
        else if (angle_x >= -105 && angle_x <= -75)
        {
            // front
            _sortedTrianglesMarker["front"].SetActive(true);

            // backs
            _sortedTrianglesMarker["back"].SetActive(true);

            // left
            _sortedTrianglesMarker["left"].SetActive(true);

            // right
            _sortedTrianglesMarker["right"].SetActive(true);
        }
    }

    /// <summary>
    /// Deactivates only the markers registered in Start.
    /// </summary>
    private void clearAllTrianglesMarkers()
    {
        foreach (var t in _sortedTrianglesMarker)
        {
            t.Value.SetActive(false);
        }
    }
}
