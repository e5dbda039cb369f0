using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using RoomData = DataManager.CastleDataManager.CastleData.RoomData;
using RoomType = DataManager.CastleDataManager.CastleData.RoomType;
using Res = ResourceManager.ResourceType;

namespace Game.Tests
{
    /// <summary>The home castle in mainScene (edit, buy, build, premium, collect, fortifications).</summary>
    public class CastleTests
    {
        private static int Held(Res type)
        {
            return Singleton.ResourceManager.GetQuantityOfResourceOfType(type);
        }

        private static RoomData Data(GameObject room)
        {
            return Singleton.DataManager.CastleManager.Viewer.GetRoomByName(room.GetComponent<BaseRoom>().GetRoomName());
        }

        /// <summary>The bodies the server stand-in was posted on this route.</summary>
        private static JsonObject[] Posted(MainSceneHost main, string route)
        {
            return main.Game.Server.Posted.Where(p => p.Route == route).Select(p => p.Body).ToArray();
        }

        /// <summary>The one body posted on this route, once the server stand-in has it.</summary>
        private static JsonObject PostedOnce(MainSceneHost main, string route)
        {
            main.Game.RunUntil(() => Posted(main, route).Length > 0, 90);
            return Assert.Single(Posted(main, route));
        }

        /// <summary>Selects a room as the player does: a click on it (a second one when the first only deselected it).</summary>
        private static void Select(MainSceneHost main, GameObject room)
        {
            main.Click(room);
            if (Singleton.CastleManager.GetSelectedRoomGO() != room)
            {
                main.Click(room);
            }
            Assert.Same(room, Singleton.CastleManager.GetSelectedRoomGO());
        }

        /// <summary>Drags a room as the input does: start on it, move, drop at a world point.</summary>
        internal static void Drag(GameObject room, Vector3 to)
        {
            GUIWidgetInput input = room.GetComponent<GUIWidgetInput>();
            foreach (GUIWidgetInput.DragDesc.DragState state in new[] { GUIWidgetInput.DragDesc.DragState.DRAG_START, GUIWidgetInput.DragDesc.DragState.DRAG, GUIWidgetInput.DragDesc.DragState.DROP })
            {
                input.onDragDrop(new GUIWidgetInput.DragDesc { go = room, dragState = state, v3ObjectDragPointPositionWithOffset = to });
                EngineLoop.RunFrame();
            }
        }

        /// <summary>Opens the shop from the layout, goes to a category and clicks a room's buy button.</summary>
        private static ShopPopup BuyFromShop(MainSceneHost main, ShopPopup.EShopCategory category, RoomType room)
        {
            main.Click("buttonShop");
            ShopPopup shop = main.ShownPopup<ShopPopup>(PopupManager.EPopupType.SHOP_POPUP);
            main.ClickPopupButton(shop, "category_" + category);
            main.Click(shop.GetChildByName("shopRoom_" + room));
            return shop;
        }

