/*
 * Arrow button on a room that opens the upgrade popup for that room. SetParentRoom must be called
 * before a click, because the handler reads the room name from the parent's BaseRoom. It then
 * looks the room up in castle data and opens the popup only when the room is not under
 * construction.
 */
using UnityEngine;

public class UpgradeNotificationButton : BaseButton
{
	#region HELPERS
	/// <summary>
	/// Carries a transition time and whether the notification shows or hides.
	/// </summary>
	public class UpgradeNotificationEvents
	{
		public enum EventType
		{
			SHOW,
			HIDE,
		}

		public UpgradeNotificationEvents(float time, EventType evt)
		{
			transitionTime = time;
			eventType = evt;
		}

		public float transitionTime;
		public EventType eventType;
	}
    #endregion

    #region Private Fields
    private GameObject parentRoom;

    #endregion

    #region GameObject
    // Use this for initialization
    protected override void Start ()
	{
		base.Start();
		GetComponent<BaseButton>().OnClickAction += OnArrowButtonClick;
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
    public void SetParentRoom(GameObject go)
    {
        parentRoom = go;
    }

    void OnArrowButtonClick( GameObject go )
	{
        string roomName = parentRoom.GetComponent<BaseRoom>().GetRoomName();
        DataManager.CastleDataManager.CastleData.RoomData roomData = Singleton<DataManager>.Instance.CastleManager.Viewer.GetRoomByName(roomName);
        if (roomData.IsUnderConstruction == false)
        {
            Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.UPGRADE_POPUP, new UpgradePopup.UpgradePopupParams(roomData));
        }
	}
	#endregion
}
