/*
 * A storage room editor that reports MANA as the resource it holds.
 */
using Holoville.HOTween;
using UnityEngine;

public class MixtureStorageRoomEdit : BaseResourceStorageRoomEdit
{
    public override ResourceManager.ResourceType GetTypeOfResourceFromThisRoom()
    {
        return ResourceManager.ResourceType.MANA;
    }
}
