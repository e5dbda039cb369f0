/*
 * Gives an object a relative render-priority offset, written as its local z (minus offset /
 * 1010101) in Start or on request. It can also change its own offset so that it and its ancestors
 * add up to a target global offset.
 */
using UnityEngine;
using static RenderPriorityManager;

public class ComponentRenderPriorityOffset : MonoBehaviour
{
    public int offset = 1;

    public void SetRenderQueueValue()
    {
        Vector3 localPos;
        float zOffset = -(float)offset / 1010101f;

        if (gameObject.transform)
        {
            localPos = gameObject.transform.localPosition;
            localPos.z = zOffset;
            gameObject.transform.localPosition = localPos;
        }
    }

    public void Start()
    {
        SetRenderQueueValue();
    }

    public void SetGlobalRenderPriorityOffset(int iNewGlobalOffset)
    {
        int globalOffsetInLayer = GetGlobalOffestInLayer();
        int offsetWithoutMe = globalOffsetInLayer - offset; // don't count my offset twice
        // Example: own offset 2 and ancestor offsets summing to 5 give a global 7; a target of 10
        // makes the new own offset 10 - 5 = 8.
        int newOffset = iNewGlobalOffset - offsetWithoutMe;

        offset = newOffset;
        SetRenderQueueValue();
    }

    public void SetGlobalRenderPriorityOffsetToObject(GameObject targetRenderPriotityObject)
    {
        int globalOffset = Singleton.DataViewer.RenderPriorityData.GetGlobalOffestInLayer(targetRenderPriotityObject);

        SetGlobalRenderPriorityOffset(globalOffset);
    }

    /// <summary>
    /// Adds this offset to the offset of every ancestor that has a ComponentRenderPriorityOffset;
    /// ancestors without one add nothing.
    /// </summary>
    public int GetGlobalOffestInLayer()
    {
        int offsetValue = offset;
        for (Transform t = transform.parent; t != null; t = t.transform.parent)
        {
            if (t.gameObject.GetComponent<ComponentRenderPriorityOffset>() != null)
            {
                offsetValue += t.gameObject.GetComponent<ComponentRenderPriorityOffset>().offset;
            }
        }

        return offsetValue;
    }
}
