using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Read-only facade over the data the game already holds: each property is a viewer that computes
/// its answers from the balconomy, the profile, the device and the build. The viewers read the
/// data at call time, so they work before Initialize as well (ApplicationSettings reads SystemData
/// while Singleton initializes).
/// </summary>
public class DataViewer : BaseSingletonObject
{
    /// <summary>
    /// Price and rank formulas. Each balconomy PowerFunctionDescription is y = A * x^B + C.
    /// </summary>
    public class EconomyDataViewer
    {
        /// <summary>
        /// Ranks run from 1 to 21, three to a league, so there are seven leagues.
        /// </summary>
        public const int RANKS_COUNT = 21;
        public const int RANKS_IN_LEAGUE = 3;

        private DataManager.BalconomyDataManager.Economy Economy
        {
            get { return Singleton.DataManager.BalconomyManager.Data.economy; }
        }

        private static float PowerFunction(DataManager.BalconomyDataManager.PowerFunctionDescription desc, float x)
        {
            return desc.powerFunctionParamA * Mathf.Pow(x, desc.powerFunctionParamB) + desc.powerFunctionParamC;
        }

        /// <summary>
        /// Gold price of a cloud: the cloud price curve at the cloud's ID (cloud 0 is free and never
        /// sold).
        /// </summary>
        public int GetCloudPrice(int cloudID)
        {
            return Mathf.CeilToInt(PowerFunction(Economy.cloudPricesCurveDesc, cloudID));
        }

        /// <summary>
        /// Gems for the given amount of gold or mana: the exchange curve at the amount, rounded up;
        /// nothing to buy costs nothing.
        /// </summary>
        public int GetExchangeRescourcesGemsCost(float resources)
        {
            if (resources <= 0f)
            {
                return 0;
            }
            return Mathf.CeilToInt(PowerFunction(Economy.exchangeGemsRateSettings, resources));
        }

        /// <summary>
        /// Gems to finish at once what still needs the given seconds: the immediate-finish curve at
        /// the minutes left, times the multiplier (ammo production passes the balconomy's
        /// projectileProductionHardCostMultiplier, the rest 1), rounded up. Nothing left costs
        /// nothing.
        /// </summary>
        public int GetImmediateFinishGemsConst(float secondsLeft, float multiplier)
        {
            if (secondsLeft <= 0f)
            {
                return 0;
            }
            return Mathf.CeilToInt(PowerFunction(Economy.immediateFinishSettings, secondsLeft / 60f) * multiplier);
        }

        /// <summary>
        /// Trophies needed for a rank: rank 1 needs none, rank r the rank curve at r - 1.
        /// </summary>
        public int GetRequiredTrophiesForRank(int rank)
        {
            if (rank <= 1)
            {
                return 0;
            }
            return Mathf.RoundToInt(PowerFunction(Economy.rankLevelsSettings, rank - 1));
        }

        /// <summary>
        /// The highest rank (1 to 21) whose required trophies the count reaches.
        /// </summary>
        public int GetPlayerRankByTrophies(int trophies)
        {
            int rank = 1;
            while (rank < RANKS_COUNT && trophies >= GetRequiredTrophiesForRank(rank + 1))
            {
                rank++;
            }
            return rank;
        }

        /// <summary>
        /// League 1 to 7 of the rank the trophies give; ranks 1-3 are league 1, 4-6 league 2, ...
        /// </summary>
        public int GetPlayerLeagueByTrophies(int trophies)
        {
            return (GetPlayerRankByTrophies(trophies) - 1) / RANKS_IN_LEAGUE + 1;
        }

        /// <summary>
        /// Trophies needed for a league: those of the league's first rank.
        /// </summary>
        public int GetRequiredTrophiesForLeague(int league)
        {
            return GetRequiredTrophiesForRank((league - 1) * RANKS_IN_LEAGUE + 1);
        }

        /// <summary>
        /// Localized title of a rank, lockit key RANK_TITLE_ plus the rank number.
        /// </summary>
        public string GetRankTitle(int rank)
        {
            return Singleton.TextManager.GetText("RANK_TITLE_" + rank);
        }

        public string GetRankTitleByTrophies(int trophies)
        {
            return GetRankTitle(GetPlayerRankByTrophies(trophies));
        }

        /// <summary>
        /// Price of a new opponent search (balconomy playerSearchCost).
        /// </summary>
        public int GetSearchNewPlayerPrice()
        {
            return Economy.playerSearchCost;
        }

