/*
 * Fills a stats popup for one of three subjects: a projectile, a room placed in a castle (given as
 * its scene object), or a room given only as data. ShowWindow unpacks the InfoPopupParams and
 * hides every stat control in both containers. It then runs one of three Prepare methods, and each
 * one switches on only the stat slots it fills. For rooms, a preview room object is created and
 * parented to the popup. The handler for the container's hide-complete event later removes and
 * destroys that preview. The slot index decides which stat a control shows, so some room stats
 * write to the same slot and the one written last is what appears.
 */
using System;
using static DataManager;
using static ProjectileManager;
using static ResourceManager;
using UnityEngine;
using static DataManager.CastleDataManager;
using static DataManager.CastleDataManager.CastleData;

/// <summary>
/// Popup that shows a subject's title, description, image and a set of stat rows. Its state is
/// rebuilt on each ShowWindow call from the params passed in.
/// </summary>
public class InfoPopup : BasePopup
{
    /// <summary>
    /// Sprite that shows a projectile's image. The room branches deactivate it and reset its scale,
    /// because the same object is reused between showings.
    /// </summary>
    public GameObject DescribedObjectSprite;
    // main stats container
    public BaseControlContainer PrimaryStatsContainer;
    // additional stats container
    public BaseControlContainer SecondaryStatsContainer;
    // stats explanation container
    public GameObject DescriptionText;
    /// <summary>
    /// Anchor whose world position is where the room preview object is placed.
    /// </summary>
    public Transform RoomPrefabDestination;
    /// <summary>
    /// Sprite collection that projectile sprites are looked up in by SpriteId.
    /// </summary>
    public tk2dSpriteCollectionData ProjectileAtlasRef;

    // will hold a ref to a castle room gameobject created as our described object
    public GameObject CastleRoomRef;

    /// <summary>
    /// Carries the subject of the popup. Each constructor sets exactly one of the three fields and
    /// leaves the other two null, which is what the null checks in ShowWindowInternal use to pick
    /// the branch.
    /// </summary>
    public class InfoPopupParams : PopupParams
    {
        /// <summary>
        /// The subject fields are checked in a fixed order: projectile first, then room object,
        /// then room data.
        /// </summary>
        public ProjectileManager.BaseProjectileData projectileData;
        public CastleDataManager.CastleData.RoomData roomData;
        public GameObject roomDataGO;

        /// <summary>
        /// Describes a room from its data alone. The stats shown are for the room's recorded level,
        /// compared against its maximum level.
        /// </summary>
        public InfoPopupParams(CastleDataManager.CastleData.RoomData RoomData,  float fadeTime = 0.2f) : base(fadeTime)
        {
            roomData = RoomData;
        }

         /// <summary>
         /// Describes a projectile at the level stored in the data passed in.
         /// </summary>
         public InfoPopupParams(ProjectileManager.BaseProjectileData ProjectileType,  float fadeTime = 0.2f) : base(fadeTime)
        {
            projectileData = ProjectileType;
        }

        /// <summary>
        /// Describes a room that already exists in the scene. Its live data is looked up by room
        /// name from the active castle.
        /// </summary>
        public InfoPopupParams(GameObject room, float fadeTime = 0.2f) : base(fadeTime)
        {
            roomDataGO = room;
        }
    }

