using System.Linq;
using UnityEngine;

/// <summary>
/// The rubber band: started on a press on empty space, it follows the pointer while the button is
/// held; on release the shapes whose screen position falls inside it are selected.
/// </summary>
public class SelectionRectangle : SingletonUI<SelectionRectangle>
{
    public SharedShapes _sharedShapes;
    public RectTransform _rectangle;

    private bool _selecting;
    private Vector3 _start;

    public void beginSelection(Vector3 start)
    {
        _start = start;
        _selecting = true;
    }

    void Update()
    {
        if (!_selecting)
        {
            return;
        }
        Vector3 end = Input.mousePosition;
        // Sorted corners, so dragging in any direction gives a positive size.
        Rect band = Rect.MinMaxRect(Mathf.Min(_start.x, end.x), Mathf.Min(_start.y, end.y), Mathf.Max(_start.x, end.x), Mathf.Max(_start.y, end.y));
        if (Input.GetMouseButton(0))
        {
            _rectangle.gameObject.SetActive(true);
            // With both anchors at the parent's bottom-left, anchoredPosition counts in pixels
            // from there, like Input.mousePosition.
            _rectangle.anchorMin = Vector2.zero;
            _rectangle.anchorMax = Vector2.zero;
            _rectangle.anchoredPosition = band.center;
            _rectangle.sizeDelta = band.size;
            return;
        }

        _selecting = false;
        _rectangle.gameObject.SetActive(false);
        string[] inside = SharedShapes._shapesGo.Where(s => s.Value.activeInHierarchy && band.Contains(Camera.main.WorldToScreenPoint(s.Value.GetComponent<MeshRenderer>().bounds.center)))
            .Select(s => s.Key).ToArray();
        // An empty band leaves the selection as it was and records no history.
        if (inside.Length == 0)
        {
            return;
        }
        // Taken before selecting, so the history state holds both the old and the new selection.
        string[] previous = SharedShapes.getCurrentShapeName();
        for (int i = 0; i < inside.Length; i++)
        {
            _sharedShapes.selectShape(inside[i], i != 0);
        }
        SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateSelection(previous, SharedShapes.getCurrentShapeName()));
    }
}
