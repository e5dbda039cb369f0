using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>World map, scouting, starting an attack, the fight history.</summary>
    public class MapBattleTests
    {
        /// <summary>
        /// buttonMap opens the map, which asks the server for the map and shows its slots; a cloud in the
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
        /// A conquered slot's gem reward is collected with a click (postCollectReward); an enemy's slot (the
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

        /// <summary>Opens the map from mainScene once the server's map (refreshMap) is in, and closes what it shows on entering.</summary>
        internal static MapSlot[] OpenMap(SceneHost host)
        {
            host.Main.Click("buttonMap");
            host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
            host.Game.RunUntil(() => host.Game.ServerGot("GET /v6/refreshMap"));
            host.Main.CloseShownPopups();
            return Object.FindObjectOfType<MapManager>().mapSlots;
        }

        /// <summary>Runs frames until the scene change the last click started has ended in this scene.</summary>
        private static void RunUntilChangedTo(SceneHost host, ScenesManager.ESceneType scene)
        {
            host.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
            host.RunUntilLoaded(scene);
        }

        /// <summary>
        /// The map's buttonBattle pays the random attack's shown price in gold and scouts a random rival
        /// (getUserData "random") with a countdown; the scout's buttonRandom pays it again for another rival; with
        /// too little gold it is refused as the shop refuses (the exchange offer, no search) and the countdown's end
        /// goes back to the map. With no ammunition in storage the map's buttonBattle does nothing; a slot's
        /// buttonScout still shows that player's castle (no countdown, no reroll), where buttonBattle does nothing
        /// either, and buttonQuit goes back to the map.
        /// </summary>
        [Fact]
        public void RandomScoutsArePaidInGoldUntilTheCountdownEndsAndNoAmmunitionAttacksNobody()
        {
            using (SceneHost host = new SceneHost(server =>
            {
                server.Balconomy["config"]["scoutTime"] = 6f;
                server.Profile["castle"]["resourcesList"][0]["quantity"] = 120;
            }))
            {
                OpenMap(host);
                MapSceneLayout map = Object.FindObjectOfType<MapSceneLayout>();
                Assert.Equal("50", map.RandomButtonPriceControl.GetComponent<PriceControl>().priceLabel.GetComponent<TextFieldExtension>().GetTextFromLabel());
                host.Main.Click(map.GetChildByName("buttonBattle"));
                RunUntilChangedTo(host, ScenesManager.ESceneType.SCENE_SCOUT);
                Assert.Equal(70, Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD));
                Assert.Equal(BattleManager.ScoutTypeEnum.RANDOM_USER_SCOUT, Singleton.BattleManager.ScoutType);
                ScoutSceneLayout scout = Object.FindObjectOfType<ScoutSceneLayout>();
                Assert.True(scout.TimerContainer.GetComponent<BaseControl>().IsActive());
                Assert.Equal("50", scout.randomButton.GetComponent<BaseControlContainer>().GetChildByName("priceLabel").GetComponent<TextFieldExtension>().GetTextFromLabel());

                host.Main.Click(scout.randomButton);
                RunUntilChangedTo(host, ScenesManager.ESceneType.SCENE_SCOUT);
                Assert.Equal(20, Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD));
                Assert.Equal(2, host.Game.Requests.Count(r => r.StartsWith("GET /v6/getUserData/random")));
                scout = Object.FindObjectOfType<ScoutSceneLayout>();
                Assert.Equal(Singleton.BattleManager.ScoutEnemyPlayerData.username, scout.EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyName").GetComponent<TextFieldExtension>().GetTextFromLabel());
                host.Main.Click(scout.randomButton);
                MetaTests.CloseFromX(host.Main, host.Main.ShownPopup<CantorPopup>(PopupManager.EPopupType.CANTOR_POPUP));
                Assert.Equal(20, Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD));
                Assert.Equal(2, host.Game.Requests.Count(r => r.StartsWith("GET /v6/getUserData/random")));
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                Assert.Empty(host.Main.Exceptions);
            }

            using (SceneHost host = new SceneHost(server => server.Profile["castle"]["ammoStoredList"] = new JsonArray()))
            {
                MapSlot[] slots = OpenMap(host);
                int gold = Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD);
                host.Main.Click(Object.FindObjectOfType<MapSceneLayout>().GetChildByName("buttonBattle"));
                EngineLoop.RunFrames(30);
                Assert.Equal(gold, Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD));
                Assert.False(host.Game.ServerGot("GET /v6/getUserData/random"));

                host.Main.Click(slots[2].gameObject);
                host.Main.ClickPopupButton(host.Main.ShownPopup<MapSlotContextPopup>(PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP), "buttonScout");
                RunUntilChangedTo(host, ScenesManager.ESceneType.SCENE_SCOUT);
                Assert.True(host.Game.ServerGot("GET /v6/getUserData/standin-user-3"));
                Assert.Equal(BattleManager.ScoutTypeEnum.MAP_SCOUT, Singleton.BattleManager.ScoutType);
                Assert.Equal(new[] { "throneHall1", "treasuryVault2", "archerRoom3", "taxCollector4", "cannonRoom5" }, Singleton.CastleManager.myCastle.Rooms.Select(r => r.GetComponent<BaseRoom>().GetRoomName()));
                ScoutSceneLayout scout = Object.FindObjectOfType<ScoutSceneLayout>();
                Assert.Equal("Edda", scout.EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyName").GetComponent<TextFieldExtension>().GetTextFromLabel());
                Assert.False(scout.TimerContainer.GetComponent<BaseControl>().IsActive() || scout.randomButton.GetComponent<BaseControl>().IsActive());
                host.Main.Click(scout.battleButton);
                EngineLoop.RunFrames(30);
                Assert.False(host.Game.ServerGot("POST /v6/postStartBattle"));
                host.Main.Click(scout.QuitButton);
                RunUntilChangedTo(host, ScenesManager.ESceneType.SCENE_MAP);
                Assert.Empty(host.Main.Exceptions);
            }
        }

        /// <summary>
        /// Attacks the map slot's player from its context popup (buttonAttack) and begins the battle with
        /// StartBattleButton.
        /// </summary>
        internal static BattleSceneLayout Attack(SceneHost host, MapSlot slot)
        {
            host.Main.Click(slot.gameObject);
            host.Main.ClickPopupButton(host.Main.ShownPopup<MapSlotContextPopup>(PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP), "buttonAttack");
            RunUntilChangedTo(host, ScenesManager.ESceneType.SCENE_BATTLE);
            return Begin(host);
        }

        /// <summary>Begins the battle loaded now with the battle screen's StartBattleButton.</summary>
        internal static BattleSceneLayout Begin(SceneHost host)
        {
            BattleSceneLayout layout = Object.FindObjectOfType<BattleSceneLayout>();
            host.Main.Click(layout.GetChildByName("StartBattleButton"));
            Assert.True(Singleton.BattleManager.isBattleInProgress());
            return layout;
        }

        /// <summary>
        /// Pulls the loaded catapult's arm back and lets go as a finger does (the input's press, drag and release
        /// over the arm, through the game camera) and returns the stone the catapult throws.
        /// </summary>
        internal static GameObject Shoot(SceneHost host)
        {
            BaseCatapultControl catapult = Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>();
            host.Game.RunUntil(() => catapult.GetCatapultState() == BaseCatapultControl.CatapultState.LOADED);
            GameObject thrown = Singleton.CatapultManager.Projectile;
            BaseCamera camera = Singleton.CameraManager.GameCamera;
            Input.SetMousePosition(camera.WorldToScreenPosition(catapult.Arm.transform.position));
            Input.SetMouseButton(0, true);
            EngineLoop.RunFrame();
            Input.SetMousePosition(camera.WorldToScreenPosition(catapult.PivotPosition.position + new Vector3(-3f, -2f, 0f)));
            EngineLoop.RunFrames(2);
            Input.SetMouseButton(0, false);
            EngineLoop.RunFrame();
            host.Game.RunUntil(() => Singleton.CatapultManager.Projectile != thrown);
            return Singleton.CatapultManager.Projectile;
        }

        /// <summary>
        /// The hit the engine would raise when the stone strikes a tile head-on: OnCollisionEnter2D on the tile's
        /// body, with the stone's collider, body and velocity, and on the stone, with the tile's.
        /// </summary>
        private static void Hit(GameObject stone, GameObject tile)
        {
            Collider2D stoneCollider = stone.GetComponent<Collider2D>();
            Collider2D tileCollider = tile.GetComponentInChildren<Collider2D>();
            Vector2 velocity = stoneCollider.attachedRigidbody.velocity;
            ContactPoint2D contact = new ContactPoint2D(tile.transform.position, -velocity.normalized, tileCollider, stoneCollider);
            tile.SendMessage("OnCollisionEnter2D", new Collision2D(stoneCollider, tileCollider, velocity, contact), SendMessageOptions.DontRequireReceiver);
            stone.SendMessage("OnCollisionEnter2D", new Collision2D(tileCollider, stoneCollider, -velocity, contact), SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>The stone strikes every tile of the enemy room of this type.</summary>
        internal static void Wreck(SceneHost host, GameObject stone, DataManager.CastleDataManager.CastleData.RoomType type)
        {
            GameObject room = Singleton.CastleManager.myCastle.Rooms.Find(r => r.GetComponent<BaseRoom>().RoomType == type);
            foreach (GameObject tile in room.GetComponent<BaseRoom>().RoomGrid)
            {
                Hit(stone, tile);
            }
            EngineLoop.RunFrames(2);
        }

        /// <summary>Ends the battle with buttonEndBattle and returns the summary it shows.</summary>
        internal static SummaryPopup EndBattle(SceneHost host, BattleSceneLayout layout)
        {
            host.Main.Click(layout.GetChildByName("buttonEndBattle"));
            return host.Main.ShownPopup<SummaryPopup>(PopupManager.EPopupType.SUMMARY_POPUP);
        }

        /// <summary>
        /// The player's run: a map slot's player is scouted (buttonScout) and attacked from the scout screen
        /// (buttonBattle, postStartBattle); StartBattleButton begins the fight; ProjectileControl0 loads the stone,
        /// the arm is pulled and let go (postFightShootProjectile) and the stone's hits wreck the throne;
        /// SelectedProjectile repeats the shot, whose hits wreck the vault: 2 of 4 rooms, 50% and two stars (throne,
        /// half). buttonEndBattle ends the fight: the summary shows the damage, loot and trophies (trophiesToEarn +
        /// stars) the game posted (postEndBattle, postReplay), and its buttonOK goes back to the map.
        /// </summary>
        [Fact]
        public void ScoutAttackShotsAndHitsWinTwoStarsShownInTheSummary()
        {
            // A few trophies short of rank 3 (230), so the won battle promotes the player; Rowan holds more mana
            // than the castle's rooms can store.
            using (SceneHost host = new SceneHost(server =>
            {
                server.Profile["trophies"] = 220;
                server.Players.First(p => (string)p["user"]["userId"] == "player2")["castle"]["resourcesList"][1]["quantity"] = 100000;
            }))
            {
                int trophies = Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies();
                host.Main.Click(OpenMap(host)[1].gameObject);
                host.Main.ClickPopupButton(host.Main.ShownPopup<MapSlotContextPopup>(PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP), "buttonScout");
                RunUntilChangedTo(host, ScenesManager.ESceneType.SCENE_SCOUT);
                host.Main.Click(Object.FindObjectOfType<ScoutSceneLayout>().battleButton);
                RunUntilChangedTo(host, ScenesManager.ESceneType.SCENE_BATTLE);
                Assert.Equal("player2", (string)host.Game.Server.Posted.Last(p => p.Route == "postStartBattle").Body["defenderId"]);
                BattleSceneLayout layout = Begin(host);
                // Mana beyond what Rowan's rooms can hold lies nowhere to be looted.
                Assert.True(int.Parse(layout.EnemyMana.CurrentAmountLabel.realText) < 100000);
                Assert.Equal("Rowan", layout.EnemyBanner.GetComponent<BaseControlContainer>().GetChildByName("enemyName").GetComponent<TextFieldExtension>().GetTextFromLabel());

                host.Main.Click(layout.GetChildByName("ProjectileControl0"));
                GameObject stone = Shoot(host);
                Assert.True(stone.GetComponent<Rigidbody2D>().velocity.x > 0f);
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/postFightShootProjectile"));
                Assert.Equal("big", (string)host.Game.Server.Posted.Last(p => p.Route == "postFightShootProjectile").Body["shootedProjectile"][0]["projectileId"]);
                Wreck(host, stone, DataManager.CastleDataManager.CastleData.RoomType.THRONE);
                Assert.Contains("25%", layout.DamageResult.GetTextFromLabel());

                BaseCatapultControl catapult = Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultControl>();
                host.Game.RunUntil(() => catapult.GetCatapultState() == BaseCatapultControl.CatapultState.LOADED);
                host.Main.Click(layout.GetChildByName("SelectedProjectile"));
                host.Game.RunUntil(() => Singleton.CatapultManager.Projectile != stone);
                Wreck(host, Singleton.CatapultManager.Projectile, DataManager.CastleDataManager.CastleData.RoomType.TREASURY_VAULT);
                Assert.Contains("50%", layout.DamageResult.GetTextFromLabel());

                SummaryPopup summary = EndBattle(host, layout);
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/postEndBattle") && host.Game.ServerGot("POST /v6/postReplay"));
                JsonObject end = host.Game.Server.Posted.Last(p => p.Route == "postEndBattle").Body;
                Assert.Equal(2, (int)end["stars"]);
                Assert.Equal(50, (int)end["percent"]);
                Assert.Equal(new[] { 1, 2 }, host.Game.Server.Posted.Where(p => p.Route == "postFightStars").Select(p => (int)p.Body["starsCount"]));
                Assert.Equal(2, host.Game.Server.Posted.Count(p => p.Route == "postFightShootProjectile"));
                Assert.True(host.Game.ServerGot("POST /v6/postFightDealedDamage") && host.Game.ServerGot("POST /v6/postFightStealResources"));
                Assert.Equal("50%", summary.damageResult.GetTextFromLabel());
                Assert.Equal(new[] { "star01", "star01", "star02" }, summary.stars.Select(star => star.GetComponent<tk2dSprite>().CurrentSprite.name));
                Assert.Equal(end["resourcesList"][0]["quantity"].ToString(), summary.goldLabel.GetTextFromLabel());
                Assert.NotEqual("0", summary.goldLabel.GetTextFromLabel());
                // Server offer for 120 vs the player's trophies, plus one trophy a star.
                int offered = 20 + (120 - trophies) / 20;
                Assert.Equal((offered + 2).ToString(), summary.trophiesLabel.GetTextFromLabel());

                host.Main.ClickPopupButton(summary, "buttonOK");
                RunUntilChangedTo(host, ScenesManager.ESceneType.SCENE_MAP);
                Assert.Equal(trophies + offered + 2, Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
                // The map shows the promotion the won trophies brought.
                PromotedPopup promoted = host.Main.ShownPopup<PromotedPopup>(PopupManager.EPopupType.PROMOTED_POPUP);
                Assert.Equal(Singleton.TextManager.GetText("PROMOTED_POPUP_LABEL_UP"), promoted.popupLabel.realText);
                Assert.True(host.Main.Exceptions.Count == 0, string.Join("\n", host.Main.Exceptions));
            }
        }

        /// <summary>
        /// Star, damage and trophy rules, reached by the stone's hits: every room down is 100% and three stars (half
        /// down gives one, the throne falling last the other two at once), trophiesToEarn + 3 and a win in the
        /// streak; an attack ended with no hit is a loss: no stars, no damage, no trophies, the streak ends.
        /// </summary>
        [Fact]
        public void FullWreckWinsThreeStarsAndNoHitLoses()
        {
            using (SceneHost host = new SceneHost())
            {
                int trophies = Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies();
                BattleSceneLayout layout = Attack(host, OpenMap(host)[1]);
                GameObject stone = Shoot(host);
                foreach (DataManager.CastleDataManager.CastleData.RoomType type in new[] { DataManager.CastleDataManager.CastleData.RoomType.TAX_COLLECTOR, DataManager.CastleDataManager.CastleData.RoomType.ARCHER, DataManager.CastleDataManager.CastleData.RoomType.TREASURY_VAULT, DataManager.CastleDataManager.CastleData.RoomType.THRONE })
                {
                    Wreck(host, stone, type);
                }
                SummaryPopup summary = EndBattle(host, layout);
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/postEndBattle"));
                JsonObject won = host.Game.Server.Posted.Last(p => p.Route == "postEndBattle").Body;
                Assert.Equal(3, (int)won["stars"]);
                Assert.Equal(100, (int)won["percent"]);
                Assert.Equal(new[] { 1, 3 }, host.Game.Server.Posted.Where(p => p.Route == "postFightStars").Select(p => (int)p.Body["starsCount"]));
                int offered = 20 + (120 - trophies) / 20;
                trophies += offered + 3;
                Assert.Equal(trophies, Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
                Assert.Equal(1, Singleton.DataManager.ProfileManager.JSONData.stats.winsStreak);
                host.Main.ClickPopupButton(summary, "buttonOK");
                RunUntilChangedTo(host, ScenesManager.ESceneType.SCENE_MAP);
                host.Main.CloseShownPopups();

                summary = EndBattle(host, Attack(host, Object.FindObjectOfType<MapManager>().mapSlots[2]));
                host.Game.RunUntil(() => host.Game.Server.Posted.Count(p => p.Route == "postEndBattle") == 2);
                JsonObject lost = host.Game.Server.Posted.Last(p => p.Route == "postEndBattle").Body;
                Assert.Equal(0, (int)lost["stars"]);
                Assert.Equal(0, (int)lost["percent"]);
                Assert.Equal(Singleton.TextManager.GetText("BATTLELOSE"), summary.battleResultLabel.GetComponent<TextFieldExtension>().GetTextFromLabel());
                Assert.Equal("0", summary.trophiesLabel.GetTextFromLabel());
                Assert.Equal(trophies, Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
                Assert.Equal(0, Singleton.DataManager.ProfileManager.JSONData.stats.winsStreak);
            }
        }

        /// <summary>
        /// Every projectile the balconomy lists, once owned, has a battle projectile button that loads it
        /// into the catapult.
        /// </summary>
        [Fact]
        public void EveryBalconomyProjectileLoadsIntoTheCatapult()
        {
            string[] ids = { "big", "fast", "cluster", "sponge", "chain", "rocket", "delay", "fire", "boomerang", "carpet" };
            // The server's profile holds a level 1 and one stored shot of each.
            using (SceneHost host = new SceneHost(server =>
            {
                server.Profile["castle"]["ammoLevelsList"] = new JsonArray(ids.Select(id => (JsonNode)new JsonObject { ["projectileId"] = id, ["projectileLevel"] = 1 }).ToArray());
                server.Profile["castle"]["ammoStoredList"] = new JsonArray(ids.Select(id => (JsonNode)new JsonObject { ["projectileId"] = id, ["projectileLevel"] = 1, ["projectileAmount"] = 1, ["ownerId"] = "standin-user-1" }).ToArray());
            }))
            {
                BattleSceneLayout layout = Attack(host, OpenMap(host)[1]);
                GameObject loaded = null;
                Object.FindObjectOfType<BaseCatapultControl>().OnCatapultLoadedWithProjectile += (projectile, data) => loaded = projectile;

                System.Collections.Generic.List<string> selected = new System.Collections.Generic.List<string>();
                for (int i = 0; i < ids.Length; i++)
                {
                    ProjectileControl button = layout.GetChildByName("ProjectileControl" + i).GetComponent<ProjectileControl>();
                    string id = Singleton.ProjectileManager.GetRawProjectileID(button.GetProjectileData().ID);
                    loaded = null;
                    host.Main.Click(button.gameObject);
                    Assert.True(loaded != null, id + " was not loaded");
                    Assert.StartsWith(Singleton.ProjectileManager.GetProjectileDataById(id).PrefabId, loaded.name);
                    Assert.NotNull(loaded.GetComponent<AttributeProjectile>());
                    selected.Add(id);
                }
                Assert.Equal(ids.OrderBy(id => id), selected.OrderBy(id => id));
                EngineLoop.RunFrames(2);
                Assert.Empty(host.Main.Exceptions);
            }
        }

        /// <summary>
        /// The fight history got at login is split from the player's side: a fight the player defended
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
        /// A map slot's buttonProfile opens its player's profile, loaded from getUserData; buttonVisit scouts
        /// that player's castle as a visit.
        /// </summary>
        [Fact]
        public void ProfileOfAnotherPlayerLoadsAndVisitOpensTheirCastle()
        {
            using (SceneHost host = new SceneHost())
            {
                host.Main.Click(OpenMap(host)[2].gameObject);
                host.Main.ClickPopupButton(host.Main.ShownPopup<MapSlotContextPopup>(PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP), "buttonProfile");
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
        /// buttonNotification opens the fight history on the attack tab (nothing to show yet) and tells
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
                BattleSceneLayout layout = Begin(host);
                host.Game.RunUntil(() => Singleton.CatapultManager.GetHpLeft() < health, 900);
                GameObject stone = Shoot(host);
                Wreck(host, stone, DataManager.CastleDataManager.CastleData.RoomType.THRONE);
                Wreck(host, stone, DataManager.CastleDataManager.CastleData.RoomType.TREASURY_VAULT);
                SummaryPopup summary = EndBattle(host, layout);
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/postReplay"));
                host.Main.ClickPopupButton(summary, "buttonOK");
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
