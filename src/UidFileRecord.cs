using System.Xml.Serialization;

namespace DataObjects
{
    /// <summary>
    /// One name and value pair of an XML list file, e.g. &lt;object name="..." value="..." /&gt;.
    /// </summary>
    public class UidFileRecord
    {
        [XmlAttribute("name")]
        public string name;

        [XmlAttribute("value")]
        public string value;
    }
}
