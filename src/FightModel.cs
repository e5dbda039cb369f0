/*
 * Defines the JSON bodies the client sends for battle events and the structures it reads back for
 * fight history. Each request class has a static helper that fills a fresh instance and serializes
 * it with JsonUtility, so only the serializable fields declared here reach the wire. The
 * notification classes are filled by deserialization. FightNotification then uses the logged-in
 * user's id from DataManager credentials to decide whether a fight was an attack, whether it was a
 * win, and whether it is still open to revenge.
 */
using System;
using System.Collections.Generic;
using static DataManager;
using UnityEngine;
using static Usefull;

[Serializable]
public class ShootedProjectileData
{
    [Serializable]
    public class ProjectileInfo
    {
        public string projectileId = string.Empty;
        public int projectileLevel;
    }

    /// <summary>
    /// Projectiles fired, each with an id and a level. The list is passed through as given, so the
    /// caller's list order is the serialized order.
    /// </summary>
    public List<ProjectileInfo> shootedProjectile;
    public int shootedProjectilesCombo;

    public static string GetShootedProjectileData(List<ProjectileInfo> shootedProjectile, int combo)
    {
        return JsonUtility.ToJson(new ShootedProjectileData
        {
            shootedProjectile = shootedProjectile,
            shootedProjectilesCombo = combo
        });
    }
}

[Serializable]
public class GainStarsData
{
    public int starsCount;

    public static string GetGainStarsData(int starsCount)
    {
        return JsonUtility.ToJson(new GainStarsData
        {
            starsCount = starsCount
        });
    }
}

[Serializable]
public class StealResourcesData
{
    [Serializable]
    public class ResourcesInfo
    {
        public string resourceType = string.Empty;
        public int quantity;
        public int quantityWithoutCollectors;
    }

    public ResourcesInfo stolenResources;
    public List<BattleManager.BattleProductionRoomData> productionRoomList;

    /// <summary>
    /// Wraps the single stolen resource in a nested object, so the body has the shape
    /// {"stolenResources":{...},"productionRoomList":[...]}. Both quantities are copied unchanged.
    /// </summary>
    public static string GetStealResourcesData(string resourceType, int quantity, int quantityWithoutCollectors, List<BattleManager.BattleProductionRoomData> productionRoomList)
    {
        StealResourcesData stealResourcesData = new StealResourcesData();
        stealResourcesData.stolenResources = new StealResourcesData.ResourcesInfo();
        stealResourcesData.stolenResources.resourceType = resourceType;
        stealResourcesData.stolenResources.quantity = quantity;
        stealResourcesData.stolenResources.quantityWithoutCollectors = quantityWithoutCollectors;
        stealResourcesData.productionRoomList = productionRoomList;
        return JsonUtility.ToJson(stealResourcesData);
    }
}

[Serializable]
public class DealedDamageData
{
    public int damageDealed;
    public List<string> roomsDestroyed;

    /// <summary>
    /// Body for reporting damage. The room list is stored by reference, not copied.
    /// </summary>
    public static string GetRequestBody(int damageDealed, List<string> roomsDestroyed)
    {
        return JsonUtility.ToJson(new DealedDamageData
        {
            damageDealed = damageDealed,
            roomsDestroyed = roomsDestroyed
        });
    }
}

[Serializable]
public class EndBattleData
{
    [Serializable]
    public class ResourcesInfo
    {
        public string resourceType = string.Empty;
        public int quantity;
    }

    public List<ResourcesInfo> resourcesList;
    public List<ResourcesInfo> resourcesWithoutCollectorsList;
    public int stars;
    public int percent;
    public List<BattleManager.BattleProductionRoomData> productionRoomList;
    public List<string> roomsDestroyed;

    /// <summary>
    /// Converts castle storage entries into the lighter ResourcesInfo shape, keeping only the type
    /// and the quantity.
    /// </summary>
    public static string GetEndBattleData(List<CastleDataManager.CastleData.StorageResorcesData> resourcesList, 
        List<CastleDataManager.CastleData.StorageResorcesData> resourcesWithoutCollectorsList,
        int stars, int percent,
        List<BattleManager.BattleProductionRoomData> productionRoomList, List<string> roomsDestroyed)
    {
        EndBattleData endBattleData = new EndBattleData();
        endBattleData.resourcesList = new List<EndBattleData.ResourcesInfo>();
        endBattleData.resourcesWithoutCollectorsList = new List<EndBattleData.ResourcesInfo>();
        endBattleData.roomsDestroyed = roomsDestroyed;

        foreach (CastleDataManager.CastleData.StorageResorcesData resources in resourcesList)
        {
            // Entries with a zero quantity are dropped, so for input [gold 50, wood 0] only gold
            // is sent. Negative quantities still pass.
            if (resources.Quantity != 0)
            {
                EndBattleData.ResourcesInfo resourcesInfo = new EndBattleData.ResourcesInfo();
                resourcesInfo.resourceType = resources.ResourceType;
                resourcesInfo.quantity = resources.Quantity;
                endBattleData.resourcesList.Add(resourcesInfo);
            }
        }

        // Filtered the same way as resourcesList, into its own separate list.
        foreach (CastleDataManager.CastleData.StorageResorcesData resources in resourcesWithoutCollectorsList)
        {
            if (resources.Quantity != 0)
            {
                EndBattleData.ResourcesInfo resourcesInfo = new EndBattleData.ResourcesInfo();
                resourcesInfo.resourceType = resources.ResourceType;
                resourcesInfo.quantity = resources.Quantity;
                endBattleData.resourcesWithoutCollectorsList.Add(resourcesInfo);
            }
        }

        endBattleData.stars = stars;
        endBattleData.percent = percent;

        endBattleData.productionRoomList = productionRoomList;

        return JsonUtility.ToJson(endBattleData);
    }
}

