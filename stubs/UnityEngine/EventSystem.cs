// Stand-in for the Unity engine: the UI's EventSystem (UnityEngine.EventSystems), which tells the
// scripts whether the pointer is over the UI.
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>The enabled EventSystem of the scene.</summary>
        public static EventSystem current { get; private set; }

        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }

        /// <summary>True when the pointer is over an active UI Graphic that takes raycasts, under a Canvas.</summary>
        public bool IsPointerOverGameObject()
        {
            Vector2 p = Input.mousePosition;
            return Engine.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Graphic>())
                .Any(gr => gr.enabled && gr.raycastTarget && gr.rectTransform != null && gr.GetComponentInParent<Canvas>() != null && gr.rectTransform.screenRect.Contains(p));
        }
    }
}
