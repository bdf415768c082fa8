/*
 * Checks three plug-in managers. The licence manager is driven by "Callback" messages carrying
 * semicolon-separated answers, ending in an error, a retry that reports not licensed, or a
 * timeout. The native tools report memory and prefix log lines under MemoryLogging, and the web
 * view opens a page and answers "close".
 */
using System;
using System.Collections.Generic;
using System.Text;
using D;
using Support;
using UnityEngine;
using Xunit;

public class PluginTests : Scene
{
    /// <summary>
    /// A placeholder public key: an RSA key header, a modulus of 0xFF bytes and exponent 65537.
    /// </summary>
    private static readonly string Key = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA" + new string('/', 341) + "wIDAQAB";

    /// <summary>
    /// Collects the Licensed flag of every licence notification, in order.
    /// </summary>
    private readonly List<bool> notifications = new List<bool>();

    private class Listener : State
    {
        public List<bool> Received;

        public override void OnEvent(object notification, ref bool handled)
        {
            LicensePluginManager.LicenseNotification licence = notification as LicensePluginManager.LicenseNotification;
            if (licence != null)
                Received.Add(licence.Licensed);
        }
    }

    /// <summary>
    /// The listener is added before the manager, so no notification is missed.
    /// </summary>
    private LicensePluginManager Licence(string product)
    {
        Packages(product);
        Add<Listener>("Listener").Received = notifications;
        return Add<LicensePluginManager>("LicensePluginManager");
    }

    [Fact]
    public void LicenceCheckIsRefused()
    {
        // With the package's own product name the plug-in class is found and the check runs, but
        // the key is refused: the check finishes with an error and no notification.
        LicensePluginManager licence = Licence("com.example.game");
        licence.Initialize("com.example.game", Key, "salt");
        Assert.Contains("got init callback, performing license check", Logged);
        Assert.Equal(new[] { "error", "invalidpublickey" }, licence.ReturnParams);
        Assert.True(licence.IsFinished());
        Assert.Empty(notifications);
    }

    [Theory]
    [InlineData("data;4;x;y")]
    [InlineData("data;5;x;y")]
    [InlineData("data;257;x;y")]
    [InlineData("error")]
    public void ServerErrorsAreRetriesThatEndNotLicensed(string answer)
    {
        // Here the plug-in class is not found, so the answers are sent by hand as "Callback"
        // messages.
        LicensePluginManager licence = Licence("com.example.missing");
        licence.Initialize("com.example.game", Key, "salt");
        Assert.Contains("PluginManager: failed to find java class 'com.example.missing.AndroidPlugin'", Logged);
        licence.gameObject.SendMessage("Callback", "init;1");
        // Data codes 4, 5 and 257 and a bare "error" are each retries that end in a single
        // not-licensed notification.
        licence.gameObject.SendMessage("Callback", answer);
        Assert.Equal(new[] { false }, notifications);
    }

    [Theory]
    [InlineData("data;258;x;y", "invalidpackagename")]
    [InlineData("data;259;x;y", "nonmatchinguid")]
    [InlineData("data;3;x;y", "notmarketmanaged")]
    public void LicenceErrorsAreReported(string answer, string error)
    {
        LicensePluginManager licence = Licence("com.example.missing");
        licence.Initialize("com.example.game", Key, "salt");
        // These codes end the check with a named error and no notification.
        licence.gameObject.SendMessage("Callback", answer);
        Assert.Equal(new[] { "error", error }, licence.ReturnParams);
        Assert.Empty(notifications);
    }

    [Fact]
    public void MissingAnswerTimesOutAsARetry()
    {
        LicensePluginManager licence = Licence("com.example.missing");
        licence.Initialize("com.example.game", Key, "salt");
        licence.gameObject.SendMessage("Callback", "init;1");
        // The answer is awaited 30 s after "init;1": at 29 s nothing happens, at 30 s a timeout
        // counts as a retry.
        Time.time += 29f;
        PlayerLoop.Frame();
        Assert.Empty(notifications);
        Time.time += 1f;
        PlayerLoop.Frame();
        Assert.Contains("license check timeout", Logged);
        Assert.Equal(new[] { false }, notifications);
    }

