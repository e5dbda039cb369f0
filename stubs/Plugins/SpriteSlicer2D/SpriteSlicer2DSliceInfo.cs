// Stand-in for the Sprite Slicer 2D plug-in's SpriteSlicer2DSliceInfo, so the game's code runs here.
using System.Collections.Generic;
using UnityEngine;

/// <summary>One cut: the pieces it made.</summary>
public class SpriteSlicer2DSliceInfo
{
    public List<GameObject> ChildObjects = new List<GameObject>();
}
