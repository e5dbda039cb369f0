using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Res = ResourceManager.ResourceType;

namespace Game.Tests
{
    /// <summary>
    /// The shop (charge, redeem, refund through ShoppingMall), real-money in-app purchases and rewarded
    /// video ads (the video tent and the armory, each with its daily cap).
    /// </summary>
    public class ShopTests
    {
        private static int Held(Res type)
        {
            return Singleton.ResourceManager.GetQuantityOfResourceOfType(type);
        }

        /// <summary>
        /// The shop opens on its main tab; a category button shows that tab (and the back
        /// button, which returns to the main tab); an exchange offer there takes gems for gold, posts ExchangeResources
        /// and closes the shop.
        /// </summary>
        [Fact]
        public void ShopTabsSwitchAndAnExchangeOfferBuysGold()
        {
            using (MainSceneHost main = EconomyTests.Boot())
            using (BootedGame game = main.Game)
            {
                main.Click("buttonShop");
                ShopPopup shop = main.ShownPopup<ShopPopup>(PopupManager.EPopupType.SHOP_POPUP);
                Func<string, bool> shown = tab => shop.transform.Find(tab).gameObject.activeSelf;
                Assert.True(shown("tabMain"));
                Assert.False(shown("tabResources"));

                main.ClickPopupButton(shop, "category_SHOP_RESOURCES");
                Assert.True(shown("tabResources"));
                Assert.False(shown("tabMain"));
                Assert.True(shown("_backButton"));
                main.ClickPopupButton(shop, "_backButton");
                Assert.True(shown("tabMain"));
                Assert.False(shown("tabResources"));

                main.ClickPopupButton(shop, "category_SHOP_RESOURCES");
                int gold = Held(Res.GOLD), gems = Held(Res.RUBY);
                main.Click(shop.transform.Find("tabResources/exchangeGold10").gameObject);
                JsonObject exchange = EconomyTests.Posted(game, "ExchangeResources");
                Assert.True((int)exchange["hardSpend"] > 0);
                Assert.Equal(gems - (int)exchange["hardSpend"], Held(Res.RUBY));
                Assert.Equal(gold + (int)exchange["resourceQuantity"], Held(Res.GOLD));
                Assert.Equal("GOLD", (string)exchange["resourceType"]);
                // A bought offer closes the shop.
                game.RunUntil(() => !shop.IsShowOrShowInProgress());
            }
        }

        /// <summary>A local purchase charges its price, redeems its value and reports success; a refund pays back the share asked.</summary>
        [Fact]
        public void ShopPurchaseChargesRedeemsAndRefunds()
        {
            using (MainSceneHost main = EconomyTests.Boot())
            using (BootedGame game = main.Game)
            {
                List<string> bought = new List<string>();
                Singleton.ShoppingMall.OnBuyOperationComplete += (success, uid) => bought.Add(success + " " + uid);
                int gold = Held(Res.GOLD), gems = Held(Res.RUBY);

                // The resources tab's exchange: 10 gems for 200 gold.
                PriceBonusData exchange = new PriceBonusData(10, "gems2gold", 200, PriceBonusData.ResourceType.GOLD);
                Assert.True(Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(exchange));
                Assert.Equal(gems - 10, Held(Res.RUBY));
                Assert.Equal(gold + 200, Held(Res.GOLD));
                Assert.Equal(new[] { "True gems2gold" }, bought);
                Assert.Equal(gems - 10, Singleton.DataManager.ProfileManager.JSONData.currency.hard);

                // A bought room, cancelled: the refund is the price times the share, rounded.
                PriceBonusData room = new PriceBonusData(DataManager.CastleDataManager.CastleData.RoomType.ARCHER, PriceBonusData.PBDType.PBD_ROOM, 1);
                Assert.True(room.Price > 0);
                Assert.True(Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(room));
                int afterRoom = Held(room.ResourceTypeOfPrice == PriceBonusData.ResourceType.GOLD ? Res.GOLD : Res.MANA);
                Singleton.ShoppingMall.IDecideToReturnThisPreciousPriceBonusData(room, 0.5f);
                Assert.Equal(afterRoom + (int)System.Math.Round(room.Price * 0.5f, System.MidpointRounding.ToEven),
                    Held(room.ResourceTypeOfPrice == PriceBonusData.ResourceType.GOLD ? Res.GOLD : Res.MANA));
            }
        }

