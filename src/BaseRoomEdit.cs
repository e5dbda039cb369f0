/*
 * Base behaviour for a room in the castle editing view. Initialize sizes a 2D collider to the
 * room's grid footprint, creates a construction progress bar when needed, and spawns the character
 * animator. Start wires click and drag input to the castle manager and registers for
 * upgrade-notification events. LateUpdate keeps the progress bar and upgrade icon over the room on
 * screen, and ResolveUpgradableIconState decides whether the upgrade icon should exist. OnDestroy
 * unhooks the handlers and destroys the GUI objects; virtual members with empty defaults let
 * subclasses supply the options button.
 */
using System;
using static DataManager.CastleDataManager.CastleData;
using GUIAnimation;
using UnityEngine;

public class BaseRoomEdit : BaseFunctionalRoom
{
	public GameObject characterAnchor;

	public GameObject characterAnimatorPrefab;

	protected GUIWidgetInput _widgetInput;

	protected GameObject progressBarGO;

	protected GameObject textFixedGO;

	protected GameObject upgradeNotificationGO;

	protected GameObject characterInstance;

	/// <summary>
	/// Set in Start to 0.7 room heights below the transform; for example, a height of 2 gives y =
	/// -1.4.
	/// </summary>
	private Vector3 upgradableOffset;

	/// <summary>
	/// Keeps the progress bar 1.5 world units above the room's transform.
	/// </summary>
	private Vector3 progressBaroffset = new Vector3(0f, 1.5f, 0f);

