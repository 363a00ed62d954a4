using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The licence part of the scene: the licence panel (LicenceManager), the upgrade popup
/// (AlertUpgradeToPro), the activation form (AlertUpgradeToProInfo) and the alerts
/// (AlertGenerator with its four prefabs).
/// </summary>
public static partial class Scene
{
    public static void BuildLicence()
    {
        if (ThreadDispatch.Instance() == null) Add<ThreadDispatch>("ThreadDispatch");

        // The licence panel: "upgrade" while no licence holds, the licence's description once one does.
        GameObject panel = Ui("LicencePanel", canvas);
        Place(panel, new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0), new Vector2(260, 40));
        GameObject upgrade = Ui("LicenceUpgrade", panel.transform);
        GameObject description = Ui("LicenceDescription", panel.transform);
        description.SetActive(false);
        LicenceManager licence = panel.AddComponent<LicenceManager>();
        licence.container_upgradeToPro = upgrade;
        licence.container_proDescription = description;
        licence.b_upgradeToPro = Button("UpgradeButton", upgrade.transform, "upgrade");
        licence.txt_proDescription = Label("LicenceDescriptionText", description.transform, "");
        Fill(upgrade); Fill(description); Fill(licence.b_upgradeToPro); Fill(licence.txt_proDescription);

        // The upgrade popup, shown when the free edition's cap is reached.
        GameObject toPro = Ui("UpgradeToPro", canvas);
        GameObject toProShade = Shade("UpgradeToProShade", toPro.transform);
        GameObject toProPopup = Ui("UpgradeToProPopup", toProShade.transform, typeof(Image));
        Label("UpgradeToProTitle", toProPopup.transform, "Free edition");
        Label("UpgradeToProText", toProPopup.transform, "The free edition holds up to " + BuildConfig.Free_maximumShapes
            + " shapes. Upgrade to the pro edition to load more.");
        AlertUpgradeToPro alertToPro = toPro.AddComponent<AlertUpgradeToPro>();
        alertToPro.mainPanel = toProShade;
        alertToPro.popupPanel = toProPopup;
        alertToPro.buttonsCancel = new[] { Button("UpgradeToProClose", toProPopup.transform, "x"), Button("UpgradeToProCancel", toProPopup.transform, "Cancel") };
        alertToPro.buttonUpgrade = Button("UpgradeToProUpgrade", toProPopup.transform, "Upgrade");
        // over the whole screen, the popup in the middle (its show sets its anchors to the middle half)
        Fill(toPro); Place(toProPopup, new Vector2(0.25f, 0.25f), new Vector2(0.75f, 0.75f), new Vector2(0.5f, 0.5f), Vector2.zero);
        Strip(toProPopup.transform.Find("UpgradeToProTitle"), 8, 30); Fill(toProPopup.transform.Find("UpgradeToProText"), 20, 52, 20, 44);
        At(alertToPro.buttonsCancel[0], 1, 1, -6, -6, 28, 28); At(alertToPro.buttonsCancel[1], 1, 0, -130, 10, 110, 32); At(alertToPro.buttonUpgrade, 1, 0, -10, 10, 110, 32);

