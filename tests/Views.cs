using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class Views
{
    class Probe : MonoBehaviour
    {
        public List<string> got = new List<string>();
        void OnMouseEnter() { got.Add("enter"); }
        void OnMouseOver() { if (got.Count == 0 || got[got.Count - 1] != "over") got.Add("over"); }
        void OnMouseExit() { got.Add("exit"); }
        void OnMouseDown() { got.Add("down"); }
        void OnMouseDrag() { if (got[got.Count - 1] != "drag") got.Add("drag"); }
        void OnMouseUp() { got.Add("up"); }
        void Update() { if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Z)) got.Add("ctrl+z"); }
    }

    static Camera MainCamera(Vector3 position, Quaternion rotation)
    {
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.transform.position = position;
        cam.transform.rotation = rotation;
        return cam;
    }

    static Probe Quad(string name, Vector3 position)
    {
        GameObject q = GameObject.CreatePrimitive(PrimitiveType.Quad);
        q.name = name;
        q.transform.position = position;
        return q.AddComponent<Probe>();
    }

    [Fact]
    public void MouseMessagesReachTheNearestColliderOnly()
    {
        Engine.Reset();
        MainCamera(new Vector3(0, 0, -10), Quaternion.identity);
        Probe near = Quad("near", Vector3.zero), far = Quad("far", new Vector3(0, 0, 5));
        Assert.Equal(2, Physics.RaycastAll(new Ray(new Vector3(0, 0, -10), Vector3.forward)).Length);
        Assert.Empty(Physics.RaycastAll(new Ray(new Vector3(0, 0, -10), Vector3.back)));
        Input.SetMouse(new Vector2(Screen.width / 2, Screen.height / 2));
        Engine.Step();
        Input.Press(0); Engine.Step();
        Assert.True(Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0));
        Input.SetMouse(new Vector2(0, 0)); Engine.Step();
        Input.Release(0); Engine.Step();
        // the drag and the release go to the pressed object though the pointer has left it
        Assert.Equal(new[] { "enter", "over", "down", "over", "exit", "drag", "up" }, near.got);
        Assert.Empty(far.got);
    }

    [Fact]
    public void ScreenPointsAndRaysMatchTheWorld()
    {
        Engine.Reset();
        Camera cam = MainCamera(new Vector3(10, 20, -30), Quaternion.Euler(30, -20, 0));
        Assert.Equal(cam, Camera.main);
        Vector3 target = new Vector3(3, 4, 5);
        foreach (bool ortho in new[] { false, true })
        {
            cam.orthographic = ortho;
            cam.orthographicSize = 40;
            Vector3 s = cam.WorldToScreenPoint(target);
            Assert.Equal(Vector3.Dot(target - cam.transform.position, cam.transform.forward), s.z, 3);
            Ray ray = cam.ScreenPointToRay(s);
            Vector3 off = target - ray.origin;
            Assert.True((off - ray.direction * Vector3.Dot(off, ray.direction)).magnitude < 1e-3f);
            // the forward axis goes through the middle of the screen
            Vector3 mid = cam.WorldToScreenPoint(cam.transform.position + cam.transform.forward * 50);
            Assert.True(Vector2.Distance(mid, new Vector2(Screen.width / 2f, Screen.height / 2f)) < 0.01f);
        }
        // up on the screen is the camera's up
        Assert.True(cam.WorldToScreenPoint(target + cam.transform.up).y > cam.WorldToScreenPoint(target).y);
    }

    [Fact]
    public void PointerCommandsClickWhatTheCameraSeesFirst()
    {
        Engine.Reset();
        MainCamera(new Vector3(0, 0, -10), Quaternion.identity);
        Probe near = Quad("near", Vector3.zero), far = Quad("far", new Vector3(0, 0, 5));
        far.transform.localScale = new Vector3(6, 6, 1); // its centre hides behind "near", a corner shows
        Engine.Step();
        Commands.Run("click far");
        Assert.Contains("down", far.got);
        Assert.DoesNotContain("down", near.got);
        Commands.Run("drag near 200 0");
        List<string> seen = near.got.FindAll(m => m != "over");
        Assert.Equal(new[] { "enter", "down", "drag", "exit", "up" }, System.Linq.Enumerable.Distinct(seen));
        Assert.Equal("up", seen[seen.Count - 1]);
        Assert.Equal(new Vector3(Screen.width / 2 + 200, Screen.height / 2, 0), Input.mousePosition);
        Commands.Run("hold shift");
        Commands.Run("key ctrl+z");
        Assert.True(Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.LeftControl));
        Assert.Contains("ctrl+z", far.got);
    }

    [Fact]
    public void FloatingFieldShowsTheValueAndReportsTypedOnes()
    {
        Engine.Reset();
        Scene.Build();
        Engine.Step();
        var got = new List<float>();
        WorldTextFieldManager.instance.drawTextField(new Vector3(1, 2, 3), new Vector3(0, 12.5f, 4), "mm", got.Add);
        Engine.Step();
        WorldTextField wtf = Commands.Find("WorldTextField(Clone)").GetComponent<WorldTextField>();
        Assert.Equal(new[] { "y :", "12.5", "mm" }, new[] { wtf._title.text, wtf._if.text, wtf._unit.text });
        Commands.Run("type WorldTextField(Clone)/Value 7.25");
        WorldTextFieldManager.instance.UpdateValue(new Vector3(0, 0, -3)); // set by code
        Assert.Equal(new[] { "z :", "-3" }, new[] { wtf._title.text, wtf._if.text });
        Assert.Equal(new[] { 7.25f }, got);
    }

    [Fact]
    public void FocusCameraTurnsAboutItsFocusAndTheCubeViewFollowsTheMainCamera()
    {
        Engine.Reset();
        Scene.Build();
        Engine.Step();
        Transform focus = RTG.RTFocusCamera.Get.transform;
        Vector3 centre = focus.position + focus.forward * RTG.RTFocusCamera.Get.focusDistance;
        RTG.RTFocusCamera.Get.PerformRotationSwitch(Quaternion.LookRotation(Vector3.down, Vector3.up));
        Assert.True(focus.forward == Vector3.down && focus.position + focus.forward * 500 == centre);
        Camera.main.GetComponent<CAO_controller>().setAngles(new Vector2(20, 10));
        Engine.Step();
        Assert.True(Camera.main.transform.forward == Quaternion.Euler(10, 20, 0) * Vector3.forward);
        Assert.True(Quaternion.Angle(Camera.main.transform.rotation, Commands.Find("RTG Orientation View/Camera").transform.rotation) < 0.01f);
    }

    static string Material(string path) { return Commands.Find(path).GetComponent<MeshRenderer>().material.name; }

    [Fact]
    public void OrientationCubeHighlightsAndMovesTheCamera()
    {
        Run.Start();
        Run.Cmd("click Orientation/Top", "wait 1");
        Assert.Equal(new[] { "orientationGeneralblue", "orientationGeneralWhite" }, new[] { Material("Orientation/Top"), Material("Orientation/Front") });
        Assert.Equal(new Vector2(0, 90), CAO_controller.xDeg * Vector2.right + CAO_controller.yDeg * Vector2.up);
        Assert.True(Camera.main.transform.forward == Vector3.down);
    }

    [Fact]
    public void FocusCameraCubeTurnsItAndShowsMarkersOverItsView()
    {
        Run.Start();
        Run.Cmd("click Orientation/Front", "wait 1", "click RTG Orientation/Front");
        Assert.True(RTG.RTFocusCamera.Get.transform.forward == Vector3.forward);
        Assert.Equal("orientationGeneralblue", Material("RTG Orientation/Front"));
        // seen from the front: the markers of the four faces around it
        Assert.Equal("Left Right Top Bottom", string.Join(" ", System.Linq.Enumerable.Where(new[] { "Front", "Back", "Left", "Right", "Top", "Bottom" },
            f => Commands.Find("RTG Orientation/" + f).transform.GetChild(0).gameObject.activeSelf)));
        Run.Cmd("point 10 10");
        Assert.False(Commands.Find("RTG Orientation/Top").transform.GetChild(0).gameObject.activeSelf);
    }
}
