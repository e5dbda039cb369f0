/*
 * Shows a context window beside a slot on the map, positioned over the slot's on-screen location
 * and kept inside the GUI camera area by the margin fields. For a defeated slot it shows the
 * tribute rates. For an enemy slot it shows the player's trophies, gold, mana, name and rank
 * title, and grays out buttons based on the slot's data, the tutorial state and boss profiles.
 * ShowWindow stores the slot object and its data, and the click handler later reads them to start
 * a battle, scout, buy a new opponent or open a profile.
 */
using System;
using System.Linq;
using UnityEngine;

public class MapSlotContextPopup : BasePopup
{
    // - Margins
    public float leftMargin;
    /// <summary>
    /// Each margin is an extra gap between the window edge and the matching screen edge when the
    /// position is clamped.
    /// </summary>
    public float rightMargin;
    public float topMargin;
    public float bottomMargin;

    /// <summary>
    /// Exactly one of the two containers is activated, depending on whether the slot was defeated.
    /// </summary>
    public GameObject conqueredCastleContainer;
    public GameObject enemyCastleContainer;
    public GameObject tributeGoldText;
    public GameObject tributeManaText;
    public GameObject enemyGoldText;
    public GameObject enemyManaText;
    public GameObject enemyPagonControl;
    public GameObject PriceContainer;
    public GameObject userNameLabel;
    public GameObject playerTitleLabel;
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        if (Singleton.IsValid)
        {
        }
        base.OnDestroy();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        // Expects MapSlotParams. With another params type, the as-cast yields null.
        ShowWindowInternal((showParams as MapSlotParams).MapObject,
                           (showParams as MapSlotParams).slotData,
                           (showParams as MapSlotParams).fFadingTime);
    }
    protected void ShowWindowInternal(GameObject MapObject, PlayerJSONProfile.MapSlot slotData, float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);

        _mapSlot = MapObject;
        _slotData = slotData;
        // A slot counts as empty when it has no data, no user, or a blank user id. That flag also
        // grays the action buttons below.
        bool btnGrayed = ((_slotData == null) || (_slotData.user == null) || (string.IsNullOrEmpty(_slotData.user._id) == true)) ? true : false;

        if (btnGrayed == true)
        {
            Debug.LogWarning("Empty Slot -Hide context popup immediate !");
            Hide(0f);
        }

        // The slot's world position is converted to virtual screen coordinates. The clamps below
        // treat those coordinates as centered on zero.
        Vector3 contextLocalPosition = Singleton.CameraManager.GameCamera.WorldToVirtualScreenPosition(_mapSlot.transform.position);

        float CamVirtualWidth  = Singleton.CameraManager.GUICamera.GetVirtualWidth();
        float CamVirtualHeight = Singleton.CameraManager.GUICamera.GetVirtualHeight();

        // Compute
        Vector2 DimensionsOfWindow = popupBaseControls.GetComponent<PopupBaseControl>().popupBackground.GetComponent<tk2dSlicedSprite>().dimensions;

        // The window center is kept at least half the window size plus a margin from each edge.
        // For example, with a virtual width of 1000, a window width of 300 and margins of 20, x is
        // limited to -330 through 330.
        contextLocalPosition.x = Mathf.Clamp(contextLocalPosition.x, -CamVirtualWidth/2 + DimensionsOfWindow.x / 2 + leftMargin, CamVirtualWidth / 2 - DimensionsOfWindow.x / 2 - rightMargin);
        contextLocalPosition.y = Mathf.Clamp(contextLocalPosition.y, -CamVirtualHeight/2 + DimensionsOfWindow.y / 2 + bottomMargin, CamVirtualHeight / 2 - DimensionsOfWindow.y / 2 - topMargin);

        // Set
        Usefull.SetLocalPosition(this.gameObject, contextLocalPosition);

        

        // A conquered slot shows the loot cart gold and mana rates as plus-prefixed tribute, with
        // a blue header.
        if(_slotData.defeated)
        {
            conqueredCastleContainer.GetComponent<BaseControl>().Activate(true);
            enemyCastleContainer.GetComponent<BaseControl>().Activate(false);

            tributeGoldText.GetComponent<TextFieldExtension>().SetTextOnLabel("+" + Singleton.DataManager.BalconomyManager.Viewer.GetLootCartGoldProductionRate().ToString(), true, false, false, false);
            tributeManaText.GetComponent<TextFieldExtension>().SetTextOnLabel("+" + Singleton.DataManager.BalconomyManager.Viewer.GetLootCartManaProductionRate().ToString(), true, false, false, false); 
            
            popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>().
                            SetTextOnLabel(Singleton.TextManager.GetText("CONQUERED_LABEL"), true, false, false,false);
            popupBaseControls.GetComponent<PopupBaseControl>().SetTopWindowGradientColor(79, 196, 239);
        }
        else
        {
            conqueredCastleContainer.GetComponent<BaseControl>().Activate(false);
            enemyCastleContainer.GetComponent<BaseControl>().Activate(true);
            // Outside the tutorial, attack and scout follow the empty-slot flag. During the
            // tutorial, attack is always enabled and scout is grayed.
            if (!Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
            {
                GetChildByName("buttonAttack").GetComponent<BaseButton>().SetGrayedOut(btnGrayed);
                GetChildByName("buttonScout").GetComponent<BaseButton>().SetGrayedOut(btnGrayed);
            }
            else
            {
                GetChildByName("buttonAttack").GetComponent<BaseButton>().SetGrayedOut(false);
                GetChildByName("buttonFindNew").GetComponent<BaseButton>().SetGrayedOut(true); // tutorial we have to win first ;)
                GetChildByName("buttonScout").GetComponent<BaseButton>().SetGrayedOut(true);
            }
            // Boss profiles can never be swapped for a new opponent, so find-new is grayed even
            // when the slot has a user.
            if (_slotData.user.profileType.Contains("BOSS"))
            {
                GetChildByName("buttonFindNew").GetComponent<BaseButton>().SetGrayedOut(true);
            }
            else
            {
                GetChildByName("buttonFindNew").GetComponent<BaseButton>().SetGrayedOut(btnGrayed || Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress());
            }
            // The trophy count drives both the badge control and the rank title below.
            enemyPagonControl.GetComponent<PagonControl>().SetPagon(_slotData.user.trophies);
            enemyGoldText.GetComponent<TextFieldExtension>().SetNumber(_slotData.user.gold,100000000);
            enemyManaText.GetComponent<TextFieldExtension>().SetNumber(_slotData.user.mana,100000000);
            
            userNameLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(_slotData.user.username, true, false, false, false);
            playerTitleLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(_slotData.user.trophies), true, false, false, false);

            popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>().
                            SetTextOnLabel(Singleton.TextManager.GetText("ENEMY_CASTLE_LABEL"), true, false, false, false);
            // Enemy slots get a red header, unlike the blue header for conquered ones.
            popupBaseControls.GetComponent<PopupBaseControl>().SetTopWindowGradientColor(205, 85, 74);
        }

        // The find-new price comes from economy data. The price container is realigned because the
        // label width follows the text.
        TextFieldExtension findNewPlayerbonusPriceLabel = PriceContainer.GetComponent<BaseControlContainer>().GetChildByName("premiumButtonTextLabel").GetComponent<TextFieldExtension>();
        findNewPlayerbonusPriceLabel.SetTextAndUpdateControlWidth(Singleton.DataViewer.EconomyData.GetSearchNewPlayerPrice().ToString(), 10,findNewPlayerbonusPriceLabel.gameObject);
        PriceContainer.GetComponent<BaseControlContainer>().AlignControls(false);
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        switch (button.name)
        {
            case "buttonAttack":
                // An attack starts only when the button is not grayed and the player has at least
                // one projectile in storage. Otherwise the click does nothing.
                if (button.GetComponent<BaseButton>().IsGrayedOut() ==false && Singleton.ProjectileManager.HasPlayerAnyProjectilesInStorage() == true)
                {
                    Singleton.BattleManager.BattleType = BattleManager.BattleTypeEnum.NORMAL;
                    // The battle request runs asynchronously through the BattleUserLogic
                    // callbacks. Meanwhile this popup hides and a search curtain covers the
                    // screen.
                    Usefull.Request.PostStartBattle(_slotData.user._id, "", BattleUserLogic.OnBattleUserDataComplete, BattleUserLogic.OnBattleUserDataError);

                    Usefull.ShortCalls.HidePopup(PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP, 0.2f);
                    Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.CURTAIN_SEARCH_BATTLE);
                    Singleton.BIManager.LogEvent<BIManager.USER_ATTACK_BAEVENT>(BIManager.USER_ATTACK_BAEVENT.ATTACK_FROM_MAP);
                    Singleton.BIManager.LogEvent<BIManager.USER_ATTACK_MASTER_BAEVENT>(BIManager.USER_ATTACK_MASTER_BAEVENT.ATTACK);
                }
                break;

            case "buttonScout":
                if (button.GetComponent<BaseButton>().IsGrayedOut() == false) 
                {
                    // Scouting fetches the user's data and reuses the same error callback and
                    // curtain as an attack.
                    Usefull.Request.GetUserData(_slotData.user._id, BattleUserLogic.OnScoutUserDataComplete, BattleUserLogic.OnBattleUserDataError);
                    Usefull.ShortCalls.HidePopup(PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP, 0.2f);
                    Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.CURTAIN_SEARCH_BATTLE);
                }
                break;

            case "buttonFindNew":
                // The new search is sent only when the shopping mall approves the purchase of this
                // slot's price bonus.
                if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(new PriceBonusData(_mapSlot.GetComponent<MapSlot>().iSlotID, Singleton.DataViewer.EconomyData.GetSearchNewPlayerPrice(),
                                                                                                    PriceBonusData.PBDType.PBD_SEARCH_PLAYER)))
                {
                    ServerApi.PostFindNewPlayer(_mapSlot.GetComponent<MapSlot>().iSlotID, MapLogic.OnMapRefreshComplete, null);
                    // The slot is disabled until the map refresh callback runs, so it can't be
                    // clicked again meanwhile.
                    _mapSlot.GetComponent<MapSlot>().Enable(false);
                    Hide(0.2f);
                }
                break;

            case "buttonProfile":
                // During the tutorial, the profile button has no effect.
                if (!Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
                {
                    Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.PROFILE_POPUP, new ProfilePopup.ProfilePopupParams(null, _slotData.user.userId, 0.2f), true);
                }
                break;
           
        }
    }

    public class MapSlotParams : PopupParams
    {
        public GameObject MapObject;
        public PlayerJSONProfile.MapSlot slotData;
        public MapSlotParams(GameObject MapObjectToShowContext, PlayerJSONProfile.MapSlot mapSlotData, float fadeTime = 0.2f)
            : base(fadeTime)
        {
            MapObject = MapObjectToShowContext;
            slotData = mapSlotData;
        }
    }

    /// <summary>
    /// Set on every show and read by the click handler, so a click always acts on the slot most
    /// recently shown.
    /// </summary>
    GameObject _mapSlot;
    PlayerJSONProfile.MapSlot _slotData;
}
