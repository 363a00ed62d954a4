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

        // The alerts stack from the top right corner down; each prefab: a panel with a title, a
        // content text and a close button, in that order.
        AlertGenerator alerts = Ui("Alerts", canvas).AddComponent<AlertGenerator>();
        alerts.Canvas = canvas.GetComponent<Canvas>();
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
        GameObject alert = Ui(name, prefabs, typeof(Image), typeof(VerticalLayoutGroup));
        Place(alert, new Vector2(1, 1), new Vector2(1, 1), new Vector2(0, 1), new Vector2(300, 80));
        alert.GetComponent<Image>().color = color;
        Label("Title", alert.transform, "");
        Label("Content", alert.transform, "");
        Button("Close", alert.transform, "x");
        return alert;
    }
}
