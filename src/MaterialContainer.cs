using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the greyscale copies of the sprite atlas materials, so a greyed-out control can swap its
/// material for the one drawing the same atlas in grey.
/// </summary>
public class MaterialContainer : MonoBehaviour
{
    public Material[] greyscaleMaterials = new Material[0];

    private Dictionary<string, Material> _materialsByAtlas;

    /// <summary>
    /// The greyscale material whose texture is the named atlas; null when there is none.
    /// </summary>
    public Material GetGreyscaleMaterialForAtlas(string atlasTextureName)
    {
        if (_materialsByAtlas == null)
        {
            _materialsByAtlas = new Dictionary<string, Material>();
            foreach (Material material in greyscaleMaterials)
            {
                if (material != null && material.mainTexture != null && !_materialsByAtlas.ContainsKey(material.mainTexture.name))
                {
                    _materialsByAtlas.Add(material.mainTexture.name, material);
                }
            }
        }

        Material greyscaleMaterial;
        if (atlasTextureName != null && _materialsByAtlas.TryGetValue(atlasTextureName, out greyscaleMaterial))
        {
            return greyscaleMaterial;
        }
        return null;
    }
}
