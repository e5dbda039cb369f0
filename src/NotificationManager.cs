/*
 * Turns the current castle state into scheduled local notifications, and cancels them when the
 * player is back in the game. InitInternal creates an Android provider and subscribes OnSceneLoad.
 * Loading the main scene, OnApplicationPause with false, or quitting cancels all pending
 * notifications. CollectAndScheduleNotification runs on pause with true and on quit. It reads the
 * construction, projectile production, research and production-room timers, schedules one
 * notification per pending event plus a come-back reminder, and then has the provider save the
 * notification ids.
 */
using static DataManager;
using System.Collections.Generic;
using UnityEngine;

public class NotificationManager : BaseSingletonObject
{
	private const int SECONDS_TO_SHOW_COME_BACK_MESSAGE = 3600;

	/// <summary>
	/// Always a NotificationProviderAndroid once InitInternal has run, which is what lets
	/// CollectAndScheduleNotification cast it back; null after DeinitInternal.
	/// </summary>
	private NotificationProviderBase _baseProvider;

	public NotificationManager()
	{
	}

	~NotificationManager()
	{
	}

	protected override void DeinitInternal()
	{
		// The unsubscribe only runs while the singleton hub is still valid.
		if (Singleton.IsValid)
		{
			Singleton.ScenesManager.OnSceneLoad -= new ScenesManager.LevelStateCallback(this.OnSceneLoad);
		}
		this._baseProvider = null;
		base.DeinitInternal();
	}

	protected override void InitInternal()
	{
		base.InitInternal();
		this._baseProvider = new NotificationProviderAndroid();
		Singleton.ScenesManager.OnSceneLoad += new ScenesManager.LevelStateCallback(this.OnSceneLoad);
	}

	public void OnApplicationPause(bool focus)
	{
		if (focus)
		{
			this.CollectAndScheduleNotification();
			return;
		}
		this._baseProvider.CancelAllLocalNotifications();
	}

	public void OnApplicationQuit()
	{
		Singleton.ScenesManager.OnSceneLoad -= new ScenesManager.LevelStateCallback(this.OnSceneLoad);
		// Cancelling first keeps notifications from an earlier schedule from staying alongside the
		// set scheduled next.
		this._baseProvider.CancelAllLocalNotifications();
		this.CollectAndScheduleNotification();
	}

	public void OnSceneLoad(ScenesManager.ESceneType scene, ScenesManager.LevelStatePhase phase)
	{
		// Phase is not checked, so the first main-scene callback at either phase cancels pending
		// notifications and unsubscribes, making this a one-time action per subscription.
		if (scene == ScenesManager.ESceneType.SCENE_MAIN)
		{
			Singleton.ScenesManager.OnSceneLoad -= new ScenesManager.LevelStateCallback(this.OnSceneLoad);
			this._baseProvider.CancelAllLocalNotifications();
		}
	}

