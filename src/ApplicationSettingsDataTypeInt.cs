using System.Xml.Serialization;

namespace DataStructures
{
    /// <summary>
    /// One whole-number setting (bools are kept as 1 and 0): &lt;int key="..." value="..." /&gt;.
    /// </summary>
    public class ApplicationSettingsDataTypeInt
    {
        [XmlAttribute("key")]
        public string key;

        [XmlAttribute("value")]
        public int value;
    }
}
