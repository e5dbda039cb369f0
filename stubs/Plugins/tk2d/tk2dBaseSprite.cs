// Stand-in for the 2D Toolkit plug-in's tk2dBaseSprite, so the game's code runs here.
using UnityEngine;

/// <summary>
/// A sprite component: which sprite of which collection it shows, with a colour and a scale. Nothing
/// is drawn; the values are kept for the code that reads them.
/// </summary>
public abstract class tk2dBaseSprite : MonoBehaviour
{
    [SerializeField] private tk2dSpriteCollectionData collection;
    [SerializeField] private int _spriteId;
    [SerializeField] private Color _color = Color.white;
    [SerializeField] private Vector3 _scale = Vector3.one;

    /// <summary>
    /// The renderer draws with the collection's atlas material; there is no art here, so a blank placeholder
    /// atlas: a material with a blank texture (the code that greys sprites out looks atlases up by texture).
    /// </summary>
    protected virtual void Awake()
    {
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer != null && meshRenderer.sharedMaterial == null)
        {
            meshRenderer.sharedMaterial = new Material(Shader.Find("tk2d/BlendVertexColor")) { name = "atlas", mainTexture = new Texture2D { name = "atlas" } };
        }
    }

    public tk2dSpriteCollectionData Collection
    {
        get { return collection; }
    }

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; }
    }

    /// <summary>The definition shown, or null when there is no collection or the id is outside it.</summary>
    public tk2dSpriteDefinition CurrentSprite
    {
        get { return collection == null ? null : collection.GetDefinition(_spriteId); }
    }

    public tk2dSpriteDefinition GetCurrentSpriteDef()
    {
        return CurrentSprite;
    }

    /// <summary>Shows sprite newSpriteId of the current collection; false (nothing changes) if it has none.</summary>
    public bool SetSprite(int newSpriteId)
    {
        return SetSprite(collection, newSpriteId);
    }

    public bool SetSprite(string spriteName)
    {
        return SetSprite(collection, spriteName);
    }

    public bool SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        if (newCollection == null || newCollection.GetDefinition(newSpriteId) == null)
        {
            Debug.LogError("SetSprite - no sprite " + newSpriteId + " in collection " + (newCollection == null ? "(none)" : newCollection.name));
            return false;
        }
        collection = newCollection;
        _spriteId = newSpriteId;
        return true;
    }

    public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
    {
        int id = newCollection == null ? -1 : newCollection.GetSpriteIdByName(spriteName, -1);
        if (id < 0)
        {
            Debug.LogError("SetSprite - sprite '" + spriteName + "' not found in collection " + (newCollection == null ? "(none)" : newCollection.name));
            return false;
        }
        return SetSprite(newCollection, id);
    }
}
