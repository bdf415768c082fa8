// The start: plays the Unity host for the game's scripts. It builds a scene, loads the config, and
// runs the ads, the DIGA data, the licence check and the plug-ins. A player run by default;
// "editor" runs it as the editor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ads;
using b;
using E;
using e;
using GameServer;
using Magic;
using Support;
using UnityEngine;

/// <summary>
/// Routes the scripts' setup through settings, scene objects, config, ad layout, exposure counting,
/// the DIGA send and the plug-ins, printing a "==" line after each stage.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Relative paths read below, starting with settings.txt, resolve against the current
        // directory, so it is pinned to the binary's folder whatever directory the run was started
        // from.
        Environment.CurrentDirectory = AppContext.BaseDirectory;
        bool editor = args.Contains("editor");
        Application.isEditor = editor;
        // Lines of settings.txt that are empty or start with '#' are dropped, and the command-line
        // arguments follow the file's lines, so the scripts see both as one list.
        PlatformHelper.Arguments = File.ReadAllLines("settings.txt").Where(l => l.Length > 0 && !l.StartsWith("#")).Concat(args).ToArray();
        // Only entries holding '=' become settings, keyed by the text before the first '=' and
        // valued by the rest, so "a=b=c" gives key "a" and value "b=c"; ToDictionary throws if one
        // key appears twice, for instance once in the file and once on the command line.
        Dictionary<string, string> settings = PlatformHelper.Arguments.Where(l => l.Contains('=')).ToDictionary(l => l.Remove(l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        Step((editor ? "editor" : "player") + " run, settings on: " + string.Join(" ", PlatformHelper.Arguments.Where(l => !l.Contains('='))));

        Server server = new Server();
        GameObject game = new GameObject("Game");
        game.AddComponent<bR>();
        dJ network = game.AddComponent<dJ>();
        network.Connection = new Connection(server);
        // Indexing throws KeyNotFoundException when neither settings.txt nor the arguments give
        // Edition; the player branch below needs PackageName, LicensePublicKey and LicenseSalt in
        // the same way.
        network.Vy.Id = settings["Edition"];
        Eq profiles = game.AddComponent<Eq>();
        game.AddComponent<ee>();
        game.AddComponent<Fx>();
        GameObject board = new GameObject("Board");
        board.transform.parent = new GameObject("Stadium").transform;
        Slot("BannerLeft", board);
        Slot("BannerRight", board);
        Slot("Hud", null);
        AdManager ads = new GameObject("Ads").AddComponent<AdManager>();
        LicensePluginManager license = new GameObject("LicensePluginManager").AddComponent<LicensePluginManager>();
        NativeToolsPluginManager native = new GameObject("NativeToolsPluginManager").AddComponent<NativeToolsPluginManager>();
        WebViewPluginManager web = new GameObject("WebViewPluginManager").AddComponent<WebViewPluginManager>();
        profiles.A("Player");
        Step("profile " + Eq.a("Player") + ": DIGA entries " + string.Join(", ", profiles.b().Diga.Select(x => x.BannerId + " " + string.Join(" ", x.Seconds.Select(s => s.ToString("0.000"))))));

        // The app config has to be loaded before its sections are queried on the next line.
        ConfigApp.Load();
        Step("app config: bundles " + string.Join(", ", ConfigApp.Get<XmlAppSectionBundles>().Bundles.Select(x => x.Id)) + "; package template main -> " + ConfigApp.Get<XmlAppSectionPackages>().GetPackageTemplate(PlatformHelper.GetPlatform(), "main.apk").ProductIdentifier);
        // Project options are written only in the editor; the config tests show Save writing
        // nothing in a player run.
        if (editor)
        {
            XmlProjectSectionApplication options = ConfigProject.Get<XmlProjectSectionApplication>();
            options.BsSelectedPackage = "main.apk";
            ConfigProject.Save(options);
            Step("project options saved: " + string.Join(", ", Directory.GetFiles(ConfigProject.ProjectOptionsPath)));
        }
        Step("project config: selected package " + ConfigProject.Get<XmlProjectSectionApplication>().BsSelectedPackage);

        // Slots stay disabled and untextured until this notification is sent; afterwards those
        // found in the layout carry an id and an ad group, which the loop below prints.
        ControlNode.SendNotification(new bq(), true);
        // Slots of removable groups go to InactiveSlots instead of Slots, so both lists are walked
        // and the inactive ones are marked.
        foreach (AdSlotBase slot in ads.Slots.Concat(ads.InactiveSlots))
        {
            Material material = slot.renderer.sharedMaterial;
            Step("slot " + slot.name + ": id " + slot.Id + ", group " + slot.AdGroup.Name + ", banner " + slot.AdGroup.BannerId + ", shown " + slot.renderer.enabled + ", texture " + (material.mainTexture ? material.mainTexture.name : "none") + (ads.InactiveSlots.Contains(slot) ? " (inactive)" : string.Empty));
        }

        // As the tests show, the first frame after layout only measures each slot's visible area,
        // so of these five frames four are counted, about 0.133 s in all.
        Frames(5);
        foreach (AdSlotBase slot in ads.Slots)
        {
            Step("after 5 frames, " + slot.name + ": area " + slot.VisibleArea + ", seconds per bucket " + string.Join(" ", slot.Exposure.Select(s => s.ToString("0.000"))));
        }

        // The server takes the send only on a later frame, which is why one frame runs before its
        // tallies are read.
        ads.SendDigaData();
        Frames(1);
        // The server keeps seconds per player name, then per banner id, five buckets each.
        foreach (KeyValuePair<string, Dictionary<int, float[]>> player in server.Exposure)
        {
            foreach (KeyValuePair<int, float[]> banner in player.Value)
                Step("server took for " + player.Key + ", banner " + banner.Key + ": " + string.Join(" ", banner.Value.Select(s => s.ToString("0.000"))));
        }
        // DigaTests show an accepted send emptying the store and a refused one keeping its
        // entries.
        Step("stored DIGA entries after the send: " + ads.GetStore().a().Entries.Count);

        if (!editor)
        {
            license.Initialize(settings["PackageName"], settings["LicensePublicKey"], settings["LicenseSalt"]);
            Step("licence: " + (license.ReturnParams == null ? "no answer" : string.Join(";", license.ReturnParams)) + ", finished " + license.IsFinished());
        }

        // Both calls return a string or null, and null prints as "none".
        Step("native tools: memory info " + (native.HasResults() ?? "none") + "; total kB " + (native.LogReturnParams() ?? "none"));
        Frames(1);
        PlatformHelper.LogInfo(LogCat.PLUGINS, "a log line after the native tools' frame");

        // In the editor the web view's "close" answer arrives only after a frame, so one frame
        // runs before ReturnParams is read.
        web.CallPlugin("Open", "https://example.com/news");
        Frames(1);
        Step("web view: " + string.Join(";", web.ReturnParams));
    }

    private static void Step(string text)
    {
        Console.WriteLine("== " + text);
    }

    /// <summary>
    /// Makes a disabled ad slot of scene "Arena" for the layout to find by name; a null parent
    /// leaves the object at the root.
    /// </summary>
    private static void Slot(string name, GameObject parent)
    {
        GameObject gameObject = new GameObject(name);
        if (parent != null)
            gameObject.transform.parent = parent.transform;
        // Each slot needs a Renderer with its own Material, because the ad code switches the
        // renderer on or off and puts the texture on its sharedMaterial.
        gameObject.AddComponent<Renderer>().sharedMaterial = new Material();
        AdSlot slot = gameObject.AddComponent<AdSlot>();
        slot.SceneName = "Arena";
        // The layout enables the slot; one missing from the layout or with a bad rectangle count
        // stays off.
        slot.enabled = false;
    }

    /// <summary>
    /// Frames of Unity's player loop at 30 frames a second.
    /// </summary>
    private static void Frames(int count)
    {
        // A fixed step of 1/30 s makes every counted frame add about 0.033 s of exposure.
        Time.deltaTime = 1f / 30f;
        for (int i = 0; i < count; i++)
            PlayerLoop.Frame();
    }
}
