/*
 * Shows a modal dialog that collects an email, password and licence key, animates its shaded
 * overlay and popup in and out, and hands activation to LicenceManager. Start wires the cancel
 * buttons to hide, the check button to a normal activation and the override button to a forced
 * one. activeLicenceAsync shows the loader, checks the fields, then passes three callbacks to
 * LicenceManager.checkLicenceAsyncWithPassword. The error callback shows a message, the override
 * callback opens the validation panel naming the current user, and the success callback saves the
 * licence, refreshes the licence interface and closes the dialog; each one stops and hides the
 * loader.
 */
using BzKovSoft.ObjectSlicer.Samples;
using DevOne.Security.Cryptography.BCrypt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;

public class AlertUpgradeToProInfo : SingletonUI<AlertUpgradeToProInfo>
{
    /// <summary>
    /// Every button in this array closes the dialog through hide, so one dialog can have several
    /// close controls.
    /// </summary>
    public  Button[] buttonsCancel;

    public GameObject mainPanel;
    public GameObject popupPanel_info;
    public InputField if_email;
    public InputField if_password;
    public InputField if_licence;
    public Button buttonCheckLicence;

    public GameObject popupPanel_validation;
    public Text txtPanelValidation;
    public Button buttonValidateOverride;

    public Text txt_error;
    public RunLoading loader;

    void Start()
    {
        // The loader stays hidden until an activation request starts.
        loader.gameObject.SetActive(false);

        foreach (Button button in buttonsCancel)
        {
            button.onClick.AddListener(() =>
            {
                hide();
            });
        }

        buttonCheckLicence.onClick.AddListener(() =>
        {
            activeLicenceAsync();
        });

        // The override button sits on the validation panel and repeats the same request with force
        // set, which SendCheckLicence sends to the server as "true".
        buttonValidateOverride.onClick.AddListener(() =>
        {
            activeLicenceAsync(true);
        });
    }

    public void show()
    {
        txt_error.gameObject.SetActive(false);
        popupPanel_validation.SetActive(false);

        Image overlayImage = mainPanel.GetComponent<Image>();
        // The shade fades the overlay alpha from 0 to 0.7 over 0.15 s while the popup anchors grow
        // from the centre point (0.5,0.5) to 0.25..0.75, so the popup ends up covering the middle
        // half of the parent on each axis.
        StartCoroutine(coroutineSmoothShade(0.15f, overlayImage, 0f, 0.7f, null));
        mainPanel.SetActive(true);
        StartCoroutine(coroutineSmoothPop(0.15f, popupPanel_info.GetComponent<RectTransform>(), new Vector2(0.5f, 0.5f), new Vector2(0.25f, 0.75f), null));
    }

    public void hide()
    {
        Image overlayImage = mainPanel.GetComponent<Image>();
        // The hide animation reverses show in 0.1 s, and mainPanel is deactivated only in the
        // shade callback, so the overlay stays visible until its fade has finished.
        StartCoroutine(coroutineSmoothPop(0.1f, popupPanel_info.GetComponent<RectTransform>(), new Vector2(0.25f, 0.75f), new Vector2(0.5f, 0.5f), null));
        StartCoroutine(coroutineSmoothShade(0.1f, overlayImage, 0.7f, 0f, () =>
        {
            mainPanel.SetActive(false);
        }));
    }

    /// <summary>
    /// The alpha is first set to from, so the fade always starts at that value even if the image
    /// was elsewhere. Each frame it lerps by elapsed/time, and after the loop it writes to exactly,
    /// because the last frame usually stops short of 1. Only alpha changes and RGB is kept. With
    /// time 0 the loop is skipped and the target is applied at once.
    /// </summary>
    private IEnumerator coroutineSmoothShade(float time, Image image, float from, float to, Action callback)
    {
        float elapsedTime = 0f;

        Color newAlpha;
        float currentAlpha = from;
        newAlpha = image.color;
        newAlpha.a = currentAlpha;
        image.color = newAlpha;
        while (elapsedTime < time)
        {
            currentAlpha = Mathf.Lerp(from, to, elapsedTime / time);
            newAlpha = image.color;
            newAlpha.a = currentAlpha;
            image.color = newAlpha;

            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        newAlpha = image.color;
        newAlpha.a = to;
        image.color = newAlpha;

        callback?.Invoke();
    }

    /// <summary>
    /// Both vectors pack the minimum anchor in x and the maximum anchor in y, and each value is
    /// used for both axes, so the panel stays centred. For example, halfway from (0.5,0.5) to
    /// (0.25,0.75) gives anchorMin (0.375,0.375) and anchorMax (0.625,0.625).
    /// </summary>
    private IEnumerator coroutineSmoothPop(float time, RectTransform panel, Vector2 from, Vector2 to, Action callback)
    {
        float elapsedTime = 0f;

        panel.anchorMin = new Vector2(from.x, from.x);
        panel.anchorMax = new Vector2(from.y, from.y);
        while (elapsedTime < time)
        {
            float newXmin = Mathf.Lerp(from.x, to.x, elapsedTime / time);
            float newXmax = Mathf.Lerp(from.y, to.y, elapsedTime / time);
            panel.anchorMin = new Vector2(newXmin, newXmin);
            panel.anchorMax = new Vector2(newXmax, newXmax);
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        panel.anchorMin = new Vector2(to.x, to.x);
        panel.anchorMax = new Vector2(to.y, to.y);
        callback?.Invoke();
    }

    /// <summary>
    /// The method returns as soon as the request is handed off, and the loader stays up until one
    /// of the three callbacks runs. force is true only from the override button.
    /// </summary>
    private void activeLicenceAsync(bool force = false)
    {
        loader.gameObject.SetActive(true);
        loader.loadInfinite();


        // The device identifier is what LicenceManager sends to the server in its "mac" field.
        String mac = SystemInfo.deviceUniqueIdentifier;
        String email = if_email.text;
        String password = if_password.text;
        String licence = if_licence.text;

        txt_error.gameObject.SetActive(false);

        // An empty field stops the request here, and the loader is undone straight away because no
        // callback will follow.
        if (string.IsNullOrEmpty(mac) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(licence))
        {
            showError("Please check your information");
            loader.stopInfinite();
            loader.gameObject.SetActive(false);
            return;
        }

        LicenceManager.instance.checkLicenceAsyncWithPassword(email, password, licence, mac,
        (error) =>
        {
            showError(error);
            loader.stopInfinite();
            loader.gameObject.SetActive(false);
        },
        (userNameOverride) =>
        {
            // Showing the validation panel exposes buttonValidateOverride, which resubmits the
            // request with force.
            txtPanelValidation.text = "A User : " + userNameOverride + " already use this licence, do you want to disconect this user ?";
            popupPanel_validation.SetActive(true);
            loader.stopInfinite();
            loader.gameObject.SetActive(false);
        },
        (hash, remaining) =>
        {
            // success
            AlertGenerator.instance.Generate("Actioncation licence", "Licence activation successful", AlertGenerator.AlertType.CHECK);
            // The hash given to the success callback is the bcrypt-derived one from the salt step,
            // so later startup checks can skip the password.
            LicenceManager.instance.saveLicenceActive(email, hash, licence, remaining);
            LicenceManager.instance.displayUserLicenceInterfaceAsync();

            loader.stopInfinite();
            loader.gameObject.SetActive(false);
            mainPanel.SetActive(false);
        },
        force);
               
    }

    private void showError(String error)
    {
        Debug.Log("show error : " + error);
        txt_error.gameObject.SetActive(true);
        txt_error.text = "Error : " + error;
    }
}
