/*
 * Tracks the player's resources and the loot taken in battle or scout scenes. Gold and mana totals
 * live in castle data and rubies in the profile. After each add or remove,
 * DistributeValueEvenlyAcrossStorages spreads the total over the storage rooms, sorted by capacity
 * with QuickSort, and raises OnResourceCountChanged. When a battle or scout scene begins, the
 * enemy's stored amounts are spread the same way over its own storages, capped to their capacity,
 * and added to its production-room amounts to give the totals that can be stolen. Loot builds up
 * in counters through AddLootedResources or StealAllResources and only reaches storage when
 * CollectStolenResources runs.
 */
using UnityEngine;
using System.Collections.Generic;
using BitcodeDLLGateway;

public class ResourceManager : BaseSingletonObject
{
    public delegate void ResourceCountChanged();
    /// <summary>
    /// Each event starts with an empty delegate, so raising it never needs a null check, even with
    /// no subscribers.
    /// </summary>
    public event ResourceCountChanged OnResourceCountChanged = delegate { };
    public delegate void ResourceRoomCollected( BaseResourceProductionRoomEdit productionRoomRef );
    public event ResourceRoomCollected OnResourceRoomCollected = delegate { };
    public delegate void ChangeLootData( int playerGold, int playerMana, int playerGoldMax, int playerManaMax, int goldToLoot, int manaToLoot, int goldLooted, int manaLooted, BaseRoomBattle roomRef, int resourcesLootedFromRoom );
    /// <summary>
    /// Argument order: displayed player gold and mana, their capacities, gold and mana still to
    /// steal, gold and mana looted so far, the room looted (or null), and the amount taken from it.
    /// </summary>
    public event ChangeLootData OnLootChange = delegate { };

    /// <summary>
    /// Loot counters are zeroed at the start of each battle or scout scene and added to storage
    /// only by CollectStolenResources.
    /// </summary>
    private int _iGoldLooted = 0;
    public int GoldLooted
    {
        get { return _iGoldLooted; }
        private set { _iGoldLooted = value; } 
    }

    private int _iManaLooted = 0;
    public int ManaLooted
    {
        get { return _iManaLooted; }
        private set { _iManaLooted = value; }
    }

    /// <summary>
    /// Snapshot of the player's own totals taken at scene start; the capacities are re-read on each
    /// loot change.
    /// </summary>
    private int _iPlayerGold = 0;
    private int _iPlayerMana = 0;
    private int _iPlayerGoldCapacity = 0;
    private int _iPlayerManaCapacity = 0;
    /// <summary>
    /// Whole amounts available to steal from the enemy: storage contents capped to storage
    /// capacity, plus what sits in production rooms.
    /// </summary>
    private int _iGoldToSteal = 0;
    private int _iManaToSteal = 0;
    public int GoldToSteal { get { return _iGoldToSteal; } }
    public int ManaToSteal { get { return _iManaToSteal; } }

    private const float RESOURCE_PERCENTAGE_TO_STEAL = 0.3f;

