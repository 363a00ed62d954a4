/*
 * Groups the events of one user action so they are undone and redone together, and builds those
 * groups through static factory methods. The constructor is private, so states come only from the
 * Generate methods, and those methods append events in a fixed order. Undo and redo both walk the
 * list from first to last, not in reverse. A state with no events does nothing on either call.
 */
using UnityEngine;
using System.Collections.Generic;

public class HistoriqueState {
    /// <summary>
    /// Created lazily by addEvent, so it stays null when a factory adds nothing, for example an
    /// empty path array with no gizmo values.
    /// </summary>
    private List<HistoriqueEvent> events;

    private HistoriqueState() { }

    public void undo(SharedShapes sharedShapes, FileLister fileLister) {
        if (events == null)
            return;

        // Undo runs events in the same order as redo. For a join this removes the new shape first,
        // then rebuilds the old ones, then reselects them.
        foreach (HistoriqueEvent e in events) {
            Debug.Log("undo : " + e.name);
            e.undo(sharedShapes, fileLister);
        }
    }
    public void redo(SharedShapes sharedShapes, FileLister fileLister) {
        if (events == null)
            return;

        foreach (HistoriqueEvent e in events) {
            Debug.Log("redo : " + e.name);
            e.redo(sharedShapes, fileLister);
        }
    }

    private void addEvent(HistoriqueEvent e) {
        if (events == null)
            events = new List<HistoriqueEvent>();

        events.Add(e);
    }



    // PUBLIC STATIC
    static public HistoriqueState GenerateMoveRotate(string[] path, Vector3[] lastPositions, Vector3[] newPositions,
                                                            Quaternion[] lastRotations, Quaternion[] newRotation,
                                                            Vector3? gizmoPrevPosition = null, Vector3? gizmoNewPosition = null,
                                                            Vector3? uiGizmoPrevPosition = null, Vector3? uiGizmoPrevRotation = null, 
                                                            Vector3? uiGizmoNewPosition = null, Vector3? uiGizmoNewRotation = null) {
        // The move and rotate arrays are indexed by position in path, so each non-null pair must
        // be at least as long as path. Either pair may be null to record only the other kind of
        // change.
        HistoriqueState state                   = new HistoriqueState();
        for (int i = 0; i < path.Length; i++) {
            if (lastPositions != null && newPositions != null) {
                state.addEvent(new HistoriqueEventMove(path[i], lastPositions[i], newPositions[i]));
            }
            if (lastRotations != null && newRotation != null) {
                state.addEvent(new HistoriqueEventRotate(path[i], lastRotations[i], newRotation[i]));
            }
        }

        // The gizmo event is added after all per-shape events, so it is applied last in both
        // directions.
        if (gizmoPrevPosition != null && gizmoNewPosition != null) {
            state.addEvent(new HistoriqueEventGizmo((Vector3)gizmoPrevPosition, (Vector3)gizmoNewPosition));
        }

        // The UI gizmo event is added only when all four optional UI values are supplied.
        if (uiGizmoPrevPosition != null && uiGizmoNewPosition != null && uiGizmoPrevRotation != null && uiGizmoNewRotation != null) {
            Debug.Log("prev pos : " + uiGizmoPrevPosition);
            Debug.Log("prev rot : " + uiGizmoNewPosition);

            Debug.Log("new pos : " + uiGizmoPrevRotation);
            Debug.Log("new rot : " + uiGizmoNewRotation);

            // The constructor takes positions before rotations, each as previous then new.
            state.addEvent(new HistoriqueEventUIGizmo((Vector3)uiGizmoPrevPosition, (Vector3)uiGizmoNewPosition, (Vector3)uiGizmoPrevRotation, (Vector3)uiGizmoNewRotation));
        }

        return state;
    }

    /// <summary>
    /// Builds one create event per path. A missing or short position or rotation array falls back
    /// to the origin or identity. For example, with three paths and two positions the third shape
    /// is recorded at Vector3.zero. newMesh has no fallback and must be as long as path.
    /// </summary>
    static public HistoriqueState GenerateAdd(string[] path, Mesh[] newMesh, Vector3[] position, Quaternion[] rotation, string[] prevPath = null) {
        HistoriqueState state                   = new HistoriqueState();

        for (int pathId = 0; pathId < path.Length; pathId++)
        {
            Vector3 pos = (position == null || position.Length <= pathId) ? Vector3.zero : position[pathId];
            Quaternion rot = (rotation == null || rotation.Length <= pathId) ? Quaternion.identity : rotation[pathId];
            state.addEvent(new HistoriqueEventCreate(path[pathId], newMesh[pathId], pos, rot));
        }
        
        // The select event comes after the creates, so on redo the added shapes exist before they
        // are selected. On undo, prevPath is reselected after they are removed.
        if (prevPath != null) {
            state.addEvent(new HistoriqueEventSelect(prevPath, path));
        }

        return state;
    }

