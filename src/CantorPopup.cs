///------------------------------------------------------------------------------------------

using System;
using UnityEngine;

///------------------------------------------------------------------------------------------

public class CantorPopup : BasePopup
{
    /// <summary>
    /// Selects the texts, the target room and the purchase action used by ShowWindowInternal and
    /// the BuyResources handler.
    /// </summary>
    public enum CantorPopupMode
    {
        EXCHANGE,
        FREE_BUILDER,
        BOOST,
        IMMEDIATLY_FINISH_BUILDING,
        IMMEDIATLY_FINISH_PRODUCTION,
        IMMEDIATLY_FINISH_UPGRADE
    }

    public class CantorPopupParams : PopupParams
    {
        /// <summary>
        /// Holds the price and resource types plus the Value and Price amounts that the popup shows
        /// and charges.
        /// </summary>
        public PriceBonusData Pdb;
        public CantorPopupMode PopupMode;

        /// <summary>
        /// The fade time defaults to 0.2 when the caller omits it.
        /// </summary>
        public CantorPopupParams(CantorPopupMode mode, PriceBonusData pdb, float fadeTime = 0.2f)
            : base (fadeTime)
        {
            Pdb = pdb;
            PopupMode = mode;
        }
    }

    public delegate void CantorExchangeDelegate(bool success);
    /// <summary>
    /// Starts with an empty delegate so HideInternal can raise it without a null check; the
    /// argument is _blWindowCloseResult.
    /// </summary>
    public event CantorExchangeDelegate OnExchangeComplete = delegate(bool a) { };

    /// <summary>
    /// Set true after a successful purchase and set false only by a refused EXCHANGE purchase;
    /// ShowWindowInternal does not reset it, so it carries over between shows of the same instance.
    /// </summary>
    private bool _blWindowCloseResult = false;

    public GameObject TitleLabel;
    public GameObject MessageLabel;
    
    public tk2dSprite CostIco;
    public TextFieldExtension CostLabel;

    CantorPopupMode _popupMode;
    PriceBonusData _pdb = null;
    /// <summary>
    /// Cleared on every show; set for FREE_BUILDER, and for BOOST and the three finish modes when a
    /// room is selected in edit.
    /// </summary>
    DataManager.CastleDataManager.CastleData.RoomData _roomRef = null;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    /// <summary>
    /// Closes the popup once the awaited work has ended by other means: finish-building when the
    /// room is no longer under construction, finish-upgrade when nothing is researching, and
    /// finish-production when nothing is producing. Other modes never close here.
    /// </summary>
    protected override void UpdateInternal()
    {
        base.UpdateInternal();

        switch (_popupMode)
        {
            case CantorPopupMode.IMMEDIATLY_FINISH_BUILDING:
                {
                    // Without a room reference, the finish-building popup stays open.
                    if (_roomRef != null)
                    {
                        if (_roomRef.IsUnderConstruction == false)
                        {
                            this.Hide();
                        }
                    }
                }
                break;
            case CantorPopupMode.IMMEDIATLY_FINISH_UPGRADE:
                {
                    if (Singleton.ProjectileManager.IsSomethingResearchingNow() == false)
                    {
                        this.Hide();
                    }
                }
                break;
            case CantorPopupMode.IMMEDIATLY_FINISH_PRODUCTION:
                {
                    if (Singleton.ProjectileManager.IsSomethingProducingNow() == false)
                    {
                        this.Hide();
                    }
                }
                break;
        }
    }