    private void OnLevelStaticManagers( ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase )
    {
        // Only battle and scout scenes at their BEGIN phase set up loot; every other scene or
        // phase leaves the counters as they are.
        if ( sceneType == ScenesManager.ESceneType.SCENE_BATTLE ||
             sceneType == ScenesManager.ESceneType.SCENE_SCOUT )
        {
            if ( phase == ScenesManager.LevelStatePhase.BEGIN )
            {
                ResetLootedResources();

                int iGoldToDistribute = Singleton.DataManager.CastleManager.EnemyCastleViewer.GetResourceTypeQuantity( ResourceType.GOLD.ToString() );
                int iManaToDistribute = Singleton.DataManager.CastleManager.EnemyCastleViewer.GetResourceTypeQuantity( ResourceType.MANA.ToString() );
                // The returned amounts are capped to the enemy's storage capacity, so stored
                // resources beyond what its rooms hold cannot be stolen.
                iGoldToDistribute = DistributeEnemyResourcesEvenlyAcrossStorages( ResourceType.GOLD, iGoldToDistribute );
                iManaToDistribute = DistributeEnemyResourcesEvenlyAcrossStorages( ResourceType.MANA, iManaToDistribute );


                int iGoldInProduction = Singleton.DataManager.CastleManager.EnemyCastleViewer.GetResourceTypeTotalQuantityInProductionRooms( ResourceType.GOLD.ToString() );
                int iManaInProduction = Singleton.DataManager.CastleManager.EnemyCastleViewer.GetResourceTypeTotalQuantityInProductionRooms( ResourceType.MANA.ToString() );
                _iGoldToSteal = iGoldInProduction + iGoldToDistribute;
                _iManaToSteal = iManaInProduction + iManaToDistribute;

                _iPlayerGold = Singleton.ResourceManager.GetQuantityOfResourceOfType( ResourceType.GOLD );
                _iPlayerMana = Singleton.ResourceManager.GetQuantityOfResourceOfType( ResourceType.MANA );
                _iPlayerGoldCapacity = Singleton.ResourceManager.GetStorageCapacityOfResourceOfType( ResourceType.GOLD );
                _iPlayerManaCapacity = Singleton.ResourceManager.GetStorageCapacityOfResourceOfType( ResourceType.MANA );

                // The looted counters were just reset, so this first update reports the full
                // totals as still to steal, with no room and zero taken.
                OnLootChange(   _iPlayerGold + _iGoldLooted, _iPlayerMana + _iManaLooted,
                                _iPlayerGoldCapacity, _iPlayerManaCapacity,
                                _iGoldToSteal - _iGoldLooted, _iManaToSteal - _iManaLooted,
                                _iGoldLooted, _iManaLooted, null, 0 );
            }
        }
    }

    public void ResetLootedResources()
    {
        _iGoldLooted = 0;
        _iManaLooted = 0;
    }

    /// <summary>
    /// Adds a room's loot to the running counters and reports the new state. A null room is
    /// ignored. Types other than gold or mana change no counter but still raise OnLootChange.
    /// </summary>
    public void AddLootedResources( int resorucesToLoot, ResourceType resourceType, BaseRoomBattle roomRef )
    {
        if ( roomRef == null )
        {
            return;
        }

        if ( resourceType == ResourceType.GOLD )
        {
            _iGoldLooted += resorucesToLoot;
            if ( Singleton.ReplayManager.IsRecording )
            {
                // RegisterResourceEvent takes mana first and gold second, so gold goes in the
                // second slot here and mana in the first below.
                RegisterResourceEvent( 0, resorucesToLoot, roomRef.transform.position ); //for the replay
            }
        }
        else if ( resourceType == ResourceType.MANA )
        {
            _iManaLooted += resorucesToLoot;
            if ( Singleton.ReplayManager.IsRecording )
            {
                RegisterResourceEvent( resorucesToLoot, 0, roomRef.transform.position ); //for the replay
            }
        }

        // The shown amount is capped by the capacity cached before the re-read below. Example:
        // gold 800, capacity 1000, looted 300 gives min(1100, 1000) = 1000.
        int iGold = Mathf.Min( _iPlayerGold + _iGoldLooted, _iPlayerGoldCapacity );
        int iMana = Mathf.Min( _iPlayerMana + _iManaLooted, _iPlayerManaCapacity );
        _iPlayerGoldCapacity = Singleton.ResourceManager.GetStorageCapacityOfResourceOfType( ResourceType.GOLD );
        _iPlayerManaCapacity = Singleton.ResourceManager.GetStorageCapacityOfResourceOfType( ResourceType.MANA );
        OnLootChange(   iGold, iMana, _iPlayerGoldCapacity, _iPlayerManaCapacity,
                        _iGoldToSteal - _iGoldLooted, _iManaToSteal - _iManaLooted,
                        _iGoldLooted, _iManaLooted, roomRef, resorucesToLoot );
    }

