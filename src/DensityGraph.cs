/*
 * Computes a fill-percentage curve over the build height by slicing every shared shape into
 * horizontal layers on background threads and plotting each layer as it finishes. The button
 * starts or stops a run. A started run builds per-thread dissectors for each mesh and seeds a
 * sorted table of plane heights with null entries. Worker threads claim null planes, slice them
 * and publish vertex and triangle tuples. Update reads that table on the main thread in ascending
 * height order, turns each finished layer into a percentage and adds it to the graph. The
 * mouse-over callback moves a transparent quad to the hovered height.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using BzKovSoft.ObjectSlicer;
using System.Threading;
using UnityEngine.UI;

public class DensityGraph : MonoBehaviour
{
    public float _sliceHeight = 3;

    Button _button;
    public GameObject _iconPlay;
    public GameObject _iconStop;
    public RunLoading _loading;

    public Graph _graph;
    GameObject _quad;

    List<Tuple<Mesh, BzMeshDataDissector[]>> _MeshToSlice;
    SortedDictionary<float, List<Tuple<Vector3[], int[]>>> _slices;
    SortedDictionary<float, bool> _slices_isDisplayed;
    Dictionary<float, bool> _slices_Error;
    bool _isActive = false;

    void Start()
    {
        _button = GetComponent<Button>();
        // The click toggles on _isActive; the icons, supervised state and loading bar change only
        // when a start actually succeeds, so a refused start leaves the UI as it was.
        _button.onClick.AddListener(delegate {

            if (!_isActive)
            {
                if (BeginComputeDensity())
                {
                    _iconPlay.SetActive(false);
                    _iconStop.SetActive(true);
                    GetComponent<ButtonSupervised>().setActive(true);


                    _loading.loadInfinite();
                }
            }
            else
            {
                StopComputeDensity();
                _iconPlay.SetActive(true);
                _iconStop.SetActive(false);
                GetComponent<ButtonSupervised>().setActive(false);
                _loading.endLoading();

            }
        });

    }

    /// <summary>
    /// Returns false and shows an alert without touching any state when a shape lies outside the
    /// volume or no shapes exist, so the caller knows not to switch to the running look.
    /// </summary>
    bool BeginComputeDensity()
    {
        if (SharedShapes.checkShapeIsOutside(""))
        {
            SingletonUI<AlertGenerator>.instance.Generate("Error", "Somme shapes are outise de volume", AlertGenerator.AlertType.ALERT);
            return false;
        }

        if (SharedShapes._shapes == null || SharedShapes._shapes.Count == 0)
        {
            SingletonUI<AlertGenerator>.instance.Generate("Error", "There is no shape inside the build volume", AlertGenerator.AlertType.ALERT);
            return false;
        }

        _graph.clearGraph();
        _graph.configureGraph(30 /* Keep fixed the percent */, OptionsManager._printerHeight /* The height of the build volume */, 2 /* Dot size */, 0.5f /* Line thickness */, Graph.Orientation.InvertY);
        _graph.onMouseOver(MouseOverGraph);

        // create mesh to slice
        _MeshToSlice = new List<Tuple<Mesh, BzMeshDataDissector[]>>();
        _slices = new SortedDictionary<float, List<Tuple<Vector3[], int[]>>>();
        _slices_isDisplayed = new SortedDictionary<float, bool>();
        _slices_Error = new Dictionary<float, bool>();

        // One worker thread per logical processor; every mesh gets that many dissectors so each
        // worker slices with its own instance, indexed by its jobId.
        int threadNumber = SystemInfo.processorCount;

        // Init
        foreach (KeyValuePair<string, Mesh> entry in SharedShapes._shapes)
        {
            Mesh m = entry.Value;
            m.RecalculateNormals();
            m.RecalculateTangents();
            Vector3[] vertices = m.vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = SharedShapes._shapesGo[entry.Key].transform.rotation * vertices[i];
                vertices[i] += SharedShapes._shapesGo[entry.Key].transform.position;
            }

            BzMeshDataDissector[] dissectors = new BzMeshDataDissector[threadNumber];
            BzSliceColliderAdapter adapter = new BzSliceColliderAdapter(m.vertices, SharedShapes._shapesGo[entry.Key].transform.localToWorldMatrix);
            // The plane here is only an initial value; SliceJob replaces it with UpdatePlane
            // before every cut.
            Plane p = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
            for (int i = 0; i < threadNumber; i++)
            {
                dissectors[i] = new BzMeshDataDissector(m, p, null, adapter, null);
            }
            _MeshToSlice.Add(new Tuple<Mesh, BzMeshDataDissector[]>(m, dissectors));
        }

        // Plane keys start at the bed and step upward until the limit; with a height of 200 and a
        // step of 3 the keys run -100, -97, … 101, giving 68 planes.
        int height = OptionsManager._printerHeight;
        float step = _sliceHeight;
        float currentPlaneHeight = -height / 2f;
        float printerBedHeight = currentPlaneHeight;
        for (; currentPlaneHeight < printerBedHeight + height + step; currentPlaneHeight += step)
        {
            // A null value marks a plane no worker has claimed yet; SliceJob looks for exactly
            // this.
            _slices[currentPlaneHeight] = null;
            _slices_isDisplayed[currentPlaneHeight] = false;
            _slices_Error[currentPlaneHeight] = false;
        }


        _isActive = true;
        for (int i = 0; i < threadNumber; i++)
        {
            // Copied so each lambda captures its own index rather than the shared loop variable.
            int jobId = i;
            // Each worker keeps this run's data, so after a stop and a new start it neither slices
            // with the new run's dissectors nor writes into its planes.
            List<Tuple<Mesh, BzMeshDataDissector[]>> meshToSlice = _MeshToSlice;
            SortedDictionary<float, List<Tuple<Vector3[], int[]>>> slices = _slices;
            Dictionary<float, bool> slicesError = _slices_Error;
            var t = new Thread(() => { SliceJob(step, jobId, meshToSlice, slices, slicesError); });
            t.IsBackground = true;
            t.Start();
        }

        return true;
    }


    void Update()
    {
        // Nothing is drawn before the first start, or after a stop.
        if (_slices == null || _graph == null)
            return;
        if (_isActive == false)
            return;

        lock (_slices)
        {
            foreach (KeyValuePair<float, List<Tuple<Vector3[], int[]>>> plane in _slices)
            {
                // The dictionary iterates in ascending height, and a null or empty list means the
                // plane is unclaimed or still being sliced, so stopping here keeps points added
                // bottom-up even when higher planes finish first.
                if (plane.Value == null || plane.Value.Count <= 0)
                {
                    break;
                }
                // The displayed flag ensures each plane is plotted once; planes flagged as errors
                // are marked displayed without a point.
                if (_slices_isDisplayed[plane.Key] == false)
                {
                    if (_slices_Error[plane.Key] == false)
                    {
                        List<Tuple<Vector3[], int[]>> vertTri_value = plane.Value;
                        float totalVolume = 0;
                        // The layer is compared with the full build-area slab; for a 200×200 bed
                        // and a 3 unit slice that is 120000, so 6000 units of sliced volume plot
                        // as 5 percent.
                        float metricsVolume = OptionsManager._printerWidth * OptionsManager._printerDepth * _sliceHeight;
                        float val = 0;
                        for (int pos = 0; pos < vertTri_value.Count; pos++)
                            totalVolume += DensityDisplay.VolumeOfMesh(vertTri_value[pos].Item1, vertTri_value[pos].Item2);
                        val = (totalVolume * 100) / metricsVolume;
                        // Shifting by half the printer height maps the lowest key, -100 for a
                        // height of 200, to 0 on the graph.
                        _graph.addCoord(val, (plane.Key + OptionsManager._printerHeight / 2f));

                        Debug.Log("[UPDATE] display [" + plane.Key + "] " + val );
                    }
                    _slices_isDisplayed[plane.Key] = true;
                }
            }
        }

        // Once every plane is displayed this holds on each later frame, so endLoading is called
        // every frame while the run stays active.
        if (_slices_isDisplayed.Where(item => item.Value == true).ToList().Count >= _slices.Count)
        {
            callBackAllGraphIsDisplayed();
        }

    }

    void callBackAllGraphIsDisplayed()
    {
        _loading.endLoading();
    }

    ///////
    /// gestion Curseur de hauteur
    ///////
    void StopComputeDensity()
    {
        // Clearing _isActive makes Update skip drawing and lets workers leave their loop after the
        // plane they are slicing.
        clearGraphDisplay();
        _isActive = false;
    }

    void clearGraphDisplay()
    {
        _graph.clearGraph();
        _graph.resetAll();
        Destroy(_quad);
        _quad = null;
    }

    /// <summary>
    /// The value arrives in graph units, 0 at the bed, and is converted back to world height below.
    /// </summary>
    private void MouseOverGraph(float value)
    {
        if (_isActive == false)
        {
            return;
        }
        if (_quad == null)
        {
            // The four corners span the printer width and depth in the XY plane and are rotated
            // onto the horizontal below.
            Vector3[] vertices = {
                new Vector3(-OptionsManager._printerWidth / 2,  -OptionsManager._printerDepth / 2,0), // 0
                new Vector3( OptionsManager._printerWidth / 2,  -OptionsManager._printerDepth / 2,0), // 1
                new Vector3(-OptionsManager._printerWidth / 2,  OptionsManager._printerDepth / 2,0), // 2
                new Vector3( OptionsManager._printerWidth / 2,  OptionsManager._printerDepth / 2,0), // 3
            };
            _quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            _quad.name = "DensityHeight";
            // Modify the mesh
            _quad.GetComponent<MeshFilter>().mesh.vertices = vertices;
            _quad.transform.position = Vector3.zero;
            _quad.transform.rotation = Quaternion.AngleAxis(90, new Vector3(1, 0, 0));
            _quad.GetComponent<MeshRenderer>().material = Material_manager.get("CrossSection/TransparentQuad");
        }
        Vector3 pos = _quad.transform.position;
        // Reverses the shift used when plotting: a graph value of 50 with a height of 200 puts the
        // quad at y = -50.
        pos.y = value - OptionsManager._printerHeight / 2f;
        _quad.transform.position = pos;
    }

    void SliceJob(float step, int jobId, List<Tuple<Mesh, BzMeshDataDissector[]>> meshToSlice, SortedDictionary<float, List<Tuple<Vector3[], int[]>>> slices, Dictionary<float, bool> slicesError)
    {
        bool goon = true;
        // Workers also stop when StopComputeDensity clears _isActive, or a new start replaces
        // their run's planes.
        while (goon && _isActive && slices == _slices)
        {
            // float.MinValue acts as the marker for finding no unclaimed plane.
            float currentPlaneHeight = float.MinValue;
            lock (slices)
            {
                foreach (KeyValuePair<float, List<Tuple<Vector3[], int[]>>> plane in slices)
                {
                    if (plane.Value == null)
                    {
                        currentPlaneHeight = plane.Key;
                        break;
                    }
                }
                if (currentPlaneHeight > float.MinValue)
                {
                    // Claiming replaces null with an empty list under the same lock, so no other
                    // worker takes this plane and Update still treats it as unfinished.
                    slices[currentPlaneHeight] = new List<Tuple<Vector3[], int[]>>();
                }
            }

            if (currentPlaneHeight > float.MinValue)
            {
                // Built outside the lock so slicing does not block other workers or Update; it
                // holds one tuple per mesh.
                List<Tuple<Vector3[], int[]>> planeList = new List<Tuple<Vector3[], int[]>>();

                bool thisPlaneIsMalformed = false;
                for (int i = 0; i < meshToSlice.Count; i++)
                {
                    try
                    {
                        Plane p = new Plane(new Vector3(0, 1, 0), new Vector3(0, currentPlaneHeight, 0));
                        // Only this worker's dissector is moved and cut, so workers do not share
                        // slicer state.
                        meshToSlice[i].Item2[jobId].UpdatePlane(p);
                        meshToSlice[i].Item2[jobId].Slice(step);
                        planeList.Add(meshToSlice[i].Item2[jobId].SliceResultPos.GenerateMeshTuple());
                    }
                    catch(Exception e)
                    {
                        Debug.Log(e.ToString());
                        // A failed mesh still contributes an empty tuple, keeping the list
                        // non-empty for Update, and the whole plane is flagged so it is skipped on
                        // the graph.
                        planeList.Add(new Tuple<Vector3[], int[]>(new Vector3[0], new int[0]));
                        thisPlaneIsMalformed = true;
                    }


                }

                // The error flag is set before the list is published, so Update never reads a
                // finished plane with its flag still unset.
                lock (slicesError)
                {
                    slicesError[currentPlaneHeight] = thisPlaneIsMalformed;
                }

                lock (slices)
                {
                    slices[currentPlaneHeight] = planeList;
                }

            }
            else
            {
                // No null plane remains, so this worker has nothing left to claim and ends.
                goon = false;
            }
        }
        Debug.Log("thread done ");
    }


}
