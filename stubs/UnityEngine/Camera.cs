// Stand-in for the Unity engine: Camera. As in Unity it looks along its transform.forward, with
// transform.up at the top of the picture; screen points are pixels from the bottom left of the
// screen, viewport points run 0..1 over the camera's rect, z is the distance along forward.
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        /// <summary>Half the picture's height in world units (orthographic).</summary>
        public float orthographicSize = 5;
        /// <summary>The picture's vertical angle in degrees (perspective).</summary>
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;
        /// <summary>Cameras of higher depth are drawn over (and take the pointer before) the others.</summary>
        public float depth;
        /// <summary>The part of the screen the camera draws, 0..1.</summary>
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>The enabled camera tagged MainCamera, or null.</summary>
        public static Camera main { get { return allCameras.FirstOrDefault(c => c.tag == "MainCamera"); } }
        /// <summary>The enabled cameras of active objects.</summary>
        public static Camera[] allCameras
        {
            get { return Engine.AllObjects().SelectMany(g => g.GetComponents<Camera>()).Where(c => c.isActiveAndEnabled).ToArray(); }
        }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
        public float aspect { get { Rect r = pixelRect; return r.width / r.height; } }

        /// <summary>Half the picture's height at the distance along forward.</summary>
        float HalfHeight(float distance) { return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2); }

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float h = HalfHeight(p.z), w = h * aspect;
            return transform.position + transform.forward * p.z + transform.right * ((2 * p.x - 1) * w) + transform.up * ((2 * p.y - 1) * h);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
        }


        /// <summary>From the near plane through the screen point: away from the camera, or along forward when orthographic.</summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 v = ScreenToViewportPoint(p);
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.forward : near - transform.position);
        }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float h = HalfHeight(local.z), w = h * aspect;
            return new Vector3(0.5f + local.x / (2 * w), 0.5f + local.y / (2 * h), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = WorldToViewportPoint(world);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        internal override string Describe()
        {
            return string.Format(CultureInfo.InvariantCulture, "camera {0} looking {1}", orthographic ? "orthographic size " + orthographicSize.ToString("0.##", CultureInfo.InvariantCulture) : "fov " + fieldOfView, ScreenText.F(transform.forward));
        }
    }
}
