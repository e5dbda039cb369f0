using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataStructures
{
    /// <summary>
    /// A settings file: &lt;applicationSettings&gt; with &lt;strings&gt;, &lt;ints&gt; and &lt;floats&gt; lists of
    /// key and value entries. A missing list reads as empty.
    /// </summary>
    [XmlRoot(ElementName = "applicationSettings", Namespace = "")]
    public class ApplicationSettingsData
    {
        [XmlArray("strings"), XmlArrayItem("string")]
        public List<ApplicationSettingsDataTypeString> Strings = new List<ApplicationSettingsDataTypeString>();

        [XmlArray("ints"), XmlArrayItem("int")]
        public List<ApplicationSettingsDataTypeInt> Ints = new List<ApplicationSettingsDataTypeInt>();

        [XmlArray("floats"), XmlArrayItem("float")]
        public List<ApplicationSettingsDataTypeFloat> Floats = new List<ApplicationSettingsDataTypeFloat>();
    }
}
