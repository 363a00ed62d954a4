using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The loaded shapes, keyed by path: the raw meshes in _shapes and their GameObjects in _shapesGo,
/// with the selection, the hover outline and the gizmo that follows the selection. The raw mesh
/// and the displayed mesh keep the same vertices in the same order.
/// </summary>
public class SharedShapes : MonoBehaviour
{
    public static Dictionary<string, Mesh> _shapes = new Dictionary<string, Mesh>();
    public static Dictionary<string, GameObject> _shapesGo = new Dictionary<string, GameObject>();
    public static RTG.ObjectTransformGizmo _currentGizmoTranslate = new RTG.ObjectTransformGizmo();

    public FileLister _fileLister;
    public Guizmo _guizmo;

    private static SharedShapes _instance;
    private static List<string> _selected = new List<string>();
    private static Vector3 _followedPosition;

    void Awake()
    {
        _instance = this;
        _selected = new List<string>();
    }

    void Start()
    {
        SingletonUI<GuizmoUIPositionManager>.instance.onPositionMoved((Vector3 position) =>
        {
            Vector3 move = position - getGizmoPosition();
            foreach (GameObject go in getCurrentShapeGo() ?? new GameObject[0])
            {
                go.transform.position += move;
            }
            updateGizmoPosition(position);
            checkShapeIsOutside();
        });
        SingletonUI<GuizmoUIPositionManager>.instance.onRotationMoved((Vector3 angles) =>
        {
            Quaternion rotation = Quaternion.Euler(angles);
            Vector3 pivot = getGizmoPosition();
            foreach (GameObject go in getCurrentShapeGo() ?? new GameObject[0])
            {
                go.transform.position = pivot + rotation * (go.transform.position - pivot);
                go.transform.rotation = rotation * go.transform.rotation;
            }
            updateGizmoPosition(pivot);
            checkShapeIsOutside();
        });
    }

    /// <summary>
    /// The gizmo, and the position panel, follow the selection when its shapes are moved.
    /// </summary>
    void Update()
    {
        if (_selected.Count > 0 && _shapesGo.ContainsKey(_selected[0]))
        {
            Vector3 position = _shapesGo[_selected[0]].transform.position;
            if (position != _followedPosition)
            {
                updateGizmoPosition(getGizmoPosition() + position - _followedPosition);
            }
        }
    }

    /// <summary>
    /// True when the shape (or, with "", any shape) leaves the printer volume; outside shapes get
    /// the OUTSIDE or OUTSIDE_SELECTED layer, and those coming back inside go back to theirs.
    /// </summary>
    public static bool checkShapeIsOutside(string path = "")
    {
        bool outside = false;
        foreach (var shape in _shapesGo.ToList())
        {
            if (path != "" && shape.Key != path)
            {
                continue;
            }
            Tuple<Vector3, Vector3> minMax = worldMinMax(shape.Value);
            Vector3 half = new Vector3(OptionsManager._printerWidth / 2f, OptionsManager._printerHeight / 2f, OptionsManager._printerDepth / 2f);
            bool isOutside = minMax.Item1.x < -half.x || minMax.Item1.y < -half.y || minMax.Item1.z < -half.z
                || minMax.Item2.x > half.x || minMax.Item2.y > half.y || minMax.Item2.z > half.z;
            outside |= isOutside;
            // An inside shape keeps its layer (the cross-section's among them) unless it was outside.
            if (isOutside || isOutsideLayer(shape.Value.layer))
                setLayer(shape.Key, isOutside, shape.Value.layer == Layers.HOVER);
        }
        return outside;
    }

    /// <summary>
    /// false: the selection is cleared and every layer reset; true: only hover outlines are cleared.
    /// </summary>
    public static void clearShapesOutlines(bool keepSelected = false)
    {
        if (!keepSelected)
        {
            _selected.Clear();
            if (_instance != null && _instance._fileLister != null)
            {
                _instance._fileLister.unSelectAllItems();
            }
        }
        foreach (var shape in _shapesGo)
        {
            setLayer(shape.Key, isOutsideLayer(shape.Value.layer), false);
        }
    }

    /// <summary>
    /// The gizmo is hidden and moves nothing; the selection it moved is dropped with it.
    /// </summary>
    public static void clearShapesGuizmo()
    {
        clearShapesOutlines(false);
        if (_instance != null && _instance._guizmo != null)
        {
            _instance._guizmo.setObjectToMove(new GameObject[0], new string[0]);
            _instance._guizmo._gizmo.SetActive(false);
        }
    }

