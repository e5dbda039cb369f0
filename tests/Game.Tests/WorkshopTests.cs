using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using RoomType = DataManager.CastleDataManager.CastleData.RoomType;

namespace Game.Tests
{
    /// <summary>Projectile research and the catapult workshop, through the rooms' options button.</summary>
    public class WorkshopTests
    {
        /// <summary>Selects a room as the player does and presses its options button.</summary>
        private static void OpenOptions(MainSceneHost main, RoomType type)
        {
            GameObject room = main.Room(type);
            main.Click(room);
            if (Singleton.CastleManager.GetSelectedRoomGO() != room)
            {
                main.Click(room);
            }
            main.Click("buttonOptions");
        }

        private static string Text(TextFieldExtension label)
        {
            return label.GetComponent<TextMesh>().text;
        }

        /// <summary>
        /// The laboratory's options open the laboratory popup; a projectile at its last level offers no
        /// upgrade; the player picks a projectile whose next level the lab allows, buys its research in the upgrade
        /// popup (ResearchProjectile) and the laboratory shows the research running.
        /// </summary>
        [Fact]
        public void LaboratoryStartsAResearchFromItsPopup()
        {
            using (MainSceneHost main = EconomyTests.Boot(profile =>
            {
                ((JsonArray)profile["castle"]["roomsList"]).OfType<JsonObject>().Single(r => (string)r["roomType"] == "LABORATORY")["roomLevel"] = 2;
                profile["castle"]["resourcesList"][0]["quantity"] = 2500;
                ((JsonArray)profile["castle"]["ammoLevelsList"]).OfType<JsonObject>().Single(a => (string)a["projectileId"] == "fast")["projectileLevel"] = 5;
            }))
            using (BootedGame game = main.Game)
            {
                // The story's hint on the first upgraded projectile comes first.
                main.CloseShownPopups();
                OpenOptions(main, RoomType.LABORATORY);
                LaboratoryPopup lab = main.ShownPopup<LaboratoryPopup>(PopupManager.EPopupType.LABORATORY_POPUP);
                ProjectileControl big = lab.ProductionContainer.GetComponentsInChildren<ProjectileControl>().Single(t => t.GetProjectileData() != null && t.GetProjectileData().ID == "big");
                Assert.False(big.IsGrayedOut());
                // The fast shot is at its last level: the player is told there is no upgrade.
                main.Click(lab.ProductionContainer.GetComponentsInChildren<ProjectileControl>().Single(t => t.GetProjectileData() != null && t.GetProjectileData().ID == "fast").gameObject);
                Assert.Equal("This upgrade is not available.", Singleton.GuiManager.Messages.allMessages.Last().TextLabel.GetComponent<TextMesh>().text);

                main.Click(big.gameObject);
                UpgradePopup upgrade = main.ShownPopup<UpgradePopup>(PopupManager.EPopupType.UPGRADE_POPUP);
                main.ClickPopupButton(upgrade, "BuyUpgrade");
                Assert.Equal("big", (string)EconomyTests.Posted(game, "ResearchProjectile")["projectileId"]);
                Assert.Equal(2, Singleton.DataManager.CastleManager.Viewer.GetResearchData().projectileLevel);
                game.RunUntil(() => lab.ResearchContainer.GetComponent<BaseControl>().IsShow());
                Assert.EndsWith("(Level 2)", Text(lab.upgradeLabel));
                Assert.True(big.IsGrayedOut());
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>
        /// The workshop's options open the catapult workshop popup, whose health, range and capacity
        /// buttons show the next level and its cost from the balconomy (level 2 for 1200).
        /// </summary>
        [Fact]
        public void WorkshopPopupShowsTheNextCatapultUpgrades()
        {
            using (MainSceneHost main = new MainSceneHost())
            {
                OpenOptions(main, RoomType.CATAPULT_WORKSHOP);
                CatapultWorkshopPopup workshop = main.ShownPopup<CatapultWorkshopPopup>(PopupManager.EPopupType.CATAPULT_WORKSHOP_POPUP);
                foreach (BaseButton button in new[] { workshop.healthButton, workshop.rangeButton, workshop.capacityButton })
                {
                    CatapultUpgradeButton upgrade = (CatapultUpgradeButton)button;
                    Assert.Equal("2", Text(upgrade.LevelText));
                    Assert.Equal("1200", Text(upgrade.CostText));
                    Assert.False(upgrade.IsGrayedOut());
                }
                Assert.Empty(main.Exceptions);
            }
        }
    }
}
