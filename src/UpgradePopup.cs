/*
 * Shows upgrade details for the next level of either a projectile's research or a castle room: a
 * stat table, a build time, a cost label with its resource icon, and an upgrade button that is
 * enabled or greyed out. ShowWindow casts its params and calls ShowWindowInternal. That method
 * deactivates every stat row, and then one of the two Prepare methods stores the chosen data, sets
 * upgradeCost and isRoomUpgrade, and activates only the rows it fills. SetPriceButton reads that
 * shared state when the popup opens and again on every resource-count change, through a
 * subscription that OnHideCompleted or OnDestroy removes. Pressing the buy button tries the
 * purchase through ShoppingMall. If the purchase fails and the exchange popup is showing, the
 * popup waits for that popup's completion event and tries the same purchase again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static DataManager;

#region UpgradePopup class

public class UpgradePopup : BasePopup
{
    public GameObject DescribedObjectSprite;
    public BaseControlContainer PrimaryStatsContainer;
    public BaseControlContainer SecondaryStatsContainer;
    public BaseControlContainer RequirementContainer;
    public GameObject BuildTimeText;

    public GameObject CostText;
    public GameObject CostBackground;
    public GameObject resourceSprite;
    public GameObject UpgradeButton;

    public GameObject DescriptionText;
    /// <summary>
    /// Tint used for the cost label when upgradeCost is greater than the player's amount of the
    /// cost resource. Both SetPriceButton overloads reset the label to white first, so the tint
    /// clears as soon as the player has enough.
    /// </summary>
    public Color NoResourcesColor = new Color(0.925f, 0.113f, 0.337f);
 
    /// <summary>
    /// Only its world position is used, as the spot where the room preview is placed.
    /// </summary>
    public Transform RoomPrefabDestination; 
    public tk2dSpriteCollectionData ProjectileAtlasRef;
    /// <summary>
    /// Holds the room preview created by PrepareWindowForRoomDescription. Whatever it references
    /// when non-null is removed from the popup's container and destroyed in OnHideCompleted.
    /// </summary>
    public GameObject CastleRoomRef;

    /// <summary>
    /// Cost of the next level, set by a Prepare method before SetPriceButton runs. It is both the
    /// number shown on the cost label and the amount compared against the player's resources.
    /// </summary>
    int upgradeCost;
    /// <summary>
    /// Selects which stored data the resource handler and the buy handlers use. It is set only when
    /// the projectile or the room data is non-null, so it otherwise keeps its value from the
    /// previous showing.
    /// </summary>
    bool isRoomUpgrade;

    /// <summary>
    /// Data of the current showing, read again by the price and purchase code after the Prepare
    /// methods return.
    /// </summary>
    ProjectileManager.BaseProjectileData projectileData;
    CastleDataManager.CastleData.RoomData roomData;

    /// <summary>
    /// Parameters for one showing: a room to describe, or a projectile that takes priority over the
    /// room whenever it is non-null.
    /// </summary>
    public class UpgradePopupParams : PopupParams
    {
        public ProjectileManager.BaseProjectileData projectileData;
        public CastleDataManager.CastleData.RoomData roomData;

        /// <summary>
        /// The projectile defaults to null, so passing only RoomData describes a room. fadeTime
        /// goes to PopupParams and comes back as fFadingTime in ShowWindow.
        /// </summary>
        public UpgradePopupParams(CastleDataManager.CastleData.RoomData RoomData, ProjectileManager.BaseProjectileData ProjectileType = null, float fadeTime = 0.2f) : base(fadeTime)
        {
            this.roomData = RoomData;
            this.projectileData = ProjectileType;
        }
    }

    /// <summary>
    /// Opens the popup and subscribes to resource-count changes. The params must be an
    /// UpgradePopupParams, or the cast throws InvalidCastException.
    /// </summary>
    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        // The window is filled before the subscription is made, so upgradeCost and the stored data
        // are set before any resource change can call SetPriceButton.
        ShowWindowInternal(((UpgradePopupParams)showParams).projectileData,
                           ((UpgradePopupParams)showParams).roomData,
                           ((UpgradePopupParams)showParams).fFadingTime);

        // hook resources changes
        Singleton.ResourceManager.OnResourceCountChanged += ResourceManager_OnResourceCountChanged;
    }

    /// <summary>
    /// The Prepare methods only activate the rows they use, so every row in both stat containers is
    /// first deactivated to hide rows left over from an earlier showing. Both containers are
    /// re-aligned once all rows are set.
    /// </summary>
    protected void ShowWindowInternal(ProjectileManager.BaseProjectileData ProjectileType, CastleDataManager.CastleData.RoomData RoomData, float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);

        for (int i = 0; i < PrimaryStatsContainer.alignedControls.Length; i++)
        {
            PrimaryStatsContainer.alignedControls[i].GetComponent<BaseControl>().Activate(false);
        }

        for (int i = 0; i < SecondaryStatsContainer.alignedControls.Length; i++)
        {
            SecondaryStatsContainer.alignedControls[i].GetComponent<BaseControl>().Activate(false);
        }


        // The projectile is checked first, so if both are non-null the projectile is shown. If
        // both are null, no rows are filled and isRoomUpgrade stays unchanged.
        if(ProjectileType != null)
        {
            Debug.Log(ProjectileType.ID);
            PrepareWindowForProjectileDescription(ProjectileType);
            isRoomUpgrade = false;
        }
        else if(RoomData != null)
        {
            PrepareWindowForRoomDescription(RoomData);
            isRoomUpgrade = true;
        }

        SecondaryStatsContainer.AlignControls(false);
        PrimaryStatsContainer.AlignControls(false);
    }

    /// <summary>
    /// Undoes what ShowWindow and the room path set up, then lets the base class finish its hide.
    /// </summary>
    protected override void OnHideCompleted()
    {
        // Unsubscribe for resources changes callback
        Singleton.ResourceManager.OnResourceCountChanged -= ResourceManager_OnResourceCountChanged;

        // Destroy the added room
        if(CastleRoomRef != null)
        {
            // The preview's control is removed from the popup's own BaseControlContainer before
            // the GameObject is destroyed, so the container no longer lists a control that belongs
            // to a destroyed object.
            gameObject.GetComponent<BaseControlContainer>().RemoveControl(CastleRoomRef.GetComponent<BaseControl>());
            GameObject.Destroy(CastleRoomRef);
        }

        base.OnHideCompleted();
    }

    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);
    }

    /// <summary>
    /// Unsubscribes only while Singleton is still valid, so the handler is not left on the resource
    /// manager if the popup is destroyed while showing.
    /// </summary>
    protected override void OnDestroy()
    {
        if (Singleton.IsValid)
        {
            Singleton.ResourceManager.OnResourceCountChanged -= ResourceManager_OnResourceCountChanged;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Fills the window for a projectile. It reads four level entries from the balance data
    /// (current, next, maximum and level 1) plus the projectile definition. It then fills four
    /// primary rows and five secondary rows by fixed index, so the containers must hold at least
    /// four and five controls.
    /// </summary>
    void PrepareWindowForProjectileDescription(ProjectileManager.BaseProjectileData ProjectileType)
    {
        projectileData = ProjectileType;

        // Every balance lookup and the price button use this raw ID, not ProjectileType.ID itself.
        string projectileID = Singleton.ProjectileManager.GetRawProjectileID(ProjectileType.ID);

        BalconomyDataManager.ProjectileDefinition projectileDefinition = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDefinition(projectileID);

		// For a projectile at Level 3, this reads level 3 as current, level 4 as the upgrade
		// target, the maximum level entry, and level 1, which serves as the baseline for the
		// build-time row.
		BalconomyDataManager.ProjectileLevel currentProjectileLevel = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(projectileID, ProjectileType.Level);
		BalconomyDataManager.ProjectileLevel upgradedProjectileLevel = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(projectileID, ProjectileType.Level + 1);
		BalconomyDataManager.ProjectileLevel maxProjectileLevel = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileMaxLevelData(projectileID);
		BalconomyDataManager.ProjectileLevel firstProjectileLevel = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(projectileID, 1);
		
        // Set the build time
		SetBuildTime(upgradedProjectileLevel.researchTime);

		// Set the cost as it is
		upgradeCost = upgradedProjectileLevel.researchCost;

		// Set the price button
		SetPriceButton(ProjectileType);

        // Set the sprite
        DescribedObjectSprite.GetComponent<BaseGraphicControl>().Activate(true);
        // Shows the projectile's sprite from ProjectileAtlasRef and then scales it by 2.5. The
        // room path resets the scale to 1, so each path sets the scale itself.
        Usefull.Sprite.SetSprite(ProjectileAtlasRef, DescribedObjectSprite, ProjectileType.SpriteId);

        // Let's see if we are going too big
        DescribedObjectSprite.GetComponent<tk2dSprite>().scale = new Vector3(2.5f, 2.5f, 1.0f);

		// Set projectile name
		popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(ProjectileType.GetProjectileUpgradeLabel(), false, false, false, false);

        /* primary */

        // Deactivate the description part
        DescriptionText.GetComponent<BaseControl>().Activate(false);

		// First one is DAMAGE stat
		PrimaryStatsContainer.alignedControls[0].GetComponent<BaseControl>().Activate(true);
		// Each primary row shows three numbers: the current value, the value after the upgrade,
		// and the value at max level.
		PrimaryStatControl damageStat = PrimaryStatsContainer.alignedControls[0].GetComponent<PrimaryStatControl>();
		damageStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_1"));
		damageStat.SetCurrentUpgradedMaxText(currentProjectileLevel.damageValue, upgradedProjectileLevel.damageValue, maxProjectileLevel.damageValue);

		// Second one is STRENGTH(HealthPoints) stat
		PrimaryStatsContainer.alignedControls[1].GetComponent<BaseControl>().Activate(true);
		PrimaryStatControl strengthStat = PrimaryStatsContainer.alignedControls[1].GetComponent<PrimaryStatControl>();
		strengthStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_9"));
		strengthStat.SetCurrentUpgradedMaxText(currentProjectileLevel.healthPoints, upgradedProjectileLevel.healthPoints, maxProjectileLevel.healthPoints);

		// Third one is COST stat
		PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
		PrimaryStatControl costStat = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
		costStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_3"));
		costStat.SetCurrentUpgradedMaxText(currentProjectileLevel.costValue, upgradedProjectileLevel.costValue, maxProjectileLevel.costValue);

		// Fourth one is BUILD TIME stat
		PrimaryStatsContainer.alignedControls[3].GetComponent<BaseControl>().Activate(true);
		PrimaryStatControl buildTimeStat = PrimaryStatsContainer.alignedControls[3].GetComponent<PrimaryStatControl>();
		buildTimeStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_5"));
		// Unlike the other rows, the third value here is level 1's construction time rather than
		// the max level's, and a separate decreasing-time formatter is used.
		buildTimeStat.SetCurrentUpgradedDecreasingTimeText(currentProjectileLevel.constructionTime, upgradedProjectileLevel.constructionTime, firstProjectileLevel.constructionTime);

        /* secondary */

        // First one is GOOD AGAIST stat
        SecondaryStatsContainer.alignedControls[0].GetComponent<BaseControl>().Activate(true);
        SecondaryStatControl goodAgaistStat = SecondaryStatsContainer.alignedControls[0].GetComponent<SecondaryStatControl>();
        // goodAgainst and damageType from the definition are text keys, translated through
        // TextManager like the row titles.
        goodAgaistStat.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_13"), Singleton.TextManager.GetText(projectileDefinition.goodAgainst));

        // Second one is DAMAGE TYPE stat
		SecondaryStatsContainer.alignedControls[1].GetComponent<BaseControl>().Activate(true);
		SecondaryStatControl damageTypeStat = SecondaryStatsContainer.alignedControls[1].GetComponent<SecondaryStatControl>();
		damageTypeStat.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_14"), Singleton.TextManager.GetText(projectileDefinition.damageType));

        // Third one is SPEED stat
		SecondaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
		SecondaryStatControl speedStat = SecondaryStatsContainer.alignedControls[2].GetComponent<SecondaryStatControl>();
		// Speed, range and storage space show only the current level's value, as plain ToString
		// text, without an upgraded comparison.
		speedStat.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_15"), currentProjectileLevel.speed.ToString());

        // Fourth is RANGE
        SecondaryStatsContainer.alignedControls[3].GetComponent<BaseControl>().Activate(true);
        SecondaryStatControl rangeStat = SecondaryStatsContainer.alignedControls[3].GetComponent<SecondaryStatControl>();
        rangeStat.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_2"), currentProjectileLevel.damageRange.ToString());

		// Fifth is BOXCAPACITY
		SecondaryStatsContainer.alignedControls[4].GetComponent<BaseControl>().Activate(true);
		SecondaryStatControl boxCapacityStat = SecondaryStatsContainer.alignedControls[4].GetComponent<SecondaryStatControl>();
		boxCapacityStat.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_4"), currentProjectileLevel.storageSpace.ToString());
    }

    /// <summary>
    /// Fills the window for a room. It builds a preview of the room at the next level, writes the
    /// title and the optional description, and fills the primary rows. HP is always filled; the
    /// other rows are filled only when the current level has a nonzero value, or by room type.
    /// </summary>
    void PrepareWindowForRoomDescription(CastleDataManager.CastleData.RoomData RoomData)
    {
        this.roomData = RoomData;

        // Level and Level+1 give the current and upgrade entries, and GetRoomMaxLevelData gives
        // the max column.
        BalconomyDataManager.RoomLevel currentRoomLevel = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(RoomData.BalconomyId, RoomData.Level);
        BalconomyDataManager.RoomLevel upgradedRoomLevel = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(RoomData.BalconomyId, RoomData.Level+1);

        BalconomyDataManager.RoomLevel maxRoomLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetRoomMaxLevelData(RoomData.BalconomyId);

        // Set the build time
        SetBuildTime(upgradedRoomLevel.constructionTime);

		// Set the cost as it is
		upgradeCost = upgradedRoomLevel.costValue;

		// Set the price button
		SetPriceButton(RoomData);
		
        // Set the room preview
        CastleRoomRef = Singleton.DataManager.PrefabLoader.InstiantiateRoomPrefabInCurrentThemeForMode(RoomData.Type.ToString(), true);
        // The preview is initialized with Level+1, so it shows the room as it will look after the
        // upgrade.
        CastleRoomRef.GetComponent<GuiRoom>().Initialize(RoomData.Name, RoomData.BalconomyId, RoomData.Type, RoomData.Level+1, RoomData.IsUnderConstruction);
		// The preview is parented to the popup so it moves with it, then placed at
		// RoomPrefabDestination's world position.
		CastleRoomRef.transform.parent = this.transform;
        CastleRoomRef.transform.position = this.RoomPrefabDestination.transform.position;

        // Support for bigger rooms
        // If you have a 3x3 you are fine but if you have 4x4 it is too big..
        float scale = 50.0f;
        // The scale starts at 50. A width over 3 lowers it to 40, and a height of 3 or more lowers
        // it to 30, overriding the width check. For example, 2x2 gives 50, 4x2 gives 40, and 3x3
        // or 4x4 gives 30.
        if (CastleRoomRef.GetComponent<GuiRoom>().RoomWidth > 3)
        {
            scale = 40.0f;
        }
		if (CastleRoomRef.GetComponent<GuiRoom>().RoomHeight >= 3)
		{
			scale = 30.0f;
		}	

		// Z stays at 1 so only the preview's width and height change.
		CastleRoomRef.transform.localScale = new Vector3(scale, scale, 1.0f);

        // Deactivate the DescribedObjectSprite
        DescribedObjectSprite.GetComponent<BaseGraphicControl>().Activate(false);

        // Add the new Object to the structure
        BaseControlContainer.StaticAddControlToParent(CastleRoomRef.GetComponent<BaseControl>());
        
        // Reset the sprite scale
		DescribedObjectSprite.GetComponent<tk2dSprite>().scale = new Vector3(1.0f, 1.0f, 1.0f);

		// Set room name
		string roomName = Singleton.TextManager.GetTextParametrized("UPGRADE_NEXT_LEVEL", Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName(RoomData.BalconomyId), (RoomData.Level + 1).ToString());
		// The title is the room's full name with the next level number filled into the
		// UPGRADE_NEXT_LEVEL text. For example, a room at level 2 is titled with level 3.
		popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(roomName, false, false, false, false);

		/* primary */

		// Activate the description part if there is a description
		string description = Singleton.CastleManager.GetRoomObjectFromRoomDataRef(RoomData).GetComponent<BaseRoomEdit>().GetUpgradeDescription();
		// The description comes from the room's object in the castle through its BaseRoomEdit. An
		// empty or null description hides the text block instead of showing an empty one.
		if (!string.IsNullOrEmpty(description))
		{
			DescriptionText.GetComponent<BaseControl>().Activate(true);
			DescriptionText.GetComponent<TextFieldExtension>().SetTextOnLabel(description, true, false, false, false);
		}
		else
		{
			DescriptionText.GetComponent<BaseControl>().Activate(false);
		}

        // First one is HP stat
        PrimaryStatsContainer.alignedControls[0].GetComponent<BaseControl>().Activate(true);
        // HP is the only primary row that is always filled for a room.
        PrimaryStatControl hitPointsStat = PrimaryStatsContainer.alignedControls[0].GetComponent<PrimaryStatControl>();
        hitPointsStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_9"));
		hitPointsStat.SetCurrentUpgradedMaxText(currentRoomLevel.hitpoints, upgradedRoomLevel.hitpoints, maxRoomLevelData.hitpoints);
		
        // Check if we have a capacity
		if (currentRoomLevel.capacity != 0)
		{
            // For the throne room, row 1 shows gold capacity and row 2 shows mana capacity, both
            // from throne capacity lookups. Other rooms show their plain capacity in row 1 only.
            PrimaryStatsContainer.alignedControls[1].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl capacityStat = PrimaryStatsContainer.alignedControls[1].GetComponent<PrimaryStatControl>();

            // Special case to show capacity for throne room
            if(RoomData.Type == CastleDataManager.CastleData.RoomType.THRONE)
            {
                capacityStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEGOLD"));
				// Current capacity is looked up with RoomData.Level, while upgraded and max use
				// the level field of their balance entries.
				capacityStat.SetCurrentUpgradedMaxText(Singleton.DataManager.BalconomyManager.Viewer.GetThroneResourceCapacity(ResourceManager.ResourceType.GOLD.ToString(), RoomData.Level), Singleton.DataManager.BalconomyManager.Viewer.GetThroneResourceCapacity(ResourceManager.ResourceType.GOLD.ToString(), upgradedRoomLevel.level), Singleton.DataManager.BalconomyManager.Viewer.GetThroneResourceCapacity(ResourceManager.ResourceType.GOLD.ToString(), maxRoomLevelData.level));

				PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
				PrimaryStatControl capacityStat2 = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
				capacityStat2.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEMANA"));
				capacityStat2.SetCurrentUpgradedMaxText(Singleton.DataManager.BalconomyManager.Viewer.GetThroneResourceCapacity(ResourceManager.ResourceType.MANA.ToString(), RoomData.Level), Singleton.DataManager.BalconomyManager.Viewer.GetThroneResourceCapacity(ResourceManager.ResourceType.MANA.ToString(), upgradedRoomLevel.level), Singleton.DataManager.BalconomyManager.Viewer.GetThroneResourceCapacity(ResourceManager.ResourceType.MANA.ToString(), maxRoomLevelData.level));
            }
            else
            {
				capacityStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_6"));
				capacityStat.SetCurrentUpgradedMaxText(currentRoomLevel.capacity, upgradedRoomLevel.capacity, maxRoomLevelData.capacity);
            }
		}

        // Check if we have a production
		if (currentRoomLevel.productionRate != 0)
		{
            // Row 2 is written by four blocks in turn: throne mana, production, catapult health
            // and explorer range. A later block overwrites what an earlier one wrote. The rates
            // are multiplied by 3600 for display, so a rate of 0.5 shows as 1800.
            PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl productionStat = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
            productionStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_7"));
			productionStat.SetCurrentUpgradedMaxProductionText(currentRoomLevel.productionRate * 3600, upgradedRoomLevel.productionRate * 3600, maxRoomLevelData.productionRate * 3600);
		}

        // Check if we have a damage
		if (currentRoomLevel.damageValue != 0)
		{
            PrimaryStatsContainer.alignedControls[3].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl damageStat = PrimaryStatsContainer.alignedControls[3].GetComponent<PrimaryStatControl>();
            damageStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_8"));
			damageStat.SetCurrentUpgradedMaxText(currentRoomLevel.damageValue, upgradedRoomLevel.damageValue, maxRoomLevelData.damageValue);
		}

        // SUPPORT FOR CATAPULT WORKSHOP
        if (RoomData.Type == CastleDataManager.CastleData.RoomType.CATAPULT_WORKSHOP)
        {
            // Catapult health is read from the "HEALTH" catapult stat at the current, next and max
            // room levels, not from the room entry's own fields.
            int currentCatapultHealth = Singleton.DataManager.BalconomyManager.Viewer.GetCatapultStatAtLevel(currentRoomLevel.level, "HEALTH");
            int upgradedCatapultHealth = Singleton.DataManager.BalconomyManager.Viewer.GetCatapultStatAtLevel(upgradedRoomLevel.level, "HEALTH");
            int maxCatapultHealth = Singleton.DataManager.BalconomyManager.Viewer.GetCatapultStatAtLevel(maxRoomLevelData.level, "HEALTH");
                                                                                                                                                                 
			PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
			PrimaryStatControl catapultHealthStat = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
            catapultHealthStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_11"));
            catapultHealthStat.SetCurrentUpgradedMaxText(currentCatapultHealth, upgradedCatapultHealth, maxCatapultHealth);
        }

        // Support for explorer LOS
        if (RoomData.Type == CastleDataManager.CastleData.RoomType.EXPLORER)
        {
            // One is subtracted from each radar cloud range before display, so a range of 3 shows
            // as 2.
            int currentStat = Singleton.DataManager.BalconomyManager.Viewer.GetRadarCloudRange(currentRoomLevel.level) - 1;
            int upgradedStat = Singleton.DataManager.BalconomyManager.Viewer.GetRadarCloudRange(upgradedRoomLevel.level) - 1;
            int maxStatValue = Singleton.DataManager.BalconomyManager.Viewer.GetRadarCloudRange(maxRoomLevelData.level) - 1;
                                                                                                                                                                 
			PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
			PrimaryStatControl stat = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
			stat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_12"));
			stat.SetCurrentUpgradedMaxText(currentStat, upgradedStat, maxStatValue);
        }

		// Check if we have a effect
        if (currentRoomLevel.effectRange != 0)
        {
            // Second one is RANGE stat
            SecondaryStatsContainer.alignedControls[1].GetComponent<BaseControl>().Activate(true);
            // The row shows the current range and the gain, for example "4+1" when the range goes
            // from 4 to 5. The delta is a float, so fractional ranges show their decimals.
            SecondaryStatControl effectStat = SecondaryStatsContainer.alignedControls[1].GetComponent<SecondaryStatControl>();
			float delta = upgradedRoomLevel.effectRange - currentRoomLevel.effectRange;
			effectStat.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_2"), currentRoomLevel.effectRange.ToString() + "+" + delta.ToString());
        }

    }

    /// <summary>
    /// Formats the time value with two significant units, sets the label, and resizes the label's
    /// control. The parent container is then re-aligned because the label's width may have changed.
    /// </summary>
    public void SetBuildTime(int time)
    {
		BuildTimeText.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(Usefull.Time.GetFormattedTimeWith2SignificantUnitsForDisplay((float)time), 2.0f, BuildTimeText);
        BuildTimeText.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
    }
    
    /// <summary>
    /// Recomputes the cost colour and the button state from the stored data each time any resource
    /// count changes, so the red cost tint follows the current balance while the popup is open.
    /// </summary>
    void ResourceManager_OnResourceCountChanged()
    {
        if(isRoomUpgrade)
        {
            SetPriceButton(roomData);
        }
        else
        {
            SetPriceButton(projectileData);
        }
    }

    /// <summary>
    /// The icon is reactivated and the cost colour reset to white before anything else. If the next
    /// level entry is missing, the method returns after that reset, leaving the cost text, button
    /// position and requirement block as they were. The cost category selects the icon and the
    /// resource that upgradeCost is compared with. A category other than the three listed leaves
    /// the icon unchanged and the cost white.
    /// </summary>
    void SetPriceButton(CastleDataManager.CastleData.RoomData roomSelected)
    {
        BalconomyDataManager.RoomLevel nextLevel = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(roomSelected.BalconomyId, roomSelected.Level+1);
        BalconomyDataManager.RoomDefinition roomDefinition = Singleton.DataManager.BalconomyManager.Viewer.GetRoomDefinition(roomSelected.BalconomyId);

        resourceSprite.GetComponent<BaseControl>().Activate(true);
        CostText.GetComponent<BaseGraphicControl>().SetColor(new Color(1.0f, 1.0f, 1.0f, 1.0f), true, true, false);

    	if (nextLevel == null)
    	{
    		Debug.LogWarning("Next level data is empty");
    		return;
    	}
    	
    	switch(roomDefinition.upgradeCostCategoryId)
    	{
    		case "resourceMana":
            Usefull.Sprite.ChangeSprite(resourceSprite, "mana");
    			if(upgradeCost > Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA))
    			{
					CostText.GetComponent<BaseGraphicControl>().SetColor(NoResourcesColor, true, true, false);
				}
    		break;
    		
    		case "resourceGold":
            Usefull.Sprite.ChangeSprite(resourceSprite, "gold");
    			if(upgradeCost > Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD))
    			{
					CostText.GetComponent<BaseGraphicControl>().SetColor(NoResourcesColor, true, true, false);
    			}
    		break;
    		
    		case "resourceRuby":
            Usefull.Sprite.ChangeSprite(resourceSprite, "ruby");
    			if(upgradeCost > Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY))
    			{
					CostText.GetComponent<BaseGraphicControl>().SetColor(NoResourcesColor, true, true, false);
    			}
    		break;
    	}
    	
		// Shows upgradeCost, which a Prepare method set, rather than re-reading the cost from
		// nextLevel.
		SetCostButtonValueAndUpdateSize(upgradeCost);

        // Set the pos of UpgradeButton
		Usefull.SetLocalPosition(UpgradeButton, new Vector3(-470.0f, UpgradeButton.transform.localPosition.y));

        // The button is first placed at x = -470 and moved back to 0 only when the upgrade is
        // allowed. When it is blocked, it stays to the side while the requirement block shows.
        if (Singleton.CastleManager.CanRoomBeUpdated(roomSelected))
        {
            UpgradeButton.GetComponent<BaseControl>().SetGrayedOut(false);
            RequirementContainer.Activate(false);

            // Set the pos of UpgradeButton
            Usefull.SetLocalPosition(UpgradeButton, new Vector3(0.0f, UpgradeButton.transform.localPosition.y));
        }
        else
        {
            UpgradeButton.GetComponent<BaseControl>().SetGrayedOut(true);
            RequirementContainer.Activate(true);

            // Requirement parent
            RequirementContainer.GetChildByName("RequirementLabel").GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("UPGRADENOTE"), true, false, false, false);

            // The requirement text names the throne hall and the throne level needed for this
            // room's next level, with the room's own ID and the target level as inputs.
            int levelNeeded = Singleton.DataManager.BalconomyManager.Viewer.GetThroneRoomLevelNeedeedForRoomOnLevel(roomSelected.BalconomyId, nextLevel.level);
            RequirementContainer.GetChildByName("RequirementLabelDesc").GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetTextParametrized("UPGRADE_ROOM_REQUIREMENT", Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName("throneHall"), levelNeeded.ToString()), true, false, false, false);
        }
    }

    /// <summary>
    /// Same flow as the room overload, but only mana and gold cost categories change the icon and
    /// colour. The upgrade is blocked outright while any research is running. Otherwise the
    /// laboratory's research list for its level decides whether the button is enabled.
    /// </summary>
    void SetPriceButton(ProjectileManager.BaseProjectileData projectileSelected)
    {
        BalconomyDataManager.ProjectileDefinition projectileDefinition = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDefinition(Singleton.ProjectileManager.GetRawProjectileID(projectileSelected.ID));

        // BALCONOMY
        BalconomyDataManager.ProjectileLevel nextLevel = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(Singleton.ProjectileManager.GetRawProjectileID(projectileSelected.ID), projectileSelected.Level+1);

        resourceSprite.GetComponent<BaseControl>().Activate(true);
        CostText.GetComponent<BaseGraphicControl>().SetColor(new Color(1.0f, 1.0f, 1.0f), true, true, false);

		if (nextLevel == null)
    	{
    		Debug.LogWarning("Next level data is empty");
    		return;
    	}
    	
    	switch(projectileDefinition.costCategoryId)
    	{
    		case "resourceMana":
                Usefull.Sprite.ChangeSprite(resourceSprite, "mana");
    			if(upgradeCost > Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA))
    			{
					CostText.GetComponent<BaseGraphicControl>().SetColor(NoResourcesColor, true, true, false);
    			}
    		break;
    		
    		case "resourceGold":
                Usefull.Sprite.ChangeSprite(resourceSprite, "gold");
    			if(upgradeCost > Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD))
    			{
					CostText.GetComponent<BaseGraphicControl>().SetColor(NoResourcesColor, true, true, false);
    			}
    		break;
    	}
    	
		SetCostButtonValueAndUpdateSize(upgradeCost);
		
        // Set the pos of UpgradeButton
		Usefull.SetLocalPosition(UpgradeButton, new Vector3(-470.0f, UpgradeButton.transform.localPosition.y));

        // A running research greys the button and shows AMMOUPGRADEWARNING without the laboratory
        // check.
        if (Singleton.ProjectileManager.IsSomethingResearchingNow())
        {
            // Disable upgrade button
            UpgradeButton.GetComponent<BaseControl>().SetGrayedOut(true);
            RequirementContainer.Activate(true);
            RequirementContainer.GetChildByName("RequirementLabel").GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("UPGRADENOTE"), true, false, false, false);
            RequirementContainer.GetChildByName("RequirementLabelDesc").GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("AMMOUPGRADEWARNING"), true, false, false, false);
        }
        else
        {
            // The laboratory level is taken from the room currently selected in edit mode, looked
            // up by that room's name in the castle data.
            CastleDataManager.CastleData.RoomData laboratoryRoom = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(Singleton.CastleManager.GetSelectedRoomInEdit().GetRoomName());
            List<ProjectileManager.ProjectileProducibility> projectileProducibility = Singleton.ProjectileManager.GetResearchListForLabLevel(laboratoryRoom.Level);

            for (int i = 0; i < projectileProducibility.Count; i++)
            {
                // Entries are matched by raw ID, and the loop stops at the first match. If there
                // is no match, the button's greyed state and the requirement block are left as
                // they were before this call.
                if (projectileProducibility[i].projectileData.ID == Singleton.ProjectileManager.GetRawProjectileID(projectileSelected.ID))
                {
                    if (projectileProducibility[i].Productibility == true)
                    {
                        RequirementContainer.Activate(false);                

                        // Activate upgrade button
                        UpgradeButton.GetComponent<BaseControl>().SetGrayedOut(false);

                        // Set the pos of UpgradeButton
                        Usefull.SetLocalPosition(UpgradeButton, new Vector3(0.0f, UpgradeButton.transform.localPosition.y));
                    }
                    else
                    {
                        // Disable upgrade button
                        UpgradeButton.GetComponent<BaseControl>().SetGrayedOut(true);
                        RequirementContainer.Activate(true);

                        // Requirement parent
                        RequirementContainer.GetChildByName("RequirementLabel").GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetText("UPGRADENOTE"), true, false, false, false);

                        // The text names the laboratory and the laboratory level needed for the
                        // projectile's next level.
                        int levelNeeded = Singleton.DataManager.BalconomyManager.Viewer.GetLaboratoryRoomLevelNeedeedForProjectileOnLevel(Singleton.ProjectileManager.GetRawProjectileID(projectileSelected.ID), nextLevel.level);
                        RequirementContainer.GetChildByName("RequirementLabelDesc").GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.TextManager.GetTextParametrized("UPGRADE_ROOM_REQUIREMENT", Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName("laboratory"), levelNeeded.ToString()), true, false, false, false);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes the cost and re-aligns the "Cost" container inside the upgrade button, which returns
    /// its width. The background is resized to that width plus 40 and keeps its height. For
    /// example, a width of 120 gives a background 160 wide.
    /// </summary>
    void SetCostButtonValueAndUpdateSize(int iValue)
    {
        CostText.GetComponent<TextFieldExtension>().SetTextAndUpdateControlWidth(iValue.ToString(), 10.0f, CostText);
        float width = UpgradeButton.GetComponent<BaseControlContainer>().GetChildByName("Cost").GetComponent<BaseControlContainer>().AlignControls(false);
        CostBackground.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(width + 40.0f, CostBackground.GetComponent<tk2dSlicedSprite>().dimensions.y);
    } 

	/// <summary>
	/// Buttons are matched by GameObject name. Names not listed here are ignored after the base
	/// class handles them.
	/// </summary>
	protected override void OnWindowButtonClick(GameObject button)
    {
		base.OnWindowButtonClick(button);

        switch (button.name)
        {
			case "_closeButton":
            Hide(0.2f);
            break;
      
            case "BuyUpgrade":
            // A room upgrade needs a free builder; if none is free, pressing the button does
            // nothing here. Both paths build the price data for the next level. On a successful
            // purchase they start the upgrade and hide. On failure they subscribe to the exchange
            // popup only if it is showing.
            if (isRoomUpgrade)
            {
                // Check to see if there are free builders
                if (Singleton.CastleManager.IsAnyBuilderFree(true))
                {
                    // PBD
                    PriceBonusData priceBonusData = new PriceBonusData(roomData.Type, PriceBonusData.PBDType.PBD_ROOM_UPGRADE, roomData.Level + 1);
                    if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(priceBonusData))
                    {
                        Singleton.CastleManager.UpgradeRoom(Singleton.CastleManager.GetRoomObjectFromRoomDataRef(roomData));
                        Hide(0.2f);
                    }
                    else if (Singleton.GuiManager.Popups.CantorPopup.IsShowOrShowInProgress())
                    {
                        // Subscribe to buy callback
                        Singleton.GuiManager.Popups.CantorPopup.OnExchangeComplete += CantorPopup_OnExchangeComplete;
                    }
                }
            }
            else
            {
                // PBD
                ProjectileManager.BaseProjectileData projectileData_new = new ProjectileManager.BaseProjectileData(projectileData.ID, 1, projectileData.Level+1, Singleton.DataManager.Credentials.Id);
                // A separate projectile record for Level+1 is built only for pricing the research,
                // so the stored projectileData keeps its current level.
                PriceBonusData priceBonusData = new PriceBonusData(projectileData_new, PriceBonusData.PBDType.PBD_RESEARCH);
                if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(priceBonusData))
                {
                    Singleton.ProjectileManager.ResearchProjectileLevel(projectileData.ID);
                    Hide(0.2f);
                }
                else if (Singleton.GuiManager.Popups.CantorPopup.IsShowOrShowInProgress())
                {
                    // Subscribe to buy callback
                    Singleton.GuiManager.Popups.CantorPopup.OnExchangeComplete += CantorPopup_OnExchangeComplete;
                }
            }
            break;

			default:
			break;
		}
    }

    /// <summary>
    /// Unsubscribes first, so each subscription gets at most one callback. On success it repeats
    /// the same purchase attempt as the buy button. On failure it does nothing more.
    /// </summary>
    private void CantorPopup_OnExchangeComplete(bool success)
    {
        // Unsubscribe from cantor callback
        Singleton.GuiManager.Popups.CantorPopup.OnExchangeComplete -= CantorPopup_OnExchangeComplete;

        if (success)
        {
            if (isRoomUpgrade)
            {
                // PBD
                PriceBonusData priceBonusData = new PriceBonusData(roomData.Type, PriceBonusData.PBDType.PBD_ROOM_UPGRADE, roomData.Level + 1);
                if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(priceBonusData))
                {
                    Singleton.CastleManager.UpgradeRoom(Singleton.CastleManager.GetRoomObjectFromRoomDataRef(roomData));
                    Hide(0.2f);
                }
            }
            else
            {
                // PBD
                ProjectileManager.BaseProjectileData projectileData_new = new ProjectileManager.BaseProjectileData(projectileData.ID, 1, projectileData.Level + 1, Singleton.DataManager.Credentials.Id);
                PriceBonusData priceBonusData = new PriceBonusData(projectileData_new, PriceBonusData.PBDType.PBD_RESEARCH);
                if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(priceBonusData))
                {
                    Singleton.ProjectileManager.ResearchProjectileLevel(projectileData.ID);
                    Hide(0.2f);
                }
            }
        }
    }

    /// <summary>
    /// Pressing the greyed-out buy button shows SIMPLE_MESSAGE_TEXT_10 in red instead of attempting
    /// a purchase.
    /// </summary>
    protected override void OnWindowGreyedOutButtonClick(GameObject button)
    {
        base.OnWindowGreyedOutButtonClick(button);

        switch (button.name)
        {
            case "BuyUpgrade":
            Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_10"), Color.red, true);
			break;

			default:
			break;
		}
    }
}

#endregion
