/*
 * Drives the main castle screen's heads-up display. It keeps the profile, trophy, builder and
 * resource widgets in step with the data and resource managers, and shows context controls around
 * the room the player has selected. Start subscribes to manager events and OnDestroy removes them;
 * the handlers route into RoomSelectionHandler, NewRoomButtonsHandler and RefreshLayout. Update
 * runs a timed show/hide cycle for the upgrade notification, and LateUpdate pins the floating
 * buttons, info label and move arrows to the selected room. Button clicks arrive through
 * OnPageButtonClick, which dispatches on the clicked GameObject's name.
 */
using System;
using UnityEngine;
using SpinDriftSimpleJson;
using PelreVel.StandardQuantity;

public class MainSceneLayout : SceneGuiLayoutBase 
{
  /// <summary>
  /// Names the four sides of the selected room where a move arrow is placed;
  /// UpdateMoveArrowPosition maps each value to one arrow child and one offset.
  /// </summary>
  private enum RoomMoveArrowDirectionEnum
  {
    NORTH, SOUTH, WEST, EAST
  }

    #region Inspector Vars

    /// <summary>
    /// Scene objects assigned in the Inspector. Almost every method calls GetComponent on them
    /// without a null check, so each must be wired and carry the components used here (BaseControl,
    /// BaseControlContainer, ResourceControl and others).
    /// </summary>
    public GameObject 
    
    SelectedRoomOptionsBar,
    
    InfoButton,
    CancelButton, 
    UpgradeButton, 
    ProfileButton,
    OptionsButton,
    PremiumButton,
    CollectButton,
    DestroyButton,
    FlipButton,
    LootCartCollectButton,
    
    PlayerPagon, BuildersCountLabel, TrophiesCountLabel, // User informations
    GoldButton, ManaButton, RubyButton, // Resource Display Buttons
    
    RoomAnchor, AcceptButton, RejectButton, InfoLabel,
    
    MapButton, ShopButton, BuildersButton, TrophiesButton, NotificationButton, SettingsButton, AchievementsButton, LeagueButton,

    FlyingResourceControlPrefab,
    
    MoveArrowsContainer;
    
    #endregion // Inspector Vars
    /// <summary>
    /// Room the floating controls are attached to. It is set both by room selection and by new-room
    /// placement. While it is non-null, LateUpdate repositions the info label and arrows around it
    /// each frame.
    /// </summary>
    private GameObject _roomSelected = null;
	
	private const float MAX_TIMER_FILLING_BAR_WIDTH = 345.0f;

    /// <summary>
    /// Each component is divided by 255 to fit Unity's 0–1 colour range. SetPriceButton applies
    /// this colour to the upgrade cost text when the player cannot afford it.
    /// </summary>
    public Color NoResourcesColor = new Color(236.0f / 255.0f, 29.0f / 255.0f, 86.0f / 255.0f);
    /// <summary>
    /// Fade duration, in seconds, passed with both the show and hide upgrade notification events.
    /// </summary>
    private const float UPGRADE_NOTIFICATION_FADE = 1.0f;
    private const float UPGRADE_NOTIFICATION_SHOWTIME = 5.0f;
    /// <summary>
    /// The show time and this delay are both in seconds of Time.time. With the scene ending at t =
    /// 10, the indicator shows on the first frame after t = 12 and hides on the first frame after t
    /// = 17.
    /// </summary>
    private const float UPGRADE_NOTIFICATION_DELAY_ONSCENE_START = 2.0f;
    private const string RANDOM_USER_SEARCH_QUERY = "random";

    /// <summary>
    /// States of the upgrade notification cycle. WAIT_FOR_SHOW waits out the start delay,
    /// SHOW_WITHOUT_WAITING shows on the next Update, WAIT_FOR_HIDE counts the show time, and
    /// NOTHING is idle.
    /// </summary>
    private enum eUpgradeIcoState
    {
        NOTHING,
        WAIT_FOR_SHOW,
        WAIT_FOR_HIDE,
        SHOW_WITHOUT_WAITING
    }

    /// <summary>
    /// Time.time at which the current upgrade indicator state was entered. Update measures both the
    /// delay and the show time from it.
    /// </summary>
    private float _fTimestampUpgradeIco;
    private eUpgradeIcoState _upgradeIcoState;

    /// <summary>
    /// Sets or clears the greyed-out look on every entry of the inherited myButtons array. Each
    /// entry must have a BaseControl component.
    /// </summary>
    public void GreyOutAllButtons(bool activate)
    {
        for (int i = 0; i < myButtons.Length; i++ )
        {
            myButtons[i].GetComponent<BaseControl>().SetGrayedOut(activate);
        }
    }

    //--------------------------------------------------------------------------
    //Initialise
    //--------------------------------------------------------------------------

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// The base class is started first, then every manager event this layout reacts to is
    /// subscribed. OnDestroy must remove the same set, or the managers keep calling into a
    /// destroyed layout.
    /// </summary>
    protected override void Start () 
    {
        base.Start();
        
        // Register Events
        Singleton.DataManager.ProfileManager.OnProfileDataRefresh += OnProfileDataRefresh;
        Singleton.CastleManager.OnCastleRoomEvent += OnCastleRefresh;
        Singleton.ResourceManager.OnResourceRoomCollected += OnResourceRoomCollected;
		Singleton.ResourceManager.OnResourceCountChanged += ResourceManager_OnResourceCountChanged;
		Singleton.DataManager.CastleManager.OnCastleDataRefresh += OnCastleDatRefresh;
        Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
        Singleton.SiEventManager.RegisterEventHandler<CastleManager.CastleLoaded> ( OnCastleLoad );
        
        // Passing null and false hides the selection bar, info label, move arrows and the
        // accept/reject buttons, so the screen opens with no room context shown.
        RoomSelectionHandler(null);
        NewRoomButtonsHandler(null, false, false);
	}
    
    protected override void OnDestroy() 
    {
        // Unsubscription is skipped entirely when Singleton.IsValid is false, because every
        // handler is reached through Singleton.
        if (Singleton.IsValid)
        {
            Singleton.DataManager.ProfileManager.OnProfileDataRefresh -= OnProfileDataRefresh;
            Singleton.CastleManager.OnCastleRoomEvent -= OnCastleRefresh;
            Singleton.ResourceManager.OnResourceRoomCollected -= OnResourceRoomCollected;
            Singleton.ResourceManager.OnResourceCountChanged -= ResourceManager_OnResourceCountChanged;
			Singleton.DataManager.CastleManager.OnCastleDataRefresh -= OnCastleDatRefresh;
            Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
            Singleton.SiEventManager.UnregisterEventHandler<CastleManager.CastleLoaded> ( OnCastleLoad );
        }
        base.OnDestroy();
    }
    
