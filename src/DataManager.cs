using System;
using Ionic.Zip;
using Valvatix.Bundle;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Xml.Serialization;
using DataObjects;
using System.Diagnostics;
using Kongregate;
using System.Security.Cryptography;

public partial class DataManager : BaseSingletonObject
{

    public DataManager()
    {
        CreateDataDirectories();
    }

    ~DataManager()
    {

    }

    protected override void InitInternal()
    {
        base.InitInternal();

        CastleManager.InitializeCastleDataManager();
        ProfileManager.Initialize();
    }

    protected override void DeinitInternal()
    {
        ProfileManager.Deinitialize();
        CastleManager.DeinitializeCastleDataManager();

        base.DeinitInternal();
    }

    private void CreateDataDirectories()
    {
        if (! Directory.Exists(DataManager.PathData.CreationsPathName))
        {
            Usefull.Directory.CreateDirectory( DataManager.PathData.CreationsPathName );
        }

        if (! Directory.Exists(DataManager.PathData.UserCreationsPath))
        {
            Usefull.Directory.CreateDirectory( DataManager.PathData.UserCreationsPath );
        }

        if (! Directory.Exists(DataManager.PathData.CommunityCreationsPath))
        {
            Usefull.Directory.CreateDirectory( DataManager.PathData.CommunityCreationsPath );
        }

        if (! Directory.Exists(DataManager.PathData.ProfilePath))
        {
            Usefull.Directory.CreateDirectory( DataManager.PathData.ProfilePath );
        }

        if (! Directory.Exists(DataManager.PathData.ApplicationSettingsPath))
        {
            Usefull.Directory.CreateDirectory( DataManager.PathData.ApplicationSettingsPath );
        }

        if (! Directory.Exists(DataManager.PathData.CommunityServerCachePath))
        {
            Usefull.Directory.CreateDirectory( DataManager.PathData.CommunityServerCachePath );
        }

        if (! Directory.Exists(DataManager.PathData.ReplayPath))
        {
            Usefull.Directory.CreateDirectory( DataManager.PathData.ReplayPath );
        }

        if (! Directory.Exists(DataManager.PathData.NotificationCachePath))
        {
            Usefull.Directory.CreateDirectory( DataManager.PathData.NotificationCachePath );
        }

        //https://stackoverflow.com/questions/21002606/creating-nomedia-file-android-studio/29891358#29891358
        // used for bundles creation with pictures, this bundles will not show in gallery
        string cachePath = Application.temporaryCachePath;
        string path = Path.Combine(cachePath , ".nomedia");
        if (! File.Exists(path ) )
        {
            File.Create(path);
        }

        cachePath = Application.persistentDataPath;
        path = Path.Combine(cachePath , ".nomedia");
        if (! File.Exists(path ) )
        {
            File.Create(path);
        }
    }

    public void OnApplicationPause(bool pause)
    {
        if (pause == true)
        {
            SaveData();
        }
    }

    private void SaveData()
    {
        TemporaryManager.SaveImmediatelyTemporaryData();
    }

    public void LoadList(string objectListPath, Dictionary<string, string> dictionary)
    {
        UidFileArray arrayObj = XMLSerializer.DeserializeFromXMLTextAsset<UidFileArray>(objectListPath, Usefull.Crypto.ECryptoKey.NO_ENCRYPTION);

        for (int i = 0; i < arrayObj.Objects.Count; i++)
        {
            dictionary.Add( arrayObj.Objects[i].name, arrayObj.Objects[i].value );
        }

        arrayObj = null;
    }

    public BundlesDataManager Bundles
    {
        get {
                return _bundlesManager;
        }
    }
    private BundlesDataManager _bundlesManager = new BundlesDataManager();

    public CredentialsManager Credentials
    {
        get {
                return _credentialsManager;
        }
    }
    private CredentialsManager _credentialsManager = new CredentialsManager();

    public PrefabsLoader PrefabLoader
    {
        get { return _prefabLoader; }
    }
    private PrefabsLoader _prefabLoader = new PrefabsLoader();

