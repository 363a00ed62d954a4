// Stand-in for the RTG runtime gizmos plug-in: the object-move gizmo, of which the scripts use
// the position.
using UnityEngine;

namespace RTG
{
    public class ObjectTransformGizmo
    {
        public Gizmo Gizmo = new Gizmo();
    }

    public class Gizmo
    {
        public GizmoTransform Transform = new GizmoTransform();
    }

    public class GizmoTransform
    {
        public Vector3 Position3D;
    }
}
