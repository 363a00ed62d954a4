using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The printer's build volume in mm, typed in three fields. Every change, and the first frame,
/// fires the registered callbacks.
/// </summary>
public class OptionsManager : MonoBehaviour
{
    public static int _printerWidth = 200;
    public static int _printerHeight = 200;
    public static int _printerDepth = 200;
    public static bool isOrthographic = false;

    public InputField if_width;
    public InputField if_height;
    public InputField if_depth;

    private List<Action> _onPrinterVolumeChanged = new List<Action>();
    private bool _started;

    void Start()
    {
        if_width.text = _printerWidth.ToString();
        if_height.text = _printerHeight.ToString();
        if_depth.text = _printerDepth.ToString();
        if_width.onValueChanged.AddListener((value) => volumeChanged());
        if_height.onValueChanged.AddListener((value) => volumeChanged());
        if_depth.onValueChanged.AddListener((value) => volumeChanged());
    }

    /// <summary>
    /// The first frame, once every Start has registered its callback.
    /// </summary>
    void Update()
    {
        if (!_started)
        {
            _started = true;
            fire();
        }
    }

    public void onPrinterVolumeChanged(Action callback)
    {
        _onPrinterVolumeChanged.Add(callback);
    }

    private void volumeChanged()
    {
        if (readFields())
        {
            fire();
        }
    }

    /// <summary>
    /// False, and nothing changed, while a field holds no positive whole number.
    /// </summary>
    private bool readFields()
    {
        int w, h, d;
        if (!int.TryParse(if_width.text, out w) || !int.TryParse(if_height.text, out h) || !int.TryParse(if_depth.text, out d) || w <= 0 || h <= 0 || d <= 0)
        {
            return false;
        }
        _printerWidth = w;
        _printerHeight = h;
        _printerDepth = d;
        return true;
    }

    private void fire()
    {
        foreach (Action callback in _onPrinterVolumeChanged)
        {
            callback();
        }
    }
}