        // The activation form: email, password and licence key, checked by the licence server.
        GameObject info = Ui("LicenceActivation", canvas);
        GameObject infoShade = Shade("LicenceActivationShade", info.transform);
        GameObject form = Ui("LicenceActivationPopup", infoShade.transform, typeof(Image));
        Label("LicenceActivationTitle", form.transform, "Activate a licence");
        AlertUpgradeToProInfo activation = info.AddComponent<AlertUpgradeToProInfo>();
        activation.mainPanel = infoShade;
        activation.popupPanel_info = form;
        activation.if_email = Field("LicenceEmail", form.transform);
        activation.if_email.contentType = InputField.ContentType.EmailAddress;
        activation.if_password = Field("LicencePassword", form.transform);
        activation.if_password.contentType = InputField.ContentType.Password;
        activation.if_licence = Field("LicenceKey", form.transform);
        activation.buttonCheckLicence = Button("LicenceActivate", form.transform, "Activate");
        Button formClose = Button("LicenceActivationClose", form.transform, "x");
        Button formCancel = Button("LicenceActivationCancel", form.transform, "Cancel");
        activation.txt_error = Label("LicenceError", form.transform, "");
        activation.loader = Ui("LicenceLoading", form.transform).AddComponent<RunLoading>();
        activation.loader._container = Ui("Progress", activation.loader.transform);
        activation.loader._status = Label("Status", activation.loader._container.transform, "");
        activation.loader._statusBis = Label("Item", activation.loader._container.transform, "");
        activation.loader._container.SetActive(false);
        // Asked when the licence is in use on another machine: disconnect that user?
        GameObject validation = Ui("LicenceOverride", infoShade.transform, typeof(Image));
        activation.popupPanel_validation = validation;
        activation.txtPanelValidation = Label("LicenceOverrideText", validation.transform, "");
        activation.buttonValidateOverride = Button("LicenceOverrideConfirm", validation.transform, "Disconnect");
        activation.buttonsCancel = new[] { formClose, formCancel, Button("LicenceOverrideCancel", validation.transform, "Cancel") };
        // over the whole screen: the form in the middle (as the upgrade popup), the question over it
        Fill(info); Place(form, new Vector2(0.25f, 0.25f), new Vector2(0.75f, 0.75f), new Vector2(0.5f, 0.5f), Vector2.zero);
        Strip(form.transform.Find("LicenceActivationTitle"), 8, 30); At(formClose, 1, 1, -6, -6, 28, 28);
        InputField[] fields = { activation.if_email, activation.if_password, activation.if_licence };
        for (int i = 0; i < fields.Length; i++) At(fields[i], 0.5f, 1, 0, -50 - 40 * i, 400, 32);
        At(activation.txt_error, 0.5f, 0, 0, 56, 600, 30); At(activation.buttonCheckLicence, 1, 0, -10, 10, 110, 32); At(formCancel, 1, 0, -130, 10, 110, 32);
        At(activation.loader, 0, 0, 10, 10, 300, 40); Fill(activation.loader._container); Stack(activation.loader._container.transform, 20, 20);
        At(validation, 0.5f, 0.5f, 0, 0, 400, 160); Fill(activation.txtPanelValidation, 10, 52, 10, 10);
        At(activation.buttonValidateOverride, 1, 0, -10, 10, 110, 32); At(activation.buttonsCancel[2], 1, 0, -130, 10, 110, 32);

        // The alerts stack from the top right corner down; each prefab: a panel with a title, a
        // content text and a close button, in that order.
        AlertGenerator alerts = Ui("Alerts", canvas).AddComponent<AlertGenerator>();
        alerts.Canvas = canvas.GetComponent<Canvas>();
        Place(alerts.gameObject, new Vector2(1, 0), Vector2.one, new Vector2(1, 0.5f), new Vector2(300, 0)); // their column
        alerts._seperationHeight = 10;
        alerts._beginAnchor = new Vector2(1, 1);
        alerts._beginPosition = new Vector2(0, 0);
        alerts.prefab_info = AlertPrefab("AlertInfo", new Color(0.2f, 0.45f, 0.8f));
        alerts.prefab_warning = AlertPrefab("AlertWarning", new Color(0.95f, 0.6f, 0.1f));
        alerts.prefab_alert = AlertPrefab("AlertError", new Color(0.85f, 0.2f, 0.2f));
        alerts.prefab_check = AlertPrefab("AlertCheck", new Color(0.2f, 0.7f, 0.3f));
    }

    static void Place(GameObject go, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 size)
    {
        RectTransform r = (RectTransform)go.transform;
        r.anchorMin = anchorMin; r.anchorMax = anchorMax; r.pivot = pivot; r.sizeDelta = size;
    }

    /// <summary>A hidden full-screen shade behind a popup; the popup fades it in.</summary>
    static GameObject Shade(string name, Transform parent)
    {
        GameObject shade = Ui(name, parent, typeof(Image));
        Place(shade, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero);
        shade.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        shade.SetActive(false);
        return shade;
    }

    static GameObject AlertPrefab(string name, Color color)
    {
        GameObject alert = Ui(name, prefabs, typeof(Image));
        Place(alert, new Vector2(1, 1), new Vector2(1, 1), new Vector2(0, 1), new Vector2(300, 80));
        alert.GetComponent<Image>().color = color;
        Strip(Label("Title", alert.transform, ""), 4, 24);
        Fill(Label("Content", alert.transform, ""), 8, 8, 8, 30);
        At(Button("Close", alert.transform, "x"), 1, 1, -4, -4, 24, 24);
        return alert;
    }
}
