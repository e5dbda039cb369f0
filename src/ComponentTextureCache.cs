using UnityEngine;

/// <summary>
/// Holds texture references on this object; nothing here reads them.
/// </summary>
public class ComponentTextureCache : MonoBehaviour
{
    /// <summary>
    /// Texture cache
    /// </summary>
    public Texture[] cache;
}
