// Stand-in for the 2D Toolkit plug-in's tk2dSpriteCollectionData, so the game's code runs here.
using UnityEngine;

/// <summary>A sprite collection (atlas): its sprite definitions, found by id (index) or by name.</summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

    [SerializeField] private Texture _texture;

    public int Count
    {
        get { return spriteDefinitions.Length; }
    }

    /// <summary>The id of the first sprite called name, or defaultValue.</summary>
    public int GetSpriteIdByName(string name, int defaultValue)
    {
        for (int i = 0; i < spriteDefinitions.Length; i++)
        {
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
            {
                return i;
            }
        }
        return defaultValue;
    }

    internal tk2dSpriteDefinition GetDefinition(int spriteId)
    {
        return spriteId >= 0 && spriteId < spriteDefinitions.Length ? spriteDefinitions[spriteId] : null;
    }

    /// <summary>
    /// A new collection on its own GameObject with one sprite per region of texture (regions in
    /// pixels, anchors in pixels from each region's lower left, as texture rows count up).
    /// </summary>
    public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
    {
        GameObject collectionObject = new GameObject("SpriteFromTexture");
        tk2dSpriteCollectionData data = collectionObject.AddComponent<tk2dSpriteCollectionData>();
        data._texture = texture;
        float unitsPerPixel = size.UnitsPerPixel;
        data.spriteDefinitions = new tk2dSpriteDefinition[regions.Length];
        for (int i = 0; i < regions.Length; i++)
        {
            tk2dSpriteDefinition definition = new tk2dSpriteDefinition();
            definition.name = names[i];
            Vector3 center = new Vector3(regions[i].width / 2f - anchors[i].x, regions[i].height / 2f - anchors[i].y, 0f);
            definition.untrimmedBoundsData[0] = center * unitsPerPixel;
            definition.untrimmedBoundsData[1] = new Vector3(regions[i].width, regions[i].height, 0f) * unitsPerPixel;
            // A sprite made from a texture region is not trimmed.
            definition.boundsData[0] = definition.untrimmedBoundsData[0];
            definition.boundsData[1] = definition.untrimmedBoundsData[1];
            definition.texelSize = new Vector2(unitsPerPixel, unitsPerPixel);
            data.spriteDefinitions[i] = definition;
        }
        return data;
    }
}
