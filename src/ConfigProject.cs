/*
 * Binds project settings to ConfigManager under the marker type ConfigProject, with folder
 * ProjectOptions, content list ContentFile and no bundle.
 */
using System;

public class ConfigProject
{
    public const string ProjectOptionsPath = "ProjectOptions";
    public const string ContentFile = "Assets/Resources/__CONFIG_PROJECT__.xml";
    public const string ContentResource = "Assets/Resources/__CONFIG_PROJECT__";

	public static void ForceLoad(bool logErrors = true)
	{
        ConfigManager.This.ForceLoad<ConfigProject>(ProjectOptionsPath, null, ContentFile, logErrors);
	}

    /// <summary>
    /// Loads on first use. A missing section is created via Activator.CreateInstance and saved, but
    /// Save writes only in the editor, so players get a fresh default on each call.
    /// </summary>
    public static TType Get<TType>() where TType : XmlSection
    {
        ConfigManager.This.Load<ConfigProject>(ProjectOptionsPath, null, ContentFile, false, false);
        TType section;
        if (ConfigManager.This.HasSection<TType>(typeof(ConfigProject)))
        {
            section = ConfigManager.This.Get<TType>(typeof(ConfigProject));
        }
        else
        {
            section = Activator.CreateInstance(typeof(TType)) as TType;
            Save(section);
        }
        return section;
    }

    public static void LoadFromArray(byte[][] files, bool logErrors = true)
    {
        ConfigManager.This.LoadFromArray<ConfigProject>(files, logErrors);
    }

	public static void Save(XmlSection section)
	{
        ConfigManager.This.Save<ConfigProject>(section);
	}
}
