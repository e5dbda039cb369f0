// Stand-in for the Sprite Slicer 2D plug-in's SpriteSlicer2D, so the game's code runs here.
// It returns no slices: cutting a sprite needs its rendered mesh, which this stand-in has not, so
// every sprite is left whole and the slice lists stay empty.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Cuts sprites into pieces; here every sprite is left whole.</summary>
public static class SpriteSlicer2D
{
    /// <summary>Adds no slice to slices: sprite is left whole.</summary>
    public static void SliceSprite(Vector3 worldStartPoint, Vector3 worldEndPoint, GameObject sprite, bool destroySlicedObjects, ref List<SpriteSlicer2DSliceInfo> slices)
    {
    }

    /// <summary>Adds no slice to slices: sprite is left whole.</summary>
    public static void ExplodeSprite(GameObject sprite, int numCuts, float explosionForce, bool destroySlicedObjects, ref List<SpriteSlicer2DSliceInfo> slices)
    {
    }
}
