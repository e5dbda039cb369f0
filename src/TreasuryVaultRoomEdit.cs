/*
 * A storage room editor that reports GOLD as the resource it holds.
 */
using UnityEngine;

public class TreasuryVaultRoomEdit : BaseResourceStorageRoomEdit
{
    public override ResourceManager.ResourceType GetTypeOfResourceFromThisRoom()
    {
        return ResourceManager.ResourceType.GOLD;
    }
}
