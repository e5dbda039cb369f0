/*
 * Drives the screen for looking over an enemy castle. It shows or hides the battle and random
 * buttons, the resource panels and the timer according to the battle manager's scout type. It also
 * fills the enemy banner and resource totals, and lists one button per projectile type the player
 * has in stock. Awake builds the projectile control array that Start and the ammo-change handler
 * later fill, so Awake must run first. Start subscribes to room-selection and ammo events, and
 * OnDestroy removes them. In random-user scouting a countdown runs and switches to the map scene
 * when it ends, unless the battle or random button stops it first.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScoutSceneLayout : SceneGuiLayoutBase {
	#region public members
	public GameObject PlayerResourcesContainer;
	public GameObject EnemyResourcesContainer;
	public GameObject RoomAnchor;
	public GameObject InfoLabel;
	public GameObject ProjectileButtonsContainer;
	public GameObject ProjectilesLayoutDesc;
	public GameObject battleButton;
	public GameObject randomButton;
	public GameObject EnemyBanner;
	public GameObject QuitButton;
	public GameObject QuitButtonIco;
	public GameObject TimerContainer;
	public TextFieldExtension TimerLabel;
	#endregion
	
	#region private members
	/// <summary>
	/// Countdown used only in RANDOM_USER_SCOUT mode. It is started in Start, and its elapsed
	/// handler is unsubscribed before the player leaves through the battle or random button, so a
	/// time-out cannot also change scene.
	/// </summary>
	private Timer _scoutTimer = new Timer();

	/// <summary>
	/// Room whose info label is on screen. It is non-null only between a selection and the next
	/// deselection or show, and LateUpdate uses it to keep the label anchored.
	/// </summary>
	private GameObject _roomSelected;
	
	/// <summary>
	/// One slot per projectile button, assigned by reference in Awake.
	/// RefreshProjectilesControlButtons indexes into it without a null check.
	/// </summary>
	private GameObject[] ProjectileMapControlTab = null;
	#endregion
	
	#region monobehaviour
	protected override void Awake() {
		base.Awake();
		
		// Must run before Start, because the first RefreshProjectilesControlButtons call reads
		// this array. It is passed by ref so the descriptor can create and assign it.
		ProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().InstantiateProjectileControls(ref ProjectileMapControlTab);
	}

	protected override void Start() {
		base.Start();
		
		// Each subscription here has a matching removal in OnDestroy.
		Singleton.CastleManager.OnCastleRoomEvent += OnCastleRefresh;
		Singleton.ProjectileManager.OnStorageAmmoChangeEvent += OnPlayerAmmoChange;
		
		// Starts with no room selected and the info label hidden.
		RoomSelectionHandler(null);
		RefreshLayout();
		RefreshProjectilesControlButtons();
		
		UpdateEnemyInfo();
		
		if(Singleton.BattleManager.ScoutType == BattleManager.ScoutTypeEnum.RANDOM_USER_SCOUT) {
			// Removing before adding keeps exactly one subscription, so a single time-out cannot
			// trigger two scene changes.
			_scoutTimer.OnTimeElapsed -= OnScoutTimeElapsed;
			_scoutTimer.OnTimeElapsed += OnScoutTimeElapsed;
			_scoutTimer.Start(Singleton.DataManager.BalconomyManager.Viewer.GetScoutTimeToCount());
		}
	}
	
	protected override void OnDestroy() {
		// Unsubscribes only while Singleton.IsValid reports the managers are still available.
		if(Singleton.IsValid) {
			Singleton.CastleManager.OnCastleRoomEvent -= OnCastleRefresh;
			Singleton.ProjectileManager.OnStorageAmmoChangeEvent -= OnPlayerAmmoChange;
		
			_scoutTimer.OnTimeElapsed -= OnScoutTimeElapsed;
		}
		
		base.OnDestroy();
	}
	
	override protected void ShowInternal(float fadingTime) {
		base.ShowInternal(fadingTime);
		// Each time the screen is shown, the previous room selection and its label are dropped.
		RoomSelectionHandler(null);
	}
	
	override protected void HideInternal(float fadingTime) {
		base.HideInternal(fadingTime);
	}
	
	protected override void Update() {
		base.Update();
		
		// Redraws the countdown every frame only while the random-scout timer is running. After it
		// is terminated or elapses, the last text stays on the label.
		if(Singleton.BattleManager.ScoutType == BattleManager.ScoutTypeEnum.RANDOM_USER_SCOUT &&
			_scoutTimer != null && _scoutTimer.IsTimerRunning) {
			TimerLabel.SetTextOnLabel(Usefull.Time.GetTimeToShowFromSeconds(_scoutTimer.GetTimeToEnd()), true, false, false, false);
		}
	}
	
	protected void LateUpdate() {
		// LateUpdate runs after every Update this frame, so the label follows the room's latest
		// position.
		if(_roomSelected!= null ) {
			UpdateRoomInfoLabelPosition();
		}
	}
	#endregion
	
	#region private
	private void OnProfileDataRefresh(PlayerJSONProfile profileData) {
		RefreshLayout();
	}
	
	private void OnPlayerAmmoChange(List<ProjectileManager.BaseProjectileData> playerStorageAmmoList) {
		RefreshProjectilesControlButtons();
	}
	
	/// <summary>
	/// The map scout shows the battle button but not the random one. The random-user scout shows
	/// both, plus the timer, and prices the random button. The visit scout leaves only quit
	/// visible. Any other scout type leaves the controls as they were.
	/// </summary>
	private void RefreshLayout() {
		UpdateResources(false);
		
		switch (Singleton.BattleManager.ScoutType) {
		case (BattleManager.ScoutTypeEnum.MAP_SCOUT):
			battleButton.GetComponent<BaseControl>().Activate(true);
			randomButton.GetComponent<BaseControl>().Activate(false);
			
			PlayerResourcesContainer.GetComponent<BaseControl>().Activate(true);
			EnemyResourcesContainer.GetComponent<BaseControl>().Activate(true);
			ProjectileButtonsContainer.GetComponent<BaseControl>().Activate(true);
			
			QuitButton.GetComponent<BaseControl>().Activate(true);
			TimerContainer.GetComponent<BaseControl>().Activate(false);
			break;
		case (BattleManager.ScoutTypeEnum.RANDOM_USER_SCOUT):
			battleButton.GetComponent<BaseControl>().Activate(true);
			randomButton.GetComponent<BaseControl>().Activate(true);
			
			// Uses the same cost formula as the buttonRandom click, so the shown price matches
			// what the purchase check is given.
			int randomCost = Singleton.DataManager.BalconomyManager.Viewer.GetRandomAttackCostByThroneRoomLevel(Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel());
			
			randomButton.GetComponent<BaseControlContainer>().GetChildByName("PriceControl").GetComponent<PriceControl>().SetPrice(randomCost, ResourceManager.ResourceType.GOLD, Color.white);
			
			PlayerResourcesContainer.GetComponent<BaseControl>().Activate(true);
			EnemyResourcesContainer.GetComponent<BaseControl>().Activate(true);
			ProjectileButtonsContainer.GetComponent<BaseControl>().Activate(true);
			
			QuitButton.GetComponent<BaseControl>().Activate(true);
			TimerContainer.GetComponent<BaseControl>().Activate(true);
			break;
		case (BattleManager.ScoutTypeEnum.VISIT_SCOUT):
			battleButton.GetComponent<BaseControl>().Activate(false);
			randomButton.GetComponent<BaseControl>().Activate(false);
			
			PlayerResourcesContainer.GetComponent<BaseControl>().Activate(false);
			EnemyResourcesContainer.GetComponent<BaseControl>().Activate(false);
			ProjectileButtonsContainer.GetComponent<BaseControl>().Activate(false);
			
			QuitButton.GetComponent<BaseControl>().Activate(true);
			TimerContainer.GetComponent<BaseControl>().Activate(false);
			break;
		}
		
		// The quit icon reflects the scene that quit returns to. Other scene types leave the icon
		// unchanged.
		switch (Singleton.ScenesManager.GetReturnSceneType()) {
		case (ScenesManager.ESceneType.SCENE_MAIN):
			Usefull.Sprite.ChangeSprite(QuitButtonIco, "myCastleIco", string.Empty);
			break;
		case (ScenesManager.ESceneType.SCENE_MAP):
			Usefull.Sprite.ChangeSprite(QuitButtonIco, "mapIco", string.Empty);
			break;
		}
	}
	
	/// <summary>
	/// Packs buttons in list order, giving each ammo type with Amount &gt; 0 the next free button
	/// and skipping empty types. For example, amounts [3,0,5] with 4 buttons fill buttons 0 and 1
	/// and deactivate buttons 2 and 3.
	/// </summary>
	private void RefreshProjectilesControlButtons() {
		List<ProjectileManager.BaseProjectileData> playerStorageAmmoList = Singleton.ProjectileManager.GetPlayerProjectilesList();
		int index = 0;
		for(int j=0; j<playerStorageAmmoList.Count; j++) {
			if(playerStorageAmmoList[j].Amount>0) {
				ProjectileMapControlTab[index].GetComponent<BaseControl>().Activate(true);
				ProjectileMapControlTab[index].GetComponent<ProjectileControl>().SetProjectileData(playerStorageAmmoList[j]);
				index++;
				// Stops once every button is used, so types beyond the button count are not shown
				// and index never passes the array end.
				if(ProjectileMapControlTab.Length <= index) {
					break;
				}
			}
		}
		
		// Deactivates the leftover buttons, so a type whose amount dropped to zero loses the
		// button it had before.
		for(int i=index; i<ProjectileMapControlTab.Length; i++) {	
			ProjectileMapControlTab[i].GetComponent<BaseControl>().Activate(false);
		}
	}
	
	/// <summary>
	/// texSpinnerEnabled affects only the player's buttons; the enemy's buttons always get false.
	/// </summary>
	private void UpdateResources(bool texSpinnerEnabled) {
		ResourceControl goldResourceButtonPlayer = PlayerResourcesContainer.GetComponent<BaseControlContainer>().GetChildByName("radialButtonGold").GetComponent<ResourceControl>();
		ResourceControl manaResourceButtonPlayer = PlayerResourcesContainer.GetComponent<BaseControlContainer>().GetChildByName("radialButtonMana").GetComponent<ResourceControl>();
		
		ResourceControl goldResourceButtonEnemy = EnemyResourcesContainer.GetComponent<BaseControlContainer>().GetChildByName("resourceGold").GetComponent<ResourceControl>();
		ResourceControl manaResourceButtonEnemy = EnemyResourcesContainer.GetComponent<BaseControlContainer>().GetChildByName("resourceMana").GetComponent<ResourceControl>();
		
		goldResourceButtonPlayer.SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD), Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.GOLD), texSpinnerEnabled);
		manaResourceButtonPlayer.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA), Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.MANA), texSpinnerEnabled);
		
		// The enemy total is the stored amount plus the amount held in production rooms; for
		// example, 1000 stored plus 250 in production shows 1250. The capacity is passed as 0.
		goldResourceButtonEnemy.SetResourceButton(Singleton.DataManager.CastleManager.EnemyCastleViewer.GetResourceTypeTotalQuantityInProductionRooms("GOLD") + Singleton.DataManager.CastleManager.EnemyCastleViewer.GetResourceTypeQuantity("GOLD"), 0, false);
		manaResourceButtonEnemy.SetResourceButton(Singleton.DataManager.CastleManager.EnemyCastleViewer.GetResourceTypeTotalQuantityInProductionRooms("MANA") + Singleton.DataManager.CastleManager.EnemyCastleViewer.GetResourceTypeQuantity("MANA"), 0, false);
	}
	
	private void UpdateEnemyInfo() {
		// Both the title and the pagon control are derived from the enemy's trophy count.
		string title = Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(Singleton.BattleManager.ScoutEnemyPlayerData.trophies);
		
		EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyName").GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.BattleManager.ScoutEnemyPlayerData.username, true, false, false, false);
		EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyTitle").GetComponent<TextFieldExtension>().SetTextOnLabel(title, false, false, false, false);
		EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyPagon").GetComponent<PagonControl>().SetPagon(Singleton.BattleManager.ScoutEnemyPlayerData.trophies);
	}
	
	/// <summary>
	/// A null argument means deselect: it hides the label with a 0.2-second fade and clears
	/// _roomSelected, which stops the LateUpdate tracking.
	/// </summary>
	private void RoomSelectionHandler(GameObject roomSelected) {
		if (roomSelected != null) {	
			_roomSelected = roomSelected;			
			InfoLabel.GetComponent<MainSceneRoomInfoLabel>().SetInfo(roomSelected);
			// The label is positioned before Show, so it fades in above the new room rather than
			// at its old spot.
			UpdateRoomInfoLabelPosition();			
			InfoLabel.GetComponent<BaseControl>().Show(0.2f);
		}
		else {
			InfoLabel.GetComponent<BaseControl>().Hide(0.2f);
			_roomSelected = null;
		}
	}
	
	/// <summary>
	/// Requires _roomSelected to be non-null. It projects a point 0.5 units above the room's top
	/// through the game camera to screen space, then into the GUI camera's world space. It keeps
	/// the label's own z. For example, a room at y=2 with RoomHeight 3 anchors at y=5.5.
	/// </summary>
	private void UpdateRoomInfoLabelPosition() {
		float y = _roomSelected.GetComponent<BaseRoom>().RoomHeight;
		Vector3 targetRoomWorldPosition = _roomSelected.transform.position;
		targetRoomWorldPosition.y += (y + 0.5f);
		
		Vector2 roomScreenPos = Singleton.CameraManager.GameCamera.WorldToScreenPosition(targetRoomWorldPosition);
		Vector2 roomWorldPos = Singleton.CameraManager.GUICamera.ScreenToWorldPosition(roomScreenPos);
		
		InfoLabel.transform.position = new Vector3(roomWorldPos.x, roomWorldPos.y, InfoLabel.transform.position.z);
	}
	#endregion
	
	#region public methods
	public void GreyOutAllButtons(bool activate) {
		// Passing true greys out every entry in myButtons; passing false restores them.
		for(int i=0; i<myButtons.Length; ++i) {
			myButtons[i].GetComponent<BaseControl>().SetGrayedOut(activate);
		}
	}
	
	#endregion
	
	#region Event Handlers
	private void OnCastleRefresh(CastleManager.RoomEventType eventState, GameObject roomRef) {
		// Room events other than selection and deselection are ignored.
		switch(eventState) {
		case (CastleManager.RoomEventType.ROOM_SELECTED):
			RoomSelectionHandler(roomRef);
			break;
		case (CastleManager.RoomEventType.ROOM_DESELECTED):
			RoomSelectionHandler(null);
			break;
		}
	}
	
	private void OnScoutTimeElapsed() {
		// Unsubscribes first so the handler runs once. It then logs the map entry, sets the castle
		// source back to the profile and opens the map scene.
		_scoutTimer.OnTimeElapsed -= OnScoutTimeElapsed;
		Singleton.BIManager.LogEvent(BIManager.SCENE_ENTER_BAEVENT.MAP_SCENE);
		Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_PROFILE);
		Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_MAP);
	}
	#endregion
	
	protected override void OnPageButtonClick(GameObject button) {
		base.OnPageButtonClick(button);
		
		// Dispatch is by GameObject name, so renaming a button in the scene silently disables its
		// case.
		switch(button.name) {
		case("buttonQuit"):
			Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_PROFILE);
			Singleton.ScenesManager.ReturnToBaseScene();		
			break;
		case("buttonBattle"):
			// With no projectiles in storage, the battle click does nothing.
			if(Singleton.ProjectileManager.HasPlayerAnyProjectilesInStorage()){
				switch(Singleton.BattleManager.ScoutType) {
				case(BattleManager.ScoutTypeEnum.RANDOM_USER_SCOUT):	
					// The timer is stopped before the request, so it cannot switch to the map
					// while the battle search is pending.
					_scoutTimer.OnTimeElapsed -= OnScoutTimeElapsed;
					_scoutTimer.Terminate();
					Singleton.BattleManager.BattleType = BattleManager.BattleTypeEnum.RANDOM;
					Singleton.BIManager.LogEvent(BIManager.USER_ATTACK_BAEVENT.ATTACK_FROM_RANDOM);
					break;
				case(BattleManager.ScoutTypeEnum.MAP_SCOUT):
					Singleton.BattleManager.BattleType = BattleManager.BattleTypeEnum.NORMAL;
					Singleton.BIManager.LogEvent(BIManager.USER_ATTACK_BAEVENT.ATTACK_FROM_SCOUT);
					break;
				}
				Singleton.BIManager.LogEvent(BIManager.USER_ATTACK_MASTER_BAEVENT.ATTACK);
				// The outcome is handled by the BattleUserLogic callbacks, not by this class.
				Usefull.Request.PostStartBattle(Singleton.BattleManager.ScoutEnemyPlayerData.userId, "", BattleUserLogic.OnBattleUserDataComplete, BattleUserLogic.OnBattleUserDataError);
				Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.CURTAIN_SEARCH_BATTLE);
			}
			break;
		case("buttonRandom"):
			int randomCost = Singleton.DataManager.BalconomyManager.Viewer.GetRandomAttackCostByThroneRoomLevel(Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel());
			
			// The search starts only if the shopping mall accepts the gold purchase; otherwise the
			// timer keeps running.
			if(Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(new PriceBonusData(PriceBonusData.PBDType.PBD_ATTACK_RANDOM_PLAYER, randomCost, PriceBonusData.ResourceType.GOLD))) {
				_scoutTimer.OnTimeElapsed -= OnScoutTimeElapsed;
				_scoutTimer.Terminate();
				
				Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.CURTAIN_SEARCH_BATTLE);
				Usefull.Request.GetUserData("random", BattleUserLogic.OnRandomUserDataComplete, BattleUserLogic.OnBattleUserDataError);
			}
			break;
		}
	}
}
