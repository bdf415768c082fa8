/*
 * Keeps configuration sections grouped under a marker type such as ConfigApp or ConfigProject, and
 * loads them from different sources depending on where the app runs. Load and LoadFromArray create
 * a ConfigEntry for the marker type on first use. In the editor Reload fills it from a folder; in
 * a player it reads a bundle, then a resource content list, then signed texts that replace
 * sections of the same type. Get and HasSection return the first section assignable to the
 * requested type, and Save writes a section back to disk in the editor. All state sits in the one
 * instance returned by This.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using C;
using D;
using UnityEngine;

public class ConfigManager
{
    /// <summary>
    /// Built once by the static constructor; LoadFromSignedString runs each signed header through
    /// it to get the hash the text must match.
    /// </summary>
    public static SignatureVerifier SignatureKey;
    private static ConfigManager instance;
    /// <summary>
    /// Keyed by the marker type passed to Load, not by section type; each entry holds every section
    /// read for that marker.
    /// </summary>
    private Dictionary<System.Type, ConfigEntry> configs = new Dictionary<System.Type, ConfigEntry>();

    /// <summary>
    /// Runs before any static member or instance of ConfigManager is used, so SignatureKey is ready
    /// before any signed text is checked.
    /// </summary>
    static ConfigManager()
    {
        KeyBlob modulus = new KeyBlob("6A9AEF0A37194DC92E3158279721C85D79EEC2A40378818D507C4A73E13AE98E98DA5278ACA2B699087C30F6E94481647FBB235D1068CABEC94CDD6C9AE87A5D62AEB4440EE8F805E098212E6A57623D2BC602E29A9460FD53B754C772BA3EACFA00C43CA11040FCE5FC302160FDED1C76FF02D4910CB2FF0493EE4D45CEF601", 0x10);
        SignatureKey = new SignatureVerifier(new KeyBlob("25", 0x10), modulus, false);
    }

    public static ConfigManager This
    {
        // Created on first access and then reused, so every caller shares the same configs
        // dictionary.
        get { return instance ?? (instance = new ConfigManager()); }
    }

    /// <summary>
    /// Same as Load with forceLoad set: an already loaded marker type is read again, but only in
    /// the editor.
    /// </summary>
    public void ForceLoad<TTypeConfig>(string path, string bundleId = null, string contentFile = null, bool logErrors = true)
    {
        this.Load<TTypeConfig>(path, bundleId, contentFile, logErrors, true);
    }

    /// <summary>
    /// Passes logErrors as true, so a missing section also goes to CU.a; the result is null in that
    /// case.
    /// </summary>
    public TTypeSection Get<TTypeSection>(System.Type typeConfig) where TTypeSection: XmlSection
    {
        return this.Get<TTypeSection>(typeConfig, true);
    }

    /// <summary>
    /// Same search as Get without the missing-section call to CU.a; FindSectionEntry still calls
    /// CU.a when the marker type was never loaded.
    /// </summary>
    public bool HasSection<TTypeSection>(System.Type typeConfig) where TTypeSection: XmlSection
    {
        return (this.Get<TTypeSection>(typeConfig, false) != null);
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the text with DigestHasher; LoadFromSignedString compares the
    /// result with the value carried in a signed header.
    /// </summary>
    public static byte[] Hash(string xmlText)
    {
        byte[] buffer = Encoding.UTF8.GetBytes(xmlText);
        DigestHasher hasher = new DigestHasher();
        return hasher.ComputeHash(buffer);
    }

    /// <summary>
    /// True once Load or LoadFromArray has created an entry, even if no section could be read into
    /// it.
    /// </summary>
    public bool IsLoaded<TTypeConfig>()
    {
        return this.configs.ContainsKey(typeof(TTypeConfig));
    }

    /// <summary>
    /// Only the first call for a marker type reads anything; later calls without forceLoad return
    /// at once and ignore their arguments. Example: Load&lt;ConfigApp&gt;("A") then
    /// Load&lt;ConfigApp&gt;("B") keeps the sections from "A".
    /// </summary>
    public void Load<TTypeConfig>(string path, string bundleId = null, string contentFile = null, bool logErrors = true, bool forceLoad = false)
    {
        ConfigEntry config = null;
        if (!this.configs.TryGetValue(typeof(TTypeConfig), out config))
        {
            config = new ConfigEntry { Path = path, BundleId = bundleId, ContentFile = contentFile };
            this.configs.Add(typeof(TTypeConfig), config);
            this.Reload(config, logErrors);
        }
        else if (forceLoad)
        {
            // A forced reload changes only Path; BundleId and ContentFile stay as given on the
            // first call. Outside the editor the existing sections are kept and only CU.b is
            // called.
            if (Application.isEditor)
            {
                config.Path = path;
                this.Reload(config, logErrors);
            }
            else
            {
                CU.b("ConfigManager.Load<" + typeof(TTypeConfig).Name + ">: reloading of config files not supported", null);
            }
        }
    }

    /// <summary>
    /// Unlike Load, every call clears the entry's sections and replaces them with those read from
    /// files; a newly created entry gets no Path, BundleId or ContentFile.
    /// </summary>
    public void LoadFromArray<TTypeConfig>(byte[][] files, bool logErrors = true)
    {
        ConfigEntry config = null;
        if (!this.configs.TryGetValue(typeof(TTypeConfig), out config))
        {
            config = new ConfigEntry();
            this.configs.Add(typeof(TTypeConfig), config);
            this.LoadFromBytes(config, files, logErrors);
        }
        else
        {
            this.LoadFromBytes(config, files, logErrors);
        }
    }

    /// <summary>
    /// Writes only in the editor; in a player the call does nothing and the in-memory sections stay
    /// as they were.
    /// </summary>
    public void Save<TTypeConfig>(XmlSection section)
    {
        if (Application.isEditor)
        {
            ConfigEntry config = null;
            if (!this.configs.TryGetValue(typeof(TTypeConfig), out config))
            {
                CU.a("ConfigManager.Save<" + typeof(TTypeConfig).Name + "> failed, config not initialized (Load must be called before)", null);
            }
            else
            {
                // Matches an existing section of this type or a subclass. With no match the file
                // is named from the section's XmlType name, so Path "ProjectOptions" and XmlType
                // "AppSectionBundles" give "ProjectOptions/AppSectionBundles.xml".
                System.Type type = section.GetType();
                SectionEntry entry = this.FindSectionEntry(typeof(TTypeConfig), type);
                if (entry == null)
                {
                    string path = config.Path + "/" + XmlTools.GetXmlTypeName(section.GetType()) + ".xml";
                    XmlTools.SaveXml(path, section);
                    config.Sections.Add(new SectionEntry { FilePath = path, Section = section });
                }
                else
                {
                    XmlTools.SaveXml(entry.FilePath, section);
                    // Replacing the in-memory section keeps later Get calls in line with the file
                    // just written.
                    entry.Section = section;
                }
            }
        }
    }

    /// <summary>
    /// Drops every section first, so a reload never mixes old and new data.
    /// </summary>
    private void Reload(ConfigEntry config, bool logErrors = true)
    {
        config.Sections.Clear();
        if (Application.isEditor)
        {
            this.LoadFromEditorFileSystem(config, logErrors);
        }
        else
        {
            string[] strArray;
            // The player path runs in order: bundle texts, then the content list, then signed
            // texts. The signed step comes last because it removes earlier sections of the same
            // exact type before adding its own, so signed data wins.
            if (config.BundleId != null)
            {
                b.bR bundleState = State.GetState<b.bR>();
                // Each string in strArray goes through b.bR.A, and results that are not a
                // TextAsset are skipped.
                strArray = bundleState.A(config.BundleId, false);
                if (strArray == null)
                {
                    CU.a("ConfigManager.ForceLoad failed, could not obtain content of bundle " + config.BundleId, null);
                }
                else
                {
                    for (int j = 0; j < strArray.Length; j++)
                    {
                        TextAsset asset = b.bR.A((c.cj)null, strArray[j]) as TextAsset;
                        if (asset == null)
                        {
                            CU.a("Failed to load " + strArray[j], null);
                            continue;
                        }
                        // With a null type, XmlTools picks the class from the root element's name,
                        // and the as cast drops results that are not XmlSection. Sections are
                        // appended without removing earlier ones of the same type, and
                        // FindSectionEntry returns the first.
                        XmlSection item = XmlTools.LoadXmlFromString(asset.text, null, true, null) as XmlSection;
                        if (item != null)
                        {
                            config.Sections.Add(new SectionEntry { Section = item });
                        }
                    }
                }
            }
            if (config.ContentFile != null)
            {
                // The content list is read from disk by XmlTools.LoadXml. Each listed name must
                // start with Assets/Resources/, which is cut off along with the extension to give
                // the Resources.Load name.
                XmlAssetBundleContent content = XmlTools.LoadXml<XmlAssetBundleContent>(config.ContentFile, true);
                if (content != null)
                {
                    foreach (string file in content.Names)
                    {
                        string resourcesFolder = "Assets/Resources/";
                        if (!file.StartsWith(resourcesFolder))
                        {
                            CU.b("invalid path " + file, null);
                        }
                        else
                        {
                            // Example: "Assets/Resources/Config/Shop.xml" becomes "Config/Shop";
                            // the index > 0 test leaves a name that starts with a dot unchanged.
                            string name = file.Substring(resourcesFolder.Length);
                            int index = name.LastIndexOf('.');
                            if (index > 0)
                            {
                                name = name.Remove(index);
                            }
                            TextAsset loadedAsset = Resources.Load(name) as TextAsset;
                            if (loadedAsset == null)
                            {
                                CU.a("Failed to load " + name, null);
                                continue;
                            }
                            XmlSection section = XmlTools.LoadXmlFromString(loadedAsset.text, null, true, null) as XmlSection;
                            if (section != null)
                            {
                                config.Sections.Add(new SectionEntry { Section = section });
                            }
                        }
                    }
                }
            }
            // Web player builds get signed texts through CU.C for each XmlType name; other players
            // read *.xml.signed files from Path.
            if (Application.isWebPlayer)
            {
                this.LoadFromArguments(config);
            }
            else
            {
                this.LoadSignedFiles(config);
            }
        }
    }

    /// <summary>
    /// Returns the first section in load order that is a TTypeSection or a subclass of it; with
    /// logErrors false, a missing section causes no CU.a call here.
    /// </summary>
    private TTypeSection Get<TTypeSection>(System.Type typeConfig, bool logErrors) where TTypeSection: XmlSection
    {
        SectionEntry entry = this.FindSectionEntry(typeConfig, typeof(TTypeSection));
        if (logErrors && (entry == null))
        {
            CU.a("ConfigManager.GetSectionEntry: Section " + typeof(TTypeSection).Name + " not found", null);
        }
        return ((entry == null) ? null : (entry.Section as TTypeSection));
    }

    private SectionEntry FindSectionEntry(System.Type typeConfig, System.Type typeSection)
    {
        ConfigEntry config = null;
        if (!this.configs.TryGetValue(typeConfig, out config))
        {
            CU.a("ConfigManager.GetSectionEntry(" + typeConfig.Name + ") failed, config not loaded", null);
            return null;
        }
        // IsAssignableFrom lets a request for a base type match a derived section, so
        // Get<XmlSection> returns whichever section was read first.
        return config.Sections.Where<SectionEntry>(entry => typeSection.IsAssignableFrom(entry.Section.GetType())).FirstOrDefault<SectionEntry>();
    }

    /// <summary>
    /// Each array is decoded as UTF-8 and typed by its root element; arrays that do not yield an
    /// XmlSection are skipped without an entry.
    /// </summary>
    private void LoadFromBytes(ConfigEntry config, IEnumerable<byte[]> files, bool logErrors)
    {
        config.Sections.Clear();
        using (IEnumerator<byte[]> enumerator = files.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                byte[] current = enumerator.Current;
                XmlSection item = XmlTools.LoadXmlFromString(Encoding.UTF8.GetString(current), null, true, null) as XmlSection;
                if (item != null)
                {
                    config.Sections.Add(new SectionEntry { Section = item });
                }
            }
        }
    }

    /// <summary>
    /// Sections read here keep their FilePath, so a later Save of the same type writes back to that
    /// file.
    /// </summary>
    private void LoadFromEditorFileSystem(ConfigEntry config, bool logErrors = true)
    {
        if (!Application.isEditor)
        {
            CU.a("ConfigApp.LoadFromFileSystem('" + config.Path + "') can only be called in the editor mode", null);
        }
        else if (!Directory.Exists(config.Path))
        {
            CU.a(config.Path);
            // Directory.Exists is already false in this branch, so the condition given to CU.A
            // reduces to !logErrors.
            CU.A(Directory.Exists(config.Path) || !logErrors, "ConfigApp.LoadFromFileSystem('" + config.Path + "'): Path does not exist");
        }
        else
        {
            IEnumerable<string> source = CU.d(config.Path);
            // The .xml suffix is matched without regard to case, so App.XML is read too; files
            // that fail to parse or are not XmlSection are skipped.
            using (IEnumerator<string> enumerator = source.Where<string>(file => file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string current = enumerator.Current;
                    XmlSection item = XmlTools.LoadXml<XmlSection>(current, logErrors);
                    if (item != null)
                    {
                        config.Sections.Add(new SectionEntry { Section = item, FilePath = current });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expects a header, the character 'x', then URL-escaped XML. The header goes through CU.e and
    /// SignatureKey.ProcessBlock to give the expected hash, and the unescaped XML is hashed with
    /// Hash. Example: "3f9cx%3CSection%2F%3E" splits into header "3f9c" and XML "&lt;Section/&gt;".
    /// The split is at the first 'x', so the header itself can hold none.
    /// </summary>
    private XmlSection LoadFromSignedString(string signedText)
    {
        int separator = signedText.IndexOf('x');
        if (separator < 0)
        {
            // Without a separator the text isn't in signed form; callers treat null as an invalid
            // signature.
            return null;
        }
        string header = signedText.Remove(separator);
        string xmlText = WWW.UnEscapeURL(signedText.Substring(separator + 1));
        byte[] buffer = Hash(xmlText);
        byte[] hashFromHeader = CU.e(header);
        byte[] expectedHash = new byte[SignatureKey.GetOutputBlockSize()];
        SignatureKey.ProcessBlock(hashFromHeader, 0, expectedHash, 0);
        // Accepted only when no byte of the computed hash differs from the byte at the same index
        // of expectedHash; otherwise the result is null.
        if (!buffer.Where<byte>((value, index) => value != expectedHash[index]).Any<byte>())
        {
            return (XmlTools.LoadXmlFromString(xmlText, null, true, null) as XmlSection);
        }
        return null;
    }

    /// <summary>
    /// Asks CU.C for a text under each XmlType name known to XmlTools and skips names that give
    /// none.
    /// </summary>
    private void LoadFromArguments(ConfigEntry config)
    {
        foreach (string str in XmlTools.GetXmlTypeNames())
        {
            string text = CU.C(str);
            if (text == null)
            {
                continue;
            }
            XmlSection section = this.LoadFromSignedString(text);
            if (section == null)
            {
                CU.b("could not load xml from arguments " + str + ": invalid signature", null);
                continue;
            }
            // Removes earlier sections of exactly this type, not subclasses, so an argument
            // replaces what a bundle or content list supplied.
            config.Sections.RemoveAll(entry => entry.Section.GetType() == section.GetType());
            config.Sections.Add(new SectionEntry { Section = section });
        }
    }

    /// <summary>
    /// Does nothing when Path doesn't exist. A file that fails the check goes to CU.b and is
    /// skipped, and any earlier section of that type stays.
    /// </summary>
    private void LoadSignedFiles(ConfigEntry config)
    {
        if (Directory.Exists(config.Path))
        {
            IEnumerable<string> source = CU.d(config.Path);
            using (IEnumerator<string> enumerator = source.Where<string>(file => file.EndsWith(".xml.signed", StringComparison.OrdinalIgnoreCase)).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string path = enumerator.Current;
                    string text = CU.f(path);
                    XmlSection item = this.LoadFromSignedString(text);
                    if (item == null)
                    {
                        CU.b("could not load xml " + path + ": invalid signature", null);
                    }
                    else
                    {
                        config.Sections.RemoveAll(section => section.Section.GetType() == item.GetType());
                        config.Sections.Add(new SectionEntry { Section = item, FilePath = path });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Held per marker type. Path is the editor folder, the signed-file folder and the Save folder;
    /// BundleId and ContentFile are used only by player builds in Reload.
    /// </summary>
    private class ConfigEntry
    {
        public List<SectionEntry> Sections = new List<SectionEntry>();
        public string BundleId;
        public string ContentFile;
        public string Path;
    }

    /// <summary>
    /// FilePath is set only for sections read from editor or signed files, or written by Save; it
    /// is null for bundle, content-list, array and argument sections.
    /// </summary>
    private class SectionEntry
    {
        public string FilePath;
        public XmlSection Section;
    }
}
