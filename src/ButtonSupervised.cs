using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A toolbar button's active look while its work runs.
/// </summary>
public class ButtonSupervised : MonoBehaviour
{
    public Color _activeColor = new Color(0.3f, 0.6f, 1f);
    public Color _inactiveColor = Color.white;

    public void setActive(bool active)
    {
        GetComponent<Image>().color = active ? _activeColor : _inactiveColor;
    }
}
