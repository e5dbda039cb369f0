using System;
using System.Xml.Serialization;

/// <summary>
/// A position that can be written into a replay (XML attributes x and y), since Vector2 itself is not
/// stored there.
/// </summary>
[Serializable]
public class Vector2Data
{
    [XmlAttribute("x")]
    public float x;

    [XmlAttribute("y")]
    public float y;

    public Vector2Data()
    {
    }

    public Vector2Data(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}
