/*
 * Records a change of one shape's rotation. Redo writes the new rotation and undo the past
 * rotation to the shape's GameObject, keyed by path. An empty path makes both do nothing, and a
 * path that is not loaded throws on lookup.
 */
using UnityEngine;

public class HistoriqueEventRotate : HistoriqueEvent
{
	private Quaternion _pastRotation;
	private Quaternion _newRotation;
	private string _path;

	public HistoriqueEventRotate(string path, Quaternion pastRotation, Quaternion newRotation)
	{
		this.name = "[event] ROTATE";
        _path = path;
        _pastRotation = pastRotation;
        _newRotation = newRotation;
    }

    public override void redo(SharedShapes sharedShapes, FileLister fileLister)
    {
        if (string.IsNullOrEmpty(_path))
            return;
        
        SharedShapes._shapesGo[_path].transform.rotation = _newRotation;
    }

    public override void undo(SharedShapes sharedShapes, FileLister fileLister)
    {
        if (string.IsNullOrEmpty(_path))
            return;
        
        SharedShapes._shapesGo[_path].transform.rotation = _pastRotation;
    }
}
