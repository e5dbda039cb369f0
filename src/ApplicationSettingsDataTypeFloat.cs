using System.Xml.Serialization;

namespace DataStructures
{
    /// <summary>
    /// One number setting: &lt;float key="..." value="..." /&gt;.
    /// </summary>
    public class ApplicationSettingsDataTypeFloat
    {
        [XmlAttribute("key")]
        public string key;

        [XmlAttribute("value")]
        public float value;
    }
}
