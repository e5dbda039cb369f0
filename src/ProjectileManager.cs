/*
 * Manages the player's ammunition: a timed production queue, projectile research, and the per-type
 * stock used in battle. Persistent state lives in the castle data, read through Viewer and written
 * through Writer. The manager keeps two local mirrors of it, _productionProjectilesList and
 * _playerProjectilesList, and rebuilds them with RecreateProductionQueue and
 * InitializePlayerProjectilesList after changes such as production, cancellation, research and
 * profile refresh. Update drives the timers each frame: in battle it counts down cooldowns, and in
 * main and map scenes it advances production against real UTC time and finishes research when its
 * timer runs out. BaseProjectileData derives type, prefab, sprite, size, cooldown and production
 * time from a projectile ID and level.
 */
using System;
using System.Collections.Generic;
using static Usefull;
using Color = UnityEngine.Color;
using Time = UnityEngine.Time;
using static DataManager;
using UnityEngine;

public class ProjectileManager : BaseSingletonObject
{
	/// <summary>
	/// Carries one projectile and what happened to it. Within this class only PROJECTILE_PRODUCED
	/// is raised, from UpdateProduction, always with an Amount of 1.
	/// </summary>
	public class ProjectileProductionEvent
	{
		public enum EventType
		{
			PROJECTILE_ADDED_TO_QUEUE,
			PROJECTILE_PRODUCED,
			PROJECTILE_REMOVED_FROM_QUEUE
		}

		public BaseProjectileData ProducedProjectile;
		public EventType ProjectileProductionEventType;

		public ProjectileProductionEvent(BaseProjectileData ProjectileToProduce, ProjectileProductionEvent.EventType eventType)
		{
			ProducedProjectile = ProjectileToProduce;
			ProjectileProductionEventType = eventType;
		}
	}

	public delegate void AmmoResearchEvent();

	public delegate void StorageAmmoChangeEvent (List<BaseProjectileData> playerStorageAmmoList);

	public enum ProjectileGenericType
	{
		BIG,
		FAST,
		CLUSTER,
		SPONGE,
		CHAIN,
		ROCKET,
		DELAY_CLUSTER,
		DELAY_CLUSTER_DEBRIS,
		FIRE,
		BOOMERANG,
		CARPET,
		UNRECOGNIZED
	}

	/// <summary>
	/// Local mirror of the stored production queue. Entry 0 is the item currently being produced,
	/// and each entry's Amount counts the items of that type still to finish.
	/// </summary>
	private List<BaseProjectileData> _productionProjectilesList = new List<BaseProjectileData> ();
	/// <summary>
	/// One entry per projectile type the player has a level for. Amount holds how many are in
	/// storage, and CooldownTimeLeft is counted down during battle.
	/// </summary>
	private List<BaseProjectileData> _playerProjectilesList = new List<BaseProjectileData>();
	
	/// <summary>
	/// Both events start with an empty handler, so invoking them with no subscribers does not throw
	/// a NullReferenceException.
	/// </summary>
	public event AmmoResearchEvent OnAmmoResearchEvent = new AmmoResearchEvent(() => { });
	public event StorageAmmoChangeEvent OnStorageAmmoChangeEvent = new StorageAmmoChangeEvent(a => { });

	public ProjectileManager()
	{
	}

	/// <summary>
	/// Returns the text before the first underscore, e.g. "abc_1" gives "abc". An ID with no
	/// underscore is returned whole, and an empty string gives an empty string, because Split
	/// always yields at least one element.
	/// </summary>
	public string GetRawProjectileID (string Id)
	{
		string[] newId = Id.Split('_');
		return newId[0];
	}

	/// <summary>
	/// An Amount above 1 is treated as a request to fill all free ammo capacity. Amount becomes
	/// (total capacity - stored - in production) / SpaceRequirement using integer division: with
	/// total 50, stored 20 and in production 10, 20 is free, and a SpaceRequirement of 3 gives
	/// Amount 6. An Amount of 1 or less skips this step.
	/// </summary>
	public void ProduceProjectile(BaseProjectileData projectileToProduce)
	{
		if (projectileToProduce.Amount > 1)
		{
			var capacity = Singleton.DataManager.CastleManager.Viewer.GetTotalAmmoCapacity() - Singleton.DataManager.CastleManager.Viewer.GetAmmoCapacityInStorage() - Singleton.DataManager.CastleManager.Viewer.GetAmmoCapacityInProduction();
			projectileToProduce.Amount = capacity / projectileToProduce.SpaceRequirement;
			// No room for even one item, so nothing is charged, posted or queued.
			if (projectileToProduce.Amount == 0)
			{
				return;
			}
		}
		
		PriceBonusData priceBonus = new PriceBonusData(projectileToProduce, PriceBonusData.PBDType.PBD_PROJECTILE);
		
		// The ShoppingMall decides whether the price is paid. If it returns false, nothing is
		// posted or queued.
		if (Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(priceBonus) == true)
		{
			// One PostProduceAmmo request is sent per item, each stamped with the current UTC time
			// in day/month/year 24-hour form.
			for (int i = 0; i < projectileToProduce.Amount; ++i)
			{
				Usefull.Request.PostProduceAmmo(projectileToProduce.ID, Singleton.TimeMachine.GetRealUtcTime().ToString("dd/MM/yyyy HH:mm:ss"));
			}
			
			AddProjectilesToProductionQueue(projectileToProduce);
		}
	}

	private void AddProjectilesToProductionQueue(BaseProjectileData projectileToProduce)
	{
		// With an empty queue, the stored start timestamp is stale. Resetting it to now makes
		// UpdateProduction measure elapsed time from this enqueue, so the new item is not finished
		// at once from old time.
		if (Singleton.DataManager.CastleManager.Viewer.GetAmmoProductionList().Count == 0)
		{
			Singleton.DataManager.CastleManager.Writer.SetAmmoProductionStartTimestamp( Singleton.TimeMachine.GetRealUtcTime() );
		}

		Singleton.DataManager.CastleManager.Writer.AddProjectileToProductionQueue (projectileToProduce);

		// Resyncs the local mirror so UpdateProduction sees the new entry.
		RecreateProductionQueue ();
	}

