// Stand-in for the 2D Toolkit plug-in's tk2dSpriteDefinition, so the game's code runs here.
using System;
using UnityEngine;

/// <summary>
/// One sprite of a collection: its name, its bounds (center, size) in local units as drawn
/// (trimmed) and as authored (untrimmed), and the size of one texture pixel in local units.
/// </summary>
[Serializable]
public class tk2dSpriteDefinition
{
    public string name;
    public Vector3[] boundsData = new Vector3[2];
    public Vector3[] untrimmedBoundsData = new Vector3[2];
    public Vector2 texelSize;

    public Bounds GetBounds()
    {
        return new Bounds(boundsData[0], boundsData[1]);
    }

    public Bounds GetUntrimmedBounds()
    {
        return new Bounds(untrimmedBoundsData[0], untrimmedBoundsData[1]);
    }
}
