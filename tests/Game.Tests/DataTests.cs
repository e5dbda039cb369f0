using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.Json.Nodes;
using Prime31;
using UnityEngine;
using Xunit;
using PathData = DataManager.PathData;

namespace Game.Tests
{
    /// <summary>Credentials and cloud restore, settings, localization, balconomy, profile sync, device layout.</summary>
    public class DataTests
    {
        /// <summary>
        /// Login saves the account in credentials.xml with a copy; the next launch, its primary file
        /// broken, logs in with the account from the copy and mends the primary.
        /// </summary>
        [Fact]
        public void CredentialsAreSavedWithACopyAndTheNextLaunchLogsInWithThem()
        {
            string saved, userId;
            using (BootedGame game = new BootedGame())
            {
                userId = (string)game.Server.Profile["userId"];
                saved = File.ReadAllText(PathData.CredentialsDataFile);
                Assert.Contains("<name>" + userId + "</name>", saved);
                Assert.Equal(saved, File.ReadAllText(PathData.CredentialsDataFileCopy));
            }
            using (BootedGame game = Relaunch("broken", saved))
            {
                JsonObject login = LastLogin(game);
                Assert.Equal(userId, (string)login["name"]);
                Assert.False(string.IsNullOrEmpty((string)login["password"]));
                Assert.Contains("<name>" + userId + "</name>", File.ReadAllText(PathData.CredentialsDataFile));
            }
        }

        /// <summary>
        /// Rules: an unversioned credentials file is converted and logs in with its account; an account
        /// the server does not know (AUTH_FAILED) is cleared and a new one is made and saved.
        /// </summary>
        [Fact]
        public void UnversionedCredentialsConvertAndUnknownAccountStartsAfresh()
        {
            string userId;
            using (BootedGame game = new BootedGame(false))
            {
                userId = (string)game.Server.Profile["userId"];
            }
            string unversioned = "<credentialsData><credentials><id>x</id><name>" + userId + "</name><email /><pass>old-pass</pass>"
                + "<useFacebook>false</useFacebook><firstTimeLogAsFacebookUser>false</firstTimeLogAsFacebookUser></credentials></credentialsData>";
            using (BootedGame game = Relaunch(unversioned, null))
            {
                JsonObject login = LastLogin(game);
                Assert.Equal(userId, (string)login["name"]);
                Assert.Equal("old-pass", (string)login["password"]);
                Assert.Contains("<credentials version=\"1\"", File.ReadAllText(PathData.CredentialsDataFile));
            }

            string stranger = "<credentials version=\"1\"><cloudCredentials><id>x</id><name>stranger</name><pass>p</pass></cloudCredentials></credentials>";
            using (BootedGame game = Relaunch(stranger, null))
            {
                Assert.Equal(new[] { "stranger", string.Empty }, game.Server.Posted.Where(p => p.Route == "init").Select(p => (string)p.Body["name"]));
                Assert.Contains("<name>" + userId + "</name>", File.ReadAllText(PathData.CredentialsDataFile));
                Assert.DoesNotContain("<pass>p</pass>", File.ReadAllText(PathData.CredentialsDataFile));
            }
        }

