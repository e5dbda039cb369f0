/*
 * Implements one projectile button whose look and reactions depend on ControlMode, covering the
 * production queue and selection, ammo storage, the battle ammo bar, the laboratory, the profile
 * and the map screens. SetProjectileData stores the projectile and runs InitControl. InitControl
 * fills the labels, the price colour and the cost icon, then PrepareProjectileControlForMode
 * switches child widgets on or off for the mode. ShowInternal and HideInternal attach and detach
 * the handlers for the destroy and info child buttons and for the resource-count event. Update
 * keeps the queue progress bar and the battle cooldown curtain in step with the data every frame,
 * while clicks and presses, greyed out or not, raise production events, change ammo or open
 * popups.
 */
using System.Linq;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/*!
    Projectile control handling is based on 6 mode setting:
    PRODUCTION_QUEUE,           - Used in the queue working as a visible container of projectile that are being produced. It shows remaining time for the step and allows to destroy remainder of the queued projectiles.
    PRODUCTION_SELECTION,       - Used in the selections control group showing all projectiles that are available in current Armory level. It allows to add projectile to the queue. Pressing still active causes acceleration off adding.
    AMMO_STORAGE,               - Used in the storage control group, showing projectiles already created as a current amount of ammo at player disposal. Amount indicates the current amount off projectile left in storage.
    BATTLE_SCENE_PROJECTILE_BUTTON, - The same as AMMO_STORAGE but to be used on game scene.
    LABORATORY_SELECTION,       - Used in the laboratory control group showing all avaliable projectiles from current level of Armory (the one that player can already unlock or improve). Pressing on the button opens upgrade window for unlocking or upgrading projectile.
    PROFILE_POPUP,             - used in the profile section
    MAP_AND_SCOUT              - used in the proper sections with the blurred button look
*/

public class ProjectileControl : BaseButton
{
    public enum ProjectileControlMode
    {
        PRODUCTION_QUEUE,           // Used in the queue working as a visible container of projectile that are being produced. It shows remaining time for the step and allows to destroy remainder of the queued projectiles.
        PRODUCTION_SELECTION,       // Used in the selections control group showing all projectiles that are available in current Armory level. It allows to add projectile to the queue. Pressing still active causes acceleration off adding.
        AMMO_STORAGE,               // Used in the storage control group, showing projectiles already created as a current amount of ammo at player disposal. Amount indicates the current amount off projectile left in storage.
        BATTLE_SCENE_PROJECTILE_BUTTON, // The same as AMMO_STORAGE but on game scene.
        LABORATORY_SELECTION,       // Used in the laboratory control group showing all avaliable projectiles from current level of Armory (the one that player can already unlock or improve). Pressing on the button opens upgrade window for unlocking or upgrading projectile.
        PROFILE_POPUP,              // used in the profile section
        MAP_AND_SCOUT               // used in the other popups with blurred effect used in the proper section - map and scout
    }

    public GameObject DestroyProjectileButton;
    public GameObject InfoButton;

    /// <summary>
    /// Read by InitControl and by every input handler, so it must be set before SetProjectileData.
    /// ProjectileControlLayoutDesc assigns it right after creating the control.
    /// </summary>
    public ProjectileControlMode ControlMode= ProjectileControlMode.PRODUCTION_SELECTION;

	public GameObject BottomBannerContainer;
	
    public GameObject ProjectileSprite;
    public GameObject ProjectileAmountTextLabel;
    public GameObject ProjectileLevelTextLabel;
    public GameObject ProjectileResourcePriceTextLabel;
    public GameObject ProjectileResourcePriceSprite;

    public GameObject ProgressBarControl;
    public GameObject ProjectileCooldownCurtain;

    /// <summary>
    /// Holding the add or destroy button repeats its action. The first repeat comes
    /// PressActionSpeedUpDelay seconds after the press, and later repeats come every
    /// PressActionBetweenTicksTime seconds.
    /// </summary>
    public float PressActionSpeedUpDelay = 1.0f;
    public float PressActionBetweenTicksTime = 0.1f;

    private ProjectileManager.BaseProjectileData _projectileData;