	public void CollectAndScheduleNotification()
	{
		// Without an initialized castle viewer nothing is scheduled, not even the come-back
		// reminder.
		if (!Singleton.DataManager.CastleManager.Viewer.IsInitialized())
		{
			return;
		}
		int seconds = 0;
		List<CastleDataManager.CastleData.RoomData> underConstructionRoomsList = Singleton.DataManager.CastleManager.Viewer.GetUnderConstructionRoomsList();
		foreach (CastleDataManager.CastleData.RoomData room in underConstructionRoomsList)
		{
			// Remaining time is truncated to whole seconds; finished rooms, or rooms with under
			// one second left, give 0 or less and are skipped.
			seconds = (int)Singleton.CastleManager.GetRemainingRoomConstructionTime(room).TotalSeconds;
			if (seconds <= 0)
			{
				continue;
			}
			// Level 0 is treated as a new room; otherwise the message shows the level being
			// reached, e.g. a level 2 room reports level 3.
			if (room.Level == 0)
			{
				string text = Singleton.TextManager.GetTextParametrized("ROOM_BUILT_SUBTITLE", Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName(room.BalconomyId));
				this._baseProvider.ScheduleLocalNotification(seconds, Singleton.TextManager.GetText("ROOM_BUILT_TITLE"), text, 1, string.Empty, string.Empty);
			}
			else
			{
				string str = Singleton.TextManager.GetTextParametrized("ROOM_UPGRADED_SUBTITLE", Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName(room.BalconomyId), (room.Level + 1).ToString());
				this._baseProvider.ScheduleLocalNotification(seconds, Singleton.TextManager.GetText("ROOM_UPGRADED_TITLE"), str, 1, string.Empty, string.Empty);
			}
		}
		if (Singleton.ProjectileManager.IsSomethingProducingNow())
		{
			seconds = (int)Singleton.ProjectileManager.GetTotalProductionTime();
			if (seconds > 0)
			{
				this._baseProvider.ScheduleLocalNotification(seconds, Singleton.TextManager.GetText("PROJECTILE_READY_TITLE"), Singleton.TextManager.GetText("PROJECTILE_READY_SUBTITLE"), 1, string.Empty, string.Empty);
			}
		}
		if (Singleton.ProjectileManager.IsSomethingResearchingNow())
		{
			seconds = (int)Singleton.ProjectileManager.GetResearchRemainingTime().TotalSeconds;
			if (seconds > 0)
			{
				CastleDataManager.CastleData.AmmoResearchData researchData = Singleton.DataManager.CastleManager.Viewer.GetResearchData();
				// Without research data no research notification is sent, even when time remains.
				if (researchData != null)
				{
					this._baseProvider.ScheduleLocalNotification(seconds, Singleton.TextManager.GetText("RESEARCH_READY_TITLE"), Singleton.TextManager.GetTextParametrized("RESEARCH_READY_SUBTITLE", Singleton.DataManager.BalconomyManager.Viewer.GetProjectileName(researchData.projectileId), (researchData.projectileLevel + 1).ToString()), 1, string.Empty, string.Empty);
				}
			}
		}
		// Reset so the loop keeps the largest time-until-full; starting at 0 also drops rooms that
		// are already full.
		seconds = 0;
		List<CastleDataManager.CastleData.ProductionRoomData> productionRoomsList = Singleton.DataManager.CastleManager.Viewer.GetProductionRoomsList();
		foreach (CastleDataManager.CastleData.ProductionRoomData productionRoomDatum in productionRoomsList)
		{
			if (productionRoomDatum.IsUnderConstruction)
			{
				continue;
			}
			BalconomyDataManager.RoomLevel roomLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(productionRoomDatum.BalconomyId, productionRoomDatum.Level);
			int freeCapacity = roomLevelData.capacity - productionRoomDatum.ResourceToCollect.Quantity;
			// Example: capacity 100, 40 stored and productionRate 0.5 give 60 / 0.5 = 120 seconds.
			int secondsUntilFull = (int)((float)freeCapacity / roomLevelData.productionRate);
			if (secondsUntilFull <= seconds)
			{
				continue;
			}
			seconds = secondsUntilFull;
		}
		// Only one notification is sent, timed for when the slowest production room fills.
		if (seconds > 0)
		{
			this._baseProvider.ScheduleLocalNotification(seconds, Singleton.TextManager.GetText("PRODUCTION_ROOM_FILLED_TITLE"), Singleton.TextManager.GetText("PRODUCTION_ROOM_FILLED_SUBTITLE"), 1, string.Empty, string.Empty);
		}
		// The come-back reminder is always scheduled, one hour out.
		this._baseProvider.ScheduleLocalNotification(SECONDS_TO_SHOW_COME_BACK_MESSAGE, Singleton.TextManager.GetText("COME_BACK_TITLE"), Singleton.TextManager.GetText("COME_BACK_SUBTITLE"), 0, string.Empty, string.Empty);
		((NotificationProviderAndroid)this._baseProvider).SaveNotificationIds();
	}
}