	/// <summary>
	/// Cancels one item at the given queue index. The stored removal must succeed first; only then
	/// is a cancel posted and a single item's price returned with a factor of 1.0, whatever the
	/// Amount of the queued entry.
	/// </summary>
	public void CancelProducingProjectile (BaseProjectileData projectileToProduce, int iIndexInQueue)
	{
		bool removed = RemoveProjectileFromProductionQueue(projectileToProduce, iIndexInQueue);
		
		if (removed == false)
		{
			return;
		}
		
		// The copy constructor already forces Amount to 1, so the refund is computed for one item.
		BaseProjectileData cancelledProjectile = new BaseProjectileData(projectileToProduce);
		cancelledProjectile.Amount = 1;
		
		Usefull.Request.PostCancelAmmoProduction(cancelledProjectile.ID, iIndexInQueue);
		
		PriceBonusData priceBonus = new PriceBonusData(cancelledProjectile, PriceBonusData.PBDType.PBD_PROJECTILE);
		
		Singleton.ShoppingMall.IDecideToReturnThisPreciousPriceBonusData(priceBonus, 1.0f);

		RecreateProductionQueue ();
	}
	
	private bool RemoveProjectileFromProductionQueue(BaseProjectileData projectileToRemove, int iIndexInQueue)
	{
		return Singleton.DataManager.CastleManager.Writer.RemoveProjectileFromProductionQueue(projectileToRemove, iIndexInQueue);
	}

	/// <summary>
	/// Rebuilds the mirror from stored data. The new entries start with ProductionTimeLeftInSeconds
	/// at the full production time, so any partial progress is lost until the next UpdateProduction
	/// recalculates it.
	/// </summary>
	public void RecreateProductionQueue ()
	{
		_productionProjectilesList.Clear();
		List<CastleDataManager.CastleData.AmmoProductionData> storedProductionAmmo = Singleton.DataManager.CastleManager.Viewer.GetAmmoProductionList();
		for (int i = 0; i < storedProductionAmmo.Count; ++i)
		{
			BaseProjectileData projectile = new BaseProjectileData( storedProductionAmmo [i] );
			_productionProjectilesList.Add( projectile );
		}
	}
	
	/// <summary>
	/// Spends the seconds elapsed since the stored start timestamp on the queue head, one item at a
	/// time. Example: 25 s elapsed, head takes 10 s per item with Amount 3. Two items finish,
	/// leaving 5 s, and the timestamp moves to now-5 s. The third item is then left with
	/// ProductionTimeLeftInSeconds = 5. Does nothing while the local queue is empty.
	/// </summary>
	private void UpdateProduction()
	{
		if (_productionProjectilesList.Count == 0)
		{
			return;
		}
		
		TimeSpan timeBetween = Singleton.TimeMachine.GetRealUtcTime().Subtract((Singleton.DataManager.CastleManager.Viewer.GetProductionStartTimeStamp()));
		
		float timeLeftForProduction = (float)timeBetween.TotalSeconds;

		bool deltaTimeConsumed = false;

		// Exactly zero elapsed seconds skips the loop. Otherwise it ends by one of the breaks:
		// either the head cannot finish, or the queue runs out.
		while (timeLeftForProduction != 0)
		{
			if (_productionProjectilesList.Count != 0)
			{
				BaseProjectileData projectile = _productionProjectilesList[0];
				
				if (projectile.GetProductionTime() <= timeLeftForProduction)
				{
					timeLeftForProduction = timeLeftForProduction - projectile.GetProductionTime();

					// Amount counts the remaining items of the head entry, and the entry is
					// dropped when it reaches zero.
					projectile.Amount--;

					if (projectile.Amount <= 0)
					{
						_productionProjectilesList.RemoveAt(0);
					}
					
					// Storing the item rebuilds _playerProjectilesList and logs the production
					// analytics event.
					Singleton.ProjectileManager.AddProjectileToStorage(projectile);
					// Index 0 is the stored head, matching the local head just consumed.
					RemoveProjectileFromProductionQueue(projectile, 0);
					
					// A fresh copy with Amount 1 lets the event report exactly one produced item,
					// independent of the decremented entry.
					BaseProjectileData producedProjectileInfo = new BaseProjectileData(projectile);
					producedProjectileInfo.Amount = 1;

					Singleton.SiEventManager.RaiseSiEvent(new ProjectileProductionEvent(producedProjectileInfo, ProjectileProductionEvent.EventType.PROJECTILE_PRODUCED));

					deltaTimeConsumed = true;

					Usefull.Request.PostFinishProjectile(projectile.ID);

					// Backdating the start by the leftover seconds makes the next call count only
					// the time not yet spent, so seconds already used are not applied twice.
					Singleton.DataManager.CastleManager.Writer.SetAmmoProductionStartTimestamp( Singleton.TimeMachine.GetRealUtcTime().AddSeconds(-timeLeftForProduction) );
				}
				else
				{
					// Records partial progress for display and for GetTotalProductionTime, then
					// stops, because later entries wait for the head.
					projectile.ProductionTimeLeftInSeconds = projectile.GetProductionTime() - timeLeftForProduction;
					break;
				}
			}
			else
			{
				// The queue ran out in this call after at least one item finished. Leftover
				// seconds are discarded so a later enqueue starts fresh.
				if (deltaTimeConsumed == true)
				{
					Singleton.DataManager.CastleManager.Writer.SetAmmoProductionStartTimestamp( Singleton.TimeMachine.GetRealUtcTime() );
				}

				break;
			}
		}
	}

