using UnityEngine;

/// <summary>
/// Layer helpers for whole GameObject trees.
/// </summary>
public static class LayerUtils
{
    public static void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;
        for (int i = 0; i < go.transform.childCount; ++i)
        {
            SetLayerRecursively(go.transform.GetChild(i).gameObject, layer);
        }
    }
}
