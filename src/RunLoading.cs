using UnityEngine;

/// <summary>
/// The progress panel. While the end of the work is unknown it shows a running wait.
/// </summary>
public class RunLoading : MonoBehaviour
{
    private bool _infinite;

    public void loadInfinite()
    {
        _infinite = true;
    }

    public void stopInfinite()
    {
        _infinite = false;
    }
}
