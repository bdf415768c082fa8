// Stands in for the Java side of the game's Android plug-ins (the device can't be had here): one
// class per Java class, under its Java name. Answers reach the game as UnitySendMessage does.
using System;
using System.Diagnostics;
using UnityEngine;

namespace com.example.game
{
    /// <summary>
    /// The plug-in entry class that PluginManager looks up as "&lt;ProductIdentifier&gt;.AndroidPlugin".
    /// </summary>
    public class AndroidPlugin
    {
        public static LicenseForwarder LicenseForwarder = new LicenseForwarder();
        public static NativeToolsPlugin NativeToolsPlugin = new NativeToolsPlugin();
        public static WebViewPlugin WebViewPlugin = new WebViewPlugin();
    }

    public static class UnityPlayer
    {
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            GameObject receiver = GameObject.Find(gameObjectName);
            if (receiver == null)
                Console.WriteLine("UnitySendMessage: no GameObject '" + gameObjectName + "'");
            else
                receiver.SendMessage(methodName, message);
        }
    }

    /// <summary>
    /// Forwards to the licensing service. It holds no signing key, so it answers every check with a
    /// refusal that carries no signature.
    /// </summary>
    public class LicenseForwarder
    {
        private const string Receiver = "LicensePluginManager";
        private const string VersionCode = "1";
        private string packageName;

        public void Init(string packageName)
        {
            this.packageName = packageName;
            UnityPlayer.UnitySendMessage(Receiver, "Callback", "init;" + VersionCode);
        }

        public void CheckLicense(string nonce)
        {
            string signedData = string.Join("|", "1", nonce, packageName, VersionCode, "device-user", DateTime.UtcNow.Ticks);
            UnityPlayer.UnitySendMessage(Receiver, "Callback", "data;1;" + signedData + ";");
        }
    }

    /// <summary>
    /// Memory figures of this process.
    /// </summary>
    public class NativeToolsPlugin
    {
        public string GetMemoryInfo()
        {
            Process process = Process.GetCurrentProcess();
            return "working set " + process.WorkingSet64 / 1024 + " kB, private " + process.PrivateMemorySize64 / 1024 + " kB, managed heap " + GC.GetTotalMemory(false) / 1024 + " kB";
        }

        public string GetTotalMemoryConsumption()
        {
            return (Process.GetCurrentProcess().WorkingSet64 / 1024).ToString();
        }
    }

    /// <summary>
    /// Shows a page; with no screen here the page is closed again at once.
    /// </summary>
    public class WebViewPlugin
    {
        private const string Receiver = "WebViewPluginManager";

        public void Open(string url)
        {
            Console.WriteLine("WebViewPlugin: showing " + url);
            UnityPlayer.UnitySendMessage(Receiver, "Callback", "close");
        }
    }
}
