// Stand-in for the Unity engine: Transform (the hierarchy and the local/world placement) and
// RectTransform (UI placement: rect from anchors, sizeDelta and the parent's rect; the canvas is the screen).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }
        /// <summary>
        /// Enumerates a snapshot, so a child moved to another parent during the loop is still
        /// visited. Unity's enumerator reads the live child list by index, so there moving a child
        /// away makes the loop skip the next one.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            Siblings().Remove(this);
            _parent = p;
            Siblings().Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                localScale = Vector3.Scale(scale, Inverted(p == null ? Vector3.one : p.lossyScale));
            }
            if (!wasActive && gameObject.activeInHierarchy) gameObject.Activate();
            else if (wasActive && !gameObject.activeInHierarchy) gameObject.Deactivate();
        }
        internal List<Transform> Siblings() { return _parent == null ? Engine.roots : _parent.children; }
        public int GetSiblingIndex() { return Siblings().IndexOf(this); }

        internal void ReplaceOf(Transform old)
        {
            var s = old.Siblings();
            s[s.IndexOf(old)] = this;
            _parent = old._parent;
            children.AddRange(old.children);
            foreach (Transform c in children) c._parent = this;
            old.children.Clear();
            localPosition = old.localPosition; localRotation = old.localRotation; localScale = old.localScale;
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
            // in the parent's space: turned back and scaled back from the parent's position
            set { localPosition = _parent == null ? value : Vector3.Scale(Quaternion.Inverse(_parent.rotation) * (value - _parent.position), Inverted(_parent.lossyScale)); }
        }
        static Vector3 Inverted(Vector3 s) { return new Vector3(1 / s.x, 1 / s.y, 1 / s.z); }
        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale
        {
            get
            {
                Vector3 p = _parent == null ? Vector3.one : _parent.lossyScale;
                return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            }
        }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    public partial class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition = Vector2.zero;
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        internal void CopyFrom(RectTransform o)
        {
            anchorMin = o.anchorMin; anchorMax = o.anchorMax; anchoredPosition = o.anchoredPosition; sizeDelta = o.sizeDelta; pivot = o.pivot;
        }

        Rect ParentRect()
        {
            RectTransform p = parent as RectTransform;
            // Any parent with a Canvas counts as the whole screen, whatever its render mode or
            // scale factor. In Unity, a Screen Space - Overlay canvas's rect is the screen size
            // divided by its scale factor, and a world-space canvas has its own rect.
            if (p == null || p.GetComponent<Canvas>() != null) return new Rect(0, 0, Screen.width, Screen.height);
            return p.rect;
        }

        /// <summary>The rectangle in the object's own space, about its pivot.</summary>
        public Rect rect
        {
            get
            {
                Rect pr = ParentRect();
                float w = pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        /// <summary>The rectangle on the screen, in pixels from the bottom left.</summary>
        public Rect screenRect
        {
            get
            {
                RectTransform p = parent as RectTransform;
                Rect pr = p == null || p.GetComponent<Canvas>() != null ? new Rect(0, 0, Screen.width, Screen.height) : p.screenRect;
                Rect r = rect;
                float pivotX = pr.x + pr.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x) + anchoredPosition.x;
                float pivotY = pr.y + pr.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y) + anchoredPosition.y;
                return new Rect(pivotX + r.x, pivotY + r.y, r.width, r.height);
            }
        }
    }
}
