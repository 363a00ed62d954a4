/// <summary>
/// Records a change of selection as two arrays of shape paths; redo applies _newPath and undo
/// applies _prevPath. An empty target array first deselects every currently selected shape.
/// Otherwise the first path still present in SharedShapes._shapes starts a new selection, later
/// present paths are added, and unloaded paths are skipped. Example: with _newPath = {a, b, c} and
/// only b and c loaded, first is 1, so b is selected alone and then c is added. If no path in a
/// non-empty array is loaded, nothing is selected or deselected. The constructor reads both
/// lengths, so neither array may be null.
/// </summary>
public class HistoriqueEventSelect : HistoriqueEvent
{
    private string[] _prevPath;
    private string[] _newPath;

    public HistoriqueEventSelect(string[] prevPath, string[] newPath)
    {
        this.name                   = "[event] SELECT ( " + prevPath.Length + " -> " + newPath.Length + " )";
        _prevPath                   = prevPath;
        _newPath                    = newPath;
    }

    public override void redo(SharedShapes sharedShapes, FileLister fileLister)
    {
        if (_newPath == null)
            return;

        
        if (_newPath.Length == 0) {
            string[] names = SharedShapes.getCurrentShapeName();
            foreach (string t in names)
                sharedShapes.DeselectItem(t);
        }

        int first = System.Array.FindIndex(_newPath, p => SharedShapes._shapes.ContainsKey(p));
        for (int pathId = 0; pathId < _newPath.Length; pathId++)
        {
            if (SharedShapes._shapes.ContainsKey(_newPath[pathId])) {
                // The first loaded path starts a new selection and the others are added to it.
                // Paths that are no longer loaded are skipped.
                sharedShapes.selectShape(_newPath[pathId], pathId != first);
            }
        }
    }

    public override void undo(SharedShapes sharedShapes, FileLister fileLister)
    {
        if (_prevPath == null)
            return;
        

        if (_prevPath.Length == 0) {
            string[] names = SharedShapes.getCurrentShapeName();
            foreach (string t in names)
                sharedShapes.DeselectItem(t);
        }

        int first = System.Array.FindIndex(_prevPath, p => SharedShapes._shapes.ContainsKey(p));
        for (int pathId = 0; pathId < _prevPath.Length; pathId++)
        {
            if (SharedShapes._shapes.ContainsKey(_prevPath[pathId])) {
                sharedShapes.selectShape(_prevPath[pathId], pathId != first);
            }
        }
    }
}
