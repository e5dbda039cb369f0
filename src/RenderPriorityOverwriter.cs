using UnityEngine;

public class RenderPriorityOverwriter : MonoBehaviour
{
    /// <summary>
    /// Stores reference to attached render priority offset
    /// </summary>
    private ComponentRenderPriorityOffset renderPriorityOffset;
    // Use this for initialization
    private void Start()
    {
        // Looked up once in Start; a component added later is not picked up.
        renderPriorityOffset = gameObject.GetComponent<ComponentRenderPriorityOffset>();
        if (renderPriorityOffset == null)
        {
            Debug.LogWarning("RenderPriorityOverwriter works only with ComponentRenderPriorityOffset");
        }
    }
	
    // LateUpdate is called once per frame
    private void LateUpdate()
    {
        // Reapplies the offset's z every frame after Update, overriding other position changes
        // made during the frame.
        if (renderPriorityOffset == null)
        {
            return;
        }

        renderPriorityOffset.SetRenderQueueValue();
    }
}
