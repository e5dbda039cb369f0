/*
 * Shop entry for building one room of roomType. On every show, ShowInternal reads the level 1
 * cost, construction time and name, and colours the price by whether the player can pay. It
 * compares how many rooms of this type the castle has with the limit at the current throne level.
 * From that it sets AvailableRoomsCount, the notification badge and the greyed-out state, and it
 * builds a room preview once. A click checks the room limit, a free builder and storage, then
 * places a new room and closes the shop. The info button opens an info popup for the room.
 */
using UnityEngine;

public class ShopRoomButton : BaseButton
{
    #region Private Fields

    public DataManager.CastleDataManager.CastleData.RoomType roomType;
    public GameObject roomLabel;
    public GameObject priceLabel;
    public GameObject priceIco;

    public GameObject infoButton;
    public GameObject roomLimitLabel;
    public GameObject constructionTimeLabel;
    public GameObject NotificationBadgeObj;

    public Color redTextColor = new Color(0.9137255f, 0.15294118f, 0.26666668f);
    public Color orangeTextColor = new Color(0.98039216f, 0.50980395f, 0.3372549f);
    public Color greenTextColor = new Color(0.3372549f, 0.98039216f, 0.5882353f);

    private GameObject CastleRoomInstance;
    private int _iAvailableRoomsCount = 0;

    #endregion

    #region GETTERS_SETTERS

    /// <summary>
    /// Holds the count computed by the last ShowInternal, and 0 before the first show.
    /// </summary>
    public int AvailableRoomsCount { get { return _iAvailableRoomsCount; } private set { } }
    #endregion