        /// <summary>
        /// True for a gem pack or bundle whose in-app ID is in the balconomy's in-app lists.
        /// </summary>
        public bool IsThisInAppPriceData(PriceBonusData pbd)
        {
            if (pbd == null || string.IsNullOrEmpty(pbd.InAppID))
            {
                return false;
            }
            if (pbd.PriceBonusDataType != PriceBonusData.PBDType.PBD_GEMS && pbd.PriceBonusDataType != PriceBonusData.PBDType.PBD_BUNDLE)
            {
                return false;
            }
            return Singleton.DataManager.BalconomyManager.Viewer.GetPriceBonusDataByInAppID(pbd.InAppID) != null;
        }
    }

    /// <summary>
    /// The device: its model and its size class, which picks the layout config
    /// (DataManager.DeviceConfigDataManager).
    /// </summary>
    public class DeviceDataViewer
    {
        public enum DeviceSize
        {
            TABLET,
            PHONE_BIG,
            PHONE_SMALL
        }

        /// <summary>
        /// Screens of this diagonal and up (in inches) are tablets, from PHONE_BIG_MIN_INCHES up
        /// big phones, smaller ones small phones.
        /// </summary>
        public const float TABLET_MIN_INCHES = 7.0f;
        public const float PHONE_BIG_MIN_INCHES = 5.0f;

        /// <summary>
        /// Without a known density the shape decides: screens narrower than 1.7 (long side over
        /// short side, as 4:3 and 16:10) are tablets, and phones with a shorter side below 720
        /// pixels are small.
        /// </summary>
        public const float PHONE_MIN_ASPECT = 1.7f;
        public const int PHONE_BIG_MIN_SHORT_SIDE = 720;

        /// <summary>
        /// The smallest screen the layouts are made for (480 x 320).
        /// </summary>
        public const int MIN_SHORT_SIDE = 320;
        public const int MIN_LONG_SIDE = 480;

        public string GetDevice()
        {
            return SystemInfo.deviceModel;
        }

        public DeviceSize GetDeviceSize()
        {
            int shortSide = Mathf.Min(Screen.width, Screen.height);
            int longSide = Mathf.Max(Screen.width, Screen.height);

            if (Screen.dpi > 0f)
            {
                float inches = Mathf.Sqrt((float)shortSide * shortSide + (float)longSide * longSide) / Screen.dpi;
                if (inches >= TABLET_MIN_INCHES)
                {
                    return DeviceSize.TABLET;
                }
                return inches >= PHONE_BIG_MIN_INCHES ? DeviceSize.PHONE_BIG : DeviceSize.PHONE_SMALL;
            }

            if (shortSide <= 0 || (float)longSide / shortSide < PHONE_MIN_ASPECT)
            {
                return DeviceSize.TABLET;
            }
            return shortSide < PHONE_BIG_MIN_SHORT_SIDE ? DeviceSize.PHONE_SMALL : DeviceSize.PHONE_BIG;
        }

        public bool IsThisDeviceSupported()
        {
            return Mathf.Min(Screen.width, Screen.height) >= MIN_SHORT_SIDE
                && Mathf.Max(Screen.width, Screen.height) >= MIN_LONG_SIDE;
        }
    }

    /// <summary>
    /// The build: version and compile date of the game's assembly.
    /// </summary>
    public class SystemDataViewer
    {
        public string GetApllicationVersion()
        {
            return typeof(DataViewer).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Last write time (UTC) of the game's assembly file, empty when the assembly has no file.
        /// </summary>
        public string GetCompilationDateString()
        {
            string location = typeof(DataViewer).Assembly.Location;
            if (string.IsNullOrEmpty(location) || !File.Exists(location))
            {
                return string.Empty;
            }
            return File.GetLastWriteTimeUtc(location).ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
        }

        /// <summary>
        /// Build and device lines, appended to error reports.
        /// </summary>
        public string GetBuildDescription()
        {
            return "Version: " + GetApllicationVersion() + "\n"
                 + "Build date: " + GetCompilationDateString() + "\n"
                 + "Branch: " + Singleton.DataViewer.MercurialData.GetBranch() + "\n"
                 + "Changeset: " + Singleton.DataViewer.MercurialData.GetChangeset() + "\n"
                 + "Device: " + Singleton.DataViewer.DeviceData.GetDevice() + "\n"
                 + "OperatingSystem: " + SystemInfo.operatingSystem;
        }
    }