    /// <returns>To email operator prefilled with user name, device info and uniqe user ID</returns>
    public EmailDescription GetEmailDescriptionFromOptions()
    {
        string to = "support@castlegame.example";
        string subject = "Help and support!";
        StringWriter writer = new StringWriter();
        writer.WriteLine("\n\nUsername: " + Singleton.DataManager.ProfileManager.JSONData.username);
        writer.WriteLine("\nUserId: " + Singleton.DataManager.ProfileManager.JSONData.userId);
        writer.WriteLine("\nDevice: " + SystemInfo.deviceModel);
        return new EmailDescription(to, subject, writer.ToString());
    }

    /// <returns>Description for the first exception occured</returns>
    /// <param name="logString">Log string - error message.</param>
    /// <param name="stackTrace">Stack trace for application.</param>
    /// <param name="type">Type of the log entry.</param>
    public EmailDescription GetEmailDescriptionForFirstException(string logString, string stackTrace, LogType type)
    {
    #if BUILD_MODE_PRODUCTION
        string to = "support@castlegame.example";
    #else
        string to = "developers@castlegame.example";
    #endif
        string subject = "CastleRevenge[" + type + "]";
        StringWriter writer = new StringWriter();
        writer.WriteLine("Error message:");
        writer.WriteLine(logString + "\n");
        writer.WriteLine(stackTrace + "\n");
        writer.WriteLine(Singleton.DataViewer.SystemData.GetBuildDescription());

        return new EmailDescription(to, subject, writer.ToString());
    }

    /// <returns>Description for the second exception occured</returns>
    public EmailDescription GetEmailDescriptionForSecondException()
    {
        string to = String.Empty;
        string subject = String.Empty;
        string content = "There was bug before, please restart application!";

        return new EmailDescription(to, subject, content);
    }

    /// <returns>Description for the soft assert</returns>
    /// <param name="msg">Log string - error message.</param>
    /// <param name="iCallStackDepth">Number of lines from callstack</param>
    public EmailDescription GetEmailDescriptionForSoftAssert(object msg = null, int iCallStackDepth = 100)
    {
    #if BUILD_MODE_PRODUCTION
        string to = "support@castlegame.example";
    #else
        string to = "developers@castlegame.example";
    #endif

        string subject = "CastleRevenge[SoftAssert]";
        StringWriter writer = new StringWriter();
        writer.WriteLine("Soft Assert message:");
        writer.WriteLine(msg + "\n");

        string callStack = string.Empty;
        int iMethodsInStack = 1;

        for( int iFrame = iMethodsInStack; iFrame <= iCallStackDepth; iFrame++ )
        {
            StackFrame stackFrame = new System.Diagnostics.StackFrame(iFrame, true);

            if(stackFrame == null)
            {
                continue;
            }

            if(stackFrame.GetMethod() == null)
            {
                continue;
            }

            if(string.IsNullOrEmpty(callStack) == false)
            {
                callStack += "\n";
            }

            callStack += stackFrame.GetMethod().Name;
        }

        writer.WriteLine(callStack + "\n");
        writer.WriteLine(Singleton.DataViewer.SystemData.GetBuildDescription());

        return new EmailDescription(to, subject, writer.ToString());
    }

    /// <returns>Description for the hacked scene</returns>
    /// <param name="obfuscatedHackCode">Code represent hacked sickness.</param>
    public EmailDescription GetEmailDescriptionForHackedScene(string obfuscatedHackCode)
    {
        string to = "support@castlegame.example";
        string subject = "Corrupted Profile";

        StringWriter writer = new StringWriter();
        writer.WriteLine("\n\nAn error (" + obfuscatedHackCode + ") occurred.");
        writer.WriteLine("Username: " + Singleton.DataManager.Credentials.Name);
        writer.WriteLine("CastleRevenge version: " + 666f);
        writer.WriteLine("Device: " + Singleton.DataViewer.DeviceData.GetDevice());
        writer.WriteLine("OperatingSystem: " + SystemInfo.operatingSystem);

        return new EmailDescription(to, subject, writer.ToString());
    }

    public EmailDescription GetEmailDescriptionForBannedAccount()
    {
        string to = "support@castlegame.example";
        string subject = "Banned Account";

        StringWriter writer = new StringWriter();
        writer.WriteLine("\n\nUsername: " + Singleton.DataManager.Credentials.Name);
        writer.WriteLine("CastleRevenge version: " + 666f);
        writer.WriteLine("Device: " + Singleton.DataViewer.DeviceData.GetDevice());
        writer.WriteLine("OperatingSystem: " + SystemInfo.operatingSystem);

        return new EmailDescription(to, subject, writer.ToString());
    }

