/*
 * Records a change to the UI gizmo's position and rotation vectors. Redo passes the new pair and
 * undo the previous pair to setValues on the GuizmoUIPositionManager singleton. No name is set, so
 * logs show the base default.
 */
using UnityEngine;

public class HistoriqueEventUIGizmo : HistoriqueEvent
{
    private Vector3 _gizmoPrevPos;
    private Vector3 _gizmoNewPos;
    private Vector3 _guizmoPrevRot;
    private Vector3 _guizmoNewRot;

    public HistoriqueEventUIGizmo(Vector3 gizmoPrevPos, Vector3 gizmoNewPos, Vector3 guizmoPrevRot, Vector3 guizmoNewRot)
    {
        _gizmoPrevPos = gizmoPrevPos;
        _gizmoNewPos = gizmoNewPos;
        _guizmoPrevRot = guizmoPrevRot;
        _guizmoNewRot = guizmoNewRot;
    }

    public override void redo(SharedShapes sharedShapes, FileLister fileLister)
    {
        SingletonUI<GuizmoUIPositionManager>.instance.setValues(_gizmoNewPos, _guizmoNewRot);
    }

    public override void undo(SharedShapes sharedShapes, FileLister fileLister)
    {
        SingletonUI<GuizmoUIPositionManager>.instance.setValues(_gizmoPrevPos, _guizmoPrevRot);
    }
}
