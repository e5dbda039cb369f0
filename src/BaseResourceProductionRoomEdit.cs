/*
 * Drives a production room's collect notification and boost visuals. Initialize subscribes to the
 * castle manager's room events and, in the main scene, restores a boost that the saved room data
 * says is still active. OnCastleRefresh then starts the boost on boost events and stops it on
 * selection events, for this room only. Outside code calls UpdateProduction with the amount
 * waiting, which creates, recolours or destroys a floating notification button. LateUpdate keeps
 * that button over the room, and Update shows it again three seconds after a click hid it. A click
 * collects through CollectButtonHandler, which also plays the gold or mana sound.
 */
using System;
using static DataManager.CastleDataManager.CastleData;
using GUIAnimation;
using UnityEngine;

public abstract class BaseResourceProductionRoomEdit : BaseRoomEdit
{
	public GameObject textParticlePrefab;

	public GameObject notificationPrefab;

	public GameObject boostDecorPrefab;

	/// <summary>
	/// Fraction of room capacity that the uncollected amount must exceed before the notification
	/// appears; for example, a capacity of 1000 gives a threshold of 300.
	/// </summary>
	private static float showNotificationTriger = 0.3f;

	/// <summary>
	/// Created on demand by UpdateProduction and destroyed there or in OnDestroy; null means no
	/// notification exists.
	/// </summary>
	private GameObject notificationButton;

	/// <summary>
	/// Records whether the notification background is currently tinted red, so the colour is only
	/// changed when the free-space state flips.
	/// </summary>
	private bool redSet;

	/// <summary>
	/// Real UTC time of the last notification click; Update measures the three-second delay from
	/// this value.
	/// </summary>
	private DateTime notificationClicked = default(DateTime);

