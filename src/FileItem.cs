/*
 * A row in a file list with a selected or unselected background and a show/hide button pair of
 * which one is visible at a time. Owners register callbacks through the onItem methods. Start
 * wires the buttons to these callbacks, swapping the visible toggle before it calls the show or
 * hide callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FileItem : MonoBehaviour
{
    public Image p_background_selected;
    public Image p_background_unselected;
    public Button b_main;
    public Button b_hide;
    public Button b_show;
    public Text t_fileName;

    private Action onRemoveClickedFunction;
    private Action onItemClickedFunction;
    private Action onItemShowFunction;
    private Action onItemHideFunction;

    private void Start()
    {
        // If both backgrounds start active, the row is forced into the unselected state.
        if (p_background_selected.gameObject.activeSelf && p_background_unselected.gameObject.activeSelf)
        {
            unSelect();
        }

        b_main.onClick.AddListener(() =>
        {
            // The callbacks are read when clicked, so they may be registered before or after
            // Start.
            onItemClickedFunction?.Invoke();
        });

        b_show.onClick.AddListener(() =>
        {
            b_show.gameObject.SetActive(false);
            b_hide.gameObject.SetActive(true);
            onItemShowFunction?.Invoke();
        });

        b_hide.onClick.AddListener(() =>
        {
            b_hide.gameObject.SetActive(false);
            b_show.gameObject.SetActive(true);
            onItemHideFunction?.Invoke();
        });
    }

    public void onItemClicked(Action function)
    {
        onItemClickedFunction = function;
    }

    public void onItemShowClicked(Action function)
    {
        onItemShowFunction = function;
    }

    public void onItemHideClicked(Action function)
    {
        // Registering the hide callback also resets the row to show b_show.
        b_hide.gameObject.SetActive(false);
        b_show.gameObject.SetActive(true);
        onItemHideFunction = function;
    }

    public void initialiseHided()
    {
        // Leaves b_hide as the visible toggle, the opposite of what onItemHideClicked sets.
        b_hide.gameObject.SetActive(true);
        b_show.gameObject.SetActive(false);
    }

    public void select()
    {
        p_background_unselected.gameObject.SetActive(false);
        p_background_selected.gameObject.SetActive(true);
    }

    public void unSelect()
    {
        p_background_unselected.gameObject.SetActive(true);
        p_background_selected.gameObject.SetActive(false);
        b_main.enabled = false;
        b_main.enabled = true;
    }

    public void setFileName(string fileName)
    {
        t_fileName.text = fileName;
    }
}