        /// <summary>Select a room, drag it to a free spot (saved and posted), onto a taken one (snaps back), show its info.</summary>
        [Fact]
        public void SelectDragDropAndInfoEditTheCastle()
        {
            using (MainSceneHost main = new MainSceneHost())
            {
                GameObject vault = main.Room(RoomType.TREASURY_VAULT);
                Vector3 start = vault.transform.localPosition;
                Select(main, vault);
                Assert.True(main.Layout.SelectedRoomOptionsBar.GetComponent<BaseControl>().IsShowOrShowInProgress());

                // Onto the throne's cells: the room goes back where it was and nothing is saved.
                Drag(vault, main.Room(RoomType.THRONE).transform.position);
                Assert.Equal(start.x, vault.transform.localPosition.x);
                Assert.Equal(start.y, vault.transform.localPosition.y);
                Assert.Empty(Posted(main, "SetRoomPosition"));

                // A free spot above the castle: kept, written to the layout and posted.
                Select(main, vault);
                Drag(vault, new Vector3(32f, 14f, 0f));
                Assert.Equal(32f, vault.transform.localPosition.x);
                Assert.Equal(14f, vault.transform.localPosition.y);
                Vector2 saved;
                DataManager.CastleDataManager.CastleData castle = Singleton.DataManager.CastleManager.Viewer.GetAllCastleDataForInit();
                Assert.True(castle.Layouts[castle.activeLayout].TryGetRoomPosition(Data(vault).RoomLayoutID, out saved));
                Assert.Equal(new Vector2(32f, 14f), saved);
                JsonObject body = PostedOnce(main, "SetRoomPosition");
                Assert.Equal("treasuryVault2", (string)body["roomId"]);
                Assert.Equal(32f, (float)body["xPosition"]);
                Assert.Equal(14f, (float)body["yPosition"]);

                Select(main, vault);
                main.Click("buttonInfo");
                InfoPopup info = main.ShownPopup<InfoPopup>(PopupManager.EPopupType.INFO_POPUP);
                Assert.Equal(RoomType.TREASURY_VAULT, info.CastleRoomRef.GetComponent<GuiRoom>().RoomType);
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>
        /// Shop, room button, placement on the castle (refused over another room), accept: mana charged, BuyRoom
        /// posted, the room builds; cancelled before its first level it is removed and paid back. A throne of level 2 allows
        /// a second tax collector, which makes nothing while it builds.
        /// </summary>
        [Fact]
        public void BuyingARoomChargesPostsAndStartsConstruction()
        {
            using (MainSceneHost main = EconomyTests.Boot(profile => ((JsonArray)profile["castle"]["roomsList"]).OfType<JsonObject>().Single(r => (string)r["roomType"] == "THRONE")["roomLevel"] = 2))
            using (main.Game)
            {
                int mana = Held(Res.MANA);
                int rooms = main.Castle.Rooms.Count;
                BuyFromShop(main, ShopPopup.EShopCategory.SHOP_RESOURCES, RoomType.TAX_COLLECTOR);
                Assert.True(Singleton.CastleManager.IsNewRoomOnScene());
                Assert.Equal(rooms + 1, main.Castle.Rooms.Count);
                Assert.Equal(mana, Held(Res.MANA));

                // Over the throne the placement is refused: accept is greyed and buys nothing.
                GameObject placed = main.Castle.Rooms.Last();
                Drag(placed, main.Room(RoomType.THRONE).transform.position);
                Assert.True(main.Find("buttonAccept").GetComponent<BaseControl>().IsGrayedOut());
                main.Find("buttonAccept").GetComponent<GUIWidgetInput>().OnClick();
                EngineLoop.RunFrames(10);
                Assert.True(Singleton.CastleManager.IsNewRoomOnScene());
                Assert.Equal(mana, Held(Res.MANA));
                Assert.Empty(Posted(main, "BuyRoom"));

                // A free spot above the castle.
                Drag(placed, new Vector3(28f, 14f, 0f));
                Assert.False(main.Find("buttonAccept").GetComponent<BaseControl>().IsGrayedOut());
                main.Click("buttonAccept");
                Assert.False(Singleton.CastleManager.IsNewRoomOnScene());
                Assert.Equal(mana - 100, Held(Res.MANA));
                JsonObject body = PostedOnce(main, "BuyRoom");
                Assert.Equal("TAX_COLLECTOR", (string)body["roomType"]);
                Assert.Equal("MANA", (string)body["resourceType"]);
                Assert.Equal(100, (int)body["resourceQuantity"]);
                RoomData collector = Data(placed);
                Assert.Equal(0, collector.Level);
                Assert.True(collector.IsUnderConstruction);
                Assert.Equal(0, Singleton.CastleManager.GetFreeBuildersCount());

                // Cancelled while first built (level 0): off the castle, its data and the layout, fully paid back.
                main.Click("buttonCancel");
                main.ClickPopupButton(main.ShownPopup<MessagePopup>(PopupManager.EPopupType.MESSAGE_POPUP), "buttonOk");
                Assert.Equal(collector.Name, (string)PostedOnce(main, "CancelBuildingRoom")["roomId"]);
                Assert.Equal(mana, Held(Res.MANA));
                Assert.Null(Singleton.DataManager.CastleManager.Viewer.GetRoomByName(collector.Name));
                DataManager.CastleDataManager.CastleData castle = Singleton.DataManager.CastleManager.Viewer.GetAllCastleDataForInit();
                Vector2 position;
                Assert.False(castle.Layouts[castle.activeLayout].TryGetRoomPosition(collector.RoomLayoutID, out position));
                main.Game.RunUntil(() => main.Castle.Rooms.Count == rooms, 10);
                Assert.Equal(1, Singleton.CastleManager.GetFreeBuildersCount());
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>
        /// Upgrade through UpgradePopup (charged, posted, building), cancel (refunded in full, posted), and a
        /// construction whose time has run out finishes by itself (level up, FinishBuilding posted).
        /// </summary>
        [Fact]
        public void UpgradeCancelAndFinishConstruction()
        {
            using (MainSceneHost main = new MainSceneHost())
            {
                GameObject throne = main.Room(RoomType.THRONE);
                int gold = Held(Res.GOLD);
                Select(main, throne);
                main.Click("buttonUpgrade");
                main.ClickPopupButton(main.ShownPopup<UpgradePopup>(PopupManager.EPopupType.UPGRADE_POPUP), "BuyUpgrade");
                Assert.Equal(gold - 400, Held(Res.GOLD));
                Assert.True(Data(throne).IsUnderConstruction);
                Assert.Equal("throneHall1", (string)PostedOnce(main, "UpgradeRoom")["roomId"]);

                main.Click("buttonCancel");
                main.ClickPopupButton(main.ShownPopup<MessagePopup>(PopupManager.EPopupType.MESSAGE_POPUP), "buttonOk");
                PostedOnce(main, "CancelBuildingRoom");
                Assert.Equal(gold, Held(Res.GOLD));
                Assert.False(Data(throne).IsUnderConstruction);
                Assert.Equal(1, Data(throne).Level);

                Select(main, throne);
                main.Click("buttonUpgrade");
                main.ClickPopupButton(main.ShownPopup<UpgradePopup>(PopupManager.EPopupType.UPGRADE_POPUP), "BuyUpgrade");
                // As if the 240 s the balconomy gives for level 2 had passed.
                Data(throne).BuildingStartTimestamp = Data(throne).BuildingStartTimestamp.AddSeconds(-241);
                Assert.Equal("throneHall1", (string)PostedOnce(main, "FinishBuilding")["roomId"]);
                Assert.Equal(2, Data(throne).Level);
                Assert.False(Data(throne).IsUnderConstruction);
                Assert.Empty(main.Exceptions);
            }
        }
        /// <summary>
        /// Gems finish a construction at once (CantorPopup from the premium button: charged, posted, level up)
        /// buy gold in the shop's exchange (charged, gold added, posted) and boost a production room for a day (posted).
        /// </summary>
        [Fact]
        public void GemsFinishConstructionExchangeForGoldAndBoost()
        {
            using (MainSceneHost main = new MainSceneHost())
            {
                GameObject throne = main.Room(RoomType.THRONE);
                Select(main, throne);
                main.Click("buttonUpgrade");
                main.ClickPopupButton(main.ShownPopup<UpgradePopup>(PopupManager.EPopupType.UPGRADE_POPUP), "BuyUpgrade");
                int gems = Held(Res.RUBY);
                main.Click("buttonPremium");
                main.ClickPopupButton(main.ShownPopup<CantorPopup>(PopupManager.EPopupType.CANTOR_POPUP), "BuyResources");
                JsonObject finish = PostedOnce(main, "FinishBuildingImmediately");
                Assert.Equal("throneHall1", (string)finish["roomId"]);
                Assert.True((int)finish["hardSpend"] > 0);
                Assert.Equal(gems - (int)finish["hardSpend"], Held(Res.RUBY));
                Assert.Equal(2, Data(throne).Level);
                Assert.False(Data(throne).IsUnderConstruction);

                gems = Held(Res.RUBY);
                int gold = Held(Res.GOLD);
                main.Click("buttonShop");
                ShopPopup shop = main.ShownPopup<ShopPopup>(PopupManager.EPopupType.SHOP_POPUP);
                main.ClickPopupButton(shop, "category_SHOP_RESOURCES");
                main.Click(shop.GetChildByName("exchangeGold10"));
                JsonObject exchange = PostedOnce(main, "ExchangeResources");
                Assert.Equal("GOLD", (string)exchange["resourceType"]);
                Assert.Equal(gold + (int)exchange["resourceQuantity"], Held(Res.GOLD));
                Assert.Equal(gems - (int)exchange["hardSpend"], Held(Res.RUBY));
                Assert.True((int)exchange["resourceQuantity"] > 0 && (int)exchange["hardSpend"] > 0);

                // A production boost for a day.
                shop.Hide(0f);
                gems = Held(Res.RUBY);
                GameObject collector = main.Room(RoomType.TAX_COLLECTOR);
                Select(main, collector);
                main.Click("buttonPremium");
                main.ClickPopupButton(main.ShownPopup<CantorPopup>(PopupManager.EPopupType.CANTOR_POPUP), "BuyResources");
                JsonObject boost = PostedOnce(main, "BoostProduction");
                Assert.Equal("taxCollector4", (string)boost["roomId"]);
                Assert.Equal(gems - (int)boost["hardSpend"], Held(Res.RUBY));
                Assert.True(Singleton.CastleManager.IsProductionRoomAlreadyBoosted((DataManager.CastleDataManager.CastleData.ProductionRoomData)Data(collector)));
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>
        /// The collect button takes what the tax collector and the alchemical workshop made (capped at their
        /// capacity); into an almost full storage it takes what fits and leaves the rest in the room.
        /// </summary>
        [Fact]
        public void CollectTakesProductionIntoStorage()
        {
            using (MainSceneHost main = new MainSceneHost())
            {
                int gold = Held(Res.GOLD), mana = Held(Res.MANA);
                Select(main, main.Room(RoomType.TAX_COLLECTOR));
                main.Click("buttonCollect");
                JsonObject body = PostedOnce(main, "CollectResourceFromCollectors");
                Assert.Equal("taxCollector4", (string)body["roomId"]);
                Assert.Equal("GOLD", (string)body["resourceType"]);
                // Produced since 2026-01-01 at 1 a second: the room's capacity, 200.
                Assert.Equal(200, (int)body["resourceQuantity"]);
                Assert.Equal(gold + 200, Held(Res.GOLD));

                Select(main, main.Room(RoomType.ALCHEMICAL_WORKSHOP));
                main.Click("buttonCollect");
                main.Game.RunUntil(() => Posted(main, "CollectResourceFromCollectors").Length == 2, 90);
                Assert.Equal("MANA", (string)Posted(main, "CollectResourceFromCollectors")[1]["resourceType"]);
                Assert.Equal(mana + 200, Held(Res.MANA));

                // Storage with room for less than the room made: what fits is taken, the rest stays in the room.
                GameObject collector = main.Room(RoomType.TAX_COLLECTOR);
                ((DataManager.CastleDataManager.CastleData.ProductionRoomData)Data(collector)).LastCollectTime = new DateTime(2026, 1, 1);
                Singleton.ResourceManager.AddResourceToStorage(Res.GOLD, Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(Res.GOLD) - 50);
                gold = Held(Res.GOLD);
                Select(main, collector);
                main.Click("buttonCollect");
                main.Game.RunUntil(() => Posted(main, "CollectResourceFromCollectors").Length == 3, 90);
                Assert.Equal(50, (int)Posted(main, "CollectResourceFromCollectors")[2]["resourceQuantity"]);
                Assert.Equal(gold + 50, Held(Res.GOLD));
                Assert.Equal(150, ((DataManager.CastleDataManager.CastleData.ProductionRoomData)Data(collector)).ResourceToCollect.Quantity);
                Assert.Single(Messages());
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>Boots with one more built room in the server's profile, at a layout position (none when x is NaN).</summary>
        private static BootedGame BootWithRoom(string roomType, string name, int layoutId, float x, float y)
        {
            BootedGame game = new BootedGame(false);
            JsonObject castle = (JsonObject)game.Server.Profile["castle"];
            ((JsonArray)castle["roomsList"]).Add(new JsonObject { ["name"] = name, ["roomType"] = roomType, ["roomLevel"] = 1, ["layoutID"] = layoutId, ["buildingStartTimestamp"] = "01/01/0001 00:00:00" });
            if (!float.IsNaN(x))
            {
                JsonArray positions = (JsonArray)((JsonObject)((JsonArray)castle["layout"])[0])["rooms"];
                positions.Add(new JsonObject { ["roomID"] = layoutId, ["position"] = new JsonObject { ["x"] = x, ["y"] = y } });
            }
            game.Host.CreateApplicationStartScene();
            Assert.True(game.Host.RunUntilMainSceneRequested(1800), "the game did not ask for mainScene");
            return game;
        }

        /// <summary>A wall flips to its other side in place (posted), then is destroyed for a tenth of its price back (posted).</summary>
        [Fact]
        public void FortificationFlipsAndIsDestroyed()
        {
            using (BootedGame game = BootWithRoom("FORTIFICATIONS_WALL_LEFT", "fortificationsWall14", 14, 4f, 14f))
            using (MainSceneHost main = new MainSceneHost(game))
            {
                Select(main, main.Room(RoomType.FORTIFICATIONS_WALL_LEFT));
                main.Click("buttonFlip");
                Assert.Equal("fortificationsWall14", (string)PostedOnce(main, "FlipFortification")["roomId"]);
                main.Game.RunUntil(() => main.Room(RoomType.FORTIFICATIONS_WALL_LEFT) == null, 10);
                GameObject wall = main.Room(RoomType.FORTIFICATIONS_WALL_RIGHT);
                Assert.Equal(4f, wall.transform.localPosition.x);
                Assert.Equal(14f, wall.transform.localPosition.y);
                Assert.Equal(RoomType.FORTIFICATIONS_WALL_RIGHT, Data(wall).Type);

                int gold = Held(Res.GOLD);
                Select(main, wall);
                main.Click("buttonDestroy");
                main.ClickPopupButton(main.ShownPopup<MessagePopup>(PopupManager.EPopupType.MESSAGE_POPUP), "buttonOk");
                Assert.Equal("fortificationsWall14", (string)PostedOnce(main, "DestroyFortification")["roomId"]);
                Assert.Equal(gold + 10, Held(Res.GOLD));
                Assert.Null(Singleton.DataManager.CastleManager.Viewer.GetRoomByName("fortificationsWall14"));
                main.Game.RunUntil(() => main.Room(RoomType.FORTIFICATIONS_WALL_RIGHT) == null, 10);
                Assert.Empty(main.Exceptions);
            }
        }
        /// <summary>
        /// RoomGridData.FindProperPositionForRoomAdjacentToCastle: a room the layout has no position for is put, at
        /// load, on the first free spot scanning rows up and columns right to left whose left neighbour spot is taken
        /// (here above the castle, right of the roof), inside the grid; the spot is saved and posted.
        /// </summary>
        [Fact]
        public void RoomWithoutPositionIsPlacedNextToTheCastle()
        {
            using (BootedGame game = BootWithRoom("BUILDER", "builder20", 20, float.NaN, 0f))
            using (MainSceneHost main = new MainSceneHost(game))
            {
                GameObject builder = main.Castle.Rooms.Find(room => room.GetComponent<BaseRoom>().GetRoomName() == "builder20");
                Assert.Equal(28f, builder.transform.localPosition.x);
                Assert.Equal(14f, builder.transform.localPosition.y);
                JsonObject body = PostedOnce(main, "SetRoomPosition");
                Assert.Equal("builder20", (string)body["roomId"]);
                Assert.Equal(28f, (float)body["xPosition"]);
                Assert.Equal(14f, (float)body["yPosition"]);
                Assert.Empty(main.Exceptions);
            }
        }
        /// <summary>
        /// Not enough gold for an upgrade: the gem exchange for the missing gold is offered (CantorPopup); declined from
        /// its X it buys nothing; taking it posts the exchange and the upgrade goes on with the gold bought.
        /// </summary>
        [Fact]
        public void NotEnoughGoldOffersTheExchangeThenUpgrades()
        {
            BootedGame game = new BootedGame(false);
            JsonArray resources = (JsonArray)((JsonObject)game.Server.Profile["castle"])["resourcesList"];
            resources.OfType<JsonObject>().First(r => (string)r["resourceType"] == "GOLD")["quantity"] = 100;
            game.Host.CreateApplicationStartScene();
            Assert.True(game.Host.RunUntilMainSceneRequested(1800), "the game did not ask for mainScene");
            using (game)
            using (MainSceneHost main = new MainSceneHost(game))
            {
                int gems = Held(Res.RUBY);
                GameObject throne = main.Room(RoomType.THRONE);
                Select(main, throne);
                main.Click("buttonUpgrade");
                UpgradePopup upgrade = main.ShownPopup<UpgradePopup>(PopupManager.EPopupType.UPGRADE_POPUP);
                main.ClickPopupButton(upgrade, "BuyUpgrade");
                Assert.False(Data(throne).IsUnderConstruction);
                Assert.Equal(100, Held(Res.GOLD));

                MetaTests.CloseFromX(main, main.ShownPopup<CantorPopup>(PopupManager.EPopupType.CANTOR_POPUP));
                EngineLoop.RunFrames(10);
                Assert.Empty(Posted(main, "ExchangeResources"));
                Assert.Equal(gems, Held(Res.RUBY));
                Assert.False(Data(throne).IsUnderConstruction);

                main.ClickPopupButton(upgrade, "BuyUpgrade");
                main.ClickPopupButton(main.ShownPopup<CantorPopup>(PopupManager.EPopupType.CANTOR_POPUP), "BuyResources");
                JsonObject exchange = PostedOnce(main, "ExchangeResources");
                Assert.Equal(300, (int)exchange["resourceQuantity"]);
                Assert.Equal(gems - (int)exchange["hardSpend"], Held(Res.RUBY));
                Assert.Equal("throneHall1", (string)PostedOnce(main, "UpgradeRoom")["roomId"]);
                Assert.True(Data(throne).IsUnderConstruction);
                Assert.Equal(0, Held(Res.GOLD));
                Assert.Empty(main.Exceptions);
            }
        }
        /// <summary>The texts of the short messages shown so far.</summary>
        private static string[] Messages()
        {
            return Singleton.GuiManager.Messages.allMessages.Select(m => m.TextLabel.GetComponent<TextMesh>().text).ToArray();
        }

        /// <summary>
        /// The shop places no room over the throne level's limit (one archer room owned; cannons need throne 2) and,
        /// with every builder busy, offers to finish the nearest construction for gems instead.
        /// </summary>
        [Fact]
        public void ShopRefusesRoomsOverTheLimitOrWithoutAFreeBuilder()
        {
            using (MainSceneHost main = new MainSceneHost())
            {
                int rooms = main.Castle.Rooms.Count;
                ShopPopup shop = BuyFromShop(main, ShopPopup.EShopCategory.SHOP_DEFENCE, RoomType.ARCHER);
                Assert.Contains(Singleton.TextManager.GetTextParametrized("UPGRADE_ROOM_REQUIREMENT", Singleton.DataManager.BalconomyManager.Viewer.GetRoomFullName("throneHall"), "2"), Messages());
                main.Click(shop.GetChildByName("shopRoom_CANNON"));
                Assert.Contains(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_18"), Messages());
                Assert.False(Singleton.CastleManager.IsNewRoomOnScene());
                Assert.Equal(rooms, main.Castle.Rooms.Count);
                shop.Hide(0f);

                // The only builder goes to the throne.
                Select(main, main.Room(RoomType.THRONE));
                main.Click("buttonUpgrade");
                main.ClickPopupButton(main.ShownPopup<UpgradePopup>(PopupManager.EPopupType.UPGRADE_POPUP), "BuyUpgrade");
                BuyFromShop(main, ShopPopup.EShopCategory.SHOP_FORTIFICATIONS, RoomType.FORTIFICATIONS_WALL_LEFT);
                CantorPopup cantor = main.ShownPopup<CantorPopup>(PopupManager.EPopupType.CANTOR_POPUP);
                Assert.Equal(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_4"), cantor.TitleLabel.GetComponent<TextMesh>().text);
                Assert.False(Singleton.CastleManager.IsNewRoomOnScene());
                Assert.Equal(rooms, main.Castle.Rooms.Count);
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>
        /// With both builders busy, the offer to free one finishes the construction nearest its end: the vault with
        /// 120 s left (2 gems), not the mana storage just started (240 s left, 3 gems).
        /// </summary>
        [Fact]
        public void NoFreeBuilderOfferFinishesTheConstructionNearestItsEnd()
        {
            using (BootedGame game = new BootedGame(false))
            {
                JsonArray rooms = (JsonArray)game.Server.Profile["castle"]["roomsList"];
                rooms.Add(new JsonObject { ["name"] = "builder20", ["roomType"] = "BUILDER", ["roomLevel"] = 1, ["layoutID"] = 20, ["buildingStartTimestamp"] = "01/01/0001 00:00:00" });
                JsonNode Room(string name) => rooms.First(r => (string)r["name"] == name);
                Room("treasuryVault2")["buildingStartTimestamp"] = DateTime.UtcNow.AddSeconds(-120).ToString("dd/MM/yyyy HH:mm:ss");
                Room("manaPotionStorage3")["buildingStartTimestamp"] = DateTime.UtcNow.ToString("dd/MM/yyyy HH:mm:ss");
                game.Host.CreateApplicationStartScene();
                Assert.True(game.Host.RunUntilMainSceneRequested(1800), "the game did not ask for mainScene");
                using (MainSceneHost main = new MainSceneHost(game))
                {
                    BuyFromShop(main, ShopPopup.EShopCategory.SHOP_FORTIFICATIONS, RoomType.FORTIFICATIONS_WALL_LEFT);
                    main.ClickPopupButton(main.ShownPopup<CantorPopup>(PopupManager.EPopupType.CANTOR_POPUP), "BuyResources");
                    JsonObject finish = PostedOnce(main, "FinishBuildingImmediately");
                    Assert.Equal("treasuryVault2", (string)finish["roomId"]);
                    Assert.Equal(2, (int)finish["hardSpend"]);
                    Assert.True(Singleton.DataManager.CastleManager.Viewer.GetRoomByName("manaPotionStorage3").IsUnderConstruction);
                }
            }
        }
    }
}
