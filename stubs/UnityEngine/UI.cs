// Stand-in for the Unity engine: the UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems).
namespace UnityEngine
{
    /// <summary>The UI root; its rect is the screen.</summary>
    public class Canvas : Behaviour { }
}
