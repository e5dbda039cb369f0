// Stand-in for the 2D Toolkit plug-in's tk2dRadialSprite, so the game's code runs here.
using UnityEngine;

/// <summary>A sprite shown as a pie slice: VisibleAmount is the visible share, 0 to 1.</summary>
public class tk2dRadialSprite : tk2dBaseSprite
{
    [SerializeField] private float _visibleAmount = 1f;

    public float VisibleAmount
    {
        get { return _visibleAmount; }
        set { _visibleAmount = Mathf.Clamp01(value); }
    }
}
