/*
 * Parses the edits of an InputField as invariant-culture floats and passes them to one registered
 * callback; it also sets the title and unit labels. setTextValue raises lockTrigger around its own
 * write, so text set by code does not reach the callback, because onValueChanged fires during the
 * assignment. Text that fails to parse, such as an empty field or a lone minus sign, is ignored.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Globalization;

public class WorldTextField : MonoBehaviour
{
    public InputField _if;
    public Text _title, _unit;

    public Action<float> _functionOnValueChange;

    bool lockTrigger;

    void Start()
    {
        lockTrigger = false;
        _if.onValueChanged.AddListener(inputValueChanged);
    }

    public void OnValueChange(Action<float> function)
    {
        _functionOnValueChange = function;
    }

    public void setTitle(string title)
    {
        _title.text = title;
    }

    public void setUnitMM()
    {
        _unit.text = "mm";
    }

    public void setUnitDEG()
    {
        _unit.text = "°";
    }

    public void setTextValue(float value)
    {
        lockTrigger = true;
        _if.text = value.ToString(CultureInfo.InvariantCulture);
        lockTrigger = false;
    }

    void inputValueChanged(string value)
    {

        if (_functionOnValueChange != null && lockTrigger == false)
        {
            try
            {
                float f = float.Parse(value, CultureInfo.InvariantCulture);
                _functionOnValueChange(f);
            }
            catch (FormatException) { }

        }
    }
}
