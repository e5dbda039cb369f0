/*
 * Battle room that adds nothing to BaseRoomBattle; Initialize only forwards to the base.
 */
using UnityEngine;
using static DataManager;

public class ArmoryRoomBattle : BaseRoomBattle
{
    public override void Initialize(string name, string balconomyId, CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
    {
        base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);
    }
}