        /// <summary>
        /// Rules: not enough gems or more gold than storage can hold buys nothing; redeemed gold is capped by
        /// storage; an in-app item is never refunded.
        /// </summary>
        [Fact]
        public void ShopRefusesWhatCannotBePaidCapsStorageAndNeverRefundsInApps()
        {
            using (MainSceneHost main = EconomyTests.Boot())
            using (BootedGame game = main.Game)
            {
                int gold = Held(Res.GOLD), gems = Held(Res.RUBY);
                int goldCapacity = Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(Res.GOLD);

                Assert.False(Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(new PriceBonusData(gems + 1, "x", 10, PriceBonusData.ResourceType.GOLD)));
                Assert.False(Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(new PriceBonusData(PriceBonusData.PBDType.PBD_ATTACK_RANDOM_PLAYER, goldCapacity + 1, PriceBonusData.ResourceType.GOLD)));
                Assert.Equal(gold, Held(Res.GOLD));
                Assert.Equal(gems, Held(Res.RUBY));
                // The player is told why.
                Assert.Equal(new[] { "Not enough gems.", "Your storage is too small for this price." },
                    Singleton.GuiManager.Messages.allMessages.Select(m => m.TextLabel.GetComponent<TextMesh>().text));

                Assert.True(Singleton.ShoppingMall.IDecideToBuyThisPreciousPriceBonusData(new PriceBonusData(1, "x", goldCapacity, PriceBonusData.ResourceType.GOLD)));
                Assert.Equal(goldCapacity, Held(Res.GOLD));

                PriceBonusData inApp = Singleton.DataManager.BalconomyManager.Viewer.GetPriceBonusDataByInAppID("gems_small");
                Singleton.ShoppingMall.IDecideToReturnThisPreciousPriceBonusData(inApp);
                Assert.Equal(gems - 1, Held(Res.RUBY));
            }
        }

        /// <summary>
        /// The treasures tab's gem pack goes through the server's health check to the store; the store here
        /// answers unpaid, so no gems come, the purchase reports failure and the shop stays open. Once the product is
        /// paid (a test-only switch of the billing stand-in), the same button gives the pack's gems and closes the shop.
        /// </summary>
        [Fact]
        public void InAppGemPackIsRefusedUnpaidAndRedeemedWhenPaid()
        {
            Prime31.GoogleIAB.TestOnlyReset();
            using (MainSceneHost main = EconomyTests.Boot())
            using (BootedGame game = main.Game)
            {
                List<string> results = new List<string>();
                Singleton.ShoppingMall.OnBuyOperationComplete += (success, uid) => results.Add(success + " " + uid);
                int gems = Held(Res.RUBY);
                main.Click("buttonShop");
                ShopPopup shop = main.ShownPopup<ShopPopup>(PopupManager.EPopupType.SHOP_POPUP);
                main.ClickPopupButton(shop, "category_SHOP_TREASURES");
                GameObject pack = shop.transform.Find("tabTreasures/inApp_gems_small").gameObject;
                // The store names no price for it.
                Assert.Equal("Buy", pack.GetComponent<ShopInAppButton>().priceLabel.GetComponent<TextMesh>().text);

                main.Click(pack);
                game.RunUntil(() => results.Count == 1);
                Assert.True(game.ServerGot("GET /_internal/server/health/"));
                Assert.Equal("False gems_small", results[0]);
                Assert.Equal(gems, Held(Res.RUBY));
                Assert.True(shop.IsShowOrShowInProgress());

                Prime31.GoogleIAB.TestOnlyMakePurchasable("gems_small", "$0.99", 990000, "USD");
                main.Click(pack);
                game.RunUntil(() => results.Count == 2);
                Assert.Equal("True gems_small", results[1]);
                Assert.Equal(gems + 100, Held(Res.RUBY));
                game.RunUntil(() => !shop.IsShowOrShowInProgress());
            }
            Prime31.GoogleIAB.TestOnlyReset();
        }

