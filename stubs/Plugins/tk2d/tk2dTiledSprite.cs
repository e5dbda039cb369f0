// Stand-in for the 2D Toolkit plug-in's tk2dTiledSprite, so the game's code runs here.
using UnityEngine;

/// <summary>A sprite repeated to fill dimensions (in pixels).</summary>
public class tk2dTiledSprite : tk2dBaseSprite
{
    [SerializeField] private Vector2 _dimensions = new Vector2(50f, 50f);

    public Vector2 dimensions
    {
        get { return _dimensions; }
        set { _dimensions = value; }
    }
}
