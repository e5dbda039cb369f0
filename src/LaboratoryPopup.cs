/*
 * Shows the laboratory window for one castle room. It lists the projectiles that can be researched
 * at that room's level, grays out the ones that can't be started, and switches between a hint
 * panel and a panel that describes the research in progress. ShowWindow stores the room, builds
 * the controls and the mana and gem labels, then subscribes to research and resource events so
 * those two refresh steps rerun while the window is open. HideInternal removes the subscriptions.
 * While research runs, the per-frame update keeps the countdown and the gem price for finishing it
 * current, and the InstantFinish button passes that same price to the currency popup.
 */
using System.Collections.Generic;
using UnityEngine;
using static DataManager.CastleDataManager;
using static DataManager.BalconomyDataManager;

using AmmoRes = DataManager.CastleDataManager.CastleData.AmmoResearchData;

public class LaboratoryPopup : BasePopup
{
    public GameObject ResearchContainer;
    public GameObject ProductionContainer;
    public GameObject HintContainer;
    public GameObject ProductionProjectilesLayoutDesc;
    public TextFieldExtension timeToGo;
    public TextFieldExtension upgradeLabel;
    public tk2dSprite upgradedIco;
    public TextFieldExtension HardCostLabel;
    public GameObject ManaContainer;
    public GameObject GemsContainer;

    /// <summary>
    /// The room's Level selects the research list and appears in the title. It is set on every
    /// show, before PrepareWindowObjects reads it.
    /// </summary>
    public CastleData.RoomData laboratoryRoomRef;

    /// <summary>
    /// Holds one control per projectile slot, created by the layout component in Awake.
    /// PrepareWindowObjects indexes it by position in the research list, so it needs at least as
    /// many entries as that list has.
    /// </summary>
    GameObject[] ProjectileProductionControlTab;

    protected override void Awake()
    {
        base.Awake();
        // Passing the array by ref lets the layout component create and assign it here.
        ProductionProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().InstantiateProjectileControls(ref ProjectileProductionControlTab);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void UpdateInternal()
    {
        base.UpdateInternal();
        // The countdown work runs only while some research is active and the research panel is
        // visible, so an idle or hidden panel costs nothing per frame.
        if (Singleton.ProjectileManager.IsSomethingResearchingNow() 
            && ResearchContainer.GetComponent<BaseControlContainer>().IsShow())
        {
            float fTime =   (float) Singleton.ProjectileManager.GetResearchRemainingTime().TotalSeconds;
            timeToGo.SetTextOnLabel(Usefull.Time.GetTimeToShowFromSeconds(fTime), true, false, false,false);
            // Gem price for finishing now, derived from the remaining seconds with a multiplier of
            // 1. The InstantFinish click makes the same call, so the shown price matches the price
            // offered.
            int iHardTimeToBuy = Singleton.DataViewer.EconomyData.GetImmediateFinishGemsConst(fTime, 1f);
            // The label is compared with the number it already shows. It is rewritten and its
            // container realigned only when the price changes, because a new price text can change
            // the label width.
            if (iHardTimeToBuy != int.Parse(HardCostLabel.gameObject.GetComponent<TextMesh>().text))
            {
                HardCostLabel.SetTextAndUpdateControlWidth(iHardTimeToBuy.ToString(), 10f, HardCostLabel.gameObject);
                HardCostLabel.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
            }
        }
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        // Expects LaboratoryPopupParams. With any other params type, the as-cast yields null.
        ShowWindowInternal((showParams as LaboratoryPopupParams).LaboratoryRoomRef,
                           (showParams as LaboratoryPopupParams).fFadingTime);
    }
    protected void ShowWindowInternal(CastleData.RoomData laboratoryRef, float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);
        // Stored before PrepareWindowObjects, which reads its Level.
        laboratoryRoomRef = laboratoryRef;

        // The title is the localized room name followed by the localized level text and the room
        // level in parentheses.
        popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>()
                        .SetTextOnLabel(Singleton.TextManager.GetText("ROOM_LABORATORY") +"(" + Singleton.TextManager.GetText("LEVELINFO") + laboratoryRef.Level + ")", true, false, false, false);

        PrepareWindowObjects();
        RefreshResourceLabels();

        // Removing the handlers before adding them keeps one subscription each when the window is
        // shown again without a hide in between, so each event refreshes the window only once.
        Singleton.ProjectileManager.OnAmmoResearchEvent -= OnAmmoResearchEvent;
        Singleton.ProjectileManager.OnAmmoResearchEvent += OnAmmoResearchEvent;
        Singleton.ResourceManager.OnResourceCountChanged -= OnResourceCountChanged;
        Singleton.ResourceManager.OnResourceCountChanged += OnResourceCountChanged;

    }
    protected override void HideInternal(float fadingTime) 
    {
        base.HideInternal(fadingTime);
        // Unsubscribing is skipped when the Singleton is no longer valid, since its managers can't
        // be reached then.
        if (Singleton.IsValid)
        {
            Singleton.ProjectileManager.OnAmmoResearchEvent -= OnAmmoResearchEvent;
            Singleton.ResourceManager.OnResourceCountChanged -= OnResourceCountChanged;
        }
    }

