using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using C;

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

/// <summary>
/// Reads and writes the XML types of this assembly. A text is read as the type whose XmlType name is
/// its root element's name.
/// </summary>
public static class XmlTools
{
    private static Dictionary<string, Type> types;

    /// <summary>
    /// Reads the text as the given type, or as the type its root element names when type is null.
    /// Returns null when it can't; source names the text in the log.
    /// </summary>
    public static object LoadXmlFromString(string text, Type type, bool logErrors, string source)
    {
        try
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(text)))
            {
                reader.MoveToContent();
                if (type == null && !GetTypes().TryGetValue(reader.LocalName, out type))
                {
                    if (logErrors)
                        CU.a("XmlTools: no type for element " + reader.LocalName + " in " + (source ?? "text"));
                    return null;
                }
                return new XmlSerializer(type).Deserialize(reader);
            }
        }
        catch (Exception e)
        {
            if (logErrors)
                CU.a("XmlTools: could not read " + (source ?? "text") + ": " + e.Message);
            return null;
        }
    }

    public static T LoadXml<T>(string path, bool logErrors) where T : class
    {
        if (!File.Exists(path))
        {
            if (logErrors)
                CU.a("XmlTools: file " + path + " not found");
            return null;
        }
        return LoadXmlFromString(File.ReadAllText(path), null, logErrors, path) as T;
    }

    public static void SaveXml(string path, object value)
    {
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
        using (StreamWriter writer = new StreamWriter(path))
        {
            new XmlSerializer(value.GetType()).Serialize(writer, value);
        }
    }

    public static string GetXmlTypeName(Type type)
    {
        XmlTypeAttribute attribute = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute), false);
        return (attribute == null || string.IsNullOrEmpty(attribute.TypeName)) ? type.Name : attribute.TypeName;
    }

    public static IEnumerable<string> GetXmlTypeNames()
    {
        return GetTypes().Keys;
    }

    /// <summary>
    /// The classes with an XmlType; where two share a name, the first keeps it.
    /// </summary>
    private static Dictionary<string, Type> GetTypes()
    {
        if (types == null)
        {
            types = new Dictionary<string, Type>();
            foreach (Type type in typeof(XmlTools).Assembly.GetTypes())
            {
                if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(XmlTypeAttribute), false))
                    types.TryAdd(GetXmlTypeName(type), type);
            }
        }
        return types;
    }
}
