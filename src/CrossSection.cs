using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Toggle that cuts the shapes with a horizontal plane moved by a slider. The slider's 0..1 value
/// spans the printer height.
/// </summary>
public class CrossSection : MonoBehaviour
{
    private Button _button;

    public GameObject _iconPlay;
    public GameObject _iconStop;

    public Slider _slider;
    public Text _sliderText;

    public FileLister _fileLister;


    private GameObject _quad1;
    private GameObject _quad2;

    private bool _isActive;


    // Start is called before the first frame update
    void Start()
    {
        _slider.gameObject.SetActive(false);

        _button = GetComponent<Button>();

        _slider.onValueChanged.AddListener((float value) =>
        {
            updateCrossSection(value);
        });

        _button.onClick.AddListener(() =>
        {
            if (!_isActive)
            {
                beginCrossSection();
                _iconPlay.SetActive(false);
                _iconStop.SetActive(true);
                GetComponent<ButtonSupervised>().setActive(true);
            }
            else
            {
                stopCrossSection();
                _iconPlay.SetActive(true);
                _iconStop.SetActive(false);
                GetComponent<ButtonSupervised>().setActive(false);
            }
        });
    }

    // Start cross section
    void beginCrossSection()
    {
        SharedShapes.clearShapesOutlines(false);
        SharedShapes.clearShapesGuizmo();
        _fileLister.unSelectAllItems();


        //initialisation cross section
        Vector3[] vec = new Vector3[4] {
            new Vector3(-OptionsManager._printerWidth/2, -OptionsManager._printerDepth/2, 0),
            new Vector3(OptionsManager._printerWidth/2, -OptionsManager._printerDepth/2, 0),
            new Vector3(-OptionsManager._printerWidth/2, OptionsManager._printerDepth/2, 0),
            new Vector3(OptionsManager._printerWidth/2, OptionsManager._printerDepth/2, 0)
        };

        _quad1 = GameObject.CreatePrimitive(PrimitiveType.Quad);
        _quad2 = GameObject.CreatePrimitive(PrimitiveType.Quad);

        _quad1.name = "CrossSectionCutter";
        _quad2.name = "CrossSectionMask";
        _quad1.GetComponent<MeshFilter>().mesh.vertices = vec;
        _quad2.GetComponent<MeshFilter>().mesh.vertices = vec;
        // The mask is parented to the cutter so it follows its height.
        _quad2.transform.parent = _quad1.transform;
        _quad1.transform.position = new Vector3(0, 0, 0);

        _quad1.transform.rotation = Quaternion.AngleAxis(90, new Vector3(1, 0, 0));

        _quad1.GetComponent<MeshRenderer>().material = Material_manager.get("CrossSection/TransparentQuad");
        _quad2.GetComponent<MeshRenderer>().material = Material_manager.get("CrossSection/Mask");
        foreach (var item in SharedShapes._shapesGo)
        {
            item.Value.GetComponent<MeshRenderer>().material = Material_manager.get("CrossSection/MeshCrossSection");
            item.Value.AddComponent<CrossSectionMesh>();
            item.Value.GetComponent<CrossSectionMesh>().plane = _quad1;
            item.Value.GetComponent<CrossSectionMesh>().rend = item.Value.GetComponent<MeshRenderer>();
            item.Value.layer = Layers.COUPEVIEW;
        }

        //Initialisation slider
        _isActive = true;
        _slider.gameObject.SetActive(true);
        // Setting the value fires onValueChanged only if it changes, so the plane is placed
        // explicitly below. _isActive must be set first, or updateCrossSection does nothing.
        _slider.value = 0.5f;
        updateCrossSection(0.5f);
    }

    void stopCrossSection()
    {
        _isActive = false;
        _slider.gameObject.SetActive(false);
        foreach (var item in SharedShapes._shapesGo)
        {
            // Every shape gets the default material back, whatever it had before the cut. Layer 0
            // is Unity's Default layer.
            item.Value.GetComponent<MeshRenderer>().material = Material_manager.getDefault();
            Destroy(item.Value.GetComponent<CrossSectionMesh>());
            item.Value.layer = Layers.DEFAULT;
        }
        
        Destroy(_quad1);
        Destroy(_quad2);
        _quad1 = null;
        _quad2 = null;
    }

    void updateCrossSection(float value)
    {
        // The slider listener stays registered for the object's lifetime, but the quads exist only
        // while active.
        if (_isActive)
        {
            Vector3 pos = Vector3.zero;
            // The quad is centred, so y runs from -H/2 to H/2. H = 200 and value 0.5 give y 0 and
            // the label "100 mm", which is the height above the bottom, truncated.
            pos.y = OptionsManager._printerHeight * value - OptionsManager._printerHeight / 2;
            _quad1.transform.position = pos;
            _sliderText.text = ((int)(OptionsManager._printerHeight * value)) + " mm";
        }
    }
}