	public override void Initialize(string name, string balconomyId, DataManager.CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
	{
		base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);
		// Removing the handler before adding it keeps a single subscription when Initialize runs
		// more than once on the same room.
		Singleton.CastleManager.OnCastleRoomEvent -= OnCastleRefresh;
		Singleton.CastleManager.OnCastleRoomEvent += OnCastleRefresh;
		if (isUnderConstruction)
		{
			// A room going into construction loses any boost decor.
			StopBoost();
		}
		// Only the main scene consults the saved room data to restore a boost that is already
		// running.
		if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN)
		{
			DataManager.CastleDataManager.CastleData.RoomData roomByName = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(_roomName);
			if (roomByName != null)
			{
				// The cast expects the record under this room name to be a production room; any
				// other record type throws InvalidCastException.
				ProductionRoomData prodRoom = (ProductionRoomData)roomByName;
				if (Singleton.CastleManager.IsProductionRoomAlreadyBoosted(prodRoom))
				{
					StartBoost();
				}
			}
		}
	}

	public override void Update()
	{
		base.Update();
		// Acts only while the button exists but is inactive, which is the state a click leaves it
		// in.
		if (!(notificationButton == null) && !notificationButton.GetComponent<BaseControl>().IsActive())
		{
			TimeSpan timeSpan = Singleton.TimeMachine.GetRealUtcTime().Subtract(notificationClicked);
			double totalSeconds = timeSpan.TotalSeconds;
			// After more than three seconds the button is shown again; if UpdateProduction has
			// since destroyed it, the null check above skips this.
			if (totalSeconds > 3.0)
			{
				notificationButton.GetComponent<BaseControl>().Show(0.2f);
			}
		}
	}

	protected override void OnDestroy()
	{
		if (Singleton.IsValid)
		{
			Singleton.CastleManager.OnCastleRoomEvent -= OnCastleRefresh;
		}
		if (notificationButton != null)
		{
			notificationButton.GetComponent<GUIWidgetInput>().onPress -= OnNotificationButtonClick;
			UnityEngine.Object.Destroy(notificationButton);
		}
		base.OnDestroy();
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		if (notificationButton != null)
		{
			// Projects the room's world position into GUI screen space every frame, so the button
			// follows camera movement.
			notificationButton.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(base.transform.position);
		}
	}

	public void UpdateProduction(float resourceToCollect)
	{
		// Capacity is looked up in the balancing data by room id, level and the resource type's
		// name.
		float roomCapacity = Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(_balconomyRoomId, _roomLevel, GetTypeOfResourceFromThisRoom().ToString());
		// While the tutorial runs, or while the amount is at or below the threshold, the final
		// else branch removes any existing button.
		if (resourceToCollect > roomCapacity * showNotificationTriger && !Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
		{
			if (notificationButton == null)
			{
				// The first time the threshold is crossed, the button is built under the main
				// scene layout, its press is hooked, and it is shown.
				notificationButton = (GameObject)UnityEngine.Object.Instantiate(notificationPrefab);
				MainSceneLayout mainSceneLayout = UnityEngine.Object.FindObjectOfType<MainSceneLayout>();
				notificationButton.transform.parent = mainSceneLayout.transform;
				notificationButton.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(base.transform.position);
				notificationButton.GetComponent<GUIWidgetInput>().onPress += OnNotificationButtonClick;
				// OnNotificationButtonClick compares against this exact name before collecting.
				notificationButton.name = "resourceNotification";
				notificationButton.GetComponent<BaseControl>().InitControl(false);
				notificationButton.GetComponent<BaseControl>().Activate(false);
				notificationButton.GetComponent<BaseControl>().Show(0.2f);
				Transform[] componentsInChildren = notificationButton.GetComponentsInChildren<Transform>();
				foreach (Transform transform in componentsInChildren)
				{
					// The child named NotificationIco gets the mana or gold sprite; other resource
					// types keep the prefab's icon.
					if (transform.gameObject.name == "NotificationIco")
					{
						switch (GetTypeOfResourceFromThisRoom())
						{
						case ResourceManager.ResourceType.MANA:
							Usefull.Sprite.ChangeSprite(transform.gameObject, "mana", string.Empty);
							break;
						case ResourceManager.ResourceType.GOLD:
							Usefull.Sprite.ChangeSprite(transform.gameObject, "gold", string.Empty);
							break;
						}
					}
				}
			}
			else if (!redSet && notificationButton.GetComponent<BaseControl>().IsActive())
			{
				// When the player's storage for this resource has no free space left, the
				// background is tinted red once. This check runs only while the button is active.
				if (Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(GetTypeOfResourceFromThisRoom()) == 0)
				{
					redSet = true;
					Transform[] componentsInChildren2 = notificationButton.GetComponentsInChildren<Transform>();
					foreach (Transform transform2 in componentsInChildren2)
					{
						if (transform2.gameObject.name == "NotificationBG")
						{
							((tk2dSlicedSprite)transform2.GetComponent(typeof(tk2dSlicedSprite))).color = new Color(1f, 0.27f, 0.27f);
						}
					}
				}
			}
			else if (redSet && Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(GetTypeOfResourceFromThisRoom()) != 0)
			{
				// Free space is available again, so the background goes back to white.
				redSet = false;
				Transform[] componentsInChildren3 = notificationButton.GetComponentsInChildren<Transform>();
				foreach (Transform transform3 in componentsInChildren3)
				{
					if (transform3.gameObject.name == "NotificationBG")
					{
						((tk2dSlicedSprite)transform3.GetComponent(typeof(tk2dSlicedSprite))).color = new Color(1f, 1f, 1f);
					}
				}
			}
		}
		else if (notificationButton != null)
		{
			// Clearing the flag lets a later button start untinted, which matches a freshly
			// instantiated prefab.
			redSet = false;
			notificationButton.GetComponent<GUIWidgetInput>().onPress -= OnNotificationButtonClick;
			UnityEngine.Object.Destroy(notificationButton);
		}
	}

	public void CollectButtonHandler()
	{
		// The castle manager performs the actual collection and receives this room so it can act
		// on it.
		Singleton.CastleManager.CollectResourcesFromProductionRoom(_roomName, this);
		switch (GetTypeOfResourceFromThisRoom())
		{
		case ResourceManager.ResourceType.GOLD:
			SoundManager.PlaySFX("fxGuiGoldCollect");
			break;
		case ResourceManager.ResourceType.MANA:
			SoundManager.PlaySFX("fxGuiManaCollect");
			break;
		}
	}

	private void OnNotificationButtonClick(GUIWidgetInput.PressDesc pressDesc)
	{
		// Only the press-down phase on the notification object triggers a collection.
		if (pressDesc.pressState == GUIWidgetInput.PressDesc.PressState.PRESS && pressDesc.go.name == "resourceNotification")
		{
			CollectButtonHandler();
			// The button is hidden rather than destroyed, so Update can bring it back after three
			// seconds if resources are still waiting.
			notificationButton.GetComponent<BaseControl>().Hide(0.2f);
			notificationClicked = Singleton.TimeMachine.GetRealUtcTime();
		}
	}

	private void OnCastleRefresh(CastleManager.RoomEventType eventState, GameObject roomRef)
	{
		// Events that carry no room, or carry a different room, are ignored.
		if (!(roomRef != null) || !(roomRef == base.gameObject))
		{
			return;
		}
		switch (eventState)
		{
		case CastleManager.RoomEventType.ROOM_BOOSTED:
			StartBoost();
			break;
		case CastleManager.RoomEventType.ROOM_SELECTED:
		{
			// On selection, the boost decor is removed if the saved data says this room is no
			// longer boosted.
			DataManager.CastleDataManager.CastleData.RoomData roomByName = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(_roomName);
			if (roomByName != null)
			{
				ProductionRoomData prodRoom = (ProductionRoomData)roomByName;
				if (!Singleton.CastleManager.IsProductionRoomAlreadyBoosted(prodRoom))
				{
					StopBoost();
				}
			}
			break;
		}
		}
	}

	protected void SpawnBoostDecor()
	{
		// The public field also holds the spawned decor instance, so non-null means the decor is
		// already present and nothing is spawned.
		if (!(boostDecorPrefab != null))
		{
			boostDecorPrefab = Singleton.DataManager.PrefabLoader.InstantiateItemPrefabInCurrentTheme("BoostTrailDecor");
			// The decor is parented to the room and zeroed, then reparented to the first grid
			// cell. Reassigning the parent keeps its world position, so it stays at the room's
			// origin.
			boostDecorPrefab.transform.parent = base.transform;
			boostDecorPrefab.transform.localScale = Vector3.one;
			boostDecorPrefab.transform.localPosition = Vector3.zero;
			boostDecorPrefab.transform.parent = RoomGrid[0].transform;
			boostDecorPrefab.GetComponent<PulseBehaviour>().EnablePulsing(true);
		}
	}

	private void StartBoost()
	{
		// Skipped while decor exists, so repeated boost events do not stack more wobble
		// components.
		if (!(boostDecorPrefab != null))
		{
			for (int i = 0; i < RoomDecor.Length; i++)
			{
				if (RoomDecor[i] != null)
				{
					// SpawnBoostDecor runs once per non-null decor item, but only the first call
					// creates anything. Each of those items gets its own GellyBehaviour.
					SpawnBoostDecor();
					GellyBehaviour gellyBehaviour = RoomDecor[i].AddComponent<GellyBehaviour>();
					gellyBehaviour.period = new Vector2(4f, 0.5f);
					gellyBehaviour.periodOffset = new Vector2(4f, 0.8f);
					gellyBehaviour.amplitude = new Vector2(0.04f, 0.03f);
				}
			}
		}
	}

	private void StopBoost()
	{
		if (boostDecorPrefab != null)
		{
			// Only the decor object is destroyed here.
			UnityEngine.Object.Destroy(boostDecorPrefab);
		}
	}
}
