using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.Json.Nodes;
using Ionic.Zlib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Recording and uploading a battle replay, getting it back and playing it.</summary>
    public class ReplayTests
    {
        /// <summary>
        /// For an attack and for a defence: a battle's end saves its replay (XML and gzip binary) and uploads those
        /// bytes to postReplay under the battle's fight id. A defence's replay is the one its attacker's game
        /// recorded of the player's castle: here Rowan holds a copy of the player's castle and the server's defence
        /// names the replay of the player's first fight (fight-1), so the defence tab's ReplayButton opens
        /// replayScene with every room of the player's castle in Battle mode.
        /// </summary>
        [Fact]
        public void BattleReplayIsUploadedAndADefencesReplayShowsThePlayersCastle()
        {
            using (SceneHost host = new SceneHost(server =>
            {
                server.Players.Single(p => (string)p["user"]["userId"] == "player2")["castle"] = server.Profile["castle"].DeepClone();
                server.Fights.Single(f => (string)f["_id"] == "fight-defence-1")["replay"] = "fight-1";
            }))
            {
                SummaryPopup summary = MapBattleTests.EndBattle(host, MapBattleTests.Attack(host, MapBattleTests.OpenMap(host)[1]));
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/postReplay"));
                Assert.True(File.Exists(DataManager.PathData.ReplayDataFilePath + ".xml"));
                JsonObject posted = host.Game.Server.Posted.Last(p => p.Route == "postReplay").Body;
                Assert.Equal("fight-1", (string)posted["fightHistoryId"]);
                byte[] uploaded = posted["replay"].AsArray().Select(b => (byte)(int)b).ToArray();
                Assert.Equal(File.ReadAllBytes(DataManager.PathData.ReplayDataFilePath + ".dat"), uploaded);
                host.Main.ClickPopupButton(summary, "buttonOK");
                host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                host.Main.CloseShownPopups();

                host.Main.Click(Object.FindObjectOfType<MapSceneLayout>().NotificationButton);
                NotificationPopup popup = host.Main.ShownPopup<NotificationPopup>(PopupManager.EPopupType.NOTIFICATION_POPUP);
                host.Main.ClickPopupButton(popup, "buttonDefence");
                NotificationControl row = popup.SlideContainerDefence.GetComponentsInChildren<NotificationControl>().First(r => r.gameObject.activeSelf);
                Assert.Equal("Edda", row.PlayerNameLabel.GetTextFromLabel());
                host.Main.Click(row.ReplayButton);
                host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_REPLAY);
                Assert.True(host.Game.ServerGot("GET /v6/getReplay?replayId=fight-1"));
                Assert.Equal(Singleton.DataManager.ProfileManager.JSONData.castle.roomsList.Count, Singleton.CastleManager.myCastle.Rooms.Count(r => r.GetComponent<BaseRoomBattle>() != null));
                Assert.Empty(host.Main.Exceptions);
            }
        }

        /// <summary>
        /// After an attack from the map, its row in the notifications' attack tab offers the replay;
        /// ReplayButton gets it (getReplay) and opens replayScene with the attacked castle rebuilt from the replay;
        /// buttonPlay plays it to the end, showing the battle's damage; buttonRestart plays it again with play and
        /// pause back, its second star flies in and lights, and buttonQuit goes back to the map with no exception logged.
        /// </summary>
        [Fact]
        public void ReplayOfAnAttackIsWatchedFromTheNotifications()
        {
            using (SceneHost host = new SceneHost())
            {
                BattleSceneLayout battle = MapBattleTests.Attack(host, MapBattleTests.OpenMap(host)[1]);
                GameObject stone = MapBattleTests.Shoot(host);
                MapBattleTests.Wreck(host, stone, DataManager.CastleDataManager.CastleData.RoomType.THRONE);
                MapBattleTests.Wreck(host, stone, DataManager.CastleDataManager.CastleData.RoomType.TREASURY_VAULT);
                SummaryPopup summary = MapBattleTests.EndBattle(host, battle);
                host.Game.RunUntil(() => FightNotificationLogic.GetList(NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK).Exists(n => n.Replay == "fight-1"));
                Assert.Equal("50%", summary.damageResult.GetTextFromLabel());
                host.Main.ClickPopupButton(summary, "buttonOK");
                host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                host.Main.CloseShownPopups();

                host.Main.Click(Object.FindObjectOfType<MapSceneLayout>().NotificationButton);
                NotificationPopup popup = host.Main.ShownPopup<NotificationPopup>(PopupManager.EPopupType.NOTIFICATION_POPUP);
                NotificationControl row = popup.SlideContainerAtack.GetComponentsInChildren<NotificationControl>().First(r => r.gameObject.activeSelf);
                Assert.Equal("Rowan", row.PlayerNameLabel.GetTextFromLabel());
                host.Main.Click(row.ReplayButton);
                host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_REPLAY);
                Assert.True(host.Game.ServerGot("GET /v6/getReplay?replayId=fight-1"));
                Assert.Equal(4, Singleton.CastleManager.myCastle.Rooms.Count);

                ReplaySceneLayout layout = Object.FindObjectOfType<ReplaySceneLayout>();
                Assert.Equal("Rowan", layout.EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyName").GetComponent<TextFieldExtension>().GetTextFromLabel());
                host.Main.Click(layout.buttonPlay);
                Assert.True(Singleton.ReplayManager.IsPlaying);
                host.Game.RunUntil(() => !Singleton.ReplayManager.IsPlaying, 3000);
                Assert.Contains("50%", layout.DamageResult.GetTextFromLabel());

                // Once over, only restart is offered; restarting plays it again with play and pause back.
                host.Game.RunUntil(() => layout.buttonRestart.activeSelf && !layout.buttonPlay.activeSelf && !layout.buttonPause.activeSelf);
                host.Main.Click(layout.buttonRestart);
                Assert.True(Singleton.ReplayManager.IsPlaying);
                Assert.True(layout.buttonPlay.activeSelf && layout.buttonPause.activeSelf && !layout.buttonRestart.activeSelf);
                host.Main.Click(layout.buttonPause);
                Assert.False(Singleton.ReplayManager.IsPlaying);
                host.Main.Click(layout.buttonPlay);
                host.Game.RunUntil(() => !Singleton.ReplayManager.IsPlaying, 3000);
                Assert.Contains("50%", layout.DamageResult.GetTextFromLabel());
                // The second star flies to its place and lights it.
                host.Game.RunUntil(() => layout.StarsContainer.GetComponent<BaseControlContainer>().GetChildByName("Star_2").GetComponent<tk2dSprite>().CurrentSprite.name == "star01");

                host.Main.Click(layout.myButtons[3]);
                host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                Assert.Empty(host.Main.Exceptions);
            }
        }

        /// <summary>An event log type from outside the game's assembly.</summary>
        [Serializable]
        public class ForeignEventLog : DataManager.ReplayDataManager.BasicEventLog
        {
        }

        private static byte[] GzipBinary(object data)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(memory, CompressionMode.Compress))
                {
                    new BinaryFormatter().Serialize(zip, data);
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Replay bytes are read through a binder that lets in only the game's own types, primitives, strings
        /// and lists of them: a replay holding an event of any other type is refused, the same replay with the
        /// game's own event loads.
        /// </summary>
        [Fact]
        public void ReplayBinderRefusesTypesOutsideTheAllowList()
        {
            DataManager.ReplayDataManager.ReplayData replay = new DataManager.ReplayDataManager.ReplayData();
            replay.EnemyDisplayName = "Rowan";
            replay.EventsLogList = new System.Collections.Generic.List<DataManager.ReplayDataManager.BasicEventLog> { new DataManager.ReplayDataManager.ScoreChangeEventLog { Score = 50 } };
            Assert.Equal("Rowan", new DataManager.ReplayDataManager().LoadReplayDataFromByteArray(GzipBinary(replay)).EnemyDisplayName);

            replay.EventsLogList.Add(new ForeignEventLog());
            Assert.ThrowsAny<Exception>(() => new DataManager.ReplayDataManager().LoadReplayDataFromByteArray(GzipBinary(replay)));
        }
    }
}
