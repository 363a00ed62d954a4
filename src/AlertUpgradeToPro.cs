/*
 * Runs a modal upgrade prompt. show fades the shade panel's alpha from 0 to 0.7 while growing the
 * popup from a point at the center to the middle half of its parent by animating its anchors. hide
 * plays both in reverse and deactivates the shade panel once its fade ends. Each cancel button
 * calls hide, and the upgrade button opens an external web page.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class AlertUpgradeToPro : SingletonUI<AlertUpgradeToPro>
{
    public Button[] buttonsCancel;
    public Button buttonUpgrade;

    public GameObject mainPanel;
    public GameObject popupPanel;

    void Start(){
        foreach(var b in buttonsCancel)
        b.onClick.AddListener(()=>{
            hide();
        });

        buttonUpgrade.onClick.AddListener(()=>{
            Application.OpenURL("https://www.vendor-software.example");
        });
    }

    public void show(){
        Image image = mainPanel.GetComponent<Image>();
        // The shade coroutine sets alpha to 0 before its first yield, so the panel is already
        // transparent when it becomes active.
        StartCoroutine(coroutineSmoothShade(0.15f, image, 0f, 0.7f, null));
        mainPanel.SetActive(true);
        StartCoroutine(coroutineSmoothPop(0.15f, popupPanel.GetComponent<RectTransform>(), new Vector2(0.5f, 0.5f), new Vector2(0.25f, 0.75f), null));
    }

    public void hide(){
        Image image = mainPanel.GetComponent<Image>();
        StartCoroutine(coroutineSmoothPop(0.1f, popupPanel.GetComponent<RectTransform>(), new Vector2(0.25f, 0.75f), new Vector2(0.5f, 0.5f), null));
        StartCoroutine(coroutineSmoothShade(0.1f, image, 0.7f, 0f, ()=>{mainPanel.SetActive(false);}));
    }

    public IEnumerator coroutineSmoothShade(float time, Image image, float from, float to, Action callback)
    {
        float elapsedTime = 0f;

        float opacity = from;
        Color newColor = image.color;

        newColor.a = opacity;
        image.color = newColor;

        while (elapsedTime < time)
        {

            opacity = Mathf.Lerp(from, to, elapsedTime / time);
            newColor = image.color;
            newColor.a = opacity;
            image.color = newColor;

            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Sets the exact target after the loop, because the last lerp step stops short of it.
        newColor = image.color;
        newColor.a = to;
        image.color = newColor;
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// from.x and to.x feed both axes of anchorMin, while from.y and to.y feed both axes of
    /// anchorMax. So (0.25, 0.75) spans the middle half and (0.5, 0.5) collapses the panel to the
    /// center.
    /// </summary>
    public IEnumerator coroutineSmoothPop(float time, RectTransform panel, Vector2 from, Vector2 to, Action callback)
    {
        float elapsedTime = 0f;

        panel.anchorMin = new Vector2(from.x, from.x);
        panel.anchorMax = new Vector2(from.y, from.y);

        while (elapsedTime < time)
        {
            float x = Mathf.Lerp(from.x, to.x, elapsedTime / time);
            float y = Mathf.Lerp(from.y, to.y, elapsedTime / time);

            panel.anchorMin = new Vector2(x, x);
            panel.anchorMax = new Vector2(y, y);

            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        panel.anchorMin = new Vector2(to.x, to.x);
        panel.anchorMax = new Vector2(to.y, to.y);
        if (callback != null)
        {
            callback();
        }
    }
}
