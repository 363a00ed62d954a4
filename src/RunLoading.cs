using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The progress panel: a percentage with the current item's name, or an endless wait.
/// </summary>
public class RunLoading : MonoBehaviour
{
    public GameObject _container;
    public Text _status;
    public Text _statusBis;

    private int _steps = 1;

    public void init(int steps)
    {
        _steps = steps;
        _container.SetActive(true);
        set(0);
    }

    public void setStatusBis(string status)
    {
        _statusBis.text = status;
    }

    public void set(int percent)
    {
        _status.text = (percent / _steps) + " %";
    }

    public void endLoading()
    {
        _container.SetActive(false);
    }

    public void loadInfinite()
    {
        _container.SetActive(true);
        _status.text = "...";
        _statusBis.text = "";
    }

    public void stopInfinite()
    {
        endLoading();
    }
}
