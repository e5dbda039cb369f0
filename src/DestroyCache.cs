using UnityEngine;

/// <summary>
/// Scene object that collects what outlives its room in battle (fired arrows, debris). Cleaning it
/// destroys everything parented to it.
/// </summary>
public class DestroyCache : MonoBehaviour
{
    public void CleanUpThisMess()
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }
}
