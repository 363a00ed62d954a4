/*
 * Base class for one reversible edit: each subclass implements undo and redo against the shared
 * shapes and file list. Subclasses use the two helpers here to rebuild or tear down a shape by its
 * path. RecreateShape builds a renderable, clickable GameObject, wires its click, over and exit
 * callbacks to sharedShapes, and registers it in both SharedShapes dictionaries and the file list.
 * RemoveShape destroys the object and its list entry and undoes that registration. Both helpers
 * end by clearing outlines, gizmos and list selection.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class HistoriqueEvent
{
    public string name = "[event] Undefined";

    public abstract void undo(SharedShapes sharedShapes, FileLister fileLister);
    public abstract void redo(SharedShapes sharedShapes, FileLister fileLister);

    /// <summary>
    /// The position and rotation arguments are not applied here; callers set the transform on the
    /// returned object.
    /// </summary>
    protected GameObject RecreateShape(SharedShapes sharedShapes, FileLister fileLister, string path, Mesh shape, Vector3 position, Quaternion rotation)
    {
        GameObject newShape                 = new GameObject();
        MeshRenderer renderer               = newShape.AddComponent<MeshRenderer>();
        MeshFilter filter                   = newShape.AddComponent<MeshFilter>();
        renderer.material                   = Material_manager.getDefault();
        // The filter gets the beautified mesh, while _shapes keeps the raw mesh passed in.
        filter.mesh                         = BeautifyMesh.beautify(shape);

        newShape.AddComponent<MeshCollider>();
        Button3D _btn3DForShape             = newShape.AddComponent<Button3D>();
        MeshPivot pivot                     = newShape.AddComponent<MeshPivot>();
        pivot.RecalculateBounds();

        _btn3DForShape.setIdKey(path);
        _btn3DForShape.onClick(delegate (string sPath)
        {
            sharedShapes.selectShapeWithHistory(sPath);
        });
        _btn3DForShape.onExit(delegate (string sPath)
        {
            sharedShapes.exitShape(sPath);
        });
        _btn3DForShape.onOver(delegate (string sPath)
        {
            sharedShapes.overShape(sPath);
        });

        // Dictionary.Add throws if the path is already registered, so a shape must be removed
        // before it is recreated under the same path.
        SharedShapes._shapesGo.Add(path, newShape);
        SharedShapes._shapes.Add(path, shape);

        fileLister.addItem(path);

        SharedShapes.clearShapesGuizmo();
        SharedShapes.clearShapesOutlines();
        fileLister.unSelectAllItems();

        return newShape;
    }

    protected void RemoveShape(SharedShapes sharedShapes, FileLister fileLister, string path)
    {
        // Returns without changing anything unless the path is in both the shape table and the
        // file list UI, so a repeated removal does nothing.
        if (!SharedShapes._shapes.ContainsKey(path) || !fileLister.getUIList().ContainsKey(path)) {
            return;
        }

        GameObject.Destroy(SharedShapes._shapesGo[path]);
        GameObject.Destroy(fileLister.getUIList()[path]);

        SharedShapes._shapes.Remove(path);
        SharedShapes._shapesGo.Remove(path);
        fileLister.getUIList().Remove(path);

        SharedShapes.clearShapesOutlines();
        SharedShapes.clearShapesGuizmo();
        SharedShapes.clearShapesUIGizmo();
        fileLister.unSelectAllItems();
    }
}
