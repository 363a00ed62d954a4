/*
 * Swaps the mesh and transform of one existing shape between a previous and a next version. Redo
 * and undo write the same four things: the raw mesh into SharedShapes._shapes, position and
 * rotation onto the GameObject, and a beautified copy into its MeshFilter. The GameObject,
 * collider and list entry stay the same.
 */
using UnityEngine;

public class HistoriqueEventReplace : HistoriqueEvent
{
    private string _path;

    private Mesh _prevShape;
    private Vector3 _prevPosition;
    private Quaternion _prevRotation;

    private Mesh _nextShape;
    private Vector3 _nextPosition;
    private Quaternion _nextRotation;

    public HistoriqueEventReplace(string path, Mesh prevShape, Vector3 prevPosition, Quaternion prevRotation, Mesh nextShape, Vector3 nextPosition, Quaternion nextRotation)
    {
        this.name                   = "[event] REPLACE";
        _path                       = path;
        _prevShape                  = prevShape;
        _prevPosition               = prevPosition;
        _prevRotation               = prevRotation;
        _nextShape                  = nextShape;
        _nextPosition               = nextPosition;
        _nextRotation               = nextRotation;
    }

    public override void redo(SharedShapes sharedShapes, FileLister fileLister)
    {
        // Unlike the other events, this one has no guard: a null path or a path that is not loaded
        // makes the dictionary indexing throw.
        SharedShapes._shapes[_path]                                                         = _nextShape;
        SharedShapes._shapesGo[_path].transform.position                                    = _nextPosition;
        SharedShapes._shapesGo[_path].transform.rotation                                    = _nextRotation;
        // A fresh beautified copy is made on each redo or undo, which matches how RecreateShape
        // fills the filter.
        SharedShapes._shapesGo[_path].GetComponent<MeshFilter>().mesh                       = BeautifyMesh.beautify(_nextShape);
    }

    public override void undo(SharedShapes sharedShapes, FileLister fileLister)
    {
        SharedShapes._shapes[_path]                                                         = _prevShape;
        SharedShapes._shapesGo[_path].transform.position                                    = _prevPosition;
        SharedShapes._shapesGo[_path].transform.rotation                                    = _prevRotation;
        SharedShapes._shapesGo[_path].GetComponent<MeshFilter>().mesh                       = BeautifyMesh.beautify(_prevShape);
    }
}
