/*
 * A premium-currency button whose ButtonState decides what each setter displays and which cantor
 * popup ShowPopup opens. Awake looks up the price label and price sprite under PriceContainer by
 * child name, so those children must exist. Each setter only fills the display for the states it
 * handles and logs a warning for any other state. The PriceBonusData stored by a setter is what
 * ShowPopup passes on, so a setter that stores price data must run before ShowPopup.
 */
using UnityEngine;
public class PremiumButton : BaseButton
{
    public enum EPremiumButtonState
    {
        BOOST_PRODUCTION = 0,
        ALREADY_BOOSTED,
        FINISH_IMMEDIATLY_BUILDING_UPGRADE,
        FINISH_IMMEDIATLY_PRODUCTION
    }
    public EPremiumButtonState ButtonState;
    public GameObject PriceContainer;
    public TextFieldExtension ButtonLabel;

    private PriceBonusData _priceBonusData;
    private TextFieldExtension _priceTextLabel;
    private GameObject _priceSpriteObject;

    protected override void Awake()
    {
        base.Awake();
        // The child names must match exactly; a missing child makes the GetComponent call here
        // fail during Awake.
        this._priceTextLabel = PriceContainer.GetComponent<BaseControlContainer>().GetChildByName("premiumButtonTextLabel").GetComponent<TextFieldExtension>();
        this._priceSpriteObject = PriceContainer.GetComponent<BaseControlContainer>().GetChildByName("premiumButtonResourcesSprite");
    }

    /// <summary>
    /// Shows the finish label with the sprite but hides the price text. It leaves the stored price
    /// data unchanged.
    /// </summary>
    public void SetPremiumButton()
    {
        this._priceSpriteObject.GetComponent<BaseControl>().Activate(true);
        this.ButtonLabel.SetTextOnLabel(Singleton.TextManager.GetText("MAINBTNFINISH"), true, false, false, false);
        this._priceTextLabel.GetComponent<BaseControl>().Activate(false);
        this.PriceContainer.GetComponent<BaseControlContainer>().AlignControls(false);
    }

    public void SetPremiumButton(PriceBonusData pdb)
    {
        // The data is stored before the state check, so it is kept even when the state is not
        // BOOST_PRODUCTION.
        this._priceBonusData = pdb;
        switch (this.ButtonState)
        {
            case EPremiumButtonState.BOOST_PRODUCTION:
            {
                this._priceSpriteObject.GetComponent<BaseControl>().Activate(true);
                this.ButtonLabel.SetTextOnLabel(Singleton.TextManager.GetText("MAINBTNSPEED"), true, false, false, false);
                this._priceTextLabel.SetTextAndUpdateControlWidth(this._priceBonusData.Price.ToString(), 10, this._priceTextLabel.gameObject);
            }
            break;
            default:
            DebugUtils.LogWarning("Wrong premium button state!");
            break;
        }
        this.PriceContainer.GetComponent<BaseControlContainer>().AlignControls(false);
    }

    public void SetPremiumButton(float timeLeft, string uid)
    {
        // The price comes from the economy data using timeLeft and a multiplier. Production uses
        // the balance multiplier and building upgrades use 1. During the tutorial the price is
        // forced to 0.
        int immediateFinishPrice = 0;
        switch (this.ButtonState)
        {
        case EPremiumButtonState.FINISH_IMMEDIATLY_PRODUCTION:
            immediateFinishPrice = Singleton.DataViewer.EconomyData.GetImmediateFinishGemsConst(timeLeft, Singleton.DataManager.BalconomyManager.Viewer.GetProductionHardCostMultiplier());
            if(Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
			{
            	immediateFinishPrice = 0;
			}
			_priceBonusData = new PriceBonusData(immediateFinishPrice, uid, PriceBonusData.PBDType.PBD_IMMEDIATE_FINISH_PRODUCTION);
            break;
        case EPremiumButtonState.FINISH_IMMEDIATLY_BUILDING_UPGRADE:
            immediateFinishPrice = Singleton.DataViewer.EconomyData.GetImmediateFinishGemsConst(timeLeft, 1);
            if (Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
			{
            	immediateFinishPrice = 0;
			}
			_priceBonusData = new PriceBonusData(immediateFinishPrice, uid, PriceBonusData.PBDType.PBD_IMMEDIATE_FINISH_UPGRADE);
            break;
        default:
            DebugUtils.LogWarning("Wrong premium button state!");
            // Unlike the other setters, a wrong state returns here before the display or the
            // alignment is touched.
            return;
        }

		this._priceSpriteObject.GetComponent<BaseControl>().Activate(true);
		this.ButtonLabel.SetTextOnLabel(Singleton.TextManager.GetText("MAINBTNFINISH"), true, false, false, false);
		this._priceTextLabel.SetTextAndUpdateControlWidth(this._priceBonusData.Price.ToString(), 10, this._priceTextLabel.gameObject);
        this.PriceContainer.GetComponent<BaseControlContainer>().AlignControls(false);
    }

    /// <summary>
    /// Only ALREADY_BOOSTED is handled. It hides the price sprite and puts the remaining boost
    /// time, as seconds passed to the formatter, into the price label.
    /// </summary>
    public void SetTimeLeft(System.TimeSpan boostTimeLeft)
    {
        switch (this.ButtonState)
        {
            case EPremiumButtonState.ALREADY_BOOSTED:
            {
                this._priceSpriteObject.GetComponent<BaseControl>().Activate(false);
                this.ButtonLabel.SetTextOnLabel(Singleton.TextManager.GetText("MAINBTNBOOSTED"), true, false, false, false);
                this._priceTextLabel.SetTextOnLabel(Usefull.Time.GetFormattedTimeWith2SignificantUnitsForDisplay((float)boostTimeLeft.TotalSeconds), true, false, false, false);
            }
            break;
            default:
            DebugUtils.LogWarning("Wrong premium button state!");
            break;
        }
        this.PriceContainer.GetComponent<BaseControlContainer>().AlignControls(false);
    }

    /// <summary>
    /// Each boost or finish state opens the cantor popup in its matching mode with the stored price
    /// data. ALREADY_BOOSTED opens nothing.
    /// </summary>
    public void ShowPopup()
    {
        switch (this.ButtonState)
        {
            case EPremiumButtonState.BOOST_PRODUCTION:
            {
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CANTOR_POPUP, new CantorPopup.CantorPopupParams(CantorPopup.CantorPopupMode.BOOST, this._priceBonusData, 0.2f), false);
            }
            break;
            case EPremiumButtonState.FINISH_IMMEDIATLY_BUILDING_UPGRADE:
            {
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CANTOR_POPUP, new CantorPopup.CantorPopupParams(CantorPopup.CantorPopupMode.IMMEDIATLY_FINISH_BUILDING, this._priceBonusData, 0.2f), false);
            }
            break;
            case EPremiumButtonState.FINISH_IMMEDIATLY_PRODUCTION:
            {
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CANTOR_POPUP, new CantorPopup.CantorPopupParams(CantorPopup.CantorPopupMode.IMMEDIATLY_FINISH_PRODUCTION, this._priceBonusData, 0.2f), false);
            }
            break;
            default:
            break;
        }
    }
}
