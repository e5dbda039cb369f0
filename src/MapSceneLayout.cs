/*
 * Drives the map screen's GUI. It fills the player banner, the resource counters, the attack price
 * and a row of projectile buttons from the singleton managers. It turns button clicks into popups,
 * a scene change or a random-opponent battle search. Awake builds the projectile button array that
 * Start and later ammo events fill, so those calls rely on Awake running first. Start subscribes
 * to profile, resource and ammo events, each of which re-runs a refresh method, and OnDestroy
 * removes the same three handlers. A tutorial flag is read when Start runs RefreshLayout and again
 * on every click.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapSceneLayout : SceneGuiLayoutBase
{
    public GameObject ProfileButton;
    public GameObject TrophiesButton;
    public GameObject PlayerPagon;
    public GameObject GoldButton;
    public GameObject ManaButton;
    public GameObject RubyButton;
    public GameObject NotificationButton;
    public GameObject MyCastleButton;
    public GameObject AchievementsButton;
    public GameObject LeagueButton;
    public GameObject FlyingResourceControlPrefab;
    public GameObject ProjectileButtonsContainer;
    public GameObject ProjectilesLayoutDesc;
    public GameObject RandomButtonPriceControl;

    public Color NoResourcesColor = new Color(0.925f, 0.113f, 0.337f, 1.0f);

    private const float MAX_TIMER_FILLING_BAR_WIDTH = 345f;
    private const string RANDOM_USER_SEARCH_QUERY = "random";

    private bool _bIsTutorialInProgress = false;

    /// <summary>
    /// Awake fills this array by reference with the buttons the layout descriptor creates.
    /// RefreshProjectilesControlButtons indexes into it, and its length caps how many projectile
    /// types can be shown.
    /// </summary>
    private GameObject[] ProjectileMapControlTab;

    /// <summary>
    /// One-shot switch. When set, the next resource change event is swallowed and the flag is
    /// cleared, so the counters keep their old values until a later refresh.
    /// </summary>
    private bool _ignoreNextResourceChange = false;

    #region UnityExtension
    /////////////////////////////////////////////////////////
	protected override void Awake()
	{
        // Unity runs Awake before Start, so the projectile button array exists by the time Start
        // calls RefreshProjectilesControlButtons. The descriptor fills the array through the ref
        // argument.
        base.Awake();
 
        //ProjectileLayoutDesc wskazuje na miejsce w scenie gdzie jest umieszczony kontener buttonow do pociskow na mapie
        //Ponizszy skrypt iteruje po liscie dostpnych prefabow pociskow i tworzy odpowiednie ilosci buttonow
        ProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().InstantiateProjectileControls(ref ProjectileMapControlTab);
 	}
	
	/////////////////////////////////////////////////////////
	// Use this for initialization
	protected override void Start ()
    {
        base.Start();

        // Subscribing before the initial refresh calls below means later profile, resource and
        // ammo changes re-run the same update methods that those calls use.
        Singleton.DataManager.ProfileManager.OnProfileDataRefresh += OnProfileDataRefresh;
        Singleton.ResourceManager.OnResourceCountChanged += ResourceManager_OnResourceCountChanged;
        Singleton.ProjectileManager.OnStorageAmmoChangeEvent += OnPlayerAmmoChange;

        RefreshLayout();
        OnUpdateProfile();
        RefreshProjectilesControlButtons();
        // The ammo label is offset by a per-device value from the device config. ShowInternal
        // repeats this move whenever the layout is shown again.
        Usefull.MoveLocalPosition(GetChildByName("availableAmmoLabel"), 0f, Singleton.DataManager.DeviceConfigManager.Data.ProjectilesAvailableLabelOffsetY);
	}

    /////////////////////////////////////////////////////////
    protected override void OnDestroy()
    {
        // Handlers are removed only while Singleton reports itself valid, so no manager is touched
        // when it is not. Base teardown runs last either way.
        if (Singleton.IsValid)
        {
            Singleton.DataManager.ProfileManager.OnProfileDataRefresh -= OnProfileDataRefresh;
            Singleton.ResourceManager.OnResourceCountChanged -= ResourceManager_OnResourceCountChanged;
            Singleton.ProjectileManager.OnStorageAmmoChangeEvent -= OnPlayerAmmoChange;
        }

        base.OnDestroy();
    }

    /////////////////////////////////////////////////////////
    protected override void ShowInternal(float fadingTime)
    {
        base.ShowInternal(fadingTime);
        Usefull.MoveLocalPosition(GetChildByName("availableAmmoLabel"), 0f, Singleton.DataManager.DeviceConfigManager.Data.ProjectilesAvailableLabelOffsetY);
    }

    /////////////////////////////////////////////////////////
    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);
    }
    #endregion

    #region SceneLayoutBase
	/////////////////////////////////////////////////////////
	// Update is called once per frame
    protected override void Update()
	{
        base.Update();
	}

    /////////////////////////////////////////////////////////
    private void RefreshLayout()
    {

        // Only Start calls this, so the achievements button reflects the tutorial flag as it
        // stands at that moment. ActivateTutorialLayout toggles the same button separately.
        if (_bIsTutorialInProgress == false)
        {
            AchievementsButton.GetComponent<BaseControl>().Activate(true);
        }
        else
        {
            AchievementsButton.GetComponent<BaseControl>().Activate(false);
        }
    }
    #endregion

    #region Controls
    /////////////////////////////////////////////////////////
    // profile data refresh delegate
    private void OnProfileDataRefresh(PlayerJSONProfile profileData)
    {
        OnUpdateProfile();
    }

    /// <summary>
    /// Only stores the flag. Clicks see the new value at once, but no control is activated or
    /// deactivated by this call.
    /// </summary>
    public void SetTutorialInProgressFlag(bool inProgress)
    {
        _bIsTutorialInProgress = inProgress;
    }

    /////////////////////////////////////////////////////////
    // Update user profile gui (banner)
    private void OnUpdateProfile()
    {
        // wyswietlamy nazwe usera
        ProfileButton.GetComponent<BaseButton>().GetChildByName("playerNameLabel").GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataManager.ProfileManager.Viewer.GetPlayerName(), false, false, false, false);
        // wyswietlamy tytul rangowy usera
        ProfileButton.GetComponent<BaseButton>().GetChildByName("playerTitleLabel").GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies()), false, false, false, false);

        // Trophies feed three places from one value: this counter, the pagon control below and the
        // rank title above.
        TrophiesButton.GetComponent<BaseButton>().GetChildByName("trophiesAmountLabel").GetComponent<TextFieldExtension>().SetNumber(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies(), 100000000);
        PlayerPagon.GetComponent<PagonControl>().SetPagon(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());

        // The spinner is off here, so a profile refresh writes the counters directly, unlike
        // UpdateOnlyChangedResourcesWithSpinner.
        UpdateResources(false);

        // wyswietlamy cene loswania przeciwnika
        int attackCost = Singleton.DataManager.BalconomyManager.Viewer.GetRandomAttackCostByThroneRoomLevel(Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel());
        // This price uses the same throne-room-level cost lookup as the battle button in
        // OnPageButtonClick, so the shown price matches the amount offered for purchase there.
        RandomButtonPriceControl.GetComponent<PriceControl>().SetPrice(attackCost, ResourceManager.ResourceType.GOLD, Color.white);
    }

    /////////////////////////////////////////////////////////
    private void OnPlayerAmmoChange(List<ProjectileManager.BaseProjectileData> playerStorageAmmoList)
    {
        RefreshProjectilesControlButtons();
    }

    /////////////////////////////////////////////////////////
    private void UpdateResources(bool texSpinnerEnabled)
    {
        // Gold and mana show quantity against storage capacity. Ruby, below, is passed a capacity
        // of 0.
        GoldButton.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD), Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.GOLD), texSpinnerEnabled);
        ManaButton.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA), Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.MANA), texSpinnerEnabled);
        RubyButton.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY), 0, texSpinnerEnabled);
    }

    /// <summary>
    /// If this is set before a resource change, that event is swallowed and the labels keep the old
    /// numbers. A later UpdateOnlyChangedResourcesWithSpinner then sees the labels differ and
    /// refreshes those counters with the spinner.
    /// </summary>
    public void IgnoreNextResourceChange()
    {
        _ignoreNextResourceChange = true;
    }

    private void ResourceManager_OnResourceCountChanged()
    {
        // Consumes the flag, so only a single event is skipped. After that, every change updates
        // the counters again.
        if (_ignoreNextResourceChange == true)
        {
            _ignoreNextResourceChange = false;
            return;
        }

        UpdateResources(false);
    }

    public void DelayedUpdateOnlyChangedResourcesWithSpinner(float delay = 0f)
    {
        // Unity's Invoke looks the method up by its string name. Renaming
        // UpdateOnlyChangedResourcesWithSpinner therefore breaks this call without a compile
        // error.
        Invoke("UpdateOnlyChangedResourcesWithSpinner", delay);
    }

    /// <summary>
    /// Compares the number printed on each counter with the manager's current quantity and
    /// rewrites, with the spinner on, only the counters that differ. For example, a gold label of
    /// 500 with gold now 620 updates gold, while an unchanged mana label is left alone. Each
    /// label's text must parse as an int.
    /// </summary>
    private void UpdateOnlyChangedResourcesWithSpinner()
    {
        if (int.Parse(GoldButton.GetComponent<ResourceControl>().CurrentAmountLabel.GetTextFromLabel()) != Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD))
        {
            GoldButton.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD), Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.GOLD), true);
        }
        if (int.Parse(ManaButton.GetComponent<ResourceControl>().CurrentAmountLabel.GetTextFromLabel()) != Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA))
        {
            ManaButton.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA), Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.MANA), true);
        }
        if (int.Parse(RubyButton.GetComponent<ResourceControl>().CurrentAmountLabel.GetTextFromLabel()) != Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY))
        {
            RubyButton.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY), 0, true);
        }
    }
    #endregion

    #region Buttons
    /////////////////////////////////////////////////////////
    // zamraza/odmraza stan klikalnosci wszystkich buttonow
    public void GreyOutAllButtons(bool activate)
    {
        // Walks every entry of the base class's myButtons and passes the argument straight to
        // SetGrayedOut on each.
        for (int childIndex = 0; childIndex < myButtons.Length; childIndex++)
        {
            myButtons[childIndex].GetComponent<BaseControl>().SetGrayedOut(activate);
        }
    }

    public void ActivateTutorialLayout(bool active)
    {
        // Switches the banner, castle, achievements, league and projectile controls and the price
        // control's parent together. The gold, mana and ruby buttons are not part of this set.
        if (active)
        {
            ProfileButton.GetComponent<BaseControl>().Activate(false);
            TrophiesButton.GetComponent<BaseControl>().Activate(false);
            NotificationButton.GetComponent<BaseControl>().Activate(false);
            MyCastleButton.GetComponent<BaseControl>().Activate(false);
            AchievementsButton.GetComponent<BaseControl>().Activate(false);
            RandomButtonPriceControl.transform.parent.GetComponent<BaseControl>().Activate(false);
            LeagueButton.GetComponent<BaseControl>().Activate(false);
            ProjectileButtonsContainer.GetComponent<BaseControl>().Activate(false);
        }
        else
        {
            ProfileButton.GetComponent<BaseControl>().Activate(true);
            TrophiesButton.GetComponent<BaseControl>().Activate(true);
            NotificationButton.GetComponent<BaseControl>().Activate(true);
            MyCastleButton.GetComponent<BaseControl>().Activate(true);
            AchievementsButton.GetComponent<BaseControl>().Activate(true);
            RandomButtonPriceControl.transform.parent.GetComponent<BaseControl>().Activate(true);
            LeagueButton.GetComponent<BaseControl>().Activate(true);
            ProjectileButtonsContainer.GetComponent<BaseControl>().Activate(true);
        }
    }

    /////////////////////////////////////////////////////////
    private void RefreshProjectilesControlButtons()
    {
        // Fills buttons in order with only the projectile types that have ammo, then switches off
        // every leftover button. Example: storage A=3, B=0, C=5 with four buttons gives button 0 =
        // A and button 1 = C, with buttons 2 and 3 deactivated.
        List<ProjectileManager.BaseProjectileData> playerStorageAmmoData = Singleton.ProjectileManager.GetPlayerProjectilesList();
        int buttonIdx = 0;

        // iterujemy po wszystkich dostepnych typach pocisków
        // jezeli mamy jakas amunicje to wywoujemy SetProjectileData

        for (int projIdx = 0; projIdx < playerStorageAmmoData.Count; projIdx++)
        {
            if (playerStorageAmmoData[projIdx].Amount > 0)
            {
                ProjectileMapControlTab[buttonIdx].GetComponent<BaseControl>().Activate(true);
                ProjectileMapControlTab[buttonIdx].GetComponent<ProjectileControl>().SetProjectileData(playerStorageAmmoData[projIdx]);
            
                buttonIdx++;

                // Stops once every button is used, so non-empty types beyond the button count are
                // not shown.
                if( ProjectileMapControlTab.Length <= buttonIdx) // more projectiles than we have
                    break;
            }
        }

        for (int i = buttonIdx; i < ProjectileMapControlTab.Length; i++)
        {
            ProjectileMapControlTab[i].GetComponent<BaseControl>().Activate(false);
        }
    }
    #endregion

    #region Actions
    /////////////////////////////////////////////////////////
    protected override void OnPageButtonClick (GameObject button)
	{
        base.OnPageButtonClick(button);

        // While the tutorial flag is set, every click is ignored from here on, after the base
        // handler has already run.
        if (_bIsTutorialInProgress == true)
            return;

 		switch (button.name)
		{
            // The gold and mana radial buttons are matched but do nothing. Only gems opens the
            // shop, on its treasures category.
            case "radialButtonGold":
                break;
            case "radialButtonMana":
                break;
		    case "radialButtonGems":
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.SHOP_POPUP, new ShopPopup.ShopPpopupParams(ShopPopup.EShopCategory.SHOP_TREASURES, 0, false, 0.2f), true);
                break;
            case "buttonProfile":
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.PROFILE_POPUP, new ProfilePopup.ProfilePopupParams(Singleton.DataManager.ProfileManager.JSONData, Singleton.DataManager.ProfileManager.Viewer.GetPlayerID(), 0.2f), false);
                break;
            case "buttonTrophies":
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.LEAGUE_INFO_POPUP, new LeagueInfoPopup.LeagueInfoPopupParams(0.2f), false);
                break;
            case "buttonNotification":
                // Clears the static new-notification flag before the attack-notification popup
                // opens.
                NewNotificationIndicatorControl.bNewNotification = false;
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.NOTIFICATION_POPUP, new NotificationPopup.NotificationPopupParams(NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK, 0.2f), false);
                break;
            case "buttonAchievements":
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.ACHIEVEMENT_POPUP, new AchievementPopup.AchievementPopupParams(0.2f), true);
                break;
            case "buttonMyCastle":
                Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_MAIN);
                break;
            case "buttonBattle":
                // sprawdzic czy user ma amunicje - 
                if (Singleton.ProjectileManager.HasPlayerAnyProjectilesInStorage())
                {
                    // Reached only when storage holds some projectile. The cost repeats the lookup
                    // used for the displayed price, and the search starts only if the shopping
                    // mall returns true for the gold purchase.
                    int attackCost = Singleton.DataManager.BalconomyManager.Viewer.GetRandomAttackCostByThroneRoomLevel(Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel());
                    if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(new PriceBonusData(PriceBonusData.PBDType.PBD_ATTACK_RANDOM_PLAYER, attackCost, PriceBonusData.ResourceType.GOLD)))
                    {
                        // The search curtain is shown before the request is sent. The result goes
                        // to BattleUserLogic's completion or error callback.
                        Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.CURTAIN_SEARCH_BATTLE);
                        // pobieramy dane z serwera
                        Usefull.Request.GetUserData(RANDOM_USER_SEARCH_QUERY, BattleUserLogic.OnRandomUserDataComplete, BattleUserLogic.OnBattleUserDataError);
                    }
                }
                break;

            case "buttonLeague":
                // The league button opens the top players list, while the trophies button above
                // opens the league info popup.
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.TOP_PLAYERS_POPUP, new TopPlayersPopup.TopPlayersPopupParams(0.2f), false);
                break;
        }
	}
    #endregion
}