    /// <summary>
    /// Branch and changeset the build was made from, read from the "branch:" and "changeset:" lines
    /// of the text asset at PathData.MercurialDataPath; "unknown" where the asset or line is
    /// missing.
    /// </summary>
    public class MercurialDataViewer
    {
        private const string UNKNOWN = "unknown";

        public string GetBranch()
        {
            return GetValue("branch:");
        }

        public string GetChangeset()
        {
            return GetValue("changeset:");
        }

        private string GetValue(string key)
        {
            TextAsset asset = Resources.Load<TextAsset>(DataManager.PathData.MercurialDataPath);
            if (asset == null || asset.text == null)
            {
                return UNKNOWN;
            }

            foreach (string line in asset.text.Split('\n'))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                {
                    return trimmed.Substring(key.Length).Trim();
                }
            }
            return UNKNOWN;
        }
    }

    /// <summary>
    /// Where room and item prefabs lie under Resources. The theme path holds items; rooms lie in
    /// one folder per mode (Edit in the home castle, Battle where a castle is attacked, scouted or
    /// replayed, Gui for room pictures in popups). PrefabData (XML/Prefabs/prefabData) maps a UID to
    /// its path inside these folders; an unlisted UID is its own path.
    /// </summary>
    public class PrefabDataViewer
    {
        public const string THEME_PATH = "Prefabs/Castle";
        public const string ROOMS_PATH = "Prefabs/Castle/Rooms/";

        public string GetRelativePrefabPath(string uid)
        {
            DataObjects.UidFileRecord record = Singleton.DataManager.PrefabList.Find(x => x.name == uid);
            return (record != null && !string.IsNullOrEmpty(record.value)) ? record.value : uid;
        }

        public string GetPathForCurrentTheme()
        {
            return THEME_PATH;
        }

        public string GetCommonPathForCurrentMode()
        {
            return IsPlayMode() ? DataManager.PathData.CommonPlayPath : DataManager.PathData.CommonEditPath;
        }

        public string UidToPrefabPathForCurrentMode(string roomUID, bool guiMode)
        {
            string modeFolder = guiMode ? "Gui" : (IsPlayMode() ? "Battle" : "Edit");
            return ROOMS_PATH + modeFolder + "/" + GetRelativePrefabPath(roomUID);
        }

        private bool IsPlayMode()
        {
            ScenesManager.ESceneType scene = Singleton.ScenesManager.GetSceneType();
            return scene == ScenesManager.ESceneType.SCENE_BATTLE
                || scene == ScenesManager.ESceneType.SCENE_REPLAY
                || scene == ScenesManager.ESceneType.SCENE_SCOUT;
        }
    }

    /// <summary>
    /// The range an object can be scaled in: from DefaultManipulatorScaleLimited.minScale (or
    /// DEFAULT_MIN_SCALE without one) up to DEFAULT_MAX_SCALE.
    /// </summary>
    public class PropertiesViewer
    {
        public const float DEFAULT_MIN_SCALE = 0.5f;
        public const float DEFAULT_MAX_SCALE = 2.0f;

        public Vector3 GetObjectMinimumScale(GameObject go)
        {
            DefaultManipulatorScaleLimited limited = go.GetComponent<DefaultManipulatorScaleLimited>();
            float min = (limited != null) ? limited.minScale : DEFAULT_MIN_SCALE;
            return new Vector3(min, min, 1f);
        }

        public Vector3 GetObjectMaximumScale(GameObject go)
        {
            float min = GetObjectMinimumScale(go).x;
            float max = Mathf.Max(DEFAULT_MAX_SCALE, min + 1f);
            return new Vector3(max, max, 1f);
        }
    }

