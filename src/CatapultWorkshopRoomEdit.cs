using UnityEngine;

public class CatapultWorkshopRoomEdit : BaseRoomEdit
{
	/// <summary>
	/// Seconds between construction finishing and the catapult visual upgrade, leaving time for the
	/// puff particle to cover the swap.
	/// </summary>
	private const float CATAPULT_CHANGE_TIMEOUT = 0.4f;
	private Timer _catapultChangeTimeout = new Timer();

	public override void Start()
	{
		base.Start();

		// Subscribe to room events
		Singleton.CastleManager.OnCastleRoomEvent += CastleManager_OnCastleRoomEvent;
	}

	protected override void OnDestroy()
	{
		// Unsubscribe from room events
		if(Singleton.IsValid)
		{
			Singleton.CastleManager.OnCastleRoomEvent -= CastleManager_OnCastleRoomEvent;
		}

		// Unhooks the timer handler in case the room is destroyed while the delay is still
		// pending.
		_catapultChangeTimeout.OnTimeElapsed -= OnCatapultChangeTimeout;

		base.OnDestroy();
	}

	public override bool ShouldOptionsBeAvaliable()
	{
		return !_isUnderConstruction;
	}

	public override string GetOptionsButtonText()
	{
		return Singleton.TextManager.GetText("CATAPULT_WORKSHOP_OPTIONS");
	}

	public override string GetOptionsIconSpriteName()
	{
		return "catapult_workshop";
	}

	public override void RoomOptionsButtonHandler()
	{
		DataManager.CastleDataManager.CastleData.RoomData roomData = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(_roomName);
		Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CATAPULT_WORKSHOP_POPUP, new CatapultWorkshopPopup.CatapultWorkshopPopupParams(roomData, 0.2f), false);
	}

	/// <summary>
	/// Castle manager room event handler
	/// </summary>
	void CastleManager_OnCastleRoomEvent(CastleManager.RoomEventType roomEventState, GameObject roomRef)
	{
		// React only to event we are interested in
		switch (roomEventState)
		{
			case CastleManager.RoomEventType.ROOM_CONSTRUCTION_FINISHED:
				if (roomRef == this.gameObject)
				{
					// Show puff over
					Singleton.ParticleManager.SpawnParticleControl("Puff_05", Singleton.CatapultManager.Catapult.transform.position, 20, 1, true);

					// Start waiting for animation, to update the catapult after it
					_catapultChangeTimeout.OnTimeElapsed += OnCatapultChangeTimeout;
					_catapultChangeTimeout.Start(CATAPULT_CHANGE_TIMEOUT);
				}
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Finished waiting for puff animation
	/// </summary>
	private void OnCatapultChangeTimeout()
	{
		_catapultChangeTimeout.OnTimeElapsed -= OnCatapultChangeTimeout;

		// Get level of Catapult Workshop room
		int workshop_level = Singleton.DataManager.CastleManager.Viewer.GetCatapultWorkshopRoomLevel();

		// Just in case it is still 0
		if (workshop_level == 0)
		{
			workshop_level = 1;
		}

		// Set Catapult level equal to Catapult Workshop level 
		Singleton.CatapultManager.VisualUpgradeCatapultToLevel(workshop_level);
	}
}
