/*
 * Central table of file, folder and resource paths, filled once by the static constructor, which
 * runs before the first access to any member. Paths built from Application.persistentDataPath or
 * temporaryCachePath are absolute device paths for file input and output. Relative strings such as
 * BundleConfigXMLPath and MissingObjectPathName are passed to Resources.Load without a file
 * extension. Other managers read these values, for example CredentialsManager its four credentials
 * paths and BundlesDataManager its checksum path.
 */
using System.IO;
using UnityEngine;

public partial class DataManager
{
    /// <summary>
    /// Contains information about path of data files.
    /// </summary>
    public class PathData
    {
        //NOTE: Resources paths shouldn't be changed in perspective of persistent xml files
        static PathData()
        {
            // The names ending in PathName in this group end with a slash, so callers can append a
            // file name directly.
            LevelPrefabPathName = "XML/LevelPrefabs/";
            LevelPrefabListFilename = "levelPrefabs";

            ParallaxPathName = "XML/Parallaxes/";

            ThemeListFilename = "themes";

            EmptyLevelFullPath = "XML/LevelPrefabs/empty"; // .xml at the end

            // Two forms of one file: an absolute path under the project's data folder, and a
            // Resources-relative form without its .txt extension.
            MercurialDataFullPath = Application.dataPath + "/Resources/XML/Mercurial/Mercurial.txt";
            MercurialDataPath = "XML/Mercurial/Mercurial"; // .txt at the end

            ObjectPathName = "XML/Objects/";
            ObjectListFilename = "objects";

            SoundPathName = "XML/Sounds/sounds";

            InventoryLayoutPathName = "XML/GUI/inventoryLayout";

            BrushPathName = "XML/GridTerrain/";
            BrushListFilename = "gridTerrainBrushes";

            ItemParticleColorsPathName = "XML/ItemParticles/";

            SpriteCollectionDataPathName = "SpriteCollectionData/";

            // Order matters here. The derived paths below read CreationsPathName and
            // CommunityCreationsPath, so those must be assigned first; otherwise null concatenates
            // as empty and UserCreationsPath would become just "/User".
            CreationsPathName = Application.persistentDataPath + "/Creations";
            UserCreationsPath = CreationsPathName + "/User";
            // Community data lives under the temporary cache folder, unlike user and story
            // creations, which live under persistent data.
            CommunityCreationsPath = Application.temporaryCachePath + "/Community";
            StoryCreationsPath = CreationsPathName + "/Story";
            // Plain and encrypted variants of the same cache file sit side by side, following the
            // same .xml and .ecr pattern as the temporary data and credentials files.
            CommunityCacheDataFile = CommunityCreationsPath + "/cacheFile.xml";
            CommunityCacheDataFileEcr = CommunityCreationsPath + "/cacheFile.ecr";

            WhatsNewMetaPath = Application.temporaryCachePath + "/WhatsNew";
            WhatsNewMetaFileName = WhatsNewMetaPath + "/whatsNewMeta.txt";
            // A remote server address, not a local path.
            WhatsNewFileServerPath = "http://content.example/economy/whatsNew.jpg";

            CampaignsCreationsPath = "BuiltInCreations";

            MissingThumbnailPathName = "Textures/Common/missingThumbnail";
            LogsPathName = Application.persistentDataPath + "/Logs";

            // PrefabsLoader loads MissingObjectPathName whenever a prefab lookup fails.
            MissingObjectPathName = "Prefabs/Common/Objects/Edit/Advanced/missingObject";
            CrossObjectPathName = "Prefabs/Common/Objects/Edit/Advanced/cross";

            // ProfilePath must be set before the credentials paths further down, which are built
            // from it.
            ProfilePath = Application.persistentDataPath + "/Profile";

            ReplayPath = Application.temporaryCachePath + "/Replays";
            ReplayDataFilePath = ReplayPath + "/replayData";

            // TemporaryPath resolves to the same folder as ProfilePath, so temporary data and
            // credentials files share one directory.
            TemporaryPath = Application.persistentDataPath + "/Profile";
            TemporaryDataFilePath = TemporaryPath + "/temporaryData.xml";
            TemporaryDataFilePathEcr = TemporaryPath + "/temporaryData.ecr";
            TemporaryDataCopyFilePath = TemporaryPath + "/temporaryDataCopy.xml";
            TemporaryDataCopyFilePathEcr = TemporaryPath + "/temporaryDataCopy.ecr";
            // Resources-relative, unlike the absolute temporary data paths above it.
            TemporaryDataBuildInFilePath = "XML/Profile/temporaryData";

            ApplicationSettingsPath = Application.persistentDataPath + "/Settings";
            ApplicationSettingsFilePath = ApplicationSettingsPath + "/applicationSettings.xml";
            // ApplicationSettingsDefaultFilePath is Resources-relative, while the settings folder
            // and file above it are absolute.
            ApplicationSettingsDefaultFilePath = "XML/ApplicationSettings/applicationSettings";

            InviteMessageTemplatesBuiltinResource = "XML/Invites/inviteTemplates"; // .xml at the end

            // A main file and a backup copy, each in a plain .xml and an encrypted .ecr form.
            // CredentialsManager picks one pair by its encryption flag and deletes the other pair.
            CredentialsDataFile = ProfilePath + "/credentials.xml";
            CredentialsDataFileEcr = ProfilePath + "/credentials.ecr";
            CredentialsDataFileCopy = ProfilePath + "/credentialsCopy.xml";
            CredentialsDataFileCopyEcr = ProfilePath + "/credentialsCopy.ecr";

            // External links and a share tag, not file paths.
            InviteAppleAppstoreCreateriaLinkSMS = "http://invite-sms.example";
            InviteAppleAppstoreCreateriaLinkMail = "http://invite-mail.example";

            ShareAppLink = "http://get.app.example";

            ShareAppHashTag = "#createrria";

            CommonPlayPath = "Prefabs/Common/Objects/Play";

            CommonEditPath = "Prefabs/Common/Objects/Edit";

            PrefabDataFile = "XML/Prefabs/prefabData";

            GUIParticlePath = "Prefabs/Common/Particles";

            PopupsPath = "Prefabs/GUI/Popups/";
            PagesPath = "Prefabs/GUI/Pages/";

            // Nested under CommunityCreationsPath, so it is also in the temporary cache folder and
            // must stay after that assignment.
            CommunityServerCachePath = CommunityCreationsPath + "/Cache";

            SharedTextureCachePath = "Prefabs/Common/Shared";

            // Resources-relative; BundlesDataManager loads it as a TextAsset.
            BundleConfigXMLPath = "XML/Bundles/checksum";

            NotificationCachePath = Application.persistentDataPath + "/Notification";
        }