    /// <summary>
    /// Marks everything as looted at once, so the amounts still to steal are reported as 0 and no
    /// room is named.
    /// </summary>
    public void StealAllResources()
    {
        _iGoldLooted = _iGoldToSteal;
        _iManaLooted = _iManaToSteal;

        int iGold = Mathf.Min( _iPlayerGold + _iGoldLooted, _iPlayerGoldCapacity );
        int iMana = Mathf.Min( _iPlayerMana + _iManaLooted, _iPlayerManaCapacity );

        _iPlayerGoldCapacity = Singleton.ResourceManager.GetStorageCapacityOfResourceOfType( ResourceType.GOLD );
        _iPlayerManaCapacity = Singleton.ResourceManager.GetStorageCapacityOfResourceOfType( ResourceType.MANA );
        OnLootChange(   iGold, iMana, _iPlayerGoldCapacity, _iPlayerManaCapacity,
                        0, 0, _iGoldLooted, _iManaLooted, null, 0 );
    }

    /// <summary>
    /// Builds a replay event holding the amounts stolen and the room position, and hands it to the
    /// replay manager.
    /// </summary>
    private void RegisterResourceEvent( int manaStolen, int goldStolen, Vector3 roomPos )
    {
        ReplayManager.ResourceReplayEvent resourcesEvent = new ReplayManager.ResourceReplayEvent();
        resourcesEvent.ResourceGold = goldStolen;
        resourcesEvent.ResourceMana = manaStolen;
        resourcesEvent.Position = roomPos;
        Singleton.ReplayManager.RegisterAndInitEvent( resourcesEvent );
    }

    /// <summary>
    /// AddResourceToStorage caps each amount at the free space, so loot beyond capacity is lost.
    /// </summary>
    public void CollectStolenResources()
    {
        AddResourceToStorage( ResourceType.GOLD, _iGoldLooted );
        AddResourceToStorage( ResourceType.MANA, _iManaLooted );
    }

    /// <summary>
    /// Saves the totals available to steal so that a replay can rebuild the loot figures.
    /// </summary>
    private void OnCollectReplayDataToSave( DataManager.ReplayDataManager.ReplayData replayData )
    {
        //amounts for looting
        replayData.GoldToSteal = _iGoldToSteal;
        replayData.ManaToSteal = _iManaToSteal;
    }

    /// <summary>
    /// Returns the amount placed in the storage rooms, which is capped at their capacity.
    /// </summary>
    private int DistributeEnemyResourcesEvenlyAcrossStorages( ResourceType resType, int value )
    {
        int iTotalValueTodistribute = value;

        // If the enemy castle data is invalid, the amount is returned unchanged and nothing is
        // written to any room.
        if ( Singleton.DataManager.CastleManager.EnemyCastleViewer.IsCastleDataValid() == true )
        {
            List<DataManager.CastleDataManager.CastleData.StorageRoomData> allStorageRoomData = Singleton.DataManager.CastleManager.EnemyCastleViewer.GetStorageRoomsListForResourceType( resType );

            
            // Only rooms above level 0 that hold an entry for this resource add to the total
            // capacity.
            int iStorageCapacity = 0;
            for ( int i = 0; i < allStorageRoomData.Count; i++ )
            {
                if ( allStorageRoomData[i].Level <= 0 )
                {
                    continue;
                }
                for ( int j = 0; j < allStorageRoomData[i].ResourcesList.Count; j++ )
                {
                    if ( allStorageRoomData[i].ResourcesList[j].ResourceType == resType.ToString() )
                    {
                        iStorageCapacity += Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity( allStorageRoomData[i].BalconomyId, allStorageRoomData[i].Level, resType.ToString() );
                    }
                }
            }
            if ( iTotalValueTodistribute > iStorageCapacity ) //if we can stor all the resources no need for the restalgo
            {
                iTotalValueTodistribute = iStorageCapacity;
            }
            value = iTotalValueTodistribute;
            // With no storage rooms the capacity is 0, so the capped value, at most 0, is
            // returned.
            if ( allStorageRoomData.Count > 0 ) // dont sort if obsolete
            {
                // Ascending capacity order lets the smallest rooms fill first, so any overflow
                // passes to the larger rooms that come later.
                QuickSort( allStorageRoomData, 0, allStorageRoomData.Count - 1, resType );
            }
            else
            {
                return value;
            }

            for ( int i = 0; i < allStorageRoomData.Count; i++ )
            {
                // Even share of what is left over the rooms not yet filled; the int division
                // already floors. Example: 900 over capacities 100, 400 and 1000 gives shares 300,
                // 400 and 400. The stores are 100, 400 and 400, with the 200 overflow carried
                // forward.
                int iValueToAssigneToRoom = (int)Mathf.Floor( (float)( iTotalValueTodistribute / ( allStorageRoomData.Count - i ) ) );
                int iLeft = 0;
                int iStorageRoomCapacity = Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity( allStorageRoomData[i].BalconomyId, allStorageRoomData[i].Level, resType.ToString() );
                if ( iStorageRoomCapacity <= iValueToAssigneToRoom )
                {
                    iLeft = iValueToAssigneToRoom - iStorageRoomCapacity;
                }

                for ( int k = 0; k < allStorageRoomData[i].ResourcesList.Count; k++ )
                {
                    if ( allStorageRoomData[i].ResourcesList[k].ResourceType == resType.ToString() )
                    {
                        // The quantity is written straight into the enemy room data entries that
                        // the viewer returned.
                        allStorageRoomData[i].ResourcesList[k].Quantity = iValueToAssigneToRoom - iLeft;
                    }
                }

                // Removes only what was actually stored, so a capped room's overflow stays in the
                // total for the next room.
                iTotalValueTodistribute = iTotalValueTodistribute - iValueToAssigneToRoom + iLeft;
            }
        }
        return value;
    }

