/*
 * Holds two nested managers of the singleton data manager. The first builds, on first request, a
 * fixed set of layout values chosen by the device's size class. The second owns the player's JSON
 * profile and hands out a read-only viewer and a mutating writer that both point at whichever
 * profile is currently installed. Installing a profile retargets both and raises a refresh event.
 * Saving raises a collect event, so subscribers can copy their state into the profile first, and
 * then writes the profile to a local file and/or sends it to the server, depending on two flags.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public partial class DataManager : BaseSingletonObject
{
    public partial class DeviceConfigDataManager
    {
		/// <summary>
		/// Builds the config at most once. Later calls return at the null check, so the instance
		/// chosen on the first call stays for the manager's lifetime even if the reported device
		/// size changes afterwards.
		/// </summary>
		private void LazyLoadDeviceConfigData()
		{			
			if(_deviceConfigRawData != null) return;

            _deviceConfigRawData        = GetDeviceConfigData();
            // The viewer keeps its own reference. Without this refresh it would keep whatever it
            // was built with, and its IsInitialized would not reflect the loaded data.
            _deviceConfigDataViewer.RefreshReferences( _deviceConfigRawData );
		}
		
		/// <summary>
		/// Maps the size class reported by the device viewer to one of the three config subclasses.
		/// Every call creates a fresh instance; only the lazy loader caches one.
		/// </summary>
		private DeviceConfigData GetDeviceConfigData()
		{
            DeviceConfigData deviceConfigData;

            switch( Singleton.DataViewer.DeviceData.GetDeviceSize() )
            {
            case DataViewer.DeviceDataViewer.DeviceSize.TABLET:
                deviceConfigData = new DeviceConfigDataManager.ConfigTablet();
                break;

            case DataViewer.DeviceDataViewer.DeviceSize.PHONE_SMALL:
                deviceConfigData = new DeviceConfigDataManager.ConfigPhoneSmall();
                break;
            
            case DataViewer.DeviceDataViewer.DeviceSize.PHONE_BIG:
                deviceConfigData = new DeviceConfigDataManager.ConfigPhoneBig();
                break;
            
            // Any other size value gets the tablet layout, so this method never returns null.
            default:
                deviceConfigData = new DeviceConfigDataManager.ConfigTablet();
                break;
            }

			return deviceConfigData;
		}
        
        /// <summary>
        /// Reading the viewer does not trigger the lazy load, so the viewer stays uninitialized
        /// until Data has been read at least once.
        /// </summary>
        public DeviceConfigDataViewer Viewer
		{
			get 
			{
				return _deviceConfigDataViewer;
			}
		}
        
		/// <summary>
		/// The first read of Data picks and caches the config and points the viewer at it.
		/// </summary>
		public DeviceConfigData Data
		{
			get 
			{
				LazyLoadDeviceConfigData();
				return _deviceConfigRawData;
			}
		}

        /// <summary>
        /// Extends the tablet config, so the tablet constructor runs first and this constructor
        /// then overwrites all eight fields. The tablet values only apply for the instant between
        /// the two constructors.
        /// </summary>
        public class ConfigPhoneBig : ConfigTablet
        {
            public ConfigPhoneBig()
            {
                // Compared with the tablet, the logo keeps its size, the tip is 1.6 times larger
                // and sits lower (0.28 against 0.23), and the projectile control is scaled by 1.2
                // and shifted by (20, 10).
                LoadingCurtainLogoSizeMultiplier    = new Vector2(1.0f, 1.0f);
                LoadingCurtainTipSizeMultiplier     = new Vector2(1.6f, 1.6f);
                LoadingCurtainTipPosition           = new Vector2(0.15f, 0.28f);

                bCloseWindowButtonEnable            = true;
                bShowTopRibbon                      = false;

                ProjectileControlScaleMultiplier    = 1.2f;
                ProjectileControlOffset             = new Vector2(20.0f, 10.0f);
                
                ProjectilesAvailableLabelOffsetY    = 20.0f;
            }
        }

        /// <summary>
        /// Small phones get the largest curtain scaling (logo 1.5, tip 1.8, tip at y 0.33). They
        /// share the close button, hidden top ribbon and projectile control settings with the
        /// big-phone config.
        /// </summary>
        public class ConfigPhoneSmall : DeviceConfigData
        {
            public ConfigPhoneSmall()
            {
                LoadingCurtainLogoSizeMultiplier    = new Vector2(1.5f, 1.5f);
                LoadingCurtainTipSizeMultiplier     = new Vector2(1.8f, 1.8f);
                LoadingCurtainTipPosition           = new Vector2(0.15f, 0.33f);
                
                bCloseWindowButtonEnable            = true;
                bShowTopRibbon                      = false;

                ProjectileControlScaleMultiplier    = 1.2f;
                ProjectileControlOffset             = new Vector2(20.0f, 10.0f);

                ProjectilesAvailableLabelOffsetY    = 20.0f;
            }
        }

        /// <summary>
        /// The baseline layout: unit multipliers, zero offsets, no close-window button and a
        /// visible top ribbon.
        /// </summary>
        public class ConfigTablet : DeviceConfigData
        {
            public ConfigTablet()
            {
                LoadingCurtainLogoSizeMultiplier    = new Vector2(1.0f, 1.0f);
                LoadingCurtainTipSizeMultiplier     = new Vector2(1.0f, 1.0f);
                LoadingCurtainTipPosition           = new Vector2(0.15f, 0.23f);
                
                bCloseWindowButtonEnable            = false;
                bShowTopRibbon                      = true;

                ProjectileControlScaleMultiplier    = 1.0f;
                ProjectileControlOffset             = new Vector2(0.0f, 0.0f);
                
                ProjectilesAvailableLabelOffsetY    = 0.0f;
            }
        }

        /// <summary>
        /// Plain public fields with no validation. The class is abstract, so only the three device
        /// subclasses can be created, and each one sets every field in its constructor.
        /// </summary>
        public abstract class DeviceConfigData
        {
            public Vector2  LoadingCurtainTipSizeMultiplier;
            public Vector2  LoadingCurtainLogoSizeMultiplier;
            public Vector2  LoadingCurtainTipPosition;
            public bool     bCloseWindowButtonEnable;
            public bool     bShowTopRibbon;
            public float    ProjectileControlScaleMultiplier;
            public Vector2  ProjectileControlOffset;
            public float    ProjectilesAvailableLabelOffsetY;
        }
        
        /// <summary>
        /// A thin wrapper over the config instance; it only reports whether a config has been
        /// attached.
        /// </summary>
        public class DeviceConfigDataViewer
        {
            private DeviceConfigData	_deviceConfigRawData;

            public DeviceConfigDataViewer(DeviceConfigData deviceConfigRawData)
            {
                RefreshReferences(deviceConfigRawData);
            }

            /// <summary>
            /// Only swaps the reference; nothing is copied. Later edits to the config's public
            /// fields are therefore seen through the viewer.
            /// </summary>
            public void RefreshReferences(DeviceConfigData deviceConfigRawData)
            {
                _deviceConfigRawData = deviceConfigRawData;
            }

            // validation
            public bool IsInitialized()
            {
                // False until the lazy loader has attached a config.
                if(_deviceConfigRawData == null) return false;
                return true;
            }
        }
    }

    /// <summary>
    /// Owns the single PlayerJSONProfile instance, routes reads and writes through the viewer and
    /// writer, and raises events for profile refresh, castle sync pulls and the collection of data
    /// before a save.
    /// </summary>
    public class ProfileDataManager
    {
        public const float PROFILE_DATA_VERSION = 2.37f;


        /// <summary>
        /// Assign only through JSONData, so the viewer and writer are retargeted at the same time.
        /// </summary>
        private PlayerJSONProfile       _profileJSONData;


        /// <summary>
        /// Every event starts with an empty handler, so it can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event OnProfileDataRefreshHandler            OnProfileDataRefresh            = (PlayerJSONProfile a)                                 => {return;};
        public event OnApplicationUpdateHandler             OnApplicationUpdate             = (float a)                                             => {return;};
        public event OnCastleDataSyncPullHandler            OnCastleDataSyncPull            = (List<PlayerJSONProfile.CastleData.RoomData> a, PlayerJSONProfile.CastleData.RoomListLayout b, List<PlayerJSONProfile.CastleData.StorageResorcesData> c, ProfileDataPullResult e, ProfileDataPullUsage f)   => {return;};
        public event OnProfileJSONDataToSaveHandler         OnCollectProfileJSONDataToSave  = (PlayerJSONProfile a)                                 => {return;};

        /// <summary>
        /// Both start with a null profile. Any of their queries or mutations made before JSONData
        /// is first assigned would dereference null.
        /// </summary>
        private ProfileDataViewer       _profileDataViewer  = new ProfileDataViewer(null);
        private ProfileDataWriter       _profileDataWriter  = new ProfileDataWriter(null);

        
        /// <summary>
        /// The outcome reported to OnCastleDataSyncPull subscribers: one success value, a set of
        /// cancellations and a set of errors.
        /// </summary>
        public enum ProfileDataPullResult
        {
            SYNC_PULL_CANCELED_ALREADY_IN_PROGRESS,
            SYNC_PULL_CANCELED_PROFILE_NOT_INITIALIZED,
            SYNC_PULL_CANCELED_ALREADY_SYNCED,
            SYNC_PULL_CANCELED_NOT_SIGN_IN,
            SYNC_PULL_CANCELED_NOTHING_ON_SERWER,
            SYNC_PULL_CANCELED_PROFILE_IS_INCOMPATIBLE,
            SYNC_PULL_ERROR_DESERIALIZE_PROFILE,
            SYNC_PULL_ERROR_DESERIALIZE_VERSION,
            SYNC_PULL_ERROR_RESPONSE,
            SYNC_PULL_ERROR_PROFILE_HACKED,
            SYNC_PULL_SUCCESSFUL,
        }

        /// <summary>
        /// Says what the pulled castle data is for, passed along with the result.
        /// </summary>
        public enum ProfileDataPullUsage
        {
            BATTLE,
            SCOUT,
            RANDOM,
            VISIT
        }

        public delegate void OnProfileDataRefreshHandler(PlayerJSONProfile profileData);
        public delegate void OnApplicationUpdateHandler(float previousVersion);
        public delegate void OnCastleDataSyncPullHandler(List<PlayerJSONProfile.CastleData.RoomData> castleData, PlayerJSONProfile.CastleData.RoomListLayout layoutData, List<PlayerJSONProfile.CastleData.StorageResorcesData> resourcesData,    ProfileDataPullResult result, ProfileDataPullUsage usage);
        public delegate void OnProfileJSONDataToSaveHandler(PlayerJSONProfile profileData);


        /// <summary>
        /// Because of the Conditional attribute, calls to this method are dropped at compile time
        /// unless DEBUG_PROFILE is defined. The method body itself is still compiled.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_PROFILE")]
        public void InitProfileDataDebug()
        {
            Singleton.ScenesManager.OnLevelStaticManagers += new ScenesManager.LevelStateCallback(OnLevelStaticManagers);
        }

        [System.Diagnostics.Conditional("DEBUG_PROFILE")]
        public void DeinitProfileDataDebug()
        {
            // Skips unsubscribing when the singleton is no longer valid. Removal with a new
            // delegate instance works because delegates compare equal when they have the same
            // target and method.
            if( Singleton.IsValid )
            {
                Singleton.ScenesManager.OnLevelStaticManagers -= new ScenesManager.LevelStateCallback(OnLevelStaticManagers);
            }
        }


        private void OnLevelStaticManagers(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
        {
            // Registers the toolbar handler only in the BEGIN phase of a level's static managers.
            if( phase == ScenesManager.LevelStatePhase.BEGIN )
            {
                Singleton.SiEventManager.RegisterEventHandler<DebugToolbar.Events.EventPlusMinus>( new SiEventManager.SiEventHandler<DebugToolbar.Events.EventPlusMinus>(DebugToolbarPlusMinus) );
            }
        }

        
        private void DebugToolbarPlusMinus(DebugToolbar.Events.EventPlusMinus eventPlusMinus)
        {
            if(eventPlusMinus == DebugToolbar.Events.EventPlusMinus.PLUS)
            {
            }
            else if(eventPlusMinus == DebugToolbar.Events.EventPlusMinus.MINUS)
            {
            }
        }


        /// <summary>
        /// Installs a pulled profile and arranges a push once the main scene has finished loading.
        /// Outside battle it shows a sync curtain, waits, installs, hides the curtain and reloads
        /// the main scene. In battle it only installs, so the push waits for a later main-scene
        /// load.
        /// </summary>
        public IEnumerator DebugUpdateLocalProfileAndPushCoroutine(PlayerJSONProfile pulledProfileData)
        {
            // Subscribes before any scene change is requested, so the END phase of the main-scene
            // load that follows cannot be missed.
            Singleton.ScenesManager.OnSceneLoad += OnSceneLoadAfterUpdateLocal;
            
            bool bShowCurtain = (Singleton.ScenesManager.GetSceneType() != ScenesManager.ESceneType.SCENE_BATTLE);

            if( bShowCurtain )
            {
                Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.CURTAIN_PROFILE_SYNC);            
                // Unity's WaitForSeconds counts scaled time, so the curtain stays up for one
                // second of game time before the profile is replaced.
                yield return new WaitForSeconds(1.0f);
            }

            InstallProfile(pulledProfileData);

            if( bShowCurtain )
            {
                Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.CURTAIN_PROFILE_SYNC);            
                Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_MAIN);
            }
        }


        /// <summary>
        /// A one-shot handler: after the first completed main-scene load it pushes the profile and
        /// removes itself, so later loads do not push again.
        /// </summary>
        private void OnSceneLoadAfterUpdateLocal(ScenesManager.ESceneType scene, ScenesManager.LevelStatePhase phase)
        {
            if( (scene == ScenesManager.ESceneType.SCENE_MAIN) && (phase == ScenesManager.LevelStatePhase.END) )
            {
                // Goes through PushImmediatelyProfileData, which forces the push even in battle.
                Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
                Singleton.ScenesManager.OnSceneLoad -= OnSceneLoadAfterUpdateLocal;
            }
        }

        public void Initialize()
        {
            // Subscribes the instance reached through Singleton.DataManager.ProfileManager, not
            // this. Deinitialize uses the same expression, so removal matches as long as both
            // resolve to the same object.
            Singleton.ServerManager.OnUserLoginComplete += Singleton.DataManager.ProfileManager.InitProfileDataOnUserLogin;
        }

        public void Deinitialize()
        {
            Singleton.ServerManager.OnUserLoginComplete -= Singleton.DataManager.ProfileManager.InitProfileDataOnUserLogin;
        }

        /// <summary>
        /// Marks the profile as logged in, which SyncPushProfileDataStart requires before it saves.
        /// The id and user name are copied from the credentials only when the profile has no id
        /// yet, so an existing id is never overwritten. JSONData must already be assigned here.
        /// </summary>
        private void InitProfileDataOnUserLogin()
        {
            JSONData.IsLogIn = true;

            if( string.IsNullOrEmpty( JSONData._id ) )
            {
                JSONData._id     = Singleton.DataManager.Credentials.Id;
                JSONData.userId  = Singleton.DataManager.Credentials.Name;
            }
        }

        /// <summary>
        /// Ignores null and the profile that is already installed, so the refresh event is not
        /// raised for a no-op. Otherwise it replaces the profile and then notifies subscribers with
        /// the new one.
        /// </summary>
        public void InstallProfile(PlayerJSONProfile profileToInstall, bool isExternalProfileData = false)
        {
            if(profileToInstall == null) return;
            if(profileToInstall == JSONData) return;

            ReplaceProfileData(profileToInstall, isExternalProfileData);

            OnProfileDataRefresh(JSONData);
        }

        /// <summary>
        /// For a local profile, the current login flag is carried into the new profile so saving
        /// keeps working. An external profile keeps its own flag. Example: while logged in,
        /// InstallProfile(p) sets p.IsLogIn to true, but InstallProfile(p, true) leaves p.IsLogIn
        /// as it came.
        /// </summary>
        private void ReplaceProfileData(PlayerJSONProfile newProfileData, bool isExternalProfileData)
        {
            if(isExternalProfileData == false)
            {
                if(JSONData != null)
                {
                    newProfileData.IsLogIn = JSONData.IsLogIn;
                }
            }
            
            // Going through the property also points the viewer and writer at the new profile.
            JSONData = newProfileData;
        }
        
        /// <summary>
        /// C# lets an event be raised only from inside its declaring class, so code elsewhere
        /// raises the sync pull event through this method.
        /// </summary>
        public void CallOnCastleDataSyncPullEvent(List<PlayerJSONProfile.CastleData.RoomData> castleData, PlayerJSONProfile.CastleData.RoomListLayout layoutData, 
                                                  List<PlayerJSONProfile.CastleData.StorageResorcesData> resourcesData,
                                                   ProfileDataPullResult result, ProfileDataPullUsage usage)
        {
            OnCastleDataSyncPull(castleData, layoutData, resourcesData, result, usage);
        }

        public void PushImmediatelyProfileData()
		{
			SyncPushProfileDataStart(true);
		}
        
        /// <summary>
        /// Saves in a fixed order. It skips an unforced save during a running battle, skips when
        /// not logged in, then raises the collect event so subscribers can write their state into
        /// the profile, and only then serializes. Either of the two outputs, both or neither may
        /// run, depending on the ServerManager flags.
        /// </summary>
        public void SyncPushProfileDataStart(bool pushInPlay = true)
        {	
			// Example: with pushInPlay false in the battle scene, a timeScale of 1 returns early,
			// while a timeScale of 0 (paused) lets the save go on. With pushInPlay true this check
			// never returns.
			if(pushInPlay == false && Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_BATTLE && Singleton.TimeMachine.timeScale != 0) return;
            // Dereferences JSONData, so a profile must be installed before any save.
            if(JSONData.IsLogIn == false) return;

            OnCollectProfileJSONDataToSave(JSONData);

            // Writes pretty-printed JSON to offlineProfile.json under Unity's persistent data
            // path, replacing the whole file each time.
            if(ServerManager.workOffline_Profile)
                File.WriteAllText(Application.persistentDataPath + "/offlineProfile.json", JsonUtility.ToJson(JSONData, true));

            // Sends compact JSON with null callbacks, so the outcome of the request is not
            // observed here.
            if(Singleton.ServerManager.debugUpdateProfile)
                Usefull.Request.PutUserUpdate(JsonUtility.ToJson(JSONData), null, null);
        }
        
        /// <summary>
        /// Always returns the same viewer instance, whose target changes with JSONData, so callers
        /// may keep the reference.
        /// </summary>
        public ProfileDataViewer Viewer
		{
			get 
			{
                return _profileDataViewer;
			}
		}
        
        /// <summary>
        /// Same instance for the manager's lifetime; installing a profile retargets it instead of
        /// replacing it.
        /// </summary>
        public ProfileDataWriter Writer
		{
			get 
			{
                return _profileDataWriter;
			}
		}

        /// <summary>
        /// The only place that keeps the profile, viewer and writer pointing at the same object.
        /// </summary>
        public PlayerJSONProfile JSONData
        {
            get { return _profileJSONData;		}
            set 
            {
                _profileJSONData                = value;
                _profileDataViewer.RefreshReferencesJSON(_profileJSONData);
                _profileDataWriter.RefreshReferencesJSON(_profileJSONData);
            }
        }

        /// <summary>
        /// Read-only queries over the installed profile. Each one reads the stored reference
        /// directly, so the profile must not be null. Some queries also assume nested lists such as
        /// map or achievements exist.
        /// </summary>
        public class ProfileDataViewer
        {
            private PlayerJSONProfile   _profileRawJSONData;

            /// <summary>
            /// Values run from BEGIN = 0 to END = 7. __PHASE_COUNT follows END and so equals 8, the
            /// number of phases.
            /// </summary>
            public enum ETutorialPhase
            {
                BEGIN = 0,          // tutorial not started
                PLAY_STARTED,       // playing tutorial started
                PLAY_COMPLETED,     // playing tutorial completed
                CREATE_STARTED,     // creating tutorial started
                CREATE_COMPLETED,   // creating tutorial completed
                GALAXY_VIEWED,      // galaxy tutorial viewed
                WAIT_FOR_USER_CHOOSE,// wait user choose: play or create
                END,        // end tutorial 
                __PHASE_COUNT,
            }

            public ProfileDataViewer(PlayerJSONProfile profileRawJSONData)
            {
                RefreshReferencesJSON(profileRawJSONData);
            }

            public void RefreshReferencesJSON(PlayerJSONProfile profileRawJSONData)
            {
                _profileRawJSONData = profileRawJSONData;
            }

            /// <summary>
            /// Turns an id of the form "deco" plus digits into a texture name that keeps the digit
            /// text as given. For example, "deco12" gives "profileDecor_12" and "deco007" gives
            /// "profileDecor_007". Ids that are too short, such as "deco1", or that have a
            /// non-numeric suffix, such as "decoAB", give an empty string.
            /// </summary>
            private string TranslateDecorUIDToTextureName(string profileDecorUID)
            {
                string resultTextureName = string.Empty;

                // "deco00" is six characters long, so at least two characters must follow the
                // prefix.
                if(profileDecorUID.Length >= "deco00".Length)
                {
                    if(profileDecorUID.StartsWith("deco"))
                    {
                        int decorIndex = -1;
                        string subStringResult = profileDecorUID.Substring("deco".Length, profileDecorUID.Length - "deco".Length);

                        // The parsed value is only used as a check; the texture name is built from
                        // the original substring.
                        if( int.TryParse(subStringResult, out decorIndex) )
                        {
                            resultTextureName = "profileDecor_" + subStringResult;  // "profileDecor_X";
                        }
                    }
                }
                return resultTextureName;
            }

            // Coins
            public int GetHardBonus()
            {
                return _profileRawJSONData.currency.hardBonus;
            }
            
            public int GetHard()
            {
                return _profileRawJSONData.currency.hard;
            }

            public int GetHardSpent()
            {
                return _profileRawJSONData.currency.hardSpent;
            }

            public List<PlayerJSONProfile.CastleData.RoomData> GetMyCastle()
            {
                return _profileRawJSONData.castle.roomsList;
            }

            public int GetYourTrophies()
            {
                return _profileRawJSONData.trophies;
            }

            /// <summary>
            /// Rooms are matched by the name of the room-type enum, compared as a string. A castle
            /// without that room reports level 0.
            /// </summary>
            public int GetExplorerRoomLevel()
			{
                PlayerJSONProfile.CastleData.RoomData roomData = _profileRawJSONData.castle.roomsList.Find(x => x.roomType == CastleDataManager.CastleData.RoomType.EXPLORER.ToString());
                if(roomData == null) return 0;
                return roomData.roomLevel;
			}

            /// <summary>
            /// Same lookup as the explorer room, for the throne room; an absent room gives 0.
            /// </summary>
            public int GetThroneRoomLevel()
            {
                PlayerJSONProfile.CastleData.RoomData roomData = _profileRawJSONData.castle.roomsList.Find(x => x.roomType == CastleDataManager.CastleData.RoomType.THRONE.ToString());
                if(roomData == null) return 0;
                return roomData.roomLevel;
            }

            public string GetPlayerName()
            {
                return _profileRawJSONData.username;
            }
            
            public string GetPlayerID()
            {
                return _profileRawJSONData.userId;
            }
            
            /// <summary>
            /// The profile stores a raw tick count, the same value the writer saves from
            /// DateTime.Ticks. The rebuilt DateTime has an unspecified Kind.
            /// </summary>
            public System.DateTime GetLastNotificationVisible()
            {
                return new System.DateTime(_profileRawJSONData.last_notification_visible);
            }

            public bool IsCloudUncovered(int cloudID)
            {
                return _profileRawJSONData.cloud.Contains(cloudID);
            }
            
            /// <summary>
            /// Story entries are matched by the event's enum name. An unknown event logs a warning
            /// and counts as 0 rather than throwing.
            /// </summary>
            public int GetStoryCounterValue(StoryManager.StoryEvent evt)
            {
                PlayerJSONProfile.CastleData.StoryProgressData progressData = _profileRawJSONData.castle.storyProgressList.Find(x => x.eventId == evt.ToString());
                if(progressData == null)
                {
                    Debug.LogWarning("No such story event finded: " + evt.ToString());
                    return 0;
                }

                return progressData.eventCounter;
            }
            
            /// <summary>
            /// An unknown event logs a warning and is reported as not having occurred.
            /// </summary>
            public bool HasStoryEventOccured(StoryManager.StoryEvent evt)
            {
                PlayerJSONProfile.CastleData.StoryProgressData progressData = _profileRawJSONData.castle.storyProgressList.Find(x => x.eventId == evt.ToString());
                if(progressData == null)
                {
                    Debug.LogWarning("No such story event finded: " + evt.ToString());
                    return false;
                }

                return progressData.occured;
            }
            
            /// <summary>
            /// Compares the raw state with 1 instead of using ETutorialPhase. Every other value,
            /// including 0, counts as in progress.
            /// </summary>
            public bool IsTutorialInProgress()
            {
                return (_profileRawJSONData.currentTutorialState != 1);
            }

            /// <summary>
            /// Loot cart times are stored as long values and converted with the Usefull.Time
            /// helpers. The writer's setters use the inverse helper.
            /// </summary>
            public System.DateTime GetLastLootCartCollectedTimestamp()
            {
                return Usefull.Time.GetUTCTimeFromNixTimestamp( _profileRawJSONData.lootCart.lastLootCartCollectedTimestamp );
            }

            public System.DateTime GetLastLootCartSeenTimestamp()
            {
                return Usefull.Time.GetUTCTimeFromNixTimestamp( _profileRawJSONData.lootCart.lastLootCartSeenTimestamp );
            }


            public long GetLastLootCartSeenNixTimestamp()
            {
                return _profileRawJSONData.lootCart.lastLootCartSeenTimestamp;
            }

            /// <summary>
            /// Real UTC now minus the last-seen time. The result is negative if the stored time
            /// lies in the future.
            /// </summary>
            public System.TimeSpan TimeBetweenNowAndLastLootCartSeen()
            {
                return Singleton.TimeMachine.GetRealUtcTime() - GetLastLootCartSeenTimestamp();
            }
            /// <summary>
            /// Stops at the first defeated slot; an empty map gives false.
            /// </summary>
            public bool IsAnyEnemyCastleDefeated()
            {
                foreach( PlayerJSONProfile.MapSlot i in _profileRawJSONData.map)
                {
                    if( i.defeated )
                    {
                        return true;
                    }
                }
                return false;
            }
            
            public int GetNumberOfDefeatedCastles()
            {
                int result = 0;
                foreach( PlayerJSONProfile.MapSlot i in _profileRawJSONData.map)
                {
                    if( i.defeated )
                    {
                        result++;
                    }
                }
                return result;
            }

            /// <summary>
            /// This query creates an empty resource list when none exists, so reading can change
            /// the profile that is saved next. A resource type with no entry reports 0.
            /// </summary>
            public int GetQuantityOfResourcesInLootCart(ResourceManager.ResourceType type)
            {
                if(_profileRawJSONData.lootCart.lootCartResourcesList == null)
                {
                    _profileRawJSONData.lootCart.lootCartResourcesList = new List<PlayerJSONProfile.CastleData.StorageResorcesData>();
                }

                PlayerJSONProfile.CastleData.StorageResorcesData resourceData = _profileRawJSONData.lootCart.lootCartResourcesList.Find(x => x.resourceType == type.ToString());
                return resourceData != null ? resourceData.quantity : 0;
            }
            
            public bool IsLootCartShowed()
            {
                return _profileRawJSONData.lootCart.lootCartShowed;
            }
            
            /// <summary>
            /// Returns the location of the first slot whose user id matches, or -1 when none does.
            /// </summary>
            public int GetMapLocationIdByUserId(string userId)
            {
                int locationID = -1;
                for( int i = 0; i < _profileRawJSONData.map.Count; i++ )
                {
                    if( _profileRawJSONData.map[i].user.userId == userId ) 
                    {
                        locationID = _profileRawJSONData.map[i].locationId;
                        break;
                    }
                }
                return locationID;
            }

            public int GetVideoAdsWatched()
            {
                return _profileRawJSONData.ads.adsCounter;      
            }
            
            /// <summary>
            /// Returns null when no achievement has that id.
            /// </summary>
            public PlayerJSONProfile.Achievement GetAchievementData(string id)
            {
                return _profileRawJSONData.achievements.Find(x => x.id == id);
            }

            public System.DateTime GetMapRefreshDate()
            {
                return _profileRawJSONData.mapRefreshDate;
            }
            
            public bool DidUserRateThisApp()
            {
                return _profileRawJSONData.didUserRateThisApp;
            }
        }

        /// <summary>
        /// Mutates the installed profile in memory. Changes reach storage only when
        /// SyncPushProfileDataStart runs, although some setters also send their own request right
        /// away.
        /// </summary>
        public class ProfileDataWriter
        {
            private PlayerJSONProfile   _profileRawJSONData;
            private ProfileDataViewer   _profileRawDataViewer;

            public ProfileDataWriter(PlayerJSONProfile profileRawJSONData)
            {
                RefreshReferencesJSON(profileRawJSONData);
            }

            public void RefreshReferencesJSON(PlayerJSONProfile profileRawJSONData)
            {
                // Builds a private viewer on the same profile, so the writer's own queries, such
                // as the defeated-castle count, see its changes at once.
                _profileRawDataViewer   = new ProfileDataViewer(profileRawJSONData);
                _profileRawJSONData     = profileRawJSONData;
            }

            // Money
            public void ChangeMoney(int hard)
            {
                // Example: ChangeMoney(-30) lowers hard by 30 and raises hardSpent by 30, while
                // ChangeMoney(50) only adds 50 to hard. No lower bound is enforced on hard.
                _profileRawJSONData.currency.hard += hard;
                if(hard < 0)
                    _profileRawJSONData.currency.hardSpent -= hard;
            }
            
            public void IncrementBonusCurrencyHard(int hard)
            {
                _profileRawJSONData.currency.hardBonus += hard;
            }
            
            public void IncrementBonusCurrency(PriceBonusData bonuseData)
            {
            }

            public void IncrementInAppCurrency(PriceBonusData bonuseData)
            {
            }

            /// <summary>
            /// Updates only the first entry with that projectile id. An unknown id changes nothing
            /// and does not add an entry.
            /// </summary>
            public void SetProjectileUpgradeLevel(string projectileId, int level)
            {
                for (int i = 0; i < _profileRawJSONData.castle.ammoLevelsList.Count; i++)
                {
                    if (_profileRawJSONData.castle.ammoLevelsList[i].projectileId == projectileId)
                    {
                        _profileRawJSONData.castle.ammoLevelsList[i].projectileLevel = level;
                        break;
                    }
                }
            }
            
            /// <summary>
            /// Ranks are compared between the trophy count last saved in temporary data and the new
            /// total, not the profile's current count, and a popup is shown for a promotion or a
            /// demotion. Example: with 100 trophies, a delta of -150 would give -50, so the count
            /// is clamped to 0 with no popup and no achievement update.
            /// </summary>
            public void ChangeYourTrophies(int delta)
            {
                if( (delta + _profileRawJSONData.trophies) >= 0 )
                {
                    int rankCurr = Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(Singleton.DataManager.TemporaryManager.Viewer.GetLastSavedTrophiesCount());
                    int rankNew =  Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(_profileRawJSONData.trophies + delta);

                    if (rankCurr < rankNew)
                        Singleton.SharedSceneManager.sharedSceneContainer.ShowPromotedPopupdWhenPossible(PromotedPopup.PromotionType.PROMOTION);
                    else if(rankCurr > rankNew)
                        Singleton.SharedSceneManager.sharedSceneContainer.ShowPromotedPopupdWhenPossible(PromotedPopup.PromotionType.DEMOTION);

                    // The temporary copy is updated after the rank check, so the next call
                    // compares against this new total.
                    _profileRawJSONData.trophies += delta;

                    Singleton.DataManager.TemporaryManager.Writer.SetTrophiesCountInTempData( _profileRawJSONData.trophies );
                    Singleton.AppAchievementManager.SetAchievementProgres(AppAchievementManager.Achievements.achivEnemy, _profileRawJSONData.trophies);
                    Singleton.AppAchievementManager.SetAchievementProgres(AppAchievementManager.Achievements.achivLeague, _profileRawJSONData.trophies);
                }
                else
                {
                    Singleton.DataManager.TemporaryManager.Writer.SetTrophiesCountInTempData(0);
                    _profileRawJSONData.trophies = 0;
                }
            }

            /// <summary>
            /// Duplicate ids are ignored. Voyager achievement progress is set to the number of
            /// uncovered clouds.
            /// </summary>
            public void UncoverCloud(int cloudID)
            {
                if( !_profileRawJSONData.cloud.Contains(cloudID) )
                {
                    _profileRawJSONData.cloud.Add(cloudID);
                    Singleton.AppAchievementManager.SetAchievementProgres(AppAchievementManager.Achievements.achivVoyager, _profileRawJSONData.cloud.Count);
                }
            }
            
            /// <summary>
            /// Matches slots by the user's _id field, unlike GetMapLocationIdByUserId, which
            /// compares userId.
            /// </summary>
            public void DefeatEnemy(string enemyID)
            {
                PlayerJSONProfile.MapSlot enemy = _profileRawJSONData.map.Find(x => x.user._id == enemyID);
                if( enemy != null )
                {
                    // Runs before the slot is marked, so a count of 0 means this is the first
                    // defeat, and the loot cart clock starts from now.
                    if( _profileRawDataViewer.GetNumberOfDefeatedCastles() == 0 )
                    {
                        SetLastLootCartSeenTimestamp( Singleton.TimeMachine.GetRealUtcTime() );
                    }

                    enemy.defeated = true;
                    _profileRawJSONData.mapRefreshDate = System.DateTime.Now;

                    // Counted after marking, so the new defeat is included. Defeating a slot that
                    // is already defeated still refreshes the map date and reports the same count
                    // again.
                    Singleton.AppAchievementManager.SetAchievementProgres(AppAchievementManager.Achievements.achivEndless, _profileRawDataViewer.GetNumberOfDefeatedCastles());
                }
            }

            public void CollectRewardFromSlot(int iSlotID)
            {
                // Finds the slot by location id and sets its rubies to zero; an unknown id does
                // nothing.
                PlayerJSONProfile.MapSlot enemy = _profileRawJSONData.map.Find(x => x.locationId == iSlotID);
                if( enemy != null )
                {
                    enemy.rubies = 0;
                    _profileRawJSONData.mapRefreshDate = System.DateTime.Now;
                }
            }

            public void SetDisplayNameData(string username)
            {
                _profileRawJSONData.username = username;
            }

            /// <summary>
            /// Sends the tick value to the server with null callbacks, then stores the same ticks
            /// locally for GetLastNotificationVisible.
            /// </summary>
            public void SetLastNotificationVisible(System.DateTime timestamp)
            {
                Usefull.Request.PostLastNotificationVisible(timestamp.Ticks, null, null);
                _profileRawJSONData.last_notification_visible = timestamp.Ticks;
            }

            /// <summary>
            /// Acts only when the profile already has an entry for the event. The request is sent
            /// before the local counter is increased.
            /// </summary>
            public void IncreaseStoryCounterValue(StoryManager.StoryEvent evt)
            {
                PlayerJSONProfile.CastleData.StoryProgressData progressData = _profileRawJSONData.castle.storyProgressList.Find(x => x.eventId == evt.ToString());
                if( progressData != null )
                {
                    Usefull.Request.PostStoryProgress( evt.ToString(), null, null );
                    progressData.eventCounter++;
                }
            }
            
            /// <summary>
            /// Unknown events are ignored without a warning, unlike the viewer's lookups.
            /// </summary>
            public void MarkStoryEventAsOccured(StoryManager.StoryEvent evt)
            {
                PlayerJSONProfile.CastleData.StoryProgressData progressData = _profileRawJSONData.castle.storyProgressList.Find(x => x.eventId == evt.ToString());
                if( progressData != null )
                {
                    Usefull.Request.PostStoryProgress( evt.ToString(), null, null );
                    progressData.occured = true;
                }
            }
            
            public void SetLastLootCartSeenTimestamp(System.DateTime dateTime)
            {
                _profileRawJSONData.lootCart.lastLootCartSeenTimestamp = Usefull.Time.GetNixTimestampFromUTCTime(dateTime);
            }

            public void SetLastLootCartCollectedTimestamp(System.DateTime dateTime)
            {
                _profileRawJSONData.lootCart.lastLootCartCollectedTimestamp = Usefull.Time.GetNixTimestampFromUTCTime(dateTime);
            }
            
            /// <summary>
            /// Updates the entry for this resource type, or adds one, creating the list first if it
            /// is absent.
            /// </summary>
            public void SetResourcesLeftInLootCart(ResourceManager.ResourceType type, int quantity)
            {
                if(_profileRawJSONData.lootCart.lootCartResourcesList == null)
                {
                    _profileRawJSONData.lootCart.lootCartResourcesList = new List<PlayerJSONProfile.CastleData.StorageResorcesData>();
                }

                PlayerJSONProfile.CastleData.StorageResorcesData resourceData = _profileRawJSONData.lootCart.lootCartResourcesList.Find(x => x.resourceType == type.ToString());
                if(resourceData != null)
                {
                    resourceData.quantity = quantity;
                }
                else
                {
                    resourceData = new PlayerJSONProfile.CastleData.StorageResorcesData();
                    resourceData.resourceType = type.ToString();
                    resourceData.quantity = quantity;
                    _profileRawJSONData.lootCart.lootCartResourcesList.Add(resourceData);
                }
            }

            public void SetLootCartShowed(bool value)
            {
                _profileRawJSONData.lootCart.lootCartShowed = value;
            }

            /// <summary>
            /// The achievement id must exist in the list: Find returns null otherwise, and the
            /// member access throws.
            /// </summary>
            public void IncrementAchievementProgress(string id, int delta)
            {
                _profileRawJSONData.achievements.Find(x => x.id == id).currentProgress += delta;
            }
            
            /// <summary>
            /// Progress only ever rises. Example: with a current value of 5, a new value of 3
            /// leaves it at 5 and a new value of 8 sets it to 8. The achievement is looked up
            /// twice, so the id must exist.
            /// </summary>
            public void SetAchievementProgress(string id, int newProgres)
            {
                if( newProgres > _profileRawJSONData.achievements.Find(x => x.id == id).currentProgress )
                {
                    _profileRawJSONData.achievements.Find(x => x.id == id).currentProgress = newProgres;
                }
            }

            /// <summary>
            /// Same rule as above: the id must exist, or the access on Find's result throws.
            /// </summary>
            public void SetNewLastCollectReward(string id, int collectedReward)
            {
                _profileRawJSONData.achievements.Find(x => x.id == id).lastCollectedReward = collectedReward;
            }

            public void SetMapRefreshDate(System.DateTime mapRefreshDate)
            {
                _profileRawJSONData.mapRefreshDate = mapRefreshDate;
            }
            
            public void SetMapRefreshDate()
            {
                // Uses local time from DateTime.Now, as DefeatEnemy and CollectRewardFromSlot do.
                _profileRawJSONData.mapRefreshDate = System.DateTime.Now;
            }
            
            public void SetUserRateThisApp()
            {
                // Sets the flag locally first, then sends the request with null callbacks.
                _profileRawJSONData.didUserRateThisApp = true;
                Usefull.Request.PostUserRateApp(null, null);
            }
        }
    }
    

    public partial class ReplayDataManager
    {
		public const float REPLAY_DATA_VERSION = 1.0f;
	}	
}
