// Stand-in for the 2D Toolkit plug-in's tk2dSprite, so the game's code runs here.
using UnityEngine;

/// <summary>The plain sprite.</summary>
public class tk2dSprite : tk2dBaseSprite
{
    /// <summary>
    /// A new GameObject with a tk2dSprite showing region of texture, from a new one-sprite collection
    /// that lives on its own GameObject (so it outlives the sprite's object). anchor is in pixels from
    /// the region's lower left.
    /// </summary>
    public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
    {
        tk2dSpriteCollectionData data = tk2dSpriteCollectionData.CreateFromTexture(texture, size, new string[] { "Unnamed" }, new Rect[] { region }, new Vector2[] { anchor });
        GameObject spriteObject = new GameObject("Sprite");
        spriteObject.AddComponent<tk2dSprite>().SetSprite(data, 0);
        return spriteObject;
    }
}