    #region Static Functions

    /// <summary>
    /// Hooks scene, castle and replay-save callbacks. DeinitInternal removes the same four.
    /// </summary>
    protected override void InitInternal()
    {
        base.InitInternal();
        Singleton.CastleManager.OnCastleRoomEvent += OnCastleRefresh;
        Singleton.ScenesManager.OnLevelStaticManagers += OnLevelStaticManagers;
        Singleton.DataManager.ReplayData.OnCollectReplayDataToSave += OnCollectReplayDataToSave;
        Singleton.DataManager.CastleManager.OnCastleDataRefresh += OnCastleDataRefresh;
    }

    protected override void DeinitInternal()
    {
        // Unhooking is skipped when Singleton is no longer valid.
        if ( Singleton.IsValid )
        {
            Singleton.CastleManager.OnCastleRoomEvent -= OnCastleRefresh;
            Singleton.ScenesManager.OnLevelStaticManagers -= OnLevelStaticManagers;
            Singleton.DataManager.ReplayData.OnCollectReplayDataToSave -= OnCollectReplayDataToSave;
            Singleton.DataManager.CastleManager.OnCastleDataRefresh -= OnCastleDataRefresh;
        }
        base.DeinitInternal();
    }

    public int GetFreeSpaceOfResourceOfType( ResourceType type )
    {
        // The result is negative if the stored quantity exceeds capacity.
        return   GetStorageCapacityOfResourceOfType( type ) - GetQuantityOfResourceOfType( type );
    }

    /// <summary>
    /// Gets the quantity of a resource type.
    /// </summary>
    /// <returns>The quantity of resource of type.</returns>
    /// <param name="type">The resource type.</param>
    public int GetQuantityOfResourceOfType( ResourceType type )
    {
        // Rubies are the profile's hard currency, not a stored castle resource.
        if ( type == ResourceType.RUBY )
        {
            return Singleton.DataManager.ProfileManager.Viewer.GetHard();
        }

        return Singleton.DataManager.CastleManager.Viewer.GetResourceTypeQuantity( type.ToString() );
    }

    /// <summary>
    /// Gets the total storage capacity of the specified type
    /// </summary>
    /// <returns>The storage capacity of the specified type.</returns>
    /// <param name="type">The resource type.</param>
    public int GetStorageCapacityOfResourceOfType( ResourceType type )
    {
        int iResourceStorageCapacity = 0;

        // Returns 0 when the player's castle data is invalid. Otherwise it sums the capacity of
        // every storage room above level 0 that holds this resource.
        if ( Singleton.DataManager.CastleManager.Viewer.IsCastleDataValid() == true )
        {
            List<DataManager.CastleDataManager.CastleData.StorageRoomData> allStorageRoomData = Singleton.DataManager.CastleManager.Viewer.GetStorageRoomsListForResourceType( type );
            for ( int i = 0; i < allStorageRoomData.Count; i++ )
            {
                if ( allStorageRoomData[i].Level <= 0 )
                {
                    continue;
                }

                for ( int j = 0; j < allStorageRoomData[i].ResourcesList.Count; j++ )
                {
                    if ( allStorageRoomData[i].ResourcesList[j].ResourceType == type.ToString() )
                    {
                        iResourceStorageCapacity += Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity( allStorageRoomData[i].BalconomyId, allStorageRoomData[i].Level, type.ToString() );
                    }
                }
            }
        }

        return iResourceStorageCapacity;
    }