	/// <summary>
	/// Sums the remaining work: the head's remaining time plus its other items at full time, plus
	/// every other entry at full time × Amount. Example: head has 4 s left, 10 s per item, Amount
	/// 3, giving 4 + 10×2 = 24. A second entry of 5 s × 2 adds 10, for a total of 34.
	/// </summary>
	public float GetTotalProductionTime ()
	{
		if (_productionProjectilesList.Count <= 0)
		{
			return 0.0f;
		}
		
		float totalProductionTime = _productionProjectilesList[0].ProductionTimeLeftInSeconds + _productionProjectilesList[0].GetProductionTime() * (_productionProjectilesList[0].Amount - 1);
		
		for (int i = 1; i < _productionProjectilesList.Count; ++i)
		{
			totalProductionTime += _productionProjectilesList[i].GetProductionTime() * _productionProjectilesList[i].Amount;
		}
		
		return totalProductionTime;
	}

	/// <summary>
	/// Moves the start timestamp back one year, so UpdateProduction sees enough elapsed time to
	/// finish a queue shorter than that. The timestamp is then reset to now so the unused seconds
	/// are not carried forward.
	/// </summary>
	public void ImmediatelyFinishProduction ()
	{	
		Singleton.DataManager.CastleManager.Writer.SetAmmoProductionStartTimestamp(Singleton.DataManager.CastleManager.Viewer.GetProductionStartTimeStamp().AddYears( -1 ) );
		UpdateProduction ();
		Singleton.DataManager.CastleManager.Writer.SetAmmoProductionStartTimestamp( Singleton.TimeMachine.GetRealUtcTime() );
	}

	/// <summary>
	/// reductionPercentage is a fraction of the remaining total: 0.25 with 120 s remaining moves
	/// the start 30 s earlier, and the next UpdateProduction counts those seconds as elapsed. The
	/// server is sent the whole seconds, floored.
	/// </summary>
	public void ReduceProductionTimeByPercentage (float reductionPercentage)
	{
		float timeToReduce = GetTotalProductionTime() * reductionPercentage;

		DateTime calculatedProductionStartTime = Singleton.DataManager.CastleManager.Viewer.GetProductionStartTimeStamp();
		calculatedProductionStartTime = calculatedProductionStartTime.AddSeconds(-timeToReduce);

		Singleton.DataManager.CastleManager.Writer.SetAmmoProductionStartTimestamp(calculatedProductionStartTime);
		
		Usefull.Request.PostFinishAmmoCommercial(Mathf.FloorToInt(timeToReduce));
	}
	
