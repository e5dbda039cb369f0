using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataObjects
{
    /// <summary>
    /// An XML list file of name and value pairs: &lt;objects&gt;&lt;object name="..." value="..." /&gt;...&lt;/objects&gt;.
    /// </summary>
    [XmlRoot(ElementName = "objects", Namespace = "")]
    public class UidFileArray
    {
        [XmlElement("object")]
        public List<UidFileRecord> Objects = new List<UidFileRecord>();
    }
}
