// Stand-in for the 2D Toolkit plug-in's tk2dSpriteCollectionSize, so the game's code runs here.

/// <summary>How texture pixels map to units: a camera of orthographicSize showing targetHeight pixels.</summary>
public class tk2dSpriteCollectionSize
{
    private float _orthographicSize;
    private float _targetHeight;

    public static tk2dSpriteCollectionSize Explicit(float orthographicSize, float targetHeight)
    {
        tk2dSpriteCollectionSize size = new tk2dSpriteCollectionSize();
        size._orthographicSize = orthographicSize;
        size._targetHeight = targetHeight;
        return size;
    }

    /// <summary>Units per texture pixel.</summary>
    internal float UnitsPerPixel
    {
        get { return 2f * _orthographicSize / _targetHeight; }
    }
}