	public bool IsSomethingProducingNow()
	{
		if (_productionProjectilesList.Count > 0)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns the list itself, so callers see later rebuilds, and any change they make alters the
	/// manager's queue.
	/// </summary>
	public List<BaseProjectileData> GetProductionQueue()
	{
		return _productionProjectilesList;
	}
	
	/// <summary>
	/// Matches by reference. RecreateProductionQueue replaces every entry, so references taken
	/// before a rebuild return -1.
	/// </summary>
	public int GetProjectilePositionInQueue(BaseProjectileData projDataRef)
	{
		for (int i = 0; i < _productionProjectilesList.Count; ++i )
		{
			if (_productionProjectilesList[i] == projDataRef)
			{
				return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Maps a projectile type to its production analytics event. DELAY_CLUSTER_DEBRIS and
	/// UNRECOGNIZED fall through to default, which logs an error and returns the FAST event.
	/// </summary>
	private BIManager.AMMO_PRODUCED_BAEVENT ResolveAmmoProductionBIEvent(ProjectileGenericType ammoType)
	{
		switch(ammoType)
		{
		case ProjectileGenericType.BIG:
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_BIG;
			
		case ProjectileGenericType.BOOMERANG:
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_BOOMERANG;
			
		case ProjectileGenericType.CARPET:
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_CARPET;
			
		case ProjectileGenericType.CHAIN:
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_CHAIN;
			
		case ProjectileGenericType.CLUSTER:
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_CLUSTER;
			
		case ProjectileGenericType.DELAY_CLUSTER:
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_DELAY_CLUSTER;
			
		case ProjectileGenericType.FAST:
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_FAST;
			
		case ProjectileGenericType.FIRE:
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_FIRE;
			
		case ProjectileGenericType.ROCKET:
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_ROCKET;
			
		case ProjectileGenericType.SPONGE:
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_SPONGE;
			
		case ProjectileGenericType.UNRECOGNIZED:
		default:
			DebugUtils.LogError("Shouldn't get here!");
			return BIManager.AMMO_PRODUCED_BAEVENT.AMMO_PRODUCED_FAST;
		}
	}
	
	private void DebugPrintProductionQueue()
	{
		DebugUtils.Log("Production Queue State. Time " + Singleton.TimeMachine.GetRealUtcTime().ToString("dd/MM/yyyy HH:mm:ss"));
		for (int i = 0; i < _productionProjectilesList.Count; ++i )
		{
			DebugUtils.Log ("Queue pos: " + i + " AmmoType: " + _productionProjectilesList[i].GetProjectileName() + " AmmoAmount: " + _productionProjectilesList[i].Amount);
		}
	}
	
	public bool IsSomethingResearchingNow()
	{
		// Research counts as active while the stored research record has a non-empty projectile
		// ID. ClearProjectileResearch ends it.
		return !String.IsNullOrEmpty(Singleton.DataManager.CastleManager.Viewer.GetResearchData().projectileId);
	}
	
	/// <summary>
	/// Completes research once the remaining time reaches zero or goes negative; it is called every
	/// frame in main and map scenes.
	/// </summary>
	public void UpdateResearch()
	{
		if (IsSomethingResearchingNow() == true)
		{
			if (GetResearchRemainingTime().TotalSeconds <= 0)
			{
				ImmediateFinishResearch();
			}
		}
	}
	
	/// <summary>
	/// Starts research of the next level: the current level is read from castle data and level + 1
	/// is stored as the target, then the profile is pushed and listeners are told.
	/// </summary>
	public void ResearchProjectileLevel(string projectileId)
	{
		int level = Singleton.DataManager.CastleManager.Viewer.GetProjectileLevel(projectileId);

		Usefull.Request.PostResearchProjectile(projectileId);
		Singleton.DataManager.CastleManager.Writer.StartProjectileResearch(projectileId, (level + 1 ));

		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

		OnAmmoResearchEvent();
	}
	
	/// <summary>
	/// Remaining time = research start + research time for the target level - now. The result goes
	/// negative once the research is overdue.
	/// </summary>
	public TimeSpan GetResearchRemainingTime()
	{
		CastleDataManager.CastleData.AmmoResearchData ammoResearchData = Singleton.DataManager.CastleManager.Viewer.GetResearchData();
		float researchTime = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileResearchTime(ammoResearchData.projectileId, ammoResearchData.projectileLevel);
		return ammoResearchData.researchStartTimestamp.AddSeconds(researchTime).Subtract(Singleton.TimeMachine.GetRealUtcTime());
	}
	
	/// <summary>
	/// Values are captured at the start, then used for the server post, for writing the new level,
	/// for upgrading stored projectiles of that ID, and for clearing research. Both local lists are
	/// rebuilt afterwards, because the level change alters production time, cooldown and space. The
	/// type for analytics comes from a temporary BaseProjectileData built from the ID.
	/// </summary>
	public void ImmediateFinishResearch()
	{	
		CastleDataManager.CastleData.AmmoResearchData ammoResearchData = Singleton.DataManager.CastleManager.Viewer.GetResearchData();

		Usefull.Request.PostFinishResearchProjectile();
		Singleton.DataManager.CastleManager.Writer.FinishProjectileResearch(ammoResearchData.projectileId, ammoResearchData.projectileLevel);
		Singleton.DataManager.CastleManager.Writer.TryToUpgradeStoredProjectileInPlayersList(ammoResearchData.projectileId, ammoResearchData.projectileLevel);
		Singleton.DataManager.CastleManager.Writer.ClearProjectileResearch();
		
		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

		RecreateProductionQueue();
		
		OnAmmoResearchEvent();
		
		InitializePlayerProjectilesList();
		
		Singleton.BIManager.LogEvent(ResolveAmmoUpgradeBIEvent(new BaseProjectileData(ammoResearchData.projectileId, 1, ammoResearchData.projectileLevel, string.Empty).GetProjectileGenericType()));
	}
	
	/// <summary>
	/// Same mapping as for production, but for upgrade analytics events, with the same FAST
	/// fallback after an error log.
	/// </summary>
	private BIManager.AMMO_UPGRADE_BAEVENT ResolveAmmoUpgradeBIEvent(ProjectileGenericType ammoType)
	{
		switch(ammoType)
		{
		case ProjectileGenericType.BIG:
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_BIG;
			
		case ProjectileGenericType.BOOMERANG:
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_BOOMERANG;
			
		case ProjectileGenericType.CARPET:
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_CARPET;
			
		case ProjectileGenericType.CHAIN:
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_CHAIN;
			
		case ProjectileGenericType.CLUSTER:
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_CLUSTER;
			
		case ProjectileGenericType.DELAY_CLUSTER:
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_DELAY_CLUSTER;
			
		case ProjectileGenericType.FAST:
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_FAST;
			
		case ProjectileGenericType.FIRE:
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_FIRE;
			
		case ProjectileGenericType.ROCKET:
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_ROCKET;
			
		case ProjectileGenericType.SPONGE:
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_SPONGE;
			
		case ProjectileGenericType.UNRECOGNIZED:
		default:
			DebugUtils.LogError("Shouldn't get here!");
			return BIManager.AMMO_UPGRADE_BAEVENT.AMMO_UPGRADE_FAST;
		}
	}
	
	~ProjectileManager()
	{
	}
	
	/// <summary>
	/// Subscribes to profile refreshes so the mirrors are rebuilt whenever new profile data
	/// arrives.
	/// </summary>
	protected override void InitInternal()
	{		
		base.InitInternal ();

		Singleton.DataManager.ProfileManager.OnProfileDataRefresh += OnProfileDataRefresh;
	}
	
	protected override void DeinitInternal()
	{
		// Skips the unsubscribe when Singleton is no longer valid, so DataManager is not reached
		// during shutdown.
		if(Singleton.IsValid)
		{
			Singleton.DataManager.ProfileManager.OnProfileDataRefresh -= OnProfileDataRefresh;
		}
		
		base.DeinitInternal();
	}
	
	/// <summary>
	/// Production and research are driven only in main and map scenes. Both are based on stored
	/// timestamps, so time spent in other scenes is caught up on the next call.
	/// </summary>
	public void Update()
	{
		if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_BATTLE)
		{
			for (int i = 0; i < _playerProjectilesList.Count; ++i )
			{
				// Only positive cooldowns are reduced, so a value may end slightly below zero and
				// then stays there until reset.
				if (_playerProjectilesList[i].CooldownTimeLeft > 0)
				{
					_playerProjectilesList[i].CooldownTimeLeft -= Time.deltaTime;
				}
			}
		}
		else if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN ||
		         Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAP)
		{
			UpdateProduction();
			UpdateResearch();
		}
	}
	
	public void ResetAllProjectileCooldown()
	{
		for (int i = 0; i < _playerProjectilesList.Count; ++i )
		{
			_playerProjectilesList[i].CooldownTimeLeft = 0.0f;
		}
	}
	
	/// <summary>
	/// Returns the first entry with an exactly matching ID, or null.
	/// </summary>
	private BaseProjectileData FindProjectileDataInCollection(string ammoTypeId)
	{
		return _playerProjectilesList.Find( x=>( x.ID == ammoTypeId ) );
	}
	
	/// <summary>
	/// Returns 0 for an ID with no entry in the player list.
	/// </summary>
	public int GetAmmoAmount(string ammoTypeId)
	{
		BaseProjectileData projectileData = _playerProjectilesList.Find(x => (x.ID == ammoTypeId));
		
		if (projectileData != null)
		{
			return projectileData.Amount;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Writes the item to storage, pushes the profile, logs analytics and rebuilds the player list.
	/// The rebuild raises OnStorageAmmoChangeEvent.
	/// </summary>
	public void AddProjectileToStorage(BaseProjectileData projectileRef)
	{
		Singleton.DataManager.CastleManager.Writer.AddProjectileToStorage(projectileRef);

		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
		
		Singleton.BIManager.LogEvent(ResolveAmmoProductionBIEvent(projectileRef.GetProjectileGenericType()));
		
		InitializePlayerProjectilesList();
	}
	
	/// <summary>
	/// Posts the removal, writes it to castle data, pushes the profile and rebuilds the player
	/// list.
	/// </summary>
	public void RemoveProjectileFromStorage(string ammoTypeId)
	{
		Usefull.Request.PostRemoveProjectile( ammoTypeId );
		Singleton.DataManager.CastleManager.Writer.RemoveProjectileFromStorage(ammoTypeId);
		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

		InitializePlayerProjectilesList();
	}
	
	/// <summary>
	/// Called per shot. It restarts the type's cooldown and lowers the local Amount, clamped at 0,
	/// in place instead of rebuilding the list, so cooldowns of other types survive. Removal from
	/// castle storage happens even when no local entry matches, and listeners are notified with the
	/// updated local list.
	/// </summary>
	public void DestroyShootedProjectile(string ammoTypeId)
	{
		var ammoInfo = FindProjectileDataInCollection(ammoTypeId);
		if (ammoInfo != null)
		{
			ammoInfo.CooldownTimeLeft = ammoInfo.CooldownTimeValue;
			ammoInfo.Amount--;
			if (ammoInfo.Amount < 0)
			{
				ammoInfo.Amount = 0;
			}
			
			Singleton.BIManager.LogEvent(ResolveAmmoUsedBIEvent( ammoInfo.GetProjectileGenericType() ));
		}
		
		Singleton.DataManager.CastleManager.Writer.RemoveProjectileFromStorage(ammoTypeId);
		OnStorageAmmoChangeEvent( _playerProjectilesList );
	}
	
	public BaseProjectileData GetProjectileDataById(string ammoId)
	{
		return FindProjectileDataInCollection( ammoId );
	}
	
	/// <summary>
	/// Builds one entry per level record with Amount 0, then copies stored amounts onto entries
	/// with a matching ID. Stored records with no level entry are ignored. All entries are new
	/// objects, so every cooldown resets to zero on rebuild.
	/// </summary>
	private void InitializePlayerProjectilesList()
	{
		_playerProjectilesList.Clear();
		
		List<CastleDataManager.CastleData.AmmoLevelsData> storedLevelsAmmo = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList();
		for (int i = 0; i < storedLevelsAmmo.Count; ++i)
		{
			BaseProjectileData projectile = new BaseProjectileData( storedLevelsAmmo[i] );
			_playerProjectilesList.Add( projectile );
		}
		
		List<CastleDataManager.CastleData.AmmoStoredData> storedAmountAmmo = Singleton.DataManager.CastleManager.Viewer.GetAmmoStoredList();
		for (int i = 0; i < storedAmountAmmo.Count; ++i)
		{
			for( int j = 0; j < _playerProjectilesList.Count; j++ )
			{
				if( _playerProjectilesList[j].ID == storedAmountAmmo[i].projectileId )
				{
					_playerProjectilesList[j].Amount = storedAmountAmmo[i].projectileAmount;
					break;
				}
			}
		}

		// Listeners receive the list itself, not a copy.
		OnStorageAmmoChangeEvent( _playerProjectilesList ); 
	}

	/// <summary>
	/// Lists every projectile the player has a level for, marked producible when its armory
	/// requirement is at most armoryLevel.
	/// </summary>
	public List<ProjectileProducibility> GetProductionListForArmoryLevel(int armoryLevel)
	{
		List<ProjectileProducibility> list = new List<ProjectileProducibility>();
		// ProjectileProducibility is a struct, so each list.Add stores a copy and reusing this
		// variable does not make the elements share data.
		ProjectileProducibility projectile = new ProjectileProducibility();
		
		for(int i = 0; i < Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList().Count; ++i)
		{			
			int level = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList()[i].ProjectileLevel;
			string id = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList()[i].ProjectileId;
			
			BalconomyDataManager.ProjectileDefinition pdef = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDefinition(id);
			
			projectile.projectileData = new BaseProjectileData(id, 1, level, Singleton.DataManager.Credentials.Name);
			
			if(pdef.armoryLevelRequirement <= armoryLevel)
			{
				projectile.Productibility = true;
			}
			else
			{
				projectile.Productibility = false;
			}
			
			list.Add(projectile);
		}
		
		return list;
	}
	
	/// <summary>
	/// Marks a projectile researchable when a next level exists and the lab level it needs is at
	/// most labLevel. Example: current level 2, max 3, lab needed 4, labLevel 5 gives true. The
	/// flag is then forced false when the castle's armory room is below the projectile's armory
	/// requirement.
	/// </summary>
	public List<ProjectileProducibility> GetResearchListForLabLevel(int labLevel)
	{
		List<ProjectileProducibility> list = new List<ProjectileProducibility>();
		
		List<CastleDataManager.CastleData.AmmoLevelsData> playerAmmoList = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList();
		for(int i = 0; i < playerAmmoList.Count; ++i )
		{
			ProjectileProducibility projectile = new ProjectileProducibility();
			projectile.projectileData = new BaseProjectileData(playerAmmoList[i].ProjectileId, 1, playerAmmoList[i].ProjectileLevel, Singleton.DataManager.Credentials.Name);
			
			BalconomyDataManager.ProjectileLevel maxdata = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileMaxLevelData(Singleton.ProjectileManager.GetRawProjectileID(playerAmmoList[i].ProjectileId));
			if (maxdata.level >= playerAmmoList[i].ProjectileLevel + 1)
			{
				int levelNeeded = Singleton.DataManager.BalconomyManager.Viewer.GetLaboratoryRoomLevelNeedeedForProjectileOnLevel(playerAmmoList[i].ProjectileId, playerAmmoList[i].ProjectileLevel + 1);
				
				if (levelNeeded <= labLevel)
				{
					projectile.Productibility = true;
				}
				else
				{
					projectile.Productibility = false;
				}
			}
			else
			{
				projectile.Productibility = false;
			}

			BalconomyDataManager.ProjectileDefinition pDef = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDefinition(playerAmmoList[i].ProjectileId);
			if (pDef.armoryLevelRequirement > Singleton.CastleManager.GetArmoryEditRoomFromCastle().GetRoomLevel())
			{
				projectile.Productibility = false;
			}
			
			list.Add(projectile);
		}
		
		return list;
	}

	/// <summary>
	/// Works on a given profile rather than the local castle data. The highest ARMORY room level is
	/// used; if no armory reaches level 1, the list is empty. Each returned projectile has Amount
	/// 1.
	/// </summary>
	public List<BaseProjectileData> GetPlayersProductibleProjectiles(PlayerJSONProfile profileData)
	{
		List<BaseProjectileData> projectilesAvailable = new List<BaseProjectileData>();

		int armoryLevel = -1;

		for (int i = 0; i < profileData.castle.roomsList.Count; ++i)
		{
			if (profileData.castle.roomsList[i].roomType == "ARMORY" &&
			    profileData.castle.roomsList[i].roomLevel > armoryLevel)
			{
				armoryLevel = profileData.castle.roomsList[i].roomLevel;
			}
		}

		if (armoryLevel > 0)
		{
			for (int i = 0; i < profileData.castle.ammoLevelsList.Count; ++i)
			{
				int level = profileData.castle.ammoLevelsList[i].projectileLevel;
				string id = profileData.castle.ammoLevelsList[i].projectileId;
				BalconomyDataManager.ProjectileDefinition pdef = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileDefinition(id);
				if (pdef.armoryLevelRequirement <= armoryLevel)
				{
					projectilesAvailable.Add(new BaseProjectileData(id, 1, level, Singleton.DataManager.Credentials.Name));
				}
			}
		}

		return projectilesAvailable;
	}

	/// <summary>
	/// Returns true at the first type with stock. Otherwise it shows a red message to the player
	/// before returning false.
	/// </summary>
	public bool HasPlayerAnyProjectilesInStorage()
	{
		for( int i = 0; i < _playerProjectilesList.Count; i++ )
		{
			if( _playerProjectilesList[ i ].Amount > 0 )
			{
				return true;
			}
		}

		ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText ("SIMPLE_MESSAGE_TEXT_21"), Color.red, true);
		return false;
	}

	/// <summary>
	/// Mirrors are rebuilt before UpdateProduction so it catches up against the freshly loaded
	/// queue and timestamp.
	/// </summary>
	void OnProfileDataRefresh(PlayerJSONProfile profileData)
	{
		RecreateProductionQueue();
		InitializePlayerProjectilesList();
		UpdateProduction();

		//fix stored
		Singleton.DataManager.CastleManager.Writer.RefreshPlayerAmmo();
	}
	
	/// <summary>
	/// Empties castle storage and rebuilds the player list with zero amounts.
	/// </summary>
	public void DestroyAllProjectiles()
	{
		Singleton.DataManager.CastleManager.Writer.RemoveAllProjectilesFromStorage();
		InitializePlayerProjectilesList();
	}
	
	/// <summary>
	/// Adds amount single items of every known type. Each AddProjectileToStorage pushes the
	/// profile, and one more push follows.
	/// </summary>
	public void DebugAddAllAmmo(int amount)
	{
		List<CastleDataManager.CastleData.AmmoLevelsData> world = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList();
		
		for (int j = 0; j < world.Count; ++j)
		{
			for (int i = 0; i < amount; ++i)
			{
				AddProjectileToStorage(new BaseProjectileData(world[j].ProjectileId, 1, world[j].ProjectileLevel, Singleton.DataManager.Credentials.Name));
			}
		}

		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
	}
	
	/// <summary>
	/// Adds amount single items for each level record whose ID matches projId exactly.
	/// </summary>
	public void DebugAddSpecifiedAmmo(string projId, int amount)
	{
		List<CastleDataManager.CastleData.AmmoLevelsData> world = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList();

		for (int j = 0; j < world.Count; ++j)
		{
			if (world[j].ProjectileId == projId)
			{
				for (int i = 0; i < amount; ++i)
				{
					AddProjectileToStorage(new BaseProjectileData(projId, 1, world[j].ProjectileLevel, Singleton.DataManager.Credentials.Name));
				}
			}
		}

		DebugUtils.LogWarning("Couldn't find specified ammo! " + projId);
		
		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
	}
	
	/// <summary>
	/// Raises each projectile below its max level by one level, writing the level directly without
	/// a research timer.
	/// </summary>
	public void DebugUpgradeAllProjectiles()
	{
		List<CastleDataManager.CastleData.AmmoLevelsData> world = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList();
		
		for (int j = 0; j < world.Count; ++j)
		{
			if(world[j].ProjectileLevel < Singleton.DataManager.BalconomyManager.Viewer.GetProjectileMaxLevelData(world[j].ProjectileId).level)
			{
				Singleton.DataManager.CastleManager.Writer.FinishProjectileResearch(world[j].ProjectileId, (world[j].ProjectileLevel + 1));
			}
		}
		
		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
	}
	
	/// <summary>
	/// Lowers each projectile above level 1 by one level.
	/// </summary>
	public void DebugDownGradeAllProjectiles()
	{
		List<CastleDataManager.CastleData.AmmoLevelsData> world = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList();
		
		for( int j = 0; j < world.Count; ++j )
		{
			if( world[ j ].ProjectileLevel > 1 )
			{
				Singleton.DataManager.CastleManager.Writer.FinishProjectileResearch(world[j].ProjectileId, (world[j].ProjectileLevel - 1));
			}
		}

		Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
	}
	
	public void DebugShowStoredAmmo()
	{
		for (int i = 0; i < Singleton.DataManager.CastleManager.Viewer.GetAmmoStoredList().Count; ++i)
		{
			Debug.Log("Stored Ammo [" + i + "] id = " + Singleton.DataManager.CastleManager.Viewer.GetAmmoStoredList()[i].projectileId);
		}
	}

	public List<BaseProjectileData> GetPlayerProjectilesList()
	{
		return _playerProjectilesList;
	}
	
	private BIManager.AMMO_USED_BAEVENT ResolveAmmoUsedBIEvent(ProjectileGenericType ammoType)
	{
		switch(ammoType)
		{
		case ProjectileGenericType.BIG:
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_BIG;
			
		case ProjectileGenericType.BOOMERANG:
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_BOOMERANG;
			
		case ProjectileGenericType.CARPET:
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_CARPET;
			
		case ProjectileGenericType.CHAIN:
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_CHAIN;
			
		case ProjectileGenericType.CLUSTER:
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_CLUSTER;
			
		case ProjectileGenericType.DELAY_CLUSTER:
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_DELAY_CLUSTER;
			
		case ProjectileGenericType.FAST:
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_FAST;
			
		case ProjectileGenericType.FIRE:
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_FIRE;
			
		case ProjectileGenericType.ROCKET:
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_ROCKET;
			
		case ProjectileGenericType.SPONGE:
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_SPONGE;
			
		case ProjectileGenericType.UNRECOGNIZED:
		default:
			DebugUtils.LogError("Shouldn't get here!");
			return BIManager.AMMO_USED_BAEVENT.AMMO_USED_FAST;
		}
	}

	/// <summary>
	/// One projectile type with a count. Initialize caches type, space, prefab, sprite, cooldown
	/// and production time from ID and Level, so both must be set before it runs. The parameterless
	/// constructor skips Initialize, leaving the type at BIG, which is enum value 0, and the
	/// strings null.
	/// </summary>
	public class BaseProjectileData
	{
		public string ID;
		public int Amount;
		public int Level;
		public string OwnerID;
		public string PrefabId;
		public string SpriteId;
		public int SpaceRequirement;
		
		/// <summary>
		/// The 1.0 default remains only when Initialize is not called; otherwise it is replaced by
		/// the balance data's cooldown.
		/// </summary>
		public float CooldownTimeValue = 1.0f;
		public float CooldownTimeLeft;
		public float ProductionTimeLeftInSeconds;
		
		private ProjectileGenericType projectileType;
		
		public BaseProjectileData()
		{
		}
		
		public BaseProjectileData(string Id, int Amount, int Level, string OwnerId)
		{
			this.ID = Id;
			this.Amount = Amount;
			this.Level = Level;
			this.OwnerID = OwnerId;
			
			Initialize();
		}

		/// <summary>
		/// Copies only ID, Level and OwnerID. Amount is always 1, and cooldown and production
		/// progress are recalculated rather than copied.
		/// </summary>
		public BaseProjectileData(BaseProjectileData projectileToCopy)
		{
			ID = projectileToCopy.ID;
			Amount = 1;
			Level = projectileToCopy.Level;
			OwnerID = projectileToCopy.OwnerID;

			Initialize();
		}

		/// <summary>
		/// Level comes from the castle's current level for this ID, not from the production record,
		/// so entries rebuilt after research use the new level.
		/// </summary>
		public BaseProjectileData(CastleDataManager.CastleData.AmmoProductionData ammoData)
		{
			ID = ammoData.projectileId;
			Amount = ammoData.projectileAmount;
			OwnerID = Singleton.DataManager.Credentials.Id;
			Level = GetAmmoLevel();
			
			Initialize();
		}

		/// <summary>
		/// Amount starts at 0. InitializePlayerProjectilesList fills it in from stored ammo.
		/// </summary>
		public BaseProjectileData(CastleDataManager.CastleData.AmmoLevelsData ammoLevelData)
		{
			ID = ammoLevelData.ProjectileId;
			Amount = 0;
			OwnerID = Singleton.DataManager.Credentials.Id;
			Level = ammoLevelData.ProjectileLevel;
			
			Initialize();
		}
		
		/// <summary>
		/// projectileType must be set first, because the prefab and sprite lookups switch on it.
		/// ProductionTimeLeftInSeconds starts at the full production time.
		/// </summary>
		public void Initialize()
		{
			projectileType = RecognizeTypeFromID();
			SpaceRequirement = GetSpaceRequirementForProjectile();
			PrefabId = GetPrefabIdForProjectile();
			SpriteId = GetSpriteIdForProjectile();
			CooldownTimeValue = GetCooldownTime();
			CooldownTimeLeft = 0.0f;
			ProductionTimeLeftInSeconds = GetProductionTime();
		}
		
		/// <summary>
		/// Checks prefixes in order and the first match wins, case-sensitively. "delay" gives
		/// DELAY_CLUSTER, so DELAY_CLUSTER_DEBRIS is never produced here.
		/// </summary>
		private ProjectileGenericType RecognizeTypeFromID()
		{
			if (ID.StartsWith("big"))
			{
				return ProjectileGenericType.BIG;
			}
			else if (ID.StartsWith("fast"))
			{
				return ProjectileGenericType.FAST;
			}
			else if (ID.StartsWith("cluster"))
			{
				return ProjectileGenericType.CLUSTER;
			}
			else if (ID.StartsWith("sponge"))
			{
				return ProjectileGenericType.SPONGE;
			}
			else if (ID.StartsWith("chain"))
			{
				return ProjectileGenericType.CHAIN;
			}
			else if (ID.StartsWith("rocket"))
			{
				return ProjectileGenericType.ROCKET;
			}
			else if (ID.StartsWith("delay"))
			{
				return ProjectileGenericType.DELAY_CLUSTER;
			}
			else if (ID.StartsWith("fire"))
			{
				return ProjectileGenericType.FIRE;
			}
			else if (ID.StartsWith("boomerang"))
			{
				return ProjectileGenericType.BOOMERANG;
			}
			else if (ID.StartsWith("carpet"))
			{
				return ProjectileGenericType.CARPET;
			}
			else
			{
				DebugUtils.LogWarning("Projectile " + ID + " couldn't be recognized!");
				
				return ProjectileGenericType.UNRECOGNIZED;
			}
		}
		
		private int GetSpaceRequirementForProjectile()
		{
			// Space, production, research and cooldown lookups all use the ID part before the
			// first underscore together with Level.
			return Singleton.DataManager.BalconomyManager.Viewer.GetProjectileSpaceRequirement(Singleton.ProjectileManager.GetRawProjectileID(ID), Level);
		}
		
		/// <summary>
		/// DELAY_CLUSTER_DEBRIS has a sprite even though RecognizeTypeFromID never returns it.
		/// UNRECOGNIZED logs a warning and gets an empty string.
		/// </summary>
		public string GetSpriteIdForProjectile()
		{
			switch (projectileType)
			{
			case ProjectileGenericType.CLUSTER:
				return "ammoClusterIcon";
				
			case ProjectileGenericType.FAST:
				return "ammoFastIcon";
				
			case ProjectileGenericType.BIG:
				return "ammoBigIcon";
				
			case ProjectileGenericType.SPONGE:
				return "ammoSpongeIcon";
				
			case ProjectileGenericType.CHAIN:
				return "ammoChainIcon";
				
			case ProjectileGenericType.ROCKET:
				return "ammoRocketIcon";
				
			case ProjectileGenericType.DELAY_CLUSTER:
				return "ammoDelayClusterIcon";
                
            case ProjectileGenericType.DELAY_CLUSTER_DEBRIS:
                return "ammoDelayClusterDebris";
                
			case ProjectileGenericType.FIRE:
				return "ammoFireballIcon";
                
            case ProjectileGenericType.BOOMERANG:
				return "ammoBoomerangIcon";
                
            case ProjectileGenericType.CARPET:
				return "ammoCarpetIcon";
				
			default:
				DebugUtils.LogWarning("Couldn't specify projectile sprite name!");
				return string.Empty;
			}
		}
		
		private string GetPrefabIdForProjectile()
		{
			switch (projectileType)
			{
			case ProjectileGenericType.CLUSTER:
				return "ClusterProjectile";
				
			case ProjectileGenericType.FAST:
				return "FastProjectile";
				
			case ProjectileGenericType.BIG:
				return "BigProjectile";
				
			case ProjectileGenericType.SPONGE:
				return "SpongeProjectile";
				
			case ProjectileGenericType.CHAIN:
				return "ChainProjectile";
				
			case ProjectileGenericType.ROCKET:
				return "RocketProjectile";
				
			case ProjectileGenericType.DELAY_CLUSTER:
				return "DelayClusterProjectile";
                
            case ProjectileGenericType.DELAY_CLUSTER_DEBRIS:
                return "DelayClusterDebrisProjectile";
                
			case ProjectileGenericType.FIRE:
				return "FireProjectile";
                
			case ProjectileGenericType.BOOMERANG:
				return "BoomerangProjectile";
                
            case ProjectileGenericType.CARPET:
				return "CarpetProjectile";
				
			default:
				DebugUtils.LogWarning("Couldn't specify projectile prefab name!");
				return string.Empty;
			}
		}
		
		public int GetAmmoLevel()
		{
			return Singleton.DataManager.CastleManager.Viewer.GetProjectileLevel(ID);
		}
		
		public float GetProductionTime()
		{
			return Singleton.DataManager.BalconomyManager.Viewer.GetProjectileProductionTime(Singleton.ProjectileManager.GetRawProjectileID(ID), Level);
		}

		public float GetResearchTime()
		{
			return Singleton.DataManager.BalconomyManager.Viewer.GetProjectileResearchTime(Singleton.ProjectileManager.GetRawProjectileID(ID), Level);
		}

		private float GetCooldownTime()
		{			
			return Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(Singleton.ProjectileManager.GetRawProjectileID(ID), Level).cooldownTime;
		}

		public ProjectileGenericType GetProjectileGenericType()
		{
			return projectileType;
		}
		
		/// <summary>
		/// All regular types share one blue. DELAY_CLUSTER_DEBRIS and UNRECOGNIZED log a warning
		/// and get red.
		/// </summary>
		public Color GetProjectileBackgroundSpriteColor()
		{
			switch(projectileType)
			{
			case ProjectileGenericType.BIG:
			case ProjectileGenericType.FAST:
			case ProjectileGenericType.CLUSTER:
			case ProjectileGenericType.SPONGE:
			case ProjectileGenericType.CHAIN:
			case ProjectileGenericType.ROCKET:
			case ProjectileGenericType.DELAY_CLUSTER:
			case ProjectileGenericType.FIRE:
			case ProjectileGenericType.BOOMERANG:
			case ProjectileGenericType.CARPET:
				return new Color(0.09803922f, 0.37254903f, 1f);
				
			case ProjectileGenericType.DELAY_CLUSTER_DEBRIS:
				DebugUtils.LogWarning("Should not get here");
				break;
				
			default:
				break;
			}
			
			DebugUtils.LogWarning("Couldn't get projectile background color!");
			return Color.red;
		}
		
		public string GetProjectileName()
		{
			// Builds the balance name, then " (", the localized level label, the level and ")".
			return Singleton.DataManager.BalconomyManager.Viewer.GetProjectileName( Singleton.ProjectileManager.GetRawProjectileID(ID) ) + " (" + Singleton.TextManager.GetText ("LEVELINFO") + Level.ToString() + ")";
		}

		public string GetProjectileUpgradeLabel()
		{
			// Fills the localized upgrade text with the projectile's name and the next level,
			// Level + 1.
			return Singleton.TextManager.GetTextParametrized ("UPGRADE_NEXT_LEVEL", Singleton.DataManager.BalconomyManager.Viewer.GetProjectileName(Singleton.ProjectileManager.GetRawProjectileID(ID)), (Level + 1).ToString());
		}
	}

	/// <summary>
	/// Pairs a projectile with a yes/no flag. Being a struct, it is copied on every assignment and
	/// every list insert.
	/// </summary>
	public struct ProjectileProducibility
	{
		public BaseProjectileData projectileData;
		public bool Productibility;
	}
}