    /// <summary>
    /// Mirror of GenerateAdd that records delete events. The select event runs from the removed
    /// paths to prevPath: redo selects prevPath after deleting, and undo reselects the removed
    /// paths after the deletes have rebuilt them.
    /// </summary>
    static public HistoriqueState GenerateRemove(string[] path, Mesh[] removedMesh, Vector3[] position, Quaternion[] rotation, string[] prevPath = null) {
        HistoriqueState state                   = new HistoriqueState();

        for (int pathId = 0; pathId < path.Length; pathId++)
        {
            Vector3 pos = (position == null || position.Length <= pathId) ? Vector3.zero : position[pathId];
            Quaternion rot = (rotation == null || rotation.Length <= pathId) ? Quaternion.identity : rotation[pathId];
            state.addEvent(new HistoriqueEventDelete(path[pathId], removedMesh[pathId], pos, rot));
        }

        if (prevPath != null) {
            state.addEvent(new HistoriqueEventSelect(path, prevPath));
        }
        
        return state;
    }

    /// <summary>
    /// For each path, the four transform values fall back separately to zero or identity when their
    /// array is null or too short. The mesh arrays have no fallback.
    /// </summary>
    static public HistoriqueState GenerateReplace(string[] path, Mesh[] prevMesh, Vector3[] prevTranslation, Quaternion[] prevRotation,
                                                   Mesh[] nextMesh, Vector3[] nextTranslation, Quaternion[] nextRotation,
                                                   string[] prevSelection = null, string[] nextSelection = null) {
        HistoriqueState state                   = new HistoriqueState();

        for (int pathId = 0; pathId < path.Length; pathId++)
        {
            Vector3 prevTrans = (prevTranslation == null || prevTranslation.Length <= pathId) ? Vector3.zero : prevTranslation[pathId];
            Quaternion prevRot = (prevRotation == null || prevRotation.Length <= pathId) ? Quaternion.identity : prevRotation[pathId];
            Vector3 nextTrans = (nextTranslation == null || nextTranslation.Length <= pathId) ? Vector3.zero : nextTranslation[pathId];
            Quaternion nextRot = (nextRotation == null || nextRotation.Length <= pathId) ? Quaternion.identity : nextRotation[pathId];
            state.addEvent(new HistoriqueEventReplace(path[pathId], prevMesh[pathId], prevTrans, prevRot, nextMesh[pathId], nextTrans, nextRot));
        }

        // The selection change is recorded only when both selections are supplied.
        if (prevSelection != null && nextSelection != null) {
            state.addEvent(new HistoriqueEventSelect(prevSelection, nextSelection));
        }

        return state;
    }

    /// <summary>
    /// Unlike the other factories, every prev array is indexed directly without fallback, so each
    /// must be at least as long as prevPath.
    /// </summary>
    static public HistoriqueState GenerateJoin(string[] prevPath, Mesh[] prevMesh, Vector3[] prevPosition, Quaternion[] prevRotation,
                                                string newPath, Mesh newMesh, Vector3 newPosition, Quaternion newRotation, Vector3 gizmoPosition) {
        HistoriqueState state                   = new HistoriqueState();
        // The create comes first and the select last. On redo the joined shape exists before it is
        // selected. On undo the old shapes are rebuilt by the delete events before Select.undo
        // reselects prevPath.
        state.addEvent(new HistoriqueEventCreate(newPath, newMesh, newPosition, newRotation));
        for (int pathId = 0; pathId < prevPath.Length; pathId++)
        {
            state.addEvent(new HistoriqueEventDelete(prevPath[pathId], prevMesh[pathId], prevPosition[pathId], prevRotation[pathId]));
        }
        state.addEvent(new HistoriqueEventSelect(prevPath, new string[] { newPath }));

        return state;
    }

    static public HistoriqueState GenerateSelection(string[] prevPath, string[] newPath) {
        // Returns null for a null array or when both selections are empty; Historique.addState
        // ignores null, so such a change is not recorded.
        if (prevPath == null || newPath == null || (prevPath.Length == 0 && newPath.Length == 0))
            return null;

        HistoriqueState state                   = new HistoriqueState();
        state.addEvent(new HistoriqueEventSelect(prevPath, newPath));
        return state;
    }
}