    public List<UidFileRecord> PrefabList
    {
        get
        {
            if(_prefabData == null)
            {
                LazyLoadPrefabData();
            }
            return _prefabData.PrefabList;
        }
    }
    private PrefabData _prefabData;

    private void LazyLoadPrefabData()
    {
        _prefabData = XMLSerializer.DeserializeFromXMLTextAsset<PrefabData>(PathData.PrefabDataFile, Usefull.Crypto.ECryptoKey.NO_ENCRYPTION);
    }

    #region Sub-Managers
    public BalconomyDataManager BalconomyManager
    {
        get
        {
            if (_balconomyManager == null)
            {
                _balconomyManager = new BalconomyDataManager();
            }
            return _balconomyManager;
        }
    }
    private BalconomyDataManager _balconomyManager;

    public CastleDataManager CastleManager
    {
        get
        {
            if(_castleDataManager == null)
            {
                _castleDataManager = new CastleDataManager();
            }
            return _castleDataManager;
        }

    }
    private CastleDataManager _castleDataManager;

    public DeviceConfigDataManager DeviceConfigManager
    {
        get
        {
            if (_deviceConfigManager == null)
            {
                _deviceConfigManager = new DeviceConfigDataManager();
            }
            return _deviceConfigManager;
        }
    }
    private DeviceConfigDataManager _deviceConfigManager;

    public ProfileDataManager ProfileManager
    {
        get
        {
            if (_profileDataManager == null)
            {
                _profileDataManager = new ProfileDataManager();
            }
            return _profileDataManager;
        }

    }
    private ProfileDataManager _profileDataManager;

    public ReplayDataManager ReplayData
    {
        get
        {
            if (_replayDataManager == null)
            {
                _replayDataManager = new ReplayDataManager();
            }
            return _replayDataManager;
        }

    }
    private ReplayDataManager _replayDataManager;

    public TemporaryDataManager TemporaryManager
    {
        get
        {
            if (_temporaryDataManager == null)
            {
                _temporaryDataManager = new TemporaryDataManager();
                _temporaryDataManager.LazyLoadTemporaryData();
            }
            return _temporaryDataManager;
        }
    }
    private TemporaryDataManager _temporaryDataManager;

    public partial class BalconomyDataManager
    {
        #region BalconomyData Definition
        [Serializable]
        public class BalconomyData
	    {
		    public string name;
		    public string version;
		    public Config config;
		    public Economy economy;
		    public Balance balance;
		    public List< AchievementData > achievement;
	    }

        [Serializable]
		public class Config
		{
			public BattleData battleData;
			public List<Category> costCategories;
			public List<Category> roomsCategories;

			public List<Category> projectilesCategories;
			public List<RoomDefinition> roomsDefinitions;
			public List<ProjectileDefinition> projectilesDefinitions;
			public bool showSupportButton;
			public float scoutTime;
			public int maxRateUsRequests;

			public Config()
			{
				costCategories = new List<Category>();
				costCategories.Add( new Category() );
				costCategories.Add( new Category() );
				costCategories.Add( new Category() );

				roomsCategories = new List<Category>();
				roomsCategories.Add( new Category() );
				roomsCategories.Add( new Category() );
				roomsCategories.Add( new Category() );

				projectilesCategories = new List<Category>();
				projectilesCategories.Add( new Category() );
				projectilesCategories.Add( new Category() );
				projectilesCategories.Add( new Category() );

				roomsDefinitions = new List<RoomDefinition>();
				roomsDefinitions.Add( new RoomDefinition() );
				roomsDefinitions.Add( new RoomDefinition() );
				roomsDefinitions.Add( new RoomDefinition() );
				roomsDefinitions.Add( new RoomDefinition() );

				projectilesDefinitions = new List<ProjectileDefinition>();
				projectilesDefinitions.Add( new ProjectileDefinition() );
				projectilesDefinitions.Add( new ProjectileDefinition() );
				projectilesDefinitions.Add( new ProjectileDefinition() );
			}
		}

