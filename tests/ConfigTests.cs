/*
 * Checks how ConfigApp and ConfigProject find their sections: an editor reads a folder of XML
 * files, a player reads bundle resources and signed files, a web player reads signed sections from
 * arguments. The last test queries the loaded section types for bundles, scenes, deploy types,
 * devices, quality levels and package templates.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using b;
using D;
using Support;
using UnityEngine;
using Xunit;

public class ConfigTests : Scene
{
    /// <summary>
    /// These helpers build the smallest XML of one section each; the root element decides the
    /// section type.
    /// </summary>
    private static string PackagesXml(string product)
    {
        return "<AppSectionPackages><Packages><Package TemplateId=\"main\" ProductIdentifier=\"" + product + "\" /></Packages></AppSectionPackages>";
    }

    private static string Application(string package)
    {
        return "<ProjectSectionApplication><BsSelectedPackage>" + package + "</BsSelectedPackage></ProjectSectionApplication>";
    }

    private static string Dependencies(string name)
    {
        return "<AppSectionDependencies><Dependencies><Dependency>" + name + "</Dependency></Dependencies></AppSectionDependencies>";
    }

    [Fact]
    public void EditorReadsEverySectionFileOfItsFolderOnce()
    {
        UnityEngine.Application.isEditor = true;
        Write("Assets/AppConfig/Packages.xml", PackagesXml("first"));
        // A subfolder and an upper-case extension are still read, so the folder is searched
        // through with any case of ".xml".
        Write("Assets/AppConfig/sub/Deps.XML", Dependencies("d"));
        // An unreadable file is logged and its section stays absent while the other files still
        // load.
        Write("Assets/AppConfig/broken.xml", "<AppSectionBundles>");
        ConfigApp.Load();
        Assert.True(ConfigManager.This.IsLoaded<ConfigApp>());
        Assert.Equal("d", ConfigApp.Get<XmlAppSectionDependencies>().Dependencies[0]);
        Assert.False(ConfigApp.HasSection<XmlAppSectionBundles>());
        Assert.Contains("could not read Assets/AppConfig/broken.xml", Logged);

        // Load reads the folder once, so the changed file is seen only after ForceLoad.
        Write("Assets/AppConfig/Packages.xml", PackagesXml("second"));
        ConfigApp.Load();
        Assert.Equal("first", ConfigApp.Get<XmlAppSectionPackages>().Packages[0].ProductIdentifier);
        ConfigApp.ForceLoad();
        Assert.Equal("second", ConfigApp.Get<XmlAppSectionPackages>().Packages[0].ProductIdentifier);
        // Outside the editor ForceLoad only logs that reloading is not supported.
        UnityEngine.Application.isEditor = false;
        ConfigApp.ForceLoad();
        Assert.Contains("reloading of config files not supported", Logged);
    }

    [Fact]
    public void MissingEditorFolderAssertsOnlyWithLogErrors()
    {
        UnityEngine.Application.isEditor = true;
        // The missing folder is reported only when the second argument asks for errors, and either
        // way no section is loaded.
        ConfigApp.LoadFromFileSystem("Missing", false);
        Assert.DoesNotContain("Path does not exist", Logged);
        ConfigApp.LoadFromFileSystem("Missing", true);
        Assert.Contains("Path does not exist", Logged);
        Assert.False(ConfigApp.HasSection<XmlAppSectionPackages>());
    }

    [Fact]
    public void ProjectOptionsAreSavedInTheEditorOnly()
    {
        UnityEngine.Application.isEditor = true;
        // With nothing loaded, Get still returns a section, with its fields unset.
        XmlProjectSectionApplication section = ConfigProject.Get<XmlProjectSectionApplication>();
        Assert.Null(section.BsSelectedPackage);
        section.BsSelectedPackage = "x.apk";
        ConfigProject.Save(section);
        // Save writes one file in ProjectOptions, named after the section's root element.
        Assert.Equal(new[] { Path.Combine("ProjectOptions", "ProjectSectionApplication.xml") }, Directory.GetFiles("ProjectOptions"));
        Assert.Contains("x.apk", File.ReadAllText("ProjectOptions/ProjectSectionApplication.xml"));

        // Bytes that are not XML are skipped and the valid section still loads.
        ConfigProject.LoadFromArray(new[] { Encoding.UTF8.GetBytes(Application("y.apk")), Encoding.UTF8.GetBytes("not xml") });
        Assert.Equal("y.apk", ConfigProject.Get<XmlProjectSectionApplication>().BsSelectedPackage);
        UnityEngine.Application.isEditor = false;
        // Outside the editor Save writes nothing, so the folder keeps its single file.
        ConfigProject.Save(new XmlAppSectionDependencies());
        Assert.Single(Directory.GetFiles("ProjectOptions"));
    }

    [Fact]
    public void PlayerReadsBundleResourcesAndSignedSections()
    {
        // A fresh RSA key per run; the verifier gets only its exponent and modulus.
        RSAParameters key = RSA.Create(1024).ExportParameters(true);
        ConfigManager.SignatureKey = new SignatureVerifier(new KeyBlob(key.Exponent), new KeyBlob(key.Modulus), false);
        Add<bR>("Game");
        Write("Assets/AppConfig/Packages.xml", PackagesXml("bundle"));
        // The list names three resources under Assets/Resources and one outside it; the outside
        // one is logged as an invalid path.
        Write("Assets/Resources/__CONFIG_PROJECT__.xml", "<AssetBundleContent><Names><Name>Assets/Resources/P/A.xml</Name><Name>Assets/Resources/P/B.xml</Name><Name>Assets/Resources/P/C.xml</Name><Name>Other/D.xml</Name></Names></AssetBundleContent>");
        Write("Assets/Resources/P/A.xml", Application("first"));
        Write("Assets/Resources/P/B.xml", Application("second"));
        Write("Assets/Resources/P/C.xml", Dependencies("resource"));
        Write("ProjectOptions/deps.xml.signed", Sign(Dependencies("signed"), key));
        // Editing the text after signing breaks the signature, so this file is refused with a log
        // and its section is not taken.
        Write("ProjectOptions/app.xml.signed", Sign(Application("evil"), key).Replace("evil", "evel"));

        ConfigApp.Load();
        Assert.Equal("bundle", ConfigApp.Get<XmlAppSectionPackages>().Packages[0].ProductIdentifier);
        // A and B both hold the application section and the first listed, A, is the one kept.
        Assert.Equal("first", ConfigProject.Get<XmlProjectSectionApplication>().BsSelectedPackage);
        Assert.Equal("signed", ConfigProject.Get<XmlAppSectionDependencies>().Dependencies[0]);
        Assert.Contains("could not load xml ProjectOptions/app.xml.signed: invalid signature", Logged);
        Assert.Contains("invalid path Other/D.xml", Logged);

        // In a web player with no loaded config, a section is read from an argument of the form
        // "Name=signed XML".
        ResetConfig();
        UnityEngine.Application.isWebPlayer = true;
        PlatformHelper.Arguments = new[] { "AppSectionDependencies=" + Sign(Dependencies("argument"), key) };
        Assert.Equal("argument", ConfigProject.Get<XmlAppSectionDependencies>().Dependencies[0]);
    }

    [Fact]
    public void XmlAppQueriesOnLoadedSections()
    {
        string bundles = "<AppSectionBundles><Bundles><AssetBundle Id=\"A\"><Platforms><Platform>WebPlayer</Platform></Platforms></AssetBundle><SceneBundle Id=\"S\"><Scenes><Scene>Scenes/Level1</Scene><Scene Id=\"x\">Scenes/Other</Scene><Scene Id=\"y\" /></Scenes></SceneBundle></Bundles></AppSectionBundles>";
        ConfigManager.This.LoadFromArray<ConfigApp>(new[] { Encoding.UTF8.GetBytes(bundles) });
        XmlAppSectionBundles section = ConfigApp.Get<XmlAppSectionBundles>();
        // A bundle restricted to WebPlayer is not found for Android.
        Assert.Null(section.GetBundle(MagicBuildTarget.Android, "A"));
        Assert.Equal("A", section.GetBundle(MagicBuildTarget.WebPlayer, "A").Id);
        XmlAppSceneBundle scenes = (XmlAppSceneBundle)new XmlAppBundleImport { Id = "S" }.GetBundle(MagicBuildTarget.Android);
        // A scene without an Id is found by its path and takes the path's last part as its
        // resource id; one with only an Id uses that as its id.
        Assert.Equal("Level1", scenes.GetSceneImport("Scenes/Level1").GetResourceId());
        Assert.Equal("Scenes/Other", scenes.GetSceneImport("x").GetResourcePath());
        Assert.Equal("y", scenes.GetSceneImport("y").GetResourceId());

        // An unset deploy type is ONDEMAND for the streamed web player and PRECACHED elsewhere,
        // and a set type wins on every platform.
        Assert.Equal(XmlAppBundleImport.DeployType.ONDEMAND, new XmlAppBundleImport().GetDeployType(MagicBuildTarget.WebPlayerStreamed));
        Assert.Equal(XmlAppBundleImport.DeployType.PRECACHED, new XmlAppBundleImport().GetDeployType(MagicBuildTarget.Android));
        Assert.Equal(XmlAppBundleImport.DeployType.PRECACHED, new XmlAppBundleImport { Type = XmlAppBundleImport.DeployType.PRECACHED }.GetDeployType(MagicBuildTarget.WebPlayer));

        XmlAppSectionDeviceHardware hardware = (XmlAppSectionDeviceHardware)XmlTools.LoadXmlFromString("<AppSectionDeviceHardware><Devices><Device Model=\"Nexus\" Diagonal=\"7\" /></Devices></AppSectionDeviceHardware>", null, true, null);
        // Device models match whatever their case.
        Assert.Equal(7f, hardware.GetDevice("NEXUS").Diagonal);
        Assert.Null(hardware.GetDevice("other"));

        XmlAppSectionDeviceQuality quality = (XmlAppSectionDeviceQuality)XmlTools.LoadXmlFromString(
            "<AppSectionDeviceQuality><Devices><Device Model=\"Tab\"><Quality Level=\"5\" /></Device></Devices><Specs>" +
            "<Spec Cpu=\"arm\" Width=\"1280\" Height=\"720\"><Quality Level=\"1\" /></Spec>" +
            "<Spec CpuFreq=\"1000\"><Quality Level=\"2\" /></Spec>" +
            "<Spec Cpu=\"arm\" Width=\"10\" Height=\"10\"><Quality Level=\"3\" /></Spec></Specs></AppSectionDeviceQuality>", null, true, null);
        Assert.Equal(5, quality.GetQualityByDevice("tab").Level);
        // A quality without FpsLimit reports -1.
        Assert.Equal(-1, quality.GetQualityByDevice("tab").FpsLimit);
        // Arm at 1920x1080 passes the first spec's 1280x720; at 640x480, 1500 passes CpuFreq 1000
        // and takes the second, 1000 does not and falls to the small third spec, and x86 at 900
        // passes none.
        Assert.Equal(1, quality.GetQualityBySpecs("arm", 0, 1920, 1080).Level);
        Assert.Equal(2, quality.GetQualityBySpecs("arm", 1500, 640, 480).Level);
        Assert.Equal(3, quality.GetQualityBySpecs("arm", 1000, 640, 480).Level);
        Assert.Null(quality.GetQualityBySpecs("x86", 900, 640, 480));

        XmlAppSectionPackages packages = (XmlAppSectionPackages)XmlTools.LoadXmlFromString("<AppSectionPackages><Packages><Package TemplateId=\"base\" ProductIdentifier=\"p\"><Platforms><Platform>Android</Platform></Platforms></Package></Packages></AppSectionPackages>", null, true, null);
        // Template "base" matches the package name with or without ".apk", but not "base.x.apk",
        // and only on its listed platform.
        Assert.Equal("p", packages.GetPackageTemplate(MagicBuildTarget.Android, "base.apk").ProductIdentifier);
        Assert.Equal("p", packages.GetPackageTemplate(MagicBuildTarget.Android, "base").ProductIdentifier);
        Assert.Null(packages.GetPackageTemplate(MagicBuildTarget.Android, "base.x.apk"));
        Assert.Null(packages.GetPackageTemplate(MagicBuildTarget.WebPlayer, "base.apk"));
    }
}
