using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Projectile = ProjectileManager.BaseProjectileData;
using Res = ResourceManager.ResourceType;

namespace Game.Tests
{
    /// <summary>Ammunition production and storage, projectile research, the catapult workshop and the loot cart, in the home castle.</summary>
    public class EconomyTests
    {
        /// <summary>Boots to mainScene, the server's profile first changed as the test needs (dispose main.Game too).</summary>
        internal static MainSceneHost Boot(Action<JsonObject> editProfile = null)
        {
            BootedGame game = new BootedGame(false);
            editProfile?.Invoke(game.Server.Profile);
            game.Host.CreateApplicationStartScene();
            Assert.True(game.Host.RunUntilMainSceneRequested(1800), "the game did not ask for mainScene");
            return new MainSceneHost(game);
        }

        /// <summary>The body last posted to a route (e.g. "ProduceAmmo"), once the server has it.</summary>
        internal static JsonObject Posted(BootedGame game, string route)
        {
            JsonObject body = null;
            game.RunUntil(() =>
            {
                lock (game.Server)
                {
                    body = game.Server.Posted.LastOrDefault(p => p.Route == route)?.Body;
                }
                return body != null;
            });
            return body;
        }

        internal static int PostedCount(BootedGame game, string route)
        {
            lock (game.Server)
            {
                return game.Server.Posted.Count(p => p.Route == route);
            }
        }

        private static int Gold()
        {
            return Singleton.ResourceManager.GetQuantityOfResourceOfType(Res.GOLD);
        }

        private static Projectile NewProjectile(string id, int amount = 1, int level = 1)
        {
            return new Projectile(id, amount, level, Singleton.DataManager.Credentials.Id);
        }

        private static DataManager.CastleDataManager.CastleDataViewer Castle
        {
            get { return Singleton.DataManager.CastleManager.Viewer; }
        }

        /// <summary>
        /// Ordering a projectile charges its price, queues it and posts ProduceAmmo; once its production time
        /// has passed it moves to storage (FinishProjectile); a cancelled order is refunded (CancelAmmoProduction);
        /// a stored projectile can be thrown away (RemoveProjectile).
        /// </summary>
        [Fact]
        public void AmmoIsProducedIntoStorageCancelledWithRefundAndRemoved()
        {
            using (MainSceneHost main = Boot())
            using (BootedGame game = main.Game)
            {
                ProjectileManager projectiles = Singleton.ProjectileManager;
                int gold = Gold();
                int price = new PriceBonusData(NewProjectile("fast"), PriceBonusData.PBDType.PBD_PROJECTILE).Price;

                projectiles.ProduceProjectile(NewProjectile("fast"));
                Assert.Equal(gold - price, Gold());
                Assert.Equal("fast", Assert.Single(Castle.GetAmmoProductionList()).projectileId);
                JsonObject produce = Posted(game, "ProduceAmmo");
                Assert.Equal("fast", (string)produce["projectileId"]);
                Assert.Equal(1, (int)produce["projectileAmount"]);

                // The production clock has run past one unit's time.
                Singleton.DataManager.CastleManager.Writer.SetAmmoProductionStartTimestamp(Singleton.TimeMachine.GetRealUtcTime().AddSeconds(-projectiles.GetProductionQueue()[0].GetProductionTime() - 1));
                game.RunUntil(() => projectiles.GetAmmoAmount("fast") == 1);
                Assert.Empty(Castle.GetAmmoProductionList());
                Assert.Equal("fast", (string)Posted(game, "FinishProjectile")["projectileId"]);

                projectiles.ProduceProjectile(NewProjectile("big"));
                Projectile queued = projectiles.GetProductionQueue()[0];
                projectiles.CancelProducingProjectile(queued, projectiles.GetProjectilePositionInQueue(queued));
                Assert.Equal(gold - price, Gold());
                Assert.Empty(projectiles.GetProductionQueue());
                JsonObject cancel = Posted(game, "CancelAmmoProduction");
                Assert.Equal("big", (string)cancel["projectileId"]);
                Assert.Equal(0, (int)cancel["indexInProductionQueue"]);

                int big = projectiles.GetAmmoAmount("big");
                projectiles.RemoveProjectileFromStorage("big");
                Assert.Equal(big - 1, projectiles.GetAmmoAmount("big"));
                Assert.Equal(big - 1, Castle.GetAmmoStoredList().Single(a => a.projectileId == "big").projectileAmount);
                Assert.Equal("big", (string)Posted(game, "RemoveProjectile")["projectileId"]);
            }
        }