    public void AddResourceToStorage( ResourceType resType, int quantity )
    {
        int iFreeSpaceForResource = GetFreeSpaceOfResourceOfType( resType );

        // If the quantity does not fit, only the free space is added, and the excess is dropped.
        if ( iFreeSpaceForResource >= quantity )
        {
            Singleton.DataManager.CastleManager.Writer.AddResourceQuantity( resType.ToString(), quantity );
        }
        else
        {
            Singleton.DataManager.CastleManager.Writer.AddResourceQuantity( resType.ToString(), iFreeSpaceForResource );
        }

        // Re-spreads the new total over the rooms, which also raises OnResourceCountChanged, then
        // pushes profile data.
        DistributeValueEvenlyAcrossStorages( resType, Singleton.DataManager.CastleManager.Viewer.GetResourceTypeQuantity( resType.ToString() ) );
        Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
    }

    /// <summary>
    /// Returns false and changes nothing when the player holds less than iQuantity. Rubies go
    /// through AddHardCurrency with a negative value.
    /// </summary>
    public bool RemoveResourceQuantity( ResourceType resourceType, int iQuantity)
    {
        if ( resourceType == ResourceType.RUBY )
        {
            if ( iQuantity <= Singleton.DataManager.ProfileManager.Viewer.GetHard() )
            {
                Singleton.ResourceManager.AddHardCurrency( -iQuantity );
                return true;
            }
            return false;
        }

        // Gold and mana are subtracted from the castle total, then re-spread across the storages
        // and pushed, as in AddResourceToStorage.
        if ( iQuantity <= GetQuantityOfResourceOfType( resourceType))
        {
            Singleton.DataManager.CastleManager.Writer.AddResourceQuantity( resourceType.ToString(), -iQuantity );
            DistributeValueEvenlyAcrossStorages( resourceType, Singleton.DataManager.CastleManager.Viewer.GetResourceTypeQuantity( resourceType.ToString() ) );
            Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets each player storage room's stored amount so that the rooms together hold value, capped
    /// to total capacity, using the same fill as the enemy distribution.
    /// </summary>
    public void DistributeValueEvenlyAcrossStorages( ResourceType resType, int value )
    {
        int iTotalValueTodistribute =   value;

        if ( Singleton.DataManager.CastleManager.Viewer.IsCastleDataValid() == true )
        {
            List<DataManager.CastleDataManager.CastleData.StorageRoomData> allStorageRoomData = Singleton.DataManager.CastleManager.Viewer.GetStorageRoomsListForResourceType( resType );
            int iResourceStorageCapacity = GetStorageCapacityOfResourceOfType( resType );
            if ( iTotalValueTodistribute > iResourceStorageCapacity ) //if we can stor all the resources no need for the rest algo
            {
                iTotalValueTodistribute = iResourceStorageCapacity;
            }
            // With no storage rooms the method returns here, without raising
            // OnResourceCountChanged.
            if ( allStorageRoomData.Count > 0 ) // dont sort if obsolete
            {
                QuickSort( allStorageRoomData, 0, allStorageRoomData.Count - 1, resType );
            }
            else
            {
                return;
            }

            for ( int i = 0; i < allStorageRoomData.Count; i++ )
            {
                // Integer share of the remainder. Example: 10 over three large rooms gives 3, then
                // 7/2 = 3, then 4, so the last room takes the rounding remainder.
                int iValueToAssigneToRoom = (int)Mathf.Floor( (float)( iTotalValueTodistribute / ( allStorageRoomData.Count - i ) ) );
                int iLeft = 0;
                int iStorageRoomCapacity = Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity( allStorageRoomData[i].BalconomyId, allStorageRoomData[i].Level, resType.ToString() );
                if ( iStorageRoomCapacity <= iValueToAssigneToRoom )
                {
                    iLeft = iValueToAssigneToRoom - iStorageRoomCapacity;
                }

                // Each room gets its share, or its capacity when the share is larger.
                Singleton.DataManager.CastleManager.Writer.SetResourcesInStorageRoom( resType.ToString(), iValueToAssigneToRoom - iLeft, allStorageRoomData[i] );

                iTotalValueTodistribute =   iTotalValueTodistribute - iValueToAssigneToRoom + iLeft;
            }
        }

        // Raised even when the castle data is invalid and no room was written.
        OnResourceCountChanged();
    }

    /// <summary>
    /// Sorts the list in place, in ascending room capacity for resType, by partitioning around the
    /// middle element's capacity. Capacity is looked up again on each comparison.
    /// </summary>
    public static void QuickSort( List<DataManager.CastleDataManager.CastleData.StorageRoomData> array, int left, int right, ResourceType resType )
    {
        int i = left;
        int j = right;
        DataManager.CastleDataManager.CastleData.StorageRoomData middle = array[( left + right ) / 2];
        int middleCapacity = Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity( middle.BalconomyId, middle.Level, resType.ToString() );

        while ( i < j )
        {

            while ( Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity( array[i].BalconomyId, array[i].Level, resType.ToString() ) < middleCapacity ) i++;
            while ( Singleton.DataManager.BalconomyManager.Viewer.GetRoomCapacity( array[j].BalconomyId, array[j].Level, resType.ToString() ) > middleCapacity ) j--;

            // Swaps the out-of-place pair and moves both indices past it before the next scan.
            if ( i <= j )
            {
                var temp = array[i];
                array[i++] = array[j];
                array[j--] = temp;
            }
        }

        //calling for the rest of the arrays
        if ( left < j ) QuickSort( array, left, j, resType );
        // Recursion covers the left part up to j and the right part from i.
        if ( i < right ) QuickSort( array, i,right, resType );
    }

    #endregion

    /// <summary>
    /// A negative value spends hard currency. RemoveResourceQuantity relies on this for rubies.
    /// </summary>
    public void AddHardCurrency( int value )
    {
        Singleton.DataManager.ProfileManager.Writer.ChangeMoney( value );
        OnResourceCountChanged();
        Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
    }

    //distribute the resources on any storage buidling finished construction callback
    private void OnCastleRefresh( CastleManager.RoomEventType eventState, GameObject roomRef ) 
    {
        // A newly built storage room changes capacity, so both gold and mana are re-spread over
        // the rooms.
        if ( eventState == CastleManager.RoomEventType.ROOM_CONSTRUCTION_FINISHED  )
        {
            DistributeValueEvenlyAcrossStorages( ResourceType.GOLD, GetQuantityOfResourceOfType( ResourceType.GOLD ) );
            DistributeValueEvenlyAcrossStorages( ResourceType.MANA, GetQuantityOfResourceOfType( ResourceType.MANA ) );
        }
    }

    private void OnCastleDataRefresh( DataManager.CastleDataManager.CastleRefreshDataType refreshedDataType )
    {
        // Only a full castle data refresh triggers the re-spread; partial refresh types are
        // ignored.
        if ( refreshedDataType == DataManager.CastleDataManager.CastleRefreshDataType.ALL )
        {
            DistributeValueEvenlyAcrossStorages( ResourceType.GOLD, GetQuantityOfResourceOfType( ResourceType.GOLD ) );
            DistributeValueEvenlyAcrossStorages( ResourceType.MANA, GetQuantityOfResourceOfType( ResourceType.MANA ) );
        }
    }

    /// <summary>
    /// Raises OnResourceRoomCollected for listeners of production room collection.
    /// </summary>
    public void CallResourceRoomCollected( BaseResourceProductionRoomEdit roomRef )
    {
        OnResourceRoomCollected( roomRef );
    }


    /// <summary>
    /// Member names become resource keys through ToString for castle and capacity lookups, so
    /// renaming a member changes the key. NOT_SET is 0 and the rest follow as 1 to 4.
    /// </summary>
    public enum ResourceType
    {
        NOT_SET = 0,
        GOLD,
        MANA,
        RUBY,
        THRONE,
    }
}