	public override void Start()
	{
		base.Start();
		upgradableOffset = new Vector3(0f, (0f - RoomHeight) * 0.7f, 0f);
		// If a GUIWidgetInput is already present, nothing is added or subscribed and _widgetInput
		// stays null, so OnDestroy also skips unhooking.
		if (base.gameObject.GetComponent<GUIWidgetInput>() == null)
		{
			_widgetInput = base.gameObject.AddComponent<GUIWidgetInput>();
			_widgetInput.onClick += OnRoomClickedInEditMode;
			// Dragging rooms around is enabled only in the main scene; clicking to select works in
			// any scene.
			if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN)
			{
				_widgetInput.onDragDrop += OnRoomDragDropInEditMode;
			}
		}
		Singleton.SiEventManager.RegisterEventHandler<UpgradeNotificationButton.UpgradeNotificationEvents>(OnEventRefresh);
	}

	protected override void OnDestroy()
	{
		if (_widgetInput != null)
		{
			_widgetInput.onClick -= OnRoomClickedInEditMode;
			// Removing the drag handler when it was never added, outside the main scene, has no
			// effect on a C# event.
			_widgetInput.onDragDrop -= OnRoomDragDropInEditMode;
		}
		if (Singleton.IsValid)
		{
			Singleton.SiEventManager.UnregisterEventHandler<UpgradeNotificationButton.UpgradeNotificationEvents>(OnEventRefresh);
		}
		if (textFixedGO != null)
		{
			UnityEngine.Object.Destroy(textFixedGO);
		}
		if (upgradeNotificationGO != null)
		{
			UnityEngine.Object.Destroy(upgradeNotificationGO);
		}
		base.OnDestroy();
	}

	public virtual void LateUpdate()
	{
		if (progressBarGO != null)
		{
			progressBarGO.SetWorldPosition(MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(base.transform.position + progressBaroffset));
		}
		if (upgradeNotificationGO != null)
		{
			upgradeNotificationGO.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(base.transform.position + upgradableOffset);
		}
	}

	public virtual void EditUpdate()
	{
	}

	public override void Initialize(string name, string balconomyId, DataManager.CastleDataManager.CastleData.RoomType roomType, int roomLevel, bool isUnderConstruction)
	{
		base.Initialize(name, balconomyId, roomType, roomLevel, isUnderConstruction);
		// FinishConstruction clears this flag, and ResolveUpgradableIconState reads it to remove
		// the upgrade icon during construction.
		_isUnderConstruction = isUnderConstruction;
		BoxCollider2D boxCollider2D;
		if (base.gameObject.GetComponent<BoxCollider2D>() == null)
		{
			boxCollider2D = (BoxCollider2D)base.gameObject.AddComponent(typeof(BoxCollider2D));
		}
		else
		{
			boxCollider2D = base.gameObject.GetComponent<BoxCollider2D>();
		}
		// Covers width × height grid cells; for example, 3 × 2 cells with a grid size of 1 gives 3
		// × 2 units. Converting the Vector3 to the collider's Vector2 size drops the 0.2 depth.
		boxCollider2D.size = new Vector3((float)RoomWidth * BaseRoom.RoomGridSize, (float)RoomHeight * BaseRoom.RoomGridSize, 0.2f);
		// A progress bar is created only once, only while under construction, and only when the
		// castle source is 0.
		if (progressBarGO == null && isUnderConstruction && Singleton.CastleManager.GetCastleSource() == 0)
		{
			progressBarGO = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Controls/ProgressBarControl"));
			SceneGuiLayoutBase sceneGuiLayoutBase = UnityEngine.Object.FindObjectOfType<SceneGuiLayoutBase>();
			progressBarGO.transform.parent = sceneGuiLayoutBase.transform;
			progressBarGO.GetComponent<ComponentRenderPriorityOffset>().offset = 10;
			progressBarGO.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
			progressBarGO.SetWorldPosition(MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(base.transform.position + progressBaroffset));
		}
		// The character is spawned only once, and only when both the prefab and the anchor are
		// assigned.
		if (!(characterInstance == null) || !(characterAnimatorPrefab != null) || !(characterAnchor != null))
		{
			return;
		}
		// The prefab's scale is captured and reapplied after parenting, so the instance keeps its
		// authored local scale under the anchor.
		Vector3 localScale = characterAnimatorPrefab.transform.localScale;
		characterInstance = (GameObject)UnityEngine.Object.Instantiate(characterAnimatorPrefab);
		characterInstance.transform.parent = characterAnchor.transform;
		characterInstance.transform.localScale = localScale;
		characterInstance.transform.localPosition = Vector3.zero;
	}

	public virtual string GetUpgradeDescription()
	{
		return string.Empty;
	}

	public void UpdateConstuctionTime(TimeSpan remainingTime)
	{
		// Total duration is taken for the level being built, the current level plus 1, so the bar
		// receives both the remaining and the total time.
		float roomLevelConstructionTime = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelConstructionTime(_balconomyRoomId, _roomLevel + 1);
		if (progressBarGO != null)
		{
			progressBarGO.GetComponent<ProgressBarControl>().SetRemainingTime(remainingTime, roomLevelConstructionTime);
		}
	}

	public virtual void FinishConstruction(bool showParticles)
	{
		if (progressBarGO != null)
		{
			UnityEngine.Object.DestroyObject(progressBarGO);
		}
		// With particles requested and a board present, the board plays its end effect; otherwise
		// the board object is destroyed straight away.
		if (_constructionDecorPrefab != null && showParticles)
		{
			_constructionDecorPrefab.GetComponent<ConstructionBoard>().SpawnEndContructionParticles();
		}
		else
		{
			UnityEngine.Object.DestroyObject(_constructionDecorPrefab);
		}
		_isUnderConstruction = false;
	}

	private void OnRoomClickedInEditMode(GameObject go)
	{
		// Clicks are ignored while a new room is being placed.
		if (!Singleton.CastleManager.IsNewRoomOnScene())
		{
			Singleton.CastleManager.RoomSelectHandler(base.gameObject);
		}
	}

	private void OnRoomDragDropInEditMode(GUIWidgetInput.DragDesc dragDesc)
	{
		switch (dragDesc.dragState)
		{
		case GUIWidgetInput.DragDesc.DragState.DRAG_START:
			// Each drag phase acts only when the dragged object is the currently selected room.
			if (Singleton.CastleManager.IsThisGOisSelectedRoom(dragDesc.go))
			{
				Singleton.CastleManager.RoomDragStartHandler(base.gameObject);
				// Camera input stays blocked from drag start until drop or cancel, so moving a
				// room does not also pan the camera.
				Singleton.CameraManager.MainMenuCameraOperator.BlockCameraInput(true);
				Singleton.CastleManager.myCastle.GetComponent<Castle>().HideFlagForDrag();
			}
			break;
		case GUIWidgetInput.DragDesc.DragState.DRAG:
			if (Singleton.CastleManager.IsThisGOisSelectedRoom(dragDesc.go))
			{
				Singleton.CastleManager.RoomDragHandler(base.gameObject, dragDesc.v3ObjectDragPointPositionWithOffset);
			}
			break;
		case GUIWidgetInput.DragDesc.DragState.DROP:
			if (Singleton.CastleManager.IsThisGOisSelectedRoom(dragDesc.go))
			{
				// Drop and cancel both go to RoomDropHandler and differ only in this last flag:
				// false here, true on DRAG_CANCEL.
				Singleton.CastleManager.RoomDropHandler(base.gameObject, dragDesc.v3ObjectDragPointPositionWithOffset, false);
				Singleton.CameraManager.MainMenuCameraOperator.BlockCameraInput(false);
			}
			break;
		case GUIWidgetInput.DragDesc.DragState.DRAG_CANCEL:
			if (Singleton.CastleManager.IsThisGOisSelectedRoom(dragDesc.go))
			{
				Singleton.CastleManager.RoomDropHandler(base.gameObject, dragDesc.v3ObjectDragPointPositionWithOffset, true);
				Singleton.CameraManager.MainMenuCameraOperator.BlockCameraInput(false);
			}
			break;
		}
	}

	public virtual void RoomOptionsButtonHandler()
	{
	}

	public void RoomInfoButtonHandler()
	{
		InfoPopup.InfoPopupParams infoPopupParams = new InfoPopup.InfoPopupParams(base.gameObject, 0.2f);
		Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.INFO_POPUP, infoPopupParams, false);
	}

	public virtual string GetOptionsButtonText()
	{
		return string.Empty;
	}

	public virtual string GetOptionsIconSpriteName()
	{
		return string.Empty;
	}

	public virtual bool ShouldOptionsBeAvaliable()
	{
		return false;
	}

	public virtual void SpawnFixedParticleText(string textToShow, int renderPriorityOffset)
	{
		// Only the most recent fixed text is held in textFixedGO, and OnDestroy destroys that one.
		textFixedGO = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Controls/TextParticle")) as GameObject;
		MainSceneLayout mainSceneLayout = UnityEngine.Object.FindObjectOfType<MainSceneLayout>();
		textFixedGO.name = textToShow + "TextParticle";
		textFixedGO.transform.parent = mainSceneLayout.transform;
		textFixedGO.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(base.transform.position);
		ComponentRenderPriorityOffset component = textFixedGO.GetComponent<ComponentRenderPriorityOffset>();
		// An offset of zero or less leaves the prefab's render priority unchanged.
		if (component != null && renderPriorityOffset > 0)
		{
			component.offset = renderPriorityOffset;
			component.SetRenderQueueValue();
		}
		textFixedGO.GetComponent<TextParticle>().SetStillText(textToShow, base.gameObject);
	}

	public virtual void SpawnFlyParticleText(string textToShow, ResourceManager.ResourceType resType)
	{
		// The flying text is not stored in a field, so OnDestroy does not remove it.
		GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Controls/TextParticle")) as GameObject;
		MainSceneLayout mainSceneLayout = UnityEngine.Object.FindObjectOfType<MainSceneLayout>();
		gameObject.transform.parent = mainSceneLayout.transform;
		gameObject.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(base.gameObject.transform.position);
		gameObject.GetComponent<TextParticle>().StartFlyEffect(textToShow, resType, base.gameObject, 1f, -1f);
	}

	public virtual void SpawnUpgradableIcon()
	{
		upgradeNotificationGO = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Controls/UpgradeIndicator")) as GameObject;
		// The icon starts hidden; OnEventRefresh shows it on a SHOW event.
		upgradeNotificationGO.GetComponent<BaseControl>().Hide(0f);
		upgradeNotificationGO.name = _roomName + "UpgradeIndicator";
		MainSceneLayout mainSceneLayout = UnityEngine.Object.FindObjectOfType<MainSceneLayout>();
		upgradeNotificationGO.transform.parent = mainSceneLayout.transform;
		upgradeNotificationGO.transform.position = MathUtils.CameraUtils.WorldPositionToGuiScreenPosition(base.gameObject.transform.position + upgradableOffset);
		upgradeNotificationGO.GetComponent<UpgradeNotificationButton>().SetParentRoom(base.gameObject);
	}

	private void OnEventRefresh(UpgradeNotificationButton.UpgradeNotificationEvents eventValue)
	{
		// On SHOW, whether the icon should exist is decided first, so a freshly spawned icon is
		// shown too; any other event only hides an existing icon.
		if (eventValue.eventType == UpgradeNotificationButton.UpgradeNotificationEvents.EventType.SHOW)
		{
			ResolveUpgradableIconState();
			if (upgradeNotificationGO != null)
			{
				upgradeNotificationGO.GetComponent<BaseControl>().Show(eventValue.transitionTime);
			}
		}
		else if (upgradeNotificationGO != null)
		{
			upgradeNotificationGO.GetComponent<BaseControl>().Hide(eventValue.transitionTime);
		}
	}

	public int GetRoomLevel()
	{
		return _roomLevel;
	}

	public virtual void ResolveUpgradableIconState()
	{
		// When no saved data exists for this room name, the icon is left as it is.
		if (Singleton.DataManager.CastleManager.Viewer.GetRoomByName(_roomName) == null)
		{
			return;
		}
		// Rooms under construction never keep an upgrade icon.
		if (_isUnderConstruction)
		{
			if (upgradeNotificationGO != null)
			{
				UnityEngine.Object.Destroy(upgradeNotificationGO);
			}
		}
		else if (upgradeNotificationGO == null)
		{
			// Spawning needs three checks to pass. The current throne level must allow a higher
			// level for this room, the player must afford the next level, and the throne must meet
			// that level's requirement. For example, at room level 2 the price and throne
			// requirement for level 3 are checked.
			if (Singleton.DataManager.BalconomyManager.Viewer.GetRoomMaxLevelForThroneAtLevel(_balconomyRoomId, Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel()) > _roomLevel)
			{
				PriceBonusData priceBonus = new PriceBonusData(_roomType, PriceBonusData.PBDType.PBD_ROOM_UPGRADE, _roomLevel + 1);
				if (Singleton.ShoppingMall.DoIHaveEnoughMoneyToBuyThisPreciousStuff(priceBonus, false))
				{
					int roomLevelForRequiedThroneLevel = Singleton.DataManager.BalconomyManager.Viewer.GetThroneRoomLevelNeedeedForRoomOnLevel(_balconomyRoomId, _roomLevel + 1);
					if (Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel() >= roomLevelForRequiedThroneLevel)
					{
						SpawnUpgradableIcon();
					}
				}
			}
		}
		else if (Singleton.DataManager.BalconomyManager.Viewer.GetRoomMaxLevelForThroneAtLevel(_balconomyRoomId, Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel()) > _roomLevel)
		{
			// An existing icon is kept only while all three checks still pass; failing any one
			// destroys it.
			PriceBonusData priceBonus2 = new PriceBonusData(_roomType, PriceBonusData.PBDType.PBD_ROOM_UPGRADE, _roomLevel + 1);
			if (Singleton.ShoppingMall.DoIHaveEnoughMoneyToBuyThisPreciousStuff(priceBonus2, false))
			{
				int roomLevelForRequiedThroneLevel2 = Singleton.DataManager.BalconomyManager.Viewer.GetThroneRoomLevelNeedeedForRoomOnLevel(_balconomyRoomId, _roomLevel + 1);
				if (Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel() < roomLevelForRequiedThroneLevel2)
				{
					UnityEngine.Object.Destroy(upgradeNotificationGO);
				}
			}
			else
			{
				UnityEngine.Object.Destroy(upgradeNotificationGO);
			}
		}
		else
		{
			UnityEngine.Object.Destroy(upgradeNotificationGO);
		}
	}
}