        [Serializable]
		public class Economy
		{
			public PowerFunctionDescription immediateFinishSettings;
			public PowerFunctionDescription exchangeGemsRateSettings;
			public PowerFunctionDescription cloudPricesCurveDesc;
			public PowerFunctionDescription rankLevelsSettings;
			public InAppCategory gemsInApps;
			public InAppCategory bundleInApps;
			public ResourceStealingRates resourceStealingRates;
			public int playerSearchCost;
			public AdsSettings adsSettings;
			public List<BuilderCosts> builderCosts;
			public List<LeagueReward> leagueRewards;
			public List<ResourceStealingMultiplier> resourceStealingRatesMultiplier;
			public float projectileProductionHardCostMultiplier;
			public List<RandomAttackCost> attackCosts;
		}

        [Serializable]
        public class Balance
        {
            public List<RoomParam> roomParams;
            public List<ProjectileParam> projectileParams;
            public List<RoomLimit> roomLimits;
            public List<CatapultParam> catapultParams;
            public List<ThroneResource> throneResource;
            public List<RadarRange> radarRanges;
            public int[] slotAssociation;
			public List<BossData> bossLocations;
			public LootCartParam lootCart;

            public Balance()
            {
                roomParams = new List<RoomParam>();
                roomParams.Add(new RoomParam());
                roomParams.Add(new RoomParam());
                roomParams.Add(new RoomParam());
                roomParams.Add(new RoomParam());

                projectileParams = new List<ProjectileParam>();
                projectileParams.Add(new ProjectileParam());
                projectileParams.Add(new ProjectileParam());
                projectileParams.Add(new ProjectileParam());
                projectileParams.Add(new ProjectileParam());

                roomLimits = new List<RoomLimit>();
                roomLimits.Add(new RoomLimit());
                roomLimits.Add(new RoomLimit());
                roomLimits.Add(new RoomLimit());
                roomLimits.Add(new RoomLimit());

                catapultParams = new List<CatapultParam>();
                catapultParams.Add(new CatapultParam());
                catapultParams.Add(new CatapultParam());
                catapultParams.Add(new CatapultParam());

                throneResource = new List<ThroneResource>();
                throneResource.Add(new ThroneResource());
                throneResource.Add(new ThroneResource());
                throneResource.Add(new ThroneResource());
                throneResource.Add(new ThroneResource());

				bossLocations = new List<BossData>();
				bossLocations.Add(new BossData());

			}
		}

        [Serializable]
        public class BattleData
        {
            public float TimeBattle;
            public float TimeBeforeBattle;
        }

        [Serializable]
        public class Category
        {
            public string id;
            public string name;
        }

        [Serializable]
        public class RoomDefinition
        {
            public string id;
            public string roomCategoryId;
            public string name;
            public string buyCostCategoryId;
            public string upgradeCostCategoryId;
            public string descriptionId;
        }

        [Serializable]
        public class ProjectileDefinition
        {
            public string id;
            public string projectileCategoryId;
            public string name;
            public string costCategoryId;
            public string descriptionId;
            public int armoryLevelRequirement;
			public int projectileOrder;
			public string damageType;
			public string goodAgainst;
		}

        [Serializable]
        public class RoomParam
        {
            public string id;
            public List<RoomLevel> roomLevels;

            public RoomParam()
            {
                roomLevels = new List<RoomLevel>();
                roomLevels.Add(new RoomLevel());
                roomLevels.Add(new RoomLevel());
            }
        }

        [Serializable]
        public class RoomLevel
        {
            public int level;
            public int costValue;
            public int constructionTime;
            public int hitpoints;
            public int damageValue;
            public int effectRange;
			public int capacity;
			public float productionRate;
            public int boostCost;

            public RoomLevel() { }

            public RoomLevel(RoomLevel old)
            {
                level = old.level;
                costValue = old.costValue;
                constructionTime = old.constructionTime;
                hitpoints = old.hitpoints;
                damageValue = old.damageValue;
                effectRange = old.effectRange;
                capacity = old.capacity;
                productionRate = old.productionRate;
                boostCost = old.boostCost;
            }
        }

        [Serializable]
        public class ProjectileParam
        {
            public string id;
            public string category;
            public List<ProjectileLevel> projectileLevels;

