using UnityEngine;

/// <summary>
/// Keyboard shortcuts: shift held (range selection in the list), ctrl+z undo and ctrl+y redo.
/// </summary>
public class ShortcutListenner : MonoBehaviour
{
    public static bool shiftDown()
    {
        return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    }

    private static bool ctrlDown()
    {
        return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
    }

    void Update()
    {
        if (ctrlDown() && Input.GetKeyDown(KeyCode.Z))
        {
            SingletonUI<Historique>.instance.goPreviousState();
        }
        else if (ctrlDown() && Input.GetKeyDown(KeyCode.Y))
        {
            SingletonUI<Historique>.instance.goNextState();
        }
    }
}