        /// <summary>
        /// In-app purchases through the shop's own buttons: the treasures tab's paid bundle gives its value, and a second purchase
        /// while one waits for the store is ignored; with one builder the main tab offers the first builder pack, which
        /// once paid gives a builder besides its gems.
        /// </summary>
        [Fact]
        public void InAppBundleAndBuilderPackAreRedeemedAndAPurchaseInProgressBlocksAnother()
        {
            Prime31.GoogleIAB.TestOnlyReset();
            using (MainSceneHost main = EconomyTests.Boot())
            using (BootedGame game = main.Game)
            {
                List<string> results = new List<string>();
                Singleton.ShoppingMall.OnBuyOperationComplete += (success, uid) => results.Add(success + " " + uid);
                foreach (string product in new[] { "bundle_starter", "gems_small", "builderpack1" })
                {
                    Prime31.GoogleIAB.TestOnlyMakePurchasable(product, "$0.99", 990000, "USD");
                }
                int gems = Held(Res.RUBY);
                main.Click("buttonShop");
                ShopPopup shop = main.ShownPopup<ShopPopup>(PopupManager.EPopupType.SHOP_POPUP);
                main.ClickPopupButton(shop, "category_SHOP_TREASURES");
                Assert.Equal("Builder", shop.transform.Find("tabTreasures/inApp_bundle_starter/roomNameLabel").GetComponent<TextMesh>().text);

                shop.transform.Find("tabTreasures/inApp_bundle_starter").GetComponent<GUIWidgetInput>().OnClick();
                // Still waiting for the health check: this one is dropped.
                shop.transform.Find("tabTreasures/inApp_gems_small").GetComponent<GUIWidgetInput>().OnClick();
                game.RunUntil(() => results.Count == 1);
                EngineLoop.RunFrames(30);
                Assert.Equal(new[] { "True bundle_starter" }, results);
                Assert.Equal(gems + 250, Held(Res.RUBY));
                game.RunUntil(() => !shop.IsShowOrShowInProgress());

                int builders = Singleton.DataManager.CastleManager.Viewer.GetBuildersCount();
                main.Click("buttonShop");
                main.ShownPopup<ShopPopup>(PopupManager.EPopupType.SHOP_POPUP);
                Assert.False(shop.transform.Find("tabMain/column_1/inApp_builderpack2").GetComponent<BaseControl>().IsActive());
                main.Click(shop.transform.Find("tabMain/column_1/inApp_builderpack1").gameObject);
                game.RunUntil(() => results.Count == 2);
                Assert.Equal("True builderpack1", results[1]);
                Assert.Equal(builders + 1, Singleton.DataManager.CastleManager.Viewer.GetBuildersCount());
                Assert.Equal(gems + 350, Held(Res.RUBY));
            }
            Prime31.GoogleIAB.TestOnlyReset();
        }

        /// <summary>The resources tab's builder room is placed and paid in gems (BuyRoom).</summary>
        [Fact]
        public void BuilderRoomIsBoughtWithGemsFromTheResourcesTab()
        {
            using (MainSceneHost main = EconomyTests.Boot(profile => profile["currency"]["hard"] = 300))
            using (BootedGame game = main.Game)
            {
                main.Click("buttonShop");
                ShopPopup shop = main.ShownPopup<ShopPopup>(PopupManager.EPopupType.SHOP_POPUP);
                main.ClickPopupButton(shop, "category_SHOP_RESOURCES");
                // The tile names the room in the player's language.
                Assert.Equal("Builder", shop.transform.Find("tabResources/shopRoom_BUILDER").GetComponent<ShopRoomButton>().roomLabel.GetComponent<TextMesh>().text);
                main.Click(shop.transform.Find("tabResources/shopRoom_BUILDER").gameObject);
                Assert.True(Singleton.CastleManager.IsNewRoomOnScene());
                // Dropped on a free spot next to the castle.
                CastleTests.Drag(main.Castle.Rooms.Last(), new Vector3(28f, 14f, 0f));
                main.Click("buttonAccept");
                JsonObject body = EconomyTests.Posted(game, "BuyRoom");
                Assert.Equal("BUILDER", (string)body["roomType"]);
                Assert.Equal("RUBY", (string)body["resourceType"]);
                Assert.Equal(250, (int)body["resourceQuantity"]);
                Assert.Equal(50, Held(Res.RUBY));
            }
        }

