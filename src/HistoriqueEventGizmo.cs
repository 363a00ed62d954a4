/*
 * Records a move of the shared gizmo. Redo places it at the new position and undo at the previous
 * one, both through SharedShapes.updateGizmoPosition. No name is set, so logs show the base
 * default.
 */
using UnityEngine;

public class HistoriqueEventGizmo : HistoriqueEvent
{
    private Vector3 _gizmoPrevPos;
    private Vector3 _gizmoNewPos;

    public HistoriqueEventGizmo(Vector3 gizmoPrevPos, Vector3 gizmoNewPos)
    {
        _gizmoPrevPos               = gizmoPrevPos;
        _gizmoNewPos                = gizmoNewPos;
    }

    public override void redo(SharedShapes sharedShapes, FileLister fileLister)
    {
        SharedShapes.updateGizmoPosition(_gizmoNewPos);
    }

    public override void undo(SharedShapes sharedShapes, FileLister fileLister)
    {
        SharedShapes.updateGizmoPosition(_gizmoPrevPos);
    }
}
