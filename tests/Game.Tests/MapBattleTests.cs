using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 26-28 and 31: world map, scouting, starting an attack, the fight history.</summary>
    public class MapBattleTests
    {
        /// <summary>Job 26: buttonMap opens the map, which asks the server for the map and shows its slots.</summary>
        [Fact]
        public void MapButtonOpensMapThatRefreshesSlotsFromServer()
        {
            using (SceneHost host = new SceneHost())
            {
                // The server's map moved on since login: the refresh must bring it.
                host.Game.Server.Profile["map"][0]["user"]["username"] = "Wulfric";

                host.Main.Click("buttonMap");
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                host.Game.RunUntil(() => Singleton.DataManager.ProfileManager.JSONData.map[0].user.username == "Wulfric");

                Assert.True(host.Game.ServerGot("GET /v6/refreshMap"));
                MapSlot[] slots = Object.FindObjectOfType<MapManager>().mapSlots;
                Assert.Equal("Wulfric", slots[1].slotLabel.GetComponent<TextFieldExtension>().GetTextFromLabel());
                Assert.True(slots[4].HasSlotData() && slots[4].gameObject.activeSelf);
                // A slot the server does not fill is hidden; slot 0 (the player's castle) never is.
                Assert.False(slots[5].gameObject.activeSelf);
                Assert.True(slots[0].gameObject.activeSelf);
            }
        }

        /// <summary>
        /// Job 27: scouting a map slot's player (MapSlotContextPopup's buttonScout request) loads the enemy and
        /// opens scoutScene with the enemy's castle as the castle source.
        /// </summary>
        [Fact]
        public void ScoutLoadsEnemyAndOpensScoutScene()
        {
            using (SceneHost host = new SceneHost())
            {
                Usefull.Request.GetUserData("standin-user-3", BattleUserLogic.OnScoutUserDataComplete, BattleUserLogic.OnBattleUserDataError);
                host.Game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_SCOUT);

                Assert.True(host.Game.ServerGot("GET /v6/getUserData/standin-user-3"));
                Assert.Equal("Edda", Singleton.BattleManager.ScoutEnemyPlayerData.username);
                Assert.Equal(BattleManager.ScoutTypeEnum.MAP_SCOUT, Singleton.BattleManager.ScoutType);
                Assert.Equal(CastleManager.CastleSource.CASTLE_FROM_CLOUD, Singleton.CastleManager.GetCastleSource());
            }
        }

        /// <summary>
        /// Job 28: an attack from the map posts postStartBattle for the slot's player; the answer sets the enemy
        /// and trophies at stake and opens battleScene.
        /// </summary>
        [Fact]
        public void AttackPostsStartBattleAndOpensBattleScene()
        {
            using (SceneHost host = new SceneHost())
            {
                Singleton.BattleManager.BattleType = BattleManager.BattleTypeEnum.NORMAL;
                Usefull.Request.PostStartBattle("standin-user-2", "", BattleUserLogic.OnBattleUserDataComplete, BattleUserLogic.OnBattleUserDataError);
                host.Game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_BATTLE);

                GameServer.GameState.PostedBody start = host.Game.Server.Posted.Last(p => p.Route == "postStartBattle");
                Assert.Equal("standin-user-2", (string)start.Body["defenderId"]);
                Assert.Equal("Rowan", Singleton.BattleManager.GetEnemyPlayerName());
                // Server offer for 120 vs 100 trophies: 20 + (120 - 100) / 20 = 21; a win adds up to 3 stars.
                Assert.Equal(21 + 3, Singleton.BattleManager.GetMaxTrophiesToEarn());
            }
        }

        /// <summary>
        /// Job 31: the fight history got at login is split from the player's side: a fight the player defended
        /// goes to the defence list with the attacker as opponent; the attack list stays empty.
        /// </summary>
        [Fact]
        public void FightHistorySplitsAttacksAndDefences()
        {
            using (SceneHost host = new SceneHost())
            {
                Assert.Empty(FightNotificationLogic.GetList(NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK));
                FightNotificationLogic.SingleNotification defence = Assert.Single(FightNotificationLogic.GetList(NotificationPopup.ENotificationCategory.NOTIFICATION_DEFENCE));
                Assert.Equal("Edda", defence.PlayerName);
                Assert.Equal(340, defence.PlayerTrophies);
                Assert.Equal(-12, defence.TrophiesGet);
                Assert.Equal(150, defence.Gold);
                Assert.Equal(90, defence.Mana);
                Assert.Equal(NotificationPopup.EResult.LOSS, defence.ResultType);
                Assert.False(defence.IsRevengeAlreadyDone);
            }
        }
    }
}
