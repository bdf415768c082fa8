using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Ads;
using b;
using E;
using GameServer;
using Magic;
using Magic.Game.Common.Profile;
using Support;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs in an empty scene, in a folder of its own, as a player, with no settings on, and
/// with what the game logs in Log.
/// </summary>
public abstract class Scene : IDisposable
{
    protected readonly StringWriter Log = new StringWriter();
    protected readonly Server Server = new Server();
    /// <summary>
    /// Kept so Dispose can give the real console back after Log has taken it.
    /// </summary>
    private readonly TextWriter console = Console.Out;

    protected Scene()
    {
        Clear();
        ResetConfig();
        // Relative paths, such as the track files that Layout writes, land in this test's own new
        // folder.
        Environment.CurrentDirectory = Directory.CreateTempSubdirectory().FullName;
        Application.isEditor = Application.isWebPlayer = false;
        PlatformHelper.Arguments = new string[0];
        PlatformHelper.MemoryReportCallback = null;
        Time.time = 0f;
        // Each PlayerLoop.Frame adds 0.1 to Time.time, so ten frames come to about one second.
        Time.deltaTime = 0.1f;
        Console.SetOut(Log);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Clear();
    }

    protected string Logged
    {
        get { return Log.ToString(); }
    }

    protected static void ResetConfig()
    {
        // GetField returns null if the field is renamed, and SetValue then throws.
        typeof(ConfigManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    private static void Clear()
    {
        // FindObjectsOfType returns a new array, so Destroy can remove objects from the live list
        // during this loop.
        foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Object)))
            UnityEngine.Object.Destroy(o);
        // Only these two keys are removed; any other PlayerPrefs value carries over to the next
        // test.
        PlayerPrefs.DeleteKey("licenseMaxRetries");
        PlayerPrefs.DeleteKey("licenseTimestamp");
    }

    protected static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    protected static T Add<T>(string name) where T : Component, new()
    {
        return new GameObject(name).AddComponent<T>();
    }

    /// <summary>
    /// The game's States, with the connection to the server stand-in and edition "e2", then the
    /// AdManager.
    /// </summary>
    protected AdManager Game(XmlProfile profile = null)
    {
        GameObject game = new GameObject("Game");
        // AddComponent sends OnEnable at once, so each component's OnEnable runs before the later
        // ones exist, and before the Connection, Vy.Id and Profile below are set.
        game.AddComponent<bR>();
        dJ network = game.AddComponent<dJ>();
        network.Connection = new Connection(Server);
        network.Vy.Id = "e2";
        game.AddComponent<Eq>().Profile = profile;
        game.AddComponent<ee>();
        game.AddComponent<Fx>();
        return Add<AdManager>("Ads");
    }

    /// <summary>
    /// A disabled AdSlot with a renderer, named for scene S.
    /// </summary>
    protected static AdSlot Slot(string name, GameObject parent = null)
    {
        GameObject gameObject = new GameObject(name);
        if (parent != null)
            gameObject.transform.parent = parent.transform;
        gameObject.AddComponent<Renderer>().sharedMaterial = new Material();
        // The renderer is added first so it is there when the slot's OnEnable runs; SceneName is
        // set after that, and the disable then sends OnDisable.
        AdSlot slot = gameObject.AddComponent<AdSlot>();
        slot.SceneName = "S";
        slot.enabled = false;
        return slot;
    }

    protected static XmlAdGroup Group(int id, bool removeable, params XmlAdSlot[] slots)
    {
        return new XmlAdGroup
        {
            Id = id, Name = "G" + id, Removeable = removeable, Slots = slots.ToList(),
            Editions = new List<string> { "e1", "e2" },
            Textures = new List<string> { "T/" + id + "a.png", "T/" + id + "b.png" }
        };
    }

    /// <summary>
    /// A slot laid out as one w by h rectangle.
    /// </summary>
    protected static XmlAdSlot Rect(string objectName, int id, float w, float h)
    {
        // Twelve floats make four x,y,z corners: (0,0,0), (w,0,0), (w,h,0) and (0,h,0).
        return new XmlAdSlot { ObjectName = objectName, Id = id, AdRects = new List<float> { 0, 0, 0, w, 0, 0, w, h, 0, 0, h, 0 } };
    }

    protected static void Layout(string scene, params XmlAdGroup[] groups)
    {
        XmlTools.SaveXml("Assets/Ads/Tracks/" + scene + ".xml", new XmlAdScene { Groups = groups.ToList() });
    }

    /// <summary>
    /// ConfigApp's package template "main" for the product, and ConfigProject's selected package.
    /// </summary>
    protected static void Packages(string product)
    {
        ConfigManager.This.LoadFromArray<ConfigApp>(new[] { Encoding.UTF8.GetBytes("<AppSectionPackages><Packages><Package TemplateId=\"main\" ProductIdentifier=\"" + product + "\"><Platforms><Platform>Android</Platform></Platforms></Package></Packages></AppSectionPackages>") });
        ConfigProject.LoadFromArray(new[] { Encoding.UTF8.GetBytes("<ProjectSectionApplication><BsSelectedPackage>main.apk</BsSelectedPackage></ProjectSectionApplication>") });
    }

    /// <summary>
    /// "&lt;hex&gt;x&lt;escaped xml&gt;": the header is hex(SHA1(xml)^d mod n).
    /// </summary>
    protected static string Sign(string xml, RSAParameters key)
    {
        byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(xml));
        // The hash, exponent and modulus bytes are read as unsigned big-endian numbers, so this is
        // textbook RSA with no padding.
        BigInteger signature = BigInteger.ModPow(new BigInteger(hash, true, true), new BigInteger(key.D, true, true), new BigInteger(key.Modulus, true, true));
        // ToByteArray(true, true) gives the shortest big-endian form, so the hex can be shorter
        // than the modulus when its leading bytes are zero.
        return Convert.ToHexString(signature.ToByteArray(true, true)) + "x" + Uri.EscapeDataString(xml);
    }
}