    void RefreshResourceLabels()
    {
        // Mana is shown with its storage capacity, while gems pass 0 as capacity.
        ManaContainer.GetComponent<ResourceControl>()
                            .SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA), 
                            Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.MANA), false);
        GemsContainer.GetComponent<ResourceControl>()
                            .SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY), 0, false);
        // Realigned after both labels are set, because their widths may have changed.
        GemsContainer.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
    }

    public void PrepareWindowObjects()
    {
        // The list order matches the control order in ProjectileProductionControlTab.
        List<ProjectileManager.ProjectileProducibility> projectileList = Singleton.ProjectileManager.GetResearchListForLabLevel(laboratoryRoomRef.Level);
        
        for (int i=0; i<projectileList.Count; i++)
        {
            ProjectileProductionControlTab[i].GetComponent<ProjectileControl>().SetProjectileData(projectileList[i].projectileData);

            ProjectileLevel projectileLevel_BAL = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileMaxLevelData(Singleton.ProjectileManager.GetRawProjectileID(projectileList[i].projectileData.ID));
            // A projectile is grayed out if it isn't producible, if its level has already reached
            // the max level in the balance data, or if any research is running. For example, with
            // max level 5 and current level 5, the projectile is grayed.
            if (!projectileList[i].Productibility || projectileLevel_BAL.level <= projectileList[i].projectileData.Level
                || Singleton.ProjectileManager.IsSomethingResearchingNow())
            {
                ProjectileProductionControlTab[i].GetComponent<BaseControl>().SetGrayedOut(true);
                // Grayed controls are still enabled, so they stay interactive in their grayed
                // look.
                ProjectileProductionControlTab[i].GetComponent<BaseControl>().Enable(true);
            }
            else
            {
                ProjectileProductionControlTab[i].GetComponent<BaseControl>().SetGrayedOut(false);
            }
        }

        #region OBAVI RESEARCH
        if(Singleton.ProjectileManager.IsSomethingResearchingNow())
        {
            // The research panel is initialized and deactivated before its label and icon are
            // filled, then faded in below.
            ResearchContainer.GetComponent<BaseControl>().InitControl(false);
            ResearchContainer.GetComponent<BaseControl>().Activate(false);
            AmmoRes ammoRes = Singleton.DataManager.CastleManager.Viewer.GetResearchData();
            upgradeLabel.SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetProjectileName(Singleton.ProjectileManager.GetRawProjectileID(ammoRes.projectileId)) + 
                                        " (Level " + ammoRes.projectileLevel +")", true, false,false,false);
            // This projectile data object is built only to get the sprite id for the researched
            // projectile, using a count of 1 and the current user's id.
            ProjectileManager.BaseProjectileData bpd = new ProjectileManager.BaseProjectileData(ammoRes.projectileId, 1, ammoRes.projectileLevel, Singleton.DataManager.Credentials.Id);
            upgradedIco.SetSprite(bpd.SpriteId);

            // The hint panel and research panel cross-fade over 0.2 seconds. The else branch
            // reverses the pair when nothing is researching.
            HintContainer.GetComponent<BaseControl>().Hide(0.2f);
            ResearchContainer.GetComponent<BaseControl>().Show(0.2f);                
        }
        else
        {
            ResearchContainer.GetComponent<BaseControl>().Hide(0.2f);
            HintContainer.GetComponent<BaseControl>().Show(0.2f);           
        }
        #endregion
    }

    /// <summary>
    /// Raised by the projectile manager on research changes. It rebuilds the list and panels so a
    /// started or finished research shows at once.
    /// </summary>
    void OnAmmoResearchEvent()
    {
        PrepareWindowObjects();
    }
    void OnResourceCountChanged()
    {
        RefreshResourceLabels();
    }

    void HandleInstantFinish()
    {
        Singleton.ProjectileManager.ImmediateFinishResearch();
    }

    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        switch (button.name)
        {
            case "InstantFinish":
                // The price is recomputed at click time from the remaining seconds, not read from
                // the label.
                int cantorPrice = Singleton.DataViewer.EconomyData.GetImmediateFinishGemsConst((float)Singleton.ProjectileManager.GetResearchRemainingTime().TotalSeconds, 1f);
                // The key joins the projectile id and level. For example, id 7 at level 2 gives
                // "7_level2".
                PriceBonusData priceBonus = new PriceBonusData(cantorPrice, Singleton.DataManager.CastleManager.Viewer.GetResearchData().projectileId + "_level" + Singleton.DataManager.CastleManager.Viewer.GetResearchData().projectileLevel, PriceBonusData.PBDType.PBD_IMMEDIATE_FINISH_RESEARCH);
                // This case only opens the currency popup in finish-upgrade mode with the price
                // data. It does not finish the research here.
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CANTOR_POPUP, new CantorPopup.CantorPopupParams(CantorPopup.CantorPopupMode.IMMEDIATLY_FINISH_UPGRADE, priceBonus, 0.2f), false);
                break;
            default:
                break;
        }
    }

    public class LaboratoryPopupParams : PopupParams
    {
        public CastleData.RoomData LaboratoryRoomRef;
        /// <summary>
        /// The fade time defaults to 0.2 seconds when not given.
        /// </summary>
        public LaboratoryPopupParams(CastleData.RoomData laboratoryRoomReference, float fadeTime = 0.2f)
            : base(fadeTime)
        {
            LaboratoryRoomRef = laboratoryRoomReference;
        }
    }
}