        /// <summary>
        /// Rewarded videos through the video tent: the player has one free-gems video left today (counted from a watch an hour
        /// ago); the tent offers it (VideoPopup), the played video's reward brings the story character's thanks, and
        /// closing that gives the balconomy's gems (postFreeGemsCommercial). The cap is then reached: the tent goes
        /// and takes no click. Once the configured hours have passed since that first watch, the castle shows it again.
        /// </summary>
        [Fact]
        public void VideoTentGivesGemsUntilTheDailyCapWhichResetsAfterTheConfiguredHours()
        {
            using (MainSceneHost main = EconomyTests.Boot(profile => WatchedToday(profile, "freeGemsAdsCounter", "freeGemsAdsFirstWatchTimestamp", 2)))
            using (BootedGame game = main.Game)
            {
                int gems = Held(Res.RUBY);
                main.Click(GameObject.Find("videoTent"));
                VideoPopup offer = main.ShownPopup<VideoPopup>(PopupManager.EPopupType.VIDEO_POPUP);
                Assert.Equal("Watch a video to get 5 Gems?", offer.MessageLabel.GetComponent<TextMesh>().text);
                main.ClickPopupButton(offer, "PlayVideoButton");
                StoryCharacterTextPopup thanks = main.ShownPopup<StoryCharacterTextPopup>(PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP);
                game.RunUntil(() => thanks.IsEnabled(), 60);
                main.ClickPopupButton(thanks, "ExitClick");
                EconomyTests.Posted(game, "postFreeGemsCommercial");
                Assert.Equal(gems + 5, Held(Res.RUBY));

                VideoTentControl tent = GameObject.Find("videoTent").GetComponent<VideoTentControl>();
                game.RunUntil(() => tent.TentObject.GetComponent<BaseControl>().IsHided());
                main.Click(tent.gameObject);
                EngineLoop.RunFrames(30);
                Assert.Null(Singleton.GuiManager.Popups.currentPopup);

                int hours = Singleton.DataManager.BalconomyManager.Data.economy.adsSettings.freeGemsAdsHoursToResetLimit;
                Singleton.DataManager.ProfileManager.JSONData.ads.freeGemsAdsFirstWatchTimestamp = Stamp(Singleton.TimeMachine.GetRealUtcTime().AddHours(-hours));
                main.Click("buttonMap");
                game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAP && !Singleton.ScenesManager.IsLoadInProgress());
                main.CloseShownPopups();
                main.Click(UnityEngine.Object.FindObjectOfType<MapSceneLayout>().MyCastleButton);
                game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress(), 60);
                main.RunUntilLoaded();
                main.Click(GameObject.Find("videoTent"));
                main.ShownPopup<VideoPopup>(PopupManager.EPopupType.VIDEO_POPUP);
                Assert.Equal(0, Singleton.DataManager.ProfileManager.JSONData.ads.freeGemsAdsCounter);
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>
        /// Rewarded videos through the armory: with ammo in production and one armory video left today, the armory's
        /// watch-video button (labelled with the balconomy's cut) plays the video, whose reward cuts that share off
        /// the production time left (postFinishAmmoCommercial with the seconds). The cap is then reached: the armory
        /// offers no video until the configured hours have passed since the day's first watch.
        /// </summary>
        [Fact]
        public void ArmoryVideoCutsProductionTimeUntilTheDailyCapWhichResetsAfterTheConfiguredHours()
        {
            using (MainSceneHost main = EconomyTests.Boot(profile => WatchedToday(profile, "adsCounter", "adsFirstWatchTimestamp", 4)))
            using (BootedGame game = main.Game)
            {
                ArmoryPopup armory = EconomyTests.OpenArmory(main);
                ProjectileControl fast = armory.ProductionContainer.GetComponentsInChildren<ProjectileControl>().Single(t => t.GetProjectileData().ID == "fast");
                for (int i = 0; i < 3; i++)
                {
                    EconomyTests.Press(fast.gameObject);
                }
                WatchVideoButton video = armory.VideoButton.GetComponent<WatchVideoButton>();
                game.RunUntil(() => video.IsShow());
                Assert.Equal("Reduce 25%", video.ButtonLabel.GetComponent<TextMesh>().text);

                float left = Singleton.ProjectileManager.GetTotalProductionTime();
                main.ClickPopupButton(armory, "buttonVideo");
                int cut = (int)EconomyTests.Posted(game, "postFinishAmmoCommercial")["reducedTime"];
                Assert.InRange(cut, (int)(left * 0.25f) - 1, (int)(left * 0.25f));
                Assert.True(Singleton.ProjectileManager.GetTotalProductionTime() <= left - cut);

                // The next order refreshes the offer: capped, then offered again once the hours have passed.
                EconomyTests.Press(fast.gameObject);
                Assert.True(video.IsHideOrHideInProgress());
                int hours = Singleton.DataManager.BalconomyManager.Data.economy.adsSettings.adsHoursToResetLimit;
                Singleton.DataManager.ProfileManager.JSONData.ads.adsFirstWatchTimestamp = Stamp(Singleton.TimeMachine.GetRealUtcTime().AddHours(-hours));
                EconomyTests.Press(fast.gameObject);
                Assert.True(video.IsShowOrShowInProgress());
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>The profile's ads: this many videos of a source watched today, the first an hour ago.</summary>
        private static void WatchedToday(JsonObject profile, string counter, string firstWatch, int watched)
        {
            profile["ads"][counter] = watched;
            profile["ads"][firstWatch] = Stamp(DateTime.UtcNow.AddHours(-1));
        }

        /// <summary>A time as the profile keeps a first watch.</summary>
        private static string Stamp(DateTime time)
        {
            return time.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
