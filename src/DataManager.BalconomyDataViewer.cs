/*
 * Answers lookups against the loaded balconomy data: projectile and room definitions and levels,
 * room limits per throne level, throne resource capacity, radar ranges, catapult upgrades, in-app
 * offers, ad settings, builder and attack costs, boss locations, loot cart values, achievements,
 * league rewards and a few config values. Every method only reads the shared _balconomyRawData
 * field, which must be loaded before any call. Most lookups search a list with Find by id and then
 * by an exact level number, logging a warning that names the balconomy version when an entry is
 * absent. Text methods pass the found key to the text manager, and radar and achievement methods
 * also read the player's explorer room level or achievement progress from the profile viewer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using Ionic.Zlib;

public partial class DataManager
{
	public partial class BalconomyDataManager
	{

		public partial class BalconomyDataViewer
		{
			/// <summary>
			/// Finds the projectile's balance params by id and returns the level entry at the end
			/// of its level list, not a copy of it.
			/// </summary>
			public ProjectileLevel GetProjectileMaxLevelData(string projectileId)
			{
				ProjectileParam param = _balconomyRawData.balance.projectileParams.Find(x => x.id == projectileId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Projectile param for "+ projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}

				// Levels are assumed to be stored in ascending order, so the last entry is the
				// maximum. A missing param only logs a warning and then throws on dereference; an
				// empty level list throws out of range.
				return param.projectileLevels[param.projectileLevels.Count - 1]; // last element
			}

			/// <summary>
			/// Finds the projectile's config definition by id and returns its descriptionId
			/// resolved through the text manager, so the caller gets localised text rather than the
			/// key.
			/// </summary>
			public string GetProjectileDescriptionText(string projectileId)
			{
				ProjectileDefinition projectileDef = _balconomyRawData.config.projectilesDefinitions.Find(x => x.id == projectileId);
				if (projectileDef == null)
				{
					DebugUtils.LogWarning("Projectile definition for " + projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				return Singleton.TextManager.GetText(projectileDef.descriptionId);
			}

			/// <summary>
			/// Uses the same id search as the description lookup but returns the definition itself.
			/// When no definition has that id, the result is null and the warning is logged.
			/// </summary>
			public ProjectileDefinition GetProjectileDefinition(string projectileId)
			{
				ProjectileDefinition projectileDef = _balconomyRawData.config.projectilesDefinitions.Find(x => x.id == projectileId);
				if (projectileDef == null) 
				{
					DebugUtils.LogWarning("Projectile definition for "+ projectileId+ " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				return projectileDef;
			}

			/// <summary>
			/// Counts the config definitions. This is a different table from the balance params
			/// that GetListOfProjectiles returns, so the two counts come from separate lists.
			/// </summary>
			public int GetProjectileTypesCount()
			{
				return _balconomyRawData.config.projectilesDefinitions.Count;
			}

			/// <summary>
			/// Reads the definition's armoryLevelRequirement and compares it with the armory level
			/// passed in by the caller.
			/// </summary>
			public bool IsProjectileAvaliableAtThisArmoryLevel (string projectileId, int armoryLevel)
			{
				ProjectileDefinition projectileDef = _balconomyRawData.config.projectilesDefinitions.Find(x => x.id == projectileId);
				if (projectileDef == null) 
				{
					DebugUtils.LogWarning("Projectile definition for "+ projectileId+ " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				// Unlocked when the requirement is at or below the armory level, e.g. requirement
				// 3 passes for armory levels 3 and up.
				if (projectileDef.armoryLevelRequirement <= armoryLevel)
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// Returns the balance list itself rather than a copy, so changing it changes what
			/// every projectile param lookup here finds.
			/// </summary>
			public List<ProjectileParam> GetListOfProjectiles()
			{
				return _balconomyRawData.balance.projectileParams;
			}

			/// <summary>
			/// Maps a laboratory level to the projectile upgrade level it allows by matching
			/// laboratoryLevel exactly. For example, entries (level 1, lab 1) and (level 2, lab 3)
			/// give 2 for lab 3 and 0 for lab 2, because lab levels between entries are not
			/// matched.
			/// </summary>
			public int GetProjectileUpgradeLevelAvaliableAtThisLabLevel(string projectileId, int labLevel)
			{
				ProjectileParam param = _balconomyRawData.balance.projectileParams.Find(x => x.id == projectileId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Projectile param for "+ projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}

				// An unmatched lab level returns 0, but an unmatched projectile id logs and then
				// throws when param is dereferenced.
				ProjectileLevel levelForLab = param.projectileLevels.Find(x => x.laboratoryLevel == labLevel);
				if (levelForLab == null) 
				{
					DebugUtils.LogWarning("Projectile level"+ labLevel + " for "+ projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
					return 0;
				}

				return levelForLab.level;


			}

			/// <summary>
			/// Does the reverse of the lab-level lookup above: it finds the level entry whose level
			/// equals projectileLevel and returns the laboratory level stored with it.
			/// </summary>
			public int GetLaboratoryRoomLevelNeedeedForProjectileOnLevel(string projectileId, int projectileLevel)
			{
				ProjectileParam param = _balconomyRawData.balance.projectileParams.Find(x => x.id == projectileId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Projectile param for "+ projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}

				// Throws if no level entry matches projectileLevel, because Find returns null and
				// laboratoryLevel is read from it.
				return  param.projectileLevels.Find(x => x.level == projectileLevel).laboratoryLevel;
			}

			/// <summary>
			/// Returns the room's config definition, or null when no definition has that id.
			/// </summary>
			public RoomDefinition GetRoomDefinition(string roomId)
			{
				RoomDefinition roomDef = _balconomyRawData.config.roomsDefinitions.Find(x => x.id == roomId);
				if (roomDef == null) 
				{
					DebugUtils.LogWarning("Room definition for "+ roomId+ " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				return roomDef;
			}

			/// <summary>
			/// Returns the config list itself, so callers see and share the same definitions that
			/// the other room lookups search.
			/// </summary>
			public List<RoomDefinition> GetAllRoomDefinitionList()
			{
				return _balconomyRawData.config.roomsDefinitions;
			}
			
			/// <summary>
			/// Makes two lookups: first the room params by id, then the level entry whose level
			/// equals the given level exactly. It returns that entry's constructionTime as stored
			/// in the balance data.
			/// </summary>
			public int GetRoomLevelConstructionTime(string roomId, int level)
			{
				RoomParam param = _balconomyRawData.balance.roomParams.Find(x => x.id == roomId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Room param for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				
				RoomLevel rl = param.roomLevels.Find(x => x.level == level);
				if (rl == null) 
				{
					DebugUtils.LogWarning("Room level "+ level + " for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				
				return rl.constructionTime;
			}

			/// <summary>
			/// The definition's name field holds a text key, which is resolved through the text
			/// manager into the displayed room name.
			/// </summary>
			public string GetRoomFullName(string roomId)
			{
				RoomDefinition roomDef = _balconomyRawData.config.roomsDefinitions.Find(x => x.id == roomId);
				if (roomDef == null) 
				{
					DebugUtils.LogWarning("Room definition for "+ roomId+ " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				return Singleton.TextManager.GetText(roomDef.name);
			}

			/// <summary>
			/// Resolves the definition's descriptionId through the text manager, in the same way
			/// that GetRoomFullName resolves the name key.
			/// </summary>
			public string GetRoomDescription(string roomId)
			{
				RoomDefinition roomDef = _balconomyRawData.config.roomsDefinitions.Find(x => x.id == roomId);
				if (roomDef == null) 
				{
					DebugUtils.LogWarning("Room definition for "+ roomId+ " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				return Singleton.TextManager.GetText(roomDef.descriptionId);
			}

			/// <summary>
			/// Returns the level entry itself. When the room exists but the level does not, the
			/// warning is logged and the result is null.
			/// </summary>
			public RoomLevel GetRoomLevelData(string roomId, int level)
			{
				RoomParam param = _balconomyRawData.balance.roomParams.Find(x => x.id == roomId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Room param for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				
				RoomLevel rl = param.roomLevels.Find(x => x.level == level);
				if (rl == null) 
				{
					DebugUtils.LogWarning("Room level "+ level + " for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				
				return rl;
			}

			/// <summary>
			/// For the throne, the room level is passed on as the throne level. For example, throne
			/// level 4 with resourceType GOLD returns the GOLD column of the throne resource row
			/// for level 4.
			/// </summary>
			public int GetRoomCapacity(string roomId, int level, string resourceType)
			{
				RoomParam param = _balconomyRawData.balance.roomParams.Find(x => x.id == roomId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Room param for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				
				RoomLevel rl = param.roomLevels.Find(x => x.level == level);
				if (rl == null) 
				{
					DebugUtils.LogWarning("Room level "+ level + " for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}

				// The throne stores separate capacities per resource, so its capacity comes from
				// the throne resource table and the room level's own capacity is ignored. The
				// level lookup above still runs first, so a missing level only logs a warning
				// here.
				if (roomId == CastleDataManager.GetRoomId (CastleDataManager.CastleData.RoomType.THRONE))
				{
					return GetThroneResourceCapacity(resourceType,level);
				}

				return rl.capacity;
			}

			/// <summary>
			/// Takes the last entry of the room's level list as its maximum level data.
			/// GetNextLevelSlotRange reads the level number from this entry for the explorer.
			/// </summary>
			public RoomLevel GetRoomMaxLevelData(string roomId)
			{
				RoomParam param = _balconomyRawData.balance.roomParams.Find(x => x.id == roomId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Room param for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}

				return param.roomLevels[param.roomLevels.Count-1];
			}
			
			/// <summary>
			/// Finds the room type's limits by roomTypeId, then the throne entry whose hearthLevel
			/// equals the throne room level. It returns how many rooms of that type the entry
			/// allows.
			/// </summary>
			public int GetRoomLimitForThroneAtLevel(string roomId, int throneRoomLevel)
			{
				RoomLimit param = _balconomyRawData.balance.roomLimits.Find(x => x.roomTypeId == roomId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Room limits for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
					// An unknown room type yields a limit of 0, which means none can be built,
					// while a missing throne level only logs and then throws.
					return 0;
				}

				ThroneRoomLevel param2 = param.throneLevelList.Find(x => x.hearthLevel == throneRoomLevel);
				if (param2 == null) 
				{
					DebugUtils.LogWarning("Room limits for level " + throneRoomLevel + " for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				
				return param2.roomLimit;
			}

			public int GetRoomMaxLimit(string roomId)
			{
				RoomLimit param = _balconomyRawData.balance.roomLimits.Find(x => x.roomTypeId == roomId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Room limits for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
					return 0;
				}
				// Takes the last throne level entry as the highest limit, which assumes ascending
				// order.
				ThroneRoomLevel param2 = param.throneLevelList[param.throneLevelList.Count - 1];
				return param2.roomLimit;
			}

			/// <summary>
			/// Uses the same two lookups as GetRoomLimitForThroneAtLevel but returns the entry's
			/// maxRoomLevel, and it has no early return of 0 when the room type is unknown.
			/// </summary>
			public int GetRoomMaxLevelForThroneAtLevel(string roomId, int throneRoomLevel)
			{
				RoomLimit param = _balconomyRawData.balance.roomLimits.Find(x => x.roomTypeId == roomId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Room limits for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				
				ThroneRoomLevel param2 = param.throneLevelList.Find(x => x.hearthLevel == throneRoomLevel);
				if (param2 == null) 
				{
					DebugUtils.LogWarning("Room limits for level " + throneRoomLevel + " for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}

				return param2.maxRoomLevel;
			}

			/// <summary>
			/// Finds the throne resource row by level alone. resourceType only selects which column
			/// of that row is returned.
			/// </summary>
			public int GetThroneResourceCapacity(string resourceType, int throneRoomLevel)
			{
				ThroneResource param = _balconomyRawData.balance.throneResource.Find(x => x.level == throneRoomLevel);
				if ( param == null ) 
				{
					DebugUtils.LogWarning("Throne limits for "+ resourceType+ " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}

                // Only the exact strings "GOLD", "MANA" and "DARK_MANA" are matched; any other
                // type gets 0 capacity.
                if (resourceType == "GOLD")
                {
                    return param.GOLD;
                }
                else if (resourceType == "MANA")
                {
                    return param.MANA;
                }
                else if (resourceType == "DARK_MANA")
                {
                    return param.DARK_MANA;
                }
                else
                {
                    return 0;
                }
			}

			public int GetThroneRoomLevelNeedeedForRoomOnLevel(string roomId, int roomLevel)
			{
				RoomLimit param = _balconomyRawData.balance.roomLimits.Find(x => x.roomTypeId == roomId);
				if (param == null) 
				{
					DebugUtils.LogWarning("Room limits for "+ roomId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
				}
				
				// Returns the first throne level whose max room level reaches roomLevel. This
				// assumes the entries ascend, e.g. entries with max levels 2, 4 and 6 and
				// roomLevel 3 give the entry with max 4. Throws if none qualifies.
				ThroneRoomLevel param2 = param.throneLevelList.Find(x => x.maxRoomLevel >= roomLevel);
				return param2.hearthLevel;
			}

			/// <summary>
			/// Reads the player's current explorer room level from the profile viewer and returns
			/// the cloud range of the radar range row keyed by that level.
			/// </summary>
			public int GetRadarCloudRange()
			{
                int iRadarRoomLevel = Singleton.DataManager.ProfileManager.Viewer.GetExplorerRoomLevel();
				RadarRange param = _balconomyRawData.balance.radarRanges.Find(x => x.level == iRadarRoomLevel);
				if (param == null) 
				{
					DebugUtils.LogWarning("Radar ranges couldn't be found for level: " + iRadarRoomLevel);
				}
			
				return param.cloudRange;
			}

			/// <summary>
			/// Same as the parameterless overload, but looks up the level passed by the caller
			/// instead of the player's explorer level.
			/// </summary>
			public int GetRadarCloudRange(int level)
			{

				RadarRange param = _balconomyRawData.balance.radarRanges.Find(x => x.level == level);
				if (param == null) 
				{
					DebugUtils.LogWarning("Radar ranges couldn't be found for level: " + level);
				}
				
				return param.cloudRange;
			}


			/// <summary>
			/// Returns the slot range for the level after the player's explorer level. For example,
			/// explorer level 2 with a maximum of 5 reads row 3, while level 5 reads row 5 again.
			/// </summary>
			public int GetNextLevelSlotRange()
			{

                int iRadarRoomLevel = Singleton.DataManager.ProfileManager.Viewer.GetExplorerRoomLevel();

				int iMaxExplorerLevel = GetRoomMaxLevelData(CastleDataManager.GetRoomId(CastleDataManager.CastleData.RoomType.EXPLORER)).level;
				// Clamps to the explorer's max level so the lookup at max level returns the
				// current range instead of a missing next one.
				if (iRadarRoomLevel + 1 <= iMaxExplorerLevel)
				{
					iRadarRoomLevel++;
				}

				RadarRange param = _balconomyRawData.balance.radarRanges.Find(x => x.level == iRadarRoomLevel);
				if (param == null) 
				{
					DebugUtils.LogWarning("Radar ranges couldn't be found for level: " + iRadarRoomLevel);
				}
				
				return param.slotRange;
			}

			/// <summary>
			/// Returns the slot range for the player's current explorer room level, read fresh from
			/// the profile on every call.
			/// </summary>
			public int GetRadarSlotRange()
			{
                int iRadarRoomLevel = Singleton.DataManager.ProfileManager.Viewer.GetExplorerRoomLevel();
                RadarRange param = _balconomyRawData.balance.radarRanges.Find(x => x.level == iRadarRoomLevel);
				
				if (param == null) 
				{
					DebugUtils.LogWarning("Radar ranges couldn't be found for level: " + iRadarRoomLevel);
				}
				
				return param.slotRange;
			}

			/// <summary>
			/// Scans the stat's catapult levels for an entry numbered StatLevelAfterUpgrade. For
			/// example, levels 1 to 10 give true for 10 and false for 11.
			/// </summary>
			public bool IsLevelUpgradeExist(int StatLevelAfterUpgrade,string whichStat)
			{
				
				// Throws if whichStat has no catapult param, since Find returns null before
				// CatapultLevels is read.
				List<CatapultLevel> param1 = _balconomyRawData.balance.catapultParams.Find(x => x.upgradeType == whichStat).CatapultLevels;
				
				foreach (var I in param1)
					if (I.level == StatLevelAfterUpgrade)
				         return true;

				return false;
			}



			/// <summary>
			/// Chains two Find calls: first the catapult param whose upgradeType equals whichStat,
			/// then its level entry equal to catLevel. It returns that entry's Value.
			/// </summary>
			public int GetCatapultStatAtLevel(int catLevel,string whichStat)
			{
				return _balconomyRawData.balance.catapultParams.Find(x => x.upgradeType == whichStat).CatapultLevels.Find(x => x.level == catLevel).Value;
			}





			/// <summary>
			/// Compares the workshop level needed for the stat's next level with the player's
			/// workshop level. For example, a need of 4 passes for workshop levels 4 and up, and a
			/// stat with no matching param returns false.
			/// </summary>
			public bool IsWorkshopLevelIsHighEnoughToUpgradeThisStat(int myWorkshopLevel, int StatLevelAfterUpgrade,string whichStat)
			{
				List<CatapultParam> param1 = _balconomyRawData.balance.catapultParams;
				
				foreach (var I in param1)
				if (I.upgradeType == whichStat)
				{
						// Only the first param matching whichStat decides. A missing level entry
						// throws.
						if (I.CatapultLevels.Find(x => x.level == StatLevelAfterUpgrade).WorkshopLevelNeeded <= myWorkshopLevel)
							return true;
						else return false;
				}	


				return false;
			}

			/// <summary>
			/// Loops over the catapult params and returns from the first whose upgradeType matches
			/// whichStat, giving the WorkshopLevelNeeded of the requested stat level.
			/// </summary>
			public int GetWorkshopLevelNeededForThisUpgrade(int StatLevelAfterUpgrade,string whichStat)
			{
				List<CatapultParam> param1 = _balconomyRawData.balance.catapultParams;
				
				foreach (var I in param1)
					if (I.upgradeType == whichStat)
				{
						return I.CatapultLevels.Find(x => x.level == StatLevelAfterUpgrade).WorkshopLevelNeeded;
				}
				
				// Int32.MaxValue means no param matched, so no workshop level is ever high enough.
				return Int32.MaxValue;	
			}

			/// <summary>
			/// Uses the same first-match loop as the workshop lookup, but returns the costValue of
			/// the requested stat level.
			/// </summary>
			public int GetCostOfThisUpgrade(int StatLevelAfterUpgrade,string whichStat)
			{
				List<CatapultParam> param1 = _balconomyRawData.balance.catapultParams;
				
				foreach (var I in param1)
					if (I.upgradeType == whichStat)
				{
						return I.CatapultLevels.Find(x => x.level == StatLevelAfterUpgrade).costValue;
				}
				
				// Int32.MaxValue as the cost makes an unknown stat unaffordable.
				return Int32.MaxValue;	
			}

			/// <summary>
			/// Returns the raw costCategory string of the stat's param.
			/// GetCostCurrencyTypeOfThisUpgrade maps that same string to a resource type.
			/// </summary>
			public string GetCostCurrencyStringOfThisUpgrade(string whichStat)
			{
				return _balconomyRawData.balance.catapultParams.Find(x => x.upgradeType == whichStat).costCategory;
			}
			
			public ResourceManager.ResourceType GetCostCurrencyTypeOfThisUpgrade(string whichStat)
			{
				string costCategory = _balconomyRawData.balance.catapultParams.Find(x => x.upgradeType == whichStat).costCategory;
				switch (costCategory)
				{
					// Only "resourceMana" and "resourceGold" map to currencies; anything else
					// gives NOT_SET.
					case "resourceMana": return ResourceManager.ResourceType.MANA;
					case "resourceGold": return ResourceManager.ResourceType.GOLD;
					default: return ResourceManager.ResourceType.NOT_SET;
				}
			}

			/// <summary>
			/// Returns the matching level's buildTime converted to double. When no param matches
			/// whichStat, it returns Int32.MaxValue as a double.
			/// </summary>
			public double GetSecondsNeededToUpgardeCatapult(int StatLevelAfterUpgrade,string whichStat)
			{
				List<CatapultParam> param1 = _balconomyRawData.balance.catapultParams;
				
				foreach (var I in param1)
				if (I.upgradeType == whichStat)
				{
						return I.CatapultLevels.Find(x => x.level == StatLevelAfterUpgrade).buildTime;
				}

				return Int32.MaxValue;		
			}

			public PriceBonusData GetPriceBonusDataByInAppID(string inAppID)
			{ 
				// Gem packs are searched before bundles, so a duplicate id resolves to the gem
				// entry. Both kinds are priced in RUBY.
				PriceBonusDataBase result = _balconomyRawData.economy.gemsInApps.inApps.Find(x => x.InAppID == inAppID);
				if (result != null ) 
				{
					return new PriceBonusData(result,PriceBonusData.PBDType.PBD_GEMS, PriceBonusData.ResourceType.RUBY);
				}
				result = _balconomyRawData.economy.bundleInApps.inApps.Find(x => x.InAppID == inAppID);
				if (result != null ) 
				{
					return new PriceBonusData(result,PriceBonusData.PBDType.PBD_BUNDLE, PriceBonusData.ResourceType.RUBY);
				}	
				
				// Null when the id is in neither list; callers must check.
				return null;
				
			}
			
			/// <summary>
			/// Builds a new list on every call, with all gem packs first and all bundles after,
			/// each tagged RUBY. An id present in both lists appears twice here, while
			/// GetPriceBonusDataByInAppID returns only the gem entry.
			/// </summary>
			public List<PriceBonusData> GetAllInAppsFromBalconomy()
			{
				List<PriceBonusData> pbdl = new List<PriceBonusData>();
				
				foreach(var pbdGem in _balconomyRawData.economy.gemsInApps.inApps)
				{
					PriceBonusData pbd = new PriceBonusData(pbdGem, PriceBonusData.PBDType.PBD_GEMS, PriceBonusData.ResourceType.RUBY);
					pbdl.Add(pbd);
				}
				
				foreach(var pbdBundle in _balconomyRawData.economy.bundleInApps.inApps)
				{
					PriceBonusData pbd = new PriceBonusData(pbdBundle, PriceBonusData.PBDType.PBD_BUNDLE, PriceBonusData.ResourceType.RUBY);
					pbdl.Add(pbd);
				}
				
				return pbdl;
			}

			/// <summary>
			/// Returns adsReduceProductionTimePercent as stored in the economy ad settings, with no
			/// scaling applied here.
			/// </summary>
			public float GetVideoAdAmmoProductionTimeReduce()
			{
				return _balconomyRawData.economy.adsSettings.adsReduceProductionTimePercent;
			}

			/// <summary>
			/// The plain video ad limit and the free-gems ad limit below are separate fields of the
			/// ad settings, so each can be set on its own.
			/// </summary>
			public int GetVideoAdLimitPerDay()
			{
				return _balconomyRawData.economy.adsSettings.adsCountLimit;
			}

			public int GetFreeGemsVideoAdLimitPerDay()
			{
				return _balconomyRawData.economy.adsSettings.freeGemsAdsCountLimit;
			}

			/// <summary>
			/// Returns the freeGemsAdsReward field of the ad settings unchanged.
			/// </summary>
			public int GetFreeGemsVideoAdReward()
			{
				return _balconomyRawData.economy.adsSettings.freeGemsAdsReward;
			}

			/// <summary>
			/// Scans the builder costs for the row whose buildersCount equals the current count and
			/// returns its nextBuilderGemsCost. For example, with 2 builders it reads the row for
			/// 2.
			/// </summary>
			public int GetBuilderGemsCostByCurrentBuilderCount(int currentBuildersCount)
			{
				for(int i = 0; i < _balconomyRawData.economy.builderCosts.Count; i++)
				{
					if(_balconomyRawData.economy.builderCosts[i].buildersCount == currentBuildersCount)
					{
						return _balconomyRawData.economy.builderCosts[i].nextBuilderGemsCost;
					}
				}

				//This should never happen
				return 666;
			}

			/// <summary>
			/// Scans the attack costs for the row whose throneRoomLevel matches exactly and returns
			/// its randomAttackCost.
			/// </summary>
			public int GetRandomAttackCostByThroneRoomLevel(int throneRoomLevel)
			{
				for(int i = 0; i < _balconomyRawData.economy.attackCosts.Count; i++)
				{
					if(_balconomyRawData.economy.attackCosts[i].throneRoomLevel == throneRoomLevel)
					{
						return _balconomyRawData.economy.attackCosts[i].randomAttackCost;
					}
				}
				
				//This should never happen
				return 666;
			}


			public int GetExplorerLevelRequireForSlot(int slotID)
			{
				for(int i = 0; i < _balconomyRawData.balance.radarRanges.Count; i++)
				{
					// Picks the first level whose cloud range covers slotID, which assumes the
					// ranges ascend with level. For example, ranges of 5, 10 and 20 with slot 7
					// give the second level.
					if(slotID <= _balconomyRawData.balance.radarRanges[i].cloudRange)
					{
						return _balconomyRawData.balance.radarRanges[i].level;
					}
				}
				
				//This should never happen
				return 99;
			}

			/// <summary>
			/// Builds a new list each call from the boss locations whose slot id is at most
			/// maxMapSlotId, keeping the order of the balance data.
			/// </summary>
			public List<BossData> GetBossIndexes(int maxMapSlotId)
			{
				List<BossData> tmp = new List<BossData>();

				foreach( var boss in _balconomyRawData.balance.bossLocations)
				{
					// Inclusive bound, so a boss on maxMapSlotId is included.
					if(boss.bossSlotId <= maxMapSlotId)
					{
						tmp.Add(boss);
					}
				}

				return tmp;
			}

			/// <summary>
			/// The loot cart getters return the stored float fields of the balance loot cart entry
			/// as they are, with no conversion.
			/// </summary>
			public float GetTimeToShowLootCart()
			{
				return _balconomyRawData.balance.lootCart.timeToShowLootCart;
			}

			public float GetLootCartGoldProductionRate()
			{
				return _balconomyRawData.balance.lootCart.tentGoldProductionRate;
			}

			public float GetLootCartManaProductionRate()
			{
				return _balconomyRawData.balance.lootCart.tentManaProductionRate;
			}

			public float GetLootCartTimeToFill()
			{
				return _balconomyRawData.balance.lootCart.lootCartTimeToFill;
			}

			/// <summary>
			/// Looks up the achievement by id and resolves its name key through the text manager.
			/// Unlike the room and projectile lookups, it logs no warning when the id is missing.
			/// </summary>
			public string GetAppAchievementName(string achievementID)
			{
				AchievementData achievement = _balconomyRawData.achievement.Find(x => x.id == achievementID);

				return Singleton.TextManager.GetText(achievement.name);
			}

			/// <summary>
			/// Fills the localised description with the threshold of the given step. For example,
			/// step 1 with thresholds 10, 50 and 100 inserts 50.
			/// </summary>
			public string GetAppAchievementDescriptionOnStep(string achievementID, int step)
			{
				AchievementData achievement = _balconomyRawData.achievement.Find(x => x.id == achievementID);
				
				// step indexes the achievement's step and reward arrays directly, so it must be
				// within their bounds.
				return Singleton.TextManager.GetTextParametrized(achievement.description, achievement.step[step].ToString());
			}

			public int GetAchievementCurrentProgressStep(string achievementID)
			{
				AchievementData achievement = _balconomyRawData.achievement.Find(x => x.id == achievementID);
				int progress = Singleton.DataManager.ProfileManager.Viewer.GetAchievementData(achievementID).currentProgress;

				// The result is -1 when the first threshold is not reached and 0 to 2 otherwise.
				// Only three thresholds are read, e.g. steps 10, 50 and 100 with progress 60 give
				// 1.
				int step = -1;
				if (progress >= achievement.step[0])
				{
					step++;
					if (progress >= achievement.step[1])	
					{
						step++;
						if (progress >= achievement.step[2])	
						{
							step++;
						}
					}
				}

				return step;
			}

			/// <summary>
			/// Returns the threshold at index step, from the same array that
			/// GetAchievementCurrentProgressStep compares progress against.
			/// </summary>
			public int GetAchievementProgressNeedForStep(string achievementID, int step)
			{
				AchievementData achievement = _balconomyRawData.achievement.Find(x => x.id == achievementID);

				return achievement.step[step];
			}

			/// <summary>
			/// Reads reward at the same index that GetAchievementProgressNeedForStep uses for the
			/// threshold, so the step and reward arrays go together entry by entry.
			/// </summary>
			public int GetRewardForAchievementStep(string achievementID, int step)
			{
				AchievementData achievement = _balconomyRawData.achievement.Find(x => x.id == achievementID);
				
				return achievement.reward[step];
			}

			public int GetAppAchievementsCount()
			{
				return _balconomyRawData.achievement.Count;
			}
			
			/// <summary>
			/// Indexes the achievement list by position, so position must run from 0 to
			/// GetAppAchievementsCount minus 1. The entry's id is then converted to the enum
			/// through the achievement manager.
			/// </summary>
			public AppAchievementManager.Achievements GetAppAchievementFromPosition(int position)
			{
				return Singleton.AppAchievementManager.AchievementsNameResolver(_balconomyRawData.achievement[position].id);
			}

			/// <summary>
			/// Finds the league reward whose leagueLevel equals rankLevel exactly and returns its
			/// leagueResourceReward.
			/// </summary>
			public int GetRankReward(int rankLevel)
			{
				LeagueReward leagueRewardData = _balconomyRawData.economy.leagueRewards.Find(x => x.leagueLevel == rankLevel);
				
				if (leagueRewardData == null) 
				{
					DebugUtils.LogWarning("Balconomy missing leagueReward for level: " + rankLevel);
					// A missing league level returns 0 as the reward.
					return 0;
				}
				
				return leagueRewardData.leagueResourceReward;
			}

			/// <summary>
			/// Returns the multiplier stored for the throne level. For example, an entry of 1.5 for
			/// level 6 gives 1.5, and a level with no entry gives 1.
			/// </summary>
			public float GetResourceStealingRatesMultiplier(int throneLevel)
			{
				ResourceStealingMultiplier resourceStealingMultiplier = _balconomyRawData.economy.resourceStealingRatesMultiplier.Find(x => x.level == throneLevel);
				
				if (resourceStealingMultiplier != null) 
				{
					return resourceStealingMultiplier.multiplier;
				}
				
				// Levels without an entry fall back to a neutral multiplier of 1.
				return 1.0f; 
			}
			
			/// <summary>
			/// Returns the economy's projectile production hard cost multiplier as stored, with no
			/// lookup by level.
			/// </summary>
			public float GetProductionHardCostMultiplier()
            {
                return _balconomyRawData.economy.projectileProductionHardCostMultiplier;
            }

			/// <summary>
			/// Returns the config scoutTime as a float, exactly as it appears in the data.
			/// </summary>
			public float GetScoutTimeToCount() 
			{
				return _balconomyRawData.config.scoutTime;
			}

			/// <summary>
			/// Returns the maxRateUsRequests value from the config as stored.
			/// </summary>
			public int GetMaxRateUsRequests()
			{
				return _balconomyRawData.config.maxRateUsRequests;
			}
		}
	}
}
