/*
 * Keeps a box of six wall cubes drawn around the printer volume, with a grid on its floor, all
 * grouped under one object named "Volume". Start registers updateVolume for volume changes, and
 * each rebuild destroys the previous set before drawing a new one.
 */
using UnityEngine;

public class BuildChamber : MonoBehaviour
{
    public OptionsManager _om;

    //PLates
    GameObject _bottomPlate;
    GameObject _frontPlate;
    GameObject _backPlate;
    GameObject _leftPlate;
    GameObject _rightPlate;
    GameObject _topPlate;

    GameObject _bottomGrid;

    GameObject _fullBox;

    /// <summary>
    /// This is static, so every instance shares it, and updateVolume overwrites it on each rebuild.
    /// </summary>
    static int BUILD_CHAMBER_THICKNESS = 100;

    // Use this for initialization
    void Start()
    {
        _om.onPrinterVolumeChanged(() => updateVolume());
    }

    void updateVolume()
    {
        // The thickness is one less than the smallest printer dimension, so 200 × 150 × 300 gives
        // 149. Assigning the result to an int means the three dimensions are ints.
        BUILD_CHAMBER_THICKNESS = Mathf.Min(OptionsManager._printerWidth, Mathf.Min(OptionsManager._printerHeight, OptionsManager._printerDepth)) - 1;
        clearBuildChamber();

        float w = BUILD_CHAMBER_THICKNESS;

        Vector3 top = Vector3.zero;
        Vector3 bottom = Vector3.zero;
        Vector3 front = Vector3.zero;
        Vector3 back = Vector3.zero;
        Vector3 left = Vector3.zero;
        Vector3 right = Vector3.zero;

        // Each plate centre sits half the volume plus half the thickness from the origin, so its
        // inner face lies on the volume boundary. Height 150 and thickness 149 give 75 + 74.5 =
        // 149.5, which spans 75 to 224. The division by 2 is integer division, so an odd height
        // such as 151 first becomes 75.
        top.y += OptionsManager._printerHeight / 2 + (w / 2);
        bottom.y -= OptionsManager._printerHeight / 2 + (w / 2);
        front.z -= OptionsManager._printerDepth / 2 + (w / 2);
        back.z += OptionsManager._printerDepth / 2 + (w / 2);
        left.x -= OptionsManager._printerWidth / 2 + (w / 2);
        right.x += OptionsManager._printerWidth / 2 + (w / 2);




        _topPlate = Drawer.create_wallCube(top, "transparent", "topPlate", new Vector3(OptionsManager._printerWidth, BUILD_CHAMBER_THICKNESS, OptionsManager._printerDepth));
        _bottomPlate = Drawer.create_wallCube(bottom, "blanc", "bottomPlate", new Vector3(OptionsManager._printerWidth, BUILD_CHAMBER_THICKNESS, OptionsManager._printerDepth));
        _frontPlate = Drawer.create_wallCube(front, "blanc", "frontPlate", new Vector3(OptionsManager._printerWidth, OptionsManager._printerHeight, BUILD_CHAMBER_THICKNESS));
        _backPlate = Drawer.create_wallCube(back, "blanc", "backPlate", new Vector3(OptionsManager._printerWidth, OptionsManager._printerHeight, BUILD_CHAMBER_THICKNESS));
        _leftPlate = Drawer.create_wallCube(left, "blanc", "leftPlate", new Vector3(BUILD_CHAMBER_THICKNESS, OptionsManager._printerHeight, OptionsManager._printerDepth));
        _rightPlate = Drawer.create_wallCube(right, "blanc", "rightPlate", new Vector3(BUILD_CHAMBER_THICKNESS, OptionsManager._printerHeight, OptionsManager._printerDepth));

        // The grid reuses the bottom plate's centre and size.
        _bottomGrid = Drawer.create_WallGrid(bottom, "ecru", "bottomGrid", new Vector3(OptionsManager._printerWidth, BUILD_CHAMBER_THICKNESS, OptionsManager._printerDepth));

        // With every piece parented here, destroying _fullBox removes the whole set, grid
        // included, because Unity destroys children with their parent.
        _fullBox = new GameObject();
        _fullBox.name = "Volume";
        _topPlate.transform.parent = _fullBox.transform;
        _bottomPlate.transform.parent = _fullBox.transform;
        _frontPlate.transform.parent = _fullBox.transform;
        _backPlate.transform.parent = _fullBox.transform;
        _leftPlate.transform.parent = _fullBox.transform;
        _rightPlate.transform.parent = _fullBox.transform;
        _bottomGrid.transform.parent = _fullBox.transform;


        SharedShapes.checkShapeIsOutside("");
    }


    private void clearBuildChamber()
    {
        Destroy(_bottomPlate);
        Destroy(_frontPlate);
        Destroy(_backPlate);
        Destroy(_leftPlate);
        Destroy(_rightPlate);
        Destroy(_topPlate);
        Destroy(_fullBox);
    }

}
