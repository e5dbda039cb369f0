/*
 * Keeps the player's castle model in memory and moves it between the loaded profile, the profile
 * being saved, an opponent's castle pulled from the server, and replay data.
 * InitializeCastleDataManager subscribes the private handlers to profile and replay events, and
 * DeinitializeCastleDataManager removes them. OnProfileDataRefresh builds a new CastleData,
 * turning each room entry into RoomData, StorageRoomData or ProductionRoomData by its type, and
 * then replaces the viewer and writer and raises OnCastleDataRefresh. OnCollectProfileDataToSave
 * writes the same lists back, and OnCollectReplayDataToSave writes the enemy castle's rooms with
 * their layout positions. Every timestamp is read and written as "dd/MM/yyyy HH:mm:ss" in the
 * invariant culture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public partial class DataManager : BaseSingletonObject
{
    public partial class CastleDataManager
    {
        /// <summary>
        /// Starts with an empty handler, so CallCastleDataRefresh can invoke the event without a
        /// null check even when no one has subscribed.
        /// </summary>
        public event CastleDataRefresh OnCastleDataRefresh = (a) => { };

        public partial class CastleData
        {
            /// <summary>
            /// Each room is stored as its runtime subclass, chosen by room type when loaded, so
            /// entries may be StorageRoomData or ProductionRoomData.
            /// </summary>
            public List<RoomData> RoomsList;
            /// <summary>
            /// OnProfileDataRefresh and OnEnemyCastleDataDownloaded each fill exactly one layout
            /// here, at index 0.
            /// </summary>
            public List<RoomsLayout> Layouts;
            public List<AmmoLevelsData> AmmoLevelsList;
            public List<AmmoStoredData> AmmoStoredList;
            public List<AmmoProductionData> AmmoProductionList;
            /// <summary>
            /// Always non-null after a profile load, even if the profile has no research entry.
            /// </summary>
            public AmmoResearchData AmmoResearch;
            /// <summary>
            /// Castle-wide resource totals copied from the profile, separate from the per-room
            /// lists in StorageRoomData.
            /// </summary>
            public List<StorageResorcesData> ResourcesList;

            public DateTime AmmoProductionStartTimestamp;                // timestamp uruchomienia produkcji amunicji

            /// <summary>
            /// Index into Layouts. The load paths here create a new CastleData, so it stays at its
            /// default of 0, which matches the single layout they build.
            /// </summary>
            public int activeLayout = 0;

            /// <summary>
            /// Base room record. Loading uses the parameterless constructor followed by
            /// Deserialize, while code that creates new rooms uses the three-argument constructor.
            /// </summary>
            public class RoomData
            {
                public string Name;                            // nazwa pokoju, jednoznacznie go określa
                public string BalconomyId;                    // id pokoju w balconomy (uzupełniane automatycznie po deserializacji i przy konstruktorze)
                public RoomType Type;                        // typ pokoju, patrz: enum RoomType
                public int Level;                            // poziom ulepszenia pokoju
                public DateTime BuildingStartTimestamp;      // timestamp czasu wybudowania pokoju
                public int RoomLayoutID;                    // id pokoju w lokacji w układzie homeScreenLayout
                public bool IsUnderConstruction;            // czy pokopj buduje się

                /// <summary>
                /// Leaves every field at its default. Deserialize is expected to fill them.
                /// </summary>
                public RoomData()
                {

                }

                /// <summary>
                /// Derives the name from the room id and the layout slot. For example, CANNON at
                /// layoutId 3 gives BalconomyId "cannonRoom" and Name "cannonRoom3".
                /// BuildingStartTimestamp stays at default(DateTime).
                /// </summary>
                public RoomData(RoomType type, int level, int layoutId)
                {
                    this.Type = type;
                    this.Level = level;
                    this.RoomLayoutID = layoutId;
                    this.IsUnderConstruction = false;
                    BalconomyId = CastleDataManager.GetRoomId(Type);
                    Name = this.BalconomyId + layoutId;
                }

                
                /// <summary>
                /// The subclass hook runs first so that Type and the other fields are set before
                /// the construction-state query and GetRoomId use them. IsUnderConstruction and
                /// BalconomyId are never read from the profile; they are recomputed on every load.
                /// </summary>
                public void Deserialize(PlayerJSONProfile.CastleData.RoomData dataToDeserialize)
                {
                    DeserializeInternal(dataToDeserialize);

                    IsUnderConstruction = Singleton.CastleManager.IsRoomUnderConstruction(this);
                    BalconomyId = CastleDataManager.GetRoomId(Type);
                }

                /// <summary>
                /// Enum.Parse throws if roomType is not an exact RoomType name. ParseExact throws
                /// if the timestamp lacks two-digit day and month, a four-digit year and 24-hour
                /// time separated as in the format string.
                /// </summary>
                protected virtual void DeserializeInternal(PlayerJSONProfile.CastleData.RoomData dataToDeserialize)
                {
                    Name = dataToDeserialize.name;
                    Type = (RoomType)Enum.Parse(typeof(RoomType), dataToDeserialize.roomType);
                    Level = dataToDeserialize.roomLevel;
                    BuildingStartTimestamp = DateTime.ParseExact(dataToDeserialize.buildingStartTimestamp, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    RoomLayoutID = dataToDeserialize.layoutID;
                }

                /// <summary>
                /// Despite the Obsolete attribute, OnCollectProfileDataToSave still calls this for
                /// every room when the profile is saved.
                /// </summary>
                [Obsolete("Do wyjebania")]
                public PlayerJSONProfile.CastleData.RoomData Serialize()
                {
                    var data = new PlayerJSONProfile.CastleData.RoomData();

                    return SerializeInternal(data);
                }

                /// <summary>
                /// Writes the five base fields in the same formats DeserializeInternal reads back,
                /// so they survive a save and load. BalconomyId and IsUnderConstruction are left
                /// out because Deserialize recomputes them.
                /// </summary>
                [Obsolete("Do wyjebania")]
                protected virtual PlayerJSONProfile.CastleData.RoomData SerializeInternal(PlayerJSONProfile.CastleData.RoomData serializedData)
                {
                    serializedData.layoutID = this.RoomLayoutID;
                    serializedData.name = this.Name;
                    serializedData.roomType = this.Type.ToString();
                    serializedData.roomLevel = this.Level;
                    serializedData.buildingStartTimestamp = this.BuildingStartTimestamp.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                    return serializedData;
                }

                /// <summary>
                /// Type is written as its enum name. Position is not set here;
                /// OnCollectReplayDataToSave adds it from the active layout.
                /// </summary>
                public ReplayDataManager.CastleRoomData ReplaySerialize()
                {
                    return new ReplayDataManager.CastleRoomData()
                    {
                        IsUnderConstruction = this.IsUnderConstruction,
                        Name = this.Name,
                        RoomLevel = this.Level,
                        RoomType = this.Type.ToString()
                    };
                }
            }

            /// <summary>
            /// Room that holds its own resource list, seeded by room type.
            /// </summary>
            public class StorageRoomData : RoomData
            {
                /// <summary>
                /// The initializer keeps the list non-null for rooms built with the parameterless
                /// constructor before Deserialize runs.
                /// </summary>
                public List<StorageResorcesData> ResourcesList = new List<StorageResorcesData>();        // tablica zasobów magazynowanych w pokoju

                public StorageRoomData() : base() { }

                /// <summary>
                /// Implicitly calls the parameterless base constructor, so the base field setup is
                /// repeated here rather than inherited.
                /// </summary>
                public StorageRoomData(RoomType type, int level, int layoutId)
                {
                    this.Type = type;
                    this.Level = level;
                    this.RoomLayoutID = layoutId;
                    this.IsUnderConstruction = false;
                    BalconomyId = CastleDataManager.GetRoomId(Type);
                    Name = this.BalconomyId + layoutId;

                    ResourcesList = new List<StorageResorcesData>();
                    // THRONE gets two entries, MANA and GOLD, both at 0. MANA_POTION_STORAGE and
                    // TREASURY_VAULT get one each. Any other type leaves the list empty.
                    switch (type)
                    {
                        case CastleData.RoomType.MANA_POTION_STORAGE:
                            ResourcesList.Add(new StorageResorcesData(0, "MANA"));
                            break;
                        case CastleData.RoomType.TREASURY_VAULT:
                            ResourcesList.Add(new StorageResorcesData(0, "GOLD"));
                            break;
                        case CastleData.RoomType.THRONE:
                            ResourcesList.Add(new StorageResorcesData(0, "MANA"));
                            ResourcesList.Add(new StorageResorcesData(0, "GOLD"));
                            break;
                    }
                }

                /// <summary>
                /// Rebuilds the list from Type after the base fields are read, so quantities start
                /// at 0 rather than coming from dataToDeserialize.
                /// </summary>
                protected override void DeserializeInternal(PlayerJSONProfile.CastleData.RoomData dataToDeserialize)
                {
                    base.DeserializeInternal(dataToDeserialize);

                    ResourcesList = new List<StorageResorcesData>();
                    switch (Type)
                    {
                        case CastleData.RoomType.MANA_POTION_STORAGE:
                            ResourcesList.Add(new StorageResorcesData(0, "MANA"));
                            break;
                        case CastleData.RoomType.TREASURY_VAULT:
                            ResourcesList.Add(new StorageResorcesData(0, "GOLD"));
                            break;
                        case CastleData.RoomType.THRONE:
                            ResourcesList.Add(new StorageResorcesData(0, "MANA"));
                            ResourcesList.Add(new StorageResorcesData(0, "GOLD"));
                            break;
                    }
                }
            }

            public partial class ProductionRoomData : RoomData
            {
                /// <summary>
                /// When loaded, keeps default(DateTime) if the profile string is null or empty.
                /// </summary>
                public DateTime LastCollectTime;
                public DateTime BoostFinishTime;
                /// <summary>
                /// Set only for TAX_COLLECTOR and ALCHEMICAL_WORKSHOP; it stays null for every
                /// other type.
                /// </summary>
                public StorageResorcesData ResourceToCollect;

                public ProductionRoomData() : base() { }

                public ProductionRoomData(RoomType type, int level, int layoutId)
                {
                    this.Type = type;
                    this.Level = level;
                    this.RoomLayoutID = layoutId;
                    this.IsUnderConstruction = false;
                    BalconomyId = CastleDataManager.GetRoomId(Type);
                    Name = this.BalconomyId + layoutId;

                    // Both times start at the same real UTC instant from TimeMachine.
                    BoostFinishTime = LastCollectTime = Singleton.TimeMachine.GetRealUtcTime();

                    switch (type)
                    {
                        case RoomType.TAX_COLLECTOR:
                            ResourceToCollect = new StorageResorcesData(0, "GOLD");
                            break;
                        case RoomType.ALCHEMICAL_WORKSHOP:
                            ResourceToCollect = new StorageResorcesData(0, "MANA");
                            break;
                    }
                }

                /// <summary>
                /// Empty or null time strings leave the fields at their defaults. Because loading
                /// uses the parameterless constructor, those defaults are default(DateTime). The
                /// profile's resourceProdQuantity becomes the quantity of the collectable resource.
                /// </summary>
                protected override void DeserializeInternal(PlayerJSONProfile.CastleData.RoomData dataToDeserialize)
                {
                    base.DeserializeInternal(dataToDeserialize);

                    if(!String.IsNullOrEmpty(dataToDeserialize.lastCollectTime))
                        LastCollectTime = DateTime.ParseExact(dataToDeserialize.lastCollectTime, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                    if (!String.IsNullOrEmpty(dataToDeserialize.boostFinishTime))
                        BoostFinishTime = DateTime.ParseExact(dataToDeserialize.boostFinishTime, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                    // For example, a TAX_COLLECTOR with resourceProdQuantity 40 gets a GOLD entry
                    // of 40.
                    switch (Type)
                    {
                        case RoomType.TAX_COLLECTOR:
                            ResourceToCollect = new StorageResorcesData(dataToDeserialize.resourceProdQuantity, "GOLD");
                            break;
                        case RoomType.ALCHEMICAL_WORKSHOP:
                            ResourceToCollect = new StorageResorcesData(dataToDeserialize.resourceProdQuantity, "MANA");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Created with a null model so that Viewer and Writer never return null before the first
        /// profile load.
        /// </summary>
        private CastleDataViewer _castleDataViewer = new CastleDataViewer(null);
        private CastleDataViewer _enemyCastleDataViewer = new CastleDataViewer(null);
        private CastleDataWriter _castleDataWriter = new CastleDataWriter(null);

        /// <summary>
        /// Returns a new instance after each OnProfileDataRefresh, so callers should read the
        /// property again rather than keep an earlier instance.
        /// </summary>
        public CastleDataViewer Viewer { get { return _castleDataViewer; } }
        /// <summary>
        /// Replaced by OnEnemyCastleDataDownloaded, SetPlayersCastleAsEnemy and
        /// ClearEnemyCastleData.
        /// </summary>
        public CastleDataViewer EnemyCastleViewer { get { return _enemyCastleDataViewer; } }
        public CastleDataWriter Writer { get { return _castleDataWriter; } }

        public CastleDataManager() { }

        /// <summary>
        /// Maps a room type to its string id. The LEFT and RIGHT fortification variants share one
        /// id, so an id alone does not tell them apart. For any type not listed, it logs a warning
        /// and returns string.Empty.
        /// </summary>
        public static string GetRoomId(CastleData.RoomType type)
        {
            switch (type)
            {
                case CastleData.RoomType.LABORATORY:
                    return "laboratory";
                case CastleData.RoomType.ALCHEMICAL_WORKSHOP:
                    return "alchemicalWorkshop";
                case CastleData.RoomType.AMMO_STORAGE:
                    return "ammoStorage";
                case CastleData.RoomType.ARCHER:
                    return "archerRoom";
                case CastleData.RoomType.ARMORY:
                    return "armory";
                case CastleData.RoomType.BASE_ROOM:
                    return "baseRoom";
                case CastleData.RoomType.BUILDER:
                    return "builder";
                case CastleData.RoomType.CANNON:
                    return "cannonRoom";
                case CastleData.RoomType.CATAPULT_WORKSHOP:
                    return "catapultWorkshop";
                case CastleData.RoomType.EMPTY_ROOM:
                    return "emptyRoom";
                case CastleData.RoomType.THRONE:
                    return "throneHall";
                case CastleData.RoomType.ACADEMY_OF_MAGIC:
                    return "academyOfMagic";
                case CastleData.RoomType.MANA_POTION_STORAGE:
                    return "manaPotionStorage";
                case CastleData.RoomType.FORTIFICATIONS_ROOF:
                    return "fortificationsRoof";
                case CastleData.RoomType.FORTIFICATIONS_ROOFTOP_LEFT:
                case CastleData.RoomType.FORTIFICATIONS_ROOFTOP_RIGHT:
                    return "fortificationsRooftop";
                case CastleData.RoomType.FORTIFICATIONS_ROOM_LEFT:
                case CastleData.RoomType.FORTIFICATIONS_ROOM_RIGHT:
                    return "fortificationsRoom";
                case CastleData.RoomType.FORTIFICATIONS_TOWER_LEFT:
                case CastleData.RoomType.FORTIFICATIONS_TOWER_RIGHT:
                    return "fortificationsTower";
                case CastleData.RoomType.FORTIFICATIONS_WALL_LEFT:
                case CastleData.RoomType.FORTIFICATIONS_WALL_RIGHT:
                    return "fortificationsWall";
                case CastleData.RoomType.FORTIFICATIONS_BRIDGE_LEFT:
                case CastleData.RoomType.FORTIFICATIONS_BRIDGE_RIGHT:
                    return "fortificationsBridge";
                case CastleData.RoomType.FORTIFICATIONS_BIGTOWER:
                    return "fortificationsBigtower";
                case CastleData.RoomType.FORTIFICATIONS_ROOF1:
                    return "fortificationsRoof1";
                case CastleData.RoomType.FORTIFICATIONS_COPING:
                    return "fortificationsCoping";
                case CastleData.RoomType.TAX_COLLECTOR:
                    return "taxCollector";
                case CastleData.RoomType.TREASURY_VAULT:
                    return "treasuryVault";
                case CastleData.RoomType.DEFENCE_FIELD_SPEED:
                    return "defenceFieldSpeed";
                case CastleData.RoomType.SHOOTING_HOMING_MISSILE:
                    return "shootingHomingMissile";
                case CastleData.RoomType.SHOOTING_ANTI_ALTILERY:
                    return "shootingAntiAltilery";
                case CastleData.RoomType.SHOOTING_LASER_RAY:
                    return "shootingLaserRay";
                case CastleData.RoomType.EXPLORER:
                    return "explorer";
                default:
                    Debug.LogWarning("Unknown room type");
                    return string.Empty;
            }
        }

        /// <summary>
        /// The fourteen fortification types listed map to the fortification kind, and every other
        /// type maps to the common kind.
        /// </summary>
        public static BaseDestructibleControl.DestructibleType GetDestructibleType(CastleData.RoomType type)
        {
            switch (type)
            {
                case CastleData.RoomType.FORTIFICATIONS_WALL_LEFT:
                case CastleData.RoomType.FORTIFICATIONS_WALL_RIGHT:
                case CastleData.RoomType.FORTIFICATIONS_ROOFTOP_LEFT:
                case CastleData.RoomType.FORTIFICATIONS_ROOFTOP_RIGHT:
                case CastleData.RoomType.FORTIFICATIONS_ROOF:
                case CastleData.RoomType.FORTIFICATIONS_ROOM_LEFT:
                case CastleData.RoomType.FORTIFICATIONS_ROOM_RIGHT:
                case CastleData.RoomType.FORTIFICATIONS_TOWER_LEFT:
                case CastleData.RoomType.FORTIFICATIONS_TOWER_RIGHT:
                case CastleData.RoomType.FORTIFICATIONS_BRIDGE_LEFT:
                case CastleData.RoomType.FORTIFICATIONS_BRIDGE_RIGHT:
                case CastleData.RoomType.FORTIFICATIONS_COPING:
                case CastleData.RoomType.FORTIFICATIONS_ROOF1:
                case CastleData.RoomType.FORTIFICATIONS_BIGTOWER:
                    return BaseDestructibleControl.DestructibleType.DESTRUCTIBLE_FORTIFICATION;
                default:
                    return BaseDestructibleControl.DestructibleType.DESTRUCTIBLE_COMMON;
            }
        }

        /// <summary>
        /// Must be paired with DeinitializeCastleDataManager. Calling it twice adds each handler
        /// twice, so each event would then run it twice.
        /// </summary>
        public void InitializeCastleDataManager()
        {
            Singleton.DataManager.ProfileManager.OnProfileDataRefresh += OnProfileDataRefresh;
            Singleton.DataManager.ProfileManager.OnCollectProfileJSONDataToSave += OnCollectProfileDataToSave;
            Singleton.DataManager.ProfileManager.OnCastleDataSyncPull += OnEnemyCastleDataDownloaded;

            Singleton.DataManager.ReplayData.OnCollectReplayDataToSave += OnCollectReplayDataToSave;
        }
            

        /// <summary>
        /// Removes the same four handlers that InitializeCastleDataManager added.
        /// </summary>
        public void DeinitializeCastleDataManager()
        {
            Singleton.DataManager.ProfileManager.OnProfileDataRefresh -= OnProfileDataRefresh;
            Singleton.DataManager.ProfileManager.OnCollectProfileJSONDataToSave -= OnCollectProfileDataToSave;
            Singleton.DataManager.ProfileManager.OnCastleDataSyncPull -= OnEnemyCastleDataDownloaded;

            Singleton.DataManager.ReplayData.OnCollectReplayDataToSave -= OnCollectReplayDataToSave;
        }        

        /// <summary>
        /// Replaces _castleData with a new object each time the profile refreshes, rather than
        /// updating the old one in place.
        /// </summary>
        private void OnProfileDataRefresh(PlayerJSONProfile profileData)
        {
            _castleData = new CastleData();
            _castleData.RoomsList = new List<CastleData.RoomData>();
            for (int i = 0; i < profileData.castle.roomsList.Count; i++)
            {
                CastleData.RoomData roomData;
                // The type string picks the subclass. For example, "TAX_COLLECTOR" gives a
                // ProductionRoomData, "THRONE" gives a StorageRoomData, and any other valid name
                // gives a plain RoomData.
                switch ((CastleData.RoomType)Enum.Parse(typeof(CastleData.RoomType), profileData.castle.roomsList[i].roomType))
                {
                    case CastleData.RoomType.THRONE:
                    case CastleData.RoomType.TREASURY_VAULT:
                    case CastleData.RoomType.MANA_POTION_STORAGE:
                        roomData = new CastleData.StorageRoomData();
                        break;
                    case CastleData.RoomType.TAX_COLLECTOR:
                    case CastleData.RoomType.ALCHEMICAL_WORKSHOP:
                        roomData = new CastleData.ProductionRoomData();
                        break;
                    default:
                        roomData = new CastleData.RoomData();
                        break;
                }
                // Deserialize dispatches to the subclass's DeserializeInternal through the virtual
                // call.
                roomData.Deserialize(profileData.castle.roomsList[i]);
                _castleData.RoomsList.Add(roomData);
            }

            // Only the profile's active layout is copied, and always into index 0. For example, if
            // the profile's activeLayout is 2, its rooms become Layouts[0], and the local
            // activeLayout stays 0.
            _castleData.Layouts = new List<CastleData.RoomsLayout>();
            _castleData.Layouts.Add(new CastleData.RoomsLayout());
            for (int i = 0; i < profileData.castle.layout[profileData.castle.activeLayout].rooms.Count; i++)
            {
                _castleData.Layouts[_castleData.activeLayout].RoomPositions.Add(new CastleData.RoomsLayout.RoomPosition(
                    profileData.castle.layout[profileData.castle.activeLayout].rooms[i].roomID,
                    profileData.castle.layout[profileData.castle.activeLayout].rooms[i].position));
            }

            _castleData.AmmoLevelsList = new List<CastleData.AmmoLevelsData>();
            for (int i = 0; i < profileData.castle.ammoLevelsList.Count; i++)
            {
                var ammoLevelsData = new CastleData.AmmoLevelsData();
                ammoLevelsData.Deserialize(profileData.castle.ammoLevelsList[i]);
                _castleData.AmmoLevelsList.Add(ammoLevelsData);
            }

            // Orders ammo levels by ascending OrderNmb, so 3, 1, 2 becomes 1, 2, 3. List.Sort is
            // not stable, so entries with equal OrderNmb may change their relative order.
            _castleData.AmmoLevelsList.Sort(
                delegate(CastleData.AmmoLevelsData a, CastleData.AmmoLevelsData b)
                {
                    if (a.OrderNmb > b.OrderNmb) return 1;
                    if (a.OrderNmb < b.OrderNmb) return -1;
                    return 0;
                }
            );

            _castleData.AmmoStoredList = new List<CastleData.AmmoStoredData>();
            for (int i = 0; i < profileData.castle.ammoStoredList.Count; i++)
            {
                var ammoStoredData = new CastleData.AmmoStoredData();
                ammoStoredData.Deserialize(profileData.castle.ammoStoredList[i]);
                _castleData.AmmoStoredList.Add(ammoStoredData);
            }

            // The capacity is preset to the number of entries the loop adds.
            _castleData.AmmoProductionList = new List<CastleData.AmmoProductionData>(profileData.castle.ammoProductionList.Count);
            for (int i = 0; i < profileData.castle.ammoProductionList.Count; i++)
            {
                var ammoProductionData = new CastleData.AmmoProductionData();
                ammoProductionData.Deserialize(profileData.castle.ammoProductionList[i]);
                _castleData.AmmoProductionList.Add(ammoProductionData);
            }

            // A null or empty string leaves default(DateTime). That value is later saved as
            // "01/01/0001 00:00:00", which loads back to the same value.
            if (!String.IsNullOrEmpty(profileData.castle.ammoProductionStartTimestamp))
            {
                _castleData.AmmoProductionStartTimestamp = DateTime.ParseExact(profileData.castle.ammoProductionStartTimestamp, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }


            // Always created, so later code and the save path can use it without a null check.
            _castleData.AmmoResearch = new CastleData.AmmoResearchData();
            if (profileData.castle.ammoResearch != null)
            {
                _castleData.AmmoResearch.Deserialize(profileData.castle.ammoResearch);
            }

            _castleData.ResourcesList = new List<CastleData.StorageResorcesData>();
            for (int i = 0; i < profileData.castle.resourcesList.Count; i++)
            {
                _castleData.ResourcesList.Add(new CastleData.StorageResorcesData(profileData.castle.resourcesList[i].quantity, profileData.castle.resourcesList[i].resourceType));
            }
            
            // The viewer and writer are replaced only after every list is filled, so listeners of
            // the refresh event below see the complete model.
            _castleDataViewer = new CastleDataViewer(_castleData);
            _castleDataWriter = new CastleDataWriter(_castleData);
            
            // ALL tells listeners that every part of the castle data changed.
            CallCastleDataRefresh(CastleRefreshDataType.ALL);
        }

        /// <summary>
        /// Relies on OnProfileDataRefresh having built _castleData. Each castle list on the profile
        /// is overwritten with a new list rather than merged.
        /// </summary>
        private void OnCollectProfileDataToSave(PlayerJSONProfile profileData)
        {
            profileData.castle.roomsList = new List<PlayerJSONProfile.CastleData.RoomData>();
            for (int i = 0; i < _castleData.RoomsList.Count; i++)
            {
                profileData.castle.roomsList.Add(_castleData.RoomsList[i].Serialize());
            }

            // Writes the local active layout as the only layout, at index 0. This matches the
            // single layout built on load.
            profileData.castle.layout = new List<PlayerJSONProfile.CastleData.RoomListLayout>();
            profileData.castle.layout.Add(new PlayerJSONProfile.CastleData.RoomListLayout());
            profileData.castle.layout[0].rooms = new List<PlayerJSONProfile.CastleData.RoomListLayout.RoomPosition>();
            for (int i = 0; i < _castleData.Layouts[_castleData.activeLayout].RoomPositions.Count; i++)
            {
                PlayerJSONProfile.CastleData.RoomListLayout.RoomPosition roomPosition = new PlayerJSONProfile.CastleData.RoomListLayout.RoomPosition();
                roomPosition.position = _castleData.Layouts[_castleData.activeLayout].RoomPositions[i].Position;
                roomPosition.roomID = _castleData.Layouts[_castleData.activeLayout].RoomPositions[i].RoomID;
                profileData.castle.layout[0].rooms.Add(roomPosition);
            }


            // Each entry fills a new profile record passed by ref, in the order the list currently
            // holds.
            profileData.castle.ammoLevelsList = new List<PlayerJSONProfile.CastleData.AmmoLevelsData>();
            for (int i = 0; i < _castleData.AmmoLevelsList.Count; i++)
            {
                PlayerJSONProfile.CastleData.AmmoLevelsData ammoLevelsData = new PlayerJSONProfile.CastleData.AmmoLevelsData();
                _castleData.AmmoLevelsList[i].Serialize(ref ammoLevelsData);
                profileData.castle.ammoLevelsList.Add(ammoLevelsData);
            }

            profileData.castle.ammoStoredList = new List<PlayerJSONProfile.CastleData.AmmoStoredData>();
            for (int i = 0; i < _castleData.AmmoStoredList.Count; i++)
            {
                PlayerJSONProfile.CastleData.AmmoStoredData ammoStoredData = new PlayerJSONProfile.CastleData.AmmoStoredData();
                _castleData.AmmoStoredList[i].Serialize(ref ammoStoredData);
                profileData.castle.ammoStoredList.Add(ammoStoredData);
            }

            profileData.castle.ammoProductionList = new List<PlayerJSONProfile.CastleData.AmmoProductionData>();
            for (int i = 0; i < _castleData.AmmoProductionList.Count; i++)
            {
                PlayerJSONProfile.CastleData.AmmoProductionData ammoProductionData = new PlayerJSONProfile.CastleData.AmmoProductionData();
                _castleData.AmmoProductionList[i].Serialize(ref ammoProductionData);
                profileData.castle.ammoProductionList.Add(ammoProductionData);
            }

            // Always written, even when production never started, in the same format the load path
            // parses.
            profileData.castle.ammoProductionStartTimestamp = _castleData.AmmoProductionStartTimestamp.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            // AmmoResearch is always non-null after a load, because OnProfileDataRefresh always
            // creates it.
            profileData.castle.ammoResearch = _castleData.AmmoResearch.Serialize();

            profileData.castle.resourcesList = new List<PlayerJSONProfile.CastleData.StorageResorcesData>();
            for (int i = 0; i < _castleData.ResourcesList.Count; i++)
            {
                PlayerJSONProfile.CastleData.StorageResorcesData resourceData = new PlayerJSONProfile.CastleData.StorageResorcesData();
                resourceData.quantity = _castleData.ResourcesList[i].Quantity;
                resourceData.resourceType = _castleData.ResourcesList[i].ResourceType;
                profileData.castle.resourcesList.Add(resourceData);
            }
        }
        /// <summary>
        /// Builds an opponent model with rooms, layout and resources only; the ammo lists and
        /// AmmoResearch stay unset. Only a viewer is made, no writer, and OnCastleDataRefresh is
        /// not raised.
        /// </summary>
        private void OnEnemyCastleDataDownloaded(List<PlayerJSONProfile.CastleData.RoomData> castleData, PlayerJSONProfile.CastleData.RoomListLayout layoutData, List<PlayerJSONProfile.CastleData.StorageResorcesData> resourcesData, ProfileDataManager.ProfileDataPullResult result, ProfileDataManager.ProfileDataPullUsage usage)
        {
            _enemyCastleData = new CastleData();
            _enemyCastleData.RoomsList = new List<CastleData.RoomData>();
            for (int i = 0; i < castleData.Count; i++)
            {
                CastleData.RoomData roomData;
                // Uses the same type-to-subclass mapping as the player load. Deserialize still
                // queries CastleManager for the construction state of each enemy room.
                switch ((CastleData.RoomType)Enum.Parse(typeof(CastleData.RoomType), castleData[i].roomType))
                {
                    case CastleData.RoomType.THRONE:
                    case CastleData.RoomType.TREASURY_VAULT:
                    case CastleData.RoomType.MANA_POTION_STORAGE:
                        roomData = new CastleData.StorageRoomData();
                        break;
                    case CastleData.RoomType.TAX_COLLECTOR:
                    case CastleData.RoomType.ALCHEMICAL_WORKSHOP:
                        roomData = new CastleData.ProductionRoomData();
                        break;
                    default:
                        roomData = new CastleData.RoomData();
                        break;
                }
                roomData.Deserialize(castleData[i]);
                _enemyCastleData.RoomsList.Add(roomData);
            }

            _enemyCastleData.Layouts = new List<CastleData.RoomsLayout>();
            _enemyCastleData.Layouts.Add(new CastleData.RoomsLayout());
            // The single pulled layout becomes Layouts[0], matching the default activeLayout of 0.
            for (int i = 0; i < layoutData.rooms.Count; i++)
            {
                _enemyCastleData.Layouts[_enemyCastleData.activeLayout].RoomPositions.Add(new CastleData.RoomsLayout.RoomPosition(
                    layoutData.rooms[i].roomID,
                    layoutData.rooms[i].position));
            }

            _enemyCastleData.ResourcesList = new List<CastleData.StorageResorcesData>();
            for (int i = 0; i < resourcesData.Count; i++)
            {
                _enemyCastleData.ResourcesList.Add(new CastleData.StorageResorcesData(resourcesData[i].quantity, resourcesData[i].resourceType));
            }

            _enemyCastleDataViewer = new CastleDataViewer(_enemyCastleData);
        }

        /// <summary>
        /// Assigns the same CastleData reference to both fields. Later changes made through Writer
        /// are therefore also seen through EnemyCastleViewer.
        /// </summary>
        public void SetPlayersCastleAsEnemy()
        {
            _enemyCastleData = _castleData;
            _enemyCastleDataViewer = new CastleDataViewer(_enemyCastleData);
        }

        /// <summary>
        /// The viewer is still replaced with one over null, so EnemyCastleViewer never returns
        /// null.
        /// </summary>
        public void ClearEnemyCastleData()
        {
            _enemyCastleData = null;
            _enemyCastleDataViewer = new CastleDataViewer(_enemyCastleData);
        }

        /// <summary>
        /// Reads the enemy castle, so _enemyCastleData must be set first, by a download or by
        /// SetPlayersCastleAsEnemy. After ClearEnemyCastleData it is null.
        /// </summary>
        private void OnCollectReplayDataToSave(ReplayDataManager.ReplayData replayData)
        {
            replayData.Castle = new ReplayDataManager.CastleData();

            replayData.Castle.RoomsList = new List<ReplayDataManager.CastleRoomData>();

            for (int i = 0; i < _enemyCastleData.RoomsList.Count; i++)
            {
                var roomData = _enemyCastleData.RoomsList[i].ReplaySerialize();

                UnityEngine.Vector2 roomPosition;
                // Looks up the room's position in the active layout by its RoomLayoutID.
                if (_enemyCastleData.Layouts[_enemyCastleData.activeLayout].TryGetRoomPosition(
                    _enemyCastleData.RoomsList[i].RoomLayoutID,
                    out roomPosition))
                {
                    roomData.Position = new Vector2Data(roomPosition.x, roomPosition.y);
                }
                else
                {
                    // The room is still added below, but without a Position.
                    DebugUtils.LogError("Replay serialize error: Room position couldn't be found in layout");
                }

                replayData.Castle.RoomsList.Add(roomData);
            }
        }

        /// <summary>
        /// Other code can call this to raise the event with a narrower refresh type than ALL.
        /// </summary>
        public void CallCastleDataRefresh(CastleRefreshDataType refreshedDataType)
        {
            OnCastleDataRefresh(refreshedDataType);
        }
    }
}
