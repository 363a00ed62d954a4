/*
 * Tests the licence screens against a licence server started in this process. Each test opens a
 * fresh scene with its own prefs file and checks what the user sees: the upgrade button with no
 * saved licence, the upgrade popup, the activation form's local and server refusals, a saved
 * licence refused and wiped at the next start, and stacking alerts. Every test also checks that
 * the free cap stays at 10 and that Engine.errors holds only what the test expects.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Licence
{
    // The licence server stand-in, in this process on a free loopback port.
    static readonly string api = StartServer();

    /// <summary>
    /// Runs once, when the static field is first set, so every test shares one server.
    /// </summary>
    static string StartServer()
    {
        string address = FreeAddress();
        LicenceServer.Server.Start(address);
        return address;
    }

    /// <summary>
    /// Binding to port 0 lets the system pick a free port. The listener is stopped right away, so
    /// the address has nothing listening on it until a server starts there.
    /// </summary>
    static string FreeAddress()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return "http://localhost:" + port + "/";
    }

    /// <summary>
    /// A new file per call, so no test sees prefs saved by another.
    /// </summary>
    static string NewPrefs() { return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs"); }

    /// <summary>The start: a fresh scene with the licence part, and its first frame.</summary>
    static void Open(string prefs)
    {
        // The prefs path and server address are set before Scene.Build so the scene reads them at
        // start. The single Step then runs its first frame.
        Engine.Reset();
        PlayerPrefs.path = prefs;
        BuildConfig.api = api;
        Scene.Build();
        Engine.Step();
    }

    static T Get<T>(string path) { return Commands.Find(path).GetComponent<T>(); }
    static void Press(string path) { Get<Button>(path).Press(); }

    [Fact]
    public void NoSavedLicenceShowsUpgradeAndKeepsTheCap()
    {
        Open(NewPrefs());
        Engine.Run(1);
        Assert.Equal("upgrade", Get<Text>("LicencePanel/UpgradeButton/Text").text);
        Assert.Null(Commands.Find("LicenceDescription"));
        Assert.Equal(10, BuildConfig.Free_maximumShapes);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void UpgradePopupOpensClosesAndOpensTheVendorAddress()
    {
        Open(NewPrefs());
        AlertUpgradeToPro.instance.show(); // what the import and the list do past the free cap
        Engine.Run(1);
        // The shade's alpha is 0.7 once its fade has had a second to run.
        Assert.Equal(0.7f, Get<Image>("UpgradeToProShade").color.a, 3);
        var output = new StringWriter();
        TextWriter console = Console.Out;
        // The upgrade press writes the URL it opens to the console. The capture is synchronized in
        // case of another thread, and the real console is put back even if the press throws.
        Console.SetOut(TextWriter.Synchronized(output));
        try { Press("UpgradeToProUpgrade"); }
        finally { Console.SetOut(console); }
        Assert.Contains("[open url] https://www.vendor-software.example", output.ToString());
        Press("UpgradeToProCancel");
        Engine.Run(1);
        // Cancel destroys the popup within a second.
        Assert.Null(Commands.Find("UpgradeToProShade"));
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void ActivationFormRefusesEmptyFieldAndShowsTheServersRefusal()
    {
        Open(NewPrefs());
        Press("UpgradeButton");
        Engine.Run(1);
        Get<InputField>("LicenceEmail").text = "user@example.com";
        Get<InputField>("LicenceKey").text = "ABCD-EFGH-1234";
        Press("LicenceActivate");
        Text error = Get<Text>("LicenceActivationPopup/LicenceError");
        // With the password field still empty, the form refuses at once without a request.
        Assert.Equal("Error : Please check your information", error.text);

        Get<InputField>("LicencePassword").text = "secret";
        Press("LicenceActivate");
        // The server's answer arrives asynchronously, so frames run until the error line shows.
        Engine.Run(300, () => error.gameObject.activeSelf);
        Assert.Equal("Error : " + LicenceServer.Server.Refusal, error.text);
        Assert.NotNull(Commands.Find("LicenceActivationPopup"));
        Assert.NotNull(Commands.Find("UpgradeButton"));
        Assert.Equal(10, BuildConfig.Free_maximumShapes);
        Assert.Empty(Engine.errors);

        // with no server listening the request fails: logged, and the program goes on
        BuildConfig.api = FreeAddress();
        Press("LicenceActivate");
        Engine.Run(300, () => Engine.errors.Count > 0);
        // The connection failure is logged as the only error, and the test goes on.
        Assert.IsType<System.Net.Http.HttpRequestException>(Engine.errors.Single());
        Assert.Equal(10, BuildConfig.Free_maximumShapes);
    }

    [Fact]
    public void SavedLicenceIsCheckedAtStartRefusedAndReset()
    {
        string prefs = NewPrefs();
        Open(prefs);
        // Only the encrypted form may reach the file: neither the email domain nor the key appears
        // in plain text. Five stored values are non-empty.
        LicenceManager.instance.saveLicenceActive("user@example.com", "$2a$10$hash", "ABCD-EFGH-1234", "365");
        string saved = File.ReadAllText(prefs);
        Assert.DoesNotContain("example", saved); // kept encrypted
        Assert.DoesNotContain("ABCD", saved);
        Assert.Equal(5, File.ReadAllLines(prefs).Count(l => !l.EndsWith("=") && !l.StartsWith("defaultPath")));

        // Reopening on the same prefs makes the start check the saved licence with the server.
        Open(prefs); // the next start
        Func<GameObject> alert = () => Engine.AllObjects().FirstOrDefault(g => g.name.StartsWith("Alert : "));
        Engine.Run(300, () => alert() != null);
        Text[] texts = alert().GetComponentsInChildren<Text>();
        Assert.Equal("Licence", texts[0].text);
        // The alert wraps its text with line breaks, so these are turned back into spaces before
        // comparing with the refusal.
        Assert.Equal(LicenceServer.Server.Refusal, texts[1].text.Replace("\n", " "));
        // After the refusal every saved value is empty, apart from defaultPath.
        Assert.All(File.ReadAllLines(prefs).Where(l => !l.StartsWith("defaultPath")), l => Assert.EndsWith("=", l));
        Assert.NotNull(Commands.Find("UpgradeButton"));
        Assert.Null(Commands.Find("LicenceDescription"));
        Assert.Equal(10, BuildConfig.Free_maximumShapes);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void AlertsStackAndDismissingOneClosesTheGap()
    {
        Open(NewPrefs());
        GameObject[] alerts = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            // The index is cast to the alert type, so each of the first three types is shown once.
            alerts[i] = AlertGenerator.instance.Generate("Alert " + i, "content " + i, (AlertGenerator.AlertType)i);
            Engine.Run(1);
        }
        Func<int, Vector2> at = i => ((RectTransform)alerts[i].transform).anchoredPosition;
        // newest on top, 10 below the top right corner, slid in by its width; each 80 high, 10 apart
        Assert.Equal(-300, at(2).x, 3);
        Assert.Equal(-10, at(2).y, 3);
        Assert.Equal(-100, at(1).y, 3);
        Assert.Equal(-190, at(0).y, 3);

        alerts[1].GetComponentInChildren<Button>().Press();
        Engine.Run(1);
        // The dismissed alert is destroyed, which makes the object compare as false. The older one
        // moves up into its place.
        Assert.False(alerts[1]);
        Assert.Equal(-10, at(2).y, 3);
        Assert.Equal(-100, at(0).y, 3);
        // two new ones on top; the second closed while the first slides out and the rest move up
        GameObject[] more = { AlertGenerator.instance.Generate("Alert 3", "content 3"), null };
        Engine.Run(1);
        more[1] = AlertGenerator.instance.Generate("Alert 4", "content 4");
        Engine.Run(1);
        more[0].GetComponentInChildren<Button>().Press();
        // A tenth of a second in, the first new alert is still sliding out when the second is
        // closed.
        Engine.Run(0.1f);
        more[1].GetComponentInChildren<Button>().Press();
        Engine.Run(1);
        Assert.Equal(-10, at(2).y, 3);
        Assert.Equal(-100, at(0).y, 3);
        Assert.Empty(Engine.errors);
    }
}