    //
	// Layout Exposure Handling
	//

	protected override void ShowInternal(float fadingTime)
	{
        base.ShowInternal(fadingTime);
        // Showing the layout always clears the room selection, so controls left over from an
        // earlier showing do not reappear.
        RoomSelectionHandler(null);
	}

	protected override void HideInternal(float fadingTime)
	{
        base.HideInternal(fadingTime);
	}
	
	//--------------------------------------------------------------------------
    //
    // Per-Frame Handling
    //
    //--------------------------------------------------------------------------

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

        // The accept/reject buttons follow a room that is being placed. LateUpdate repeats this
        // call, so positions also reflect movement made later in the frame.
        if (Singleton.CastleManager.IsNewRoomOnScene())
        {
            UpdateNewRoomButtonsPositions();
        }

        // Advances the upgrade indicator at most one step per frame. OnSceneLoad and the builders
        // button are the only places that start a cycle.
        switch (_upgradeIcoState)
        {
            case eUpgradeIcoState.NOTHING:
                break;

            // Waits until the on-scene-start delay has passed, then shows the indicator and
            // restarts the timer for the show time.
            case eUpgradeIcoState.WAIT_FOR_SHOW:
                if(Time.time - _fTimestampUpgradeIco > UPGRADE_NOTIFICATION_DELAY_ONSCENE_START)
                {
                    ShowUpgaradeIndicator();
                    _fTimestampUpgradeIco = Time.time;
                    _upgradeIcoState = eUpgradeIcoState.WAIT_FOR_HIDE;
                }
                break;

            // Entered from the builders button. It shows immediately with no delay and then
            // follows the same hide timing.
            case eUpgradeIcoState.SHOW_WITHOUT_WAITING:
                ShowUpgaradeIndicator();
                _fTimestampUpgradeIco = Time.time;
                _upgradeIcoState = eUpgradeIcoState.WAIT_FOR_HIDE;
                break;

            // After the show time, hides the indicator and returns to NOTHING so a new cycle can
            // start.
            case eUpgradeIcoState.WAIT_FOR_HIDE:
                if (Time.time - _fTimestampUpgradeIco > UPGRADE_NOTIFICATION_SHOWTIME )
                {
                    HideUpgaradeIndicator();
                    _fTimestampUpgradeIco = Time.time;
                    _upgradeIcoState = eUpgradeIcoState.NOTHING;
                }
                break;
        }
    }
    
    
    /// <summary>
    /// Unity runs LateUpdate after every Update of the frame. Positioning here uses the room and
    /// camera positions reached in that frame.
    /// </summary>
    protected void LateUpdate()
    {
        if (Singleton.CastleManager.IsNewRoomOnScene())
        {
            UpdateNewRoomButtonsPositions();
        }

        // All four arrows and the info label are re-projected every frame while a room is held.
        // Their positions depend on both the room transform and the game camera.
        if (_roomSelected != null)
        {
            UpdateRoomInfoLabelPosition();
            UpdateMoveArrowPosition(RoomMoveArrowDirectionEnum.NORTH);
            UpdateMoveArrowPosition(RoomMoveArrowDirectionEnum.SOUTH);
            UpdateMoveArrowPosition(RoomMoveArrowDirectionEnum.EAST);
            UpdateMoveArrowPosition(RoomMoveArrowDirectionEnum.WEST);
        }
    }

    //--------------------------------------------------------------------------
    //Ui State Controllers
    //--------------------------------------------------------------------------

    private void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
        // Reacts only when the main scene has finished loading and no tutorial is running. Other
        // scenes or load phases leave the indicator and popups untouched.
        if (sceneType == ScenesManager.ESceneType.SCENE_MAIN && phase == ScenesManager.LevelStatePhase.END
            && !Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
        {
            // The indicator cycle starts only if a castle exists and at least one builder is idle.
            if (Singleton.CastleManager.myCastle != null
                && Singleton.CastleManager.IsAnyBuilderFree())
            {
                _fTimestampUpgradeIco = Time.time;
                _upgradeIcoState = eUpgradeIcoState.WAIT_FOR_SHOW;
            }

            // Compares the rank for the last saved trophy count with the rank for the current
            // trophies. A higher rank opens the promotion popup, a lower one opens the demotion
            // popup, and an equal rank shows nothing.
            int oldPlayerRank = Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(Singleton.DataManager.TemporaryManager.Viewer.GetLastSavedTrophiesCount());
            int newPlayerRank = Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
            if (oldPlayerRank < newPlayerRank)
            {
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.PROMOTED_POPUP, new PromotedPopup.PromotedPopupParams(PromotedPopup.PromotionType.PROMOTION), false);                
            }
            else if (oldPlayerRank > newPlayerRank)
            {
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.PROMOTED_POPUP, new PromotedPopup.PromotedPopupParams(PromotedPopup.PromotionType.DEMOTION), false);
            }
        }
    }

    /// <summary>
    /// Any profile refresh redraws the whole top bar; the profile data passed in is not read.
    /// </summary>
    private void OnProfileDataRefresh(PlayerJSONProfile profileData)
    {
        RefreshLayout();
    }
    

    /// <summary>
    /// The castle-loaded event also triggers a full redraw; its payload is ignored.
    /// </summary>
    private void OnCastleLoad(CastleManager.CastleLoaded castleEnum)
    {
        RefreshLayout();
    }

    // Do all in Layout Refreshing work here...
    private void RefreshLayout()
    {
        // Both labels are looked up by child name under the profile button, so renaming those
        // children in the scene breaks this method.
        var playerNameLabel = ProfileButton.GetComponent<BaseButton>().GetChildByName("playerNameLabel").GetComponent<TextFieldExtension>();
        var playerTitleLabel = ProfileButton.GetComponent<BaseButton>().GetChildByName("playerTitleLabel").GetComponent<TextFieldExtension>();

        playerNameLabel.SetTextOnLabel(Singleton.DataManager.ProfileManager.Viewer.GetPlayerName(), false);
        playerTitleLabel.SetTextOnLabel(Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies()), false);

        // Builder count is shown as free/total. For example, 2 idle builders out of 5 give "2/5".
        BuildersCountLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(string.Format("{0}/{1}",
            Singleton.CastleManager.GetFreeBuildersCount(),
            Singleton.DataManager.CastleManager.Viewer.GetBuildersCount ()), true);
        
        // The builder label pulses only while at least one builder is free.
        BuildersCountLabel.GetComponent<PulseColorBehaviour>().EnablePulse(Singleton.CastleManager.IsAnyBuilderFree());
        
        TrophiesCountLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies().ToString(), true);
        PlayerPagon.GetComponent<PagonControl>().SetPagon(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
        
        UpdateResources(false);

        // The shop badge shows how many rooms can still be built. A count of zero or below hides
        // the badge instead of showing "0".
        var notificationBadgeGo = ShopButton.GetComponent<BaseControlContainer>().GetChildByName("NotificationBadgeControl");
        var roomsToBuild = Singleton.CastleManager.GetNumberOfRoomsToBuild();
        if (roomsToBuild > 0)
        {
            notificationBadgeGo.GetComponent<BaseControl>().Activate(true);
            notificationBadgeGo.GetComponent<NotificationBadgeControl>().SetBadgeText(roomsToBuild.ToString());
        }
        else
        {
            notificationBadgeGo.GetComponent<BaseControl>().Activate(false);
        }
    }

    /// <summary>
    /// Writes current quantity and storage capacity into each resource button. The flag is passed
    /// straight through to ResourceControl as its spinner option.
    /// </summary>
    private void UpdateResources(bool texSpinnerEnabled)
    {
        // Resurces
        GoldButton.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD), 
            Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.GOLD), texSpinnerEnabled);
        ManaButton.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA),
            Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.MANA), texSpinnerEnabled);
        // Rubies are given a capacity of 0, unlike gold and mana, which read theirs from the
        // resource manager.
        RubyButton.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY), 0, texSpinnerEnabled);
    }

    /// <summary>
    /// Shows the options bar with every room button deactivated except loot cart collection.
    /// AlignControls then re-lays out the bar around the single active button.
    /// </summary>
    public void LootCartNotificationSelected()
    {
        SelectedRoomOptionsBar.GetComponent<BaseControl>().Show();
        InfoButton.GetComponent<BaseControl>().Activate(false);
        CancelButton.GetComponent<BaseControl>().Activate(false);
        PremiumButton.GetComponent<BaseControl>().Activate(false);
        UpgradeButton.GetComponent<BaseControl>().Activate(false);
        OptionsButton.GetComponent<BaseControl>().Activate(false);
        CollectButton.GetComponent<BaseControl>().Activate(false);
        DestroyButton.GetComponent<BaseControl>().Activate(false);
        FlipButton.GetComponent<BaseControl>().Activate(false);
        LootCartCollectButton.GetComponent<BaseControl>().Activate(true);
        
        SelectedRoomOptionsBar.GetComponent<BaseControlContainer>().AlignControls();
    }
    
    /// <summary>
    /// Rebuilds the context UI for a selected room, or hides all of it when the argument is null.
    /// Every call deactivates all option buttons before turning on those that apply, so it can be
    /// called again on the same room to refresh its state.
    /// </summary>
    private void RoomSelectionHandler(GameObject roomSelected)
    {
        if (roomSelected != null)
        {
            _roomSelected = roomSelected;
            
            // While a new room is being placed, the options bar and info label stay hidden, but
            // the move arrows below are still shown for the room.
            if (!Singleton.CastleManager.IsNewRoomOnScene())
            {
                SelectedRoomOptionsBar.GetComponent<BaseControl>().Show();
                CancelButton.GetComponent<BaseControl>().Activate(false);
                PremiumButton.GetComponent<BaseControl>().Activate(false);
                UpgradeButton.GetComponent<BaseControl>().Activate(false);
                OptionsButton.GetComponent<BaseControl>().Activate(false);
                CollectButton.GetComponent<BaseControl>().Activate(false);
                DestroyButton.GetComponent<BaseControl>().Activate(false);
                FlipButton.GetComponent<BaseControl>().Activate(false);
                LootCartCollectButton.GetComponent<BaseControl>().Activate(false);
                
                // Info is the one button every selected room gets.
                InfoButton.GetComponent<BaseControl>().Activate(true);
                // Looks up the saved room data by the room component's name. That data drives the
                // construction checks below.
                var selectedRoom = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(roomSelected.GetComponent<BaseRoom>().GetRoomName());

                // Destroy and flip are offered only for rooms with a ReinforcementRoomEdit
                // component that are not under construction. Flip additionally requires flipAble.
                var fortification = roomSelected.GetComponent<ReinforcementRoomEdit>();
                if (fortification != null && !selectedRoom.IsUnderConstruction)
                {
                    DestroyButton.GetComponent<BaseControl>().Activate(true);
                    if (fortification.flipAble)
                    FlipButton.GetComponent<BaseControl>().Activate(true);
                }

                // The options button's label and icon are taken from the room's own edit
                // component, so each room type decides the text and sprite.
                if (roomSelected.GetComponent<BaseRoomEdit>().ShouldOptionsBeAvaliable())
                {
                OptionsButton.GetComponent<BaseControl>().Activate(true);
                OptionsButton.GetComponent<BaseControlContainer>().GetChildByName("buttonTextLabel")
                    .GetComponent<TextFieldExtension>().SetTextOnLabel(roomSelected.GetComponent<BaseRoomEdit>().GetOptionsButtonText(), false);
                Usefull.Sprite.ChangeSprite(OptionsButton.GetComponent<BaseControlContainer>().GetChildByName("buttonIconSprite"), roomSelected.GetComponent<BaseRoomEdit>().GetOptionsIconSpriteName());
                }

                // A room under construction gets premium finish and cancel. A production room gets
                // upgrade, boost and collect. Any other room gets upgrade only.
                if (selectedRoom.IsUnderConstruction)
                {
                    // PREMIUM
                    PremiumButton.GetComponent<BaseControl>().Activate(true);
                    SetPremiumButton(selectedRoom, true);

                    // CANCEL
                    CancelButton.GetComponent<BaseControl>().Activate(true);
                }
                else if (roomSelected.GetComponent<BaseResourceProductionRoomEdit>() != null)
                {
                    // UPGRADE
                    UpgradeButton.GetComponent<BaseControl>().Activate(true);
                    // SetPriceButton may deactivate the upgrade button again when the room is
                    // already at the highest level its throne allows.
                    SetPriceButton(selectedRoom);

                    // PREMIUM
                    PremiumButton.GetComponent<BaseControl>().Activate(true);
                    SetPremiumButton(selectedRoom, false);

                    // COLLECT
                    GameObject buttonIconSpriteGO = CollectButton.GetComponent<BaseControlContainer>().GetChildByName("buttonIconSprite");
                    // Sets the collect icon for mana and gold. Any other resource type keeps
                    // whatever sprite the button last had.
                    switch (roomSelected.GetComponent<BaseResourceProductionRoomEdit>().GetTypeOfResourceFromThisRoom())
                    {
                        case ResourceManager.ResourceType.MANA:
                            Usefull.Sprite.ChangeSprite(buttonIconSpriteGO, "mana");
                            break;
                        case ResourceManager.ResourceType.GOLD:
                            Usefull.Sprite.ChangeSprite(buttonIconSpriteGO, "gold");
                            break;
                    }
                    CollectButton.GetComponent<BaseControl>().Activate(true);
                }
                else
                {
                    // UPGRADE
                    UpgradeButton.GetComponent<BaseControl>().Activate(true);
                    SetPriceButton(selectedRoom);
                }

                // Show the modified object
                SelectedRoomOptionsBar.GetComponent<BaseControlContainer>().AlignControls();
                // The bar is aligned after all Activate calls, so it packs only the buttons left
                // active. The info label is then filled, placed over the room and shown.
                InfoLabel.GetComponent<MainSceneRoomInfoLabel>().SetInfo(roomSelected);
                UpdateRoomInfoLabelPosition();
                InfoLabel.GetComponent<BaseControl>().Show();
            }
            else
            {
                SelectedRoomOptionsBar.GetComponent<BaseControl>().Hide();
                InfoLabel.GetComponent<BaseControl>().Hide();
            }
            
            // Arrows are placed immediately so they do not appear at a stale position until the
            // next LateUpdate.
            MoveArrowsContainer.GetComponent<BaseControl>().Show();
            UpdateMoveArrowPosition(RoomMoveArrowDirectionEnum.NORTH);
            UpdateMoveArrowPosition(RoomMoveArrowDirectionEnum.SOUTH);
            UpdateMoveArrowPosition(RoomMoveArrowDirectionEnum.EAST);
            UpdateMoveArrowPosition(RoomMoveArrowDirectionEnum.WEST);
        }
        else
        {
            // Clearing the selection also stops LateUpdate from moving the label and arrows.
            MoveArrowsContainer.GetComponent<BaseControl>().Hide();
            SelectedRoomOptionsBar.GetComponent<BaseControl>().Hide();
            InfoLabel.GetComponent<BaseControl>().Hide();
            _roomSelected = null;
        }
    }
    
    /// <summary>
    /// Shows the accept/reject pair for a room being placed, or hides it. Accept is greyed out
    /// while the position is invalid, so the player can only reject. Showing also makes the room
    /// the current selection.
    /// </summary>
    private void NewRoomButtonsHandler(GameObject roomGO, bool bShow, bool validPosition)
    {
        if (bShow)
        {
            AcceptButton.GetComponent<BaseControl>().Show();
            RejectButton.GetComponent<BaseControl>().Show();
            
            if (!validPosition)
            {
                AcceptButton.GetComponent<BaseControl>().SetGrayedOut(true);
            }
            else
            {
                AcceptButton.GetComponent<BaseControl>().SetGrayedOut(false);
            }
            
            // Assigned before positioning, because UpdateNewRoomButtonsPositions reads the
            // selection field rather than the argument.
            _roomSelected = roomGO;

            UpdateNewRoomButtonsPositions();
        }
        else
        {
            AcceptButton.GetComponent<BaseControl>().Hide();
            RejectButton.GetComponent<BaseControl>().Hide();
        }
    }
    
    /// <summary>
    /// Places accept to the right and reject to the left, one unit above the top of the selected
    /// room. Each point is projected to screen with the game camera, then back into GUI space with
    /// the GUI camera. For a room at (4, 0) with height 3, the world points are (5.25, 4) and
    /// (2.75, 4).
    /// </summary>
    private void UpdateNewRoomButtonsPositions()
    {
        // No room is held before any selection or after it is cleared, so there is nothing to
        // position.
        if (_roomSelected == null)
            return;
        
        float roomHeight = _roomSelected.GetComponent<BaseRoom>().RoomHeight;
        
        Vector3 localPos = _roomSelected.transform.position;
        localPos.y += roomHeight + 1.0f;
        localPos.x += 1.25f;
        Vector2 screenPos = Singleton.CameraManager.GameCamera.WorldToScreenPosition(localPos);
        Vector2 centerPos = Singleton.CameraManager.GUICamera.ScreenToWorldPosition(screenPos);
        // Only x and y are taken from the projection; the button keeps its own z so its GUI draw
        // depth is unchanged.
        AcceptButton.transform.position = new Vector3(centerPos.x, centerPos.y, AcceptButton.transform.position.z);

    
        localPos = _roomSelected.transform.position;
        localPos.y += roomHeight + 1.0f;
        localPos.x -= 1.25f;
        screenPos = Singleton.CameraManager.GameCamera.WorldToScreenPosition(localPos);
        Vector3 worldPos = Singleton.CameraManager.GUICamera.ScreenToWorldPosition(screenPos);
        RejectButton.transform.position = new Vector3(worldPos.x, worldPos.y, RejectButton.transform.position.z);
    }

    /// <summary>
    /// Centres the info label one unit above the room top, using the same two-camera projection.
    /// _roomSelected must be non-null; the callers check this before calling.
    /// </summary>
    private void UpdateRoomInfoLabelPosition()
    {
        float roomHeight = _roomSelected.GetComponent<BaseRoom>().RoomHeight;

        Vector3 localPos = _roomSelected.transform.position;
        localPos.y += roomHeight + 1.0f;
        Vector2 screenPos = Singleton.CameraManager.GameCamera.WorldToScreenPosition(localPos);
        Vector2 centerPos = Singleton.CameraManager.GUICamera.ScreenToWorldPosition(screenPos);
        InfoLabel.transform.position = new Vector3(centerPos.x, centerPos.y, InfoLabel.transform.position.z);
    }

    /// <summary>
    /// Moves one arrow to the middle of a side of the room, offset by the full room height or
    /// width. For a room at (0, 0) with width 2 and height 3, up goes to (0, 3), down to (0, -3),
    /// right to (2, 0) and left to (-2, 0). Arrows are found by child name under
    /// MoveArrowsContainer.
    /// </summary>
    private void UpdateMoveArrowPosition(RoomMoveArrowDirectionEnum arrowDirection)
    {
        float roomHeight = _roomSelected.GetComponent<BaseRoom>().RoomHeight;
        float roomWidth = _roomSelected.GetComponent<BaseRoom>().RoomWidth;

        GameObject arrowButtonGameObject = null;
        Vector3 localPos = _roomSelected.transform.position;
        switch (arrowDirection)
        {
        case RoomMoveArrowDirectionEnum.NORTH:
            arrowButtonGameObject = MoveArrowsContainer.GetComponent<BaseControlContainer>().GetChildByName("roomArrowUp");
            localPos.y += roomHeight;
            break;
        case RoomMoveArrowDirectionEnum.SOUTH:
            arrowButtonGameObject = MoveArrowsContainer.GetComponent<BaseControlContainer>().GetChildByName("roomArrowDown");
            localPos.y -= roomHeight;
            break;
        case RoomMoveArrowDirectionEnum.EAST:
            arrowButtonGameObject = MoveArrowsContainer.GetComponent<BaseControlContainer>().GetChildByName("roomArrowRight");
            localPos.x += roomWidth;
            break;
        case RoomMoveArrowDirectionEnum.WEST:
            arrowButtonGameObject = MoveArrowsContainer.GetComponent<BaseControlContainer>().GetChildByName("roomArrowLeft");
            localPos.x -= roomWidth;
            break;
        }

        // The projected x and y replace the arrow's position while its z is kept, as for the other
        // floating controls.
        Vector2 screenPos = Singleton.CameraManager.GameCamera.WorldToScreenPosition(localPos);
        Vector2 centerPos = Singleton.CameraManager.GUICamera.ScreenToWorldPosition(screenPos);
        arrowButtonGameObject.transform.position = new Vector3(centerPos.x, centerPos.y, arrowButtonGameObject.transform.position.z);
    }
    
    /// <summary>
    /// Translates castle room events into UI changes. Whatever the event, the top bar is redrawn
    /// afterwards by the RefreshLayout call at the end.
    /// </summary>
    private void OnCastleRefresh(CastleManager.RoomEventType eventState, GameObject roomRef)
    {
        switch (eventState)
        {
            case CastleManager.RoomEventType.ROOM_SELECTED:
                RoomSelectionHandler(roomRef); // Perform UI state changes based on the selected room
                break;

            // These events rebuild the options bar only when the affected room is the one
            // currently selected, so the buttons and prices match its new state.
            case CastleManager.RoomEventType.ROOM_CONSTRUCTION_FINISHED:
            case CastleManager.RoomEventType.ROOM_UPGRADED:
            case CastleManager.RoomEventType.ROOM_BOOSTED: // if edit is still running - it should update selected room behaviour to reflect state
			if(Singleton.CastleManager.GetSelectedRoomGO() == roomRef) {
				RoomSelectionHandler(roomRef);
			}
                break;
                
            case CastleManager.RoomEventType.ROOM_DESELECTED:
            case CastleManager.RoomEventType.ROOM_REMOVED:
                RoomSelectionHandler(null);
                break;
                    
            case CastleManager.RoomEventType.ROOM_MOVED_TO_VALID_POSITION:
                NewRoomButtonsHandler(roomRef, true, true);
                break;
                
            case CastleManager.RoomEventType.ROOM_MOVED_TO_INVALID_POSITION:
                NewRoomButtonsHandler(roomRef, true, false);
                break;
                
            // Placing or cancelling a new room hides the accept/reject pair and clears the
            // selection.
            case CastleManager.RoomEventType.ROOM_PLACED:  
            case CastleManager.RoomEventType.ROOM_CANCELED:
                NewRoomButtonsHandler(roomRef, false, true);
                RoomSelectionHandler(null);
                break;
        }

        // Runs for every event, including ones not listed in the switch, so builder and shop
        // counts stay current.
        RefreshLayout();
    }
    
    /// <summary>
    /// Configures the upgrade button's cost text and icon for the next level of the given room, or
    /// removes the button when that level is not allowed. The text starts white and turns
    /// NoResourcesColor only when the matching resource is short.
    /// </summary>
    private void SetPriceButton(DataManager.CastleDataManager.CastleData.RoomData roomSelected)
    {
        GameObject buttonTextLabel = UpgradeButton.GetComponent<BaseControlContainer>().GetChildByName("ButtonContainer").GetComponent<BaseControlContainer>().GetChildByName("buttonTextLabel");
        GameObject buttonIconSpriteGO = UpgradeButton.GetComponent<BaseControlContainer>().GetChildByName("ButtonContainer").GetComponent<BaseControlContainer>().GetChildByName("buttonResourcesSprite");
        buttonIconSpriteGO.GetComponent<BaseControl>().Activate(true);
        // Integer division gives 1 for each component, so this sets the label to white before any
        // affordability check.
        buttonTextLabel.GetComponent<BaseGraphicControl>().SetColor(new Color(255 / 255, 255 / 255, 255 / 255));

        // The maximum level the room may reach is read for the throne's level taken from its
        // max-level data. If Level + 1 exceeds that, no upgrade is offered.
        var throneMaxLevUpgradeDataRef = Singleton.DataManager.BalconomyManager.Viewer.GetRoomMaxLevelData(DataManager.CastleDataManager.GetRoomId(DataManager.CastleDataManager.CastleData.RoomType.THRONE));
        var roomMaxLevelForThroneAtLevel = Singleton.DataManager.BalconomyManager.Viewer.GetRoomMaxLevelForThroneAtLevel(roomSelected.BalconomyId,throneMaxLevUpgradeDataRef.level);

        // Example: the throne allows level 5 and the room is level 5. Then 5 < 6, so the upgrade
        // button is deactivated and the bar re-aligned without it.
        if(roomMaxLevelForThroneAtLevel < roomSelected.Level +1)
        {
            UpgradeButton.GetComponent<BaseControl>().Activate(false);
            SelectedRoomOptionsBar.GetComponent<BaseControlContainer>().AlignControls();
            return;
        }
         // Cost and category both come from the room's data for the next level.
         var nextLevel = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(roomSelected.BalconomyId, roomSelected.Level+1);
         var roomDefinition = Singleton.DataManager.BalconomyManager.Viewer.GetRoomDefinition(roomSelected.BalconomyId);
        buttonTextLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(nextLevel.costValue.ToString(),10,buttonTextLabel);
        // Only the two listed category ids set an icon and compare against a stock. For example, a
        // cost of 500 with 300 mana held colours the text. Other ids leave the icon as it was and
        // the text white.
        switch (roomDefinition.upgradeCostCategoryId)
        {
            case "resourceMana":
            Usefull.Sprite.ChangeSprite(buttonIconSpriteGO, "mana");
            if (nextLevel.costValue > Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA))
            {
                buttonTextLabel.GetComponent<BaseGraphicControl>().SetColor(NoResourcesColor);
            }
                break;
            case "resourceGold":
            Usefull.Sprite.ChangeSprite(buttonIconSpriteGO, "gold");
            if (nextLevel.costValue > Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD))
            {
                buttonTextLabel.GetComponent<BaseGraphicControl>().SetColor(NoResourcesColor);
            }
            break;
        }
    
        UpgradeButton.GetComponent<BaseControlContainer>().GetChildByName("ButtonContainer").GetComponent<BaseControlContainer>().AlignControls();
    }
    
    /// <summary>
    /// Sets the premium button's mode. finishUpgrade true means instant completion priced by
    /// remaining construction time. Otherwise, a production room that is not boosted offers a
    /// boost, and any other completed room shows the remaining boost time. A room under
    /// construction with finishUpgrade false deactivates the button and returns false.
    /// </summary>
    private bool SetPremiumButton(DataManager.CastleDataManager.CastleData.RoomData roomSelected, bool finishUpgrade)
    {
        if (finishUpgrade == true) 
        {
            // Instant completion is priced from the remaining construction time in seconds, passed
            // with the room type name.
            PremiumButton.GetComponent<PremiumButton>().ButtonState = global::PremiumButton.EPremiumButtonState.FINISH_IMMEDIATLY_BUILDING_UPGRADE;
            PremiumButton.GetComponent<PremiumButton>().SetPremiumButton((float)Singleton.CastleManager.GetRemainingRoomConstructionTime(roomSelected).TotalSeconds, roomSelected.Type.ToString());
            return true;
        }
        else if (!roomSelected.IsUnderConstruction)
        {
            // Convert type to ProductionRoom, then we can get remaining time, isProductionRoom, if room.bonus etc.
            DataManager.CastleDataManager.CastleData.ProductionRoomData productionRoomAfterCast = roomSelected as DataManager.CastleDataManager.CastleData.ProductionRoomData;
            // The as-cast yields null for rooms that are not production rooms. Those rooms fall to
            // the else branch together with production rooms already boosted.
            if(productionRoomAfterCast != null && !Singleton.CastleManager.IsProductionRoomAlreadyBoosted(productionRoomAfterCast))
            {
                PriceBonusData pbd = new PriceBonusData(productionRoomAfterCast.Type, PriceBonusData.PBDType.PBD_BOOST, productionRoomAfterCast.Level);
                PremiumButton.GetComponent<PremiumButton>().ButtonState = global::PremiumButton.EPremiumButtonState.BOOST_PRODUCTION;
                PremiumButton.GetComponent<PremiumButton>().SetPremiumButton(pbd);
            }
            else
            {
                PremiumButton.GetComponent<PremiumButton>().ButtonState = global::PremiumButton.EPremiumButtonState.ALREADY_BOOSTED;
                PremiumButton.GetComponent<PremiumButton>().SetTimeLeft(Singleton.CastleManager.GetRemainingRoomBoostTime(productionRoomAfterCast));
            }
            return true;
        }
        
        // Reached only for a room still under construction when finishUpgrade is false.
        PremiumButton.GetComponent<BaseControl>().Activate(false);
        return false;
    }

    /// <summary>
    /// Spawns a flying resource animation at the collected room and aims it at the matching top-bar
    /// button.
    /// </summary>
    private void OnResourceRoomCollected(BaseResourceProductionRoomEdit prodRoomRef)
    {
        FlyingResourceControl flyingResourceControl = (GameObject.Instantiate(FlyingResourceControlPrefab) as GameObject).GetComponent<FlyingResourceControl>();
        // Parenting to the room with a zero local position starts the effect at the room's origin.
        flyingResourceControl.transform.parent = prodRoomRef.transform;
        flyingResourceControl.transform.localPosition = Vector3.zero;
        flyingResourceControl.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();

        // Only gold and mana have a target button. For other resource types the instance is
        // created but Init is never called.
        switch (prodRoomRef.GetTypeOfResourceFromThisRoom())
        {
            case ResourceManager.ResourceType.GOLD:
                flyingResourceControl.Init(GoldButton);
                break;
            case ResourceManager.ResourceType.MANA:
                flyingResourceControl.Init(ManaButton);
                break;
        }
    }
	

	/// <summary>
	/// Refreshes the layout when the castle rooms or all castle data were refreshed.
	/// </summary>
	/// <param name="refreshedDataType">Refreshed data type.</param>
	private void OnCastleDatRefresh (DataManager.CastleDataManager.CastleRefreshDataType refreshedDataType)
	{
		// Only room-level or full castle refreshes redraw the top bar; other refresh kinds are
		// ignored.
		if (refreshedDataType == DataManager.CastleDataManager.CastleRefreshDataType.ROOMS ||
		   refreshedDataType == DataManager.CastleDataManager.CastleRefreshDataType.ALL) {
			RefreshLayout();
		}
	}

    /// <summary>
    /// One-shot flag. The next resource count change is skipped and the flag cleared, so only a
    /// single update is suppressed however many times it is set.
    /// </summary>
    private bool _ignoreNextResourceChange = false;

    public void IgnoreNextResourceChange() {
        _ignoreNextResourceChange = true;
    }


    /// <summary>
    /// Invoke finds the target by its method name string, so renaming
    /// UpdateOnlyChangedResourcesWithSpinner silently stops this call. The default delay of 0 still
    /// defers the call rather than running it inline.
    /// </summary>
    public void DelayedUpdateOnlyChangedResourcesWithSpinner(float delay = 0f)
    {
        Invoke("UpdateOnlyChangedResourcesWithSpinner", delay);
    }

    /// <summary>
    /// Refreshes, with the spinner, only the resource buttons whose shown amount differs from the
    /// manager's quantity. Unchanged buttons are not touched.
    /// </summary>
    private void UpdateOnlyChangedResourcesWithSpinner()
    {
        // The shown amount is read back by parsing the label text. int.Parse throws if the label
        // holds anything other than a plain integer.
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
	/// <summary>
	/// Updates resource buttons without the spinner on every count change, except one change after
	/// IgnoreNextResourceChange. That lets a caller skip the immediate redraw and use the delayed
	/// spinner update instead.
	/// </summary>
	private void ResourceManager_OnResourceCountChanged ()
	{
        if (_ignoreNextResourceChange)
        {
            _ignoreNextResourceChange = false;
        }
        else
        {
            UpdateResources(false);
        }
	}

    /// <summary>
    /// While true, OnPageButtonClick returns right after the base handling, so none of this
    /// layout's button actions run.
    /// </summary>
    private bool _bIsTutorialInProgress = false;
    public void SetTutorialInProgressFlag(bool inProgress)
    {
        _bIsTutorialInProgress = inProgress;
    }
    
    /// <summary>
    /// Deactivates or reactivates the nine main navigation buttons together. Leaving tutorial mode
    /// also redraws the top bar.
    /// </summary>
    public void ActivateTutorialLayout(bool active)
    {
        if (active)
        {
            ProfileButton.GetComponent<BaseControl>().Activate(false);
            MapButton.GetComponent<BaseControl>().Activate(false);
            ShopButton.GetComponent<BaseControl>().Activate(false);
            BuildersButton.GetComponent<BaseControl>().Activate(false);
            TrophiesButton.GetComponent<BaseControl>().Activate(false);
            NotificationButton.GetComponent<BaseControl>().Activate(false);
            SettingsButton.GetComponent<BaseControl>().Activate(false);
            AchievementsButton.GetComponent<BaseControl>().Activate(false);
            LeagueButton.GetComponent<BaseControl>().Activate(false);
        }
        else
        {
            ProfileButton.GetComponent<BaseControl>().Activate(true);
            MapButton.GetComponent<BaseControl>().Activate(true);
            ShopButton.GetComponent<BaseControl>().Activate(true);
            BuildersButton.GetComponent<BaseControl>().Activate(true);
            TrophiesButton.GetComponent<BaseControl>().Activate(true);
            NotificationButton.GetComponent<BaseControl>().Activate(true);
            SettingsButton.GetComponent<BaseControl>().Activate(true);
            AchievementsButton.GetComponent<BaseControl>().Activate(true);
            LeagueButton.GetComponent<BaseControl>().Activate(true);

            RefreshLayout();
        }
    }

    /// <summary>
    /// The indicator is not touched directly. A show or hide event carrying the fade time is raised
    /// through the event manager for UpgradeNotificationButton to handle.
    /// </summary>
    private void HideUpgaradeIndicator()
    {
        Singleton.SiEventManager.RaiseSiEvent(new UpgradeNotificationButton.UpgradeNotificationEvents(UPGRADE_NOTIFICATION_FADE, UpgradeNotificationButton.UpgradeNotificationEvents.EventType.HIDE));
    }

    private void ShowUpgaradeIndicator()
    {
        Singleton.SiEventManager.RaiseSiEvent(new UpgradeNotificationButton.UpgradeNotificationEvents(UPGRADE_NOTIFICATION_FADE, UpgradeNotificationButton.UpgradeNotificationEvents.EventType.SHOW));
    }

	//--------------------------------------------------------------------------
	//Input Controller
	//--------------------------------------------------------------------------

	protected override void OnPageButtonClick(GameObject button)
	{
        base.OnPageButtonClick(button);

        // The base class handles the click first; only this layout's own actions are blocked
        // during the tutorial.
        if (_bIsTutorialInProgress)
            return;

        // Dispatches on the clicked GameObject's name, so scene object names must match these
        // strings exactly. Most navigation actions first abort any new room being placed, so it is
        // not left half-inserted behind the popup.
        switch (button.name)
		{
			case "buttonShop":
				/// if there is a new building, on scene abort inserting it
				Singleton.CastleManager.AbortInsertingNewRoom();

				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.SHOP_POPUP,
						new ShopPopup.ShopPpopupParams(ShopPopup.EShopCategory.SHOP_MAIN), true);

                SoundManager.PlaySFX("fxGuiEnterShop");
				break;
			
			// Room-specific buttons return early when no room is in edit, since each one acts on
			// that room.
			case "buttonCancel":

				/// if no room in edit - return
                if (Singleton.CastleManager.GetSelectedRoomInEdit() == null)
                {
                    return;
                }
				
				// Declared as null first so the delegate body can refer to itself and unsubscribe.
				// It removes itself after either answer and so runs at most once per confirmation
				// popup.
				MessagePopup.YesNoChoosen AskPlayerIfHesSure = null; //change focus when abort/upgrade alert is shooting
				AskPlayerIfHesSure = delegate(bool bResult) {
					if(bResult == true)
					{
						// In Castle Manager set the room that the options button belongs to upgrading and handle it based off their room status
						DataManager.CastleDataManager.CastleData.RoomData roomData = Singleton.CastleManager.GetSelectedRoomData();
						// Only a room still under construction is cancelled. The next level's
						// upgrade cost is returned with a factor of 1.0 before the construction is
						// cancelled.
						if(roomData.IsUnderConstruction == true)
						{
                            PriceBonusData pbd = new PriceBonusData(roomData.Type, PriceBonusData.PBDType.PBD_ROOM_UPGRADE, roomData.Level + 1);
                            Singleton.ShoppingMall.IDecideToReturnThisPreciousPriceBonusData(pbd, 1.0f);
                            // For a room at level 0, the cached selection is cleared first, so
                            // LateUpdate stops positioning controls around it.
                            if (roomData.Level == 0)
                            {
                                _roomSelected = null;
                            }
							Singleton.CastleManager.CancelRoomConstruction (roomData);
						}
					}
					
					if (Singleton.GuiManager.Popups != null)
					{
						Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= AskPlayerIfHesSure;
					}
				};
				
				// The answer handler is subscribed before the popup opens, so the answer cannot
				// arrive before anything is listening.
				Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += AskPlayerIfHesSure;
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP, new MessagePopup.MessageParams(
                    MessagePopup.EMenuMassage.MESSAGE_CUSTOM, MessagePopup.EMessegeType.MESSAGE_QUESTION, "Building canceling", "Are You sure?"), false);
				break;
				
            case "buttonFlip":
                {
                    if (Singleton.CastleManager.GetSelectedRoomInEdit() == null)
                    {
                        return;
                    }
                    // Flip acts only on reinforcement rooms; any other selected room is ignored.
                    ReinforcementRoomEdit currentRoom = Singleton.CastleManager.GetSelectedRoomInEdit().GetComponent<ReinforcementRoomEdit>();
				if(currentRoom != null)
				{
					currentRoom.Flip();
                }
                break;
                }
            
            case "buttonDestroy":
                {
                    if (Singleton.CastleManager.GetSelectedRoomInEdit() == null)
                    {
                        return;
                    }
                    ReinforcementRoomEdit destroyingRoom = Singleton.CastleManager.GetSelectedRoomInEdit().GetComponent<ReinforcementRoomEdit>();
				if(destroyingRoom != null)
				{
						// Destruction needs confirmation through the same self-removing handler
						// pattern as cancelling. Titles are looked up as text keys.
						MessagePopup.YesNoChoosen AskPlayerIfCancel = null;
						AskPlayerIfCancel = delegate(bool bResult) {
							if(bResult == true)
							{
								destroyingRoom.DestroyFortification();
							}
							
							if (Singleton.GuiManager.Popups != null)
							{
								Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= AskPlayerIfCancel;
							}
						};
						
						Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += AskPlayerIfCancel;
                        Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP, new MessagePopup.MessageParams(
                            MessagePopup.EMenuMassage.MESSAGE_CUSTOM, MessagePopup.EMessegeType.MESSAGE_QUESTION, Singleton.TextManager.GetText("FORTIFICATION_DESTRUCTION"), Singleton.TextManager.GetText("ARE_YOU_SURE")), false);
				}
				break;
			}
            
			case "buttonUpgrade":
                {
                    if (Singleton.CastleManager.GetSelectedRoomInEdit() == null)
                    {
                        return;
                    }
                    /// if there is a new building, on scene abort inserting it
                Singleton.CastleManager.AbortInsertingNewRoom();

				// The upgrade popup is opened for the selected room's data.
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.UPGRADE_POPUP, new UpgradePopup.UpgradePopupParams(Singleton.CastleManager.GetSelectedRoomData()), false);
				break;
                }
				
			case "buttonOptions":
                if (Singleton.CastleManager.GetSelectedRoomInEdit() == null)
                {
                    return;
                }
				// Options and info behaviour is left to the selected room's edit component.
				Singleton.CastleManager.GetSelectedRoomInEdit().RoomOptionsButtonHandler();
				break;
				
			case "buttonInfo":
                if (Singleton.CastleManager.GetSelectedRoomInEdit() == null)
                {
                    return;
                }
				Singleton.CastleManager.GetSelectedRoomInEdit().RoomInfoButtonHandler();
				break;
				
			case "buttonPremium":
				// The premium button already holds the mode and price set by SetPremiumButton, so
				// no room check is made here.
				PremiumButton.GetComponent<PremiumButton>().ShowPopup();
				break;
				
			case "buttonCollect":
                if (Singleton.CastleManager.GetSelectedRoomInEdit() == null)
                {
                    return;
                }
				// Assumes the selected room has a BaseResourceProductionRoomEdit. The collect
				// button is only activated for such rooms.
				Singleton.CastleManager.GetSelectedRoomInEdit().GetComponent<BaseResourceProductionRoomEdit>().CollectButtonHandler();
				break;
				
			case "buttonLootCartCollect":
				// The loot cart is located by scene object name. Whether or not it is found, the
				// room context UI is then cleared.
				GameObject lootCartGameObject = GameObject.Find("lootCart");
				if( lootCartGameObject != null ) {
					lootCartGameObject.GetComponent<LootCartBehavior>().CollectResourcesFromLootCart();
				}
				RoomSelectionHandler(null);
				break;
			
			// These resource buttons and the shield button are recognised but do nothing.
			case "radialButtonGold":
				break;
				
			case "radialButtonMana":
				break;
				
			case "radialButtonGems":
				/// if there is a new building, on scene abort inserting it
				Singleton.CastleManager.AbortInsertingNewRoom();
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.SHOP_POPUP,
						new ShopPopup.ShopPpopupParams(ShopPopup.EShopCategory.SHOP_TREASURES), true);

				break;
				
			case "buttonProfile":
				/// if there is a new building, on scene abort inserting it
				Singleton.CastleManager.AbortInsertingNewRoom();
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.PROFILE_POPUP,
                        new ProfilePopup.ProfilePopupParams(Singleton.DataManager.ProfileManager.JSONData, Singleton.DataManager.ProfileManager.Viewer.GetPlayerID()), false);
				break;
				
			case "buttonBuilders":
				/// if there is a new building, on scene abort inserting it
				Singleton.CastleManager.AbortInsertingNewRoom();

                // With a free builder, starts the upgrade indicator immediately unless a cycle is
                // already running. With none free, opens the resources shop instead.
                if (Singleton.CastleManager.IsAnyBuilderFree() == true)
                {
                    if(_upgradeIcoState == eUpgradeIcoState.NOTHING)
                    {
                        _fTimestampUpgradeIco = Time.time;
                        _upgradeIcoState = eUpgradeIcoState.SHOW_WITHOUT_WAITING;
                    }
                }
                else
                {
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.SHOP_POPUP,
                		new ShopPopup.ShopPpopupParams(ShopPopup.EShopCategory.SHOP_RESOURCES), false);
                }

                break;
				
			case "buttonShield":
				break;
				
			case "buttonTrophies":
				/// if there is a new building, on scene abort inserting it
				Singleton.CastleManager.AbortInsertingNewRoom();
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.LEAGUE_INFO_POPUP,
						new LeagueInfoPopup.LeagueInfoPopupParams(), false);
				break;
				
			case "buttonAchievements":
				/// if there is a new building, on scene abort inserting it
				Singleton.CastleManager.AbortInsertingNewRoom();
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.ACHIEVEMENT_POPUP
, new AchievementPopup.AchievementPopupParams(0.2f), true);
                		break;
				
			case "buttonNotification":
				/// if there is a new building, on scene abort inserting it
				Singleton.CastleManager.AbortInsertingNewRoom();
				// Clears the static new-notification flag before opening the attack notifications.
				NewNotificationIndicatorControl.bNewNotification = false;

				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.NOTIFICATION_POPUP,
				                             new NotificationPopup.NotificationPopupParams(
					NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK), false);
				break;
				
			case "buttonMap":
				/// if there is a new building, on scene abort inserting it
				Singleton.CastleManager.AbortInsertingNewRoom();
				// The scene-enter event is logged before the scene change starts.
				Singleton.BIManager.LogEvent<BIManager.SCENE_ENTER_BAEVENT>(BIManager.SCENE_ENTER_BAEVENT.MAP_SCENE);
				Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_MAP);
				break;

			case "buttonAccept":
				/// accept new building placement on castle
				Singleton.CastleManager.ConfirmNewRoomPlacement();
				break;

			case "buttonReject":
				/// if no acceptence to place room - skip the box
				Singleton.CastleManager.AbortInsertingNewRoom();
				break;
				
			// Opens the resources shop, the same destination as the builders button when no
			// builder is free.
			case "buttonAddBuilders": /// AKA Works Shopop btn
				Singleton.CastleManager.AbortInsertingNewRoom();

						Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.SHOP_POPUP,
                        new ShopPopup.ShopPpopupParams(ShopPopup.EShopCategory.SHOP_RESOURCES), false);
				break;

                
			// Settings and league also abort any pending room placement before opening their
			// popups.
			case "buttonSettings":
				Singleton.CastleManager.AbortInsertingNewRoom();
				Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.OPTIONS_POPUP, new OptionsPopup.OptionsPopupParams(), false);
				break;
            case "buttonLeague":
                Singleton.CastleManager.AbortInsertingNewRoom();
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.TOP_PLAYERS_POPUP, new TopPlayersPopup.TopPlayersPopupParams(0.2f), false);
                break;
                 
			// Names not listed here are left to the base class handling only.
			default:
				break;

		}
	}
}
