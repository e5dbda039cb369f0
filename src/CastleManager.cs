/*
 * Builds and runs the castle shown in the current scene: on each scene load it finds the castle
 * object, fills it with room objects from the player's profile, a downloaded castle or replay
 * data, and rebuilds an occupancy grid of room tiles. In the main scene it also handles room
 * selection, drag and drop, buying, upgrading, construction timers and resource collection from
 * production rooms. Changes are reported through OnCastleRoomEvent. The state shared across these
 * steps is the selected room, the pending inserted room, the new-room flag and the tile grid. The
 * order is fixed: OnSceneLoad BEGIN finds the scene objects, PROGRESS calls LoadCastleFromSource,
 * and that ends in InitializeCastle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static DataManager;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Reached through Singleton.CastleManager. The nested RoomGridData reads gridLayout through that
/// same singleton, so gridLayout must be created and initialized before any RoomGridData is
/// constructed.
/// </summary>
public class CastleManager : BaseSingletonObject
{
#region BASE_METHODS_AND_MEMBERS
	
	/// <summary>
	/// Subscribes to scene-load, castle-sync-pull and battle-begin events, then creates the grid
	/// layout. The layout is only positioned later, in OnSceneLoad, once a castle object has been
	/// found.
	/// </summary>
	protected	override	void	InitInternal()
	{
		base.InitInternal();
		
		// Each handler is wrapped in a new delegate instance. Removal in DeinitInternal still
		// works because delegate equality compares the target object and the method, not the
		// instance.
		Singleton.ScenesManager.OnSceneLoad += new ScenesManager.LevelStateCallback(OnSceneLoad);
		Singleton.DataManager.ProfileManager.OnCastleDataSyncPull += new DataManager.ProfileDataManager.OnCastleDataSyncPullHandler(this.OnRandomCastleDataDownloaded);
		Singleton.BattleManager.OnBattleBegin += new BattleManager.BattleBeginEvent(OnBattleBegin);

		gridLayout = new GridLayout();
	}
	
	/// <summary>
	/// Unsubscribes only while the singleton is still valid, because the other managers are reached
	/// through it. It then drops every selection and drag flag so a later re-initialization starts
	/// from an idle state.
	/// </summary>
	protected override void DeinitInternal()
	{
		if (Singleton.IsValid)
		{
			Singleton.ScenesManager.OnSceneLoad -= new ScenesManager.LevelStateCallback(OnSceneLoad);
			Singleton.DataManager.ProfileManager.OnCastleDataSyncPull -= new DataManager.ProfileDataManager.OnCastleDataSyncPullHandler(this.OnRandomCastleDataDownloaded);
			Singleton.BattleManager.OnBattleBegin -= new BattleManager.BattleBeginEvent(OnBattleBegin);
		}

		gridLayout = null;
		myCastle = null;

		_productionRoomsList.Clear();
		_inConstructionRoomsList.Clear();
		_currentlySelectedRoom = null;
		_NewRoomSituationOccured = false;
		_bRoomDragInProgress = false;

		base.DeinitInternal();
	}

#endregion
#region MEMBERS

	/// <summary>
	/// Converts between world positions and grid indexes. Its counts and gridSize set the
	/// dimensions of every RoomGridData built afterwards.
	/// </summary>
	public	GridLayout	gridLayout;
	/// <summary>
	/// Holds which room tile occupies each grid cell. Every placement validity check reads it, and
	/// it is rebuilt after each committed move or purchase.
	/// </summary>
	private RoomGridData _gridData;
	/// <summary>
	/// Picks which data set LoadCastleFromSource reads: the profile viewer, the enemy castle viewer
	/// or replay data.
	/// </summary>
	private CastleSource _castleLoadSource;
	
	/// <summary>
	/// Stores the source. For the profile source it also calls SetPlayersCastleAsEnemy on the
	/// data-side castle manager. OnRandomCastleDataDownloaded sets the cloud source before changing
	/// scenes, so the next PROGRESS phase loads the downloaded castle.
	/// </summary>
	public	void	SetCastleSource(CastleSource source)	{	_castleLoadSource = source;
																if (source == CastleSource.CASTLE_FROM_PROFILE)
																{
																	Singleton.DataManager.CastleManager.SetPlayersCastleAsEnemy();
																}	}
	public	CastleSource	GetCastleSource()	{	return	_castleLoadSource;	}

	private	void	OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		// BEGIN resets the initialized flag and finds scene objects. PROGRESS loads the castle
		// once they exist.
		if (phase == ScenesManager.LevelStatePhase.BEGIN)
		{
			// Cleared here so that IsFullyInitialized reports false until one of the load methods
			// finishes and sets it again.
			_bInitialized = false;

			// Both lookups are by object name. When either object is absent, the matching field
			// keeps whatever it held before.
			GameObject castleGO = GameObject.Find("castle");
			GameObject destroyCacheGO = GameObject.Find("DestroyCache");

			if (castleGO != null)
			{
				myCastle = castleGO.GetComponent<Castle>();
				gridLayout.Initialize(myCastle.transform.position);

				if (sceneType == ScenesManager.ESceneType.SCENE_MAIN)
				{
					// The sprite size grows linearly with the cell counts. For example, 12
					// horizontal and 8 vertical cells give 12*160+2 = 1922 by 8*160+2 = 1282. This
					// is applied only in the main scene.
					myCastle.SetGridLayoutSpriteSize(new Vector2(gridLayout.gridIndexHorizontalCount * 160f + 2f, gridLayout.gridIndexVerticalCount * 160f + 2f));
				}
			}

			if (destroyCacheGO != null)
			{
				destroyCache = destroyCacheGO.GetComponent<DestroyCache>();
			}
		}
		else if (phase == ScenesManager.LevelStatePhase.PROGRESS)
		{
			// Only these four scene types load a castle; any other scene leaves the room objects
			// alone. Loading waits for PROGRESS so the castle and cache objects found during BEGIN
			// are already in place.
			if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN
				|| Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_BATTLE
				|| Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_REPLAY
				|| Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_SCOUT)
			{
				LoadCastleFromSource();
			}
		}
	}

#endregion
#region ROOM_MANAGE

	/// <summary>
	/// At most one room is selected at a time. Select, drag, upgrade and cancel operations act on
	/// it, and it is null when nothing is selected.
	/// </summary>
	private GameObject _currentlySelectedRoom;
	/// <summary>
	/// A room object created for purchase but not yet paid for. It is set by InstantiateNewRoom and
	/// cleared by confirmation, a successful exchange or abort.
	/// </summary>
	private GameObject _insertedRoom;
	/// <summary>
	/// The room's world position when the drag started. A drop on an invalid spot moves an already
	/// placed room back here.
	/// </summary>
	private Vector3 _vPreviousValidRoomPosition;
	/// <summary>
	/// True while an unpaid inserted room is in the scene. Drops then only report valid or invalid
	/// placement and save nothing.
	/// </summary>
	private bool _NewRoomSituationOccured;

	private bool _bRoomDragInProgress;
	private bool _bInitialized;
	
	public	Castle	myCastle;
	public	DestroyCache	destroyCache;

	/// <summary>
	/// Production seconds that fall inside the boost window count at this factor in
	/// GetQuantityProducedSinceLastCheck.
	/// </summary>
	private const int BOOST_MULTIPLIER = 2;

	/// <summary>
	/// EditUpdate polls this list every frame in the main scene. Rooms are added when building or
	/// upgrading starts and removed on completion or cancel.
	/// </summary>
	private List<DataManager.CastleDataManager.CastleData.RoomData> _inConstructionRoomsList = new List<DataManager.CastleDataManager.CastleData.RoomData>();
	private List<DataManager.CastleDataManager.CastleData.ProductionRoomData> _productionRoomsList = new List<DataManager.CastleDataManager.CastleData.ProductionRoomData>();


	/// <summary>
	/// Passed through OnCastleRoomEvent together with the room object the change concerns.
	/// </summary>
	public	enum RoomEventType
	{
		ROOM_CREATED,
		ROOM_PLACED,
		ROOM_CANCELED,
		ROOM_MOVED_TO_VALID_POSITION,
		ROOM_MOVED_TO_INVALID_POSITION,
		ROOM_SELECTED,
		ROOM_DESELECTED,
		ROOM_CONSTRUCTION_FINISHED,
		ROOM_UPGRADED,
		ROOM_BOOSTED,
		ROOM_REMOVED,
	};

	public delegate void	CastleRoomEvent(RoomEventType roomEventState, GameObject roomRef);
	/// <summary>
	/// Starts with an empty handler, so Invoke can be called with no outside subscribers without a
	/// null check.
	/// </summary>
	public event CastleRoomEvent OnCastleRoomEvent = new CastleRoomEvent((RoomEventType a, GameObject b) => {});

	/// <summary>
	/// Replaces both lists with the ones from the data viewer. InitializeCastle calls this for the
	/// main scene after rebuilding the grid.
	/// </summary>
	public	void	InitializeCastleForEdit()
	{
		_inConstructionRoomsList = Singleton.DataManager.CastleManager.Viewer.GetUnderConstructionRoomsList();
		_productionRoomsList = Singleton.DataManager.CastleManager.Viewer.GetProductionRoomsList();
	}

	/// <summary>
	/// Runs every frame in the main scene. F3 upgrades all rooms through the debug path. Then each
	/// construction timer is either finished or shown on its room, and each production room's
	/// display is refreshed.
	/// </summary>
	private	void	EditUpdate()
	{
		if (Input.GetKeyDown (KeyCode.F3))
		{
			DebugUpgradeAllRooms();
		}

		// CompleteRoomConstruction removes the finished entry from this list while the loop runs.
		// The entry that moves into index i is therefore skipped this frame and checked on the
		// next one.
		for (int i = 0; i < _inConstructionRoomsList.Count; ++i)
		{
			TimeSpan remaining = GetRemainingRoomConstructionTime(_inConstructionRoomsList[i]);

			// A zero or negative remaining time means the build time has passed, so the room is
			// completed here without any player action.
			if (remaining.TotalSeconds <= 0)
			{
				CompleteRoomConstruction(_inConstructionRoomsList[i]);
			}
			else
			{
				GameObject roomGO = GetRoomObjectFromRoomDataRef(_inConstructionRoomsList[i]);
				if (roomGO != null)
				{
					roomGO.GetComponent<BaseRoomEdit>().UpdateConstuctionTime(remaining);
				}
			}
		}

		for (int i = 0; i < _productionRoomsList.Count; ++i)
		{
			GameObject roomGO = GetRoomObjectFromRoomDataRef(_productionRoomsList[i]);
			if (roomGO != null)
			{
				// The quantity shown is the stored amount plus production since the last collect,
				// clamped to the room's capacity.
				roomGO.GetComponent<BaseResourceProductionRoomEdit>().UpdateProduction(GetProductionRoomResourceQuantity(_productionRoomsList[i]));
			}
		}
	}

#endregion
#region ON_MOUSE_COMMANDS

	/// <summary>
	/// Four cases. A null argument deselects the current room, if any. Passing the selected room
	/// toggles it off. Passing another room moves the highlight to it. With nothing selected, the
	/// argument simply becomes selected. Selecting plays a sound, deselecting does not.
	/// </summary>
	public void	RoomSelectHandler(GameObject roomSelected)
	{
		if (roomSelected != null)
		{
			if (_currentlySelectedRoom != null)
			{
				if (_currentlySelectedRoom == roomSelected)
				{
					_currentlySelectedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToDeselect();
					_currentlySelectedRoom = null;
					OnCastleRoomEvent.Invoke(RoomEventType.ROOM_DESELECTED, roomSelected);
				}
				else
				{
					_currentlySelectedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToDeselect();
					_currentlySelectedRoom = roomSelected;
					_currentlySelectedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToSelect();
					OnCastleRoomEvent.Invoke(RoomEventType.ROOM_SELECTED, roomSelected);
					SoundManager.PlaySFX(SoundManager.Load("fxGuiRoomSelect"));
				}
			}
			else
			{
				_currentlySelectedRoom = roomSelected;
				_currentlySelectedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToSelect();
				OnCastleRoomEvent.Invoke(RoomEventType.ROOM_SELECTED, roomSelected);
				SoundManager.PlaySFX(SoundManager.Load("fxGuiRoomSelect"));
			}
		}
		else if (_currentlySelectedRoom != null)
		{
			_currentlySelectedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToDeselect();
			_currentlySelectedRoom = null;
			OnCastleRoomEvent.Invoke(RoomEventType.ROOM_DESELECTED, _currentlySelectedRoom);
		}

		// Raised on every call, whichever branch ran, including calls that select a room.
		Singleton.SiEventManager.RaiseSiEvent(new LootCartNotificationControl.OnRoomDeselectedEvent());
	}

	/// <summary>
	/// Returns true only when something is selected and it is the same object; a null argument
	/// therefore returns false.
	/// </summary>
	public	bool IsThisGOisSelectedRoom(GameObject room)
	{
		if (_currentlySelectedRoom == null)
			return false;

		if (room == _currentlySelectedRoom)
			return true;

		return false;
	}

	public	bool IsNewRoomOnScene()
	{
		return _NewRoomSituationOccured;
	}

	/// <summary>
	/// The first drag on a room that is not selected only selects it and returns. Moving starts on
	/// a drag of the room that is already selected.
	/// </summary>
	public void RoomDragStartHandler(GameObject roomDragged)
	{
		// SELECT CORRECT ROOM BEFORE DRAGGING
		if (_currentlySelectedRoom != roomDragged)
		{
			RoomSelectHandler(roomDragged);
			return;
		}

		// SHOW GRID FOR DRAGGING
		Singleton.CastleManager.myCastle.ShowGrid();

		// Saved before any movement so an invalid drop can restore the exact starting spot.
		_vPreviousValidRoomPosition = roomDragged.transform.position;
		_bRoomDragInProgress = true;

		// An inserted room is not written into the grid until its purchase rebuilds it, so only
		// already placed rooms need their cells freed. Otherwise the room would collide with its
		// own tiles in CheckRoomCompability.
		if (!Singleton.CastleManager.IsNewRoomOnScene())
		{
			// TEMPORARILY REMOVE ROOM FROM THE GRID...AKA ON DRAG PREVIOUS ROOM POSITION MUST BE AS FREE SPACE !!!
			_gridData.RemoveRoomFromTilesGrid(roomDragged.GetComponent<BaseRoom>());
		}
	}

	/// <summary>
	/// Ignores rooms other than the selected one. The pointer position is snapped to the grid by
	/// the room's bounding box before it is applied.
	/// </summary>
	public void	RoomDragHandler(GameObject roomDragged, Vector3 position)
	{
		if (_currentlySelectedRoom == roomDragged)
		{
			Vector3 newPosition = new Vector3(position.x, position.y, position.z);
			gridLayout.Aligner.AlignObjectPositionToGridByOBB(roomDragged, ref newPosition);

			// The sound plays only when the snapped position changes, so it sounds once per grid
			// step and not on every pointer movement.
			if (newPosition != roomDragged.transform.position)
			{
				SoundManager.PlaySFX(SoundManager.Load("fxGuiRoomDrag"));
			}

			Usefull.SetWorldPosition(roomDragged, newPosition);
			
			// Marks the room red while it overlaps another tile or leaves the grid, and restores
			// the selected look as soon as the spot is valid again.
			if (CheckRoomCompability(roomDragged) == false)
			{
				roomDragged.GetComponent<BaseRoomHelper>().MarkRoomRed();
			}
			else
			{
				roomDragged.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToSelect();
			}
		}
	}

	/// <summary>
	/// Snaps the drop point and ends the drag. A forced revert, used by TutorialDeselectRoom, sends
	/// a placed room back or reports the inserted room's validity. The normal check then either
	/// saves a valid spot or undoes an invalid one.
	/// </summary>
	public	void	RoomDropHandler(GameObject roomDragged, Vector3 newPosition, bool forceRevertPosition = false)
	{
		Vector3 finalPosition = new Vector3(newPosition.x, newPosition.y, newPosition.z);
		gridLayout.Aligner.AlignObjectPositionToGridByOBB(roomDragged, ref finalPosition);

		Usefull.SetWorldPosition(roomDragged, finalPosition);

		_bRoomDragInProgress = false;

		// force revert position
		if (forceRevertPosition)
		{
			// For a placed room the forced path restores the saved position, deselects and
			// rebuilds the grid from all rooms, which puts back the cells freed at drag start.
			if (!_NewRoomSituationOccured)
			{
				Usefull.SetWorldPosition(roomDragged, _vPreviousValidRoomPosition);
				SoundManager.PlaySFX(SoundManager.Load("ui_error"));
				RoomSelectHandler(null);
				_gridData.ClearGridData();
				_gridData.CreateRoomTilesGrid(myCastle.Rooms);
			}
			else
			{
				if (!CheckRoomCompability (roomDragged))
				{
					OnCastleRoomEvent.Invoke(RoomEventType.ROOM_MOVED_TO_INVALID_POSITION, roomDragged);
				}
				else
				{
					OnCastleRoomEvent.Invoke(RoomEventType.ROOM_MOVED_TO_VALID_POSITION, roomDragged);
				}
			}
		}

		// An invalid spot undoes the move for a placed room. An inserted room stays where it was
		// dropped and is only reported as invalid, so its owner can block confirmation.
		if (!CheckRoomCompability (roomDragged))
		{
			if (!_NewRoomSituationOccured)
			{
				Usefull.SetWorldPosition(roomDragged, _vPreviousValidRoomPosition);
				SoundManager.PlaySFX(SoundManager.Load("ui_error"));

				RoomSelectHandler(null);

				_gridData.ClearGridData();
				_gridData.CreateRoomTilesGrid(myCastle.Rooms);
			}
			else
			{
				OnCastleRoomEvent.Invoke(RoomEventType.ROOM_MOVED_TO_INVALID_POSITION, roomDragged);
			}
		}
		else
		{

			if (!_NewRoomSituationOccured)
			{
				// The data record is found by the room's name, so the object's name must match a
				// profile entry. The server request, the local write and the profile push all use
				// the snapped local position.
				DataManager.CastleDataManager.CastleData.RoomData roomData
				= Singleton.DataManager.CastleManager.Viewer.GetRoomByName(roomDragged.GetComponent<BaseRoom>().GetRoomName());


				Usefull.Request.PostSetRoomPosition(roomData.Name, roomDragged.transform.localPosition);
				Singleton.DataManager.CastleManager.Writer.ChangeRoomPosition(roomData.RoomLayoutID, roomDragged.transform.localPosition);
				Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

				SoundManager.PlaySFX(SoundManager.Load("fxGuiRoomDrop"));

				// Rebuilt from scratch so the moved room's cells are occupied again at the new
				// location and free at the old one.
				_gridData.ClearGridData();
				_gridData.CreateRoomTilesGrid(myCastle.Rooms);

				OnCastleRoomEvent.Invoke(RoomEventType.ROOM_PLACED, roomDragged);
			}
			else
			{
				OnCastleRoomEvent.Invoke(RoomEventType.ROOM_MOVED_TO_VALID_POSITION, roomDragged);
			}
		}

		// Runs after every drop, valid or not. The flag is repositioned and the grid overlay
		// hidden again.
		myCastle.GetComponent<Castle>().SetFlagInProperPosition();
		Singleton.CastleManager.myCastle.HideGrid(); // DONT SHOW GRID AFTER DRAGGING
	}

#endregion
#region PLAYER_ACTIONS

	/// <summary>
	/// Clamps a room's centre cell so a footprint of half-width w fits. For example, 20 horizontal
	/// cells and half-width 1 allow x from 1 to 18.
	/// </summary>
	private void ClampRoomPositionIndexes(ref int positionX, ref int positionY, int roomWidthHalved, int roomHeightHalved)
	{
		positionX = Mathf.Clamp(positionX, roomWidthHalved, gridLayout.gridIndexHorizontalCount - 1 - roomWidthHalved);
		positionY = Mathf.Clamp(positionY, roomHeightHalved, gridLayout.gridIndexVerticalCount - 1 - roomHeightHalved);
	}

	/// <summary>
	/// Each tile's world position is nudged down by 0.1 before the index lookup, the same offset
	/// CreateRoomTilesGrid and RemoveRoomFromTilesGrid use, so all three map a tile to the same
	/// cell. It fails on the first tile that is outside the grid or on an occupied cell.
	/// </summary>
	private	bool	CheckRoomCompability(GameObject roomDragged)
	{
		const float epsilon = 0.1f;
		BaseRoom baseRoom = roomDragged.GetComponent<BaseRoom>();

		for (int i = 0; i < baseRoom.RoomGrid.Length; ++i)
		{
			GameObject roomTile = baseRoom.RoomGrid[i];

			// GET X Y ON TILE GRID FROM EXPECTED POSITION
			int tileX = gridLayout.GetGridIndexHorizontal(roomTile.transform.position.x - epsilon);
			int tileY = gridLayout.GetGridIndexVertical(roomTile.transform.position.y - epsilon);

			if (tileX < 0 || tileX >= gridLayout.gridIndexHorizontalCount ||
				tileY < 0 || tileY >= gridLayout.gridIndexVerticalCount)
			{
				return false;
			}

			if (_gridData.RoomsGrid[tileX, tileY] != null)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Does nothing without an inserted room or on an invalid spot. On a successful purchase it
	/// creates the data record, starts construction, persists, selects the room and rebuilds the
	/// grid. If the purchase is refused while the exchange popup is showing, it retries once the
	/// exchange completes.
	/// </summary>
	public	void	ConfirmNewRoomPlacement()
	{
		if (_insertedRoom != null)
		{
			if (!CheckRoomCompability(_insertedRoom))
				return;

			PriceBonusData priceShowOff = new PriceBonusData(_insertedRoom.GetComponent<BaseRoomEdit>().RoomType
				, PriceBonusData.PBDType.PBD_ROOM, 1);

			if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(priceShowOff) == true)
			{
				Usefull.Request.PostBuyRoom(
						   _insertedRoom.GetComponent<BaseRoomEdit>().RoomType.ToString()
						 , priceShowOff.ResourceTypeOfPrice.ToString()
						 , Singleton.TimeMachine.GetRealUtcTime().ToString("dd/MM/yyyy HH:mm:ss")
						 , priceShowOff.Price
						 , _insertedRoom.transform.localPosition
					);

				SoundManager.PlaySFX("fxGuiShopRoomBuy");
				
				// The new record starts at level 0 under the next free layout id. Its position and
				// construction start are written before Initialize, so the room is set up from the
				// record as it stands after construction has begun.
				DataManager.CastleDataManager.CastleData.RoomData roomData = Singleton.DataManager.CastleManager.Writer.AddNewRoom(
						_insertedRoom.GetComponent<BaseRoom>().RoomType
					  , 0 // level
					  , Singleton.DataManager.CastleManager.Viewer.GetNextLayoutId()
					);

				_insertedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToSelect();

				Singleton.DataManager.CastleManager.Writer.ChangeRoomPosition(roomData.RoomLayoutID, _insertedRoom.transform.localPosition);
				Singleton.DataManager.CastleManager.Writer.StartRoomConstruction(roomData.Name);

				// Added so EditUpdate starts counting down this room's build time on the next
				// frame.
				_inConstructionRoomsList.Add(roomData);

				_insertedRoom.GetComponent<BaseRoom>().Initialize(roomData.Name, roomData.BalconomyId, roomData.Type, roomData.Level, roomData.IsUnderConstruction);

				// Cleared before the grid rebuild below, since the room is now owned and its tiles
				// must block other placements.
				_NewRoomSituationOccured = false;
				Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

				SoundManager.PlaySFX("fxGameRoomBuildStart");
				
				OnCastleRoomEvent.Invoke(RoomEventType.ROOM_PLACED, _insertedRoom);
				_currentlySelectedRoom = _insertedRoom;
				OnCastleRoomEvent.Invoke(RoomEventType.ROOM_SELECTED, _currentlySelectedRoom);
				_insertedRoom = null;
				myCastle.GetComponent<Castle>().SetFlagInProperPosition();

				_gridData.ClearGridData();
				_gridData.CreateRoomTilesGrid(myCastle.Rooms);

				// Refetched because the purchased room may be a production room that EditUpdate
				// and collection must now find.
				_productionRoomsList = Singleton.DataManager.CastleManager.Viewer.GetProductionRoomsList();
			}
			else
			{
				if (Singleton.GuiManager.Popups.CantorPopup.IsShowOrShowInProgress())
				{
					// The handler unsubscribes itself on its first call, so each refused purchase
					// while the popup is open adds exactly one pending retry.
					Singleton.GuiManager.Popups.CantorPopup.OnExchangeComplete += new CantorPopup.CantorExchangeDelegate(this.CantorPopup_OnExchangeComplete);
				}
			}
		}
	}

	/// <summary>
	/// Runs after the exchange popup finishes. It unsubscribes first so it acts once. On success it
	/// repeats the purchase path from ConfirmNewRoomPlacement without re-checking the placement,
	/// since the room has not moved since that check.
	/// </summary>
	private void CantorPopup_OnExchangeComplete(bool success)
	{
		Singleton.GuiManager.Popups.CantorPopup.OnExchangeComplete -= new CantorPopup.CantorExchangeDelegate(this.CantorPopup_OnExchangeComplete);

		if (success)
		{
			PriceBonusData priceShowOff = new PriceBonusData(_insertedRoom.GetComponent<BaseRoomEdit>().RoomType
				, PriceBonusData.PBDType.PBD_ROOM, 1);

			if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(priceShowOff) == true)
			{
				Usefull.Request.PostBuyRoom(
					_insertedRoom.GetComponent<BaseRoomEdit>().RoomType.ToString()
					, priceShowOff.ResourceTypeOfPrice.ToString()
					, Singleton.TimeMachine.GetRealUtcTime().ToString("dd/MM/yyyy HH:mm:ss")
					, priceShowOff.Price
					, _insertedRoom.transform.localPosition
				);

				// continue after ruby ordered
				DataManager.CastleDataManager.CastleData.RoomData roomData = Singleton.DataManager.CastleManager.Writer.AddNewRoom(
					_insertedRoom.GetComponent<BaseRoom>().RoomType
					, 0 // level
					, Singleton.DataManager.CastleManager.Viewer.GetNextLayoutId()
					);

				_insertedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToSelect();

				Singleton.DataManager.CastleManager.Writer.ChangeRoomPosition(roomData.RoomLayoutID, _insertedRoom.transform.localPosition);
				Singleton.DataManager.CastleManager.Writer.StartRoomConstruction(roomData.Name);

				_inConstructionRoomsList.Add(roomData);

				_insertedRoom.GetComponent<BaseRoom>().Initialize(roomData.Name, roomData.BalconomyId, roomData.Type, roomData.Level, roomData.IsUnderConstruction);

				_NewRoomSituationOccured = false;
				Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

				SoundManager.PlaySFX("fxGameRoomBuildStart");

				OnCastleRoomEvent.Invoke(RoomEventType.ROOM_PLACED, _insertedRoom);
				_currentlySelectedRoom = _insertedRoom;
				OnCastleRoomEvent.Invoke(RoomEventType.ROOM_SELECTED, _currentlySelectedRoom);
				_insertedRoom = null;

				_gridData.ClearGridData();
				_gridData.CreateRoomTilesGrid(myCastle.Rooms);

				myCastle.GetComponent<Castle>().SetFlagInProperPosition();
				_productionRoomsList = Singleton.DataManager.CastleManager.Viewer.GetProductionRoomsList();
			}
		}
	}

	/// <summary>
	/// Removes the unpaid room from the castle list before destroying it. The cancel event is
	/// raised while the object reference is still usable, then the new-room state is reset.
	/// </summary>
	public	void	AbortInsertingNewRoom()
	{
		if (_insertedRoom != null)
		{
			myCastle.Rooms.Remove(_insertedRoom);
			OnCastleRoomEvent.Invoke(RoomEventType.ROOM_CANCELED, _insertedRoom);
			GameObject.DestroyObject(_insertedRoom);
			_insertedRoom = null;
			_NewRoomSituationOccured = false;

			myCastle.GetComponent<Castle>().SetFlagInProperPosition();
		}
	}

	/// <summary>
	/// Places an already recorded room at a given position and persists it. Selection is cleared
	/// first so the final RoomSelectHandler call selects the room instead of toggling it off.
	/// </summary>
	public	void	FlippedReinforcementHandler(GameObject newRoom, Vector3 newPosition)
	{
		if (_currentlySelectedRoom != null)
		{
			RoomSelectHandler(null);
		}

		Vector3 finalPosition = new Vector3(newPosition.x, newPosition.y, newPosition.z);
		gridLayout.Aligner.AlignObjectPositionToGridByOBB(newRoom, ref finalPosition);

		Usefull.SetWorldPosition(newRoom, finalPosition);

		DataManager.CastleDataManager.CastleData.RoomData roomData
			= Singleton.DataManager.CastleManager.Viewer.GetRoomByName(newRoom.GetComponent<BaseRoom>().GetRoomName());

		Singleton.DataManager.CastleManager.Writer.ChangeRoomPosition(roomData.RoomLayoutID, newRoom.transform.localPosition);
		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

		SoundManager.PlaySFX(SoundManager.Load("fxGuiRoomDrop"));

		// Skipped while an unpaid room is pending, so that room's tiles are not written into the
		// grid before it is bought.
		if (!Singleton.CastleManager.IsNewRoomOnScene())
		{
			_gridData.ClearGridData();
			_gridData.CreateRoomTilesGrid(myCastle.Rooms);
		}

		// Forces the "nothing selected" branch in RoomSelectHandler, which both highlights the
		// room and raises ROOM_SELECTED.
		_currentlySelectedRoom = null;
		RoomSelectHandler(newRoom);
	}

#endregion
#region DEBUG_FUNCS

	/// <summary>
	/// Deletes the selected room from the data, pushes the profile, and removes and destroys its
	/// object. Unity destroys objects at the end of the frame, so the event still receives a usable
	/// reference.
	/// </summary>
	public	void	DebugRemoveSelectedRoom()
	{
		if (_currentlySelectedRoom != null)
		{
			Singleton.DataManager.CastleManager.Writer.RemoveRoom(
				Singleton.DataManager.CastleManager.Viewer.GetRoomByName(_currentlySelectedRoom.GetComponent<BaseRoom>().GetRoomName()));

			Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

			myCastle.Rooms.Remove(_currentlySelectedRoom);
			GameObject.DestroyObject(_currentlySelectedRoom);
			OnCastleRoomEvent.Invoke(RoomEventType.ROOM_REMOVED, _currentlySelectedRoom);

			_currentlySelectedRoom = null;
		}
	}

	public	void	DebugFinishAllConstructions()
	{
		Singleton.DataManager.CastleManager.Writer.ImmediatlyFinishAllBuildings();
	}

#endregion
#region TUTORIAL_METHODS

	/// <summary>
	/// Moves the pending room to grid cell (gridX, gridY), converted through the room's height and
	/// width, then shows it as validly placed without running the compatibility check.
	/// </summary>
	public	void	TutorialMoveSelectedRoomToPosition(int gridX, int gridY)
	{
		if (_insertedRoom != null)
		{
			int roomHeight		= _insertedRoom.GetComponent<BaseRoom>().RoomHeight;
			int roomWidth		= _insertedRoom.GetComponent<BaseRoom>().RoomWidth;
			Vector2 newPostion	= gridLayout.GetObjectPositionFromGridIndexes(gridX, gridY, roomHeight, roomWidth);

			Usefull.SetWorldPosition(_currentlySelectedRoom, newPostion);

			_insertedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToSelect();

			OnCastleRoomEvent.Invoke(RoomEventType.ROOM_MOVED_TO_VALID_POSITION, _insertedRoom);
		}
	}

	/// <summary>
	/// Returns the first room in castle list order whose type matches, or null when there is none.
	/// </summary>
	public	GameObject	TutorialGetRoomToSelect(DataManager.CastleDataManager.CastleData.RoomType roomTypeToSelect)
	{

		for (int i = 0; i < myCastle.Rooms.Count; ++i)
		{
			if (myCastle.Rooms[i].GetComponent<BaseRoom>().RoomType == roomTypeToSelect)
			{
				return myCastle.Rooms[i];
			}
		}

		return null;
	}

#endregion
#region EDIT_ROOMS_METHODS

	/// <summary>
	/// Makes the room the selection and starts its next-level construction. Production rooms are
	/// emptied first. Their last-collect time is then pushed forward by the build time, so nothing
	/// accrues during the upgrade. For example, a 3600-second build started at 12:00 sets it to
	/// 13:00.
	/// </summary>
	public void	UpgradeRoom(GameObject room)
	{
		if (room != null)
		{
			DataManager.CastleDataManager.CastleData.RoomData roomData
				= Singleton.DataManager.CastleManager.Viewer.GetRoomByName(room.GetComponent<BaseRoom>().GetRoomName());

			if (_currentlySelectedRoom != null)
			{
				_currentlySelectedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToDeselect();
			}

			room.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToSelect();
			_currentlySelectedRoom = room;


			if (roomData.Type == DataManager.CastleDataManager.CastleData.RoomType.ALCHEMICAL_WORKSHOP
			||  roomData.Type == DataManager.CastleDataManager.CastleData.RoomType.TAX_COLLECTOR)
			{
				//// COLLECT FROM ROOM
				CollectResourcesFromProductionRoom(roomData.Name
					, room.GetComponent<BaseResourceProductionRoomEdit>());

				int constructionTime
					= Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelConstructionTime(roomData.BalconomyId
					, roomData.Level + 1);

				Singleton.DataManager.CastleManager.Writer.SetProductionRoomLastCollectTime(
					(DataManager.CastleDataManager.CastleData.ProductionRoomData)roomData, Singleton.TimeMachine.GetRealUtcTime().Add(TimeSpan.FromSeconds(constructionTime)));
				////~ COLLECT FROM ROOM
			}

			// The construction start is written after collection, so
			// GetQuantityProducedSinceLastCheck still sees the room as active while the final
			// amount is collected.
			Usefull.Request.PostUpgradeRoom(roomData.Name, Singleton.TimeMachine.GetRealUtcTime().ToString("dd/MM/yyyy HH:mm:ss"));

			Singleton.DataManager.CastleManager.Writer.StartRoomConstruction(roomData.Name);

			_inConstructionRoomsList.Add(roomData);

			// Re-initialized from the record so the room shows the under-construction state that
			// StartRoomConstruction just wrote.
			room.GetComponent<BaseRoomEdit>().
				Initialize(roomData.Name, roomData.BalconomyId, roomData.Type, roomData.Level, roomData.IsUnderConstruction);

			SoundManager.PlaySFX("fxGameRoomBuildStart");
			Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
			OnCastleRoomEvent.Invoke(RoomEventType.ROOM_UPGRADED, room);
		}
	}

	public	BaseRoomEdit	GetSelectedRoomInEdit()
	{
		if (_currentlySelectedRoom != null)
		{
			return _currentlySelectedRoom.GetComponent<BaseRoomEdit>();
		}

		return null;
	}

	public	GameObject	GetSelectedRoomGO()
	{
		return _currentlySelectedRoom;
	}

	/// <summary>
	/// Requires a selected room, because the lookup reads its name without a null check.
	/// </summary>
	public	DataManager.CastleDataManager.CastleData.RoomData	GetSelectedRoomData()
	{
		return Singleton.DataManager.CastleManager.Viewer.GetRoomByName(_currentlySelectedRoom.GetComponent<BaseRoom>().GetRoomName());
	}

	public	bool	IsRoomDragInProgress()
	{
		return _bRoomDragInProgress;
	}

	/// <summary>
	/// Creates an unpaid room named "tempRoom", snaps it near the screen centre and sets the
	/// new-room state. The flags are set before select, drag and drop run, so the drop only reports
	/// validity instead of saving. Drag must follow select, because RoomDragHandler ignores rooms
	/// that are not selected.
	/// </summary>
	public	void	InstantiateNewRoom(DataManager.CastleDataManager.CastleData.RoomType room)
	{
		GameObject room_go = Singleton.DataManager.PrefabLoader.InstiantiateRoomPrefabInCurrentThemeForMode(room.ToString(), false);
		BaseRoom room_js = room_go.GetComponent<BaseRoom>();
		room_go.transform.parent = myCastle.transform;

		// This record is built locally with layout id -1 and is never passed to the writer. It
		// only supplies type, level and the other id for the temporary Initialize.
		DataManager.CastleDataManager.CastleData.RoomData roomData = new DataManager.CastleDataManager.CastleData.RoomData(room, 0, -1);
		room_go.GetComponent<BaseFunctionalRoom>().Initialize("tempRoom", roomData.BalconomyId, roomData.Type, roomData.Level, false);

		myCastle.Rooms.Add(room_go);

		Vector3 position = Singleton.CameraManager.GameCamera.ScreenToWorldPosition(new Vector2(Screen.width / 2f, Screen.height / 2f));
		// AlignPositionToGrid returns an offset that is added to the centre point. The z value is
		// then forced to 0.2, the same depth InstantiateReinforcementRoom uses.
		Vector3 correction = gridLayout.AlignPositionToGrid(ref position, new Vector2(room_js.RoomWidth, room_js.RoomHeight));
		Vector3 result = position + correction;

		result.z = 0.2f;

		_NewRoomSituationOccured = true;
		_insertedRoom = room_go;

		RoomSelectHandler(room_go);
		RoomDragHandler(room_go, result);
		RoomDropHandler(room_go, result);

		OnCastleRoomEvent.Invoke(RoomEventType.ROOM_CREATED, room_go);
	}

	/// <summary>
	/// Adds the record under the caller's layout id first, then builds and initializes the object.
	/// FlippedReinforcementHandler then snaps, saves and selects it at (x, y).
	/// </summary>
	public	void	InstantiateReinforcementRoom(DataManager.CastleDataManager.CastleData.RoomType room, int level, float x, float y, int layoutId)
	{
		DataManager.CastleDataManager.CastleData.RoomData roomData = Singleton.DataManager.CastleManager.Writer.AddNewRoom(
			room, level, layoutId);

		GameObject room_go  = Singleton.DataManager.PrefabLoader.InstiantiateRoomPrefabInCurrentThemeForMode(room.ToString(), false);
		room_go.GetComponent<BaseRoom>().Initialize(roomData.Name, roomData.BalconomyId, roomData.Type, roomData.Level, roomData.IsUnderConstruction);

		room_go.transform.parent = myCastle.transform;
		myCastle.Rooms.Add(room_go);

		Singleton.CastleManager.FlippedReinforcementHandler(room_go, new Vector3(x, y, 0.2f));
	}

	/// <summary>
	/// Adds a paid room without confirmation. It is auto-placed next to existing rooms, saved,
	/// selected and has its construction finished at once. The grid, production list and main
	/// layout resource display are then refreshed.
	/// </summary>
	public	void	InstantiateNewPremiumRoom(DataManager.CastleDataManager.CastleData.RoomType room, int level)
	{
		RoomSelectHandler(null);

		DataManager.CastleDataManager.CastleData.RoomData roomData = Singleton.DataManager.CastleManager.Writer.AddNewRoom(
			room, level, Singleton.DataManager.CastleManager.Viewer.GetNextLayoutId());

		_insertedRoom = Singleton.DataManager.PrefabLoader.InstiantiateRoomPrefabInCurrentThemeForMode(room.ToString(), false);
		_insertedRoom.transform.parent = myCastle.transform;
		myCastle.Rooms.Add(_insertedRoom);

		BaseRoom room_js = _insertedRoom.GetComponent<BaseRoom>();
		// Grid search result in local coordinates. A result of (-1, -1) means no free spot was
		// found, and it is applied as is.
		Vector2 pos = _gridData.FindProperPositionForRoomAdjacentToCastle(room_js.RoomHeight, room_js.RoomWidth);

		_insertedRoom.transform.localPosition = new Vector3(pos.x, pos.y, _insertedRoom.transform.localPosition.z);

		_insertedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToSelect();

		Singleton.DataManager.CastleManager.Writer.ChangeRoomPosition(roomData.RoomLayoutID, _insertedRoom.transform.localPosition);
		Usefull.Request.PostSetRoomPosition(roomData.Name, _insertedRoom.transform.localPosition);

		_insertedRoom.GetComponent<BaseRoom>().Initialize(roomData.Name, roomData.BalconomyId, roomData.Type, roomData.Level, roomData.IsUnderConstruction);

		_NewRoomSituationOccured = false;

		OnCastleRoomEvent.Invoke(RoomEventType.ROOM_PLACED, _insertedRoom);

		_currentlySelectedRoom = _insertedRoom;
		OnCastleRoomEvent.Invoke(RoomEventType.ROOM_SELECTED, _currentlySelectedRoom);

		Singleton.CameraManager.GameCamera.MoveTo(_insertedRoom, BaseCamera.ECameraCurve.CURVE_LINEAR, 0.3f);
		_insertedRoom.GetComponent<BaseFunctionalRoom>().SpawnConstructionDecor();
		SoundManager.PlaySFX("fxGameRoomBuildEnd");
		// Finished right away, so this room never enters _inConstructionRoomsList.
		_insertedRoom.GetComponent<BaseRoomEdit>().FinishConstruction(true);

		_insertedRoom = null;

		_gridData.ClearGridData();
		_gridData.CreateRoomTilesGrid(myCastle.Rooms);

		myCastle.GetComponent<Castle>().SetFlagInProperPosition();
		_productionRoomsList = Singleton.DataManager.CastleManager.Viewer.GetProductionRoomsList();

		GameObject mainSceneLayout = GameObject.Find("MainSceneLayout");
		mainSceneLayout.GetComponent<MainSceneLayout>().DelayedUpdateOnlyChangedResourcesWithSpinner(0.5f);

		// The shake happens only when the ruby button carries a ResourceControl component.
		GameObject rubyButton = mainSceneLayout.GetComponent<MainSceneLayout>().RubyButton;
		if (rubyButton.GetComponent<ResourceControl>() != null)
		{
			rubyButton.GetComponent<ResourceControl>().ShakeIco(0.3f, 0.3f);
		}
	}

	/// <summary>
	/// Production rooms get their last-collect time reset to now first. UpgradeRoom had set it to
	/// the planned finish time, which is still in the future when a build is completed early.
	/// Without the reset, the time since last collect would be negative and production would come
	/// out below zero.
	/// </summary>
	public	void	ImmediatelyCompleteRoomConstruction(DataManager.CastleDataManager.CastleData.RoomData roomDataRef)
	{

		if (roomDataRef.Type == DataManager.CastleDataManager.CastleData.RoomType.TAX_COLLECTOR
			|| roomDataRef.Type == DataManager.CastleDataManager.CastleData.RoomType.ALCHEMICAL_WORKSHOP)
		{
			Singleton.DataManager.CastleManager.Writer.SetProductionRoomLastCollectTime((DataManager.CastleDataManager.CastleData.ProductionRoomData)roomDataRef, Singleton.TimeMachine.GetRealUtcTime());
		}
			

		CompleteRoomConstruction (roomDataRef);
	}

	/// <summary>
	/// Does nothing when no room object carries the record's name. A room still being dragged is
	/// dropped first so drag state and grid are settled. The record is then finished, persisted and
	/// re-initialized, and achievements and analytics are updated by room type.
	/// </summary>
	public	void	CompleteRoomConstruction(DataManager.CastleDataManager.CastleData.RoomData roomDataRef)
	{
		GameObject roomGO = GetRoomObjectFromRoomDataRef(roomDataRef);
		
		if (roomGO == null)
			return;

		if (_currentlySelectedRoom == roomGO && _bRoomDragInProgress)
		{
			RoomDropHandler(roomGO, roomGO.transform.position);
		}

		BaseRoomEdit baseEditRef = roomGO.GetComponent<BaseRoomEdit>();

		// Removed before the data write, so EditUpdate cannot try to complete the same record
		// twice.
		_inConstructionRoomsList.Remove(roomDataRef);
		Singleton.DataManager.CastleManager.Writer.FinishRoomConstruction(roomDataRef.Name);

		Usefull.Request.PostFinishBuilding(roomDataRef.Name);
		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

		baseEditRef.FinishConstruction(true);

		// Re-initialized from the record after FinishRoomConstruction, so the object reflects the
		// record's updated level and construction state.
		baseEditRef.Initialize(roomDataRef.Name, roomDataRef.BalconomyId, roomDataRef.Type, roomDataRef.Level, roomDataRef.IsUnderConstruction);

		// BI event test THRONE ROOM BUILD ON EDIT MODE
		if(roomDataRef.Type == DataManager.CastleDataManager.CastleData.RoomType.THRONE)
		{
			Singleton.BIManager.LogEvent<BIManager.THRONE_ROOM_LEVEL_REACHED_BAEVENT>(BIManager.THRONE_ROOM_LEVEL_REACHED_BAEVENT.THRONE_ROOM_UPGRADE, "LEVEL", roomDataRef.Level.ToString());
			Singleton.AppAchievementManager.SetAchievementProgres(AppAchievementManager.Achievements.achivFortress, Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel());
		}
		else if (roomDataRef.Type == DataManager.CastleDataManager.CastleData.RoomType.TREASURY_VAULT)
		{
			Singleton.AppAchievementManager.SetAchievementProgres(AppAchievementManager.Achievements.achivMakeIt, roomDataRef.Level);
		}
		else if (roomDataRef.Type == DataManager.CastleDataManager.CastleData.RoomType.EXPLORER)
		{
			Singleton.AppAchievementManager.SetAchievementProgres(AppAchievementManager.Achievements.achivBroaden, roomDataRef.Level);
		}
		else if (roomDataRef.Type == DataManager.CastleDataManager.CastleData.RoomType.ARMORY)
		{
			Singleton.AppAchievementManager.SetAchievementProgres(AppAchievementManager.Achievements.achivFirepower, roomDataRef.Level);
		}

		// Every room type goes through RoomUpgradeRoomResolver. Types without a mapping are logged
		// and reported as the empty-room event.
		Singleton.BIManager.LogEvent<BIManager.ROOM_UPGRADE_BAEVENT>(RoomUpgradeRoomResolver(roomDataRef.Type), "LEVEL", roomDataRef.Level.ToString());

		SoundManager.PlaySFX("fxGameRoomBuildEnd");
		OnCastleRoomEvent.Invoke(RoomEventType.ROOM_CONSTRUCTION_FINISHED, baseEditRef.gameObject);
	}

	/// <summary>
	/// A level-0 record was never finished, so cancelling deletes the room object. A higher level
	/// keeps the room at its current level, and production rooms restart accruing from now.
	/// </summary>
	public	void	CancelRoomConstruction(DataManager.CastleDataManager.CastleData.RoomData roomDataRef)
	{
		GameObject roomGO = GetRoomObjectFromRoomDataRef(roomDataRef);

		if (roomGO == null)
			return;

		BaseRoomEdit baseEditRef = roomGO.GetComponent<BaseRoomEdit>();

		baseEditRef.FinishConstruction(false);
		
		_inConstructionRoomsList.Remove(roomDataRef);

		if (roomDataRef.Level == 0)
		{
			myCastle.Rooms.Remove(baseEditRef.gameObject);
			GameObject.DestroyObject(baseEditRef.gameObject);
			OnCastleRoomEvent.Invoke(RoomEventType.ROOM_REMOVED, baseEditRef.gameObject);
		}
		else
		{
			OnCastleRoomEvent.Invoke(RoomEventType.ROOM_CANCELED, baseEditRef.gameObject);

			if (roomDataRef.Type == DataManager.CastleDataManager.CastleData.RoomType.ALCHEMICAL_WORKSHOP
				|| roomDataRef.Type == DataManager.CastleDataManager.CastleData.RoomType.TAX_COLLECTOR)
			{
				Singleton.DataManager.CastleManager.Writer.SetProductionRoomLastCollectTime((DataManager.CastleDataManager.CastleData.ProductionRoomData)roomDataRef, Singleton.TimeMachine.GetRealUtcTime());
			}
		}

		// Requires a current selection. It clears the highlight on the selected room, not
		// necessarily on the cancelled one.
		_currentlySelectedRoom.GetComponent<BaseRoomHelper>().ChangeColorAndOffsetToDeselect();
		_currentlySelectedRoom = null;

		Usefull.Request.PostCancelBuildingRoom(roomDataRef.Name);

		Singleton.DataManager.CastleManager.Writer.CancelRoomConstruction(roomDataRef.Name);
		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

		myCastle.GetComponent<Castle>().SetFlagInProperPosition();
	}

	/// <summary>
	/// Finds the production record by name, adds production since the last collect to the stored
	/// amount and clamps to capacity. It then moves as much as storage accepts. For example, 120
	/// collectable with 50 free storage collects 50 and leaves 70 in the room.
	/// </summary>
	public	void	CollectResourcesFromProductionRoom(string roomId, BaseResourceProductionRoomEdit roomRef)
	{
		DataManager.CastleDataManager.CastleData.ProductionRoomData productionRoom = null;

		for (int i = 0; i < _productionRoomsList.Count; ++i)
		{
			if (_productionRoomsList[i].Name == roomId)
			{
				productionRoom = _productionRoomsList[i];
				break;
			}
		}

		// Rooms missing from the production list, such as non-production rooms, return silently
		// with no sound or message.
		if (productionRoom == null)
		{
			return;
		}
		
		int resourceCapacity = Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(productionRoom.BalconomyId
			, productionRoom.Level, productionRoom.ResourceToCollect.ResourceType);

		int resourceQuantityToCollect
			= Mathf.Clamp(productionRoom.ResourceToCollect.Quantity + GetQuantityProducedSinceLastCheck(productionRoom), 0, resourceCapacity);

		if (resourceQuantityToCollect == 0)
		{
			SoundManager.PlaySFX("ui_error");
			return;
		}

		ResourceManager.ResourceType resourceType
			= (ResourceManager.ResourceType)Enum.Parse(typeof(ResourceManager.ResourceType), productionRoom.ResourceToCollect.ResourceType);
		
		int freeSpaceOfStorage = Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(resourceType);

		if (freeSpaceOfStorage == 0)
		{
			// The text is lowercased, then its first character is uppercased. This needs a
			// non-empty text.
			string resName = (resourceType == ResourceManager.ResourceType.GOLD) ?
				Singleton.TextManager.GetText("RESOURCENAMEGOLD"): Singleton.TextManager.GetText("RESOURCENAMEMANA");

			resName = resName.ToLower();
			resName = resName[0].ToString().
			ToUpper() + resName.Substring(1);

			Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetTextParametrized("SIMPLE_MESSAGE_TEXT_23", resName), Color.red);

			SoundManager.PlaySFX("ui_error");
			return;
		}

		// Called before the storage changes below, so the layout skips its own update for this
		// change.
		GameObject.Find("MainSceneLayout").GetComponent<MainSceneLayout>().IgnoreNextResourceChange();

		if (resourceQuantityToCollect <= freeSpaceOfStorage)
		{
			Usefull.Request.PostCollectResourceFromCollectors(roomId, resourceType.ToString(), resourceQuantityToCollect, Usefull.Time.GetNixTimestampFromUTCTime(Singleton.TimeMachine.GetRealUtcTime()));
			Singleton.ResourceManager.AddResourceToStorage(resourceType, resourceQuantityToCollect);

			roomRef.SpawnFlyParticleText(resourceQuantityToCollect.ToString(), resourceType);

			Singleton.DataManager.CastleManager.Writer.SetProductionRoomResourceQuantity(productionRoom, 0);
		}
		else
		{
			Usefull.Request.PostCollectResourceFromCollectors(roomId, resourceType.ToString(), freeSpaceOfStorage, Usefull.Time.GetNixTimestampFromUTCTime(Singleton.TimeMachine.GetRealUtcTime()));

			string resName = (resourceType == ResourceManager.ResourceType.GOLD) ?
				Singleton.TextManager.GetText("RESOURCENAMEGOLD"): Singleton.TextManager.GetText("RESOURCENAMEMANA");

			resName = resName.ToLower();
			resName = resName[0].ToString().
			ToUpper() + resName.Substring(1);

			Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetTextParametrized("SIMPLE_MESSAGE_TEXT_23", resName), Color.red);

			Singleton.ResourceManager.AddResourceToStorage(resourceType, freeSpaceOfStorage);
			roomRef.SpawnFlyParticleText(freeSpaceOfStorage.ToString(), resourceType);

			// Whatever did not fit stays in the room as its new stored quantity, so it can be
			// collected once storage has space.
			Singleton.DataManager.CastleManager.Writer.SetProductionRoomResourceQuantity(productionRoom, resourceQuantityToCollect - freeSpaceOfStorage);
		}

		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

		Singleton.ResourceManager.CallResourceRoomCollected(roomRef);
	}

	/// <summary>
	/// Sets the boost end to one day from now, replacing any earlier end time rather than adding to
	/// it. Records that are not production records are ignored and raise no event.
	/// </summary>
	public	void	BoostProduction(DataManager.CastleDataManager.CastleData.RoomData roomDataRef)
	{
		DataManager.CastleDataManager.CastleData.ProductionRoomData productionRoom = roomDataRef as DataManager.CastleDataManager.CastleData.ProductionRoomData;

		DateTime newBoostFinishTime = Singleton.TimeMachine.GetRealUtcTime().AddDays(1);

		if (productionRoom != null)
		{
			Singleton.DataManager.CastleManager.Writer.SetBoostFinishTime(productionRoom, newBoostFinishTime);
			OnCastleRoomEvent.Invoke(RoomEventType.ROOM_BOOSTED, GetRoomObjectFromRoomDataRef(roomDataRef));
		}
	}
		
	/// <summary>
	/// Same amount CollectResourcesFromProductionRoom would take before the storage limit: stored
	/// plus produced, clamped to 0 and capacity.
	/// </summary>
	public	int	GetProductionRoomResourceQuantity(DataManager.CastleDataManager.CastleData.ProductionRoomData roomDataRef)
	{
		int quantityProduced = GetQuantityProducedSinceLastCheck(roomDataRef);
		int capacity = Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(roomDataRef.BalconomyId
			, roomDataRef.Level, roomDataRef.ResourceToCollect.ResourceType);

		return Mathf.Clamp(roomDataRef.ResourceToCollect.Quantity + quantityProduced, 0, capacity);
	}

#endregion
#region TUTORIAL_METHODS

	/// <summary>
	/// A drag in progress ends with a forced revert at the origin. The position passed is snapped,
	/// then replaced by the reverted one, so Vector3.zero only serves as a placeholder.
	/// </summary>
	public	void	TutorialDeselectRoom()
	{
		if (IsRoomDragInProgress())
		{
			RoomDropHandler(_currentlySelectedRoom, Vector3.zero, true);
		}

		RoomSelectHandler(null);
	}

#endregion
#region DEBUG_METHODS

	/// <summary>
	/// Runs through every room record. Rooms already at the maximum level for the current throne
	/// level, or without an object in the scene, are skipped. The rest are finished in the data and
	/// re-initialized.
	/// </summary>
	public void	DebugUpgradeAllRooms()
	{
		List<DataManager.CastleDataManager.CastleData.RoomData> listToIterate = Singleton.DataManager.CastleManager.Viewer.GetAllCastleDataForInit().RoomsList;

		for (int i = 0; i < listToIterate.Count; ++i)
		{
			if (CanRoomBeUpdated(listToIterate[i]) == false)
				continue;

			GameObject roomGO = GetRoomObjectFromRoomDataRef(listToIterate[i]);

			if (roomGO == null)
				continue;

			Singleton.DataManager.CastleManager.Writer.FinishRoomConstruction(listToIterate[i].Name);

			BaseRoomEdit baseEditRef = roomGO.GetComponent<BaseRoomEdit>();
			baseEditRef.Initialize(listToIterate[i].Name, listToIterate[i].BalconomyId, listToIterate[i].Type, listToIterate[i].Level, listToIterate[i].IsUnderConstruction);

			OnCastleRoomEvent.Invoke(RoomEventType.ROOM_CONSTRUCTION_FINISHED, baseEditRef.gameObject);
		}
	}

#endregion
#region MATH_METHODS

	/// <summary>
	/// The allowed level depends on the throne room's level. For example, a maximum of 5 with the
	/// room at level 5 returns false, and at level 4 returns true.
	/// </summary>
	public	bool CanRoomBeUpdated(DataManager.CastleDataManager.CastleData.RoomData roomData)
	{
		int maxQuantity = Singleton.DataManager.BalconomyManager.Viewer.GetRoomMaxLevelForThroneAtLevel(roomData.BalconomyId
			, Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel());

		if (maxQuantity <= roomData.Level)
			return false;

		return true;
	}

	/// <summary>
	/// Boosted while the finish time lies in the future; an expired boost gives zero or negative
	/// seconds and returns false.
	/// </summary>
	public	bool	IsProductionRoomAlreadyBoosted(DataManager.CastleDataManager.CastleData.ProductionRoomData roomData)
	{
		TimeSpan timeDifference = GetRemainingRoomBoostTime(roomData);

		return (timeDifference.TotalSeconds > 0.0);
	}

	/// <summary>
	/// Remaining time is start time plus the next level's build seconds, minus now. For example, a
	/// start at 10:00 with 1800 seconds, checked at 10:20, leaves 10 minutes. Overdue builds give
	/// negative spans.
	/// </summary>
	public TimeSpan GetRemainingRoomConstructionTime(DataManager.CastleDataManager.CastleData.RoomData roomData)
	{
		int constructionTime = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelConstructionTime(
			roomData.BalconomyId, roomData.Level + 1);

		return roomData.BuildingStartTimestamp.AddSeconds(constructionTime).Subtract(Singleton.TimeMachine.GetRealUtcTime());
	}

	/// <summary>
	/// Splits the time since the last collect into boosted and normal parts and weights the boosted
	/// part by BOOST_MULTIPLIER. For example, rate 0.5/s, collect at 10:00, boost end 10:10 and now
	/// 10:20 gives 600*0.5*2 + 600*0.5 = 900. Rooms under construction produce 0.
	/// </summary>
	public int GetQuantityProducedSinceLastCheck(DataManager.CastleDataManager.CastleData.ProductionRoomData prodRoomData)
	{
		if (!prodRoomData.IsUnderConstruction)
		{
			DateTime currentTime = Singleton.TimeMachine.GetRealUtcTime();
			TimeSpan unbonusedDifference = new TimeSpan(0);
			TimeSpan bonusedDifference = new TimeSpan(0);

			// A boost that ended before the last collect does not count, so all elapsed time is
			// normal.
			if (prodRoomData.LastCollectTime >= prodRoomData.BoostFinishTime)
			{
				bonusedDifference = new TimeSpan(0);
				unbonusedDifference = currentTime.Subtract(prodRoomData.LastCollectTime);
			}
			else if (currentTime <= prodRoomData.BoostFinishTime)
			{
				bonusedDifference = currentTime.Subtract(prodRoomData.LastCollectTime);
				unbonusedDifference = new TimeSpan(0);
			}
			else if (prodRoomData.LastCollectTime < prodRoomData.BoostFinishTime && currentTime > prodRoomData.BoostFinishTime)
			{
				bonusedDifference = prodRoomData.BoostFinishTime.Subtract(prodRoomData.LastCollectTime);
				unbonusedDifference = currentTime.Subtract(prodRoomData.BoostFinishTime);
			}

			double normalSecondsDifference = unbonusedDifference.TotalSeconds;
			double bonusedSecondsDifference = bonusedDifference.TotalSeconds;

			float producedResourcesNormal = (float)normalSecondsDifference
				* Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(prodRoomData.BalconomyId, prodRoomData.Level).productionRate;
			float producedResourcesBonus = (float)bonusedSecondsDifference
				* Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(prodRoomData.BalconomyId, prodRoomData.Level).productionRate * BOOST_MULTIPLIER;

			// Rounds down, so fractions of a unit are dropped on every call and never carried
			// over.
			return Mathf.FloorToInt((producedResourcesNormal + producedResourcesBonus));
		}

		return 0;
	}

	/// <summary>
	/// Judged only by whether the start timestamp still holds the default DateTime value.
	/// </summary>
	public bool IsRoomUnderConstruction(DataManager.CastleDataManager.CastleData.RoomData roomData)
	{
		if (roomData.BuildingStartTimestamp == default(DateTime))
		{
			return false;
		}

		return true;
	}

	public	TimeSpan	GetRemainingRoomBoostTime(DataManager.CastleDataManager.CastleData.ProductionRoomData roomData)
	{
		return roomData.BoostFinishTime.Subtract(Singleton.TimeMachine.GetRealUtcTime());
	}

	/// <summary>
	/// Returns the under-construction room with the least construction time remaining, or null
	/// if nothing is being built.
	/// </summary>
	public	DataManager.CastleDataManager.CastleData.RoomData	GetMostAdvancedInConstructionRoomData()
	{
		float maxConstructionTime = float.MaxValue;

		List<DataManager.CastleDataManager.CastleData.RoomData> u = Singleton.DataManager.CastleManager.Viewer.GetUnderConstructionRoomsList();
		if (u.Count <= 0)
		{
			return null;
		}

		// Starts from the first entry. The strict comparison keeps the earliest entry on ties, and
		// overdue builds with negative time are preferred.
		DataManager.CastleDataManager.CastleData.RoomData result = u[0];
		
		for(int i = 0; i < u.Count; ++i)
		{
			TimeSpan currConstTimeSpan = GetRemainingRoomConstructionTime(u[i]);
			if (currConstTimeSpan.TotalSeconds < maxConstructionTime)
			{
				maxConstructionTime = (float)currConstTimeSpan.TotalSeconds;
				result = u[i];
			}
		}

		return result;
	}

#endregion
#region ROOM_METHODS

	/// <summary>
	/// Counts owned rooms with this type's id and checks them in order. A zero limit at the current
	/// throne level comes first, then reaching the absolute maximum, then reaching the current
	/// limit. The last case searches upward for the throne level that raises the limit. Each
	/// blocking case shows a message and returns true.
	/// </summary>
	public bool IsRoomTypeLimitReached(DataManager.CastleDataManager.CastleData.RoomType roomType)
	{
		string balconomyID = DataManager.CastleDataManager.GetRoomId(roomType);

		int ownedRooms = 0;

		foreach (GameObject room in myCastle.Rooms)
		{
			if (room.GetComponent<BaseRoom>().GetRoomBalconomyId() == balconomyID)
			{
				ownedRooms++;
			}
		}

		int currentThroneLevelLimit = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLimitForThroneAtLevel(balconomyID, Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel());
		int thereIsNoNextLevelLimit = Singleton.DataManager.BalconomyManager.Viewer.GetRoomMaxLimit(balconomyID);

		if (currentThroneLevelLimit == 0)
		{
			Usefull.ShortCalls.ShowSimpleMessageText(	Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_18")
													,	Color.red);
			return true;
		}
		else if (ownedRooms == thereIsNoNextLevelLimit)
		{
			Usefull.ShortCalls.ShowSimpleMessageText(	Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_19")
													,	Color.red);
			return true;
		}
		else if (ownedRooms >= currentThroneLevelLimit)
		{
			// find next throne level limit
			int nextThroneLimit = currentThroneLevelLimit;
			int tryLevel = Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel();

			// Steps through throne levels until the limit differs. For example, limits of 2 at
			// levels 3 and 4 and 3 at level 5, with the throne at 3, report level 5.
			while (nextThroneLimit == currentThroneLevelLimit)
			{
				tryLevel++;
				nextThroneLimit = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLimitForThroneAtLevel(balconomyID, tryLevel);
			}

			Usefull.ShortCalls.ShowSimpleMessageText(	
					Singleton.TextManager.GetTextParametrized("UPGRADE_ROOM_REQUIREMENT"
							, Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName("throneHall")
							, tryLevel.ToString())
					,	Color.red);

			return true;
		}

		return false;
	}

	/// <summary>
	/// Adds up, for each room definition except "builder", how many more rooms the current throne
	/// level allows. A limit of 3 with 1 owned adds 2, and rooms over the limit add nothing.
	/// </summary>
	public	int	GetNumberOfRoomsToBuild()
	{
		int numOfRoomsToBuild = 0;

		int currentThroneLevel = Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel();
		List<DataManager.BalconomyDataManager.RoomDefinition> roomDefList = Singleton.DataManager.BalconomyManager.Viewer.GetAllRoomDefinitionList();

		for (int i = 0; i < roomDefList.Count; ++i)
		{
			if (roomDefList[i].id == "builder")
			{
				continue;
			}

			int roomLimit = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLimitForThroneAtLevel(roomDefList[i].id, currentThroneLevel);
			int ownedRooms = 0;

			foreach (GameObject room in myCastle.Rooms)
			{
				if (room.GetComponent<BaseRoom>().GetRoomBalconomyId() == roomDefList[i].id)
				{
					ownedRooms++;
				}
			}

			if (ownedRooms < roomLimit)
			{
				numOfRoomsToBuild += roomLimit - ownedRooms;
			}
		}

		return numOfRoomsToBuild;
	}

	/// <summary>
	/// No builder is free when constructions in progress reach the builder count. The popup can
	/// then offer to finish the construction closest to completion, priced by its remaining
	/// seconds.
	/// </summary>
	public bool IsAnyBuilderFree(bool showCantorIfNoBuilders = false)
	{
		int builders = Singleton.DataManager.CastleManager.Viewer.GetBuildersCount();
		int underConstruction = Singleton.DataManager.CastleManager.Viewer.GetConstructionsCount();

		if (underConstruction >= builders)
		{
			if (showCantorIfNoBuilders)
			{
				int nearestConstructionFinishPrice = 
					Singleton.DataViewer.EconomyData.GetImmediateFinishGemsConst((float)GetRemainingRoomConstructionTime(GetMostAdvancedInConstructionRoomData()).TotalSeconds, 1);

				PriceBonusData cantorData = new PriceBonusData(nearestConstructionFinishPrice, "Finish construction to free builder", PriceBonusData.PBDType.PBD_IMMEDIATE_FINISH_UPGRADE);
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CANTOR_POPUP, new CantorPopup.CantorPopupParams(CantorPopup.CantorPopupMode.FREE_BUILDER, cantorData, 0.2f));
			}

			return false;
		}

		return true;
	}

	/// <summary>
	/// Builders minus constructions in progress; it is zero when all builders are busy.
	/// </summary>
	public	int	GetFreeBuildersCount()
	{
		int builders = Singleton.DataManager.CastleManager.Viewer.GetBuildersCount();
		int underConstruction = Singleton.DataManager.CastleManager.Viewer.GetConstructionsCount();

		return builders - underConstruction;
	}

	/// <summary>
	/// Linear search matching the room object's name to the record's name. Null list entries are
	/// skipped, and the first match wins.
	/// </summary>
	public	GameObject	GetRoomObjectFromRoomDataRef(DataManager.CastleDataManager.CastleData.RoomData roomData)
	{
		for (int i = 0; i < myCastle.Rooms.Count; ++i)
		{
			if (myCastle.Rooms[i] != null && myCastle.Rooms[i].GetComponent<BaseRoom>().GetRoomName() == roomData.Name)
			{
				return myCastle.Rooms[i];
			}
		}
		
		return null;
	}

	/// <summary>
	/// Returns the first room carrying an ArmoryRoomEdit component, or null.
	/// </summary>
	public	ArmoryRoomEdit	GetArmoryEditRoomFromCastle()
	{
		foreach (GameObject room in myCastle.Rooms)
		{
			ArmoryRoomEdit armoryEdit = room.GetComponent<ArmoryRoomEdit>();
			if (armoryEdit != null)
			{
				return armoryEdit;
			}
		}

		return null;
	}

	/// <summary>
	/// Resolvers the type of the room upgrade room.
	/// </summary>
	/// <returns>The room upgrade room type.</returns>
	/// <param name="roomType">Room type.</param>
	private BIManager.ROOM_UPGRADE_BAEVENT RoomUpgradeRoomResolver(DataManager.CastleDataManager.CastleData.RoomType roomType)
	{
		switch(roomType)
		{
			case DataManager.CastleDataManager.CastleData.RoomType.ACADEMY_OF_MAGIC:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_ACADEMY_OF_MAGIC;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.ALCHEMICAL_WORKSHOP:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_ALCHEMICAL_WORKSHOP;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.AMMO_STORAGE:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_AMMO_STORAGE;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.ARCHER:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_ARCHER;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.ARMORY:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_ARMORY;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.BASE_ROOM:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_BASE_ROOM;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.BUILDER:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_BUILDER;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.CANNON:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_CANNON;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.CATAPULT_WORKSHOP:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_CATAPULT_WORKSHOP;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.DEFENCE_FIELD_SPEED:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_DEFENCE_FIELD_SPEED;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.EMPTY_ROOM:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_EMPTY_ROOM;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.EXPLORER:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_EXPLORER;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_BIGTOWER:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_BIGTOWER;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_BRIDGE_LEFT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_BRIDGE_LEFT;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_BRIDGE_RIGHT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_BRIDGE_RIGHT;
			}	
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_COPING:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_COPING;	
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_ROOF:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_ROOF;	
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_ROOF1:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_ROOF1;	
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_ROOFTOP_LEFT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_ROOFTOP_LEFT;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_ROOFTOP_RIGHT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_ROOFTOP_RIGHT;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_ROOM_LEFT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_ROOM_LEFT;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_ROOM_RIGHT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_ROOM_RIGHT;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_TOWER_LEFT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_TOWER_LEFT;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_TOWER_RIGHT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_TOWER_RIGHT;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_WALL_LEFT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_WALL_LEFT;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.FORTIFICATIONS_WALL_RIGHT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_FORTIFICATIONS_WALL_RIGHT;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.LABORATORY:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_LABORATORY;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.MANA_POTION_STORAGE:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_MANA_POTION_STORAGE;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.SHOOTING_ANTI_ALTILERY:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_SHOOTING_ANTI_ALTILERY;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.SHOOTING_HOMING_MISSILE:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_SHOOTING_HOMING_MISSILE;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.SHOOTING_LASER_RAY:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_SHOOTING_LASER_RAY;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.TAX_COLLECTOR:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_TAX_COLLECTOR;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.THRONE:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_THRONE;
			}
			case DataManager.CastleDataManager.CastleData.RoomType.TREASURY_VAULT:
			{
				return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_TREASURY_VAULT;
			}
		}

		// Any type not listed above is logged as an error and reported as the empty-room upgrade,
		// so analytics still receive an event.
		DebugUtils.LogError("Undefined room upgrade found!");
		return BIManager.ROOM_UPGRADE_BAEVENT.UPGRADE_EMPTY_ROOM;
	}

#endregion
#region INITIALIZATION_METHODS

	/// <summary>
	/// Dispatches on the stored source. The profile source uses the player's viewer, the cloud
	/// source uses the enemy castle viewer, and replay uses the loaded replay castle.
	/// </summary>
	public	void	LoadCastleFromSource()
	{
		switch (_castleLoadSource)
		{
			case CastleSource.CASTLE_FROM_PROFILE:
				LoadCastleFromTargetData(Singleton.DataManager.CastleManager.Viewer.GetAllCastleDataForInit());
				break;

			case CastleSource.CASTLE_FROM_CLOUD:
				LoadCastleFromTargetData(Singleton.DataManager.CastleManager.EnemyCastleViewer.GetAllCastleDataForInit());

				break;
				case CastleSource.CASTLE_FROM_REPLAY:
				LoadCastleFromReplayData(Singleton.DataManager.ReplayData.Data.Castle);
				break;
		}
	}

	/// <summary>
	/// Destroys the current rooms, then builds rooms in two passes. Rooms whose saved layout
	/// position lies inside the grid are placed first. The rest are then auto-placed next to
	/// existing rooms, and only the player's own castle saves those new positions.
	/// </summary>
	private	void	LoadCastleFromTargetData(DataManager.CastleDataManager.CastleData castleDataToLoad)
	{
		if (castleDataToLoad != null)
		{
			{
				foreach (GameObject go in this.myCastle.GetComponent<Castle>().Rooms)
				{
					UnityEngine.Object.Destroy(go.gameObject);
				}

				this.myCastle.GetComponent<Castle>().Rooms.Clear();
			}

			DestroyCache cache = GameObject.Find("DestroyCache").GetComponent<DestroyCache>();
			if (cache != null)
			{
				cache.CleanUpThisMess();
			}
			
			// Created here when missing, because IsPositionFromLayoutCorrect below reads its
			// scaled width and height.
			if (_gridData == null)
			{
				_gridData = new RoomGridData();
			}

			List<DataManager.CastleDataManager.CastleData.RoomData> roomsList = new List<DataManager.CastleDataManager.CastleData.RoomData>();

			for (int i = 0; i < castleDataToLoad.RoomsList.Count; ++i)
			{
				// check if room is on layout
				if (IsPositionFromLayoutCorrect(castleDataToLoad.RoomsList[i], castleDataToLoad.Layouts[castleDataToLoad.activeLayout]))
				{
					GameObject room_go = Singleton.DataManager.PrefabLoader.InstiantiateRoomPrefabInCurrentThemeForMode(castleDataToLoad.RoomsList[i].Type.ToString(), false);

					room_go.transform.parent = myCastle.transform;
					SetPositionByLayout(castleDataToLoad.RoomsList[i], room_go, castleDataToLoad.Layouts[castleDataToLoad.activeLayout]);
					room_go.GetComponent<BaseRoom>().Initialize(castleDataToLoad.RoomsList[i].Name, castleDataToLoad.RoomsList[i].BalconomyId, castleDataToLoad.RoomsList[i].Type, castleDataToLoad.RoomsList[i].Level, castleDataToLoad.RoomsList[i].IsUnderConstruction);

					myCastle.GetComponent<Castle>().Rooms.Add(room_go);
				}
				else
				{
					roomsList.Add(castleDataToLoad.RoomsList[i]);
				}
			}

			// add roomss that not on layout
			if (roomsList.Count > 0)
			{
				// Filled from the rooms placed in the first pass, so auto-placement avoids them.
				_gridData.CreateRoomTilesGrid(myCastle.Rooms);

				for (int i = 0; i < roomsList.Count; ++i)
				{
					GameObject room_go = Singleton.DataManager.PrefabLoader.InstiantiateRoomPrefabInCurrentThemeForMode(roomsList[i].Type.ToString(), false);

					room_go.transform.parent = myCastle.transform;

					BaseRoom room_js = room_go.GetComponent<BaseRoom>();
					Vector2 pos = _gridData.FindProperPositionForRoomAdjacentToCastle(room_js.RoomHeight, room_js.RoomWidth);

					room_go.transform.localPosition = new Vector3(pos.x, pos.y, room_go.transform.localPosition.z);

					room_go.GetComponent<BaseRoom>().Initialize(roomsList[i].Name, roomsList[i].BalconomyId, roomsList[i].Type, roomsList[i].Level, roomsList[i].IsUnderConstruction);

					myCastle.GetComponent<Castle>().Rooms.Add(room_go);

					if (_castleLoadSource == CastleSource.CASTLE_FROM_PROFILE)
					{
						Singleton.DataManager.CastleManager.Writer.ChangeRoomPosition(roomsList[i].RoomLayoutID, room_go.transform.localPosition);
						Usefull.Request.PostSetRoomPosition(roomsList[i].Name, room_go.transform.localPosition);
					}

					// Rebuilt after each auto-placed room, so the next one in the list sees it as
					// occupied.
					_gridData.ClearGridData();
					_gridData.CreateRoomTilesGrid(myCastle.Rooms);
				}
			}

			// InitializeCastle replaces the grid with a fresh one, so the working grid used above
			// does not outlive the load.
			Singleton.CastleManager.InitializeCastle();

			Singleton.SiEventManager.RaiseSiEvent(CastleLoaded.DONE);
			_bInitialized = true;
		}
	}

	/// <summary>
	/// Rebuilds rooms straight from the positions and levels stored in the replay, with no layout
	/// check or auto-placement. Room types arrive as strings and are parsed with Enum.Parse, which
	/// throws on names that are not in the enum.
	/// </summary>
	private	void	LoadCastleFromReplayData(DataManager.ReplayDataManager.CastleData castleDataToLoad)
	{
		if (castleDataToLoad != null)
		{
			// clean castle rooms
			{
				foreach (GameObject go in this.myCastle.GetComponent<Castle>().Rooms)
				{
					UnityEngine.Object.Destroy(go.gameObject);
				}

				this.myCastle.GetComponent<Castle>().Rooms.Clear();
			}

			DestroyCache cache = GameObject.Find("DestroyCache").GetComponent<DestroyCache>();
			if (cache != null)
			{
				cache.CleanUpThisMess();
			}

			for (int i = 0; i < castleDataToLoad.RoomsList.Count; ++i)
			{
				DataManager.ReplayDataManager.CastleRoomData currentRoom = castleDataToLoad.RoomsList[i];

				GameObject room_go = Singleton.DataManager.PrefabLoader.InstiantiateRoomPrefabInCurrentThemeForMode(currentRoom.RoomType.ToString(), false);

				room_go.transform.parent = myCastle.transform;
				Usefull.SetLocalPosition(room_go, new Vector2(castleDataToLoad.RoomsList[i].Position.x, castleDataToLoad.RoomsList[i].Position.y));

				DataManager.CastleDataManager.CastleData.RoomType replayRoomType = (DataManager.CastleDataManager.CastleData.RoomType)Enum.Parse(typeof(DataManager.CastleDataManager.CastleData.RoomType),currentRoom.RoomType);
				// The replay supplies no id for this Initialize argument, so it is derived from
				// the parsed room type.
				room_go.GetComponent<BaseRoom>().Initialize(currentRoom.Name, DataManager.CastleDataManager.GetRoomId(replayRoomType), replayRoomType, currentRoom.RoomLevel, currentRoom.IsUnderConstruction);

				myCastle.GetComponent<Castle>().Rooms.Add(room_go);
			}

			Singleton.CastleManager.InitializeCastleForReplay();

			Singleton.SiEventManager.RaiseSiEvent(CastleLoaded.DONE);

			_bInitialized = true;
		}
	}

	public	bool	IsFullyInitialized()
	{
		return _bInitialized;
	}

	/// <summary>
	/// Acts only on a successful pull. It marks the castle source as cloud, then changes scene
	/// according to the pull's purpose, so the next scene's load reads the enemy castle viewer.
	/// </summary>
	private void OnRandomCastleDataDownloaded(List<PlayerJSONProfile.CastleData.RoomData> castleData, PlayerJSONProfile.CastleData.RoomListLayout layoutData, List<PlayerJSONProfile.CastleData.StorageResorcesData> resourcesData, ProfileDataManager.ProfileDataPullResult result, ProfileDataManager.ProfileDataPullUsage usage)
	{
		if (result == ProfileDataManager.ProfileDataPullResult.SYNC_PULL_SUCCESSFUL)
		{
			SetCastleSource(CastleSource.CASTLE_FROM_CLOUD);
			
			switch (usage)
			{
				case ProfileDataManager.ProfileDataPullUsage.BATTLE:

						Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_BATTLE);

					break;

				case ProfileDataManager.ProfileDataPullUsage.SCOUT:

						// The scout type is set before the scene change, so the scout scene can
						// read it while loading.
						Singleton.BattleManager.ScoutType = BattleManager.ScoutTypeEnum.MAP_SCOUT;
						Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_SCOUT);

					break;

				case ProfileDataManager.ProfileDataPullUsage.RANDOM:
					
						Singleton.BattleManager.ScoutType = BattleManager.ScoutTypeEnum.RANDOM_USER_SCOUT;
						Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_SCOUT);

					break;
				case ProfileDataManager.ProfileDataPullUsage.VISIT:
					
						Singleton.BattleManager.ScoutType = BattleManager.ScoutTypeEnum.VISIT_SCOUT;
						Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_SCOUT);

					break;

			}
		}
	}

	/// <summary>
	/// Moves the room to the layout's stored position for its layout id. A missing entry is logged
	/// and the room stays where it was created.
	/// </summary>
	public void SetPositionByLayout(DataManager.CastleDataManager.CastleData.RoomData roomData, GameObject roomGO, DataManager.CastleDataManager.CastleData.RoomsLayout layout)
	{
		Vector2 position;
		if (layout.TryGetRoomPosition(roomData.RoomLayoutID, out position))
		{
			Usefull.SetLocalPosition(roomGO, position);
		}
		else
		{
			DebugUtils.LogError("Couldn't get room position from layout!");
		}
	}

	/// <summary>
	/// Accepts a stored position only when it lies within 0 to the grid's scaled size on each axis,
	/// bounds included. With 20 columns and gridSize 2, x may be up to 40. A missing entry is
	/// logged and returns false, which sends the room to auto-placement.
	/// </summary>
	public bool IsPositionFromLayoutCorrect(DataManager.CastleDataManager.CastleData.RoomData roomData, DataManager.CastleDataManager.CastleData.RoomsLayout layout)
	{
		Vector2 position;
		if (layout.TryGetRoomPosition(roomData.RoomLayoutID, out position))
		{
			// check min position
			if (position.x < 0 || position.y < 0)
			{
				return false;
			}

			// check max position
			if (position.x > _gridData.GridWidthScaled || position.y > _gridData.GridHeightScaled)
			{
				return false;
			}

			return true;
		}
		else
		{
			DebugUtils.LogError("Couldn't get room position from layout!");
		}

		return false;
	}

	/// <summary>
	/// Always starts a new grid from the current room list. Battle scenes then prepare rooms and
	/// link tile neighbours, and the main scene loads the edit lists. Other scenes only reposition
	/// the flag.
	/// </summary>
	public	void	InitializeCastle()
	{
		_gridData = new RoomGridData();
		_gridData.CreateRoomTilesGrid(myCastle.Rooms);

		if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_BATTLE)
		{
			InitializeCastleForBattle();
		}
		else if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN)
		{
			InitializeCastleForEdit();
		}

		myCastle.GetComponent<Castle>().SetFlagInProperPosition();
	}

	private	void	InitializeCastleForBattle()
	{
		if (myCastle != null)
		{
			myCastle.GetComponent<CastleHelper>().PrepareRooms();
			FindRoomTileNeighbours(_gridData);
		}
		else
		{
			DebugUtils.Log("Can't initialize castle for battle - my castle is null!");
		}
	}

	/// <summary>
	/// Depends on _gridData having been built by InitializeCastle during the scene load.
	/// </summary>
	private	void	OnBattleBegin()
	{
		_gridData.TurnPhysicsForSelectedTiles();
	}

	public	void	InitializeCastleForReplay()
	{
		if (myCastle != null)
		{
			myCastle.GetComponent<CastleHelper>().PrepareRoomsForReplay();
		}
		else
		{
			DebugUtils.Log("Can't initialize castle for replay - my castle is null!");
		}
	}

	/// <summary>
	/// Raised through SiEventManager at the end of both load paths.
	/// </summary>
	public enum	CastleLoaded
	{
		DONE,
	}

	/// <summary>
	/// For each occupied cell, links the tile to its neighbour in each direction when both tiles
	/// allow a connection on their facing sides. Row i+1 counts as north and column j+1 as east.
	/// Both tiles are visited, so each link is set from both ends.
	/// </summary>
	private	void	FindRoomTileNeighbours(RoomGridData data)
	{
		if (data != null && data.RoomsGrid != null)
		{
			for (int i = 0; i < data.GridHeight; ++i)
			{
				for (int j = 0; j < data.GridWidth; ++j)
				{
					if (data.RoomsGrid[j, i] != null)
					{
						// North
						if (i < data.GridHeight - 1 && data.RoomsGrid[j, i].GetComponent<BaseRoomTile>().CanHaveNeighbourToNorth
							&& data.RoomsGrid[j, i+1] != null && data.RoomsGrid[j, i+1].GetComponent<BaseRoomTile>().CanHaveNeighbourToSouth)
						{
							data.RoomsGrid[j, i].GetComponent<BaseRoomTile>().neighbourTileNorth = data.RoomsGrid[j, i+1].GetComponent<BaseRoomTile>();
						}
						
						// South
						if (i > 0 && data.RoomsGrid[j, i].GetComponent<BaseRoomTile>().CanHaveNeighbourToSouth
							&& data.RoomsGrid[j, i-1] != null && data.RoomsGrid[j, i-1].GetComponent<BaseRoomTile>().CanHaveNeighbourToNorth)
						{
							data.RoomsGrid[j, i].GetComponent<BaseRoomTile>().neighbourTileSouth = data.RoomsGrid[j, i-1].GetComponent<BaseRoomTile>();
						}
						
						// East
						if (j < data.GridWidth - 1 && data.RoomsGrid[j, i].GetComponent<BaseRoomTile>().CanHaveNeighbourToEast
							&& data.RoomsGrid[j+1, i] != null && data.RoomsGrid[j+1, i].GetComponent<BaseRoomTile>().CanHaveNeighbourToWest)
						{
							data.RoomsGrid[j, i].GetComponent<BaseRoomTile>().neighbourTileEast = data.RoomsGrid[j+1, i].GetComponent<BaseRoomTile>();
						}
						
						// West
						if (j > 0 && data.RoomsGrid[j, i].GetComponent<BaseRoomTile>().CanHaveNeighbourToWest
							&& data.RoomsGrid[j-1, i] != null && data.RoomsGrid[j-1, i].GetComponent<BaseRoomTile>().CanHaveNeighbourToEast)
						{
							data.RoomsGrid[j, i].GetComponent<BaseRoomTile>().neighbourTileWest = data.RoomsGrid[j-1, i].GetComponent<BaseRoomTile>();
						}
					}
				}
			}
		}
	}
#endregion

#region ROOMDATA
	public class CastleData
	{
		public List<PlayerJSONProfile.CastleData.RoomData> Rooms = new List<PlayerJSONProfile.CastleData.RoomData>();
		
		public CastleData()
		{
		}
		
		public void Clear()
		{
			// Sets the list to null rather than emptying it, so Rooms must be reassigned before it
			// is used again.
			Rooms = null;
		}
	}

#endregion

#region ROOM_UTILITIES

	/// <summary>
	/// Runs EditUpdate only in the main scene; in every other scene this does nothing.
	/// </summary>
	public void Update()
	{
		if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN)
		{
			EditUpdate();
		}
	}

	/// <summary>
	/// Occupancy grid indexed [x, y], each cell holding the tile object that covers it, or null.
	/// The dimensions come from the singleton's gridLayout when the grid is built. The scaled sizes
	/// multiply them by gridSize cut to an int.
	/// </summary>
	public class RoomGridData
	{
		public GameObject[,] RoomsGrid;
		public int GridHeight;
		public int GridWidth;

		public int GridHeightScaled;
		public int GridWidthScaled;

		public RoomGridData()
		{
			GridHeight = Singleton.CastleManager.gridLayout.gridIndexVerticalCount;
			GridWidth = Singleton.CastleManager.gridLayout.gridIndexHorizontalCount;

			GridHeightScaled = GridHeight * (int)Singleton.CastleManager.gridLayout.gridSize;
			GridWidthScaled = GridWidth * (int)Singleton.CastleManager.gridLayout.gridSize;

			RoomsGrid = new GameObject[GridWidth, GridHeight];
		}

		/// <summary>
		/// Allocates a new empty array of the same size. Callers follow it with CreateRoomTilesGrid
		/// to refill it.
		/// </summary>
		public void ClearGridData()
		{
			RoomsGrid = new GameObject[GridWidth, GridHeight];
		}

		/// <summary>
		/// Writes each tile into the cell its nudged position maps to. Tiles off the grid are
		/// logged and skipped, and a later tile on the same cell overwrites an earlier one.
		/// Existing cells are not cleared first.
		/// </summary>
		public void CreateRoomTilesGrid(List<GameObject> roomsList)
		{
			const float epsilon = 0.1f;

			foreach (GameObject room in roomsList)
			{
				BaseRoom baseRoom = room.GetComponent<BaseRoom>();

				for (int i = 0; i < baseRoom.RoomGrid.Length; ++i)
				{
					GameObject roomTile = baseRoom.RoomGrid[i];

					// GET X Y ON TILE GRID FROM EXPECTED POSITION
					int tileX = Singleton.CastleManager.gridLayout.GetGridIndexHorizontal(roomTile.transform.position.x - epsilon);
					int tileY = Singleton.CastleManager.gridLayout.GetGridIndexVertical(roomTile.transform.position.y - epsilon);


					if (tileX < 0 || tileX >= GridWidth ||
						tileY < 0 || tileY >= GridHeight)
					{
						DebugUtils.LogError("RoomTile was found out of grid!!");
						continue;
					}

					RoomsGrid[tileX, tileY] = roomTile;
				}
			}
		}

		/// <summary>
		/// Frees the cells the tiles map to at their current positions. It must be called before
		/// the room moves, as RoomDragStartHandler does.
		/// </summary>
		public void RemoveRoomFromTilesGrid(BaseRoom roomRef)
		{
			const float epsilon = 0.1f;

			for (int i = 0; i < roomRef.RoomGrid.Length; ++i)
			{
				GameObject roomTile = roomRef.RoomGrid[i];

				// GET X Y ON TILE GRID FROM EXPECTED POSITION
				int tileX = Singleton.CastleManager.gridLayout.GetGridIndexHorizontal(roomTile.transform.position.x - epsilon);
				int tileY = Singleton.CastleManager.gridLayout.GetGridIndexVertical(roomTile.transform.position.y - epsilon);

				if (tileX < 0 || tileX >= GridWidth ||
				    tileY < 0 || tileY >= GridHeight)
				{
					DebugUtils.LogError("RoomTile was found out of grid!!");
					continue;
				}

				RoomsGrid[tileX, tileY] = null;
			}
		}

		/// <summary>
		/// Treats (positionX, positionY) as the footprint's centre. Width 3 at x=5 covers 4 to 6,
		/// and width 2 at x=5 covers 4 to 5. There is no bounds check, so callers must keep the
		/// footprint inside the grid.
		/// </summary>
		public bool CheckIfSpotIsFree(int positionX, int positionY, int roomHeight, int roomWidth)
		{
			int roomHeightHalved = roomHeight / 2;
			int roomWidthHalved = roomWidth / 2;

			for (int i = 0; i < roomHeight; ++i)
			{
				for (int j = 0; j < roomWidth; ++j)
				{
					if (RoomsGrid[positionX - roomWidthHalved + j, positionY - roomHeightHalved + i] != null)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Scans rows from the bottom and columns from right to left. It returns the first free
		/// spot where shifting the room one cell left would hit something, so the room sits against
		/// an occupied cell. Cell indexes are doubled into local coordinates, and (-1, -1) means
		/// nothing was found.
		/// </summary>
		public	Vector2	FindProperPositionForRoomAdjacentToCastle(int roomHeight, int roomWidth)
		{
			Vector2 backupDesiredPosition = new Vector2(-1, -1);

			// Bounds keep the footprint inside the grid. With 10 rows and height 3, i runs 1 to 8,
			// so the covered rows reach at most 9.
			for (int i = roomHeight / 2; i <= GridHeight - roomHeight + roomHeight / 2; ++i)
			{
				for (int j = GridWidth - roomWidth + roomWidth / 2; j >= roomWidth / 2; --j)
				{
					if (CheckIfSpotIsFree(j, i, roomHeight, roomWidth))
					{
						// CHECK IF ADJESCENT FROM LEFT
						if (j - 1 >= roomWidth / 2) // AVOID NEGATIVES
						{
							if (!CheckIfSpotIsFree(j - 1, i, roomHeight, roomWidth))
							{
								return new Vector2((j * 2), (i * 2));
							}
						}
						else if (j + 1 < roomWidth)
						{
							if (!CheckIfSpotIsFree(j + 1, i, roomHeight, roomWidth))
							{
								return new Vector2((j * 2), (i * 2));
							}
						}
						else if (backupDesiredPosition.x == -1 || backupDesiredPosition.y == -1)
						{
							backupDesiredPosition = new Vector2((j * 2), (i * 2));
						}
					}
				}
			}

			return backupDesiredPosition;
		}

		/// <summary>
		/// Starts at row 1, so tiles in row 0 are never switched on here. A tile gets physics when
		/// the cell below it is empty or when the two tiles cannot connect vertically.
		/// </summary>
		public void	TurnPhysicsForSelectedTiles()
		{
			for (int i = 1; i < GridHeight; ++i)
			{
				for (int j = 0; j < GridWidth; ++j)
				{
					if (RoomsGrid[j, i] != null)
					{
						if ((RoomsGrid[j, i-1] == null) ||
						    (!RoomsGrid[j, i-1].GetComponent<BaseRoomTile>().CanHaveNeighbourToNorth ||
						 	  RoomsGrid[j, i].GetComponent<BaseRoomTile>().CanHaveNeighbourToSouth == false))
						{
							RoomsGrid[j, i].GetComponent<BaseRoomTile>().TurnOnPhysics();
						}
					}
				}
			}
		}
	}


#endregion

	/// <summary>
	/// Chosen by SetCastleSource and read by LoadCastleFromSource. Replay data is read from the
	/// replay manager instead of a castle viewer.
	/// </summary>
	public enum CastleSource
	{
		CASTLE_FROM_PROFILE,
		CASTLE_FROM_CLOUD,
		CASTLE_FROM_REPLAY
	}
}
