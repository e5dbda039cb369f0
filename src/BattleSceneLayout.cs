/*
 * Runs the battle-scene GUI: it builds the projectile selection buttons, keeps the resource,
 * damage, star, enemy and projectile displays in step with manager events, and swaps the
 * pre-battle controls for the in-battle ones. Start subscribes to profile, ammo, scene-load,
 * battle-data and loot events, and ChangeBeforeBattleLayout and ChangeInBattleLayout set the
 * opening state. Handlers that need the battle and catapult managers are attached only when a
 * scene load reports its END phase. After that, the scene-load handler removes itself. Clicks on
 * the layout's buttons, including the generated projectile controls, arrive in OnPageButtonClick
 * and are always passed on to the game manager. OnDestroy detaches every handler, but only while
 * the singleton is still valid.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleSceneLayout : SceneGuiLayoutBase
{
	public GameObject ProjectileButtonsContainer;

	public GameObject ProjectileSelectorContainer;

	public GameObject StartButtonContainer;

	public GameObject FlyingResourcePrefabRef;

	public GameObject FlyingStarControl;

	public GameObject ReturnToCatapultButton;

	public GameObject EndBattleButtonIco;

	public TextFieldExtension EndBattleButtonText;

	public TextFieldExtension DamageResult;

	public TextFieldExtension CounterToBattleEnd;

	public TextFieldExtension CounterToBeginBattle;

	public GameObject EnemyBanner;

	public ResourceControl PlayerGold;

	public ResourceControl PlayerMana;

	public ResourceControl EnemyGold;

	public ResourceControl EnemyMana;

	public GameObject BattleProjectilesLayoutDesc;

	public GameObject StarsContainer;

	public GameObject WinScore;

	public GameObject ProjectileIndicatorPrefabRef;

	public GameObject QuitButton;

	public GameObject EmptyAmmoSlotSpritePrefab;

	public GameObject ArrowControl;

	/// <summary>
	/// Filled by reference in Awake. Its length caps how many projectile types can be shown at
	/// once.
	/// </summary>
	private GameObject[] ProjectileBatleControlTab;

	/// <summary>
	/// The shortest gap, in seconds, between two flying-resource effects in OnLootChange.
	/// </summary>
	private float _fTimeBetweenResourcesFly = 1.5f;

	/// <summary>
	/// Time.time of the last flying-resource effect. The value -1 means none has flown yet.
	/// </summary>
	private float _lastFlyResourcesTime = -1f;

	protected override void Awake()
	{
		base.Awake();
		// This has to run before the loops below, which read the array it fills.
		BattleProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().InstantiateProjectileControls(ref ProjectileBatleControlTab);
		// The slot scale is the layout's control scale times the device multiplier, so 0.8 * 1.25
		// gives 1.0.
		float num = BattleProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().controlScale * Singleton.DataManager.DeviceConfigManager.Data.ProjectileControlScaleMultiplier;
		for (int i = 0; i < ProjectileBatleControlTab.Length; i++)
		{
			// Each control gets one empty-slot sprite, placed under the same parent at the same
			// local position as that control.
			GameObject obj = Object.Instantiate(EmptyAmmoSlotSpritePrefab);
			obj.transform.parent = ProjectileBatleControlTab[i].transform.parent;
			obj.transform.localPosition = ProjectileBatleControlTab[i].transform.localPosition;
			obj.transform.localScale = Vector3.one;
			obj.GetComponent<tk2dSlicedSprite>().scale = new Vector3(num, num, 1f);
		}
		// The projectile controls are appended after the existing buttons so that the base class
		// handles their clicks. With 4 buttons and 10 controls, the array holds 14 entries and the
		// controls sit at indices 4 to 13.
		GameObject[] array = new GameObject[myButtons.Length + ProjectileBatleControlTab.Length];
		for (int j = 0; j < myButtons.Length; j++)
		{
			array[j] = myButtons[j];
		}
		for (int k = 0; k < ProjectileBatleControlTab.Length; k++)
		{
			array[k + myButtons.Length] = ProjectileBatleControlTab[k];
		}
		myButtons = array;
	}

	protected override void Start()
	{
		base.Start();
		Singleton.DataManager.ProfileManager.OnProfileDataRefresh += OnProfileDataRefresh;
		Singleton.ProjectileManager.OnStorageAmmoChangeEvent += OnPlayerAmmoChange;
		Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
		Singleton.BattleManager.ChangeBattleData += OnBattleChangeData;
		Singleton.ResourceManager.OnLootChange += OnLootChange;
		// Starts with the pre-battle controls shown and the in-battle controls hidden, with no
		// fade.
		ChangeBeforeBattleLayout(true, 0f);
		ChangeInBattleLayout(false, 0f);
		RefreshProjectilesControlButtons();
	}

	private void OnSceneLoad(ScenesManager.ESceneType scene, ScenesManager.LevelStatePhase phase)
	{
		// The battle and catapult handlers are attached only once the scene has finished loading.
		// Removing this handler afterwards keeps them from being attached twice.
		if (phase == ScenesManager.LevelStatePhase.END)
		{
			Singleton.BattleManager.OnBattleDamageCountChange += OnDamageChange;
			Singleton.BattleManager.OnBattleStarsCountChange += OnStarsChange;
			Singleton.BattleManager.ChangeBattleLayout += ChangeLayoutToBattle;
			Singleton.BattleManager.OnBattleManagerShowSummaryPopup += OnSummaryPopupShown;
			Singleton.CatapultManager.OnProjectileLoaded += OnProjectileLoadedToCatapult;
			Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnProjectileFired += SpawnProjectileIndicator;
			Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
		}
	}

	protected override void OnDestroy()
	{
		if (Singleton.IsValid)
		{
			Singleton.DataManager.ProfileManager.OnProfileDataRefresh -= OnProfileDataRefresh;
			Singleton.ProjectileManager.OnStorageAmmoChangeEvent -= OnPlayerAmmoChange;
			Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
			Singleton.BattleManager.OnBattleDamageCountChange -= OnDamageChange;
			Singleton.BattleManager.OnBattleStarsCountChange -= OnStarsChange;
			Singleton.BattleManager.ChangeBattleLayout -= ChangeLayoutToBattle;
			Singleton.BattleManager.ChangeBattleData -= OnBattleChangeData;
			Singleton.BattleManager.OnBattleManagerShowSummaryPopup -= OnSummaryPopupShown;
			Singleton.ResourceManager.OnLootChange -= OnLootChange;
			Singleton.CatapultManager.OnProjectileLoaded -= OnProjectileLoadedToCatapult;
			// The catapult may already be gone at this point, so it is checked before detaching
			// its fire event.
			if (Singleton.CatapultManager.Catapult != null)
			{
				Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>().OnProjectileFired -= SpawnProjectileIndicator;
			}
		}
		base.OnDestroy();
	}

	private void OnStarsChange(int countOfStars)
	{
		// A count of zero or less changes nothing.
		if (countOfStars > 0)
		{
			Usefull.Sprite.ChangeSprite(EndBattleButtonIco, "myCastleIco");
			EndBattleButtonIco.GetComponent<tk2dBaseSprite>().scale = new Vector3(0.9f, 0.9f, 1f);
			EndBattleButtonText.SetTextOnLabel("BATTLEBTNEND", true);
			// Stars 1 to count-1 switch straight to the earned sprite, and the newest star gets
			// the flying animation. For a count of 3, Star_1 and Star_2 change sprite and the
			// flying star targets Star_3. A count above 3 changes the earlier sprites but starts
			// no flying star.
			for (int i = 0; i < countOfStars - 1; i++)
			{
				GameObject child = StarsContainer.GetComponent<BaseControlContainer>().GetChildByName("Star_" + (i + 1));
				Usefull.Sprite.ChangeSprite(child, "star01");
			}
			switch (countOfStars)
			{
			case 1:
				FlyingStarControl.GetComponent<FlyingStarControl>().Init(StarsContainer.GetComponent<BaseControlContainer>().GetChildByName("Star_1"));
				break;
			case 2:
				FlyingStarControl.GetComponent<FlyingStarControl>().Init(StarsContainer.GetComponent<BaseControlContainer>().GetChildByName("Star_2"));
				break;
			case 3:
				FlyingStarControl.GetComponent<FlyingStarControl>().Init(StarsContainer.GetComponent<BaseControlContainer>().GetChildByName("Star_3"));
				break;
			}
		}
	}

	private void OnDamageChange(float damageDealt)
	{
		// The format {0,5:0} rounds to a whole number and right-aligns it in five characters, so
		// 42.6 becomes "   43% " followed by the localized text.
		string text = string.Format("{0,5:0}% " + Singleton.TextManager.GetText("BATTLEINFO"), damageDealt);
		DamageResult.SetTextOnLabel(text);
	}

	private void OnLootChange(int playerGold, int playerMana, int playerGoldMax, int playerManaMax, int goldToSteal, int manaToSteal, int goldLooted, int manaLooted, BaseRoomBattle roomRef, int resourcesLootedFromRoom)
	{
		PlayerGold.SetResourceButton(playerGold, playerGoldMax);
		PlayerMana.SetResourceButton(playerMana, playerManaMax);
		// The enemy counters show the amount still left to steal, with a maximum of 0.
		EnemyGold.SetResourceButton(goldToSteal, 0);
		EnemyMana.SetResourceButton(manaToSteal, 0);
		float timeSinceLastFly;
		// Before the first effect, the elapsed time is set to twice the gap (3 s versus 1.5 s), so
		// the first loot change from a room always gets an effect.
		if (_lastFlyResourcesTime > 0f)
		{
			timeSinceLastFly = Time.time - _lastFlyResourcesTime;
		}
		else
		{
			timeSinceLastFly = _fTimeBetweenResourcesFly * 2f;
		}
		// Effects are limited to one every 1.5 s. Loot changes that arrive inside that window
		// update only the counters.
		if (roomRef != null && timeSinceLastFly > _fTimeBetweenResourcesFly)
		{
			_lastFlyResourcesTime = Time.time;
			// The effect starts at the room's origin and is aimed at the player's matching
			// resource counter.
			FlyingResourceControl component = Object.Instantiate(FlyingResourcePrefabRef.gameObject).GetComponent<FlyingResourceControl>();
			component.transform.parent = roomRef.transform;
			component.transform.localPosition = Vector3.zero;
			component.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
			switch (roomRef.GetTypeOfResourceFromThisRoom())
			{
			case ResourceManager.ResourceType.GOLD:
				SoundManager.PlaySFX("fxGuiGoldCollect");
				component.Init(PlayerGold.gameObject);
				break;
			case ResourceManager.ResourceType.MANA:
				SoundManager.PlaySFX("fxGuiManaCollect");
				component.Init(PlayerMana.gameObject);
				break;
			// A throne room yields both resources, so two effects are spawned: one heads to gold
			// and one to mana.
			case ResourceManager.ResourceType.THRONE:
			{
				SoundManager.PlaySFX("fxGuiGoldCollect");
				SoundManager.PlaySFX("fxGuiManaCollect");
				component.Init(PlayerGold.gameObject);
				FlyingResourceControl component2 = Object.Instantiate(FlyingResourcePrefabRef.gameObject).GetComponent<FlyingResourceControl>();
				component2.transform.parent = roomRef.transform;
				component2.transform.localPosition = Vector3.zero;
				component2.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
				component2.Init(PlayerMana.gameObject);
				break;
			}
			}
		}
	}

	protected override void ShowInternal(float fadingTime)
	{
		base.ShowInternal(fadingTime);
	}

	protected override void HideInternal(float fadingTime)
	{
		base.HideInternal(fadingTime);
	}

	protected override void Update()
	{
		base.Update();
		// Both timers are reformatted every frame from the battle manager's elapsed times.
		CounterToBeginBattle.SetTextOnLabel(Singleton.TextManager.GetText("BATTLECOUNTERTOBATTLE") + Usefull.Time.GetTimeToShowFromSeconds(Singleton.BattleManager.fElapsedTimeToBattle));
		string timeToShowFromSeconds = Usefull.Time.GetTimeToShowFromSeconds(Singleton.BattleManager.fElapsedBattleTime);
		CounterToBattleEnd.SetTextOnLabel(timeToShowFromSeconds);
		// The return button is shown only during a battle while the catapult is off-screen. Show
		// or Hide is called on it every frame.
		if (Singleton.GameManager.IsBattleInProgress() && !Singleton.CatapultManager.IsCatapultVisibleOnScreen())
		{
			ReturnToCatapultButton.GetComponent<BaseControl>().Show(0.2f);
			return;
		}
		ReturnToCatapultButton.GetComponent<BaseControl>().Hide(0.2f);
	}

	private void OnProfileDataRefresh(PlayerJSONProfile profileData)
	{
	}

	private void OnPlayerAmmoChange(List<ProjectileManager.BaseProjectileData> playerStorageAmmoList)
	{
		RefreshProjectilesControlButtons();
	}

	private void OnProjectileLoadedToCatapult(ProjectileManager.BaseProjectileData projectile)
	{
		// A null projectile hides only the sprite and leaves the label as it is.
		if (projectile == null)
		{
			ProjectileSelectorContainer.GetComponent<BaseControlContainer>().GetChildByName("ProjectileSprite").GetComponent<BaseControl>().Hide(0.2f);
			return;
		}
		ProjectileSelectorContainer.GetComponent<BaseControlContainer>().GetChildByName("SelectProjectileLabel").GetComponent<BaseControl>().Show(0.2f);
		ProjectileSelectorContainer.GetComponent<BaseControlContainer>().GetChildByName("ProjectileSprite").GetComponent<BaseControl>().Show(0.2f);
		Usefull.Sprite.ChangeSprite(ProjectileSelectorContainer.GetComponent<BaseControlContainer>().GetChildByName("ProjectileSprite").GetComponent<tk2dSprite>(), projectile.SpriteId);
	}

	private void RefreshProjectilesControlButtons()
	{
		List<ProjectileManager.BaseProjectileData> playerProjectilesList = Singleton.ProjectileManager.GetPlayerProjectilesList();
		// Controls are filled in list order with projectiles whose amount is above zero, and the
		// loop stops once every control is used. For amounts 3,0,2,0,1 with 10 controls, controls
		// 0 to 2 are activated and controls 3 to 9 are deactivated below.
		int usedControlCount = 0;
		for (int i = 0; i < playerProjectilesList.Count; i++)
		{
			if (playerProjectilesList[i].Amount > 0)
			{
				ProjectileBatleControlTab[usedControlCount].GetComponent<BaseControl>().Activate(true);
				ProjectileBatleControlTab[usedControlCount].GetComponent<ProjectileControl>().SetProjectileData(playerProjectilesList[i]);
				usedControlCount++;
				if (ProjectileBatleControlTab.Length <= usedControlCount)
				{
					break;
				}
			}
		}
		for (int j = usedControlCount; j < ProjectileBatleControlTab.Length; j++)
		{
			ProjectileBatleControlTab[j].GetComponent<BaseControl>().Activate(false);
		}
	}

	private void OnBattleChangeData(BasicEnemyUserData data)
	{
		// The enemy's trophies set both the rank title and the emblem value.
		string rankTitleByTrophies = Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(data.trophies);
		EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyName").GetComponent<TextFieldExtension>().SetTextOnLabel(data.username, true);
		EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyTitle").GetComponent<TextFieldExtension>()
			.SetTextOnLabel(rankTitleByTrophies);
		EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyPagon").GetComponent<PagonControl>()
			.SetPagon(data.trophies);
	}

	private void SpawnProjectileIndicator(GameObject projectileRef)
	{
		// The indicator is parented to this layout and given the layout's anchors so that it
		// tracks the fired projectile.
		GameObject obj = Object.Instantiate(ProjectileIndicatorPrefabRef);
		obj.transform.parent = base.transform;
		obj.GetComponent<ProjectileIndicatorControl>().SetObjectRef(projectileRef, bottomLefAnchor, topRightAnchor);
	}

	private void ChangeLayoutToBattle()
	{
		ChangeBeforeBattleLayout(false, 0.2f);
		ChangeInBattleLayout(true, 0.2f);
	}

	/// <summary>
	/// Showing brings up the start button, the countdown and an arrow pointing at the start button,
	/// and hides the projectile selector. Score points are hidden in TEST battles. Hiding reverses
	/// this and shows the projectile selector.
	/// </summary>
	private void ChangeBeforeBattleLayout(bool show, float time)
	{
		BaseControl component = GetChildByName("scorePoints").GetComponent<BaseControl>();
		BaseControl component2 = GetChildByName("CounterToBattleStart").GetComponent<BaseControl>();
		if (show)
		{
			component2.Show(time);
			StartButtonContainer.GetComponent<BaseControl>().Show(time);
			ArrowControl.GetComponent<BaseControl>().Show(time);
			ArrowControl.GetComponent<TutorialArrowControl>().FollowObjectOnScene(StartButtonContainer, 100f, false, false, TutorialArrowControl.TutorialArrowOrientationEnum.SOUTH);
			ProjectileSelectorContainer.GetComponent<BaseControl>().Hide(time);
			if (Singleton.BattleManager.BattleType != BattleManager.BattleTypeEnum.TEST)
			{
				component.Show(time);
			}
			else
			{
				component.Hide(time);
			}
		}
		else
		{
			component.Hide(time);
			component2.Hide(time);
			ArrowControl.GetComponent<BaseControl>().Hide(time);
			StartButtonContainer.GetComponent<BaseControl>().Hide(time);
			ProjectileSelectorContainer.GetComponent<BaseControl>().Show(time);
		}
	}

	private void ChangeInBattleLayout(bool show, float time)
	{
		// Entering battle resets the damage text to 0% and deactivates the selector's sprite and
		// label until OnProjectileLoadedToCatapult shows them.
		BaseControl component = GetChildByName("battleResults").GetComponent<BaseControl>();
		if (show)
		{
			component.Show(time);
			OnDamageChange(0f);
			ReturnToCatapultButton.GetComponent<BaseControl>().Show(time);
			ProjectileSelectorContainer.GetComponent<BaseControlContainer>().GetChildByName("ProjectileSprite").GetComponent<BaseControl>()
				.Activate(false);
			ProjectileSelectorContainer.GetComponent<BaseControlContainer>().GetChildByName("SelectProjectileLabel").GetComponent<BaseControl>()
				.Activate(false);
		}
		else
		{
			component.Hide(time);
			ReturnToCatapultButton.GetComponent<BaseControl>().Hide(time);
		}
	}

	public void TutorialAddComponentToProjectileButton(ProjectileManager.ProjectileGenericType type, TutorialManager.ETutorialControlType tutorialControlType)
	{
		// Only the first control whose projectile type matches is tagged. An existing
		// TutorialControl on it is reused rather than a second one being added.
		for (int i = 0; i < ProjectileBatleControlTab.Length; i++)
		{
			if (ProjectileBatleControlTab[i].GetComponent<ProjectileControl>().GetProjectileData().GetProjectileGenericType() == type)
			{
				TutorialControl tutorialControl = ProjectileBatleControlTab[i].GetComponent<TutorialControl>();
				if (tutorialControl == null)
				{
					tutorialControl = ProjectileBatleControlTab[i].AddComponent<TutorialControl>();
				}
				tutorialControl.tutorialControlType = tutorialControlType;
				break;
			}
		}
	}

	public void OnSummaryPopupShown()
	{
		// The handler removes itself, so the layout hides once per subscription.
		Singleton.BattleManager.OnBattleManagerShowSummaryPopup -= OnSummaryPopupShown;
		Hide(0.2f);
	}

	public void ActivateTutorialLayout(bool active)
	{
		// The quit button is disabled while the tutorial layout is active and enabled again
		// afterwards.
		if (active)
		{
			QuitButton.GetComponent<BaseControl>().Activate(false);
		}
		else
		{
			QuitButton.GetComponent<BaseControl>().Activate(true);
		}
	}

	public void TutorialShowEndBattleButton(bool bShow)
	{
		BaseControl component = GetChildByName("buttonEndBattle").GetComponent<BaseControl>();
		if (bShow)
		{
			component.Show(0.2f);
		}
		else
		{
			component.Hide(0.2f);
		}
	}

	protected override void OnPageButtonClick(GameObject button)
	{
		base.OnPageButtonClick(button);
		// Buttons are matched by GameObject name. The projectile control names do nothing here,
		// but the base class and the game manager still receive the click.
		switch (button.name)
		{
		case "StartBattleButton":
			Singleton.BattleManager.BeginBattle();
			break;
		case "buttonEndBattle":
		{
			// The battle-start countdown is hidden before the battle manager ends the battle.
			BaseControl component2 = GetChildByName("CounterToBattleStart").GetComponent<BaseControl>();
			if (component2 != null)
			{
				component2.Hide(0.2f);
			}
			Singleton.BattleManager.EndBattle();
			break;
		}
		case "buttonReturn":
			ReturnToCatapultButton.GetComponent<BaseControl>().Hide(0.4f);
			break;
		case "ProjectileControl0":
		case "ProjectileControl1":
		case "ProjectileControl2":
		case "ProjectileControl3":
		case "ProjectileControl4":
		case "ProjectileControl5":
		case "ProjectileControl6":
		case "ProjectileControl7":
		case "ProjectileControl8":
		case "ProjectileControl9":
			break;
		case "SelectedProjectile":
			Singleton.CatapultManager.RepeatShoot();
			break;
		}
		Singleton.GameManager.OnGuiButtonPressed(button);
	}
}
