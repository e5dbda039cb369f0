using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's profile as the server sends and receives it (JSON through JsonUtility; field names are
/// the JSON keys). DataManager.CastleDataManager.CastleData is the game's own model of the castle part
/// and converts to and from the nested CastleData classes here. Times kept as text use
/// "dd/MM/yyyy HH:mm:ss".
/// </summary>
[Serializable]
public class PlayerJSONProfile
{
    [Serializable]
    public class CastleData
    {
        [Serializable]
        public class RoomData
        {
            public string name = string.Empty;
            public string roomType = string.Empty;
            public int roomLevel;
            public string buildingStartTimestamp = string.Empty;
            /// <summary>
            /// Matches RoomListLayout.RoomPosition.roomID in the layout.
            /// </summary>
            public int layoutID;
            public string lastCollectTime = string.Empty;
            public string boostFinishTime = string.Empty;
            public int resourceProdQuantity;
        }

        [Serializable]
        public class RoomListLayout
        {
            [Serializable]
            public class RoomPosition
            {
                public int roomID;
                public Vector2 position;
            }

            public List<RoomPosition> rooms = new List<RoomPosition>();
        }

        [Serializable]
        public class StorageResorcesData
        {
            public string resourceType = string.Empty;
            public int quantity;
        }

        [Serializable]
        public class AmmoStoredData
        {
            public string projectileId = string.Empty;
            public string ownerId = string.Empty;
            public int projectileLevel;
            public int projectileAmount;
        }

        [Serializable]
        public class AmmoProductionData
        {
            public string projectileId = string.Empty;
            public int projectileAmount;
        }

        [Serializable]
        public class AmmoResearchData
        {
            public string projectileId = string.Empty;
            public int projectileLevel;
            public string researchStartTimestamp = string.Empty;
        }

        [Serializable]
        public class AmmoLevelsData
        {
            public string projectileId = string.Empty;
            public int projectileLevel;
        }

        [Serializable]
        public class CatapultResearchData
        {
            public string upgradeId = string.Empty;
            public int upgradeLevel;
        }

        [Serializable]
        public class StoryProgressData
        {
            public string eventId = string.Empty;
            public int eventCounter;
            public bool occured;
        }

        public List<RoomData> roomsList = new List<RoomData>();
        public List<RoomListLayout> layout = new List<RoomListLayout>();
        /// <summary>
        /// Index into layout.
        /// </summary>
        public int activeLayout;
        public List<AmmoLevelsData> ammoLevelsList = new List<AmmoLevelsData>();
        public List<AmmoStoredData> ammoStoredList = new List<AmmoStoredData>();
        public List<AmmoProductionData> ammoProductionList = new List<AmmoProductionData>();
        public string ammoProductionStartTimestamp = string.Empty;
        public AmmoResearchData ammoResearch = new AmmoResearchData();
        public List<StorageResorcesData> resourcesList = new List<StorageResorcesData>();
        public List<CatapultResearchData> catapultResearchList = new List<CatapultResearchData>();
        public List<StoryProgressData> storyProgressList = new List<StoryProgressData>();
    }

    [Serializable]
    public class Achievement
    {
        public string id = string.Empty;
        public int currentProgress;
        public int lastCollectedReward;
    }

    /// <summary>
    /// One opponent slot on the map.
    /// </summary>
    [Serializable]
    public class MapSlot
    {
        public int locationId;
        public bool occupied;
        public bool defeated;
        /// <summary>
        /// Gems waiting to be collected from a defeated slot.
        /// </summary>
        public int rubies;
        public BasicEnemyUserData user = new BasicEnemyUserData();
    }

    [Serializable]
    public class Currency
    {
        public int hard;
        public int hardBonus;
        public int hardSpent;
    }

    [Serializable]
    public class Stats
    {
        public int attacksWon;
        public int attacksLost;
        public int defencesWon;
        public int defencesLost;
        public int projectilesUsed;
        public int winsStreak;
        public int threeStarsWins;
        public int bossesDefeated;
    }

    [Serializable]
    public class Ads
    {
        public int adsCounter;
        public string adsFirstWatchTimestamp = string.Empty;
        public int freeGemsAdsCounter;
        public string freeGemsAdsFirstWatchTimestamp = string.Empty;
    }

    [Serializable]
    public class LootCart
    {
        /// <summary>
        /// Unix timestamps, see Usefull.Time.GetNixTimestampFromUTCTime.
        /// </summary>
        public long lastLootCartSeenTimestamp;
        public long lastLootCartCollectedTimestamp;
        public List<CastleData.StorageResorcesData> lootCartResourcesList = new List<CastleData.StorageResorcesData>();
        public bool lootCartShowed;
    }

    /// <summary>
    /// The field name keeps its underscore so it matches the "_id" key in the server JSON.
    /// </summary>
    public string _id = string.Empty;
    public string userId = string.Empty;
    public string username = string.Empty;
    public string email = string.Empty;
    public int trophies;
    /// <summary>
    /// A TutorialManager.ETutorialState value; 1 means the tutorial is finished.
    /// </summary>
    public int currentTutorialState;
    public bool didUserRateThisApp;
    /// <summary>
    /// DateTime ticks of the last time the notification list was opened.
    /// </summary>
    public long last_notification_visible;
    public Currency currency = new Currency();
    public Stats stats = new Stats();
    public Ads ads = new Ads();
    public LootCart lootCart = new LootCart();
    public CastleData castle = new CastleData();
    public List<Achievement> achievements = new List<Achievement>();
    public List<MapSlot> map = new List<MapSlot>();
    /// <summary>
    /// Ids of the map clouds already uncovered.
    /// </summary>
    public List<int> cloud = new List<int>();

    /// <summary>
    /// Set on this device when the map changes; the server does not send it.
    /// </summary>
    [NonSerialized]
    public DateTime mapRefreshDate;

    /// <summary>
    /// True once the login finished; the profile is saved and pushed only then.
    /// </summary>
    [NonSerialized]
    public bool IsLogIn;
}
