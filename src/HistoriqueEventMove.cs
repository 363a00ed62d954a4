/*
 * Records a change of one shape's position. Redo and undo write the new or past position to that
 * shape's GameObject. An empty path makes both calls do nothing.
 */
using UnityEngine;

public class HistoriqueEventMove : HistoriqueEvent
{
	private Vector3 _pastPos;
	private Vector3 _newPos;
	private string _path;

	public HistoriqueEventMove(string path, Vector3 pastPos, Vector3 newPos)
	{
		this.name = "[event] MOVE";
        _path = path;
        _pastPos = pastPos;
        _newPos = newPos;
	}

    public override void redo(SharedShapes sharedShapes, FileLister fileLister)
    {
        if (string.IsNullOrEmpty(_path))
            return;

        // Indexing _shapesGo throws KeyNotFoundException if the shape is not currently loaded.
        SharedShapes._shapesGo[_path].transform.position = _newPos;
    }

    public override void undo(SharedShapes sharedShapes, FileLister fileLister)
    {
        if (string.IsNullOrEmpty(_path))
            return;
        
        SharedShapes._shapesGo[_path].transform.position = _pastPos;
    }
}