            public ProjectileParam()
            {
                projectileLevels = new List<ProjectileLevel>();
                projectileLevels.Add(new ProjectileLevel());
                projectileLevels.Add(new ProjectileLevel());
                projectileLevels.Add(new ProjectileLevel());
            }
        }

        [Serializable]
        public class ProjectileLevel
        {
            public int level;
            public int costValue;
            public int constructionTime;
            public int researchCost;
            public int researchTime;
            public int laboratoryLevel;
            public int storageSpace;
            public float damageRange;
			public float damageValue;
			public float damageMultiplier;
			public float healthPoints;
			public float cooldownTime;
            public float speed;


        }

        [Serializable]
        public class RoomLimit
        {
            public string roomTypeId;
            public List<ThroneRoomLevel> throneLevelList;

            public RoomLimit()
            {
                throneLevelList = new List<ThroneRoomLevel>();
                throneLevelList.Add(new ThroneRoomLevel());
                throneLevelList.Add(new ThroneRoomLevel());
                throneLevelList.Add(new ThroneRoomLevel());
                throneLevelList.Add(new ThroneRoomLevel());
            }
        }

        [Serializable]
        public class ThroneRoomLevel
        {
            public int hearthLevel;
            public int roomLimit;
            public int maxRoomLevel;
        }

        [Serializable]
        public class CatapultParam
        {
            public string upgradeType;
            public string costCategory;
            public List<CatapultLevel> CatapultLevels;

            public CatapultParam()
            {
                CatapultLevels = new List<CatapultLevel>();
                CatapultLevels.Add(new CatapultLevel());
                CatapultLevels.Add(new CatapultLevel());
                CatapultLevels.Add(new CatapultLevel());
            }
        }

        [Serializable]
        public class CatapultLevel
        {
            public int level;
            public int costValue;
            public int buildTime;
            public int WorkshopLevelNeeded;
            public int Value;
        }

        [Serializable]
        public class ThroneResource
        {
            public int level;
            public int GOLD;
            public int MANA;
            public int DARK_MANA;
        }
        [Serializable]
        public class PowerFunctionDescription
        {
            public float powerFunctionParamA = 1;
            public float powerFunctionParamB = 1;
            public float powerFunctionParamC;
        }

        [Serializable]
        public class InAppCategory
        {
            public string inAppCategoryType;
            public List<PriceBonusDataBase> inApps;

            public InAppCategory()
            {
                inApps = new List<PriceBonusDataBase>();
                inApps.Add(new PriceBonusDataBase());
                inApps.Add(new PriceBonusDataBase());
            }
        }

        [Serializable]
        public class ResourceStealingRates
        {
            public float thronesRoomStealingRate;
            public float storageRoomStealingRate;
            public float productionRoomStealingRate;
        }

        [Serializable]
        public class AdsSettings
        {
            public int adsCountLimit;
            public float adsReduceProductionTimePercent;
            public int adsHoursToResetLimit;
            public int freeGemsAdsCountLimit;
            public int freeGemsAdsReward;
            public int freeGemsAdsHoursToResetLimit;
        }

        [Serializable]
        public class BuilderCosts
        {
            public int buildersCount;
            public int nextBuilderGemsCost;
        }

        [Serializable]
        public class LeagueReward
        {
            public int leagueLevel;
            public int leagueResourceReward;
        }

        [Serializable]
        public class ResourceStealingMultiplier
        {
            public int level;
            public float multiplier;
        }

        [Serializable]
        public class RandomAttackCost
        {
            public int throneRoomLevel;
            public int randomAttackCost;
        }

        [Serializable]
        public class RadarRange
        {
            public int level;
            public int cloudRange;
            public int slotRange;
            public int refillCap;
        }

		[Serializable]
		public class BossData
		{
			public int bossSlotId;
			public int bossLevel;
		}

		[Serializable]
		public class LootCartParam
		{
			public float lootCartTimeToFill;
			public float timeToShowLootCart;
			public float tentGoldProductionRate;
			public float tentManaProductionRate;
		}

		[Serializable]
		public class AchievementData
		{
			public string id = String.Empty;
			public string name = String.Empty;
			public string description = String.Empty;
			public List< int > step;
			public List< int > reward;
		}
		#endregion

