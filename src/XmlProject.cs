using System.Xml.Serialization;

[XmlType("ProjectSectionApplication")]
public class XmlProjectSectionApplication : XmlSection
{
    /// <summary>
    /// The package file the build makes, such as "main.apk"; its template is "main".
    /// </summary>
    public string BsSelectedPackage;
}

/// <summary>
/// The asset paths of a content file, such as ConfigProject's list of resources.
/// </summary>
[XmlType("AssetBundleContent")]
public class XmlAssetBundleContent
{
    [XmlArray, XmlArrayItem("Name")]
    public string[] Names;
}
