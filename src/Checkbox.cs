using System.Linq;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;
using System;

/// <summary>
/// Checkbox that can act as a radio group through its linked boxes.
/// </summary>
public class Checkbox : MonoBehaviour
{
    public GameObject go_check;
    public GameObject go_unchecked;

    Button Button;

    public bool isChecked;

    // standards rules for checkboxes, 
    // if its the only checked clicking on it will not uncheck
    public Checkbox[] linckedCheckbox;

    System.Action callback_onCheck;
    System.Action callback_onUncheck;

    bool _isActive;
    public bool _activeOnAwake;

    

    void Awake()
    {
        if (_activeOnAwake)
        {
            // Starting in Awake or Start chooses whether the initial state and its callbacks run
            // before or after other scripts' Start.
            initialise();
        }
    }
    void Start()
    {
        if (!_activeOnAwake)
        {
            initialise();
        }
    }

    void initialise(){
        _isActive = true;
        
        if (isChecked)
            check();
        else
            uncheck();

        Button = GetComponent<Button>();
        Button.onClick.AddListener(ButtonClick);
    }

    public void ButtonClick()
    {
        if (isChecked)
        {
            if (linckedCheckbox.Length > 0 && !linckedCheckbox.Any((cb) => cb.isCheck())) { return; }
            uncheck();
        }
        else
        {
            check();
        }
    }

    public void check()
    {
        // An inactive checkbox ignores check and uncheck entirely, including calls from linked
        // boxes.
        if(!_isActive){ return; }
        isChecked = true;
        go_check.SetActive(true);
        go_unchecked.SetActive(false);

        // uncheck all other checkboxes that are linked to the current
        for (int i = 0; i < linckedCheckbox.Length; i++)
        {
            // Linked boxes are unchecked through their own uncheck, which may in turn check their
            // first link again.
            linckedCheckbox[i].uncheck();
        }
        if(callback_onCheck != null)
            callback_onCheck();
    }

    public void uncheck()
    {
        if(!_isActive){ return; }

        isChecked = false;
        go_check.SetActive(false);
        go_unchecked.SetActive(true);
        if(callback_onUncheck != null)
            callback_onUncheck();


        // if no other checkbox is checked, check the first
        if(linckedCheckbox.Where((cb) => cb.isCheck()).Count() == 0 && linckedCheckbox.Count() > 0 && linckedCheckbox[0]._isActive){
            // The first linked box is set directly rather than through check, so its own links are
            // not unchecked in turn and the group keeps one box checked; an inactive first box
            // ignores this as it ignores check.
            linckedCheckbox[0].isChecked = true;
            linckedCheckbox[0].go_check.SetActive(true);
            linckedCheckbox[0].go_unchecked.SetActive(false);
            if(linckedCheckbox[0].callback_onCheck != null)
                linckedCheckbox[0].callback_onCheck();
        }

    }

    public void onCheck(System.Action callback)
    {
        callback_onCheck = callback;
    }

    public void onUncheck(System.Action callback)
    {
        callback_onUncheck = callback;
    }

    public bool isCheck()
    {
        return isChecked;
    }

    public void SetActive(bool active)
    {
        _isActive = active;
    }
}
