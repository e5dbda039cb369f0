using System.IO;
using UnityEngine;

/// <summary>
/// Builds tk2d sprites and one-sprite collections at run time from textures, image files and
/// image streams (screenshots, thumbnails, the blurred popup background).
/// </summary>
public static class tk2dHelper
{
    /// <summary>
    /// A new GameObject with a tk2dSprite showing the width x height region of the texture from
    /// its corner, anchored at its centre, or at its lower-left corner with bAnchorAtCorner.
    /// </summary>
    public static GameObject CreateGameObjectWithTexturedSpriteFromTexture2D(Texture2D texture, int width, int height, bool bAnchorAtCorner)
    {
        tk2dSpriteCollectionSize size = tk2dSpriteCollectionSize.Explicit(1.0f, 1.0f);
        Vector2 anchor = bAnchorAtCorner ? Vector2.zero : new Vector2(width / 2.0f, height / 2.0f);
        return tk2dSprite.CreateFromTexture(texture, size, new Rect(0, 0, width, height), anchor);
    }

    public static tk2dSprite CreateTexturedSprite(Texture2D texture, int width, int height, bool bAnchorAtCorner)
    {
        return CreateGameObjectWithTexturedSpriteFromTexture2D(texture, width, height, bAnchorAtCorner).GetComponent<tk2dSprite>();
    }

    /// <summary>
    /// Decodes a PNG or JPEG stream into a width x height texture and makes a sprite of it.
    /// </summary>
    public static tk2dSprite CreateTexturedSprite(Stream stream, int width, int height, bool bAnchorAtCorner)
    {
        MemoryStream memory = new MemoryStream();
        stream.CopyTo(memory);
        return CreateTexturedSprite(LoadTexture(memory.ToArray(), width, height), width, height, bAnchorAtCorner);
    }

    /// <summary>
    /// The collection of a sprite made from the image file; the sprite's own GameObject is
    /// destroyed, the collection stays.
    /// </summary>
    public static tk2dSpriteCollectionData CreateTexturedSpriteCollectionData(string fullPath, int width, int height, bool bAnchorAtCorner)
    {
        tk2dSprite sprite = CreateTexturedSprite(LoadTexture(File.ReadAllBytes(fullPath), width, height), width, height, bAnchorAtCorner);
        tk2dSpriteCollectionData collection = sprite.Collection;
        Object.Destroy(sprite.gameObject);
        return collection;
    }

    private static Texture2D LoadTexture(byte[] imageData, int width, int height)
    {
        Texture2D texture = new Texture2D(width, height);
        texture.LoadImage(imageData);
        return texture;
    }
}