    [Fact]
    public void StoredRetriesAndTimestampAreReadThroughTheObfuscator()
    {
        PrefsObfuscator obfuscator = new PrefsObfuscator(Encoding.ASCII.GetBytes(Key));
        string timestamp = new DateTime(2026, 1, 2, 3, 4, 5).ToString();
        // Both values are stored encoded with the key and Base64, so the stored retry count does
        // not read as "7"; the manager must decode them to log "initializing 7".
        PlayerPrefs.SetString("licenseMaxRetries", Convert.ToBase64String(obfuscator.Obfuscate(Encoding.UTF8.GetBytes("7"), 0)));
        PlayerPrefs.SetString("licenseTimestamp", Convert.ToBase64String(obfuscator.Obfuscate(Encoding.UTF8.GetBytes(timestamp), 0)));
        Assert.NotEqual("7", Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("licenseMaxRetries"))));
        Licence("com.example.missing").Initialize("com.example.game", Key, "salt");
        Assert.Contains("initializing 7, " + timestamp + ", ", Logged);
    }

    [Fact]
    public void NativeToolsReportThisProcesssMemory()
    {
        Packages("com.example.game");
        NativeToolsPluginManager native = Add<NativeToolsPluginManager>("NativeToolsPluginManager");
        // HasResults returns memory text with the working set, and LogReturnParams a positive
        // number of kB.
        Assert.Contains("working set", native.HasResults());
        Assert.True(long.Parse(native.LogReturnParams()) > 0);

        // FrameUpdate reads MemoryLogging from the arguments: while it is there log lines get a
        // memory prefix, and once it is gone the prefix goes too.
        PlatformHelper.Arguments = new[] { "MemoryLogging" };
        native.FrameUpdate();
        PlatformHelper.LogInfo("with");
        Assert.Matches(@"INFO \[memory \d+\] with", Logged);
        PlatformHelper.Arguments = new string[0];
        native.FrameUpdate();
        PlatformHelper.LogInfo("without");
        Assert.Contains("INFO without", Logged);
    }

    [Fact]
    public void MemoryLoggingWritesTheReportersOwnLines()
    {
        Packages("com.example.missing");
        PlatformHelper.Arguments = new[] { "MemoryLogging" };
        // Without the plug-in class the error is logged and the prefix holds no number.
        Add<NativeToolsPluginManager>("NativeToolsPluginManager").FrameUpdate();
        PlatformHelper.LogInfo("goes on");
        Assert.Contains("ERROR PluginManager: failed to find java class 'com.example.missing.AndroidPlugin'", Logged);
        Assert.Contains("INFO [memory ] goes on", Logged);
    }

    [Fact]
    public void WebViewOpensAndAnswersClose()
    {
        Application.isEditor = true;
        WebViewPluginManager web = Add<WebViewPluginManager>("WebViewPluginManager");
        // In the editor Open goes to Application.OpenURL and "close" comes only with the next
        // frame.
        web.CallPlugin("Open", "https://example.com/");
        Assert.Contains("Application.OpenURL: https://example.com/", Logged);
        Assert.Null(web.ReturnParams);
        PlayerLoop.Frame();
        Assert.Equal(new[] { "close" }, web.ReturnParams);
        Assert.True(web.IsFinished());

        Application.isEditor = false;
        Packages("com.example.game");
        // In a player the plug-in shows the page and answers "close" at once, without a frame.
        web.CallPlugin("Open", "https://example.com/");
        Assert.Contains("WebViewPlugin: showing https://example.com/", Logged);
        Assert.Equal(new[] { "close" }, web.ReturnParams);
    }
}
