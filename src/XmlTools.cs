using System.Xml.Serialization;

/// <summary>
/// App settings come from Assets/AppConfig in the editor and from bundle AppConfig in players. A
/// repeated Load does nothing, and ForceLoad reloads only in the editor.
/// </summary>
public class ConfigApp
{
	public static void ForceLoad(bool logErrors = true)
	{
        ConfigManager.This.ForceLoad<ConfigApp>("Assets/AppConfig", "AppConfig", null, logErrors);
	}

    public static TType Get<TType>() where TType : XmlSection
    {
        return ConfigManager.This.Get<TType>(typeof(ConfigApp));
    }

    public static bool HasSection<TType>() where TType : XmlSection
    {
        return ConfigManager.This.HasSection<TType>(typeof(ConfigApp));
    }

    public static void Load(bool logErrors = true)
    {
        ConfigManager.This.Load<ConfigApp>("Assets/AppConfig", "AppConfig", null, logErrors, false);
    }

    /// <summary>
    /// If the app config is already registered, only its path is replaced; the bundle id set by the
    /// first load stays.
    /// </summary>
    public static void LoadFromFileSystem(string path, bool logErrors)
    {
        ConfigManager.This.ForceLoad<ConfigApp>(path, null, null, logErrors);
    }
}

[XmlTypeAttribute("Section")]
public class XmlSection
{
    [XmlAttributeAttribute("noNamespaceSchemaLocation", Namespace="http://www.w3.org/2001/XMLSchema-instance")]
    public string IgnoreThisSchemaLocation;
}
