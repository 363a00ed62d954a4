// Stand-in for the Unity engine: Input (the pointer and the keys, fed by the start's commands
// through SetMouse, Press/Release and HoldKey/ReleaseKey) and the OnMouse messages that Unity sends
// each frame to the collider under the pointer.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The keys the scripts and the start's commands use.</summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, LeftCommand, RightCommand
    }

    public static class Input
    {
        static Vector2 mouse;
        static readonly HashSet<int> buttons = new HashSet<int>(), buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

        /// <summary>The pointer in screen pixels from the bottom left (z is 0).</summary>
        public static Vector3 mousePosition { get { return new Vector3(mouse.x, mouse.y, 0); } }
        public static bool GetMouseButton(int button) { return buttons.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return buttonsUp.Contains(button); }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        // What the user does, between two frames.
        public static void SetMouse(Vector2 position) { mouse = position; }
        public static void Press(int button = 0) { if (buttons.Add(button)) buttonsDown.Add(button); }
        public static void Release(int button = 0) { if (buttons.Remove(button)) buttonsUp.Add(button); }
        public static void HoldKey(KeyCode key) { if (keys.Add(key)) keysDown.Add(key); }
        public static void ReleaseKey(KeyCode key) { if (keys.Remove(key)) keysUp.Add(key); }

        /// <summary>End of frame: the one-frame Down and Up states are over.</summary>
        internal static void EndFrame()
        {
            buttonsDown.Clear(); buttonsUp.Clear(); keysDown.Clear(); keysUp.Clear();
        }

        /// <summary>Nothing held, pointer at the bottom left (a new scene).</summary>
        internal static void Reset()
        {
            mouse = Vector2.zero;
            buttons.Clear(); keys.Clear(); EndFrame();
            MouseMessages.Reset();
        }
    }

    /// <summary>
    /// Unity's OnMouseEnter/Over/Exit/Down/Drag/Up, sent at the start of each frame (before Update)
    /// to every MonoBehaviour of the GameObject whose collider is under the pointer: the nearest hit
    /// through the camera of highest depth that has the pointer in its rect and hits something.
    /// Drag and Up go to the object the press began on.
    /// </summary>
    public static class MouseMessages
    {
        static GameObject hovered, pressed;

        /// <summary>The GameObject whose collider is under the screen point, or null.</summary>
        public static GameObject ObjectAt(Vector2 point)
        {
            foreach (Camera cam in Camera.allCameras.OrderByDescending(c => c.depth))
            {
                if (!cam.pixelRect.Contains(point)) continue;
                RaycastHit[] hits = Physics.RaycastAll(cam.ScreenPointToRay(point), cam.farClipPlane);
                if (hits.Length > 0) return hits[0].collider.gameObject;
            }
            return null;
        }

        internal static void Deliver()
        {
            GameObject hit = ObjectAt(Input.mousePosition);
            if (hit != hovered)
            {
                if (hovered) Send(hovered, "OnMouseExit");
                hovered = hit;
                if (hit) Send(hit, "OnMouseEnter");
            }
            if (Input.GetMouseButtonDown(0))
            {
                pressed = hit;
                if (hit) Send(hit, "OnMouseDown");
            }
            else if (Input.GetMouseButton(0) && pressed) Send(pressed, "OnMouseDrag");
            if (Input.GetMouseButtonUp(0))
            {
                if (pressed) Send(pressed, "OnMouseUp");
                pressed = null;
            }
            if (hovered) Send(hovered, "OnMouseOver");
        }

        static void Send(GameObject g, string message)
        {
            foreach (MonoBehaviour b in g.GetComponents<MonoBehaviour>())
                if (b && g.activeInHierarchy) Engine.Call(b, message);
        }

        internal static void Reset() { hovered = null; pressed = null; }
    }
}
