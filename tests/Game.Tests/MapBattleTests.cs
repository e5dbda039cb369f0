using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 26-28 and 31: world map, scouting, starting an attack, the fight history.</summary>
    public class MapBattleTests
    {
        /// <summary>
        /// Job 26: buttonMap opens the map, which asks the server for the map and shows its slots; a cloud in the
        /// explorer's range is bought with gold.
        /// </summary>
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
                // The level 1 boss of slot 5 (balconomy, within the explorer's next range) shows over the cloud there.
                EnemyCastleOnMap boss = Object.FindObjectOfType<EnemyCastleOnMap>();
                Assert.Equal("poking", boss.name);
                Assert.NotNull(boss.transform.parent.GetComponent<MapCloud>());
                Assert.Equal("boss_Castle_01_tower", boss.GetComponent<tk2dSprite>().GetCurrentSpriteDef().name);

                // A cloud within the explorer's range shows its price; buying it (yes in the question) pays gold
                // and uncovers it on the server.
                MapCloud cloud = Object.FindObjectOfType<MapManager>().clouds.First(c => c.GetComponentInChildren<PriceControl>() != null);
                int price = Singleton.DataViewer.EconomyData.GetCloudPrice(cloud.iCloudID);
                int gold = Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD);
                host.Main.Click(cloud.gameObject);
                host.Main.ClickPopupButton(host.Main.ShownPopup<MessagePopup>(PopupManager.EPopupType.MESSAGE_POPUP), "buttonOk");
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/uncoverCloud"));
                JsonObject uncover = host.Game.Server.Posted.Last(p => p.Route == "uncoverCloud").Body;
                Assert.Equal(cloud.iCloudID, (int)uncover["id"]);
                Assert.Equal(price, (int)uncover["goldPrice"]);
                Assert.Equal(gold - price, Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD));
                Assert.True(Singleton.DataManager.ProfileManager.Viewer.IsCloudUncovered(cloud.iCloudID));
            }
        }

        /// <summary>
        /// Job 26: a conquered slot's gem reward is collected with a click (postCollectReward); an enemy's slot (the
        /// stand-in's data gives it no reward) opens its context popup (after the player dismissed the rating
        /// question the map asks on entering), whose buttonFindNew pays the search price in gems and asks the server
        /// for another player in that slot, whose answer becomes the map.
        /// </summary>
        [Fact]
        public void MapSlotRewardIsCollectedAndAnotherSlotFindsANewPlayer()
        {
            using (SceneHost host = new SceneHost())
            {
                host.Game.Server.Profile["map"][0]["defeated"] = true;
                host.Game.Server.Profile["map"][0]["rubies"] = 5;
                host.Main.Click("buttonMap");
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                host.Game.RunUntil(() => Singleton.DataManager.ProfileManager.JSONData.map[0].rubies == 5);
                host.Main.CloseShownPopups();
                MapSlot[] slots = Object.FindObjectOfType<MapManager>().mapSlots;
                int gems = Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY);

                host.Main.Click(slots[1].gameObject);
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/postCollectReward"));
                Assert.Equal(1, (int)host.Game.Server.Posted.Last(p => p.Route == "postCollectReward").Body["locationId"]);
                Assert.Equal(gems + 5, Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY));
                Assert.Equal(0, Singleton.DataManager.ProfileManager.JSONData.map[0].rubies);
                // The map's gem counter shows the reward.
                TextFieldExtension gemLabel = Object.FindObjectOfType<MapSceneLayout>().RubyButton.GetComponent<ResourceControl>().CurrentAmountLabel;
                host.Game.RunUntil(() => gemLabel.realText == (gems + 5).ToString());

                int price = Singleton.DataViewer.EconomyData.GetSearchNewPlayerPrice();
                host.Main.Click(slots[2].gameObject);
                MapSlotContextPopup context = host.Main.ShownPopup<MapSlotContextPopup>(PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP);
                Assert.Equal("Edda", context.userNameLabel.GetComponent<TextFieldExtension>().GetTextFromLabel());
                host.Main.ClickPopupButton(context, "buttonFindNew");
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/findNewPlayer") && slots[2].IsEnabled());

                Assert.Equal(2, (int)host.Game.Server.Posted.Last(p => p.Route == "findNewPlayer").Body["locationId"]);
                Assert.Equal(gems + 5 - price, Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY));
                Assert.Equal((string)host.Game.Server.Profile["map"][1]["user"]["_id"], Singleton.DataManager.ProfileManager.JSONData.map[1].user._id);
            }
        }

        /// <summary>
        /// Job 27: scouting a map slot's player (the slot's context popup, buttonScout) loads the enemy from
        /// getUserData and opens scoutScene with the enemy's castle built in it.
        /// </summary>
        [Fact]
        public void ScoutFromMapSlotOpensScoutSceneWithEnemyCastle()
        {
            using (SceneHost host = new SceneHost())
            {
                host.Main.Click("buttonMap");
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                host.Game.RunUntil(() => host.Game.ServerGot("GET /v6/refreshMap"));
                host.Main.CloseShownPopups();
                host.Main.Click(Object.FindObjectOfType<MapManager>().mapSlots[2].gameObject);
                MapSlotContextPopup context = host.Main.ShownPopup<MapSlotContextPopup>(PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP);
                host.Main.ClickPopupButton(context, "buttonScout");
                host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_SCOUT);

                Assert.True(host.Game.ServerGot("GET /v6/getUserData/standin-user-3"));
                Assert.Equal("Edda", Singleton.BattleManager.ScoutEnemyPlayerData.username);
                Assert.Equal(BattleManager.ScoutTypeEnum.MAP_SCOUT, Singleton.BattleManager.ScoutType);
                Assert.Equal(CastleManager.CastleSource.CASTLE_FROM_CLOUD, Singleton.CastleManager.GetCastleSource());
                Assert.Equal(new[] { "throneHall1", "treasuryVault2", "archerRoom3", "taxCollector4", "cannonRoom5" }, Singleton.CastleManager.myCastle.Rooms.Select(r => r.GetComponent<BaseRoom>().GetRoomName()));
            }
        }

        /// <summary>Starts an attack on the map slot player "standin-user-2" as MapSlotContextPopup's buttonAttack does.</summary>
        internal static void StartBattle(SceneHost host)
        {
            Singleton.BattleManager.BattleType = BattleManager.BattleTypeEnum.NORMAL;
            Usefull.Request.PostStartBattle("standin-user-2", "", BattleUserLogic.OnBattleUserDataComplete, BattleUserLogic.OnBattleUserDataError);
            host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
            host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_BATTLE);
            Assert.True(Singleton.CastleManager.IsFullyInitialized());
            Singleton.BattleManager.BeginBattle();
            EngineLoop.RunFrames(2);
        }

        /// <summary>Wrecks the enemy room of this type as projectile hits do: every tile is hit hard enough to break its joint.</summary>
        internal static void Wreck(SceneHost host, DataManager.CastleDataManager.CastleData.RoomType type)
        {
            GameObject room = Singleton.CastleManager.myCastle.Rooms.Find(r => r.GetComponent<BaseRoom>().RoomType == type);
            foreach (GameObject tile in room.GetComponent<BaseRoom>().RoomGrid)
            {
                tile.GetComponent<BaseRoomTile>().ApplyDamageAndForce(1f, new Vector2(1000f, 0f));
            }
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Job 28: an attack from a map slot (context popup, buttonAttack) posts postStartBattle for the slot's
        /// player and opens battleScene with the enemy's castle; the battle begins (as StartBattleButton does);
        /// wrecking the throne and a vault (2 of 4 rooms) gives 50% damage and two stars; the battle's end posts
        /// the result, wins trophiesToEarn + stars and uploads the replay.
        /// </summary>
        [Fact]
        public void AttackWithThroneAndHalfTheCastleDownWinsTwoStars()
        {
            using (SceneHost host = new SceneHost())
            {
                int trophies = Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies();
                host.Main.Click("buttonMap");
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                host.Game.RunUntil(() => host.Game.ServerGot("GET /v6/refreshMap"));
                host.Main.CloseShownPopups();
                host.Main.Click(Object.FindObjectOfType<MapManager>().mapSlots[1].gameObject);
                host.Main.ClickPopupButton(host.Main.ShownPopup<MapSlotContextPopup>(PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP), "buttonAttack");
                host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_BATTLE);
                Singleton.BattleManager.BeginBattle();
                EngineLoop.RunFrames(2);
                Assert.Equal("standin-user-2", (string)host.Game.Server.Posted.Last(p => p.Route == "postStartBattle").Body["defenderId"]);
                Assert.Equal("Rowan", Singleton.BattleManager.GetEnemyPlayerName());

                Wreck(host, DataManager.CastleDataManager.CastleData.RoomType.THRONE);
                Wreck(host, DataManager.CastleDataManager.CastleData.RoomType.TREASURY_VAULT);
                Singleton.BattleManager.EndBattle();
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/postEndBattle") && host.Game.ServerGot("POST /v6/postReplay"));

                Assert.Equal(2, (int)host.Game.Server.Posted.Last(p => p.Route == "postFightStars").Body["starsCount"]);
                JsonObject end = host.Game.Server.Posted.Last(p => p.Route == "postEndBattle").Body;
                Assert.Equal(2, (int)end["stars"]);
                Assert.Equal(50, (int)end["percent"]);
                // Server offer for 120 vs the player's trophies, plus one trophy a star.
                int offered = 20 + (120 - trophies) / 20;
                Assert.Equal(trophies + offered + 2, Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
                Assert.Equal("fight-1", (string)host.Game.Server.Posted.Last(p => p.Route == "postReplay").Body["fightHistoryId"]);
            }
        }

        /// <summary>
        /// Star and trophy rules: every room down is 100% and three stars (half, throne, all) and the vault's loot
        /// is taken whole; a battle ended with no room down is a loss: no stars, no trophies, the win streak ends.
        /// </summary>
        [Fact]
        public void FullWreckWinsThreeStarsAndNoDamageLoses()
        {
            using (SceneHost host = new SceneHost())
            {
                int trophies = Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies();
                StartBattle(host);
                foreach (DataManager.CastleDataManager.CastleData.RoomType type in new[] { DataManager.CastleDataManager.CastleData.RoomType.TAX_COLLECTOR, DataManager.CastleDataManager.CastleData.RoomType.ARCHER, DataManager.CastleDataManager.CastleData.RoomType.TREASURY_VAULT, DataManager.CastleDataManager.CastleData.RoomType.THRONE })
                {
                    Wreck(host, type);
                }
                Singleton.BattleManager.EndBattle();
                host.Game.RunUntil(() => host.Game.Server.Posted.Count(p => p.Route == "postEndBattle") == 1);
                JsonObject won = host.Game.Server.Posted.Last(p => p.Route == "postEndBattle").Body;
                Assert.Equal(3, (int)won["stars"]);
                Assert.Equal(100, (int)won["percent"]);
                // The server hears the new star total: half down gives 1, the throne falling last gives the other two at once.
                Assert.Equal(new[] { 1, 3 }, host.Game.Server.Posted.Where(p => p.Route == "postFightStars").Select(p => (int)p.Body["starsCount"]));
                int offered = 20 + (120 - trophies) / 20;
                trophies += offered + 3;
                Assert.Equal(trophies, Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
                Assert.Equal(1, Singleton.DataManager.ProfileManager.JSONData.stats.winsStreak);

                StartBattle(host);
                Singleton.BattleManager.EndBattle();
                host.Game.RunUntil(() => host.Game.Server.Posted.Count(p => p.Route == "postEndBattle") == 2);
                JsonObject lost = host.Game.Server.Posted.Last(p => p.Route == "postEndBattle").Body;
                Assert.Equal(0, (int)lost["stars"]);
                Assert.Equal(0, (int)lost["percent"]);
                Assert.Equal(trophies, Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
                Assert.Equal(0, Singleton.DataManager.ProfileManager.JSONData.stats.winsStreak);
            }
        }

        /// <summary>
        /// Job 28: every projectile the balconomy lists, once owned (the debug menu's add-all gives each type the
        /// player has a level of), loads into the battle's catapult as its projectile button selects it.
        /// </summary>
        [Fact]
        public void EveryBalconomyProjectileLoadsIntoTheCatapult()
        {
            string[] ids = { "big", "fast", "cluster", "sponge", "chain", "rocket", "delay", "fire", "boomerang", "carpet" };
            using (SceneHost host = new SceneHost())
            {
                System.Collections.Generic.List<DataManager.CastleDataManager.CastleData.AmmoLevelsData> levels = Singleton.DataManager.CastleManager.Viewer.GetAmmoLevelsList();
                foreach (string id in ids.Where(id => !levels.Exists(l => l.ProjectileId == id)))
                {
                    levels.Add(new DataManager.CastleDataManager.CastleData.AmmoLevelsData { ProjectileId = id, ProjectileLevel = 1 });
                }
                Singleton.ProjectileManager.DebugAddAllAmmo(1);
                StartBattle(host);
                GameObject loaded = null;
                Object.FindObjectOfType<BaseCatapultControl>().OnCatapultLoadedWithProjectile += (projectile, data) => loaded = projectile;

                foreach (string id in ids)
                {
                    loaded = null;
                    Singleton.CatapultManager.ChangeCurrentlyUsedAmmoType(id);
                    Assert.True(loaded != null, id + " was not loaded");
                    Assert.StartsWith(Singleton.ProjectileManager.GetProjectileDataById(id).PrefabId, loaded.name);
                    Assert.NotNull(loaded.GetComponent<AttributeProjectile>());
                }
                EngineLoop.RunFrames(2);
                Assert.Empty(host.Main.Exceptions);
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

        /// <summary>
        /// Job 32: a player's profile opened by id (as the map slot and notification "Player" buttons do) loads
        /// the player from getUserData; buttonVisit scouts that player's castle as a visit.
        /// </summary>
        [Fact]
        public void ProfileOfAnotherPlayerLoadsAndVisitOpensTheirCastle()
        {
            using (SceneHost host = new SceneHost())
            {
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.PROFILE_POPUP, new ProfilePopup.ProfilePopupParams(null, "player3", 0.2f), true);
                ProfilePopup profile = host.Main.ShownPopup<ProfilePopup>(PopupManager.EPopupType.PROFILE_POPUP);
                host.Game.RunUntil(() => profile.UserName.GetComponent<TextFieldExtension>().GetTextFromLabel() == "Edda");
                Assert.True(host.Game.ServerGot("GET /v6/getUserData/player3"));
                Assert.Equal("340", profile.UserTrophies.GetComponent<TextFieldExtension>().GetTextFromLabel());
                Assert.True(profile.VisitButton.activeSelf);

                host.Main.ClickPopupButton(profile, "buttonVisit");
                host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_SCOUT);
                Assert.Equal(BattleManager.ScoutTypeEnum.VISIT_SCOUT, Singleton.BattleManager.ScoutType);
                Assert.Equal("Edda", Singleton.BattleManager.ScoutEnemyPlayerData.username);
            }
        }

        /// <summary>
        /// Job 31: buttonNotification opens the fight history on the attack tab (nothing to show yet) and tells
        /// the server it was seen (LastNotificationVisible); the defence tab lists the fight the player
        /// defended, and its revenge button starts a battle against the attacker for that notification, whose
        /// castle loads in Battle mode with its archer and cannon, which hit the catapult once the battle begins. A
        /// won revenge stays a revenge: its summary's OK brings the notifications back, where the avenged defence
        /// offers no second revenge.
        /// </summary>
        [Fact]
        public void NotificationsShowDefenceReportAndRevengeStartsBattle()
        {
            using (SceneHost host = new SceneHost())
            {
                host.Main.Click("buttonNotification");
                NotificationPopup popup = host.Main.ShownPopup<NotificationPopup>(PopupManager.EPopupType.NOTIFICATION_POPUP);
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/LastNotificationVisible"));
                Assert.Equal(NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK, popup.GetCurrentTab());
                Assert.True(popup.nothingToShowLabel.activeSelf);

                host.Main.ClickPopupButton(popup, "buttonDefence");
                Assert.False(popup.nothingToShowLabel.activeSelf);
                NotificationControl row = popup.SlideContainerDefence.GetComponentsInChildren<NotificationControl>().First(r => r.gameObject.activeSelf);
                Assert.Equal("Edda", row.PlayerNameLabel.GetTextFromLabel());
                Assert.Equal("45%", row.ResultPrcentageLabel.GetTextFromLabel());
                Assert.True(row.RevengeButton.activeSelf);
                Assert.False(row.ReplayButton.activeSelf);

                host.Main.Click(row.RevengeButton);
                host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_BATTLE);
                JsonObject start = host.Game.Server.Posted.Last(p => p.Route == "postStartBattle").Body;
                Assert.Equal("player3", (string)start["defenderId"]);
                Assert.Equal("fight-defence-1", (string)start["notificationId"]);
                Assert.Equal("Edda", Singleton.BattleManager.GetEnemyPlayerName());
                Assert.Equal(5, Singleton.CastleManager.myCastle.Rooms.Count(r => r.GetComponent<BaseRoomBattle>() != null));
                Assert.Contains(Singleton.CastleManager.myCastle.Rooms, r => r.GetComponent<ArcherRoomBattle>() != null);
                Assert.Contains(Singleton.CastleManager.myCastle.Rooms, r => r.GetComponent<CannonRoomBattle>() != null);

                float health = Singleton.CatapultManager.GetHpLeft();
                Singleton.BattleManager.BeginBattle();
                host.Game.RunUntil(() => Singleton.CatapultManager.GetHpLeft() < health, 900);
                Wreck(host, DataManager.CastleDataManager.CastleData.RoomType.THRONE);
                Wreck(host, DataManager.CastleDataManager.CastleData.RoomType.TREASURY_VAULT);
                Singleton.BattleManager.EndBattle();
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/postReplay"));
                host.Main.ClickPopupButton(host.Main.ShownPopup<SummaryPopup>(PopupManager.EPopupType.SUMMARY_POPUP), "buttonOK");
                host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                host.Main.RunUntilLoaded();
                popup = host.Main.ShownPopup<NotificationPopup>(PopupManager.EPopupType.NOTIFICATION_POPUP);
                Assert.Equal(NotificationPopup.ENotificationCategory.NOTIFICATION_DEFENCE, popup.GetCurrentTab());
                row = popup.SlideContainerDefence.GetComponentsInChildren<NotificationControl>().First(r => r.gameObject.activeSelf);
                Assert.False(row.RevengeButton.activeSelf);
                Assert.True(row.RevengeNotAvaliable.activeSelf);
                Assert.Empty(host.Main.Exceptions);
            }
        }
    }
}
