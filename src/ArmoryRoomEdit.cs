/// <summary>
/// Edit-mode twin of ArmoryRoomBattle. Once built, the room's options button opens the armory
/// popup for this room.
/// </summary>
public class ArmoryRoomEdit : BaseRoomEdit
{
	public override bool ShouldOptionsBeAvaliable()
	{
		return !_isUnderConstruction;
	}

	public override string GetOptionsButtonText()
	{
		return Singleton.TextManager.GetText("ARMORY_OPTIONS");
	}

	public override string GetOptionsIconSpriteName()
	{
		return "armory";
	}

	public override void RoomOptionsButtonHandler()
	{
		DataManager.CastleDataManager.CastleData.RoomData roomData = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(_roomName);
		Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.ARMORY_POPUP, new ArmoryPopup.ArmoryPopupParams(roomData, true, 0.2f), false);
	}
}
