// Stand-in for the RTG runtime gizmos plug-in: the focus camera, which turns about the point it
// looks at (its focus point, focusDistance ahead of it).
using UnityEngine;

namespace RTG
{
    public class RTFocusCamera : MonoBehaviour
    {
        /// <summary>The scene's focus camera.</summary>
        public static RTFocusCamera Get { get; private set; }

        public float focusDistance = 10;

        void Awake() { Get = this; }

        /// <summary>Turns the camera to the rotation about its focus point, which stays where it is.</summary>
        public void PerformRotationSwitch(Quaternion rotation)
        {
            Vector3 focus = transform.position + transform.forward * focusDistance;
            transform.rotation = rotation;
            transform.position = focus - transform.forward * focusDistance;
        }
    }
}