        /// <summary>
        /// Ammunition through the armory: its options open the armory popup with a tile per projectile (cluster locked:
        /// its armory level is higher); pressing the fast tile orders one (charged, queued, ProduceAmmo) and the
        /// queue shows it; pressing its remove button cancels it (CancelAmmoProduction). The storage popup, opened
        /// from there, throws a stored one away.
        /// </summary>
        [Fact]
        public void ArmoryPopupOrdersAndCancelsAmmo()
        {
            using (MainSceneHost main = Boot())
            using (BootedGame game = main.Game)
            {
                ArmoryPopup popup = OpenArmory(main);
                ProjectileControl[] tiles = popup.ProductionContainer.GetComponentsInChildren<ProjectileControl>();
                Func<string, ProjectileControl> tile = id => tiles.Single(t => t.GetProjectileData().ID == id);
                Assert.True(tile("cluster").IsGrayedOut());
                Assert.False(tile("fast").IsGrayedOut());
                int gold = Gold();

                Press(tile("fast").gameObject);
                Assert.Equal(gold - 25, Gold());
                Assert.Equal("fast", (string)Posted(game, "ProduceAmmo")["projectileId"]);
                ProjectileControl queued = popup.QueueContainer.GetComponentsInChildren<ProjectileControl>().Single(t => t.GetProjectileData() != null && t.gameObject.activeInHierarchy && t.GetProjectileData().ID == "fast");

                Press(queued.DestroyProjectileButton);
                Assert.Equal(gold, Gold());
                Assert.Empty(Singleton.ProjectileManager.GetProductionQueue());
                Assert.Equal("fast", (string)Posted(game, "CancelAmmoProduction")["projectileId"]);

                // The storage shows what is stored; its remove button throws one away (RemoveProjectile).
                main.ClickPopupButton(popup, "StorageButton");
                AmmoStoragePopup storage = main.ShownPopup<AmmoStoragePopup>(PopupManager.EPopupType.AMMO_STORAGE_POPUP);
                ProjectileControl big = storage.AmmoTypesContainer.GetComponentsInChildren<ProjectileControl>().Single(t => t.GetProjectileData() != null && t.GetProjectileData().ID == "big");
                Assert.Equal("5", big.ProjectileAmountTextLabel.GetComponent<TextMesh>().text);
                Press(big.DestroyProjectileButton);
                Assert.Equal("big", (string)Posted(game, "RemoveProjectile")["projectileId"]);
                Assert.Equal(4, Singleton.ProjectileManager.GetAmmoAmount("big"));
                Assert.Equal("4", big.ProjectileAmountTextLabel.GetComponent<TextMesh>().text);
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>The armory's popup, opened as the player does: the armory selected, then its options button.</summary>
        internal static ArmoryPopup OpenArmory(MainSceneHost main)
        {
            Select(main, DataManager.CastleDataManager.CastleData.RoomType.ARMORY);
            main.Click("buttonOptions");
            return main.ShownPopup<ArmoryPopup>(PopupManager.EPopupType.ARMORY_POPUP);
        }

        /// <summary>Selects the room of this type as the player does (a second click when the first deselected it).</summary>
        private static void Select(MainSceneHost main, DataManager.CastleDataManager.CastleData.RoomType type)
        {
            GameObject room = main.Room(type);
            main.Click(room);
            if (Singleton.CastleManager.GetSelectedRoomGO() != room)
            {
                main.Click(room);
            }
        }

        /// <summary>A press as input reports it to a widget, then a frame.</summary>
        internal static void Press(GameObject widget)
        {
            BaseControl control = widget.GetComponent<BaseControl>();
            EngineLoop.RunUntil(() => control.IsEnabled() && control.GetVisibilityState() == BaseControl.VisibilityState.SHOW, 60);
            widget.GetComponent<GUIWidgetInput>().onPress(new GUIWidgetInput.PressDesc { go = widget, pressState = GUIWidgetInput.PressDesc.PressState.PRESS });
            EngineLoop.RunFrame();
            widget.GetComponent<GUIWidgetInput>().onPress(new GUIWidgetInput.PressDesc { go = widget, pressState = GUIWidgetInput.PressDesc.PressState.RELEASE });
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Rules: an order for more than one fills exactly the free storage (storages' capacity minus stored
        /// and queued ammo), one ProduceAmmo a unit; with no room left nothing is charged or queued; time passed is
        /// turned into finished units head of queue first, the rest counting toward the next unit.
        /// </summary>
        [Fact]
        public void FillOrderTakesTheFreeCapacityAndElapsedTimeFinishesUnitsInOrder()
        {
            using (MainSceneHost main = Boot())
            using (BootedGame game = main.Game)
            {
                ProjectileManager projectiles = Singleton.ProjectileManager;
                Assert.Equal(20, Castle.GetTotalAmmoCapacity());
                Assert.Equal(5, Castle.GetAmmoCapacityInStorage());
                int gold = Gold();

                projectiles.ProduceProjectile(NewProjectile("fast", 99));
                Assert.Equal(15, projectiles.GetProductionQueue().Sum(p => p.Amount));
                Assert.Equal(20, Castle.GetAmmoCapacityInStorage() + Castle.GetAmmoCapacityInProduction());
                Assert.Equal(gold - 15 * 25, Gold());
                game.RunUntil(() => PostedCount(game, "ProduceAmmo") == 15);

                projectiles.ProduceProjectile(NewProjectile("big", 99));
                Assert.Equal(gold - 15 * 25, Gold());
                Assert.Single(projectiles.GetProductionQueue());

                // 2.5 units' time: two finish, the third has half its time left.
                float unit = projectiles.GetProductionQueue()[0].GetProductionTime();
                Singleton.DataManager.CastleManager.Writer.SetAmmoProductionStartTimestamp(Singleton.TimeMachine.GetRealUtcTime().AddSeconds(-2.5 * unit));
                game.RunUntil(() => projectiles.GetAmmoAmount("fast") == 2);
                Assert.Equal(13, projectiles.GetProductionQueue()[0].Amount);
                Assert.InRange(projectiles.GetTotalProductionTime(), 12.5f * unit - 1f, 12.5f * unit);
            }
        }

        /// <summary>
        /// Research bought for the next level is charged, posted (ResearchProjectile) and runs; when its time
        /// is up the projectile and the stored ammo of its type reach that level (FinishResearchProjectile).
        /// </summary>
        [Fact]
        public void ResearchRaisesTheProjectileLevelWhenItsTimeIsUp()
        {
            using (MainSceneHost main = Boot(profile =>
            {
                LaboratoryAtLevel2(profile);
                profile["castle"]["resourcesList"][0]["quantity"] = 2500;
            }))
            using (BootedGame game = main.Game)
            {
                ProjectileManager projectiles = Singleton.ProjectileManager;
                int gold = Gold();

                // As the upgrade popup of the laboratory does it.
                Assert.True(projectiles.GetResearchListForLabLevel(2).Single(p => p.projectileData.ID == "big").Productibility);
                PriceBonusData research = new PriceBonusData(NewProjectile("big", 1, 2), PriceBonusData.PBDType.PBD_RESEARCH);
                Assert.True(Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(research));
                projectiles.ResearchProjectileLevel("big");
                Assert.Equal(gold - 2000, Gold());
                Assert.True(projectiles.IsSomethingResearchingNow());
                Assert.Equal(2, Castle.GetResearchData().projectileLevel);
                Assert.Equal("big", (string)Posted(game, "ResearchProjectile")["projectileId"]);

                EngineLoop.RunFrames(10);
                Assert.Equal(1, Castle.GetProjectileLevel("big"));
                Castle.GetResearchData().researchStartTimestamp = Singleton.TimeMachine.GetRealUtcTime().AddSeconds(-1201);
                game.RunUntil(() => !projectiles.IsSomethingResearchingNow());
                Assert.Equal(2, Castle.GetProjectileLevel("big"));
                Assert.Equal(2, Castle.GetAmmoStoredList().Single(a => a.projectileId == "big").projectileLevel);
                Assert.Equal(2, projectiles.GetProjectileDataById("big").Level);
                Assert.NotNull(Posted(game, "FinishResearchProjectile"));
            }
        }

        /// <summary>
        /// Rules: a level is researchable only when the laboratory reaches the level's requirement, the armory
        /// the projectile's, and a next level exists.
        /// </summary>
        [Fact]
        public void ResearchNeedsTheLaboratoryArmoryAndANextLevel()
        {
            using (MainSceneHost main = Boot(profile =>
            {
                LaboratoryAtLevel2(profile);
                ((JsonArray)profile["castle"]["ammoLevelsList"]).OfType<JsonObject>().Single(a => (string)a["projectileId"] == "fast")["projectileLevel"] = 5;
            }))
            using (main.Game)
            {
                Func<int, string, bool> researchable = (lab, id) => Singleton.ProjectileManager.GetResearchListForLabLevel(lab).Single(p => p.projectileData.ID == id).Productibility;
                Assert.False(researchable(1, "big"));
                Assert.True(researchable(2, "big"));
                // The last level has no next one.
                Assert.False(researchable(5, "fast"));
                // Cluster needs an armory of level 2; this one is level 1.
                Assert.False(researchable(2, "cluster"));
            }
        }

        /// <summary>
        /// After a defeated enemy castle the loot cart drives up (ShowLootCart showed) once the balconomy's
        /// seconds (600) since it was last seen have passed, the player opens its notification and collects: the gold
        /// and mana made since the last collect (one a second) go to storage (postLootCartCollect) and the emptied
        /// cart leaves (ShowLootCart not showed).
        /// </summary>
        [Fact]
        public void LootCartComesAfterADefeatAndIsCollected()
        {
            using (MainSceneHost main = Boot(profile =>
            {
                profile["map"][0]["defeated"] = true;
                profile["lootCart"]["lastLootCartSeenTimestamp"] = DateTimeOffset.UtcNow.AddMinutes(-20).ToUnixTimeSeconds();
                profile["lootCart"]["lastLootCartCollectedTimestamp"] = DateTimeOffset.UtcNow.AddMinutes(-5).ToUnixTimeSeconds();
            }))
            using (BootedGame game = main.Game)
            {
                // The cart's travel time, as its scene sets it, kept short here.
                GameObject.Find("lootCart").GetComponent<LootCartBehavior>().fTravelTimeMax = 0.2f;
                Assert.True((bool)Posted(game, "ShowLootCart")["showed"]);
                game.RunUntil(() => UnityEngine.Object.FindObjectOfType<LootCartNotificationControl>() != null);
                // The player presses the cart's notification (input reports a press to its widget).
                LootCartNotificationControl notificationControl = UnityEngine.Object.FindObjectOfType<LootCartNotificationControl>();
                GameObject notification = notificationControl.gameObject;
                game.RunUntil(() => notificationControl.IsEnabled() && notificationControl.GetVisibilityState() == BaseControl.VisibilityState.SHOW);
                notification.GetComponent<GUIWidgetInput>().onPress(new GUIWidgetInput.PressDesc { go = notification, pressState = GUIWidgetInput.PressDesc.PressState.PRESS });
                int gold = Gold(), mana = Singleton.ResourceManager.GetQuantityOfResourceOfType(Res.MANA);
                // The opened notification shows what the cart holds now.
                EngineLoop.RunFrame();
                Assert.InRange(int.Parse(notificationControl.goldLabel.GetComponent<TextFieldExtension>().realText), 300, 420);

                main.Click("buttonLootCartCollect");
                JsonObject collect = Posted(game, "postLootCartCollect");
                Assert.Equal(1, (int)collect["defeatedCastles"]);
                Assert.InRange((int)collect["goldCollected"], 300, 420);
                Assert.Equal(gold + (int)collect["goldCollected"], Gold());
                Assert.Equal(mana + (int)collect["manaCollected"], Singleton.ResourceManager.GetQuantityOfResourceOfType(Res.MANA));
                game.RunUntil(() => PostedCount(game, "ShowLootCart") == 2);
                Assert.False((bool)Posted(game, "ShowLootCart")["showed"]);
                Assert.False(Singleton.DataManager.ProfileManager.Viewer.IsLootCartShowed());
            }
        }

        /// <summary>
        /// When the catapult workshop's upgrade (buttonUpgrade, the upgrade popup's BuyUpgrade) is finished
        /// (buttonPremium, paid in gems) the catapult takes the looks of the workshop's new level (frame and arm
        /// sprites of the level's collection).
        /// </summary>
        [Fact]
        public void FinishedWorkshopUpgradeShowsTheCatapultOfTheNewLevel()
        {
            // A workshop of level 2 needs a throne of level 2.
            using (MainSceneHost main = Boot(profile => ((JsonArray)profile["castle"]["roomsList"]).OfType<JsonObject>().Single(r => (string)r["roomType"] == "THRONE")["roomLevel"] = 2))
            using (BootedGame game = main.Game)
            {
                // The catapult's art as its scene holds it: a frame and an arm, a sprite collection a level.
                BaseCatapultHelper catapult = Singleton.CatapultManager.Catapult.GetComponent<BaseCatapultHelper>();
                Assert.Equal("Rocket_frame_1", catapult.frame.GetCurrentSpriteDef().name);

                // The workshop selected, its upgrade bought and finished at once with gems (the premium button).
                Select(main, DataManager.CastleDataManager.CastleData.RoomType.CATAPULT_WORKSHOP);
                main.Click("buttonUpgrade");
                main.ClickPopupButton(main.ShownPopup<UpgradePopup>(PopupManager.EPopupType.UPGRADE_POPUP), "BuyUpgrade");
                main.Click("buttonPremium");
                main.ClickPopupButton(main.ShownPopup<CantorPopup>(PopupManager.EPopupType.CANTOR_POPUP), "BuyResources");
                game.RunUntil(() => catapult.frame.GetCurrentSpriteDef().name == "Rocket_frame_2");
                Assert.Equal(2, Castle.GetCatapultWorkshopRoomLevel());
                Assert.Equal("0_upgrade_2", catapult.frame.Collection.name);
                Assert.Equal("Rocket_arm_2", catapult.arm.GetCurrentSpriteDef().name);
            }
        }

        private static void LaboratoryAtLevel2(JsonObject profile)
        {
            ((JsonArray)profile["castle"]["roomsList"]).OfType<JsonObject>().Single(r => (string)r["roomType"] == "LABORATORY")["roomLevel"] = 2;
        }
    }
}
