using System.Xml.Serialization;

/// <summary>
/// One value of the temporary data, written as an XML element with a value attribute, e.g.
/// &lt;muteMusic value="true" /&gt;.
/// </summary>
public class ValueWrap<T>
{
    [XmlAttribute("value")]
    public T Value { get; set; }
}
