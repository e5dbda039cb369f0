using System.Xml.Serialization;

namespace DataStructures
{
    /// <summary>
    /// One text setting: &lt;string key="..." value="..." /&gt;.
    /// </summary>
    public class ApplicationSettingsDataTypeString
    {
        [XmlAttribute("key")]
        public string key;

        [XmlAttribute("value")]
        public string value;
    }
}
