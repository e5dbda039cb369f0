/// <summary>
/// Edit-mode ammo storage room. Once built, the room's options button opens the ammo storage popup
/// for this room.
/// </summary>
public class AmmoStorageRoomEdit : BaseRoomEdit
{
	public override bool ShouldOptionsBeAvaliable()
	{
		return !_isUnderConstruction;
	}

	public override string GetOptionsButtonText()
	{
		return Singleton.TextManager.GetText("AMMO_STORAGE_OPTIONS");
	}

	public override string GetOptionsIconSpriteName()
	{
		return "ammo_storage";
	}

	public override void RoomOptionsButtonHandler()
	{
		AmmoStoragePopup.AmmoStoragePopupParams popupParams = new AmmoStoragePopup.AmmoStoragePopupParams(0.2f);
		popupParams.StorageRoomRef = this;
		Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.AMMO_STORAGE_POPUP, popupParams, false);
	}
}
