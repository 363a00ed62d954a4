/*
 * Records the deletion of one shape, the mirror of the create event. Redo removes the shape by
 * path, and undo rebuilds it from the kept mesh at its old position and rotation. Both skip an
 * empty path or null mesh.
 */
using UnityEngine;
using UnityEngine.UI;

public class HistoriqueEventDelete : HistoriqueEvent
{
	private string _path;
	private Mesh _shape;
	private Vector3 _position;
	private Quaternion _rotation;

    public HistoriqueEventDelete(string path, Mesh shape, Vector3 position, Quaternion rotation)
    {
        this.name           = "[event] DELETE";
        _path               = path;
        _shape              = shape;
        _position           = position;
        _rotation           = rotation;
    }

    public override void redo(SharedShapes sharedShapes, FileLister fileLister)
    {
        if (string.IsNullOrEmpty(_path) || _shape == null)
            return;

        RemoveShape(sharedShapes, fileLister, _path);
    }

    public override void undo(SharedShapes sharedShapes, FileLister fileLister)
    {
        if (string.IsNullOrEmpty(_path) || _shape == null)
            return;

        GameObject newShape                 = RecreateShape(sharedShapes, fileLister, _path, _shape, _position, _rotation);
        // The transform is applied after creation because RecreateShape does not set it.
        newShape.transform.rotation         = _rotation;
        newShape.transform.position         = _position;
    }
}