    /// <summary>
    /// Shows the window.
    /// </summary>
    /// <param name="showParams">Show parameters.</param>
    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        // showParams must be a CantorPopupParams; any other type throws InvalidCastException at
        // this cast.
        ShowWindowInternal(((CantorPopupParams)showParams).PopupMode, ((CantorPopupParams)showParams).Pdb, ((CantorPopupParams)showParams).fFadingTime);
    }


    /// <summary>
    /// Shows the window internal.
    /// </summary>
    /// <param name="fFadeTime">Fading time.</param>
    protected void ShowWindowInternal(CantorPopupMode mode, PriceBonusData pdb, float fFadeTime)
    {
        // The base show runs first, so the popup is already showing when the mode-specific setup
        // below runs, including any immediate Hide.
        base.ShowWindowInternal(fFadeTime);

        _pdb = pdb;
        _popupMode = mode;
        // Cleared so that a room from an earlier show is not reused by a mode that sets no room.
        _roomRef = null;

        switch (mode)
        {
            case CantorPopupMode.EXCHANGE:
                {
                    string resourceName = string.Empty;
                    // Only GOLD and MANA get a name; for any other value type resourceName stays
                    // empty and the texts contain only the spaces around it.
                    switch (pdb.ResourceTypeOfValue)
                    {
                        case PriceBonusData.ResourceType.GOLD:
                            resourceName = Singleton.TextManager.GetText("RESOURCENAMEGOLD");
                            break;
                        case PriceBonusData.ResourceType.MANA:
                            resourceName = Singleton.TextManager.GetText("RESOURCENAMEMANA");
                            break;
                    }
                
                    TitleLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("BUYMISSRES1") + " " + resourceName.ToLower(), true, false, false, false);
                    // Example: with Value 500 and GOLD, the message is the BUYMISSRES2 text, a
                    // space, 500, a space, the lowercased gold name and a question mark.
                    MessageLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("BUYMISSRES2") + " " + pdb.Value.ToString() + " " + resourceName.ToLower() + "?", true, false, false, false);
                }
                break;
            case CantorPopupMode.FREE_BUILDER:
                {
                    TitleLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_4"), true, false, false, false);
                    MessageLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_4"), true, false, false, false);
                    // FREE_BUILDER targets the most advanced room under construction instead of
                    // the room selected in edit.
                    _roomRef = Singleton.CastleManager.GetMostAdvancedInConstructionRoomData();
                }
                break;
            case CantorPopupMode.BOOST:
                {
                    TitleLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_18"), true, false, false, false);
                    MessageLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_8"), true, false, false, false);

                    if (Singleton.CastleManager.GetSelectedRoomInEdit() != null)
                    {
                        // The room is resolved by name through the data manager's viewer, starting
                        // from the room selected in edit.
                        _roomRef = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(Singleton.CastleManager.GetSelectedRoomInEdit().GetRoomName());
                    }
                    else
                    {
                        // Without a selected room the popup hides straight after being shown, and
                        // _roomRef stays null.
                        GetComponent<BasePopup>().Hide();
                    }
                }
                break;
            case CantorPopupMode.IMMEDIATLY_FINISH_BUILDING:
            case CantorPopupMode.IMMEDIATLY_FINISH_PRODUCTION:
            case CantorPopupMode.IMMEDIATLY_FINISH_UPGRADE:
                {
                    TitleLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_19"), true, false, false, false);
                    MessageLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_9"), true, false, false, false);

                    if (Singleton.CastleManager.GetSelectedRoomInEdit() != null)
                    {
                        _roomRef = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(Singleton.CastleManager.GetSelectedRoomInEdit().GetRoomName());
                    }
                    else
                    {
                        GetComponent<BasePopup>().Hide();
                    }
                }
                break;
        }

        _popupMode = mode;

        // The cost icon follows the price's resource type; any other type keeps the current
        // sprite.
        switch (_pdb.ResourceTypeOfPrice)
        {
            case PriceBonusData.ResourceType.GOLD:
                Usefull.Sprite.ChangeSprite(CostIco, "gold");
                break;
            case PriceBonusData.ResourceType.MANA:
                Usefull.Sprite.ChangeSprite(CostIco, "mana");
                break;
            case PriceBonusData.ResourceType.RUBY:
                Usefull.Sprite.ChangeSprite(CostIco, "ruby");
                break;
        }

        CostLabel.SetTextAndUpdateControlWidth(_pdb.Price.ToString(), 10f, CostLabel.gameObject);
        // After the price label's width changes, the parent container realigns its children so the
        // icon and price stay laid out together.
        CostLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
    }


    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        // Buttons are matched by GameObject name; only BuyResources is handled.
        switch (button.name)
        {
            case "BuyResources":
                {
                    // The ShoppingMall decision gates every action; on success each branch posts
                    // its request before changing local state.
                    if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(_pdb))
                    {
                        switch (_popupMode)
                        {
                            case CantorPopupMode.EXCHANGE:
                                {
                                    Usefull.Request.PostExchangeResources(_pdb.Price, _pdb.ResourceTypeOfValue.ToString(), _pdb.Value);
                                }
                                break;
                            case CantorPopupMode.FREE_BUILDER:
                            case CantorPopupMode.IMMEDIATLY_FINISH_BUILDING:
                                {
                                    // The remaining time is read before
                                    // ImmediatelyCompleteRoomConstruction, so the request carries
                                    // the time that was still left.
                                    double remainingCostructionInMinutes = Singleton.CastleManager.GetRemainingRoomConstructionTime(_roomRef).TotalMinutes;
                                    Usefull.Request.PostFinishBuildingImmediately(_roomRef.Name, _pdb.Price, remainingCostructionInMinutes);
                                    Singleton.CastleManager.ImmediatelyCompleteRoomConstruction(_roomRef);
                                }
                                break;
                            case CantorPopupMode.BOOST:
                                {
                                    Usefull.Request.PostBoostProduction(_roomRef.Name, _pdb.Price);
                                    Singleton.CastleManager.BoostProduction(_roomRef);
                                }
                                break;
                            case CantorPopupMode.IMMEDIATLY_FINISH_PRODUCTION:
                                {
                                    // The production time is read before
                                    // ImmediatelyFinishProduction changes local state.
                                    double totalProductionTimeInMinutes = Singleton.ProjectileManager.GetTotalProductionTime();
                                    Usefull.Request.PostFinishAmmoProduction(_pdb.Price, totalProductionTimeInMinutes);
                                    Singleton.ProjectileManager.ImmediatelyFinishProduction();
                                }
                                break;
                            case CantorPopupMode.IMMEDIATLY_FINISH_UPGRADE:
                                {
                                    double remainingResearchTimeInMinutes = Singleton.ProjectileManager.GetResearchRemainingTime().TotalMinutes;
                                    Usefull.Request.PostFinishResearchProjectileImmediately(_pdb.Price, remainingResearchTimeInMinutes);
                                    Singleton.ProjectileManager.ImmediateFinishResearch();
                                }
                                break;
                        }
                        // The result is set before Hide, so HideInternal passes true to
                        // OnExchangeComplete.
                        _blWindowCloseResult = true;
                        this.GetComponent<BasePopup>().Hide();
                    }
                    else
                    {
                        // A refused purchase leaves the popup open; only EXCHANGE records a false
                        // result.
                        switch (_popupMode)
                        {
                            case CantorPopupMode.EXCHANGE:
                                _blWindowCloseResult = false;
                                break;
                        }
                    }
                }
                break;
        }
    }

    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);

        // Raised on every hide, including automatic and user closes, with the last stored result,
        // even when base.HideInternal returned early because the popup was already hidden.
        OnExchangeComplete(_blWindowCloseResult);
    }
}
