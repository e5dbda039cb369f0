/// <summary>
/// Edit-mode laboratory room. Once built, the room's options button opens the laboratory popup
/// for this room.
/// </summary>
public class LaboratoryRoomEdit : BaseRoomEdit
{
	public override bool ShouldOptionsBeAvaliable()
	{
		return !_isUnderConstruction;
	}

	public override string GetOptionsButtonText()
	{
		return Singleton.TextManager.GetText("LABORATORY_OPTIONS");
	}

	public override string GetOptionsIconSpriteName()
	{
		return "laboratory";
	}

	public override void RoomOptionsButtonHandler()
	{
		DataManager.CastleDataManager.CastleData.RoomData roomData = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(_roomName);
		Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.LABORATORY_POPUP, new LaboratoryPopup.LaboratoryPopupParams(roomData, 0.2f), false);
	}
}