    #region GameObject
    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        // The room click arrives through GUIWidgetInput's onClick, while the info button uses its
        // own BaseButton event. OnDestroy detaches both.
        GetComponent<GUIWidgetInput>().onClick += OnRoomButtonClick;
        infoButton.GetComponent<BaseButton>().OnClickAction += OnInfoButtonClicked;
    }

    protected override void ShowInternal(float fadingTime)
    {
        base.ShowInternal(fadingTime);

        // Level 1 data gives the price and construction time of a new room.
        DataManager.BalconomyDataManager.RoomLevel roomLevelData = Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetRoomLevelData(DataManager.CastleDataManager.GetRoomId(roomType), 1);
        DataManager.BalconomyDataManager.RoomDefinition roomDef = Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetRoomDefinition(DataManager.CastleDataManager.GetRoomId(roomType));

        // Builders are priced by how many builders the castle already has. This value replaces the
        // level data's costValue before it is displayed and compared.
        if (roomType == DataManager.CastleDataManager.CastleData.RoomType.BUILDER)
            roomLevelData.costValue = Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetBuilderGemsCostByCurrentBuilderCount(Singleton<DataManager>.Instance.CastleManager.Viewer.GetBuildersCount());

        priceLabel.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(roomLevelData.costValue.ToString(), 0, priceLabel);

        int currentResourceAmount = 0;
        // The cost category picks the icon and the stock to compare against. An unlisted category
        // keeps the icon and leaves the stock at 0, so any positive price shows red.
        switch (roomDef.buyCostCategoryId)
        {
            case "resourceMana":
                Usefull.Sprite.ChangeSprite(priceIco, "mana");
                currentResourceAmount = Singleton<ResourceManager>.Instance.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA);
                break;
            case "resourceGold":
                Usefull.Sprite.ChangeSprite(priceIco, "gold");
                currentResourceAmount = Singleton<ResourceManager>.Instance.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD);
                break;
            case "resourceRuby":
                Usefull.Sprite.ChangeSprite(priceIco, "ruby");
                currentResourceAmount = Singleton<ResourceManager>.Instance.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY);
                break;
        }
        if (currentResourceAmount < roomLevelData.costValue)
            priceLabel.GetComponent<BaseGraphicControl>().SetColor(redTextColor, true, true, false);
        else
            priceLabel.GetComponent<BaseGraphicControl>().SetColor(Color.white, true, true, false);

        priceLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls();

        roomLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(roomDef.name, true);

        int currentRoomLimitCastleCount = Singleton<DataManager>.Instance.CastleManager.Viewer.GetRoomTypeCountInCastle(roomType);
        int roomLimit = Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetRoomLimitForThroneAtLevel(DataManager.CastleDataManager.GetRoomId(roomType),
                                                                                                             Singleton<DataManager>.Instance.CastleManager.Viewer.GetThroneRoomLevel());
        string limitLabelFormatedText = string.Empty;
        _iAvailableRoomsCount = 0;

        // A nonzero limit means the room type is allowed at this throne level. With a limit of 3
        // and 1 built, the label reads 1/3 in green and two rooms are available. At or over the
        // limit, none are available.
        if (roomLimit != 0)
        {
            limitLabelFormatedText = currentRoomLimitCastleCount + "/" + roomLimit.ToString();
            roomLimitLabel.GetComponent<BaseGraphicControl>().SetColor(greenTextColor, true, true, false);
            roomLimitLabel.GetComponent<TextMesh>().characterSize = 10;

            if (roomLimit - currentRoomLimitCastleCount > 0)
            {
                _iAvailableRoomsCount = roomLimit - currentRoomLimitCastleCount;
            }
            Usefull.SetLocalPosition(roomLimitLabel, new Vector3(200, 135, 0));
        }
        else
        {
            // A zero limit means the type is not allowed yet, so levels 1 up to the throne's
            // maximum are scanned for the first level with a positive limit. If no level has one,
            // 0 is shown as the required level.
            int maxThroneLevel = Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetRoomMaxLevelData(DataManager.CastleDataManager.GetRoomId(DataManager.CastleDataManager.CastleData.RoomType.THRONE)).level;
            int neededThroneLevel = 0;
            for (int i = 1; i <= maxThroneLevel; i++)
            {
                if (Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetRoomLimitForThroneAtLevel(DataManager.CastleDataManager.GetRoomId(roomType), i) > 0)
                {
                    neededThroneLevel = i;
                    break;
                }
            }
            limitLabelFormatedText = Singleton<TextManager>.Instance.GetTextParametrized("THRONE_LVL_REQUIRED", neededThroneLevel.ToString(),
                                                                                         Singleton<TextManager>.Instance.GetText("ROOM_THRONE"));
            roomLimitLabel.GetComponent<BaseGraphicControl>().SetColor(orangeTextColor, true, true, false);
            roomLimitLabel.GetComponent<TextMesh>().characterSize = 8;
            Usefull.SetLocalPosition(roomLimitLabel, new Vector3(0, 0, 0));
        }

        roomLimitLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(limitLabelFormatedText);

        int roomConstructionTimeInSecs = Singleton<DataManager>.Instance.BalconomyManager.Viewer.GetRoomLevelConstructionTime(DataManager.CastleDataManager.GetRoomId(roomType), 1);
        // The construction time is formatted as at least 1 second, so a zero time never reaches
        // the formatter.
        constructionTimeLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Usefull.Time.GetFormattedTimeWith2SignificantUnitsForDisplay(Mathf.Max(1, roomConstructionTimeInSecs)));

        // The construction time shows only when this control is not greyed out. The greyed state
        // is read here, before the availability check below sets it for this show.
        GetChildByName("constructionTimeContainer").GetComponent<BaseControl>().Activate(!gameObject.GetComponent<BaseControl>().IsGrayedOut());

        // The room preview is instantiated once and kept for later shows.
        if (CastleRoomInstance == null)
        {
            LoadRoomPrefab();
        }
        // ShopRoomContainer can't show/hide CastleRoomInstance, because of '*CurrentThemeName*ShopRoomTemplate'
        // so it's must be home! Notification Badge too, because its grand parent is not BaseControlContainer

        if (_iAvailableRoomsCount > 0)
        {
            if (NotificationBadgeObj != null)
            {
                NotificationBadgeObj.GetComponent<NotificationBadgeControl>().SetBadgeText(_iAvailableRoomsCount.ToString());
                NotificationBadgeObj.GetComponent<BaseControl>().Activate(true);
            }

            // The button is greyed out exactly when no more rooms of this type can be built at the
            // current throne level.
            gameObject.GetComponent<BaseControlContainer>().SetGrayedOut(false);
        }
        else
        {
            if (NotificationBadgeObj != null)
            {
                NotificationBadgeObj.GetComponent<BaseControl>().Activate(false);
            }

            gameObject.GetComponent<BaseControlContainer>().SetGrayedOut(true);
        }
        //hack to disable info button
        if (Singleton<DataManager>.Instance.ProfileManager.Viewer.IsTutorialInProgress())
        {
            infoButton.GetComponent<BaseControl>().SetGrayedOut(true);
        }
        else
        {
            infoButton.GetComponent<BaseControl>().SetGrayedOut(false);
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        infoButton.GetComponent<BaseButton>().OnClickAction -= OnInfoButtonClicked;
        if (GetComponent<GUIWidgetInput>() != null)
            GetComponent<GUIWidgetInput>().onClick -= OnRoomButtonClick;
    }
    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
    }

    void OnRoomButtonClick(GameObject button)
    {
        // Clicks are ignored without feedback when the limit is reached, or, for any room but a
        // builder, when no builder is free.
        if (Singleton<CastleManager>.Instance.IsRoomTypeLimitReached(roomType))
        {
            return;
        }

        if (roomType != DataManager.CastleDataManager.CastleData.RoomType.BUILDER && !Singleton<CastleManager>.Instance.IsAnyBuilderFree(true))
        {
            return;
        }

        // This offer describes one room of this type and is used only for the storage check.
        PriceBonusData pbd = new PriceBonusData(roomType, PriceBonusData.PBDType.PBD_ROOM, 1);

        if (Singleton<ShoppingMall>.Instance.AreStoragesCapableOfHold(pbd))
        {
            // The room type is read from the ShopRoomButton on the clicked object.
            Singleton<CastleManager>.Instance.InstantiateNewRoom(button.GetComponent<ShopRoomButton>().roomType);
            Usefull.ShortCalls.HidePopup(PopupManager.EPopupType.SHOP_POPUP, 0.2f);
        }
        else
        {
            // Otherwise a localized message is shown in red and the shop stays open.
            Usefull.ShortCalls.ShowSimpleMessageText(Singleton<TextManager>.Instance.GetText("SIMPLE_MESSAGE_TEXT_5"), Color.red);
        }
    }

    private void OnInfoButtonClicked(GameObject button)
    {
        // The popup describes a level 1 room of this type.
        InfoPopup.InfoPopupParams popupParam = new InfoPopup.InfoPopupParams(new DataManager.CastleDataManager.CastleData.RoomData(roomType, 1, 666), 0.2f);

        Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.INFO_POPUP, popupParam);
    }

    private void LoadRoomPrefab()
    {
        CastleRoomInstance = Singleton<DataManager>.Instance.PrefabLoader.InstiantiateRoomPrefabInCurrentThemeForMode(roomType.ToString(), true);
        CastleRoomInstance.transform.parent = transform;
        Usefull.SetLocalPosition(CastleRoomInstance, new Vector3(0, 0));
        // Previews are scaled by 40, or by 30 when wider than 3 or at least 3 high. A 2 by 2 room
        // gets 40, while a 4 by 2 or a 2 by 3 room gets 30.
        float scaleRatio = 40f;

        if(CastleRoomInstance.GetComponent<GuiRoom>().RoomWidth > 3)
        {
            scaleRatio = 30f;
        }
        if(CastleRoomInstance.GetComponent<GuiRoom>().RoomHeight == 3)
        {
            scaleRatio = 30f;
        }
        if(CastleRoomInstance.GetComponent<GuiRoom>().RoomHeight > 3)
        {
            scaleRatio = 30f;
        }

        CastleRoomInstance.transform.localScale = new Vector3(scaleRatio, scaleRatio, 1f);
        BaseControlContainer.StaticAddControlToParent(CastleRoomInstance.GetComponent<BaseControl>());
    }

    #endregion
}
