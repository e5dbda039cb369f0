using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The bundle checksum file (XML/Bundles/checksum): &lt;bundles&gt;&lt;bundle /&gt;...&lt;/bundles&gt;.
/// </summary>
[XmlRoot(ElementName = "bundles", Namespace = "")]
public class BundlesChecksumData
{
    [XmlElement("bundle")]
    public List<BundleCRCData> BundlesList = new List<BundleCRCData>();
}