        /// <summary>
        /// Only parallaxName is joined to ParallaxPathName. Path.Combine adds no separator because
        /// the base already ends with a slash, so ("any", "hills") gives "XML/Parallaxes/hills".
        /// </summary>
        public static string GetParallaxPath(string themeName, string parallaxName)
        {
            return Path.Combine(PathData.ParallaxPathName, parallaxName);
        }

        /// <summary>
        /// Returns one fixed string whatever theme is passed.
        /// </summary>
        public static string GetDefaultParallaxPath(string themeName)
        {
            return "null parallax - ask dratania";
        }

        #region PathData
        /// <summary>
        /// Each property has a private setter, so only code in this class can change it, and the
        /// static constructor is the only place here that assigns them.
        /// </summary>
        public static string LevelPrefabPathName { get; private set; }
        public static string LevelPrefabListFilename { get; private set; }
        public static string ParallaxPathName { get; private set; }
        public static string ThemeListFilename { get; private set; }
        public static string MercurialDataFullPath { get; private set; }
        public static string MercurialDataPath { get; private set; }
        public static string ObjectPathName { get; private set; }
        public static string ObjectListFilename { get; private set; }
        public static string SoundPathName { get; private set; }
        public static string InventoryLayoutPathName { get; private set; }
        public static string BrushPathName { get; private set; }
        public static string BrushListFilename { get; private set; }
        public static string ItemParticleColorsPathName { get; private set; }

        public static string EmptyLevelFullPath { get; private set; } // path must be relative to Resources folder

        public static string SpriteCollectionDataPathName { get; private set; }
        public static string CreationsPathName { get; private set; }
        public static string UserCreationsPath { get; private set; }
        public static string CommunityCreationsPath { get; private set; }
        public static string StoryCreationsPath { get; private set; }
        public static string CommunityCacheDataFile { get; private set; }
        public static string CommunityCacheDataFileEcr { get; private set; }
        public static string WhatsNewMetaPath { get; private set; }
        public static string WhatsNewMetaFileName { get; private set; }
        public static string WhatsNewFileServerPath { get; private set; }
        public static string StreamingCreationsPath { get; private set; }
        public static string BlobContainerName { get; private set; }
        public static string LogsPathName { get; private set; }
        public static string MissingThumbnailPathName { get; private set; }
        public static string MissingObjectPathName { get; private set; }
        public static string CrossObjectPathName { get; private set; }
        public static string ProfilePath { get; private set; }
        public static string ReplayPath { get; private set; }
        public static string ReplayDataFilePath { get; private set; }

        public static string TemporaryPath { get; private set; }
        public static string TemporaryDataFilePath { get; private set; }
        public static string TemporaryDataFilePathEcr { get; private set; }
        public static string TemporaryDataCopyFilePath { get; private set; }
        public static string TemporaryDataCopyFilePathEcr { get; private set; }
        public static string TemporaryDataBuildInFilePath { get; private set; }

        public static string ApplicationSettingsPath { get; private set; }
        public static string ApplicationSettingsFilePath { get; private set; }
        public static string ApplicationSettingsDefaultFilePath { get; private set; }
        public static string InviteMessageTemplatesBuiltinResource { get; private set; }
        public static string CredentialsDataFile { get; private set; }
        public static string CredentialsDataFileEcr { get; private set; }
        public static string CredentialsDataFileCopy { get; private set; }
        public static string CredentialsDataFileCopyEcr { get; private set; }
        public static string InviteAppleAppstoreCreateriaLinkSMS { get; private set; }
        public static string InviteAppleAppstoreCreateriaLinkMail { get; private set; }
        public static string ShareAppLink { get; private set; }
        public static string ShareAppHashTag { get; private set; }
        public static string CommonPlayPath { get; private set; }
        public static string CommonEditPath { get; private set; }
        public static string GUIParticlePath { get; private set; }
        public static string PopupsPath { get; private set; }
        public static string PagesPath { get; private set; }
        public static string PrefabDataFile { get; private set; }
        public static string CommunityServerCachePath { get; private set; }
        public static string CampaignsCreationsPath { get; private set; }
        public static string SharedTextureCachePath { get; private set; }
        public static string BundleConfigXMLPath { get; private set; }
        public static string NotificationCachePath { get; private set; }
        #endregion
    }
}
