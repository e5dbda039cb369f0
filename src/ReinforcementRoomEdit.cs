/*
 * A fortification editor that can destroy its room for a partial refund or flip it between its
 * LEFT and RIGHT variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ReinforcementRoomEdit : BaseRoomEdit
{
    /// <summary>
    /// Fraction of the price handed back on destruction: 0.1 is one tenth.
    /// </summary>
    private const float FORTIFICATION_RETURNED_PRICE_PERCENTAGE = 0.1f;
    
	public bool flipAble = false;

    public void DestroyFortification()
    {
        Usefull.Request.PostDestroyFortification(_roomName, null, null);
        PriceBonusData refund = new PriceBonusData(_roomType, PriceBonusData.PBDType.PBD_ROOM, _roomLevel);
        Singleton.ShoppingMall.IDecideToReturnThisPreciousPriceBonusData(refund, FORTIFICATION_RETURNED_PRICE_PERCENTAGE);
        Singleton.CastleManager.DebugRemoveSelectedRoom();
        GameObject.Destroy(upgradeNotificationGO);
    }

    /// <summary>
    /// Gets the mirrored room type from the object name by swapping LEFT and RIGHT; a name with
    /// neither returns without doing anything, and a name with both has its LEFT replaced.
    /// </summary>
    public virtual void Flip()
    {        
        string key = string.Empty;

        if (name.Contains("LEFT")) { key = name.Replace("LEFT", "RIGHT"); }
        else if (name.Contains("RIGHT")) { key = name.Replace("RIGHT", "LEFT"); }
        else { return; }

        // Drops the last 7 characters, which is the "(Clone)" suffix Unity puts at the end of
        // instantiated objects' names, so "X_LEFT(Clone)" yields "X_RIGHT".
        if (key.Contains("(Clone)")) { key = key.Remove(key.Length - 7); }

        Usefull.Request.PostFlipFortification(_roomName, null, null);

        // Enum.Parse throws if the swapped name is not a RoomType member, and by then the flip
        // request has already been posted.
        DataManager.CastleDataManager.CastleData.RoomType fortificationType = (DataManager.CastleDataManager.CastleData.RoomType)System.Enum.Parse(typeof(DataManager.CastleDataManager.CastleData.RoomType), key);
        GameObject.Destroy(upgradeNotificationGO);

        // Removes the saved room, then creates the mirrored one at the same position, level and
        // layout. It then drops this object from the castle's room list, pushes the profile and
        // destroys this object.
        DataManager.CastleDataManager.CastleData.RoomData actualRoom = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(_roomName);
        Singleton.DataManager.CastleManager.Writer.RemoveRoom(actualRoom);

        Singleton.CastleManager.InstantiateReinforcementRoom(fortificationType, _roomLevel, transform.position.x, transform.position.y, actualRoom.RoomLayoutID);
        Singleton.CastleManager.myCastle.Rooms.Remove(gameObject);

        Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
        GameObject.DestroyObject(gameObject);
        Singleton.CastleManager.myCastle.GetComponent<Castle>().SetFlagInProperPosition();
    }
}