        /// <summary>
        /// Cloud restore: the account saved to the Play Games snapshot is offered back on a device that
        /// holds another account; yes restores it and restarts the login. A snapshot of any other type is refused.
        /// </summary>
        [Fact]
        public void SnapshotRestoresTheSavedAccountAndRefusesOtherTypes()
        {
            using (MainSceneHost host = new MainSceneHost())
            {
                BootedGame game = host.Game;
                DataManager.CredentialsManager credentials = Singleton.DataManager.Credentials;
                string id = credentials.Id, name = credentials.Name, password = credentials.Password;
                SnapshotHelper.LogInUser();
                SnapshotHelper.SaveCredentials();
                credentials.SaveCloudCredentials("other-id", "other-name", string.Empty, "other-pass", false);

                SnapshotHelper.Synchronize();
                MessagePopup popup = Singleton.GuiManager.Popups.MessagePopup;
                game.RunUntil(() => popup.IsShow(), 60);
                popup.gameObject.transform.Find("buttonOk").GetComponent<GUIWidgetInput>().OnClick();
                game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_APPLICATION_START, 300);
                Assert.Equal(new[] { id, name, password }, new[] { credentials.Id, credentials.Name, credentials.Password });

                using (MemoryStream stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, new System.Collections.Generic.List<string> { "not", "credentials" });
                    PlayGameServices.saveSnapshot("snapshot_production", true, stream.ToArray(), string.Empty, GPGSnapshotConflictPolicy.LongestPlaytime);
                }
                Assert.Throws<SerializationException>(() => SnapshotHelper.LoadCredentials());
                Assert.Equal(id, credentials.Id);
            }
        }

        /// <summary>
        /// A setting and a temporary preference (music muted, saved encrypted when the app pauses)
        /// are there again at the next launch.
        /// </summary>
        [Fact]
        public void SettingsAndTemporaryPreferencesOutliveTheSession()
        {
            string prefs, temporary;
            using (BootedGame game = new BootedGame())
            {
                Singleton.ApplicationSettings.SetFloat(ApplicationSettingsManager.Settings.f_musicVolume, 0.25f);
                Singleton.DataManager.TemporaryManager.Writer.SetMusicMuted(true);
                EngineLoop.Pause(true);
                temporary = File.ReadAllText(PathData.TemporaryDataFilePathEcr);
                Assert.DoesNotContain("muteMusic", temporary);
                prefs = File.ReadAllText(Path.Combine(game.DataFolder, "PlayerPrefs.json"));
            }
            using (BootedGame game = RelaunchWith(prefs, temporary, null))
            {
                Assert.Equal(0.25f, Singleton.ApplicationSettings.GetFloat(ApplicationSettingsManager.Settings.f_musicVolume));
                Assert.True(Singleton.DataManager.TemporaryManager.Viewer.IsMusicMuted());
            }
        }

        /// <summary>
        /// Rules: a stored -1 reads as the default and only values above 0 as true; settings of an older
        /// version are wiped and seeded again from the defaults; a temporary file that does not decrypt gives
        /// way to its copy.
        /// </summary>
        [Fact]
        public void SettingsVersionBoolRuleAndTemporaryCopy()
        {
            string prefs, temporary;
            using (BootedGame game = new BootedGame())
            {
                ApplicationSettingsManager settings = Singleton.ApplicationSettings;
                ApplicationSettingsManager.Settings key = ApplicationSettingsManager.Settings.b_logTexturesInMemory;
                settings.SetInt(key, -1);
                Assert.True(settings.GetBool(key, true));
                settings.SetInt(key, -2);
                Assert.False(settings.GetBool(key, true));
                settings.SetInt(key, 2);
                Assert.True(settings.GetBool(key));

                settings.SetFloat(ApplicationSettingsManager.Settings.f_musicVolume, 0.25f);
                PlayerPrefs.SetFloat("b_version", 0.5f);
                PlayerPrefs.Save();
                Singleton.DataManager.TemporaryManager.Writer.SetMusicMuted(true);
                EngineLoop.Pause(true);
                temporary = File.ReadAllText(PathData.TemporaryDataFilePathEcr);
                prefs = File.ReadAllText(Path.Combine(game.DataFolder, "PlayerPrefs.json"));
            }
            using (BootedGame game = RelaunchWith(prefs, "not encrypted by the game", temporary))
            {
                Assert.Equal(1f, Singleton.ApplicationSettings.GetFloat(ApplicationSettingsManager.Settings.f_musicVolume));
                Assert.Equal(0, Singleton.ApplicationSettings.GetInt(ApplicationSettingsManager.Settings.b_logTexturesInMemory));
                Assert.True(Singleton.DataManager.TemporaryManager.Viewer.IsMusicMuted());
            }
        }

        /// <summary>
        /// The profile is pushed to the server only with the profile-update switch on, and then carries
        /// the writer's changes: trophies never below 0, achievement progress only rising.
        /// </summary>
        [Fact]
        public void ProfilePushCarriesWriterRulesOnlyWhenSwitchedOn()
        {
            using (MainSceneHost host = new MainSceneHost())
            {
                BootedGame game = host.Game;
                DataManager.ProfileDataManager profile = Singleton.DataManager.ProfileManager;
                profile.Writer.ChangeYourTrophies(-100000);
                profile.Writer.SetAchievementProgress("achivFortress", 5);
                profile.Writer.SetAchievementProgress("achivFortress", 3);
                profile.PushImmediatelyProfileData();
                EngineLoop.RunFrames(30);
                Assert.False(game.ServerGot("PUT /v6/userUpdate/me"));

                Singleton.ServerManager.debugUpdateProfile = true;
                // On a device whose culture writes dates with dots, the castle's times still go out in the
                // format the next load parses.
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    profile.PushImmediatelyProfileData();
                    // The server logs the request before it applies the body.
                    game.RunUntil(() => game.ServerGot("PUT /v6/userUpdate/me") && (int)game.Server.Profile["trophies"] == 0, 120);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                Assert.Equal(5, (int)game.Server.Profile["achievements"].AsArray().First(a => (string)a["id"] == "achivFortress")["currentProgress"]);
                JsonObject castle = game.Server.Profile["castle"].AsObject();
                string[] times = castle["roomsList"].AsArray().SelectMany(r => new[] { r["buildingStartTimestamp"], r["lastCollectTime"] })
                    .Append(castle["ammoProductionStartTimestamp"]).Select(t => (string)t).Where(t => !string.IsNullOrEmpty(t)).ToArray();
                Assert.NotEmpty(times);
                Assert.All(times, t => DateTime.ParseExact(t, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>A launch with these settings and temporary data files (primary, copy; null: no file).</summary>
        private static BootedGame RelaunchWith(string prefs, string temporary, string temporaryCopy)
        {
            BootedGame game = new BootedGame(false);
            File.WriteAllText(Path.Combine(game.DataFolder, "PlayerPrefs.json"), prefs);
            Directory.CreateDirectory(PathData.TemporaryPath);
            WriteOrDelete(PathData.TemporaryDataFilePathEcr, temporary);
            WriteOrDelete(PathData.TemporaryDataCopyFilePathEcr, temporaryCopy);
            game.Host.CreateApplicationStartScene();
            Assert.True(game.Host.RunUntilMainSceneRequested(1800), "the game did not ask for mainScene");
            return game;
        }

        /// <summary>A launch with these credentials files on the device (null: no file).</summary>
        private static BootedGame Relaunch(string primary, string copy)
        {
            BootedGame game = new BootedGame(false);
            Directory.CreateDirectory(PathData.ProfilePath);
            WriteOrDelete(PathData.CredentialsDataFile, primary);
            WriteOrDelete(PathData.CredentialsDataFileCopy, copy);
            game.Host.CreateApplicationStartScene();
            Assert.True(game.Host.RunUntilMainSceneRequested(1800), "the game did not ask for mainScene");
            return game;
        }

        private static void WriteOrDelete(string path, string text)
        {
            if (text == null)
            {
                File.Delete(path);
            }
            else
            {
                File.WriteAllText(path, text);
            }
        }

        private static JsonObject LastLogin(BootedGame game)
        {
            return game.Server.Posted.Last(p => p.Route == "init").Body;
        }
    }

    /// <summary>
    /// One launch on a German tablet (device language and screen set before the game starts) for the jobs
    /// that read what the launch set up: localization, balconomy, device layout.
    /// </summary>
    public sealed class GermanTabletLaunch : System.IDisposable
    {
        public BootedGame Game { get; }

        public GermanTabletLaunch()
        {
            System.Environment.SetEnvironmentVariable("UNITY_STANDIN_LANGUAGE", "German");
            Screen.SetScreenSize(2048, 1536, 264f);
            Game = new BootedGame();
        }

        public void Dispose()
        {
            Game.Dispose();
            System.Environment.SetEnvironmentVariable("UNITY_STANDIN_LANGUAGE", null);
            Screen.SetScreenSize(1280, 720, 320f);
        }
    }

    /// <summary>Localization, balconomy and device layout on one launch.</summary>
    public class LaunchTests : IClassFixture<GermanTabletLaunch>
    {
        private readonly GermanTabletLaunch _launch;

        public LaunchTests(GermanTabletLaunch launch)
        {
            _launch = launch;
        }

        /// <summary>
        /// A device language without its own texts (German) loads the English texts, fills parameters,
        /// and still names German in the language the requests carry.
        /// </summary>
        [Fact]
        public void DeviceLanguageWithoutTextsFallsBackToEnglish()
        {
            TextManager texts = Singleton.TextManager;
            Assert.Equal(TextManager.ELockKitLanguages.GERMAN, texts.LoadedLanguage);
            Assert.Equal("de", ServerApi.GetISO6391LanguageCode());
            Assert.Equal("Requires Radar level 3", texts.GetTextParametrized("RADAR_LVL_REQUIRED", "Radar", "3"));
            Assert.Equal("NO_SUCH_TEXT", texts.GetText("NO_SUCH_TEXT"));
        }

        /// <summary>The balconomy the server sent at login answers the game's queries.</summary>
        [Fact]
        public void BalconomyFromLoginAnswersQueries()
        {
            DataManager.BalconomyDataManager.BalconomyDataViewer viewer = Singleton.DataManager.BalconomyManager.Viewer;
            JsonObject sent = _launch.Game.Server.Balconomy;
            JsonObject limit = sent["balance"]["roomLimits"].AsArray().OfType<JsonObject>().First(l => (string)l["roomTypeId"] == "treasuryVault");
            Assert.Equal((int)limit["throneLevelList"][1]["roomLimit"], viewer.GetRoomLimitForThroneAtLevel("treasuryVault", 2));
            Assert.Equal(0, viewer.GetRoomLimitForThroneAtLevel("noSuchRoom", 2));
            Assert.Equal((int)sent["balance"]["catapultParams"][0]["CatapultLevels"][1]["costValue"], viewer.GetCostOfThisUpgrade(2, (string)sent["balance"]["catapultParams"][0]["upgradeType"]));
            Assert.Equal((int)sent["economy"]["builderCosts"][1]["nextBuilderGemsCost"], viewer.GetBuilderGemsCostByCurrentBuilderCount(2));
            Assert.Equal((int)sent["economy"]["attackCosts"][2]["randomAttackCost"], viewer.GetRandomAttackCostByThroneRoomLevel(3));

            Assert.Equal(PriceBonusData.PBDType.PBD_GEMS, viewer.GetPriceBonusDataByInAppID("gems_small").PriceBonusDataType);
            Assert.Equal(PriceBonusData.PBDType.PBD_BUNDLE, viewer.GetPriceBonusDataByInAppID("bundle_starter").PriceBonusDataType);
            Assert.Null(viewer.GetPriceBonusDataByInAppID("no_such_product"));

            Singleton.DataManager.ProfileManager.Writer.SetAchievementProgress("achivFortress", 10);
            Assert.Equal(1, viewer.GetAchievementCurrentProgressStep("achivFortress"));
        }

        /// <summary>
        /// A tablet-sized screen gets the tablet layout, chosen once for the session; a big and a small
        /// phone get theirs.
        /// </summary>
        [Fact]
        public void DeviceLayoutFollowsTheScreen()
        {
            try
            {
                Assert.IsType<DataManager.DeviceConfigDataManager.ConfigTablet>(Singleton.DataManager.DeviceConfigManager.Data);
                Screen.SetScreenSize(1920, 1080, 440f);
                Assert.IsType<DataManager.DeviceConfigDataManager.ConfigTablet>(Singleton.DataManager.DeviceConfigManager.Data);
                Assert.IsType<DataManager.DeviceConfigDataManager.ConfigPhoneBig>(new DataManager.DeviceConfigDataManager().Data);
                Screen.SetScreenSize(960, 540, 240f);
                Assert.IsType<DataManager.DeviceConfigDataManager.ConfigPhoneSmall>(new DataManager.DeviceConfigDataManager().Data);
            }
            finally
            {
                Screen.SetScreenSize(2048, 1536, 264f);
            }
        }
    }
}