    /// <summary>
    /// Countdown shared by both hold handlers, the selection add and the destroy button. It is
    /// reset on each PRESS and after each repeat.
    /// </summary>
    private float _pressActionDelay;


   protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();

        // Until SetProjectileData runs, the control only does its base update.
        if(_projectileData == null)
        {
            return;
        }

        if(ControlMode == ProjectileControlMode.PRODUCTION_QUEUE)
        {
            if (_projectileData.ProductionTimeLeftInSeconds > 0.0f)
            {
                // The bar is refreshed only while something has switched it on through
                // EnableProductionProgressBar. Once the remaining time reaches zero it is switched
                // off here.
                if (this.ProgressBarControl.GetComponent<BaseControl>().IsActive())
                {
                    this.ProgressBarControl.GetComponent<ProgressBarControl>().SetRemainingTime(System.TimeSpan.FromSeconds(_projectileData.ProductionTimeLeftInSeconds), _projectileData.GetProductionTime());
                }
            }
            else
            {
                this.ProgressBarControl.GetComponent<BaseControl>().Activate(false);
            }
        }

        if(ControlMode == ProjectileControlMode.BATTLE_SCENE_PROJECTILE_BUTTON)
        {

            if (_projectileData.CooldownTimeLeft > 0.0f)
            {
                ProjectileCooldownCurtain.GetComponent<BaseGraphicControl>().Activate(true);

                // The button stays greyed out for the whole cooldown, so clicks during it reach
                // GreyedOutClickActionInternal instead of ClickActionInternal.
                SetGrayedOut(true);
                // The curtain keeps a width of 200 while its height follows the remaining share of
                // the cooldown. With 1.5 of 3 seconds left, Lerp gets 0.5 and the height is 101.
                // Mathf.Lerp clamps the ratio, so the height stays between 0 and 202.
                ProjectileCooldownCurtain.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(200.0f, Mathf.Lerp(0.0f, 202f, _projectileData.CooldownTimeLeft / _projectileData.CooldownTimeValue));
            }
            else
            {
                SetGrayedOut(false);
                ProjectileCooldownCurtain.GetComponent<BaseGraphicControl>().Activate(false);
            }
        }

    }



    protected override void ShowInternal( float fadingTime )
    {
        base.ShowInternal( fadingTime );

        // Removing the handler before adding it keeps it from being attached twice when the
        // control is shown more than once.
        DestroyProjectileButton.GetComponent<GUIWidgetInput>().onPress -= OnControlButtonPress;
        DestroyProjectileButton.GetComponent<GUIWidgetInput>().onPress += OnControlButtonPress;

        InfoButton.GetComponent<GUIWidgetInput>().onClick -= OnControlButtonClick;
        InfoButton.GetComponent<GUIWidgetInput>().onClick += OnControlButtonClick;

        if ((ControlMode == ProjectileControlMode.PRODUCTION_SELECTION) || (ControlMode == ProjectileControlMode.LABORATORY_SELECTION))
        {
            // Only the two selection modes show a price, so only they follow resource changes to
            // recolour it.
            Singleton.ResourceManager.OnResourceCountChanged += OnResourceCountChanged;
        }
    }

    private void OnResourceCountChanged()
    {
        // A greyed-out control keeps whatever price colour it already had.
        if (this.IsGrayedOut() == true)
        {
            return;
        }

        var actualProjectileLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(Singleton.ProjectileManager.GetRawProjectileID(_projectileData.ID), _projectileData.Level);
        var nextProjectileLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(Singleton.ProjectileManager.GetRawProjectileID(_projectileData.ID), _projectileData.Level + 1);
       
        // Laboratory mode prices the next level's research. When there is no next-level data, it
        // falls back to the current level's research cost.
        if (ControlMode == ProjectileControlMode.LABORATORY_SELECTION)
        {
            if (nextProjectileLevelData != null)
            {
                // White means the player's mana covers the price and red means it does not. For
                // example, a research cost of 500 with 450 mana turns the label red.
                if (nextProjectileLevelData.researchCost <= Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA))
                {
                    ProjectileResourcePriceTextLabel.GetComponent<BaseGraphicControl>().SetColor(Color.white, true);
                }
                else
                {
                    ProjectileResourcePriceTextLabel.GetComponent<BaseGraphicControl>().SetColor(Color.red, true);
                }
            }
            else
            {
                if (actualProjectileLevelData.researchCost <= Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA))
                {
                    ProjectileResourcePriceTextLabel.GetComponent<BaseGraphicControl>().SetColor(Color.white, true);
                }
                else
                {
                    ProjectileResourcePriceTextLabel.GetComponent<BaseGraphicControl>().SetColor(Color.red, true);
                }
            }
        }
        else if (ControlMode == ProjectileControlMode.PRODUCTION_SELECTION)
        {
            // Production selection compares the current level's costValue with mana.
            if (actualProjectileLevelData.costValue <= Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA))
            {
                ProjectileResourcePriceTextLabel.GetComponent<BaseGraphicControl>().SetColor(Color.white, true);
            }
            else
            {
                ProjectileResourcePriceTextLabel.GetComponent<BaseGraphicControl>().SetColor(Color.red, true);
            }
        }
        
    }

    protected override void HideInternal( float fadingTime )
    {
        base.HideInternal( fadingTime );

        // Detaches everything ShowInternal attached, so a hidden control reacts neither to input
        // nor to resource changes.
        DestroyProjectileButton.GetComponent<GUIWidgetInput>().onPress -= OnControlButtonPress;
        InfoButton.GetComponent<GUIWidgetInput>().onClick -= OnControlButtonClick;

        Singleton.ResourceManager.OnResourceCountChanged -= OnResourceCountChanged;
    }

    public override void InitControl(bool bInitState = false)
    {
        base.InitControl(bInitState);

        // With no projectile data the control gets only base initialisation.
        // ProjectileControlLayoutDesc relies on this when it calls InitControl(false) before any
        // data is set.
        if (_projectileData != null)
        {
            ProjectileAmountTextLabel.GetComponent<TextFieldExtension>().SetNumber(_projectileData.Amount, 100000000);

            ProjectileLevelTextLabel.GetComponent<TextFieldExtension>().SetNumber(_projectileData.Level, 100000000);

            Usefull.Sprite.ChangeSprite(ProjectileSprite, _projectileData.SpriteId);

            // Level data is looked up by the raw projectile ID. A null next level is treated as
            // the projectile having no further level, and the current level's cost is shown
            // instead.
            var actualProjectileLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(Singleton.ProjectileManager.GetRawProjectileID(_projectileData.ID), _projectileData.Level);
            var nextProjectileLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(Singleton.ProjectileManager.GetRawProjectileID(_projectileData.ID), _projectileData.Level + 1);
            var projectileData = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDefinition(Singleton.ProjectileManager.GetRawProjectileID(_projectileData.ID));

            if (actualProjectileLevelData != null)
            {
                if (ControlMode == ProjectileControlMode.LABORATORY_SELECTION)
                {
                    if (nextProjectileLevelData != null)
                    {
                        // The colour is set just before the number, and both use the same
                        // next-or-current choice, so the value and its colour match.
                        OnResourceCountChanged();
                        ProjectileResourcePriceTextLabel.GetComponent<TextFieldExtension>().SetNumber(nextProjectileLevelData.researchCost, 100000000);
                        
                    }
                    else
                    {
                        OnResourceCountChanged();
                        ProjectileResourcePriceTextLabel.GetComponent<TextFieldExtension>().SetNumber(actualProjectileLevelData.researchCost, 100000000);
                    }
                }
                else if (ControlMode == ProjectileControlMode.PRODUCTION_SELECTION)
                {
                    OnResourceCountChanged();
                    ProjectileResourcePriceTextLabel.GetComponent<TextFieldExtension>().SetNumber(actualProjectileLevelData.costValue, 100000000);
                }
            }

            if (projectileData != null)
            {
                // Only these two categories change the icon. Any other costCategoryId leaves the
                // previous sprite in place.
                switch (projectileData.costCategoryId)
                {
                    case "resourceMana":
                        Usefull.Sprite.ChangeSprite(ProjectileResourcePriceSprite, "mana");
                    break;
                    case "resourceGold":
                        Usefull.Sprite.ChangeSprite(ProjectileResourcePriceSprite, "gold");
                    break;
                }
            }

            (ProjectileResourcePriceTextLabel.transform.parent.GetComponent<BaseControlContainer>() as BaseControlContainer).AlignControls();

            //CheckControlMode section
            PrepareProjectileControlForMode();
        }
    }

    public override void SetGrayedOut(bool bGrayOut)
    {
        base.SetGrayedOut(bGrayOut);

        // Keeps the info button from being drawn greyed out along with the rest of the control.
        InfoButton.GetComponent<BaseControl>().SetGrayedOut(false);
    }

    private void PrepareProjectileControlForMode()
    {
        // The info button and the progress bar start hidden in every mode. Only
        // PRODUCTION_SELECTION turns the info button back on, and the progress bar is left to
        // EnableProductionProgressBar and Update.
        InfoButton.GetComponent<BaseControl>().Activate(false);

        // The level badge (the label's parent) appears only from level 2 upward, so a level 1
        // projectile shows none.
        if(_projectileData.Level > 1)
        {
            ProjectileLevelTextLabel.transform.parent.GetComponent<BaseControl>().Activate(true);
        }
        else
        {
            ProjectileLevelTextLabel.transform.parent.GetComponent<BaseControl>().Activate(false);
        }

        this.ProgressBarControl.GetComponent<BaseControl>().Activate(false);

        // Each case sets only the widgets it handles. A widget a case does not touch, such as the
        // bottom banner in either selection mode, keeps whatever state it had before.
        switch(ControlMode)
        {
            case ProjectileControlMode.PRODUCTION_QUEUE:
                {
                    // The queue shows a destroy button and the queued amount, but no price.
                    DestroyProjectileButton.GetComponent<BaseControl>().Activate(true);
					BottomBannerContainer.GetComponent<BaseControl>().Activate(true);

					ProjectileResourcePriceTextLabel.GetComponent<BaseControl>().Activate(false);
                    ProjectileResourcePriceSprite.GetComponent<BaseControl>().Activate(false);

                    ProjectileAmountTextLabel.GetComponent<BaseControl>().Activate(true);

                    ProjectileCooldownCurtain.GetComponent<BaseControl>().Activate(false);
                }
                break;
            case ProjectileControlMode.PRODUCTION_SELECTION:
                {
                    ProjectileResourcePriceTextLabel.GetComponent<BaseControl>().Activate(true);
                    InfoButton.GetComponent<BaseControl>().Activate(true);

                    DestroyProjectileButton.GetComponent<BaseControl>().Activate(false);
                    ProjectileAmountTextLabel.GetComponent<BaseControl>().Activate(false);

                    ProjectileCooldownCurtain.GetComponent<BaseControl>().Activate(false);
                }
                break;
            case ProjectileControlMode.LABORATORY_SELECTION:
                {
                    ProjectileResourcePriceTextLabel.GetComponent<BaseControl>().Activate(true);
                    InfoButton.GetComponent<BaseControl>().Activate(false);

                    DestroyProjectileButton.GetComponent<BaseControl>().Activate(false);
                    ProjectileAmountTextLabel.GetComponent<BaseControl>().Activate(false);

                    ProjectileCooldownCurtain.GetComponent<BaseControl>().Activate(false);
                }
                break;
            case ProjectileControlMode.MAP_AND_SCOUT:
                {
					BottomBannerContainer.GetComponent<BaseControl>().Activate(true);
					DestroyProjectileButton.GetComponent<BaseControl>().Activate(false);
                    ProjectileAmountTextLabel.GetComponent<BaseControl>().Activate(true);

                    ProjectileResourcePriceTextLabel.GetComponent<BaseControl>().Activate(false);
                    ProjectileResourcePriceSprite.GetComponent<BaseControl>().Activate(false);

                    ProjectileCooldownCurtain.GetComponent<BaseControl>().Activate(false);
                }
                break;
            case ProjectileControlMode.BATTLE_SCENE_PROJECTILE_BUTTON:
                {
                    BottomBannerContainer.GetComponent<BaseControl>().Activate(true);
                    DestroyProjectileButton.GetComponent<BaseControl>().Activate(false);
                    ProjectileAmountTextLabel.GetComponent<BaseControl>().Activate(true);

                    ProjectileResourcePriceTextLabel.GetComponent<BaseControl>().Activate(false);
                    ProjectileResourcePriceSprite.GetComponent<BaseControl>().Activate(false);

                    // The curtain is shown here for the battle mode. Update then resizes it, or
                    // hides it again when no cooldown is running.
                    ProjectileCooldownCurtain.GetComponent<BaseControl>().Activate(true);
                          
                }
                break;
            case ProjectileControlMode.AMMO_STORAGE:
                {
					BottomBannerContainer.GetComponent<BaseControl>().Activate(true);
					// Storage is the only mode besides the queue with a destroy button. Pressing
					// it there removes the projectile from storage rather than from the queue.
					DestroyProjectileButton.GetComponent<BaseControl>().Activate(true);
                    ProjectileAmountTextLabel.GetComponent<BaseControl>().Activate(true);

                    ProjectileResourcePriceTextLabel.GetComponent<BaseControl>().Activate(false);
                    ProjectileResourcePriceSprite.GetComponent<BaseControl>().Activate(false);

                    ProjectileCooldownCurtain.GetComponent<BaseControl>().Activate(false);
                }
                break;
            case ProjectileControlMode.PROFILE_POPUP:
                {
					// The profile popup hides every optional widget. Only the sprite and, above
					// level 1, the level badge remain.
					BottomBannerContainer.GetComponent<BaseControl>().Activate(false);

					DestroyProjectileButton.GetComponent<BaseControl>().Activate(false);
                    ProjectileAmountTextLabel.GetComponent<BaseControl>().Activate(false);

                    ProjectileResourcePriceTextLabel.GetComponent<BaseControl>().Activate(false);
                    ProjectileResourcePriceSprite.GetComponent<BaseControl>().Activate(false);

                    ProjectileCooldownCurtain.GetComponent<BaseControl>().Activate(false);
                }
                break;
            }

    }

    public void SetProjectileData(ProjectileManager.BaseProjectileData ProjectileData)
    {
        // Setting new data reruns the full initialisation with true, so the labels, the price and
        // the mode layout all follow the latest projectile.
        _projectileData = ProjectileData;

        InitControl(true);
    }

    public ProjectileManager.BaseProjectileData GetProjectileData()
    {
        return _projectileData;
    }

    public void EnableProductionProgressBar(bool bEnable)
    {
        // Update refreshes the bar only while it is on, and turns it off itself when production
        // time runs out.
        this.ProgressBarControl.GetComponent<BaseControl>().Activate(bEnable);
    }

    protected override void ClickActionInternal()
    {
        base.ClickActionInternal();

        switch(ControlMode)
        {
            case ProjectileControlMode.BATTLE_SCENE_PROJECTILE_BUTTON:
                {
                    // Selecting a battle button switches the catapult to this ammo type, using its
                    // raw ID.
                    Singleton.CatapultManager.ChangeCurrentlyUsedAmmoType(Singleton.ProjectileManager.GetRawProjectileID(_projectileData.ID));

                    SoundManager.PlaySFX("fxGuiBattleAmmoSelect", true);
                }
                break;
            case ProjectileControlMode.LABORATORY_SELECTION:
                {
                    // An upgrade popup opens only if none exists or the existing one is neither
                    // showing nor opening, so repeated clicks do not stack popups. The sound plays
                    // either way.
                    if(Singleton.GuiManager.Popups.UpgradePopup == null || (Singleton.GuiManager.Popups.UpgradePopup != null && Singleton.GuiManager.Popups.UpgradePopup.IsShowOrShowInProgress() == false))
                    {
                        Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.UPGRADE_POPUP, new UpgradePopup.UpgradePopupParams(null, _projectileData));
                    }
                    
                    SoundManager.PlaySFX("fxGuiAmmoAdd");
                }
                break;
        }
    }

    protected override void PressActionInternal(GUIWidgetInput.PressDesc pressDesc)
    {
        // Only PRODUCTION_SELECTION reacts to presses here, using the hold-to-repeat pattern to
        // add to the queue.
        if(ControlMode == ProjectileControlMode.PRODUCTION_SELECTION)
        {
            switch (pressDesc.pressState)
            {
                case GUIWidgetInput.PressDesc.PressState.PRESS:
                    {
                        // The first add happens on PRESS and the rest repeat. With the default 1.0
                        // and 0.1 values, holding for 1.35 seconds adds at about 0, 1.0, 1.1, 1.2
                        // and 1.3 seconds, five in all. The exact times depend on frame length.
                        Singleton.SiEventManager.RaiseSiEvent(new ProjectileManager.ProjectileProductionEvent(_projectileData, ProjectileManager.ProjectileProductionEvent.EventType.PROJECTILE_ADDED_TO_QUEUE));

                        SoundManager.PlaySFX("fxGuiAmmoAdd");
                        
                        _pressActionDelay = PressActionSpeedUpDelay;
                    }
                    break;
                case GUIWidgetInput.PressDesc.PressState.STILL_PRESSED:
                    {
                        // Any time left below zero is dropped when the delay is reset, so after a
                        // long frame the repeats come later instead of catching up.
                        _pressActionDelay -= Singleton.TimeMachine.deltaTimeReal;

                        if(_pressActionDelay <= 0.0f)
                        {
                            Singleton.SiEventManager.RaiseSiEvent(new ProjectileManager.ProjectileProductionEvent(_projectileData, ProjectileManager.ProjectileProductionEvent.EventType.PROJECTILE_ADDED_TO_QUEUE));

                            SoundManager.PlaySFX("fxGuiAmmoAdd");

                            _pressActionDelay = PressActionBetweenTicksTime;
                        }
                    }

                    break;
                case GUIWidgetInput.PressDesc.PressState.RELEASE:
                    break;
            }
        }
    }

    protected override void GreyedOutPressActionInternal(GUIWidgetInput.PressDesc pressDesc)
    {
        base.GreyedOutPressActionInternal(pressDesc);

        if(ControlMode == ProjectileControlMode.PRODUCTION_SELECTION)
        {
            switch (pressDesc.pressState)
            {
                case GUIWidgetInput.PressDesc.PressState.PRESS:
                    {
                        // A greyed-out selection button explains itself on press. Free capacity is
                        // total capacity minus ammo in storage and in production. For example, 100
                        // - (60 + 30) = 10, so a projectile needing 15 shows
                        // SIMPLE_MESSAGE_TEXT_7.
                        if(_projectileData.SpaceRequirement > Singleton.DataManager.CastleManager.Viewer.GetTotalAmmoCapacity() - (Singleton.DataManager.CastleManager.Viewer.GetAmmoCapacityInStorage() + Singleton.DataManager.CastleManager.Viewer.GetAmmoCapacityInProduction()))
                        {
                            Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_7"), Color.red, true);
                        }
                        else
                        {
                            // Otherwise the block is put down to the armory level. The message
                            // shows the armory room's full name and the projectile's
                            // armoryLevelRequirement.
                            Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetTextParametrized("UPGRADE_ROOM_REQUIREMENT", Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName("armory"), Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDefinition(_projectileData.ID).armoryLevelRequirement.ToString()), Color.red, true);
                        }
                    }
                    break;
                case GUIWidgetInput.PressDesc.PressState.STILL_PRESSED:
                    break;
                case GUIWidgetInput.PressDesc.PressState.RELEASE:
                    break;
            }
        }
    }

    protected override void GreyedOutClickActionInternal()
    {
        base.GreyedOutClickActionInternal();

        switch (ControlMode)
        {
            case ProjectileControlMode.BATTLE_SCENE_PROJECTILE_BUTTON:
                {
                    // Any greyed-out battle button click only shows SIMPLE_MESSAGE_TEXT_6.
                    Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_6"), Color.red, true);
                }
                break;
            case ProjectileControlMode.LABORATORY_SELECTION:
                {
                    if (Singleton.GuiManager.Popups.UpgradePopup == null || (Singleton.GuiManager.Popups.UpgradePopup != null && Singleton.GuiManager.Popups.UpgradePopup.IsShowOrShowInProgress() == false))
                    {
                        // The checks run in order. First, no upgrade popup may already be showing.
                        // Next, the level must be below the one from GetProjectileMaxLevelData.
                        // Last, the projectile must be available at the castle's current armory
                        // room level. A projectile at max level gets SIMPLE_MESSAGE_TEXT_2 instead
                        // of the popup.
                        if (_projectileData.Level < Singleton.DataManager.BalconomyManager.Viewer.GetProjectileMaxLevelData(Singleton.ProjectileManager.GetRawProjectileID(_projectileData.ID)).level)
                        {
                            if (Singleton.DataManager.BalconomyManager.Viewer.IsProjectileAvaliableAtThisArmoryLevel(_projectileData.ID, Singleton.CastleManager.GetArmoryEditRoomFromCastle().GetRoomLevel()))
                            {
                                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.UPGRADE_POPUP, new UpgradePopup.UpgradePopupParams(null, _projectileData));
                            }
                            else
                            {
                                Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetTextParametrized("UPGRADE_ROOM_REQUIREMENT", Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName("armory"), Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDefinition(_projectileData.ID).armoryLevelRequirement.ToString()), Color.red, true);
                            }
                        }
                        else
                        {
                            Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_2"), Color.red, true);
                        }
                    }

                    SoundManager.PlaySFX("fxGuiAmmoAdd");
                }
                break;
        }
    }

    protected void OnControlButtonClick(GameObject button)
    {
        // Dispatch is by GameObject name, so renaming InfoButton in the prefab stops the info
        // popup from opening. Both selection modes open the same InfoPopup for this projectile.
        switch(button.name)
        {
            case "InfoButton":
            {
                switch(ControlMode)
                {
                    case ProjectileControlMode.PRODUCTION_SELECTION:
                        {
                            Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.INFO_POPUP, new InfoPopup.InfoPopupParams(_projectileData));
                        }
                        break;
                    case ProjectileControlMode.LABORATORY_SELECTION:
                        {
                            Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.INFO_POPUP, new InfoPopup.InfoPopupParams(_projectileData));
                        }
                        break;
                }
            }
            break;
        }
    }

    protected void OnControlButtonPress(GUIWidgetInput.PressDesc pressDesc)
    {
        // Also matched by name. It uses the same hold-to-repeat timing as adding and shares the
        // same _pressActionDelay.
        if(pressDesc.go.name == "ProjectileDestroyButton")
        {
            switch( pressDesc.pressState )
            {
                case GUIWidgetInput.PressDesc.PressState.PRESS:
                     {
                        SoundManager.PlaySFX("fxGuiAmmoRemove");

                        // In the queue a removal event is raised. In storage mode, the other mode
                        // that shows this button, the projectile is removed from storage directly.
                        if(ControlMode == ProjectileControlMode.PRODUCTION_QUEUE)
                        {
                            Singleton.SiEventManager.RaiseSiEvent(new ProjectileManager.ProjectileProductionEvent(_projectileData, ProjectileManager.ProjectileProductionEvent.EventType.PROJECTILE_REMOVED_FROM_QUEUE));
                        }
                        else
                        {
                            Singleton.ProjectileManager.RemoveProjectileFromStorage(_projectileData.ID);  
                        }

                        _pressActionDelay = PressActionSpeedUpDelay;
                     }
                     break;
                case GUIWidgetInput.PressDesc.PressState.STILL_PRESSED:
                    {
                        _pressActionDelay -= Singleton.TimeMachine.deltaTimeReal;

                        if(_pressActionDelay <= 0.0f)
                        {
                            SoundManager.PlaySFX("fxGuiAmmoRemove");

                            if(ControlMode == ProjectileControlMode.PRODUCTION_QUEUE)
                            {
                                Singleton.SiEventManager.RaiseSiEvent(new ProjectileManager.ProjectileProductionEvent(_projectileData, ProjectileManager.ProjectileProductionEvent.EventType.PROJECTILE_REMOVED_FROM_QUEUE));
                            }
                            else
                            {
                                Singleton.ProjectileManager.RemoveProjectileFromStorage(_projectileData.ID);  
                            }

                            _pressActionDelay = PressActionBetweenTicksTime;
                        }
                     }
                     break;
                 case GUIWidgetInput.PressDesc.PressState.RELEASE:
                     break;
            }
        }
    }



}
