/*
 * Defines the XML shapes of the app configuration: bundles, dependencies, device hardware, quality
 * rules, packages, preprocessing, servers, Android settings and build constants. XmlTools picks a
 * class by its root element's XmlType name, and ConfigManager keeps those deriving from XmlSection
 * under ConfigApp. The lookup helpers return the first match in document order, or null when none
 * matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using C;
using Common;

// ================
// === BUNDLES ===
// ================

[XmlType("AppSectionBundles")]
public class XmlAppSectionBundles : XmlSection
{
    /// <summary>
    /// The element name picks the subclass: &lt;AssetBundle&gt; reads as XmlAppAssetBundle and
    /// &lt;SceneBundle&gt; as XmlAppSceneBundle.
    /// </summary>
    [XmlArray, XmlArrayItem(typeof(XmlAppAssetBundle), ElementName = "AssetBundle"), XmlArrayItem(typeof(XmlAppSceneBundle), ElementName = "SceneBundle")]
    public XmlAppBundle[] Bundles;

    /// <summary>
    /// Id must match exactly, case included, and the bundle must support buildTarget; OfType skips
    /// null entries, and the result is null when nothing matches.
    /// </summary>
    public XmlAppBundle GetBundle(MagicBuildTarget buildTarget, string bundleId)
    {
        return Bundles.OfType<XmlAppBundle>().Where(g => g.Id.Equals(bundleId) && g.IsPlatformSupported(buildTarget)).FirstOrDefault();
    }
}

/// <summary>
/// Holds the fields common to both bundle kinds; a bundle with no Platforms element counts as
/// supporting every target.
/// </summary>
public abstract class XmlAppBundle
{
    [XmlArray, XmlArrayItem("Platform")]
    public MagicBuildTarget[] Platforms;

    [XmlAttribute]
    public string Id;

    public List<XmlAppBundle> Dependents;

    [XmlAttribute("Dependency")]
    public string Dependency;

    public bool IsPlatformSupported(MagicBuildTarget buildTarget)
    {
        if (Platforms == null)
        {
            return true;
        }
        return BuildTargetExtensions.Contains(Platforms, buildTarget);
    }
}

[XmlType("SceneBundle")]
public class XmlAppSceneBundle : XmlAppBundle
{
    [XmlArray, XmlArrayItem(ElementName="Scene")]
    public XmlAppSceneImport[] Scenes;

    /// <summary>
    /// Matches through GetSceneId, so a scene written without an Id attribute is found by its
    /// resource path.
    /// </summary>
    public XmlAppSceneImport GetSceneImport(string sceneId)
    {
        return this.Scenes.Where<XmlAppSceneImport>(g => g.GetSceneId().Equals(sceneId)).FirstOrDefault<XmlAppSceneImport>();
    }
}

/// <summary>
/// The element text is ResourcePath and the Id attribute is SceneId, and each getter falls back to
/// the other field. Example: &lt;Scene&gt;Levels/Intro&lt;/Scene&gt; has scene id "Levels/Intro"
/// and resource id "Intro".
/// </summary>
public class XmlAppSceneImport
{
    [XmlText]
    public string ResourcePath;
    [XmlAttribute("Id")]
    public string SceneId;

    /// <summary>
    /// Takes the part after the last '/', or the whole path when there is none; with both fields
    /// null, LastIndexOf is called on null and throws.
    /// </summary>
    public string GetResourceId()
    {
        string resourcePath = this.GetResourcePath();
        int index = resourcePath.LastIndexOf('/');
        if (index < 0)
        {
            return resourcePath;
        }
        return resourcePath.Substring(index + 1);
    }

    public string GetResourcePath()
    {
        return (this.ResourcePath ?? this.SceneId);
    }

    public string GetSceneId()
    {
        return (this.SceneId ?? this.ResourcePath);
    }
}

[XmlType("AssetBundle")]
public class XmlAppAssetBundle : XmlAppBundle
{
    /// <summary>
    /// Written as &lt;Files&gt;&lt;Directory&gt;…&lt;/Directory&gt;&lt;/Files&gt;.
    /// </summary>
    [XmlArray("Files"), XmlArrayItem("Directory")]
    public string[] Directories;
}

// ==================
// === DEPENDENCY ===
// ==================

[XmlType("AppSectionDependencies")]
public class XmlAppSectionDependencies : XmlSection
{
    [XmlArray, XmlArrayItem("Dependency")]
    public string[] Dependencies;
}

// =====================
// === BUNDLE IMPORT ===
// =====================

public class XmlAppBundleImport
{
    /// <summary>
    /// DEFAULT isn't a deployment of its own: GetDeployType turns it into one by platform.
    /// </summary>
    public enum DeployType
    {
        DEFAULT,
        PRECACHED,
        ONDEMAND
    }

    [XmlText]
    public string Id;
    [XmlAttribute("DeployType")]
    public XmlAppBundleImport.DeployType Type;

    /// <summary>
    /// Looks up Id in the ConfigApp bundles section on each call, so ConfigApp must already be
    /// loaded.
    /// </summary>
    public XmlAppBundle GetBundle(MagicBuildTarget buildTarget)
    {
        XmlAppSectionBundles bundles = ConfigApp.Get<XmlAppSectionBundles>();
        return bundles.GetBundle(buildTarget, this.Id);
    }

    /// <summary>
    /// An explicit type wins; otherwise WebPlayer and WebPlayerStreamed give ONDEMAND and every
    /// other target gives PRECACHED. Example: DEFAULT on WebPlayer yields ONDEMAND, while PRECACHED
    /// stays PRECACHED on any target.
    /// </summary>
    public XmlAppBundleImport.DeployType GetDeployType(MagicBuildTarget buildTarget)
    {
        if (this.Type != XmlAppBundleImport.DeployType.DEFAULT)
        {
            return this.Type;
        }
        if ((buildTarget == MagicBuildTarget.WebPlayer) || (buildTarget == MagicBuildTarget.WebPlayerStreamed))
        {
            return XmlAppBundleImport.DeployType.ONDEMAND;
        }
        return XmlAppBundleImport.DeployType.PRECACHED;
    }
}

// =================
// === DEVICE HW ===
// =================

[XmlType("AppSectionDeviceHardware")]
public class XmlAppSectionDeviceHardware : XmlSection
{
    [XmlArray]
    public XmlHardwareDevice[] Devices;

    /// <summary>
    /// Compares lower-cased model names, so "Model X1" matches "MODEL x1"; returns the first match
    /// or null.
    /// </summary>
    public XmlHardwareDevice GetDevice(string model)
    {
        model = model.ToLower();
        return this.Devices.Where<XmlHardwareDevice>(g => g.Model.ToLower().Equals(model)).FirstOrDefault<XmlHardwareDevice>();
    }
}

[XmlType("Device")]
public class XmlHardwareDevice
{
    [XmlAttribute]
    public float Diagonal;
    [XmlAttribute]
    public string Model;
}

// ====================
// === DEVICE FILTER ==
// ====================

[XmlType("AppSectionDeviceQuality")]
public class XmlAppSectionDeviceQuality : XmlSection
{
    [XmlArray]
    public XmlAppQualityByDevice[] Devices;

    [XmlArray]
    public XmlAppQualityBySpecs[] Specs;

    public XmlAppQuality GetQualityByDevice(string model)
    {
        model = model.ToLower();
        // Uses the same case-insensitive model match as GetDevice and returns the first matching
        // Quality, or null.
        return this.Devices.Where(g => g.Model.ToLower().Equals(model)).Select(g => g.Quality).FirstOrDefault();
    }

    /// <summary>
    /// Walks Specs in order under two rules. A spec matches if its non-empty Cpu equals cpu
    /// (case-sensitive) and its area is no larger than width*height, or else if its CpuFreq is
    /// below a positive cpufreq. quality is null until the first hit and the loop breaks there, so
    /// the first matching spec decides. Example: cpu "X", 2000, 1280x720 against a spec with Cpu
    /// "X", 1920x1080 and CpuFreq 1500 fails the first rule (area 2073600 exceeds 921600) but
    /// matches the second (1500 &lt; 2000).
    /// </summary>
    public XmlAppQuality GetQualityBySpecs(string cpu, int cpufreq, int width, int height)
    {
        int resolution = width * height;
        XmlAppQuality quality = null;
        foreach (XmlAppQualityBySpecs specs in Specs)
        {
            int specResolution = specs.Width * specs.Height;

            if (!string.IsNullOrEmpty(specs.Cpu) && specs.Cpu.Equals(cpu) && specResolution <= resolution)
            {
                if (quality == null || specs.Quality.Level < quality.Level)
                {
                    quality = specs.Quality;
                    break;
                }
            }
            else if (specs.CpuFreq > 0 && cpufreq > 0 && specs.CpuFreq < cpufreq)
            {
                if (quality == null || specs.Quality.Level > quality.Level)
                {
                    quality = specs.Quality;
                    break;
                }
            }
        }
        return quality;
    }
}

[XmlType("Device")]
public class XmlAppQualityByDevice
{
    [XmlAttribute]
    public string Model;
    public XmlAppQuality Quality;
}

[XmlType("Spec")]
public class XmlAppQualityBySpecs
{
    [XmlAttribute]
    public string Cpu;
    [XmlAttribute]
    public int CpuFreq;
    [XmlAttribute]
    public string Gfx;
    [XmlAttribute]
    public int Height;
    public XmlAppQuality Quality;
    [XmlAttribute]
    public int Width;
}

[XmlType("Quality")]
public class XmlAppQuality
{
    /// <summary>
    /// -1 stays when the attribute is absent.
    /// </summary>
    [XmlAttribute]
    public int FpsLimit = -1;
    [XmlAttribute]
    public int Level;
}

// ================
// === PACKAGES ===
// ================

[XmlType("AppSectionPackages")]
public class XmlAppSectionPackages : XmlSection
{
    [XmlArray]
    public XmlAppPackage[] Packages;

    /// <summary>
    /// Strips the text after the last '.', so "coins.small" looks up template "coins"; a dot at
    /// index 0 is kept. Platforms goes to BuildTargetExtensions.Contains without the null check
    /// that IsPlatformSupported makes.
    /// </summary>
    public XmlAppPackage GetPackageTemplate(MagicBuildTarget buildTarget, string packageId)
    {
        int index = packageId.LastIndexOf('.');
        if (index > 0)
        {
            packageId = packageId.Remove(index);
        }
        return
            this.Packages.Where(
                g => BuildTargetExtensions.Contains(g.Platforms, buildTarget) && g.TemplateId.Equals(packageId)).FirstOrDefault();
    }
}

[XmlType("Package")]
public class XmlAppPackage
{
    [XmlArray, XmlArrayItem("Platform")]
    public MagicBuildTarget[] Platforms;
    [XmlAttribute]
    public string TemplateId;
    [XmlAttribute]
    public string ProductIdentifier;
}

// =======================
// === PREPROCESSORS ===
// =======================

[XmlType("Preprocessing")]
public class XmlAppPreprocessing
{
    [XmlArray, XmlArrayItem("Script")]
    public XmlAppPreprocessorScript[] Scripts;

    [XmlArray]
    public XmlAppFileMapping[] FileMappings;
}

[XmlType("PreprocessorScript")]
public class XmlAppPreprocessorScript
{
	[XmlAttribute]
	public string Args;
	[XmlAttribute]
	public string FileName;
	[XmlArray, XmlArrayItem("Platform")]
	public MagicBuildTarget[] Platforms;
	/// <summary>
	/// Stage is Ce.NY when the attribute is absent.
	/// </summary>
	[XmlAttribute]
	public Ce Stage = Ce.NY;
}

[XmlType("FileMapping")]
public class XmlAppFileMapping
{
    public enum FileMappingType
    {
        COPY_AND_CLEAN,
        OVERWRITE_EXISTING,
        PATCH,
        RAWFILE_COPY_AND_CLEAN
    }

    [XmlArray, XmlArrayItem("Platform")]
    public MagicBuildTarget[] Platforms;
    [XmlAttribute]
    public string Reference;
    [XmlAttribute]
    public string Source;
    [XmlAttribute]
    public Ce Stage;
    [XmlAttribute]
    public string Target;
    /// <summary>
    /// Type is COPY_AND_CLEAN, the enum's first value, when the attribute is absent.
    /// </summary>
    [XmlAttribute]
    public FileMappingType Type;
}

// =================
// === Server URL ===
// =================

[XmlType("Server")]
public class XmlAppServer
{
    [XmlAttribute]
    public ServerType Type;
    /// <summary>
    /// The URL is the element's text and Type is its attribute.
    /// </summary>
    [XmlText]
    public string Url;
}

// =================
// === ANDROID ===
// =================

[XmlType("AndroidSettings")]
public class XmlAppAndroidSettings
{
    /// <summary>
    /// Both are read as plain child elements, since neither field carries an attribute mapping.
    /// </summary>
    public string Keystore;
    public string KeystoreAlias;
}

// =================
// === BUILD CONSTANTS ===
// =================
public class XmlBuildConstant
{
    public enum ECondition
    {
        ALWAYS,
        DEVBUILD,
    }

    /// <summary>
    /// Condition is ALWAYS, the first value, when the attribute is absent; the class has no
    /// XmlType, so XmlTools never picks it by root element.
    /// </summary>
    [XmlAttribute]
    public ECondition Condition;
    [XmlAttribute]
    public string Id;
    [XmlAttribute]
    public string Value;
}
