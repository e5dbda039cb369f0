/*
 * Drives the catapult workshop popup. ShowWindow casts its params to CatapultWorkshopPopupParams
 * and passes the room data to ShowWindowInternal. That method titles the window with the room's
 * level, hands the room name to the health, range and capacity upgrade buttons, and resets the
 * hint and production containers. While the production container is visible, each update keeps the
 * hard-cost label in step with a computed cost. The room reference stays in catapultRoomRef after
 * the window is shown.
 */
using UnityEngine;

public class CatapultWorkshopPopup : BasePopup
{
    /// <summary>
    /// Carries the workshop room into ShowWindow; fadeTime defaults to 0.2 seconds and goes to the
    /// base params.
    /// </summary>
    public class CatapultWorkshopPopupParams : PopupParams
    {
        public DataManager.CastleDataManager.CastleData.RoomData CatapultWorkshopRef;

        public CatapultWorkshopPopupParams(DataManager.CastleDataManager.CastleData.RoomData CatapultWorkshopReference, float fadeTime = 0.2f)
            : base(fadeTime)
        {
            CatapultWorkshopRef = CatapultWorkshopReference;
        }
    }

    public GameObject HintContainer;

    public GameObject ProductionContainer;

    public BaseButton healthButton;

    public BaseButton rangeButton;

    public BaseButton capacityButton;

    public TextFieldExtension timeToGo;

    public TextFieldExtension upgradeLabel;

    public tk2dSprite upgradedIco;

    public TextFieldExtension HardCostLabel;

    public DataManager.CastleDataManager.CastleData.RoomData catapultRoomRef;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        // Both values come from the same cast, so any other PopupParams subtype raises an
        // InvalidCastException here, after the base call has already run.
        ShowWindowInternal(((CatapultWorkshopPopupParams)showParams).CatapultWorkshopRef, ((CatapultWorkshopPopupParams)showParams).fFadingTime);
    }

    protected void ShowWindowInternal(DataManager.CastleDataManager.CastleData.RoomData catapultWorkshopRef, float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);
        catapultRoomRef = catapultWorkshopRef;
        // The title is the localized room name, then in parentheses the localized level text
        // followed by the level; for example, level 3 gives name + "(" + level text + "3)".
        popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>()
            .SetTextOnLabel(Singleton.TextManager.GetText("ROOM_CATAPULTWORKSHOP") + "(" + Singleton.TextManager.GetText("LEVELINFO") + catapultWorkshopRef.Level + ")", true, false, false, false);
        // All three upgrade buttons are bound to the same room name, so each acts on this
        // workshop.
        healthButton.GetComponent<CatapultUpgradeButton>().InitCatapultUpgradeButton(catapultWorkshopRef.Name);
        rangeButton.GetComponent<CatapultUpgradeButton>().InitCatapultUpgradeButton(catapultWorkshopRef.Name);
        capacityButton.GetComponent<CatapultUpgradeButton>().InitCatapultUpgradeButton(catapultWorkshopRef.Name);
        // The containers are reset after the buttons are bound, leaving the hint shown and
        // production hidden.
        PrepareWindow();
    }

    protected override void UpdateInternal()
    {
        base.UpdateInternal();
        // Runs only while the production container reports itself as shown; otherwise the label is
        // left untouched.
        if (ProductionContainer.GetComponent<BaseControlContainer>().IsShow())
        {
            int allRepairAndProductionHardCost = 0;
            // The label's current text is parsed back to an int and compared, so the label is
            // rewritten and realigned only when the value differs, not every frame. The label must
            // hold a plain integer for the parse to succeed.
            if (allRepairAndProductionHardCost != int.Parse(HardCostLabel.gameObject.GetComponent<TextMesh>().text))
            {
                // The width is refit with 10 units of padding, then the parent container realigns
                // its children to that width.
                HardCostLabel.SetTextAndUpdateControlWidth(allRepairAndProductionHardCost.ToString(), 10f, HardCostLabel.gameObject);
                HardCostLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
            }
        }
    }

    /// <summary>
    /// Order matters: production is initialised inactive, then each container fades over 0.2
    /// seconds. The sequence ends with the hint container shown and the production container
    /// hidden.
    /// </summary>
    public void PrepareWindow()
    {
        ProductionContainer.GetComponent<BaseControl>().InitControl(false);
        ProductionContainer.GetComponent<BaseControl>().Activate(false);
        HintContainer.GetComponent<BaseControl>().Hide(0.2f);
        ProductionContainer.GetComponent<BaseControl>().Show(0.2f);
        ProductionContainer.GetComponent<BaseControl>().Hide(0.2f);
        HintContainer.GetComponent<BaseControl>().Show(0.2f);
    }

    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);
    }

    /// <summary>
    /// Maps an upgrade type to its sprite name; RANGE maps to "CatapultStrength", and any unlisted
    /// value yields an empty string.
    /// </summary>
    private string GetSpriteNameFromUpgradeType(CatapultManager.CatapultUpgradeType type)
    {
        switch (type)
        {
            case CatapultManager.CatapultUpgradeType.CAPACITY:
                return "CatapultCapacity";
            case CatapultManager.CatapultUpgradeType.HEALTH:
                return "CatapultHealth";
            case CatapultManager.CatapultUpgradeType.RANGE:
                return "CatapultStrength";
            default:
                return string.Empty;
        }
    }

    private void HandleInstantFinish()
    {
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        switch (button.name)
        {
            case "InstantFinish":
                break;
        }
    }
}
