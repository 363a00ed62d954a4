/*
 * Turns clicks on the faces of a small 3D orientation cube into smooth camera moves toward the
 * matching side. Start collects the Button3D children, highlights the hovered face after resetting
 * all faces, and on click maps the button name to a side keyword. smoothMoveToSide passes that
 * keyword to getNearAngle and getNearPosition, which compute target angles and a target position
 * for each controller in _cameraControllers. A coroutine then interpolates from the current values
 * to those targets over 0.3 seconds. Face names must contain Front, Back, Left, Right, Top or
 * Bottom; a click on any other face moves nothing.
 */
using System;
using System.Linq;
using TMPro;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OritentationGeneral : MonoBehaviour
{
    public CAO[] _cameraControllers;

    Button3D[] _cubeButton;
    // Start is called before the first frame update
    void Start()
    {
        // Children are collected once here, so faces added later get no hover or click handlers
        // and are not reset by clearCubeHighlight.
        _cubeButton = GetComponentsInChildren<Button3D>();

        foreach (var bbtn in _cubeButton)
        {
            bbtn.disableZOrder();

            bbtn.onOver((s) =>
            {
                // Resetting every face to white first leaves only the hovered face blue.
                clearCubeHighlight();

                bbtn.GetComponent<MeshRenderer>().material = Material_manager.get("orientationGeneralblue");
            });
            bbtn.onExit((s) =>
            {
                clearCubeHighlight();
                bbtn.GetComponent<MeshRenderer>().material = Material_manager.get("orientationGeneralWhite");
            });
            bbtn.onClick((s) =>
            {

                // Every listed controller is moved, each by its own coroutine starting from its
                // own current angles and position.
                foreach (var cam in _cameraControllers)
                {

                    // The checks run in this order and the first match wins, so a name containing
                    // two side words, such as "FrontLeft", goes to FRONT.
                    if (bbtn.name.Contains("Front"))
                    {
                        smoothMoveToSide(cam, "FRONT");
                    }
                    else if (bbtn.name.Contains("Back"))
                    {
                        smoothMoveToSide(cam, "BACK");
                    }
                    else if (bbtn.name.Contains("Left"))
                    {
                        smoothMoveToSide(cam, "LEFT");
                    }
                    else if (bbtn.name.Contains("Right"))
                    {
                        smoothMoveToSide(cam, "RIGHT");
                    }
                    else if (bbtn.name.Contains("Top"))
                    {
                        smoothMoveToSide(cam, "TOP");
                    }
                    else if (bbtn.name.Contains("Bottom"))
                    {
                        smoothMoveToSide(cam, "BOTTOM");
                    }

                }
            });
        }
    }

    private void clearCubeHighlight()
    {
        foreach (var bbtn in _cubeButton)
        {
            bbtn.GetComponent<MeshRenderer>().material = Material_manager.get("orientationGeneralWhite");
        }
    }

    /// <summary>
    /// The target is computed from the controller's state at click time. A second click while a
    /// move is running starts another coroutine that writes to the same controller.
    /// </summary>
    private void smoothMoveToSide(CAO controller, string side)
    {
        Vector2 angles = getNearAngle(side, controller.getAngles());
        Vector3 position = getNearPosition(side, controller.getPosition());
        StartCoroutine(smoothMoveTo(controller, angles.x, angles.y, position, 0.3f));
    }

    /// <summary>
    /// Both angles and the position are lerped by the fraction elapsedTime/time, which grows by
    /// Time.deltaTime each frame; with time 0.3 at 60 fps that is about 18 steps.
    /// </summary>
    System.Collections.IEnumerator smoothMoveTo(CAO controller, float angle_x, float angle_y, Vector3 targetPosition, float time)
    {
        float elapsedTime = 0;

        float start_angle_x = controller.getAngles().x;
        float start_angle_y = controller.getAngles().y;
        float end_angle_x = angle_x;
        float end_angle_y = angle_y;
        Vector3 start_position = controller.getPosition();
        Vector3 end_position = targetPosition;

        while (elapsedTime < time)
        {
            float a = Mathf.Lerp(start_angle_x, end_angle_x, (elapsedTime / time));
            float b = Mathf.Lerp(start_angle_y, end_angle_y, (elapsedTime / time));
            Vector3 c = Vector3.Lerp(start_position, end_position, (elapsedTime / time));

            controller.setAngles(new Vector2(a, b));
            controller.setPosition(c);

            elapsedTime += Time.deltaTime;
            // Resumes once per frame, after rendering, so each step is applied once per frame.
            yield return new WaitForEndOfFrame();
        }

        // The loop exits before the fraction reaches 1, so these assignments put the controller
        // exactly on the target.
        controller.setAngles(new Vector2(angle_x, angle_y));
        controller.setPosition(end_position);
    }

    /// <summary>
    /// get currentAngle of the camera and calculate necessary near angle to set the camera
    /// </summary>
    /// <param name="orientation">where the camera is facing</param>
    /// <param name="current">current vector of the camera</param>
    /// <returns>return vector equivalent to the angles</returns>
    private Vector2 getNearAngle(string orientation, Vector2 current)
    {
        // opp1 holds the candidate y angles for the four side views, and opp2 the candidate x
        // angles for TOP and BOTTOM. Each distance array below is built in the same order, so the
        // index of its smallest entry picks the candidate.
        float[] opp1 = { 0, 360, 180 };
        float[] opp2 = { 0, 90, 180, 270, 360, -90 };

        float nearAngle_x = 0;
        float nearAngle_y = 0;

        if (orientation == "RIGHT")
        {
            // Example: current.y = 350 gives distances 350, 10 and 170, so y becomes 360;
            // current.x = -80 gives 350 against 10, so x becomes -90. Choosing the nearer
            // equivalent angle keeps the lerp from turning most of a full circle.
            float[] angles = { Math.Abs(0 - current.y), Math.Abs(360 - current.y), Math.Abs(180 - current.y) };
            nearAngle_x = Math.Abs(270 - current.x) < Math.Abs(-90 - current.x) ? 270 : -90;
            nearAngle_y = opp1[Array.IndexOf(angles, angles.Min())];
        }
        else if (orientation == "LEFT")
        {
            float[] angles = { Math.Abs(0 - current.y), Math.Abs(360 - current.y), Math.Abs(180 - current.y) };
            // LEFT and BACK use a fixed x (90 and 180) and check no equivalent angle.
            nearAngle_x = 90;
            nearAngle_y = opp1[Array.IndexOf(angles, angles.Min())];
        }
        else if (orientation == "FRONT")
        {

            float[] angles = { Math.Abs(0 - current.y), Math.Abs(360 - current.y), Math.Abs(180 - current.y) };
            // FRONT uses 0 or 360, whichever lies closer to current x.
            nearAngle_x = Math.Abs(360 - current.x) < Math.Abs(0 - current.x) ? 360 : 0;
            nearAngle_y = opp1[Array.IndexOf(angles, angles.Min())];
        }
        else if (orientation == "BACK")
        {
            float[] angles = { Math.Abs(0 - current.y), Math.Abs(360 - current.y), Math.Abs(180 - current.y) };
            nearAngle_x = 180;
            nearAngle_y = opp1[Array.IndexOf(angles, angles.Min())];
        }
        else if (orientation == "TOP")
        {
            // Example: current.x = 100 gives distances 100, 10, 80, 170, 260 and 190, so x snaps
            // to 90, while y is fixed at 90.
            float[] angles = { Math.Abs(0 - current.x), Math.Abs(90 - current.x), Math.Abs(180 - current.x), Math.Abs(270 - current.x), Math.Abs(360 - current.x), Math.Abs(-90 - current.x) };
            nearAngle_x = opp2[Array.IndexOf(angles, angles.Min())];
            nearAngle_y = 90;
        }
        else if (orientation == "BOTTOM")
        {
            float[] angles = { Math.Abs(0 - current.x), Math.Abs(90 - current.x), Math.Abs(180 - current.x), Math.Abs(270 - current.x), Math.Abs(360 - current.x), Math.Abs(-90 - current.x) };
            nearAngle_x = opp2[Array.IndexOf(angles, angles.Min())];
            // Example: current.y = 20 gives 250 against 110, so y becomes -90.
            nearAngle_y = Math.Abs(270 - current.y) < Math.Abs(-90 - current.y) ? 270 : -90;
        }

        // An unrecognised orientation falls through to (0, 0).
        return new Vector2(nearAngle_x, nearAngle_y);
    }

    /// <summary>
    /// Zeroes the two position axes that lie across the view direction and keeps the third. Only in
    /// orthographic mode is that third axis replaced by the printer size, negated for FRONT, LEFT
    /// and BOTTOM. An unknown orientation returns the position unchanged.
    /// </summary>
    public Vector3 getNearPosition(string orientation, Vector3 currentPosition)
    {
        Vector3 newPos = currentPosition;

        if (orientation == "FRONT" || orientation == "BACK")
        {
            newPos.x = 0;
            newPos.y = 0;

            if (OptionsManager.isOrthographic)
            {
                newPos.z = orientation == "FRONT" ? -OptionsManager._printerDepth : OptionsManager._printerDepth;
            }

        }
        else if (orientation == "LEFT" || orientation == "RIGHT")
        {
            newPos.y = 0;
            newPos.z = 0;

            if (OptionsManager.isOrthographic)
            {
                newPos.x = orientation == "LEFT" ? -OptionsManager._printerWidth : OptionsManager._printerWidth;
            }
        }
        else if (orientation == "TOP" || orientation == "BOTTOM")
        {
            newPos.x = 0;
            newPos.z = 0;

            if (OptionsManager.isOrthographic)
            {
                newPos.y = orientation == "TOP" ? OptionsManager._printerHeight : -OptionsManager._printerHeight;
            }
        }

        return newPos;
    }
}
