/*
 * Holds the castle's save-state records and splits access to them between a read-only viewer and a
 * writer, both wrapping the same CastleData object passed to their constructors. The nested record
 * types convert to and from the PlayerJSONProfile shapes, writing DateTime fields as
 * invariant-culture "dd/MM/yyyy HH:mm:ss" strings. The viewer answers queries by scanning
 * RoomsList, ResourcesList and the ammo lists linearly, and it pulls capacities and storage sizes
 * from the balconomy viewer. The writer changes the shared lists and the active layout in place,
 * and most of its methods then call CastleManager.CallCastleDataRefresh with the category that
 * changed (ROOMS, RESOURCES or AMMO). Because the writer keeps RoomPositions sorted by RoomID, the
 * viewer's GetNextLayoutId can find the lowest unused layout ID.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using UnityEngine;

public partial class DataManager
    : BaseSingletonObject {

    #region Inner classes
    public partial class CastleDataManager {

        #region Inner classes
        public partial class CastleData {
            public partial class ProductionRoomData
                : RoomData {
                    /// <summary>
                    /// Adds the production-only fields to the record that the base RoomData
                    /// serialization builds. Both timestamps keep only whole seconds and no
                    /// DateTimeKind, so sub-second precision and the UTC marker are lost on a round
                    /// trip.
                    /// </summary>
                    [System.Obsolete("Do wyjebania")]
                    protected override PlayerJSONProfile.CastleData.RoomData SerializeInternal(
                        PlayerJSONProfile.CastleData.RoomData serializedData) {

                        // The base call runs first so that the shared room fields are filled, and
                        // this method then writes only the production fields on top of them.
                        PlayerJSONProfile.CastleData.RoomData roomData =
                            base.SerializeInternal(serializedData);

                        roomData.boostFinishTime =
                            BoostFinishTime.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        roomData.lastCollectTime =
                            LastCollectTime.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                        // Only the pending quantity is written here, not
                        // ResourceToCollect.ResourceType.
                        roomData.resourceProdQuantity = ResourceToCollect.Quantity;

                        return roomData;
                    }
                }

            /// <summary>
            /// One resource amount keyed by a type string. It is used in both the castle-wide
            /// ResourcesList and each storage room's ResourcesList.
            /// </summary>
            [Serializable]
            public class StorageResorcesData {
                public string ResourceType = string.Empty;
                public int Quantity;

                #region Constructors
                public StorageResorcesData() { }

                /// <summary>
                /// The arguments come in the order quantity first, then type, which is the reverse
                /// of the field order.
                /// </summary>
                public StorageResorcesData(int quant, string type) {
                    ResourceType = type;
                    Quantity = quant;
                }
                #endregion
            }

            /// <summary>
            /// The level currently reached for one projectile ID. OrderNmb is not written by
            /// Serialize and is looked up again from the balconomy on every Deserialize.
            /// </summary>
            [Serializable]
            public class AmmoLevelsData {
                public string ProjectileId = string.Empty;
                public int ProjectileLevel; //saved for convenience, we can take it from balconomy

                public int OrderNmb = 0; // fast sorting

                #region Constructors
                public AmmoLevelsData() { }
                #endregion

                #region Methods
                /// <summary>
                /// Writes only the ID and level. OrderNmb is left out because Deserialize rebuilds
                /// it.
                /// </summary>
                public void Serialize(ref PlayerJSONProfile.CastleData.AmmoLevelsData dataToSerialize) {
                    dataToSerialize.projectileId = ProjectileId;
                    dataToSerialize.projectileLevel = ProjectileLevel;
                }

                public void Deserialize(PlayerJSONProfile.CastleData.AmmoLevelsData dataToDeserialize) {
                    ProjectileId = dataToDeserialize.projectileId;
                    ProjectileLevel = dataToDeserialize.projectileLevel;

                    // The balconomy manager must already be loaded before this call, because the
                    // lookup dereferences the returned definition. For an ID that has no
                    // definition, whatever GetProjectileDefinition returns decides what happens
                    // here.
                    OrderNmb = Singleton.DataManager.BalconomyManager.
                        Viewer.GetProjectileDefinition(ProjectileId).projectileOrder;
                }
                #endregion
            }

            /// <summary>
            /// A stack of stored projectiles, one entry per ID and level pair as created by
            /// AddProjectileToStorage. The legacy projectileLevel field is still copied in both
            /// directions so that old profiles keep their value.
            /// </summary>
            [Serializable]
            public class AmmoStoredData {
                public string projectileId = string.Empty; //since that we use to determine projectile number
                public string ownerId = string.Empty;

                [Obsolete("This field is no longer used. We take projectile level from AmmoLevels list!")]
                public int projectileLevel = 0; //needed for proper projectile loading.
                public int projectileAmount = 0;
                #region Constructors
                public AmmoStoredData() { }
                #endregion

                #region Methods
                /// <summary>
                /// The target is taken by ref, so the fields are written into the caller's own
                /// instance.
                /// </summary>
                public void Serialize(ref PlayerJSONProfile.CastleData.AmmoStoredData dataToSerialize) {
                    dataToSerialize.projectileId = projectileId;
                    dataToSerialize.ownerId = ownerId;
                    dataToSerialize.projectileLevel = projectileLevel;
                    dataToSerialize.projectileAmount = projectileAmount;
                }

                /// <summary>
                /// Copies all four fields straight across with no lookups, so an empty ID or a zero
                /// amount loads as it stands.
                /// </summary>
                public void Deserialize(PlayerJSONProfile.CastleData.AmmoStoredData dataToDeserialize) {
                    projectileId = dataToDeserialize.projectileId;
                    ownerId = dataToDeserialize.ownerId;
                    projectileLevel = dataToDeserialize.projectileLevel;
                    projectileAmount = dataToDeserialize.projectileAmount;
                }
                #endregion
            }

            /// <summary>
            /// Ammo queued for production: an ID and a count with no level.
            /// GetAmmoCapacityInProduction takes the level from AmmoLevelsList instead.
            /// </summary>
            [Serializable]
            public class AmmoProductionData {
                public string projectileId = string.Empty; //since that we use to determine projectile number
                public int projectileAmount = 0;
                #region Constructors
                public AmmoProductionData() { }
                #endregion

                #region Methods
                public void Serialize(
                    ref PlayerJSONProfile.CastleData.AmmoProductionData dataToSerialize) {

                    dataToSerialize.projectileId = projectileId;
                    dataToSerialize.projectileAmount = projectileAmount;
                }

                public void Deserialize(
                    PlayerJSONProfile.CastleData.AmmoProductionData dataToDeserialize) {

                    projectileId = dataToDeserialize.projectileId;
                    projectileAmount = dataToDeserialize.projectileAmount;
                }
                #endregion
            }

            /// <summary>
            /// The research in progress for one projectile, together with its start time.
            /// </summary>
            [Serializable]
            public class AmmoResearchData {
                public string projectileId = string.Empty; //since that we use to determine projectile number
                public DateTime researchStartTimestamp;
                public int projectileLevel; //needed for proper projectile loading.

                #region Constructors
                public AmmoResearchData() { }
                #endregion

                #region Methods
                /// <summary>
                /// Builds a new profile record on each call rather than filling a ref parameter as
                /// the other ammo types do.
                /// </summary>
                public PlayerJSONProfile.CastleData.AmmoResearchData Serialize() {
                    PlayerJSONProfile.CastleData.AmmoResearchData serializedData =
                        new PlayerJSONProfile.CastleData.AmmoResearchData();

                    serializedData.projectileId = projectileId;
                    serializedData.projectileLevel = projectileLevel;

                    // Writes day/month/year and 24-hour time with the invariant culture, so the
                    // separators are always "/" and ":" whatever the device locale is.
                    serializedData.researchStartTimestamp =
                        researchStartTimestamp.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        
                    return serializedData;
                }

                public void Deserialize(
                    PlayerJSONProfile.CastleData.AmmoResearchData dataToDeserialize) {

                    projectileId = dataToDeserialize.projectileId;
                    projectileLevel = dataToDeserialize.projectileLevel;

                    // An empty or null string leaves researchStartTimestamp unchanged. On a fresh
                    // instance that means default(DateTime).
                    if (!string.IsNullOrEmpty(dataToDeserialize.researchStartTimestamp)) {
                        // The pattern must match Serialize exactly, because ParseExact throws
                        // FormatException on any other layout.
                        researchStartTimestamp = DateTime.ParseExact(
                            dataToDeserialize.researchStartTimestamp, "dd/MM/yyyy HH:mm:ss",
                            CultureInfo.InvariantCulture);
                    }
                }
                #endregion
            }

            /// <summary>
            /// Screen positions of rooms in one layout. The writer keeps RoomPositions sorted
            /// ascending by RoomID, and GetNextLayoutId relies on that order.
            /// </summary>
            [Serializable]
            public class RoomsLayout {
                public List<RoomPosition> RoomPositions = new List<RoomPosition>();

                /// <summary>
                /// Find returns the first entry with the ID. When there is none, position is set to
                /// Vector2.zero and the method returns false, so callers must check the result
                /// before using the position.
                /// </summary>
                public bool TryGetRoomPosition(int roomID, out Vector2 position) {
                    RoomPosition roomPosition = RoomPositions.Find(x => x.RoomID == roomID);
                    position = (roomPosition != null) ? roomPosition.Position : Vector2.zero;
                    return roomPosition != null;
                }

                [Serializable]
                public class RoomPosition {
                    public int RoomID;
                    public Vector2 Position;

                    public RoomPosition(int id, Vector2 pos) {
                        RoomID = id;
                        Position = pos;
                    }
                }
            }

            /// <summary>
            /// The numeric values follow declaration order from BASE_ROOM = 0, so putting a new
            /// member anywhere but the end shifts every value after it.
            /// </summary>
            public enum RoomType {
                BASE_ROOM = 0,
                THRONE,
                ARCHER,
                CANNON,
                TAX_COLLECTOR,
                TREASURY_VAULT,
                ALCHEMICAL_WORKSHOP,
                MANA_POTION_STORAGE,
                BUILDER,
                ARMORY,
                AMMO_STORAGE,
                CATAPULT_WORKSHOP,
                LABORATORY,
                ACADEMY_OF_MAGIC,
                EMPTY_ROOM,
                FORTIFICATIONS_WALL_LEFT,
                FORTIFICATIONS_WALL_RIGHT,
                FORTIFICATIONS_ROOFTOP_LEFT,
                FORTIFICATIONS_ROOFTOP_RIGHT,
                FORTIFICATIONS_ROOF,
                FORTIFICATIONS_ROOM_LEFT,
                FORTIFICATIONS_ROOM_RIGHT,
                FORTIFICATIONS_TOWER_LEFT,
                FORTIFICATIONS_TOWER_RIGHT,
                FORTIFICATIONS_BRIDGE_LEFT,
                FORTIFICATIONS_BRIDGE_RIGHT,
                FORTIFICATIONS_COPING,
                FORTIFICATIONS_ROOF1,
                FORTIFICATIONS_BIGTOWER,
                DEFENCE_FIELD_SPEED,
                SHOOTING_HOMING_MISSILE,
                SHOOTING_ANTI_ALTILERY,
                SHOOTING_LASER_RAY,
                EXPLORER,
                PORTAL
            }
        }

        /// <summary>
        /// Read-only queries over the shared CastleData. Every method except IsInitialized
        /// dereferences the wrapped object, so IsInitialized should be checked first.
        /// </summary>
        public class CastleDataViewer {
            private DataManager.CastleDataManager.CastleData _castleRawData;

            #region Constructors
            public CastleDataViewer(DataManager.CastleDataManager.CastleData castleRawData) {
                _castleRawData = castleRawData;
            }
            #endregion

            #region Methods
            public bool IsInitialized() {
                if (_castleRawData == null) {
                    return false;
                }

                return true;
            }

            public DataManager.CastleDataManager.CastleData GetAllCastleDataForInit() {
                return _castleRawData;
            }

            /// <summary>
            /// Treats the data as usable only once RoomsList exists. This still throws if the
            /// viewer wraps null.
            /// </summary>
            public bool IsCastleDataValid() {
                return _castleRawData.RoomsList != null;
            }

            /// <summary>
            /// Returns the lowest RoomID missing from the active layout, on the condition that
            /// RoomPositions is sorted and starts at 0. Example: IDs 0,1,3 give 2, because index 2
            /// meets ID 3 &gt; 2. IDs 0,1,2 give 3, and an empty list gives 0.
            /// </summary>
            public int GetNextLayoutId() {
                int layoutId = 0;
                for (int i = 0; i < _castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions.Count; i++) {
                    if (_castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions[i].RoomID > layoutId) {
                        return layoutId;
                    }
                    layoutId++;
                }

                return layoutId;
            }

            /// <summary>
            /// Returns the first room whose Name matches, or null. Duplicate names after the first
            /// are never reached.
            /// </summary>
            public DataManager.CastleDataManager.CastleData.RoomData GetRoomByName(string roomName) {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Name == roomName) {
                        return _castleRawData.RoomsList[i];
                    }
                }
                
                return null;
            }

            /// <summary>
            /// Matches on BalconomyId, the room's definition ID, so when several rooms share one
            /// definition only the first is returned.
            /// </summary>
            public DataManager.CastleDataManager.CastleData.RoomData GetRoomByID(string roomId) {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].BalconomyId == roomId) {
                        return _castleRawData.RoomsList[i];
                    }
                }
                
                return null;
            }

            /// <summary>
            /// Uses the first THRONE room and returns 0 when there is none.
            /// </summary>
            public int GetThroneRoomLevel() {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Type == CastleData.RoomType.THRONE) {
                        return _castleRawData.RoomsList[i].Level;
                    }
                }

                return 0;
            }

            public int GetCatapultWorkshopRoomLevel() {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Type == CastleData.RoomType.CATAPULT_WORKSHOP) {
                        return _castleRawData.RoomsList[i].Level;
                    }
                }

                return 0;
            }

            /// <summary>
            /// Unlike the throne and catapult lookups, this takes the highest level among all
            /// ARMORY rooms and returns -1 rather than 0 when there are none. Example: armories at
            /// levels 2 and 4 give 4.
            /// </summary>
            public int GetArmoryRoomLevel() {
                int proj_level = -1;
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Type == CastleData.RoomType.ARMORY &&
                        _castleRawData.RoomsList[i].Level > proj_level) {
                        proj_level = _castleRawData.RoomsList[i].Level;
                    }
                }

                return proj_level;
            }

            public int GetBuildersCount() {
                int BuilderCount = 0;
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Type == CastleData.RoomType.BUILDER) {
                        BuilderCount++;
                        
                    }
                }

                return BuilderCount;
            }

            /// <summary>
            /// Counts by BalconomyId against the ID mapped from roomType, not by the Type field, so
            /// the two can disagree if a room's ID and Type do not correspond.
            /// </summary>
            public int GetRoomTypeCountInCastle(CastleData.RoomType roomType) {
                string roomId = CastleDataManager.GetRoomId(roomType);
                int count = 0;
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].BalconomyId == roomId) {
                        count++;
                    }
                }
                
                return count;
            }

            /// <summary>
            /// Gives the same count as GetUnderConstructionRoomsList().Count without building a
            /// list.
            /// </summary>
            public int GetConstructionsCount() {
                int count = 0;
                
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].IsUnderConstruction) {
                        count++;
                    }
                }
                
                return count;
            }

            /// <summary>
            /// Reads the castle-wide ResourcesList, not the storage rooms. A type that has never
            /// been added yields 0.
            /// </summary>
            public int GetResourceTypeQuantity(string resourceType) {
                for (int i = 0; i < _castleRawData.ResourcesList.Count; i++) {
                    if (_castleRawData.ResourcesList[i].ResourceType == resourceType) {
                        return _castleRawData.ResourcesList[i].Quantity;
                    }
                }

                //Always return at least 0 if resource type made on BaseRoom.
                return 0;
            }

            /// <summary>
            /// Sums the pending ResourceToCollect across every TAX_COLLECTOR and
            /// ALCHEMICAL_WORKSHOP room whose resource type matches. Example: two matching rooms
            /// holding 40 and 60 give 100.
            /// </summary>
            public int GetResourceTypeTotalQuantityInProductionRooms(string resourceType) {
                int quantity = 0;
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Type == CastleData.RoomType.TAX_COLLECTOR ||
                        _castleRawData.RoomsList[i].Type == CastleData.RoomType.ALCHEMICAL_WORKSHOP) {
                        
                        // AddNewRoom creates ProductionRoomData for exactly these two types, which
                        // is what this cast relies on.
                        CastleData.ProductionRoomData productionRoom =
                            (CastleData.ProductionRoomData)_castleRawData.RoomsList[i];

                        if (productionRoom != null && productionRoom.ResourceToCollect.ResourceType == resourceType) {
                            quantity += productionRoom.ResourceToCollect.Quantity;
                        }
                    }
                }

                return quantity;
            }

            /// <summary>
            /// Looks up the storage room by name and returns its first entry of the given resource
            /// type. If a same-named room lacks that type, the scan goes on to later rooms with
            /// that name before falling back to 0.
            /// </summary>
            public int GetResourceTypeQuantityInStorageRoom(string resourceType, string roomName) {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Name == roomName) {
                        CastleData.StorageRoomData storageRoom =
                            (CastleData.StorageRoomData)_castleRawData.RoomsList[i];

                        if (storageRoom != null) {
                            for (int p = 0; p < storageRoom.ResourcesList.Count; p++) {
                                if (storageRoom.ResourcesList[p].ResourceType == resourceType) {
                                    return storageRoom.ResourcesList[p].Quantity;
                                }
                            }
                        }
                    }
                }

                //Always return at least 0 if resource type made on BaseRoom.
                return 0;
            }

            /// <summary>
            /// Returns the pending quantity of the first room with this name whatever its resource
            /// type, and 0 when no room has the name.
            /// </summary>
            public int GetResourceTypeQuantityInProductionRoom(string roomName) {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Name == roomName) {
                        CastleData.ProductionRoomData productionRoom =
                            (CastleData.ProductionRoomData)_castleRawData.RoomsList[i];

                        if(productionRoom != null) {
                            return productionRoom.ResourceToCollect.Quantity;
                        }                        
                    }
                }

                //Always return at least 0 if resource type made on BaseRoom.
                return 0;
            }

            /// <summary>
            /// This and the next two getters return the live lists held by CastleData, so changes a
            /// caller makes to them go straight into the save state without a refresh call.
            /// </summary>
            public List<DataManager.CastleDataManager.CastleData.AmmoStoredData> GetAmmoStoredList() {
                return _castleRawData.AmmoStoredList;
            }

            public List<DataManager.CastleDataManager.CastleData.AmmoLevelsData> GetAmmoLevelsList() {
                return _castleRawData.AmmoLevelsList;
            }

            public List<DataManager.CastleDataManager.CastleData.AmmoProductionData> GetAmmoProductionList() {
                return _castleRawData.AmmoProductionList;
            }

            public DateTime GetProductionStartTimeStamp() {
                return _castleRawData.AmmoProductionStartTimestamp;
            }

            /// <summary>
            /// Adds up the balconomy capacity for each AMMO_STORAGE room at its current level.
            /// Example: two storages with capacities 10 and 15 give 25.
            /// </summary>
            public int GetTotalAmmoCapacity() {
                int ret = 0;

                // iterate through ammo storages, accumulate storage spaces
                for (int j = 0; j < _castleRawData.RoomsList.Count; j++) {
                    if (_castleRawData.RoomsList[j].Type == CastleData.RoomType.AMMO_STORAGE) {
                        ret += Singleton.DataManager.BalconomyManager.Viewer
                            .GetRoomLevelData(
                            _castleRawData.RoomsList[j].BalconomyId,
                            _castleRawData.RoomsList[j].Level).capacity;
                    }
                }

                return ret;
            }

            /// <summary>
            /// Space used by stored ammo: amount times the per-unit storageSpace for each entry.
            /// The level comes from the entry's own projectileLevel field. Example: 3 units at
            /// storageSpace 2 use 6.
            /// </summary>
            public int GetAmmoCapacityInStorage() {
                int ret = 0;

                // iterate through ammo types in storage
                for (int i = 0; i < _castleRawData.AmmoStoredList.Count; i++) {
                    int ammoAmount = _castleRawData.AmmoStoredList[i].projectileAmount;
                    int ammoSpace = Singleton.DataManager.BalconomyManager.Viewer.GetProjectileLevelData(
                        Singleton.ProjectileManager.GetRawProjectileID(_castleRawData.AmmoStoredList[i].projectileId),
                        _castleRawData.AmmoStoredList[i].projectileLevel).storageSpace;
                    ret += ammoAmount * ammoSpace;
                }

                return ret;
            }

            /// <summary>
            /// Space that queued production will need. The level comes from AmmoLevelsList through
            /// GetProjectileLevel, because production entries carry no level.
            /// </summary>
            public int GetAmmoCapacityInProduction() {
                int ret = 0;

                // iterate through ammo types in production
                for (int i = 0; i < _castleRawData.AmmoProductionList.Count; i++) {
                    int ammoAmount = _castleRawData.AmmoProductionList[i].projectileAmount;
                    int ammoSpace = Singleton.DataManager.BalconomyManager.Viewer
                        .GetProjectileLevelData(Singleton.ProjectileManager.
                        GetRawProjectileID(_castleRawData.AmmoProductionList[i].projectileId),
                        GetProjectileLevel(_castleRawData.AmmoProductionList[i].projectileId)).storageSpace;
                    ret += ammoAmount * ammoSpace;
                }

                return ret;
            }

            /// <summary>
            /// The given ID is normalized with GetRawProjectileID before it is compared to the
            /// stored ProjectileId, so prefixed or decorated IDs still match. An unknown projectile
            /// gives level 0.
            /// </summary>
            public int GetProjectileLevel(string projectileID) {
                for (int i = 0; i < _castleRawData.AmmoLevelsList.Count; i++) {
                    if (_castleRawData.AmmoLevelsList[i].ProjectileId == Singleton.ProjectileManager.GetRawProjectileID(projectileID)) {
                        return _castleRawData.AmmoLevelsList[i].ProjectileLevel;
                    }
                }
                return 0;
            }

            /// <summary>
            /// Builds a new list on each call, but the entries are the same room objects that are
            /// in RoomsList.
            /// </summary>
            public List<CastleData.RoomData> GetUnderConstructionRoomsList() {
                List<CastleData.RoomData> list = new List<CastleData.RoomData>();
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].IsUnderConstruction) {
                        list.Add(_castleRawData.RoomsList[i]);
                    }
                }

                return list;
            }

            /// <summary>
            /// GOLD collects TREASURY_VAULT and THRONE rooms, and MANA collects MANA_POTION_STORAGE
            /// and THRONE rooms, so the throne appears under both. Any other resource type returns
            /// an empty list.
            /// </summary>
            public List<CastleData.StorageRoomData> GetStorageRoomsListForResourceType(ResourceManager.ResourceType resourceType) {
                List<CastleData.StorageRoomData> list = new List<CastleData.StorageRoomData>();
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (resourceType == ResourceManager.ResourceType.GOLD) {
                        switch (_castleRawData.RoomsList[i].Type) {
                        case CastleData.RoomType.TREASURY_VAULT:
                        case CastleData.RoomType.THRONE:
                            // AddNewRoom creates StorageRoomData for THRONE, TREASURY_VAULT and
                            // MANA_POTION_STORAGE, which is what this cast depends on.
                            CastleData.StorageRoomData tempRoom = (CastleData.StorageRoomData)_castleRawData.RoomsList[i];
                            if (tempRoom != null) {
                                list.Add(tempRoom);
                            } else {
                                DebugUtils.LogError("Unsuccesful storage room cast! Call belrovio!");
                            }

                            break;
                        }
                    } else if (resourceType == ResourceManager.ResourceType.MANA) {
                        switch (_castleRawData.RoomsList[i].Type) {
                        case CastleData.RoomType.MANA_POTION_STORAGE:
                        case CastleData.RoomType.THRONE:
                            CastleData.StorageRoomData tempRoom = (CastleData.StorageRoomData)_castleRawData.RoomsList[i];
                            if (tempRoom != null) {
                                list.Add(tempRoom);
                            } else {
                                DebugUtils.LogError("Unsuccesful storage room cast! Call belrovio!");
                            }

                            break;
                        }
                    }
                }

                return list;
            }

            /// <summary>
            /// Returns the TAX_COLLECTOR and ALCHEMICAL_WORKSHOP rooms in RoomsList order, the same
            /// set that GetResourceTypeTotalQuantityInProductionRooms sums over.
            /// </summary>
            public List<CastleData.ProductionRoomData> GetProductionRoomsList() {
                List<CastleData.ProductionRoomData> list = new List<CastleData.ProductionRoomData>();
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    switch (_castleRawData.RoomsList[i].Type) {
                    case CastleData.RoomType.TAX_COLLECTOR:
                    case CastleData.RoomType.ALCHEMICAL_WORKSHOP:
                        CastleData.ProductionRoomData tempRoom = (CastleData.ProductionRoomData)_castleRawData.RoomsList[i];
                        if (tempRoom != null) {
                            list.Add(tempRoom);
                        } else {
                            DebugUtils.LogError("Unsuccesful production room cast! Call belrovio!");
                        }

                        break;
                    }
                }

                return list;
            }

            /// <summary>
            /// Only the first room with this name decides the answer, because both branches of the
            /// switch return. An unknown name gives false.
            /// </summary>
            public bool IsThisRoomFortification(string roomName) {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Name == roomName) {
                        switch (_castleRawData.RoomsList[i].Type) {
                        // All fourteen FORTIFICATIONS_ members of RoomType are listed, so a new
                        // fortification type has to be added here too.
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
                            return true;
                        default:
                            return false;
                        }
                    }
                }
                
                return false;
            }

            /// <summary>
            /// Returns the live research object, which may be null if none was ever set.
            /// </summary>
            public CastleData.AmmoResearchData GetResearchData() {
                return _castleRawData.AmmoResearch;
            }
            #endregion
        }

        public partial class CastleDataWriter {
            /// <summary>
            /// The same CastleData instance that the viewer wraps, so writes made here show up at
            /// once in viewer queries.
            /// </summary>
            private DataManager.CastleDataManager.CastleData _castleRawData;

            #region Constructors
            public CastleDataWriter(DataManager.CastleDataManager.CastleData castleRawData) {
                _castleRawData = castleRawData;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Every other writer method dereferences the wrapped data, so callers should check
            /// this first.
            /// </summary>
            public bool IsInitialized() {
                if (_castleRawData == null) {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Chooses the subclass by type (storage for throne, vault and mana storage; production
            /// for tax collector and workshop; plain RoomData otherwise), because the viewer's
            /// casts depend on that mapping. No layout position is added here, so
            /// ChangeRoomPosition has to be called to place the room.
            /// </summary>
            public CastleData.RoomData AddNewRoom(CastleData.RoomType roomType, int roomLevel, int roomLayoutId) {
                CastleData.RoomData temp;
                switch (roomType) {
                case CastleData.RoomType.THRONE:
                case CastleData.RoomType.TREASURY_VAULT:
                case CastleData.RoomType.MANA_POTION_STORAGE:
                    temp = new CastleData.StorageRoomData(roomType, roomLevel, roomLayoutId);
                    break;
                case CastleData.RoomType.TAX_COLLECTOR:
                case CastleData.RoomType.ALCHEMICAL_WORKSHOP:
                    temp = new CastleData.ProductionRoomData(roomType, roomLevel, roomLayoutId);
                    break;
                default:
                    temp = new CastleData.RoomData(roomType, roomLevel, roomLayoutId);
                    break;
                }

                _castleRawData.RoomsList.Add(temp);
                // Signals a ROOMS refresh after the list has already changed, so listeners see the
                // new room.
                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleRefreshDataType.ROOMS);

                return temp;
            }

            /// <summary>
            /// Removes the room object and then any active-layout positions that share its
            /// RoomLayoutID. Other layouts in Layouts are not touched.
            /// </summary>
            public void RemoveRoom(CastleData.RoomData roomToRemove) {
                _castleRawData.RoomsList.Remove(roomToRemove);

                for (int i = 0; i < _castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions.Count; i++) {
                    if (_castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions[i].RoomID == roomToRemove.RoomLayoutID) {
                        _castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions.RemoveAt(i);
                    }
                }

                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleRefreshDataType.ROOMS);
            }

            /// <summary>
            /// The roomName parameter is an int that is compared with RoomID. An existing position
            /// is updated in place; otherwise a new entry is added.
            /// </summary>
            public void ChangeRoomPosition(int roomName, Vector2 position) {
                for (int i = 0; i < _castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions.Count; i++) {
                    if (_castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions[i].RoomID == roomName) {
                        _castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions[i].Position = position;
                        Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleRefreshDataType.ROOMS);
                        return;
                    }
                }

                // A new entry goes on the end and the list is sorted again by RoomID, which keeps
                // the ascending order that GetNextLayoutId needs. Example: adding ID 2 to 0,1,3
                // gives 0,1,2,3.
                _castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions.Add(
                    new CastleData.RoomsLayout.RoomPosition(roomName, position));

                _castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions.Sort(
                    delegate(CastleData.RoomsLayout.RoomPosition x, CastleData.RoomsLayout.RoomPosition y) {
                    return x.RoomID.CompareTo(y.RoomID);
                });

                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleRefreshDataType.ROOMS);
            }

            /// <summary>
            /// Stamps the real UTC start time and sets the flag on every room with this name, not
            /// only the first. The refresh fires even when no name matches.
            /// </summary>
            public void StartRoomConstruction(string roomName) {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Name == roomName) {
                        _castleRawData.RoomsList[i].BuildingStartTimestamp = Singleton.TimeMachine.GetRealUtcTime();
                        _castleRawData.RoomsList[i].IsUnderConstruction = true;
                    }
                }

                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleRefreshDataType.ROOMS);
            }

            /// <summary>
            /// Affects only the first matching room: it clears the start time, lowers the flag and
            /// raises Level by one. The refresh fires only when a room was found.
            /// </summary>
            public void FinishRoomConstruction(string roomName) {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Name == roomName) {
                        _castleRawData.RoomsList[i].BuildingStartTimestamp = default(DateTime);
                        _castleRawData.RoomsList[i].IsUnderConstruction = false;
                        _castleRawData.RoomsList[i].Level++;
                        Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleRefreshDataType.ROOMS);
                        break;
                    }
                }
            }

            /// <summary>
            /// A room with Level above 0 was being upgraded, so only the construction state is
            /// cleared. A level-0 room was never finished, so its layout position and the room
            /// itself are removed entirely.
            /// </summary>
            public void CancelRoomConstruction(string roomName) {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Name == roomName) {
                        if (_castleRawData.RoomsList[i].Level > 0) {
                            _castleRawData.RoomsList[i].BuildingStartTimestamp = default(DateTime);
                            _castleRawData.RoomsList[i].IsUnderConstruction = false;
                        } else {
                            for (int p = 0; p < _castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions.Count; p++) {
                                if (_castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions[p].RoomID ==
                                    _castleRawData.RoomsList[i].RoomLayoutID) {

                                    _castleRawData.Layouts[_castleRawData.activeLayout].RoomPositions.RemoveAt(p);
                                }
                            }

                            // The loop breaks right after this removal, so the index shift that
                            // RemoveAt causes in RoomsList does not affect the scan.
                            _castleRawData.RoomsList.RemoveAt(i);
                        }
                        Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleRefreshDataType.ROOMS);
                        break;
                    }
                }
            }

            /// <summary>
            /// Moves BuildingStartTimestamp to two years past the current real UTC time for every
            /// room with this name. IsUnderConstruction and Level are left unchanged here.
            /// </summary>
            public void ImmediatlyFinishBuildingRoom(string roomName) {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].Name == roomName) {
                        _castleRawData.RoomsList[i].BuildingStartTimestamp =
                            Singleton.TimeMachine.GetRealUtcTime().AddYears(2);
                    }
                }

                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleRefreshDataType.ROOMS);
            }

            /// <summary>
            /// Does the same timestamp shift as ImmediatlyFinishBuildingRoom, but for every room
            /// flagged under construction, and it sends one refresh at the end.
            /// </summary>
            public void ImmediatlyFinishAllBuildings() {
                for (int i = 0; i < _castleRawData.RoomsList.Count; i++) {
                    if (_castleRawData.RoomsList[i].IsUnderConstruction) {
                        _castleRawData.RoomsList[i].BuildingStartTimestamp =
                            Singleton.TimeMachine.GetRealUtcTime().AddYears(2);
                    }
                }

                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleRefreshDataType.ROOMS);
            }

            /// <summary>
            /// Overwrites the first entry of the type in this room's list. A missing type is not
            /// added, and no refresh is sent.
            /// </summary>
            public void SetResourcesInStorageRoom(string resourceType, int quantity, CastleData.StorageRoomData room) {
                for (int i = 0; i < room.ResourcesList.Count; i++) {
                    if (room.ResourcesList[i].ResourceType == resourceType) {
                        room.ResourcesList[i].Quantity = quantity;
                        break;
                    }
                }
            }

            /// <summary>
            /// Adds to the existing castle-wide entry, or appends a new entry when none exists. A
            /// negative quantity subtracts, and nothing here stops the total going below zero.
            /// </summary>
            public void AddResourceQuantity(string resourceType, int quantity) {
                for (int i = 0; i < _castleRawData.ResourcesList.Count; i++) {
                    if (_castleRawData.ResourcesList[i].ResourceType == resourceType) {
                        _castleRawData.ResourcesList[i].Quantity += quantity;
                        Singleton.DataManager.CastleManager.CallCastleDataRefresh(
                            CastleRefreshDataType.RESOURCES);
                        return;
                    }
                }

                _castleRawData.ResourcesList.Add(new CastleData.StorageResorcesData(
                    quantity, resourceType));
                                Singleton.DataManager.CastleManager.CallCastleDataRefresh(
                    CastleRefreshDataType.RESOURCES);
            }

            /// <summary>
            /// Sets the field directly with no refresh. ProductionRoomData.SerializeInternal writes
            /// this value on save.
            /// </summary>
            public void SetBoostFinishTime(CastleData.ProductionRoomData roomRef, DateTime finishTime) {
                roomRef.BoostFinishTime = finishTime;
            }

            /// <summary>
            /// This replaces the quantity rather than adding to it. It also stamps LastCollectTime
            /// with the current real UTC time.
            /// </summary>
            public void SetProductionRoomResourceQuantity(CastleData.ProductionRoomData roomRef, int quantity) {
                roomRef.ResourceToCollect.Quantity = quantity;
                roomRef.LastCollectTime = Singleton.TimeMachine.GetRealUtcTime();
            }

            /// <summary>
            /// Unlike SetProductionRoomResourceQuantity, this changes only the collect time and
            /// leaves the quantity as it is. No refresh is sent.
            /// </summary>
            public void SetProductionRoomLastCollectTime(CastleData.ProductionRoomData roomRef, DateTime lastCollectTime) {
                roomRef.LastCollectTime = lastCollectTime;
            }

            /// <summary>
            /// Stacks by both ID and level, so the same projectile at two levels is kept as two
            /// entries. ownerId is taken only when the entry is first created.
            /// </summary>
            public void AddProjectileToStorage(ProjectileManager.BaseProjectileData projectileRef) {
                CastleData.AmmoStoredData ammoData = _castleRawData.AmmoStoredList.Find(x => x.projectileId == projectileRef.ID && x.projectileLevel == projectileRef.Level);
                if (ammoData != null) {
                    ammoData.projectileAmount++;
                } else {
                    CastleData.AmmoStoredData newAmmoData = new CastleData.AmmoStoredData();
                    newAmmoData.projectileAmount = 1;
                    newAmmoData.projectileId = projectileRef.ID;
                    newAmmoData.projectileLevel = projectileRef.Level;
                    newAmmoData.ownerId = projectileRef.OwnerID;
                    _castleRawData.AmmoStoredList.Add(newAmmoData);
                }

                Singleton.DataManager.CastleManager.CallCastleDataRefresh(
                    CastleRefreshDataType.AMMO);
            }

            /// <summary>
            /// Matches by ID alone, so with several levels stored the first entry in list order
            /// loses one unit. The entry is dropped when its count reaches zero, and the AMMO
            /// refresh fires even when nothing matched.
            /// </summary>
            public void RemoveProjectileFromStorage(string ammoTypeId) {
                CastleData.AmmoStoredData data =
                    _castleRawData.AmmoStoredList.Find(x => x.projectileId == ammoTypeId);

                if (data != null) {
                    data.projectileAmount--;

                    if (data.projectileAmount <= 0) {
                        _castleRawData.AmmoStoredList.Remove(data);
                    }
                }

                Singleton.DataManager.CastleManager.CallCastleDataRefresh(
                    CastleRefreshDataType.AMMO);
            }
            #endregion
        }
        #endregion
    }
    #endregion
}
