// Stand-in for the Unity engine: the screen. Unity draws the frame; here it is printed as text:
// every active GameObject in hierarchy order with its name, layer, material, world position and
// bounds, and for UI its place on the screen (pixels from the bottom left) and its text, field
// value, slider value or image colour.
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class ScreenText
    {
        public static string Render()
        {
            var sb = new StringBuilder();
            foreach (Transform t in Engine.roots.ToList()) Render(t, 0, sb);
            return sb.ToString();
        }

        static void Render(Transform t, int depth, StringBuilder sb)
        {
            GameObject g = t.gameObject;
            if (!g.activeSelf) return;
            sb.Append(' ', depth * 2).Append(g.name);
            if (g.layer != 0) sb.Append(" [layer ").Append(g.layer).Append(']');
            if (!(t is RectTransform)) sb.Append(" pos ").Append(F(t.position));
            else if (g.GetComponentInParent<Canvas>() != null && g.GetComponent<Canvas>() == null)
            {
                Rect r = ((RectTransform)t).screenRect;
                sb.Append(string.Format(CultureInfo.InvariantCulture, " at ({0:0.#}, {1:0.#}) size {2:0.#}x{3:0.#}", r.x, r.y, r.width, r.height));
            }
            foreach (Component c in g.components)
            {
                string d = c.Describe();
                if (!string.IsNullOrEmpty(d)) sb.Append(' ').Append(d);
            }
            sb.Append('\n');
            foreach (Transform c in t.children) Render(c, depth + 1, sb);
        }

        internal static string F(Vector3 v) { return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", v.x, v.y, v.z); }
    }

    public partial class Component
    {
        /// <summary>What the screen shows of this component, or null.</summary>
        internal virtual string Describe() { return null; }
    }

    public partial class Renderer
    {
        internal override string Describe()
        {
            if (!enabled) return "(hidden)";
            Bounds b = bounds;
            return "material " + (material ? material.name : "none") + " bounds " + ScreenText.F(b.min) + ".." + ScreenText.F(b.max);
        }
    }
}