    public class RenderPriorityDataViewer
    {
        /// <summary>
        /// The summed render priority offset of the object's nearest ComponentRenderPriorityOffset
        /// (on the object or its closest ancestor) and that component's ancestors; 0 without one.
        /// </summary>
        public int GetGlobalOffestInLayer(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                ComponentRenderPriorityOffset offset = t.gameObject.GetComponent<ComponentRenderPriorityOffset>();
                if (offset != null)
                {
                    return offset.GetGlobalOffestInLayer();
                }
            }
            return 0;
        }
    }

    public class LayerDataViewer
    {
        /// <summary>
        /// Screenshots show every layer but the menus (GUI_MENU).
        /// </summary>
        public int ScreenShootCullingMask
        {
            get
            {
                int guiLayer = LayerMask.NameToLayer("GUI_MENU");
                return guiLayer >= 0 ? ~(1 << guiLayer) : ~0;
            }
        }
    }

    /// <summary>
    /// Text key and kind of each predefined message. The lockit key is the message's name (as
    /// MESSAGE_LOGIN_TO_SHORT); questions get yes/no, errors a close button, the rest OK.
    /// </summary>
    public class MessagePopupDescriptionViewer
    {
        public string GetMessagText(MessagePopup.EMenuMassage message)
        {
            return message.ToString();
        }

        public MessagePopup.EMessegeType GetMessageType(MessagePopup.EMenuMassage message)
        {
            switch (message)
            {
                // Callers answer these with yes (retry or send) or no.
                case MessagePopup.EMenuMassage.MESSAGE_IN_APP_PURCHASE_FAILED:
                case MessagePopup.EMenuMassage.MESSAGE_RETRY_INAPP_PURCHASE_QUESTION:
                case MessagePopup.EMenuMassage.MESSAGE_SEND_EMAIL_TO_SUPPORT:
                case MessagePopup.EMenuMassage.MESSAGE_RATE_APP:
                case MessagePopup.EMenuMassage.MESSAGE_HIGHSCORE_BEAT_PUBLISH_QUESTION:
                case MessagePopup.EMenuMassage.MESSAGE_CONFIRM_DELETE_LEVEL:
                case MessagePopup.EMenuMassage.MESSAGE_CONFIRM_DELETE_COMMENT:
                case MessagePopup.EMenuMassage.MESSAGE_DO_YOU_WANT_TO_PERFORM_FIRST_PUBLISH:
                case MessagePopup.EMenuMassage.MESSAGE_DO_YOU_WANT_TO_PERFORM_REPUBLISH_FROM_LEVEL:
                case MessagePopup.EMenuMassage.MESSAGE_LEAVE_LEVEL_CREATION:
                case MessagePopup.EMenuMassage.MESSAGE_LEAVE_CREATION_WITHOUT_SAVE:
                case MessagePopup.EMenuMassage.MESSAGE_DELETE_ITEM_PERMANENTLY:
                    return MessagePopup.EMessegeType.MESSAGE_QUESTION;
            }

            string name = message.ToString();
            if (name.Contains("ERROR") || name.Contains("FAILED") || message == MessagePopup.EMenuMassage.MESSAGE_HACK || message == MessagePopup.EMenuMassage.MESSAGE_BAN)
            {
                return MessagePopup.EMessegeType.MESSAGE_ERROR;
            }
            return MessagePopup.EMessegeType.MESSAGE_INFO;
        }
    }

    public class PlatformShopLinksViewer
    {
        /// <summary>
        /// The app's page in the platform store (the same page StoryManager sends raters to).
        /// </summary>
        public string GetPlatformShopLinkToApp()
        {
            return Singleton.StoryManager.GetReviewLink();
        }
    }

    public EconomyDataViewer EconomyData { get { return _economyData; } }
    private EconomyDataViewer _economyData = new EconomyDataViewer();

    public DeviceDataViewer DeviceData { get { return _deviceData; } }
    private DeviceDataViewer _deviceData = new DeviceDataViewer();

    public SystemDataViewer SystemData { get { return _systemData; } }
    private SystemDataViewer _systemData = new SystemDataViewer();

    public MercurialDataViewer MercurialData { get { return _mercurialData; } }
    private MercurialDataViewer _mercurialData = new MercurialDataViewer();

    public PrefabDataViewer PrefabData { get { return _prefabData; } }
    private PrefabDataViewer _prefabData = new PrefabDataViewer();

    public PropertiesViewer Properties { get { return _properties; } }
    private PropertiesViewer _properties = new PropertiesViewer();

    public RenderPriorityDataViewer RenderPriorityData { get { return _renderPriorityData; } }
    private RenderPriorityDataViewer _renderPriorityData = new RenderPriorityDataViewer();

    public LayerDataViewer LayerData { get { return _layerData; } }
    private LayerDataViewer _layerData = new LayerDataViewer();

    public MessagePopupDescriptionViewer MessagePopupDescription { get { return _messagePopupDescription; } }
    private MessagePopupDescriptionViewer _messagePopupDescription = new MessagePopupDescriptionViewer();

    public PlatformShopLinksViewer PlatformShopLinks { get { return _platformShopLinks; } }
    private PlatformShopLinksViewer _platformShopLinks = new PlatformShopLinksViewer();
}