		#region BalconomyDataViewer
		public partial class BalconomyDataViewer
		{
			public BalconomyDataViewer( BalconomyData balconomyRawData )
			{
				RefreshReferences( balconomyRawData );
			}

			public void RefreshReferences( BalconomyData balconomyRawData )
			{
				_balconomyRawData = balconomyRawData;
			}

			#region Checkers
			public bool IsInitialized()
			{
				if ( _balconomyRawData == null )
				{
					return false;
				}
				return true;
			}
			#endregion

			#region Projectiles
			public int GetProjectileProductionTime( string projectileId, int level )
			{
				ProjectileParam projectile = _balconomyRawData.balance.projectileParams.Find( x => x.id == projectileId );

				if( projectile == null )
				{
					DebugUtils.LogWarning( "Projectile param for " + projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version );
				}

				ProjectileLevel currentProjectileLevel = projectile.projectileLevels.Find( x => x.level == level );

				if( currentProjectileLevel == null )
				{
					DebugUtils.LogWarning( "Projectile level" + level + " for " + projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version );
				}

				return currentProjectileLevel.constructionTime;
			}

		    public int GetProjectileResearchTime( string projectileId, int level )
		    {
                ProjectileParam projectile = _balconomyRawData.balance.projectileParams.Find(x => x.id == projectileId);

                if ( projectile == null )
                {
                    DebugUtils.LogWarning("Projectile param for " + projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
                }

                ProjectileLevel currentProjectileLevel = projectile.projectileLevels.Find( x => x.level == level );

                if ( currentProjectileLevel == null )
                {
                    DebugUtils.LogWarning("Projectile level" + level + " for " + projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
                }

		        return currentProjectileLevel.researchTime;
		    }

            public int GetProjectileSpaceRequirement(string projectileId, int level)
            {
              ProjectileParam projectile = _balconomyRawData.balance.projectileParams.Find(x => x.id == projectileId);

              if (projectile == null)
              {
                DebugUtils.LogWarning("Projectile param for " + projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);

                return 1;
              }

              ProjectileLevel currentProjectileLevel = projectile.projectileLevels.Find(x => x.level == level);

              if (currentProjectileLevel == null)
              {
                DebugUtils.LogWarning("Projectile level" + level + " for " + projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
              }

              return currentProjectileLevel.storageSpace;
            }

		    public string GetProjectileName(string projectileId)
		    {
                ProjectileDefinition projectile = _balconomyRawData.config.projectilesDefinitions.Find(x => x.id == projectileId);

				if ( projectile == null )
				{
					DebugUtils.LogWarning( "Projectile definition for " + projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version );
				}

				return Singleton.TextManager.GetText( projectile.name );
		    }

		    public ProjectileLevel GetProjectileLevelData(string projectileId, int level)
		    {
                ProjectileParam projectile = _balconomyRawData.balance.projectileParams.Find(x => x.id == projectileId);

                if (projectile == null)
                {
                    DebugUtils.LogWarning("Projectile param for " + projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);

                    return null;
                }

                ProjectileLevel currentProjectileLevel = projectile.projectileLevels.Find(x => x.level == level);

                if (currentProjectileLevel == null)
                {
                    DebugUtils.LogWarning("Projectile level" + level + " for " + projectileId + " couldn't be found in balconomy version: " + _balconomyRawData.version);
                }

                return currentProjectileLevel;
            }
            #endregion

            private BalconomyData _balconomyRawData;
        }
        #endregion

        public delegate void OnBalconomyDataChangeHandler( BalconomyData data );
		public event OnBalconomyDataChangeHandler OnBalconomyDataChange = (BalconomyData a) => {};

		public BalconomyDataManager()
		{
		}

		public void InstallBalconomy( BalconomyData data )
        {
			Data = data;
			OnBalconomyDataChange( _balconomyRawData );
		}

		public BalconomyDataViewer Viewer
		{
			get{return _balconomyDataViewer;}
		}
		private BalconomyDataViewer _balconomyDataViewer = new BalconomyDataViewer( null );

		public BalconomyData Data
		{
			get { return _balconomyRawData; }
			private set
			{ 
				_balconomyRawData = value; 
				_balconomyDataViewer.RefreshReferences( _balconomyRawData ); 
			}
		}
		private BalconomyData _balconomyRawData;


    }

#endregion
}
