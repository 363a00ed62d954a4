/*
 * Toggles a cross-section view of all shapes with one button and a height slider. Starting creates
 * a flat quad spanning the printer's width and depth, with a mask quad as its child. It then
 * switches every shape to the cross-section material and layer and attaches a CrossSectionMesh
 * pointing at that quad. The slider then moves the quad up and down. Stopping restores the default
 * material and layer and destroys the quads.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrossSection : MonoBehaviour
{
    private Button _button;

    public GameObject _iconPlay;
    public GameObject _iconStop;

    public Slider _slider;
    public Text _sliderText;

    public FileLister _fileLister;


    /// <summary>
    /// The cut plane given to every shape's CrossSectionMesh; the mask quad is parented to it, so
    /// both move together.
    /// </summary>
    private GameObject _cutterQuad;
    private GameObject _maskQuad;

    private bool _isActive;


    // Start is called before the first frame update
    void Start()
    {
        _slider.gameObject.SetActive(false);

        _button = GetComponent<Button>();

        // Slider changes move the cut, but updateCrossSection ignores them while the view is off.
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
        // Outlines, gizmos and list selection are cleared before the view starts.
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

        // The four corners above span the printer's width and depth around the origin in the XY
        // plane; the rotation below lays the quad flat, so it is moved along y.
        _cutterQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
        _maskQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);

        _cutterQuad.name = "CrossSectionCutter";
        _maskQuad.name = "CrossSectionMask";
        _cutterQuad.GetComponent<MeshFilter>().mesh.vertices = vec;
        _maskQuad.GetComponent<MeshFilter>().mesh.vertices = vec;
        _maskQuad.transform.parent = _cutterQuad.transform;
        _cutterQuad.transform.position = new Vector3(0, 0, 0);

        _cutterQuad.transform.rotation = Quaternion.AngleAxis(90, new Vector3(1, 0, 0));

        _cutterQuad.GetComponent<MeshRenderer>().material = Material_manager.get("CrossSection/TransparentQuad");
        _maskQuad.GetComponent<MeshRenderer>().material = Material_manager.get("CrossSection/Mask");
        // Each shape gets the cross-section material, layer COUPEVIEW and a CrossSectionMesh
        // holding the cut plane and its renderer; stopCrossSection undoes each of these.
        foreach (var item in SharedShapes._shapesGo)
        {
            item.Value.GetComponent<MeshRenderer>().material = Material_manager.get("CrossSection/MeshCrossSection");
            item.Value.AddComponent<CrossSectionMesh>();
            item.Value.GetComponent<CrossSectionMesh>().plane = _cutterQuad;
            item.Value.GetComponent<CrossSectionMesh>().rend = item.Value.GetComponent<MeshRenderer>();
            item.Value.layer = Layers.COUPEVIEW;
        }

        //Initialisation slider
        _isActive = true;
        // _isActive is set first so the call below actually places the plane; the cut starts at
        // half the printer height.
        _slider.gameObject.SetActive(true);
        _slider.value = 0.5f;
        updateCrossSection(0.5f);
    }

    void stopCrossSection()
    {
        _isActive = false;
        _slider.gameObject.SetActive(false);
        foreach (var item in SharedShapes._shapesGo)
        {
            item.Value.GetComponent<MeshRenderer>().material = Material_manager.getDefault();
            Destroy(item.Value.GetComponent<CrossSectionMesh>());
            item.Value.layer = Layers.DEFAULT;
        }
        
        // Both quads are destroyed and the fields set to null, so a later start builds new ones.
        Destroy(_cutterQuad);
        Destroy(_maskQuad);
        _cutterQuad = null;
        _maskQuad = null;
    }

    void updateCrossSection(float value)
    {
        if (_isActive)
        {
            Vector3 pos = Vector3.zero;
            // Maps slider values 0..1 to y from -height/2 to +height/2, while the label shows the
            // height above the bottom. Example: height 200 and value 0.25 give y = -50 and the
            // label "50 mm".
            pos.y = OptionsManager._printerHeight * value - OptionsManager._printerHeight / 2;
            _cutterQuad.transform.position = pos;
            _sliderText.text = ((int)(OptionsManager._printerHeight * value)) + " mm";
        }
    }
}
