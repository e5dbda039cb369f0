/*
 * Reads and writes the "_Color" property of this GameObject's MeshRenderer material, which
 * BaseGraphicControl uses for color and fading; without a renderer, setting does nothing and
 * reading returns black.
 */
using UnityEngine;

public class BaseMesh : MonoBehaviour
{

    private MeshRenderer _meshRenderer;

    // Use this for initialization
    private void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    public virtual void SetColor(Color newColor)
    {
        if (_meshRenderer != null)
        {
            _meshRenderer.material.SetColor("_Color", newColor);
        }
    }

    public virtual Color GetColor()
    {
        if (_meshRenderer != null)
        {
            return _meshRenderer.material.GetColor("_Color");
        }

        return Color.black;
    }
}