    public static void clearShapesUIGizmo()
    {
        if (SingletonUI<GuizmoUIPositionManager>.instance != null)
        {
            SingletonUI<GuizmoUIPositionManager>.instance.hide();
            SingletonUI<GuizmoUIPositionManager>.instance.clearValues();
        }
    }

    public static int countSelectedShape()
    {
        return _selected.Count;
    }

    public static string[] getCurrentShapeName()
    {
        return _selected.ToArray();
    }

    public static Mesh[] getCurrentShape()
    {
        return _selected.Count == 0 ? null : _selected.Select(p => _shapes[p]).ToArray();
    }

    public static GameObject[] getCurrentShapeGo()
    {
        return _selected.Count == 0 ? null : _selected.Select(p => _shapesGo[p]).ToArray();
    }

    public static Vector3[] getCurrentShapePositions()
    {
        return _selected.Select(p => _shapesGo[p].transform.position).ToArray();
    }

    public static Quaternion[] getCurrentShapeRotation()
    {
        return _selected.Select(p => _shapesGo[p].transform.rotation).ToArray();
    }

    /// <summary>
    /// World bounds of the selection.
    /// </summary>
    public static Tuple<Vector3, Vector3> getCurrentShapeMinMax()
    {
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        foreach (string path in _selected)
        {
            Tuple<Vector3, Vector3> minMax = worldMinMax(_shapesGo[path]);
            min = Vector3.Min(min, minMax.Item1);
            max = Vector3.Max(max, minMax.Item2);
        }
        return new Tuple<Vector3, Vector3>(min, max);
    }

    public static Vector3 getGizmoPosition()
    {
        return _currentGizmoTranslate.Gizmo.Transform.Position3D;
    }

    /// <summary>
    /// Places the gizmo; the position panel shows where the selection stands after any move.
    /// </summary>
    public static void updateGizmoPosition(Vector3 position)
    {
        if (SingletonUI<GuizmoUIPositionManager>.instance != null)
        {
            SingletonUI<GuizmoUIPositionManager>.instance.setPosition(position);
        }
        _currentGizmoTranslate.Gizmo.Transform.Position3D = position;
        if (_instance != null && _instance._guizmo != null)
        {
            _instance._guizmo._gizmo.transform.position = position;
        }
        if (_selected.Count > 0 && _shapesGo.ContainsKey(_selected[0]))
        {
            _followedPosition = _shapesGo[_selected[0]].transform.position;
        }
    }

    /// <summary>
    /// Copies the displayed vertices into the raw meshes and refreshes the colliders.
    /// </summary>
    public static void updateCollider(string[] paths)
    {
        foreach (string path in paths)
        {
            Mesh displayed = _shapesGo[path].GetComponent<MeshFilter>().mesh;
            displayed.RecalculateNormals();
            displayed.RecalculateBounds();
            _shapes[path].vertices = displayed.vertices;
            _shapes[path].RecalculateNormals();
            _shapes[path].RecalculateBounds();
            _shapesGo[path].GetComponent<MeshCollider>().sharedMesh = displayed;
            _shapesGo[path].GetComponent<MeshPivot>()?.RecalculateBounds();
        }
    }

    /// <summary>
    /// Bakes the shape's rotation and position into its vertices (displayed and raw), so the gizmo
    /// arcs turn them about the gizmo. Returns the offset that puts the gizmo on the shape's centre,
    /// or zero when there was nothing to bake.
    /// </summary>
    public static Vector3 clearRelativePositionAndRotation(string path)
    {
        Transform t = _shapesGo[path].transform;
        if (t.position == Vector3.zero && t.rotation == Quaternion.identity)
        {
            return Vector3.zero;
        }
        Vector3[] world = MeshOp.moveTo(MeshOp.rotateTo(_shapes[path].vertices, t.rotation), t.position);
        _shapes[path].vertices = world;
        _shapes[path].RecalculateBounds();
        _shapesGo[path].GetComponent<MeshFilter>().mesh.vertices = world;
        t.position = Vector3.zero;
        t.rotation = Quaternion.identity;
        if (_selected.Count > 0 && _selected[0] == path)
        {
            _followedPosition = Vector3.zero;
        }
        return MeshOp.getMinMaxCenter(world).Item3 - getGizmoPosition();
    }

