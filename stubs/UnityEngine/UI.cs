// Stand-in for the Unity engine: the UI (UnityEngine.UI, UnityEngine.Events). Only what the
// scripts call; each UI component tells the text screen what it shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners added at run time; Instantiate does not copy them (as in Unity).</summary>
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) { listeners.Add(a); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) Call(() => a()); }
        /// <summary>An exception in a listener is logged, and the program goes on.</summary>
        internal static void Call(Action a) { try { a(); } catch (Exception e) { Engine.Report(e); } }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) { listeners.Add(a); }
        public void Invoke(T0 v) { foreach (UnityAction<T0> a in listeners.ToArray()) UnityEvent.Call(() => a(v)); }
    }
}

namespace UnityEngine
{
    /// <summary>The UI root; its rect is the screen.</summary>
    public class Canvas : Behaviour { }

    public class Sprite : Object { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    /// <summary>3D text in the scene.</summary>
    public class TextMesh : Component
    {
        public string text = "";
        internal override string Describe() { return "\"" + text + "\""; }
    }

    public partial class RectTransform
    {
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        internal override string Describe()
        {
            return string.Format(CultureInfo.InvariantCulture, "image colour ({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", color.r, color.g, color.b, color.a) + (sprite ? " sprite " + sprite.name : "");
        }
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public TextAnchor alignment;
        public bool resizeTextForBestFit;
        internal override string Describe() { return "\"" + text + "\""; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        internal override string Describe() { return enabled && interactable ? "[button]" : "[button, off]"; }
        /// <summary>What a click on the button does (the start's "click").</summary>
        public void Press() { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public class OnChangeEvent : UnityEvent<string> { }
        public ContentType contentType = ContentType.Standard;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public Text textComponent;
        string _text = "";
        /// <summary>Setting the text keeps what the content type allows and fires onValueChanged when it changes, as Unity's field does.</summary>
        public string text
        {
            get { return _text; }
            set
            {
                string v = Allowed(value ?? "");
                if (v == _text) return;
                _text = v;
                if (textComponent != null) textComponent.text = Shown;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>A number field keeps digits, a leading minus and, for a decimal number, one point.</summary>
        string Allowed(string v)
        {
            if (contentType != ContentType.IntegerNumber && contentType != ContentType.DecimalNumber) return v;
            string kept = "";
            foreach (char c in v)
                if (c >= '0' && c <= '9' || c == '-' && kept.Length == 0 || c == '.' && contentType == ContentType.DecimalNumber && !kept.Contains('.')) kept += c;
            return kept;
        }
        /// <summary>What the field shows: a password as one '*' per character.</summary>
        string Shown => contentType == ContentType.Password ? new string('*', _text.Length) : _text;
        internal override string Describe() { return "field \"" + Shown + "\""; }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0, maxValue = 1;
        float _value;
        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
        internal override string Describe() { return "slider " + _value.ToString("0.###", CultureInfo.InvariantCulture); }
    }

    public class CanvasRenderer : Component
    {
        public Mesh mesh;
        public Material materialUsed;
        public void SetMesh(Mesh m) { mesh = m; }
        /// <summary>
        /// The texture argument is ignored in this stub; Unity's CanvasRenderer.SetMaterial also
        /// sets it as the texture to draw with.
        /// </summary>
        public void SetMaterial(Material m, Texture2D t) { materialUsed = m; }
    }

    public class LayoutGroup : MonoBehaviour { }
    /// <summary>Stacks its active children top down, each under the one before.</summary>
    public class VerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        void LateUpdate() { Arrange(); }
        /// <summary>
        /// This stub only sets each active child's y; Unity's group also applies padding and
        /// alignment and can size the children.
        /// </summary>
        internal void Arrange()
        {
            float y = 0;
            foreach (Transform c in transform)
            {
                RectTransform r = c as RectTransform;
                if (r == null || !c.gameObject.activeSelf) continue;
                r.anchoredPosition = new Vector2(r.anchoredPosition.x, -y);
                y += r.rect.height + spacing;
            }
        }
    }
    /// <summary>
    /// This does nothing in this stub; Unity's group lines its children up left to right.
    /// </summary>
    public class HorizontalLayoutGroup : LayoutGroup { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Only a VerticalLayoutGroup on this rect itself is arranged in this stub; Unity rebuilds
        /// every layout group under the rect.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform rect) { rect.GetComponent<VerticalLayoutGroup>()?.Arrange(); }
    }
}
