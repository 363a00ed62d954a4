/*
 * Draws a line graph inside a UI RectTransform and shows a hover cursor on it. Start builds a
 * stretched child container. configureGraph then sets the scales and orientation, and it must run
 * before addCoord. addCoord stores each point keyed by its independent coordinate and rebuilds
 * every dot, every connecting bar and the gradient-filled area mesh. Each frame, Update redraws
 * everything if the screen size has changed. While the mouse is inside the object's anchor box,
 * read as screen fractions, Update turns the mouse position into a graph position, interpolates
 * the curve there to place the cursor, and passes that position to the bound callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Graph : MonoBehaviour
{

    /// <summary>
    /// Screen size from the last layout. Update compares it with the current size each frame to
    /// detect a resize and trigger a full redraw.
    /// </summary>
    private Vector2 screenResolution;

    private GameObject _MainContainer;
    private GameObject _GraphContainer;

    /// <summary>
    /// Every dot, bar and polygon object drawn for the current points; clearGraph destroys them all
    /// before each redraw.
    /// </summary>
    private List<GameObject> _drawedGameObjects;
    // A mesh is not destroyed with the object that shows it, so the polygon's is kept to destroy.
    private Mesh _polygonMesh = null;

    /// <summary>
    /// Cursor dot, line and label. drawCursor creates all three on the first hovered frame and
    /// reuses them after that; a null here is what makes drawCursor build a new set.
    /// </summary>
    private GameObject _drawerGameObjectCursor = null;
    private GameObject _drawerGameObjectCursorLine = null;
    private GameObject _drawerGameObjectCursorText = null;

    /// <summary>
    /// Two-key opaque gradient that colours the filled area, evaluated from 0 at the baseline
    /// towards 1 at the far edge.
    /// </summary>
    private Gradient _colorGradient;

    /// <summary>
    /// Sprite shown by every dot, including the cursor dot; with no sprite the Image draws a plain
    /// rectangle.
    /// </summary>
    public Sprite _DotSprite;
    /// <summary>
    /// Dot size and bar thickness in axis units. createDot and createDotConnexion scale and use
    /// them only when their size argument is -1 or lower.
    /// </summary>
    private float _dotSize;

    private float _lineThickness;

    /// <summary>
    /// Pixel size of the drawing area. Every value-to-pixel conversion multiplies by one of these
    /// and divides by the matching axis scale.
    /// </summary>
    private float _windowWidth;
    private float _windowHeight;

    private Action<float> _onMouseOverFunction;

    /// <summary>
    /// Points keyed by their independent coordinate (x for the X orientations, y for the Y ones),
    /// so they iterate in drawing order and a repeated key replaces the earlier point.
    /// </summary>
    private SortedDictionary<float, Vector2> _coords;

    /// <summary>
    /// X and InvertX plot y against x; Y and InvertY plot x against y. The inverted ones store the
    /// dependent value mirrored against its axis scale, so the curve grows from the opposite edge.
    /// </summary>
    public enum Orientation
    {
        X = 1,
        Y = 2,
        InvertX = 3,
        InvertY = 4
    }
    /// <summary>
    /// Points holding the extreme dependent value, starting from MinValue/MaxValue sentinels;
    /// drawCursor runs its line to _coordMax. For the inverted orientations addCoord's comparisons
    /// are reversed, so _coordMax keeps the smallest mirrored value.
    /// </summary>
    private Vector2 _coordMax;
    private Vector2 _coordMin;

    private Orientation _orientation;

    /// <summary>
    /// Data value that maps to the full width or height. For example, a scale of 100 on an
    /// 800-pixel width puts x = 25 at 200 pixels.
    /// </summary>
    private float _xAxisScale;
    private float _yAxisScale;


    private void Start()
    {
        // addCoord draws into the container created here, so Start must have run before any point
        // is added.
        initialiseObject();
        initialiseGradient(0, _windowHeight);
    }
    private void Update()
    {
        // Nothing is tracked before configureGraph or after resetAll, while _coords is null.
        if (_coords == null) { return; }


        Vector3 vMousePos = Input.mousePosition;
        Vector2 vMousePosOnScreen = new Vector2(vMousePos.x / Screen.width, vMousePos.y / Screen.height);

        RectTransform rect = this._MainContainer.GetComponent<RectTransform>();
        Vector2 currentSize = new Vector2(Screen.width, Screen.height);
        // On a resize the sizes are re-read and everything is rebuilt. Returning skips the cursor
        // for this frame, and clearGraph has already removed the old cursor.
        if (screenResolution != currentSize)
        {
            screenResolution = currentSize;
            _windowWidth = rect.rect.width;
            _windowHeight = rect.rect.height;

            this.clearGraph();
            this.updateGraphDisplay();
            return;
        }



        // The hit test reads the anchors as fractions of the whole screen, so it follows the area
        // those anchors cover on screen.
        if (vMousePosOnScreen.x > rect.anchorMin.x && vMousePosOnScreen.x < rect.anchorMax.x && vMousePosOnScreen.y > rect.anchorMin.y && vMousePosOnScreen.y < rect.anchorMax.y)
        {

            float vMousePosOnGraph = 0;
            // Only the independent axis is used. For example, anchors 0.2 to 0.6 with the mouse at
            // 0.4 give 0.5, and times an x scale of 100 that is 50.
            if (_orientation == Orientation.X || _orientation == Orientation.InvertX)
            {
                vMousePosOnGraph = (vMousePosOnScreen.x - rect.anchorMin.x) / (rect.anchorMax.x - rect.anchorMin.x);
                vMousePosOnGraph *= _xAxisScale;
            }
            else if (_orientation == Orientation.Y || _orientation == Orientation.InvertY)
            {
                vMousePosOnGraph = (vMousePosOnScreen.y - rect.anchorMin.y) / (rect.anchorMax.y - rect.anchorMin.y);
                vMousePosOnGraph *= _yAxisScale;
            }

            drawCursor(vMousePosOnGraph);

            // The callback receives the same position, in axis units, that placed the cursor.
            if (_onMouseOverFunction != null)
            {
                _onMouseOverFunction.Invoke(vMousePosOnGraph);
            }
        }
        else
        {
            clearCursor();
        }
    }




    private void initialiseObject()
    {
        screenResolution = new Vector2(Screen.width, Screen.height);
        //setup container
        this._MainContainer = this.gameObject;

        //setup graph container
        _GraphContainer = new GameObject("graph_container", typeof(RectTransform));
        // Assigning parent keeps the world scale, so the local scale is reset to one; full anchors
        // with zero offsets make the container fill this object.
        _GraphContainer.transform.parent = _MainContainer.transform;
        _GraphContainer.transform.localScale = new Vector3(1, 1, 1);
        RectTransform graphContainerRect = _GraphContainer.GetComponent<RectTransform>();
        graphContainerRect.anchorMin = Vector2.zero;
        graphContainerRect.anchorMax = Vector2.one;
        graphContainerRect.offsetMin = Vector2.zero;
        graphContainerRect.offsetMax = Vector2.zero;

        // Read when the container is created; Update refreshes both values from the main object
        // after a resize.
        _windowWidth = graphContainerRect.rect.width;
        _windowHeight = graphContainerRect.rect.height;
    }
    /// <summary>
    /// Builds the fill gradient for CreatePolygon, with alpha 1 at both keys so every evaluated
    /// colour is opaque.
    /// </summary>
    private void initialiseGradient(float from, float to)
    {
        this._colorGradient = new Gradient();

        GradientColorKey[] colorKey = new GradientColorKey[2];
        colorKey[0].color = new Color(0.58f, 0.44f, 0.88f);
        colorKey[0].time = 0.0f;
        colorKey[1].color = new Color(0.92f, 0.44f, 0.74f);
        colorKey[1].time = 1.0f;

        // Populate the alpha  keys at relative time 0 and 1  (0 and 100%)
        GradientAlphaKey[] alphaKey = new GradientAlphaKey[2];
        alphaKey[0].alpha = 1.0f;
        alphaKey[0].time = 0.0f;
        alphaKey[1].alpha = 1.0f;
        alphaKey[1].time = 1.0f;

        _colorGradient.SetKeys(colorKey, alphaKey);
    }


    //public function
    public void configureGraph(float xAxisScale, float yAxisScale, float dotSize, float lineThickness, Orientation orientation)
    {

        // Resets the points and extremes and starts a new drawn list; call this before addCoord,
        // and again after resetAll.
        this._coords = new SortedDictionary<float, Vector2>();
        this._coordMax = new Vector2(float.MinValue, float.MinValue);
        this._coordMin = new Vector2(float.MaxValue, float.MaxValue);
        this._drawedGameObjects = new List<GameObject>();
        this._orientation = orientation;
        this._xAxisScale = xAxisScale;
        this._yAxisScale = yAxisScale;
        this._dotSize = dotSize;
        this._lineThickness = lineThickness;
    }
    public void addCoord(float x, float y)
    {

        // Each branch keys the point by its independent value. InvertY stores x mirrored: with an
        // x scale of 100, x = 30 is stored as 70.
        if (this._orientation == Orientation.Y)
        {
            _coords[y] = new Vector2(x, y);
            _coordMin = (_coordMin.x) > x ? new Vector2(x, y) : _coordMin;
            _coordMax = (_coordMax.x) < x ? new Vector2(x, y) : _coordMax;
        }
        else if (this._orientation == Orientation.InvertY)
        {
            _coords[y] = new Vector2(_xAxisScale - x, y);
            _coordMin = _coordMin.x < _xAxisScale - x || _coordMin.x == float.MaxValue ? new Vector2(_xAxisScale - x, y) : _coordMin;
            _coordMax = _coordMax.x > _xAxisScale - x || _coordMax.x == float.MinValue ? new Vector2(_xAxisScale - x, y) : _coordMax;
        }
        else if (this._orientation == Orientation.X)
        {
            _coords[x] = new Vector2(x, y);
            _coordMin = (_coordMin.y) > y ? new Vector2(x, y) : _coordMin;
            _coordMax = (_coordMax.y) < y ? new Vector2(x, y) : _coordMax;
        }
        else if (this._orientation == Orientation.InvertX)
        {
            _coords[x] = new Vector2(x, _yAxisScale - y);
            _coordMin = _coordMin.y < _yAxisScale - y || _coordMin.y == float.MaxValue ? new Vector2(x, _yAxisScale - y) : _coordMin;
            _coordMax = _coordMax.y > _yAxisScale - y || _coordMax.y == float.MinValue ? new Vector2(x, _yAxisScale - y) : _coordMax;
        }

        // Every added point rebuilds the whole drawing, so the cost grows with the number of
        // points.
        clearGraph();
        updateGraphDisplay();
    }
    private void updateGraphDisplay()
    {
        // ToArray gives a fresh array, so CreatePolygon's in-place pixel conversion leaves the
        // stored points unchanged.
        Vector2[] shownCoords = _coords.Values.ToArray();
        for (int i = 0; i < shownCoords.Length; i++)
        {
            // The explicit sizes of 3 and 2 pixels bypass the scaled _dotSize and _lineThickness.
            GameObject dot_instance = createDot(shownCoords[i], 3.0f);
            _drawedGameObjects.Add(dot_instance);

            // Bars join each point to the next in key order, so n points give n-1 bars.
            if (i < shownCoords.Length - 1)
            {
                GameObject connexion_instance = createDotConnexion(shownCoords[i], shownCoords[i + 1], 2.0f);
                _drawedGameObjects.Add(connexion_instance);
            }
        }

        // A single mesh fills the area between the curve and the baseline edge.
        GameObject poly_instance = CreatePolygon(shownCoords);
        _drawedGameObjects.Add(poly_instance);


    }
    public void clearGraph()
    {

        if (_drawedGameObjects != null)
        {
            for (int i = 0; i < _drawedGameObjects.Count; i++)
            {
                UnityEngine.Object.Destroy(_drawedGameObjects[i]);
            }
            _drawedGameObjects.Clear();
        }
        Destroy(_polygonMesh);
        _polygonMesh = null;

        _drawedGameObjects = new List<GameObject>();

        // The cursor lives in the graph container too, so it is cleared here; drawCursor rebuilds
        // it on the next hovered frame because the fields are now null.
        this.clearCursor();
    }
    private void OnDestroy()
    {
        Destroy(_polygonMesh);
    }
    private void clearCursor()
    {
        Destroy(_drawerGameObjectCursor);
        _drawerGameObjectCursor = null;

        Destroy(_drawerGameObjectCursorLine);
        _drawerGameObjectCursorLine = null;

        Destroy(_drawerGameObjectCursorText);
        _drawerGameObjectCursorText = null;
    }
    public void resetAll()
    {

        clearGraph();

        this._coords.Clear();
        // With _coords null, Update stops, and addCoord cannot be used until configureGraph runs
        // again.
        this._coords = null;

        this._coordMax = new Vector2(float.MinValue, float.MinValue);
        this._coordMin = new Vector2(float.MaxValue, float.MaxValue);
    }


    //Shapes functions
    private GameObject createDot(Vector2 pos, float size = -1)
    {

        GameObject gameObject = new GameObject("dot", typeof(Image));
        gameObject.transform.SetParent(this._GraphContainer.transform);
        gameObject.GetComponent<Image>().sprite = _DotSprite;

        // For the scaled size, the longer window side and its axis scale are used, so dot size
        // follows the larger dimension.
        float base_ = _windowWidth;
        float base_axis = this._xAxisScale;

        if (_windowHeight > base_)
        {
            base_ = _windowHeight;
            base_axis = this._yAxisScale;
        }

        // Converts values to pixels: y = 5 with a y scale of 10 on a 400-pixel height gives 200.
        float posX = (pos.x * _windowWidth) / _xAxisScale;
        float posY = (pos.y * _windowHeight) / _yAxisScale;
        float dotSize = size > -1 ? size : ((this._dotSize * base_) / (base_axis));

        // NaN can come from 0/0 when an axis scale is zero. The object is still returned,
        // unplaced, and is tracked and destroyed like the rest.
        if (float.IsNaN(posX) || float.IsNaN(posY) || float.IsNaN(dotSize))
        {
            return gameObject;
        }


        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        rectTransform.anchoredPosition = new Vector2(posX, posY);
        rectTransform.sizeDelta = new Vector2(dotSize, dotSize);
        // Anchors at the bottom-left corner make anchoredPosition a pixel offset from that corner;
        // with the default centre pivot, the dot is centred on the point.
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.zero;
        rectTransform.localScale = Vector3.one;

        return gameObject;
    }
    private GameObject createDotConnexion(Vector2 posA, Vector2 posB, float size = -1)
    {

        GameObject gameObject = new GameObject("connexion", typeof(Image));
        gameObject.transform.SetParent(this._GraphContainer.transform);

        float base_ = _windowWidth;
        float base_axis = this._xAxisScale;
        if (_windowHeight > base_)
        {
            base_ = _windowHeight;
            base_axis = this._yAxisScale;
        }

        posA = new Vector2((posA.x * _windowWidth) / _xAxisScale, (posA.y * _windowHeight) / _yAxisScale);
        posB = new Vector2((posB.x * _windowWidth) / _xAxisScale, (posB.y * _windowHeight) / _yAxisScale);
        float lineThickness = size > -1 ? size : ((this._lineThickness * base_) / (base_axis));
        // The bar is centred halfway between the ends, as long as their distance and lineThickness
        // thick, then rotated to lie along them.
        Vector2 diff = (posB - posA).normalized;
        float dist = Vector2.Distance(posA, posB);
        // The angle points from B towards A, 180 degrees off the A-to-B direction, which draws the
        // same symmetric bar: (0,0) to (100,100) gives -135 degrees, the same line as 45.
        float rot = this.getAngleBetweenTwoPoint(posA, posB);

        if (float.IsNaN(posA.x) || float.IsNaN(posA.y) || float.IsNaN(posB.x) || float.IsNaN(posB.y) || float.IsNaN(diff.x) || float.IsNaN(diff.y) || float.IsNaN(dist) || float.IsNaN(rot))
        {
            return gameObject;
        }


        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        rectTransform.anchoredPosition = posA + diff * dist / 2.0f;
        rectTransform.sizeDelta = new Vector2(dist, lineThickness);
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.zero;
        rectTransform.localEulerAngles = new Vector3(0f, 0f, rot);
        rectTransform.localScale = Vector3.one;

        return gameObject;
    }
    private GameObject CreatePolygon(Vector2[] pts)
    {
        GameObject gameObject = new GameObject("polygon", typeof(RectTransform));

        CanvasRenderer canv = gameObject.AddComponent<CanvasRenderer>();
        RectTransform rectangle = gameObject.GetComponent<RectTransform>();

        gameObject.transform.SetParent(this._GraphContainer.transform);
        // A zero-size rect anchored at the bottom-left corner puts the mesh's local origin at that
        // corner, so vertices can be given in container pixels.
        rectangle.anchoredPosition = Vector2.zero;
        rectangle.anchorMin = Vector2.zero;
        rectangle.anchorMax = Vector2.zero;
        rectangle.offsetMin = Vector2.zero;
        rectangle.offsetMax = Vector2.zero;
        rectangle.localScale = Vector3.one;

        bool are_values_correct = true;

        // Converts the copied points to pixels in place; any NaN skips the mesh and returns an
        // empty object.
        for (int i = 0; i < pts.Length; i++)
        {
            pts[i] = new Vector2((pts[i].x * _windowWidth) / _xAxisScale, (pts[i].y * _windowHeight) / _yAxisScale);
            if (float.IsNaN(pts[i].x) || float.IsNaN(pts[i].y))
            {
                are_values_correct = false;
            }
        }


        if (!are_values_correct)
        {
            return gameObject;
        }

        Mesh mesh = new Mesh();
        // Stored before the mesh is filled so clearGraph and OnDestroy can free it.
        _polygonMesh = mesh;
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        List<Color> colors = new List<Color>();
        // Each point adds two vertices: the curve point at index 2i and its projection onto the
        // baseline edge at 2i+1 (bottom for X, top for InvertX, left for Y, right for InvertY).
        for (int i = 0; i < pts.Length; i++)
        {
            vertices.Add(new Vector3(pts[i].x, pts[i].y));
            if (this._orientation == Orientation.X)
            {
                vertices.Add(new Vector3(pts[i].x, 0.0f));
                // The curve vertex takes the gradient at its distance from the baseline as a
                // fraction of the window; a point at half height gets the middle colour.
                colors.Add(_colorGradient.Evaluate(pts[i].y / _windowHeight));
            }
            else if (this._orientation == Orientation.InvertX)
            {
                vertices.Add(new Vector3(pts[i].x, _windowHeight));
                colors.Add(_colorGradient.Evaluate((_windowHeight - pts[i].y) / _windowHeight));
            }
            else if (this._orientation == Orientation.Y)
            {
                vertices.Add(new Vector3(0.0f, pts[i].y));
                colors.Add(_colorGradient.Evaluate(pts[i].x / _windowWidth));
            }
            else if (this._orientation == Orientation.InvertY)
            {
                vertices.Add(new Vector3(_windowWidth, pts[i].y));
                colors.Add(_colorGradient.Evaluate((_windowWidth - pts[i].x) / _windowWidth));
            }


            // The baseline vertex always takes the gradient's start colour, so each column blends
            // from that colour up to the curve vertex's colour.
            colors.Add(_colorGradient.Evaluate(0));
        }

        // Each pair of neighbouring points forms a quad from vertices i to i+3, split into two
        // triangles. For example, 3 points give 6 vertices, i = 0 and 2, and 4 triangles; fewer
        // than two points make no triangle.
        for (int i = 0; i < vertices.Count() - 2; i += 2)
        {
            triangles.AddRange(new[] { i, i + 1, i + 2 });
            triangles.AddRange(new[] { i + 1, i + 2, i + 3 });
        }

        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();

        mesh.colors = colors.ToArray();
        mesh.RecalculateNormals();
        canv.SetMesh(mesh);
        canv.SetMaterial(Material_manager.get("UI_material"), null);

        return gameObject;
    }
    private GameObject CreateText(string text_content, Vector2 position, float textSize)
    {
        GameObject gameObject = new GameObject("TextValue", typeof(RectTransform));
        gameObject.transform.SetParent(this._GraphContainer.transform);

        Text text = gameObject.AddComponent<Text>();
        // Uses the engine's built-in Arial font, with best fit scaling the text into the square
        // textSize box.
        text.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
        text.resizeTextForBestFit = true;
        text.alignment = TextAnchor.MiddleLeft;
        text.text = text_content;

        float posX = (position.x * _windowWidth) / _xAxisScale;
        float posY = (position.y * _windowHeight) / _yAxisScale;

        if (float.IsNaN(posX) || float.IsNaN(posY) || float.IsNaN(textSize))
        {
            return gameObject;
        }


        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        rectTransform.anchoredPosition = new Vector2(posX, posY);
        rectTransform.sizeDelta = new Vector2(textSize, textSize);
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.zero;

        return gameObject;
    }
    private void drawCursor(float position)
    {

        // position is in axis units along the independent axis and getValueAt supplies the curve
        // value; for the Y orientations the two are swapped into x and y.
        float value = this.getValueAt(position);

        float posX = position;
        float posY = value;

        if (_orientation == Orientation.Y || _orientation == Orientation.InvertY)
        {
            posX = value;
            posY = position;
        }

        // The line's far end shares the cursor's independent coordinate and sits at _coordMax's
        // dependent value, so the line is vertical for the X orientations and horizontal for the Y
        // ones.
        float maxCoordsX = _orientation == Orientation.X || _orientation == Orientation.InvertX ? posX : _coordMax.x;
        float maxCoordsY = _orientation == Orientation.X || _orientation == Orientation.InvertX ? _coordMax.y : posY;


        posX = (posX * _windowWidth) / _xAxisScale;
        posY = (posY * _windowHeight) / _yAxisScale;

        maxCoordsX = (maxCoordsX * _windowWidth) / _xAxisScale;
        maxCoordsY = (maxCoordsY * _windowHeight) / _yAxisScale;

        // A NaN x, which in the Y orientations comes from an interpolation with no bracketing
        // points, is pinned to the left edge, or to the right edge when inverted.
        posX = float.IsNaN(posX) ? (_orientation == Orientation.InvertX || _orientation == Orientation.InvertY ? this._windowWidth : 0) : posX;

        //Diplay correct value if graph is inverted
        if (_orientation == Orientation.InvertX)
        {
            // For example, with a y scale of 10 a stored 8 shows as 2.
            value = _yAxisScale - value;
        }
        if (_orientation == Orientation.InvertY)
        {
            value = _xAxisScale - value;
        }
        if (float.IsNaN(value))
        {
            value = 0;
        }

        // Any remaining NaN or infinity, such as a position outside the points' range in the X
        // orientations, leaves the cursor where it was this frame.
        if (float.IsNaN(posX) || float.IsNaN(posY) || float.IsNaN(maxCoordsX) || float.IsNaN(maxCoordsY) || float.IsInfinity(posX) || float.IsInfinity(posY) || float.IsInfinity(maxCoordsX) || float.IsInfinity(maxCoordsY))
        {
            return;
        }

        // The objects are built once. Later frames only move them and stretch the line, so the
        // line keeps the rotation it gets here, which holds while it stays vertical or horizontal.
        if (this._drawerGameObjectCursor == null)
        {
            _drawerGameObjectCursor = createDot(Vector2.zero, 5f);
            _drawerGameObjectCursorLine = createDotConnexion(new Vector2(posX, posY), new Vector2(maxCoordsX, maxCoordsY), 1.7f);
            _drawerGameObjectCursorText = CreateText(value.ToString("0.0"), Vector2.zero, 70f);
        }

        _drawerGameObjectCursor.GetComponent<RectTransform>().anchoredPosition = new Vector2(posX, posY);
        _drawerGameObjectCursorLine.GetComponent<RectTransform>().anchoredPosition = (new Vector2(posX, posY) + new Vector2(maxCoordsX, maxCoordsY)) / 2;
        Vector2 linesize = _drawerGameObjectCursorLine.GetComponent<RectTransform>().sizeDelta;
        linesize.x = Vector2.Distance(new Vector2(posX, posY), new Vector2(maxCoordsX, maxCoordsY));
        _drawerGameObjectCursorLine.GetComponent<RectTransform>().sizeDelta = linesize;


        // The label is pushed past the line's far end by its own size: up for X, down for InvertX,
        // right for Y, left for InvertY.
        maxCoordsY = _orientation == Orientation.X ? maxCoordsY + _drawerGameObjectCursorText.GetComponent<RectTransform>().sizeDelta.y : maxCoordsY;
        maxCoordsY = _orientation == Orientation.InvertX ? maxCoordsY - _drawerGameObjectCursorText.GetComponent<RectTransform>().sizeDelta.y : maxCoordsY;
        maxCoordsX = _orientation == Orientation.Y ? maxCoordsX + _drawerGameObjectCursorText.GetComponent<RectTransform>().sizeDelta.x : maxCoordsX;
        maxCoordsX = _orientation == Orientation.InvertY ? maxCoordsX - _drawerGameObjectCursorText.GetComponent<RectTransform>().sizeDelta.x : maxCoordsX;

        // Larger values get fewer decimals: 7.456 shows 7.46, 42.31 shows 42.3 and 250.7 shows
        // 251. Any negative value gets two decimals.
        _drawerGameObjectCursorText.GetComponent<Text>().text = value < 10.0f ? value.ToString("0.00") : (value < 100.0f ? value.ToString("0.0") : value.ToString("0"));
        _drawerGameObjectCursorText.GetComponent<RectTransform>().anchoredPosition = new Vector2(maxCoordsX, maxCoordsY);
    }
    private float getValueAt(float position)
    {

        Vector2 lower_bound = new Vector2(-1, -1);
        Vector2 highest_bound = new Vector2(-1, -1);

        // Finds the first pair of neighbouring keys that brackets position. Outside their range,
        // or with fewer than two points, both bounds stay at (-1,-1) and the division below gives
        // NaN from 0/0, which drawCursor handles.
        float[] shown_coords = _coords.Keys.ToArray();
        for (int i = 0; i < shown_coords.Length - 1; i++)
        {
            if (shown_coords[i] <= position && shown_coords[i + 1] >= position)
            {
                lower_bound = _coords[shown_coords[i]];
                highest_bound = _coords[shown_coords[i + 1]];
                break;
            }
        }

        // Uses stored x and y, e.g. (0,0) and (10,20) give slope 2 and intercept 0; for Y
        // orientations x is interpolated along y, which also holds on a vertical run (equal x).
        float slope = (highest_bound.y - lower_bound.y) / (highest_bound.x - lower_bound.x);
        float intercept = lower_bound.y - (slope * lower_bound.x);

        float value = 0;
        if (_orientation == Orientation.X || _orientation == Orientation.InvertX)
        {
            value = slope * position + intercept;
        }
        else if (_orientation == Orientation.Y || _orientation == Orientation.InvertY)
        {
            // For example, bounds (4,0) and (8,10) at position 5 give 4 + 5·4/10 = 6.
            value = lower_bound.x + (position - lower_bound.y) * (highest_bound.x - lower_bound.x) / (highest_bound.y - lower_bound.y);
        }

        return value;
    }
    private float getAngleBetweenTwoPoint(Vector2 posA, Vector2 posB)
    {

        // Returns the angle in degrees of the vector from B to A, between -180 and 180.
        Vector2 diff = (posA - posB).normalized;
        float angle = Mathf.Atan2(diff.y, diff.x);
        return angle * 180 / Mathf.PI;
    }

    //Bind
    public void onMouseOver(Action<float> function)
    {
        // Only one callback is kept: a new binding replaces the old one, and null stops the calls.
        this._onMouseOverFunction = function;
    }
}