    /// <summary>
    /// Selects the shape (added to the selection when multiple): its layer, its row, the gizmo on
    /// the selection's centre and the position panel.
    /// </summary>
    public void selectShape(string path, bool multiple)
    {
        if (!multiple)
        {
            clearShapesOutlines(false);
        }
        if (!_selected.Contains(path))
        {
            _selected.Add(path);
        }
        setLayer(path, isOutsideLayer(_shapesGo[path].layer), false);
        _fileLister.selectItem(path, multiple);

        Tuple<Vector3, Vector3> minMax = getCurrentShapeMinMax();
        updateGizmoPosition((minMax.Item1 + minMax.Item2) / 2);
        _guizmo._gizmo.SetActive(true);
        if (multiple)
        {
            _guizmo.addObjectToMove(_shapesGo[path], path);
        }
        else
        {
            _guizmo.setObjectToMove(_shapesGo[path], path);
        }

        SingletonUI<GuizmoUIPositionManager>.instance.clearValues();
        SingletonUI<GuizmoUIPositionManager>.instance.setPosition(getGizmoPosition());
        SingletonUI<GuizmoUIPositionManager>.instance.show();
    }

    /// <summary>
    /// Selects the shape (added to the selection when multiple or shift is held) and records the
    /// selection change in the history.
    /// </summary>
    public void selectShapeWithHistory(string path, bool multiple = false)
    {
        string[] previous = getCurrentShapeName();
        selectShape(path, multiple || ShortcutListenner.shiftDown());
        SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateSelection(previous, getCurrentShapeName()));
    }

    /// <summary>
    /// Shift-click in the list: every row from the last selected one to this one.
    /// </summary>
    public void selectRangeShape(string path)
    {
        if (_selected.Count == 0)
        {
            selectShapeWithHistory(path);
            return;
        }
        string[] previous = getCurrentShapeName();
        List<string> rows = _fileLister.getUIList().OrderBy(r => r.Value.transform.GetSiblingIndex()).Select(r => r.Key).ToList();
        int from = rows.IndexOf(_selected[_selected.Count - 1]);
        int to = rows.IndexOf(path);
        for (int i = Math.Min(from, to); i <= Math.Max(from, to); i++)
        {
            selectShape(rows[i], true);
        }
        SingletonUI<Historique>.instance.addState(HistoriqueState.GenerateSelection(previous, getCurrentShapeName()));
    }

    public void DeselectItem(string path)
    {
        _selected.Remove(path);
        setLayer(path, isOutsideLayer(_shapesGo[path].layer), false);
        _fileLister.unselectItem(path, true);
        if (_selected.Count == 0)
        {
            clearShapesGuizmo();
            clearShapesUIGizmo();
            return;
        }
        _guizmo.setObjectToMove(getCurrentShapeGo(), getCurrentShapeName());
        Tuple<Vector3, Vector3> minMax = getCurrentShapeMinMax();
        updateGizmoPosition((minMax.Item1 + minMax.Item2) / 2);
    }

    public void overShape(string path)
    {
        if (_shapesGo.ContainsKey(path))
        {
            setLayer(path, isOutsideLayer(_shapesGo[path].layer), true);
        }
    }

    public void exitShape(string path)
    {
        if (_shapesGo.ContainsKey(path))
        {
            setLayer(path, isOutsideLayer(_shapesGo[path].layer), false);
        }
    }

    private static bool isOutsideLayer(int layer)
    {
        return layer == Layers.OUTSIDE || layer == Layers.OUTSIDE_SELECTED;
    }

    /// <summary>
    /// Outside wins over hover; a selected shape keeps its selected layer.
    /// </summary>
    private static void setLayer(string path, bool outside, bool hover)
    {
        bool selected = _selected.Contains(path);
        int layer = outside ? (selected ? Layers.OUTSIDE_SELECTED : Layers.OUTSIDE)
            : selected ? Layers.SELECTED : hover ? Layers.HOVER : Layers.DEFAULT;
        _shapesGo[path].layer = layer;
    }

    /// <summary>
    /// World bounds of a shape's displayed vertices under its rotation and position.
    /// </summary>
    private static Tuple<Vector3, Vector3> worldMinMax(GameObject go)
    {
        Vector3[] vertices = MeshOp.moveTo(MeshOp.rotateTo(go.GetComponent<MeshFilter>().mesh.vertices, go.transform.rotation), go.transform.position);
        Tuple<Vector3, Vector3, Vector3> minMax = MeshOp.getMinMaxCenter(vertices);
        return new Tuple<Vector3, Vector3>(minMax.Item1, minMax.Item2);
    }
}
