using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;
using static TutorialManager;
using RoomType = DataManager.CastleDataManager.CastleData.RoomType;

namespace Game.Tests
{
    /// <summary>Tutorial and onboarding, from a new player's first launch to the tutorial's end, resumed after a restart.</summary>
    public class TutorialTests
    {
        /// <summary>The device's Play Games account keeps no saved game (earlier runs of the tutorial may have left one).</summary>
        private static void ForgetCloudSave()
        {
            Prime31.PlayGameServices.authenticate();
            Prime31.PlayGameServices.deleteSnapshot("snapshot_production");
            Prime31.PlayGameServices.signOut();
        }

        private static void EnterName(MainSceneHost main, UsernamePopup popup, string name)
        {
            main.ClickPopupButton(popup, "createUserName");
            MetaTests.Type(name);
            main.ClickPopupButton(popup, "buttonStart");
        }

        /// <summary>The step the server holds (the last TutorialProgress posted).</summary>
        private static ETutorialState Saved(BootedGame game)
        {
            return (ETutorialState)(int)game.Server.Profile["currentTutorialState"];
        }

        /// <summary>The steps the game posted to the server (TutorialProgress), in order.</summary>
        private static ETutorialState[] PostedSteps(BootedGame game)
        {
            return game.Server.Posted.ToArray().Where(p => p.Route == "TutorialProgress").Select(p => (ETutorialState)(int)p.Body["tutorialState"]).ToArray();
        }

        /// <summary>Runs frames until the server holds this step.</summary>
        private static void WaitSaved(MainSceneHost main, ETutorialState step)
        {
            Assert.True(EngineLoop.RunUntil(() => Saved(main.Game) == step, 900), "the server holds " + Saved(main.Game) + ", not " + step + " (posted " + string.Join(", ", PostedSteps(main.Game).TakeLast(4)) + ") " + string.Join("; ", main.Exceptions));
        }

        /// <summary>The control the tutorial raised above its mask for the next click (the arrow is on it), if any.</summary>
        private static GameObject Pointed()
        {
            TutorialControl control = Array.Find(UnityEngine.Object.FindObjectsOfType<TutorialControl>(), c => c.ActiveTutorialControl);
            return control == null ? null : control.gameObject;
        }

        /// <summary>
        /// Clicks what the tutorial shows the player: the control it raised above its mask with the arrow on it, else
        /// its mask under a dialog; then waits until the server holds the next step.
        /// </summary>
        private static void Next(MainSceneHost main, TutorialManager tutorial, ETutorialState next)
        {
            GameObject pointed = null;
            Assert.True(EngineLoop.RunUntil(() => (pointed = Pointed()) != null || tutorial.dialogBox.GetComponent<BaseControl>().IsActive()
                || tutorial.enemyDialogBox.GetComponent<BaseControl>().IsActive(), 600), "nothing to click at " + Saved(main.Game));
            if (pointed != null)
            {
                Assert.True(tutorial.arrowIco.GetComponent<BaseControl>().IsActive(), pointed.name + " without the arrow");
            }
            else
            {
                // The dialog says its text, not its key.
                GameObject box = tutorial.dialogBox.GetComponent<BaseControl>().IsActive() ? tutorial.dialogBox : tutorial.enemyDialogBox;
                Assert.DoesNotContain("TUTORIALDIALOG_", box.GetComponent<TutorialDialogBox>().dialogLabel.GetComponent<TextFieldExtension>().realText);
            }
            main.Click(pointed ?? tutorial.maskButton);
            WaitSaved(main, next);
        }

        /// <summary>Clicks the castle room the arrow points at (the first of its type) and waits for the next step.</summary>
        private static void NextRoom(MainSceneHost main, TutorialManager tutorial, RoomType type, ETutorialState next)
        {
            main.Game.RunUntil(() => tutorial.arrowIco.GetComponent<BaseControl>().IsActive(), 120);
            main.Click(main.Room(type));
            WaitSaved(main, next);
        }

