// Stand-in for the 2D Toolkit plug-in's tk2dSlicedSprite, so the game's code runs here.
using UnityEngine;

/// <summary>A nine-sliced sprite stretched to dimensions (in pixels).</summary>
public class tk2dSlicedSprite : tk2dBaseSprite
{
    [SerializeField] private Vector2 _dimensions = new Vector2(50f, 50f);

    public Vector2 dimensions
    {
        get { return _dimensions; }
        set { _dimensions = value; }
    }
}
