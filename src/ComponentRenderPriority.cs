/*
 * Sets the z of an object and its descendants from its place in a render-priority layer.
 * Registering stores layer, width and requested offset, and lets the layer assign the final
 * offset. It then adds the component to the per-layer list on the shared RenderPriorityManager.
 * Last, it writes a z from the absolute offset onto the object's world position and sets each
 * descendant's local z from its own ComponentRenderPriorityOffset. Start registers with the
 * inspector values unless already registered, and the foremost pair of methods saves the current
 * registration, moves to the Foremost layer, and later re-registers with the saved values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static RenderPriorityManager;

[System.Serializable]
public class ComponentRenderPriority : MonoBehaviour
{
    /// <summary>
    /// These initializers are read only by Start, and only when the component is not yet
    /// registered.
    /// </summary>
    [SerializeField] public RenderPriorityManager.Layer.LayerID layerIDInitializer = default(RenderPriorityManager.Layer.LayerID);
	[SerializeField] public int offsetInitializer = 0;
	[SerializeField] public int widthInitializer = 1;

    /// <summary>
    /// Written by onMakeForemostRenderPirority and read back by
    /// onBringBackFromForemostRenderPriority.
    /// </summary>
    private RenderPriorityManager.Layer.LayerID _layerIdToRestore;
    private Int32 _offsetToRestore;
    private Int32 _widthToRestore;
    private RenderPriorityData renderPriorityData = new RenderPriorityData();


    /// <summary>
    /// Set when a foremost request arrives before registration, so Start can replay it once the
    /// component is registered.
    /// </summary>
    private Boolean delayForemostCall = false;

    public RenderPriorityManager.Layer.LayerID CurrentLayerID
    {
        get
        {
            return renderPriorityData.LayerID;
        }
    }

    public RenderPriorityManager.Layer CurrentLayer
    {
        get
        {
            return RenderPriorityManager.Layer.GetLayer(renderPriorityData.LayerID);
        }
    }

    public Int32 CurrentOffset
    {
        get
        {
            return renderPriorityData.Offset;
        }
    }

    public Int32 CurrentWidth
    {
        get
        {
            return renderPriorityData.Width;
        }
    }

    /// <summary>
    /// this function sets velue in Hierarchy(ComponentRenderPriority own and in childrens)
    /// </summary>
    /// <param name="absoluteOffset">Offset in layer with considering all OffsetComponents in hierarchy </param>
    private void SetRenderPriorityValueInHierarchy(Int32 absoluteOffset)
    {
        Vector3 localPos;
        // A larger offset gives a smaller z: offset 0 gives 0.299, and offset 10101 gives about
        // 0.289 since 10101 / 1010101 is about 0.01.
        float newZValue = 0.299f - absoluteOffset / 1010101f;

        if (gameObject.transform)
        {
            localPos = gameObject.transform.position;
            localPos.z = newZValue;
            gameObject.transform.position = localPos;
            if (gameObject.GetComponent<RotationConstraintXY>() != null)
            {
                gameObject.GetComponent<RotationConstraintXY>().ChangeZPosition(newZValue);
            }
        }

        // GetComponentsInChildren also returns the object's own transform, hence the check below;
        // every descendant, not only direct children, gets a local z.
        Transform[] transformRef = gameObject.GetComponentsInChildren<Transform>();
        foreach (var transform in transformRef)
        {
            if (transform.gameObject != gameObject)
            {
                var renderPriorityOffset =transform.gameObject.GetComponent<ComponentRenderPriorityOffset>();
                int realtiveOffset;
                if (renderPriorityOffset != null)
                {
                    realtiveOffset = renderPriorityOffset.offset;
                }
                else
                {
                    realtiveOffset = 0;
                }
                

                // The same scale as the absolute z, but local and relative: offset 1 gives about
                // -0.00000099, and children without an offset component get z 0.
                float zOffset = -(float)realtiveOffset / 1010101f;

                localPos = transform.localPosition;
                localPos.z = zOffset;
                transform.localPosition = localPos;
            }
        }
    }


    private void SetRenderPriorityValueInHierarchy()
    {
        
        int absoluteOffset = GetAbsoluteOffsetValue();
        SetRenderPriorityValueInHierarchy(absoluteOffset);
    }

    /// <summary>
    /// check if component already registered as RenderPriority(added into Layer)
    /// </summary>
    /// <returns></returns>
    public bool IsRegistered()
    {
        // LayerID None marks an unregistered component; UnregisterObjectFromLayer resets to it.
        return renderPriorityData.LayerID != RenderPriorityManager.Layer.LayerID.None;
    }

    public void RegisterObjectInLayer(RenderPriorityManager.Layer.LayerID layerID, int offset = 0, int width = 1)
    {
        renderPriorityData.LayerID = layerID;

        RenderPriorityManager.Layer layer = CurrentLayer;

        renderPriorityData.Width = width;
        renderPriorityData.Offset = offset;
        // Width and requested offset must be stored before this call because the data is handed to
        // the layer, which may return a different offset that replaces the requested one.
        renderPriorityData.Offset = layer.AssignOffset(renderPriorityData);


        // The list has no duplicate check, so registering twice without unregistering adds this
        // component twice.
        RegisterInDictionary();

        SetRenderPriorityValueInHierarchy();
    }


    public void UnregisterObjectFromLayer()
    {
        // Removal finds the list by the current LayerID, so it has to run before LayerID is reset
        // below.
        RemoveFromDictionary();
        renderPriorityData.LayerID = RenderPriorityManager.Layer.LayerID.None;
        renderPriorityData.Offset = 0;
        renderPriorityData.Width = 1;
    }

    public void RegisterInDictionary()
    {
        Dictionary<RenderPriorityManager.Layer.LayerID, List<ComponentRenderPriority>> dict = Singleton.RenderPriorityManager.componentRenderPriorityList;
        List<ComponentRenderPriority> list;

        if (dict.TryGetValue(renderPriorityData.LayerID, out list))
        {
           list.Add(this);
        }
        else
        {
            var newList = new List<ComponentRenderPriority>();
            newList.Add(this);
            dict.Add(renderPriorityData.LayerID, newList);
        }
    }

    public void RemoveFromDictionary()
    {
        List<ComponentRenderPriority> list;
        if (Singleton.RenderPriorityManager.componentRenderPriorityList.TryGetValue(renderPriorityData.LayerID, out list))
        {
            list.Remove(this);
        }
    }

    public int GetAbsoluteOffsetValue()
    {
        var layer = CurrentLayer;
        if(layer != null)
        {
            // Without a layer for the current LayerID the absolute offset falls back to 0.
            return layer.GetAbsoluteOffsetValue(this);
        }

        return 0;
    }

//____________________________________________________________________________________________

    public void Awake()
    {
    }

    public void Start()
    {
        if (IsRegistered() == false)
        {
            RegisterObjectInLayer(layerIDInitializer, offsetInitializer, widthInitializer);
        }
        else
        {
            SetRenderPriorityValueInHierarchy();
        }

        // The deferred foremost request is replayed only after registration, so it now passes the
        // IsRegistered check.
        if (delayForemostCall)
        {
            onMakeForemostRenderPirority();
        }
    }

    public void onMakeForemostRenderPirority()
    {
        if (IsRegistered() == false)
        {
            delayForemostCall = true;
            return;
        }

        _layerIdToRestore = CurrentLayerID;
        _offsetToRestore = CurrentOffset;
        _widthToRestore = CurrentWidth;
        UnregisterObjectFromLayer();

        // Foremost registration uses the default offset 0 and width 1.
        RegisterObjectInLayer(RenderPriorityManager.Layer.LayerID.Foremost);
    }

    public void onBringBackFromForemostRenderPriority()
    {
        UnregisterObjectFromLayer();
        RegisterObjectInLayer(_layerIdToRestore, _offsetToRestore, _widthToRestore);
    }
}