        /// <summary>
        /// Boots with the server's profile edited, on a device whose Play Games account holds no saved game, up to
        /// mainScene's castle.
        /// </summary>
        private static SceneHost Boot(Action<JsonObject> editProfile)
        {
            BootedGame game = new BootedGame(false);
            editProfile(game.Server.Profile);
            game.Host.CreateApplicationStartScene();
            Assert.True(game.Host.RunUntilMainSceneRequested(1800));
            ForgetCloudSave();
            return new SceneHost(new MainSceneHost(game));
        }

        /// <summary>
        /// A new player's castle: no crossbow room yet, its rooms in rows at the castle's sides so that the grid cells the
        /// tutorial builds on (7-10 across, 3-6 up) are free, and its fortification pieces (24 walls on rows 9 and 10): the
        /// scripted siege aims at the castle's 36th room.
        /// </summary>
        private static void NewPlayersCastle(JsonObject profile)
        {
            JsonArray rooms = (JsonArray)profile["castle"]["roomsList"];
            rooms.Remove(rooms.First(r => (string)r["roomType"] == "ARCHER"));
            int[,] spots = { { 8, 2 }, { 16, 2 }, { 24, 2 }, { 32, 2 }, { 8, 6 }, { 28, 6 }, { 36, 6 }, { 8, 10 }, { 28, 10 }, { 36, 10 }, { 8, 14 }, { 28, 14 } };
            JsonArray positions = (JsonArray)profile["castle"]["layout"][0]["rooms"];
            positions.Clear();
            for (int i = 0; i < 36; i++)
            {
                if (i >= spots.GetLength(0))
                {
                    rooms.Add(new JsonObject { ["name"] = "wall" + (i + 2), ["roomType"] = i % 2 == 0 ? "FORTIFICATIONS_WALL_LEFT" : "FORTIFICATIONS_WALL_RIGHT", ["roomLevel"] = 1, ["layoutID"] = i + 2, ["buildingStartTimestamp"] = "01/01/0001 00:00:00" });
                }
                int x = i < spots.GetLength(0) ? spots[i, 0] : (i - 12) % 12 * 2;
                int y = i < spots.GetLength(0) ? spots[i, 1] : 18 + (i - 12) / 12 * 2;
                positions.Add(new JsonObject { ["roomID"] = (int)rooms[i]["layoutID"], ["position"] = new JsonObject { ["x"] = x, ["y"] = y } });
            }
        }

