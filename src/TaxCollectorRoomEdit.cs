/*
 * A production room editor that reports GOLD as the resource it produces.
 */
using UnityEngine;

public class TaxCollectorRoomEdit : BaseResourceProductionRoomEdit
{
    public override ResourceManager.ResourceType GetTypeOfResourceFromThisRoom()
    {
        return ResourceManager.ResourceType.GOLD;
    }
}