[Serializable]
public class StartBattleData
{
    public string defenderId = string.Empty;
    public string notificationId = string.Empty;

    /// <summary>
    /// Both fields default to empty strings, but a null argument replaces that default with null.
    /// </summary>
    public static string GetStartBattleData(string defenderId, string notificationId)
    {
        return JsonUtility.ToJson(new StartBattleData
        {
            defenderId = defenderId,
            notificationId = notificationId,
        });
    }
}

/*
 * Structures for deserialization
 */

[Serializable]
public class FightNotification
{
    [Serializable]
    public class PlayerInfo
    {
        public string userId = string.Empty;
        public string username = string.Empty;
    }

    public string _id = string.Empty;
    public PlayerInfo attacker;
    public PlayerInfo defender;
    public long timestamp;

    public List<PlayerJSONProfile.CastleData.AmmoStoredData> ammoList;

    public int attackerTrophies;
    public int defenderTrophies;
    public int attackerEarn;
    public int defenderEarn;

    public List<PlayerJSONProfile.CastleData.StorageResorcesData> resourcesList;

    public int stars;
    public int percent;
    public string replay = string.Empty;

    public bool revenge;

    /// <summary>
    /// A win is judged from the local user's side. As attacker, any star counts (stars 1 gives
    /// true); as defender, only a zero-star result does. When the user id matches neither player,
    /// the result is false.
    /// </summary>
    public bool IsBattleWin()
    {
        if (attacker.userId == Singleton.DataManager.Credentials.Name && stars > 0)
        {
            return true;
        }

        if (defender.userId == Singleton.DataManager.Credentials.Name && stars == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when the local user is the attacker. A defender view, or a record involving
    /// neither id, gives false.
    /// </summary>
    public bool IsAttack()
    {
        if (attacker.userId == Singleton.DataManager.Credentials.Name)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Revenge is allowed until the revenge flag is set on the record.
    /// </summary>
    public bool CanRevenge()
    {
        return !revenge;
    }

    /// <summary>
    /// Linear scan that returns the quantity of the first entry whose type matches exactly, or 0
    /// when none does. resourcesList must not be null.
    /// </summary>
    public int GetResources(string type)
    {
        for (int i = 0; i < resourcesList.Count; ++i)
        {
            if (resourcesList[i].resourceType == type)
            {
                return resourcesList[i].quantity;
            }
        }
        return 0;
    }
}

[Serializable]
public class FightHistoryResponse
{
    /// <summary>
    /// Fight history arrives as one string field rather than as a structured list.
    /// </summary>
    public string fightHistory = string.Empty;
}

[Serializable]
public class ListOfFightNotifications
{
    /// <summary>
    /// This wrapper is needed because JsonUtility cannot deserialize a top-level JSON array, only
    /// an object with a field such as fights.
    /// </summary>
    public List<FightNotification> fights;
}

[Serializable]
public class PostFightNotification
{
    //stars, percent, defender, timestamp, mapUser, ammoList, resourcesList
    public int stars;
    public int percent;
    public string defender = string.Empty;
    public long timestamp;
    public bool mapUser;
    public List<CastleDataManager.CastleData.AmmoStoredData> ammoList;
    public List<CastleDataManager.CastleData.StorageResorcesData> resourcesList;

    /// <summary>
    /// Only stores references, so later changes the caller makes to the two lists show up when the
    /// object is serialized.
    /// </summary>
    public PostFightNotification(int stars, int percent, string defender, long timestamp, bool mapUser, List<CastleDataManager.CastleData.AmmoStoredData> ammoList, List<CastleDataManager.CastleData.StorageResorcesData> resourcesList)
    {
        this.stars = stars;
        this.percent = percent;
        this.defender = defender;
        this.timestamp = timestamp;
        this.mapUser = mapUser;
        this.ammoList = ammoList;
        this.resourcesList = resourcesList;
    }
}