        [Fact]
        public void ANewPlayerGoesThroughTheTutorialToItsEndWithEachStepSavedAndResumedAfterARestart()
        {
            JsonObject kept;
            using (SceneHost host = Boot(profile =>
            {
                // A new player: no tutorial progress, no name, no crossbow room yet.
                profile["currentTutorialState"] = (int)ETutorialState.TUTORIAL_INIT;
                profile["username"] = string.Empty;
                NewPlayersCastle(profile);
            }))
            {
                MainSceneHost main = host.Main;
                TutorialManager tutorial = Tutorial();
                FirstLaunch(main, tutorial);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_3);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_4);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_5);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_6);

                // The crossbow room: the shop, its room, the placement, the boost of the room under construction, the free finish.
                Next(main, tutorial, ETutorialState.OPEN_SHOP_1);
                Next(main, tutorial, ETutorialState.SELECT_SHOP_ROOM_1);
                Next(main, tutorial, ETutorialState.PLACE_ROOM_1);
                Next(main, tutorial, ETutorialState.WAIT_FOR_ROOM_FINISH_1);
                Next(main, tutorial, ETutorialState.CONFIRM_CANTOR_PAYMENT_1);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_21);
                Assert.Equal(1, Singleton.DataManager.CastleManager.Viewer.GetRoomTypeCountInCastle(RoomType.ARCHER));
                Assert.Equal("ARCHER", (string)MetaTests.LastPosted(main.Game, "BuyRoom")["roomType"]);

                // A second roof the same way.
                Next(main, tutorial, ETutorialState.OPEN_SHOP_2);
                Next(main, tutorial, ETutorialState.SELECT_SHOP_ROOM_2);
                Next(main, tutorial, ETutorialState.PLACE_ROOM_2);
                Next(main, tutorial, ETutorialState.WAIT_FOR_ROOM_FINISH_2);
                Next(main, tutorial, ETutorialState.CONFIRM_CANTOR_PAYMENT_2);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_7);
                Assert.Equal(2, Singleton.DataManager.CastleManager.Viewer.GetRoomTypeCountInCastle(RoomType.FORTIFICATIONS_ROOF));

                // The scripted siege: two enemy shots, a dialog, the enemy catapult shot down by three crossbow bolts.
                Next(main, tutorial, ETutorialState.SHOTS_FIRED_1);
                WaitSaved(main, ETutorialState.DIALOG_BOX_8);
                Next(main, tutorial, ETutorialState.ENEMY_CATAPULT);
                WaitSaved(main, ETutorialState.DIALOG_BOX_9);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_10);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_11);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_12);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_13);
                Assert.Empty(main.Exceptions);
                kept = (JsonObject)host.Game.Server.Profile.DeepClone();
            }

            // A restart: the server keeps the profile it holds (the step and the name it was posted; the rooms bought are not
            // kept by the stand-in); the tutorial asks tutorialCheck and resumes the ammo section at its first dialog, as
            // fewer than twenty shots are stored.
            using (SceneHost host = Boot(profile =>
            {
                foreach (string field in kept.Select(f => f.Key).ToList())
                {
                    profile[field] = kept[field].DeepClone();
                }
            }))
            {
                MainSceneHost main = host.Main;
                BootedGame game = host.Game;
                TutorialManager tutorial = Tutorial();
                game.RunUntil(() => game.ServerGot("GET /v6/tutorialCheck"), 120);
                Assert.Equal((int)ETutorialState.DIALOG_BOX_12, (int)MetaTests.LastPosted(game, "TutorialProgress")["tutorialState"]);
                TextFieldExtension dialogText = tutorial.dialogBox.GetComponent<TutorialDialogBox>().dialogLabel.GetComponent<TextFieldExtension>();
                // (Dialog 12 says the eleventh text: the dialogs from 8 on say other numbers.)
                game.RunUntil(() => dialogText.realText == Singleton.TextManager.GetText("TUTORIALDIALOG_11"), 120);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_13);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_14);

                // Twenty fast shots: the armory the arrow points at, its options, the fast shot pressed until twenty are
                // queued, the boost, the free finish.
                Next(main, tutorial, ETutorialState.SELECT_AMMO_FORGE_1);
                NextRoom(main, tutorial, RoomType.ARMORY, ETutorialState.SELECT_AMMO_OPTION_1);
                Next(main, tutorial, ETutorialState.SELECT_AMMO_PRODUCTION_1);
                GameObject fastShot = Pointed();
                for (int i = 0; i < 20 && Singleton.DataManager.ProfileManager.JSONData.currentTutorialState == (int)ETutorialState.SELECT_AMMO_PRODUCTION_1; i++)
                {
                    EconomyTests.Press(fastShot);
                }
                WaitSaved(main, ETutorialState.WAIT_FOR_AMMO_FINISH_1);
                Next(main, tutorial, ETutorialState.CONFIRM_CANTOR_PAYMENT_3);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_15);
                // Stored shots of any kind count towards the twenty (five big ones were there).
                Assert.Equal(20, Singleton.DataManager.CastleManager.Viewer.GetAmmoCapacityInStorage());
                Assert.Equal(15, Singleton.ProjectileManager.GetAmmoAmount("fast"));
                Next(main, tutorial, ETutorialState.DIALOG_BOX_16);
                Next(main, tutorial, ETutorialState.SELECT_MAP_BUTTON_1);

                // The map: the enemy the arrow points at, the attack in its popup.
                Next(main, tutorial, ETutorialState.WAIT_FOR_SCENE_CHANGE_1);
                WaitSaved(main, ETutorialState.SELECT_MAP_ENEMY_1);
                Next(main, tutorial, ETutorialState.SELECT_ATTACK_BUTTON_1);
                Next(main, tutorial, ETutorialState.WAIT_FOR_SCENE_CHANGE_2);
                WaitSaved(main, ETutorialState.SELECT_AMMO_1);

                // The fight: the start button the battle screen's arrow points at, the catapult the hand shows pulled, the
                // crossbow room the arrow points at wrecked by the stone's hits, the quick shot, the end battle button
                // the tutorial brings back.
                BattleSceneLayout battle = UnityEngine.Object.FindObjectOfType<BattleSceneLayout>();
                Assert.True(battle.ArrowControl.GetComponent<BaseControl>().IsActive());
                Assert.False(battle.QuitButton.GetComponent<BaseControl>().IsActive());
                main.Click(battle.GetChildByName("StartBattleButton"));
                WaitSaved(main, ETutorialState.PULL_CATAPULT);
                Assert.True(tutorial.handControl.GetComponent<BaseControl>().IsActive());
                GameObject stone = MapBattleTests.Shoot(host);
                WaitSaved(main, ETutorialState.DESTROY_ARCHER);
                Assert.True(tutorial.arrowIco.GetComponent<BaseControl>().IsActive());
                MapBattleTests.Wreck(host, stone, RoomType.ARCHER);
                WaitSaved(main, ETutorialState.SELECT_QUICK_SHOT_BUTTON);
                Next(main, tutorial, ETutorialState.WAIT_FOR_SCENE_CHANGE_3);
                game.RunUntil(() => battle.QuitButton.GetComponent<BaseControl>().IsShow(), 60);
                SummaryPopup summary = MapBattleTests.EndBattle(host, battle);
                main.ClickPopupButton(summary, "buttonOK");

                // Back on the map: two dialogs, my castle's button.
                WaitSaved(main, ETutorialState.DIALOG_BOX_17);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_18);
                Next(main, tutorial, ETutorialState.SELECT_MY_CASTLE_BUTTON);
                Next(main, tutorial, ETutorialState.WAIT_FOR_SCENE_CHANGE_4);

                // Home: dialogs, the throne room's upgrade with its free finish, the achievements window, the farewell.
                WaitSaved(main, ETutorialState.DIALOG_BOX_19);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_20);
                Next(main, tutorial, ETutorialState.DIALOG_BOX_22);
                Next(main, tutorial, ETutorialState.SELECT_THRONE_ROOM_1);
                NextRoom(main, tutorial, RoomType.THRONE, ETutorialState.SELECT_UPGRADE_BUTTON_1);
                Next(main, tutorial, ETutorialState.CONFIRM_UPGRADE_1);
                Next(main, tutorial, ETutorialState.WAIT_FOR_ROOM_FINISH_3);
                Next(main, tutorial, ETutorialState.CONFIRM_CANTOR_PAYMENT_4);
                // The pay click finishes the upgrade, which brings dialog 23, and then reaches that dialog too: it takes
                // any click (dialogs 7, 15 and 21 take only the mask's), so dialog 24 follows at once.
                Next(main, tutorial, ETutorialState.DIALOG_BOX_24);
                Assert.Equal(new[] { ETutorialState.DIALOG_BOX_23, ETutorialState.DIALOG_BOX_24 }, PostedSteps(game).TakeLast(2));
                Assert.Equal(2, Singleton.DataManager.CastleManager.Viewer.GetThroneRoomLevel());
                Next(main, tutorial, ETutorialState.SELECT_ACHIEVEMENTS_BUTTON);
                Next(main, tutorial, ETutorialState.WAIT_FOR_ACHIEVEMENT_WINDOW_CLOSE);
                AchievementPopup achievements = MetaTests.Shown<AchievementPopup>(main, PopupManager.EPopupType.ACHIEVEMENT_POPUP);
                main.Click(achievements.popupBaseControls.GetComponent<PopupBaseControl>().popupCloseButton);
                WaitSaved(main, ETutorialState.DIALOG_BOX_25);
                Next(main, tutorial, ETutorialState.TUTORIAL_END);

                // The end: the parting shots given and posted, the layout's buttons back, the server holds the end.
                Assert.Equal(3, MetaTests.Count(game, "POST /v6/postFreeTutorialAmmo"));
                Assert.False(Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress());
                Assert.True(main.Find("buttonMap").GetComponent<BaseControl>().IsActive());
                Assert.False(tutorial.GetComponent<BaseControl>().IsActive());
                Assert.Equal(ETutorialState.TUTORIAL_END, Saved(game));
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>
        /// A first launch: storages filled up and the server told to refill them; the account check (no cloud save yet);
        /// the first dialog; the name window the tutorial opens, its rules and the server's screen; the second dialog.
        /// </summary>
        private static void FirstLaunch(MainSceneHost main, TutorialManager tutorial)
        {
            BootedGame game = main.Game;
            Assert.NotNull(MetaTests.LastPosted(game, "postRefillResources"));
            Assert.Equal(0, Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.GOLD));
            Assert.Equal(0, Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.MANA));
            TextFieldExtension dialogText = tutorial.dialogBox.GetComponent<TutorialDialogBox>().dialogLabel.GetComponent<TextFieldExtension>();
            game.RunUntil(() => dialogText.realText == Singleton.TextManager.GetText("TUTORIALDIALOG_1"), 120);
            Assert.True(Singleton.SystemAchievementManager.IsServiceAuthenticated());
            Next(main, tutorial, ETutorialState.LOGIN_WINDOW);
            UsernamePopup popup = MetaTests.Shown<UsernamePopup>(main, PopupManager.EPopupType.USERNAME_POPUP);
            TextFieldExtension message = popup.messageText.GetComponent<TextFieldExtension>();

            // The first failing rule is the one shown.
            string[,] rejected =
            {
                { "", "MESSAGE_LOGIN_EMPTY_FIELD" },
                { "1a", "MESSAGE_LOGIN_STARTS_WITH_NON_LETTER" },
                { "ab", "MESSAGE_LOGIN_TO_SHORT" },
                { "Abcdefghijklmnop", "MESSAGE_USERNAME_TOO_LONG" },
                { "Sir Knight", "MESSAGE_LOGIN_CONTAINS_SPACES" },
                { "Sir..Knight", "MESSAGE_LOGIN_TWO_DOTS_NEXT_TO_EACH_OTHER" },
                { "Sir-Knight", "MESSAGE_LOGIN_MAY_CONTAIN_LETTERS_AND_NUMBERS_ONLY" },
            };
            for (int i = 0; i < rejected.GetLength(0); i++)
            {
                EnterName(main, popup, rejected[i, 0]);
                Assert.True(popup.messageText.GetComponent<BaseControl>().IsActive(), rejected[i, 0]);
                Assert.Equal(Singleton.TextManager.GetText(rejected[i, 1]), message.realText);
            }
            EngineLoop.RunFrames(10);
            Assert.False(game.ServerGot("POST /v6/postDisplayName"));

            // The server's profanity screen turns a name down with its own text.
            GameState.Reply profane = GameState.Error(400, "PROFANITY_CHECK", "Name not allowed", "/v6/postDisplayName");
            profane.Body["error"]["data"]["lockit"] = "MESSAGE_LOGIN_EMPTY_FIELD";
            game.Server.AnswerNextWith("postDisplayName", profane);
            EnterName(main, popup, "Knave");
            game.RunUntil(() => message.realText == Singleton.TextManager.GetText("MESSAGE_LOGIN_EMPTY_FIELD") && !Singleton.GuiManager.Popups.BlockCurtain.IsShowOrShowInProgress(), 120);
            Assert.NotEqual("Knave", Singleton.DataManager.ProfileManager.JSONData.username);
            Assert.True(popup.IsShowOrShowInProgress());

            EnterName(main, popup, "Sir_Knight.15");
            WaitSaved(main, ETutorialState.DIALOG_BOX_2);
            Assert.Equal("Sir_Knight.15", (string)MetaTests.LastPosted(game, "postDisplayName")["display_name"]);
            Assert.Equal("Sir_Knight.15", Singleton.DataManager.ProfileManager.JSONData.username);
            game.RunUntil(() => dialogText.realText == Singleton.TextManager.GetText("TUTORIALDIALOG_2"), 120);
        }

        /// <summary>The TutorialManager the host keeps in ShareScene.</summary>
        private static TutorialManager Tutorial()
        {
            return UnityEngine.Object.FindObjectOfType<TutorialManager>();
        }
    }
}
