using System;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 38: tutorial and onboarding (first-time refill, account check, username window and its rules, resume after tutorialCheck).</summary>
    public class TutorialTests
    {
        /// <summary>The device's Play Games account keeps no saved game (earlier tests in the run may have left one).</summary>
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

        [Fact]
        public void AFirstTimePlayerIsRefilledThenNamesThemselvesInTheUsernameWindowWhoseRulesAndServerScreenHold()
        {
            using (BootedGame game = new BootedGame(false))
            {
                // A new player: no tutorial progress, no name.
                game.Server.Profile["currentTutorialState"] = (int)TutorialManager.ETutorialState.TUTORIAL_INIT;
                game.Server.Profile["username"] = string.Empty;
                game.Host.CreateApplicationStartScene();
                Assert.True(game.Host.RunUntilMainSceneRequested(1800));
                ForgetCloudSave();
                TutorialManager tutorial = Tutorial();
                using (MainSceneHost main = new MainSceneHost(game))
                {
                    // Storages filled up and the server told to refill them; then the account check (no cloud save yet) and the first dialog.
                    Assert.NotNull(MetaTests.LastPosted(game, "postRefillResources"));
                    Assert.Equal(0, Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.GOLD));
                    Assert.Equal(0, Singleton.ResourceManager.GetFreeSpaceOfResourceOfType(ResourceManager.ResourceType.MANA));
                    TextFieldExtension dialogText = tutorial.dialogBox.GetComponent<TutorialDialogBox>().dialogLabel.GetComponent<TextFieldExtension>();
                    game.RunUntil(() => dialogText.realText == Singleton.TextManager.GetText("TUTORIALDIALOG_1"), 120);
                    Assert.True(Singleton.SystemAchievementManager.IsServiceAuthenticated());
                    tutorial.maskButton.GetComponent<GUIWidgetInput>().OnClick();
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
                    game.RunUntil(() => popup.IsHideOrHideInProgress(), 120);
                    Assert.Equal("Sir_Knight.15", (string)MetaTests.LastPosted(game, "postDisplayName")["display_name"]);
                    Assert.Equal("Sir_Knight.15", Singleton.DataManager.ProfileManager.JSONData.username);
                    // The tutorial goes on to its second dialog (sixth step saved: prepare, account, cloud save, dialog, name, dialog).
                    game.RunUntil(() => dialogText.realText == Singleton.TextManager.GetText("TUTORIALDIALOG_2"), 120);
                    Assert.Equal((int)TutorialManager.ETutorialState.DIALOG_BOX_2, (int)MetaTests.LastPosted(game, "TutorialProgress", 6)["tutorialState"]);
                }
            }
        }

        /// <summary>The TutorialManager the host keeps in ShareScene.</summary>
        private static TutorialManager Tutorial()
        {
            return UnityEngine.Object.FindObjectOfType<TutorialManager>();
        }

        [Fact]
        public void AReturningPlayerResumesTheTutorialWhereTheServerCheckSaysAndItsStepsAreSaved()
        {
            using (BootedGame game = new BootedGame(false))
            {
                // A player who left the tutorial at its fourth dialog, named already.
                game.Server.Profile["currentTutorialState"] = (int)TutorialManager.ETutorialState.DIALOG_BOX_4;
                game.Host.CreateApplicationStartScene();
                Assert.True(game.Host.RunUntilMainSceneRequested(1800));
                ForgetCloudSave();
                TutorialManager tutorial = Tutorial();
                using (MainSceneHost main = new MainSceneHost(game))
                {
                    TutorialDialogBox dialog = tutorial.dialogBox.GetComponent<TutorialDialogBox>();
                    game.RunUntil(() => game.ServerGot("GET /v6/tutorialCheck"), 120);
                    // The section restarts at its first dialog: saved on the server, shown on the mask.
                    Assert.Equal((int)TutorialManager.ETutorialState.DIALOG_BOX_3, (int)MetaTests.LastPosted(game, "TutorialProgress")["tutorialState"]);
                    game.RunUntil(() => dialog.IsActive(), 120);
                    Assert.Equal(Singleton.TextManager.GetText("TUTORIALDIALOG_3"), dialog.dialogLabel.GetComponent<TextFieldExtension>().realText);
                    Assert.True(Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress());

                    tutorial.maskButton.GetComponent<GUIWidgetInput>().OnClick();
                    Assert.Equal((int)TutorialManager.ETutorialState.DIALOG_BOX_4, (int)MetaTests.LastPosted(game, "TutorialProgress", 2)["tutorialState"]);
                    // The enemy speaks the next one.
                    TutorialDialogBox enemyDialog = tutorial.enemyDialogBox.GetComponent<TutorialDialogBox>();
                    game.RunUntil(() => enemyDialog.dialogLabel.GetComponent<TextFieldExtension>().realText == Singleton.TextManager.GetText("TUTORIALDIALOG_4"), 60);
                    Assert.False(dialog.IsActive());
                }
            }
        }
    }
}
