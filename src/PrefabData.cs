using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataObjects
{
    /// <summary>
    /// The prefab list file (XML/Prefabs/prefabData), name and value pairs:
    /// &lt;prefabs&gt;&lt;prefab name="..." value="..." /&gt;...&lt;/prefabs&gt;.
    /// </summary>
    [XmlRoot(ElementName = "prefabs", Namespace = "")]
    public class PrefabData
    {
        [XmlElement("prefab")]
        public List<UidFileRecord> PrefabList = new List<UidFileRecord>();
    }
}