    /// <summary>
    /// Entry point called by the popup system. The params must be an InfoPopupParams; any other
    /// PopupParams makes the casts below throw InvalidCastException.
    /// </summary>
    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);
        // Passes the fade time from the base params, so the fade passed to each constructor (0.2
        // seconds by default) reaches the base show.
        ShowWindowInternal(((InfoPopupParams)showParams).projectileData, ((InfoPopupParams)showParams).roomData, ((InfoPopupParams)showParams).roomDataGO, ((InfoPopupParams)showParams).fFadingTime);
    }

    /// <summary>
    /// Resets all stat controls, fills the ones the subject needs, lays out the containers and arms
    /// the cleanup of the preview. If all three subject fields are null, no branch runs and both
    /// containers stay fully hidden.
    /// </summary>
    protected void ShowWindowInternal(ProjectileManager.BaseProjectileData ProjectileType, CastleDataManager.CastleData.RoomData RoomData, GameObject RoomDataGO, float fFadeTime)
    {
        // The base show runs first, so everything below changes a window that is already open.
        base.ShowWindowInternal(fFadeTime);

        // hide all the controls that we know for sure we need
        for (int i = 0; i < PrimaryStatsContainer.alignedControls.Length; ++i)
        {
            // Deactivating every slot first means stats from an earlier showing (for example a
            // projectile's speed row) don't stay visible when a room is shown next.
            PrimaryStatsContainer.alignedControls[i].GetComponent<BaseControl>().Activate(false);
        }
        for (int i = 0; i < SecondaryStatsContainer.alignedControls.Length; ++i)
        {
            SecondaryStatsContainer.alignedControls[i].GetComponent<BaseControl>().Activate(false);
        }

        // depending on what the popup was initialized with, prepare the window differently
        if (ProjectileType != null)
            PrepareWindowForProjectileDescription(ProjectileType);
        else if (RoomDataGO != null)
            PrepareWindowForSelectedRoomDescription(RoomDataGO);
        else if (RoomData != null)
            PrepareWindowForRoomDescription(RoomData);

        // stats are conditional to type, so align only if necessary
        SecondaryStatsContainer.AlignControls(false);
        // Layout runs only after the Prepare methods have switched on their slots, so it works on
        // the final set of visible controls.
        PrimaryStatsContainer.AlignControls(false);

        // A new subscription is added on every show. The handler removes itself, so each
        // subscription fires at most once.
        gameObject.GetComponent<BaseControlContainer>().OnHideCompleteEvent += InfoPopup_OnHideCompleteEvent;
    }

    /// <summary>
    /// Runs when the popup's hide has finished. It detaches the handler and tears down the room
    /// preview made by a room branch.
    /// </summary>
    private void InfoPopup_OnHideCompleteEvent()
    {
        // Unsubscribing first keeps the handler from stacking up across repeated show and hide
        // cycles.
        gameObject.GetComponent<BaseControlContainer>().OnHideCompleteEvent -= InfoPopup_OnHideCompleteEvent;
        // destroy the castle bloc asset we created to show on popup
        if (CastleRoomRef != null)
        {
            // The preview was registered as a control in ShowWindowInternal's room branches, so it
            // is removed from the container before it is destroyed.
            gameObject.GetComponent<BaseControlContainer>().RemoveControl(CastleRoomRef.GetComponent<BaseControl>());
            // CastleRoomRef is not set back to null. Unity's overloaded equality makes a destroyed
            // object compare equal to null, so a later hide after a projectile showing skips this
            // block.
            GameObject.Destroy(CastleRoomRef);
        }
    }

    /// <summary>
    /// Builds the projectile view from balance data. Each lookup uses the raw id derived from the
    /// projectile's ID, and the levels read are the projectile's own level, the maximum level and
    /// level 1.
    /// </summary>
    private void PrepareWindowForProjectileDescription(ProjectileManager.BaseProjectileData ProjectileType)
    {
        // Balance data is keyed by this raw id, not by the full projectile ID.
        string rawID = Singleton.ProjectileManager.GetRawProjectileID(ProjectileType.ID);
        // get the atk definition
        BalconomyDataManager.ProjectileDefinition projDef = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDefinition(rawID);
        // get data of the proj at its current/actual level
        BalconomyDataManager.ProjectileLevel projLvlData = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(rawID, ProjectileType.Level);
        // get the max level of this proj (used to show proportional meter)
        BalconomyDataManager.ProjectileLevel projMaxLvlData = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileMaxLevelData(rawID);
        // get the base proj level, used to show proportional meters
        BalconomyDataManager.ProjectileLevel projBaseLvlData = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(rawID, 1); // base level;

        // get the description in proper language and show it
        DescriptionText.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDescriptionText(Singleton.ProjectileManager.GetRawProjectileID(ProjectileType.ID)), true, false, false, false);
        
        // assign the sprite
        Usefull.Sprite.SetSprite(ProjectileAtlasRef, DescribedObjectSprite, ProjectileType.SpriteId);
        // The projectile sprite is drawn at 2.5 times its size. The room branches set this back to
        // 1.
        DescribedObjectSprite.GetComponent<tk2dSprite>().scale = new Vector3(2.5f, 2.5f, 1.0f);

        // set title
        popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(ProjectileType.GetProjectileName(), false, false, false, false);
        

        // -- PRIMARY STATS

        // damage
        PrimaryStatsContainer.alignedControls[0].GetComponent<BaseControl>().Activate(true);
        // Slots 0 to 3 of the primary container always hold damage, health, cost and construction
        // time for projectiles. Each row shows the current level's value against the maximum
        // level's value.
        PrimaryStatControl dmgStat = PrimaryStatsContainer.alignedControls[0].GetComponent<PrimaryStatControl>();
        dmgStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_1"));
        // Passing the max-level damage as the second value gives the meter its scale. For example,
        // 40 against a max of 80 is half full.
        dmgStat.SetAmountText(projLvlData.damageValue, projMaxLvlData.damageValue);

        // health
        PrimaryStatsContainer.alignedControls[1].GetComponent<BaseControl>().Activate(true);
        PrimaryStatControl healthStat = PrimaryStatsContainer.alignedControls[1].GetComponent<PrimaryStatControl>();
        healthStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_9"));
        healthStat.SetAmountText(projLvlData.healthPoints, projMaxLvlData.healthPoints);

        // mana cost
        PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
        PrimaryStatControl manaCost = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
        manaCost.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_3"));
        manaCost.SetAmountText(projLvlData.costValue, projMaxLvlData.costValue);

        // construction time
        PrimaryStatsContainer.alignedControls[3].GetComponent<BaseControl>().Activate(true);
        // Construction time is shown against level 1 rather than the maximum level, using the
        // time-specific text setter.
        PrimaryStatControl constrTimeCost = PrimaryStatsContainer.alignedControls[3].GetComponent<PrimaryStatControl>();
        constrTimeCost.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_5"));
        constrTimeCost.SetTimeAmountText(projLvlData.constructionTime, projBaseLvlData.constructionTime);

        // -- SECONDARY STATS

        // effective against
        SecondaryStatsContainer.alignedControls[0].GetComponent<BaseControl>().Activate(true);
        // Secondary slots 0 to 4 are used in order: good-against, damage type, speed, damage range
        // and storage space.
        SecondaryStatControl effAgainstInfo = SecondaryStatsContainer.alignedControls[0].GetComponent<SecondaryStatControl>();
        // goodAgainst and damageType are text keys, so they are translated here rather than shown
        // as they are.
        effAgainstInfo.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_13"), Singleton.TextManager.GetText(projDef.goodAgainst));

        // damage type
        SecondaryStatsContainer.alignedControls[1].GetComponent<BaseControl>().Activate(true);
        SecondaryStatControl dmgType = SecondaryStatsContainer.alignedControls[1].GetComponent<SecondaryStatControl>();
        dmgType.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_14"), Singleton.TextManager.GetText(projDef.damageType));

        // speed
        SecondaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
        SecondaryStatControl speedInfo = SecondaryStatsContainer.alignedControls[2].GetComponent<SecondaryStatControl>();
        // Speed, range and storage space are shown as plain numbers, with no meter.
        speedInfo.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_15"), projLvlData.speed.ToString());

        // damage range
        SecondaryStatsContainer.alignedControls[3].GetComponent<BaseControl>().Activate(true);
        SecondaryStatControl rangeInfo = SecondaryStatsContainer.alignedControls[3].GetComponent<SecondaryStatControl>();
        rangeInfo.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_2"), projLvlData.damageRange.ToString());

        // space needed in ammo room
        SecondaryStatsContainer.alignedControls[4].GetComponent<BaseControl>().Activate(true);
        SecondaryStatControl spaceInfo = SecondaryStatsContainer.alignedControls[4].GetComponent<SecondaryStatControl>();
        spaceInfo.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_4"), projLvlData.storageSpace.ToString());
    }


    /// <summary>
    /// Shows a room that exists in the scene, using its live state. This includes fill levels of
    /// storage, resource amounts held by production rooms, and the next level's stats while the
    /// room is being built.
    /// </summary>
    private void PrepareWindowForSelectedRoomDescription(GameObject RoomDataGO)
    {
        // get at what room instance up on castle this window is requested, from the menu (by ID)
        CastleDataManager.CastleDataViewer castleViewer = ((Singleton.CastleManager.GetCastleSource() == CastleManager.CastleSource.CASTLE_FROM_PROFILE) ? Singleton.DataManager.CastleManager.Viewer : Singleton.DataManager.CastleManager.EnemyCastleViewer);
        // room name is used internally to reference database instances
        CastleDataManager.CastleData.RoomData roomData =  castleViewer.GetRoomByName(RoomDataGO.GetComponent<BaseRoom>().GetRoomName());
        // If the room is under construction, the stats shown are for the level being built. For
        // example, a level 3 room being upgraded shows level 4 values, while the title still shows
        // level 3.
        BalconomyDataManager.RoomLevel roomLevelData = null;

        // depending on if room is not/under/done construction we'll need stats for level+1, or just level
        if(roomData.IsUnderConstruction)
            roomLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(roomData.BalconomyId, roomData.Level + 1); // get info on the NEXT level
        else
            roomLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(roomData.BalconomyId, roomData.Level); // get info on the CURRENT level
        // get its max level, to be used in proportional meters
        BalconomyDataManager.RoomLevel maxRoomLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetRoomMaxLevelData(roomData.BalconomyId);

        // get the description 
        DescriptionText.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetRoomDescription(roomData.BalconomyId), true, false, false, false);
        
        

        // Instantiate a new castle room that matches what we have in the castle
        CastleRoomRef = Singleton.DataManager.PrefabLoader.InstiantiateRoomPrefabInCurrentThemeForMode(roomData.Type.ToString(), true);
        // The preview is set up from the same name, id, type, level and construction state as the
        // real room, so it is drawn to match.
        CastleRoomRef.GetComponent<GuiRoom>().Initialize(roomData.Name, roomData.BalconomyId, roomData.Type, roomData.Level, roomData.IsUnderConstruction);
        // Parenting the preview to the popup makes it move and hide together with the window.
        CastleRoomRef.transform.parent = transform;
        CastleRoomRef.transform.position = RoomPrefabDestination.transform.position; // good spot for the popup
        // The scale starts at 60 and is checked against width first and height second. A room 4
        // wide and 2 high gets 50, one 2 wide and 3 high gets 40, and one 4 wide and 3 high also
        // ends at 40, because the height check runs last.
        float newScale = 60.0f; // scale to whatever makes sense, in order to display room as big as possible
        // for a more appropriate scale, taking it from 60 to 50 or 40, depending what dimensions has the selected room
        if (CastleRoomRef.GetComponent<GuiRoom>().RoomWidth > 3)
        {
            newScale = 50.0f;
        }
        if (CastleRoomRef.GetComponent<GuiRoom>().RoomHeight >= 3)
        {
            newScale = 40.0f;
        }
        // Z stays at 1, so only the flat dimensions are scaled.
        CastleRoomRef.transform.localScale = new Vector3(newScale, newScale, 1.0f);

        // override sprite to not be used (for now)
        DescribedObjectSprite.GetComponent<BaseGraphicControl>().Activate(false);

        // add it to the popup's parent bc it is a gameobject that has a base gfx control, needs to be managed as normal
        BaseControlContainer.StaticAddControlToParent(CastleRoomRef.GetComponent<BaseControl>());

        // Resets the scale that the projectile branch set to 2.5, in case this sprite is shown
        // again later.
        DescribedObjectSprite.GetComponent<tk2dSprite>().scale = new Vector3(1.0f, 1.0f, 1.0f);
        // set title
        popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName(roomData.BalconomyId) + " (" + Singleton.TextManager.GetText("LEVELINFO") + roomData.Level.ToString() + ")", false, false, false, false);
        

        // -- PRIMARY STATS
        // health
        PrimaryStatsContainer.alignedControls[0].GetComponent<BaseControl>().Activate(true);
        // Health always uses slot 0. Both values passed are the same level's hitpoints.
        PrimaryStatControl healthStat = PrimaryStatsContainer.alignedControls[0].GetComponent<PrimaryStatControl>();
        healthStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_9"));
        // Because current and maximum are the same number here, the health meter reads as full.
        healthStat.SetAmountText(roomLevelData.hitpoints, roomLevelData.hitpoints);

        // this is to make a distinction between a valid room section (like the treasury room)
        // and a decorator room invalid, at least thus far
        if (roomLevelData.capacity != 0)
        {
            // Slot 1 is switched on only for rooms whose level has a non-zero capacity.
            PrimaryStatsContainer.alignedControls[1].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl storageStat = PrimaryStatsContainer.alignedControls[1].GetComponent<PrimaryStatControl>();

            // The resource type comes from the BaseRoomEdit component on the scene object. That
            // component must be present, or this call fails.
            ResourceType resourceType = RoomDataGO.GetComponent<BaseRoomEdit>().GetTypeOfResourceFromThisRoom();

            // Each room type below shows an actual amount against a capacity, except the default
            // case, which compares this level's capacity with the maximum level's capacity.
            switch (roomData.Type)
            {

                case CastleData.RoomType.THRONE:
                    storageStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEGOLD"));
                    // The throne stores two resources: gold in slot 1 and mana in slot 2. Each
                    // shows the amount held in this room against its capacity at the current
                    // level.
                    storageStat.SetAmountFormatedFilling(castleViewer.GetResourceTypeQuantityInStorageRoom(ResourceType.GOLD.ToString(), roomData.Name), Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(roomData.BalconomyId, roomData.Level, ResourceType.GOLD.ToString()));
                    PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
                    PrimaryStatControl storageStat2 = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
                    storageStat2.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEMANA"));
                    storageStat2.SetAmountFormatedFilling(castleViewer.GetResourceTypeQuantityInStorageRoom(ResourceType.MANA.ToString(), roomData.Name), Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(roomData.BalconomyId, roomData.Level, ResourceType.MANA.ToString()));
                    break;
                // The ammo figure is castle-wide. It shows ammo in storage against the total
                // capacity, not the amounts for this single room.
                case CastleData.RoomType.AMMO_STORAGE:
                    storageStat.SetStatDescription(Singleton.TextManager.GetText("AMMOCAPACITY"));
                    storageStat.SetAmountFormatedFilling(castleViewer.GetAmmoCapacityInStorage(), castleViewer.GetTotalAmmoCapacity());
                    break;
                case CastleData.RoomType.TREASURY_VAULT:
                case CastleData.RoomType.MANA_POTION_STORAGE:
                    // The label follows the room's resource type. Any type other than MANA or GOLD
                    // keeps whatever description the control last had.
                    switch (resourceType)
                    {
                        case ResourceType.MANA:
                            storageStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEMANA"));
                            break;
                        case ResourceType.GOLD:
                            storageStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEGOLD"));
                            break;
                    }
                    storageStat.SetAmountFormatedFilling(castleViewer.GetResourceTypeQuantityInStorageRoom(resourceType.ToString(), roomData.Name), Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(roomData.BalconomyId, roomData.Level, resourceType.ToString()));
                    break;
                case CastleData.RoomType.TAX_COLLECTOR:
                case CastleData.RoomType.ALCHEMICAL_WORKSHOP:
                    switch (resourceType)
                    {
                        case ResourceType.MANA:
                            storageStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEMANA"));
                            break;
                        case ResourceType.GOLD:
                            storageStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEGOLD"));
                            break;
                    }
                    // Production rooms report the amount they hold through the castle manager. The
                    // cast requires these room types to be stored as ProductionRoomData, or it
                    // throws InvalidCastException.
                    storageStat.SetAmountFormatedFilling(Singleton.CastleManager.GetProductionRoomResourceQuantity(((CastleData.ProductionRoomData)roomData)), Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(roomData.BalconomyId, roomData.Level, resourceType.ToString()));
                    break;
                // Any other room type with capacity shows a generic capacity row, comparing this
                // level with the maximum level.
                default:
                    storageStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_6"));
                    storageStat.SetAmountText(roomLevelData.capacity, maxRoomLevelData.capacity);
                break;
                    
            }

        }

        // production rate of house
        if (roomLevelData.productionRate != 0.0f)
        {
            // Slot 2 is shared by the throne's mana row, production rate, catapult health and
            // explorer range. When several apply, the one written last in this method is what
            // shows.
            PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl productionStat = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();

            productionStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_7"));
            // Both rates are multiplied by 60*60 = 3600 before display. For example, a rate of 0.5
            // shows as 1800.
            productionStat.SetProductionText(roomLevelData.productionRate*(60*60), maxRoomLevelData.productionRate*(60*60));

        }
        
        // damage of defensive rooms 
        if (roomLevelData.damageValue != 0)
        {
            // Slot 3 shows damage only for rooms whose level has a non-zero damage value.
            PrimaryStatsContainer.alignedControls[3].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl damageStat = PrimaryStatsContainer.alignedControls[3].GetComponent<PrimaryStatControl>();
            damageStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_8"));
            damageStat.SetAmountText(roomLevelData.damageValue, maxRoomLevelData.damageValue);
        }
        // extra info specific for the catapult
        if(roomData.Type == CastleData.RoomType.CATAPULT_WORKSHOP)
        {
            // Catapult health is read by level through a stat lookup, not from the room's own
            // level data. It then overwrites anything already placed in slot 2.
            int healthLvl12 = Singleton.DataManager.BalconomyManager.Viewer.GetCatapultStatAtLevel(roomLevelData.level, "HEALTH");
            int healthLvl12Mac = Singleton.DataManager.BalconomyManager.Viewer.GetCatapultStatAtLevel(maxRoomLevelData.level, "HEALTH");
           
            PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl health12 = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
            health12.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_11"));
            health12.SetAmountText(healthLvl12, healthLvl12Mac);
        }
        // extra info specific for the explorer hut
        if (roomData.Type == CastleData.RoomType.EXPLORER)
        {
            // One is subtracted from the cloud range before display. For example, a lookup result
            // of 5 shows as 4, and the maximum level value gets the same adjustment.
            int radarRange = Singleton.DataManager.BalconomyManager.Viewer.GetRadarCloudRange(roomLevelData.level) - 1;
            int radarRangeMac = Singleton.DataManager.BalconomyManager.Viewer.GetRadarCloudRange(maxRoomLevelData.level) - 1;

            // The explorer's range is written to slot 2 last, so it replaces any production or
            // catapult text there.
            PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl range = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
            range.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_12"));
            range.SetAmountText(radarRange, radarRangeMac);
            
        }

        // activate and set the secondary stat visual control as needed
        if (roomLevelData.effectRange != 0)
        {
            // Range uses secondary slot 1, and only when the level's effect range is non-zero. All
            // other secondary slots stay hidden for rooms.
            SecondaryStatsContainer.alignedControls[1].GetComponent<BaseControl>().Activate(true);
            SecondaryStatControl rangeInfo = SecondaryStatsContainer.alignedControls[1].GetComponent<SecondaryStatControl>();
            rangeInfo.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_2"), roomLevelData.effectRange.ToString());
        }
    }


    /// <summary>
    /// Shows a room from its data alone. Every row compares the recorded level with the maximum
    /// level and shows no live fill or production amounts, and the under-construction state changes
    /// only how the preview is drawn.
    /// </summary>
    private void PrepareWindowForRoomDescription(CastleDataManager.CastleData.RoomData RoomData)
    {
        // The level is always the one stored in RoomData. There is no next-level lookup here,
        // unlike the branch for a placed room.
        BalconomyDataManager.RoomLevel roomLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetRoomLevelData(RoomData.BalconomyId, RoomData.Level);
        BalconomyDataManager.RoomLevel maxRoomLevelData = Singleton.DataManager.BalconomyManager.Viewer.GetRoomMaxLevelData(RoomData.BalconomyId);

        // get the description 
        DescriptionText.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetRoomDescription(RoomData.BalconomyId), true, false, false, false);
        
        

        // Instantiate a new castle room that matches what we have in the castle
        CastleRoomRef = Singleton.DataManager.PrefabLoader.InstiantiateRoomPrefabInCurrentThemeForMode(RoomData.Type.ToString(), true);
        // The preview setup matches the placed-room branch: same placement, the same width then
        // height scale steps (60, 50 or 40), and the same removal on hide.
        CastleRoomRef.GetComponent<GuiRoom>().Initialize(RoomData.Name, RoomData.BalconomyId, RoomData.Type, RoomData.Level, RoomData.IsUnderConstruction);
        CastleRoomRef.transform.parent = transform;
        CastleRoomRef.transform.position = RoomPrefabDestination.transform.position; // good spot for the popup
        float newScale = 60.0f; // scale to whatever makes sense, in order to display room as big as possible
        // for a more appropriate scale, taking it from 60 to 50 or 40, depending what dimensions has the selected room
        if (CastleRoomRef.GetComponent<GuiRoom>().RoomWidth > 3)
        {
            newScale = 50.0f;
        }
        // Height is checked after width, so a room that is 3 or more high always ends at scale 40,
        // whatever its width.
        if (CastleRoomRef.GetComponent<GuiRoom>().RoomHeight >= 3)
        {
            newScale = 40.0f;
        }
        CastleRoomRef.transform.localScale = new Vector3(newScale, newScale, 1.0f);

        // override sprite to not be used (for now)
        DescribedObjectSprite.GetComponent<BaseGraphicControl>().Activate(false);

        // add it to the popup's parent bc it is a gameobject that has a base gfx control, needs to be managed as normal
        BaseControlContainer.StaticAddControlToParent(CastleRoomRef.GetComponent<BaseControl>());

        // Undoes the projectile branch's 2.5 scale on the shared sprite.
        DescribedObjectSprite.GetComponent<tk2dSprite>().scale = new Vector3(1.0f, 1.0f, 1.0f);
        // set title
        popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName(RoomData.BalconomyId) + " (" + Singleton.TextManager.GetText("LEVELINFO") + RoomData.Level.ToString() + ")", false, false, false, false);
        

        // -- PRIMARY STATS
        // health
        PrimaryStatsContainer.alignedControls[0].GetComponent<BaseControl>().Activate(true);
        PrimaryStatControl healthStat = PrimaryStatsContainer.alignedControls[0].GetComponent<PrimaryStatControl>();
        healthStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_9"));
        // Unlike the placed-room branch, health here is shown against the maximum level's
        // hitpoints, so the meter shows progress toward the top level.
        healthStat.SetAmountText(roomLevelData.hitpoints, maxRoomLevelData.hitpoints);

        // this is to make a distinction between a valid room section (like the treasury room)
        // and a decorator room invalid, at least thus far
        if (roomLevelData.capacity != 0)
        {
            PrimaryStatsContainer.alignedControls[1].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl storageStat = PrimaryStatsContainer.alignedControls[1].GetComponent<PrimaryStatControl>();

            // Each storage label here is built by joining the resource name text with the
            // STATSINFO_4 text.
            switch (RoomData.Type)
            {
                case CastleData.RoomType.THRONE:
                    storageStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEGOLD") + Singleton.TextManager.GetText("STATSINFO_4"));
                    // For the throne, both gold and mana capacity are looked up by level from
                    // balance data. The current level is compared with the maximum level, in slots
                    // 1 and 2.
                    storageStat.SetAmountText(Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(RoomData.BalconomyId, roomLevelData.level, ResourceType.GOLD.ToString()), Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(RoomData.BalconomyId, maxRoomLevelData.level, ResourceType.GOLD.ToString()));
                    PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
                    PrimaryStatControl storageStat2 = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
                    storageStat2.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEMANA") + Singleton.TextManager.GetText("STATSINFO_4"));
                    storageStat2.SetAmountText(Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(RoomData.BalconomyId, roomLevelData.level, ResourceType.MANA.ToString()), Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity(RoomData.BalconomyId, maxRoomLevelData.level, ResourceType.MANA.ToString()));
                    break;
                // Ammo storage shows its own level's capacity, not the castle-wide totals used by
                // the placed-room branch.
                case CastleData.RoomType.AMMO_STORAGE:
                    storageStat.SetStatDescription(Singleton.TextManager.GetText("AMMOCAPACITY"));
                    storageStat.SetAmountText(roomLevelData.capacity, maxRoomLevelData.capacity);
                    break;
                // The storage and production room types each map to one fixed resource label. All
                // of them show capacity at this level against the maximum level.
                case CastleData.RoomType.MANA_POTION_STORAGE:
                    storageStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEMANA") + Singleton.TextManager.GetText("STATSINFO_4"));
                    storageStat.SetAmountText(roomLevelData.capacity, maxRoomLevelData.capacity);
                    break;
                case CastleData.RoomType.TREASURY_VAULT:
                    storageStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEGOLD") + Singleton.TextManager.GetText("STATSINFO_4"));
                    storageStat.SetAmountText(roomLevelData.capacity, maxRoomLevelData.capacity);
                break;
             case CastleData.RoomType.ALCHEMICAL_WORKSHOP:
                    storageStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEMANA") + Singleton.TextManager.GetText("STATSINFO_4"));
                    storageStat.SetAmountText(roomLevelData.capacity, maxRoomLevelData.capacity);
                break;
                 case CastleData.RoomType.TAX_COLLECTOR:
                    storageStat.SetStatDescription(Singleton.TextManager.GetText("RESOURCENAMEGOLD") + Singleton.TextManager.GetText("STATSINFO_4"));
                    storageStat.SetAmountText(roomLevelData.capacity, maxRoomLevelData.capacity);
                break;
                // Types with no case of their own fall back to the generic capacity label.
                default:
                    storageStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_6"));
                    storageStat.SetAmountText(roomLevelData.capacity, maxRoomLevelData.capacity);
                break;
                    
            }

        }

        // mine income
        if (roomLevelData.productionRate != 0.0f)
        {
            // Slot 2 is shared here by the throne's mana row, income and catapult health. The
            // block that runs later in this method decides the final text.
            PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl incomeStat = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
            incomeStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_7"));
            // Both rates are scaled by 3600 before display, so a rate of 0.25 shows as 900.
            incomeStat.SetProductionText(roomLevelData.productionRate*(60*60), maxRoomLevelData.productionRate*(60*60));
        }
        
        // damage of defensive rooms 
        if (roomLevelData.damageValue != 0)
        {
            PrimaryStatsContainer.alignedControls[3].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl damageStat = PrimaryStatsContainer.alignedControls[3].GetComponent<PrimaryStatControl>();
            damageStat.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_8"));
            damageStat.SetAmountText(roomLevelData.damageValue, maxRoomLevelData.damageValue);
        }
        // extra info specific for the catapult
        if(RoomData.Type == CastleData.RoomType.CATAPULT_WORKSHOP)
        {
            // Catapult health comes from the stat lookup at the current and maximum levels, and it
            // overwrites slot 2. This method has no explorer range case.
            int healthLvl12 = Singleton.DataManager.BalconomyManager.Viewer.GetCatapultStatAtLevel(roomLevelData.level, "HEALTH");
            int healthLvl12Mac = Singleton.DataManager.BalconomyManager.Viewer.GetCatapultStatAtLevel(maxRoomLevelData.level, "HEALTH");
            PrimaryStatsContainer.alignedControls[2].GetComponent<BaseControl>().Activate(true);
            PrimaryStatControl health12 = PrimaryStatsContainer.alignedControls[2].GetComponent<PrimaryStatControl>();
            health12.SetStatDescription(Singleton.TextManager.GetText("STATSINFO_11"));
            health12.SetAmountText(healthLvl12, healthLvl12Mac);
        }

        // activate and set the secondary stat visual control as needed
        if (roomLevelData.effectRange != 0)
        {
            // Effect range uses secondary slot 1 and is shown only when it is non-zero.
            SecondaryStatsContainer.alignedControls[1].GetComponent<BaseControl>().Activate(true);
            SecondaryStatControl rangeInfo = SecondaryStatsContainer.alignedControls[1].GetComponent<SecondaryStatControl>();
            rangeInfo.SetSecondaryStat(Singleton.TextManager.GetText("STATSINFO_2"), roomLevelData.effectRange.ToString());
        }
    }

    /// <summary>
    /// Clicks go to the base popup first.
    /// </summary>
    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
        // No button name gets extra handling here, so every click ends in the default case.
        switch (button.name)
        {
            default:
                break;
        }
    }
}
