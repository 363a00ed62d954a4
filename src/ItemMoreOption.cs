/*
 * A list row for a named shape, with a selection checkbox that switches the row between active and
 * inactive, and X, Y and Z checkboxes that are readable separately or as a tuple. Start applies
 * the inspector flags and then wires the selection checkbox to active and desactive. configure
 * copies another row's name, flags and axis states into this one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemMoreOption : MonoBehaviour
{
	public Checkbox cb_inSelection;
	public GameObject toggle_inSelection;

	public Image img_background;
	public Text txt_shapeName;

	/// <summary>
	/// These flags are kept in step by active, desactive and setActivable, and configure reads them
	/// from the source row.
	/// </summary>
	public bool _isActive = true;
	public bool _activable = true;

	public Checkbox cb_X;
	public Checkbox cb_Y;
	public Checkbox cb_Z;

	private void Start()
	{
		setActive(_isActive);
		setActivable(_activable);

		// The listeners are registered after the initial state has been applied.
		cb_inSelection.onCheck(() =>
		{
			active();
		});

		cb_inSelection.onUncheck(() =>
		{
			desactive();
		});
	}

	public void setName(String name)
    {
		txt_shapeName.text = name;
	}

	public void setActive(bool isActive)
	{
		if (isActive == false)
		{
			desactive();
		}
		else
		{
			active();
		}			
	}

	/// <summary>
	/// Activability is copied before the active state, and the axis check states afterwards.
	/// setActive only shows or hides the axis boxes and does not change whether they are checked.
	/// Returns this so that calls can be chained.
	/// </summary>
	public ItemMoreOption configure(ItemMoreOption imo)
	{
		txt_shapeName.text = imo.txt_shapeName.text;
		setActivable(imo._activable);
		setActive(imo._isActive);

		if(imo.isX() == true)
        {
			cb_X.check();
        }
        else
        {
			cb_X.uncheck();
		}
		if (imo.isY() == true)
		{
			cb_Y.check();
		}
		else
		{
			cb_Y.uncheck();
		}
		if (imo.isZ() == true)
		{
			cb_Z.check();
		}
		else
		{
			cb_Z.uncheck();
		}

		return this;
	}

	public void setActivable(bool isActivable)
	{
		if(isActivable)
        {
			toggle_inSelection.SetActive(true);
			_activable = true;
		}
		else
        {
			toggle_inSelection.SetActive(false);
			_activable = false;
		}	
	}
	
	public bool isX()
    {
		return cb_X.isCheck();
	}

	public bool isY()
	{
		return cb_Y.isCheck();
	}

	public bool isZ()
	{
		return cb_Z.isCheck();
	}

	/// <summary>
	/// The guard only unchecks when the box is checked. Alpha 0 removes the row highlight, and the
	/// axis boxes are hidden while the row is inactive.
	/// </summary>
	private void desactive()
	{
		if (cb_inSelection.isChecked == true)
		{
			cb_inSelection.uncheck();
		}
		Color newcolor = img_background.color;
		newcolor.a = 0.0f;
		img_background.color = newcolor;

		cb_X.SetActive(false);
		cb_Y.SetActive(false);
		cb_Z.SetActive(false);

		_isActive = false;
	}

	/// <summary>
	/// Mirrors desactive: the highlight is set to alpha 0.39 and the axis boxes are shown again.
	/// </summary>
	private void active()
	{
		if (cb_inSelection.isChecked == false)
		{
			cb_inSelection.check();
		}
		Color newcolor = img_background.color;
		newcolor.a = 0.39f;
		img_background.color = newcolor;

		cb_X.SetActive(true);
		cb_Y.SetActive(true);
		cb_Z.SetActive(true);

		_isActive = true;
	}

	/// <summary>
	/// The tuple items are ordered X, Y, Z, matching isX, isY and isZ.
	/// </summary>
	public Tuple<bool, bool, bool> toTuple()
	{
		return new Tuple<bool, bool, bool>(isX(), isY(), isZ());
	}
}
