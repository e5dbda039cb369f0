using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The server request pipeline (queue, instant requests, retries, reinit gate, error handling).</summary>
    public class ServerPipelineTests
    {
        /// <summary>
        /// A queued request the server does not answer is sent again after the wait; the request queued behind
        /// it goes only after it, while an instant request runs alongside.
        /// </summary>
        [Fact]
        public void QueuedRequestIsRetriedAndKeepsItsPlaceWhileInstantRequestsRunAlongside()
        {
            using (MainSceneHost host = new MainSceneHost())
            {
                BootedGame game = host.Game;
                game.Server.AnswerNextWith("userActivity", new GameState.Reply(503, null));
                bool activityDone = false, userDataDone = false, tutorialDone = false;
                Usefull.Request.PostUserActivity(r => activityDone = true);
                Usefull.Request.PostTutorialProgress(1, r => tutorialDone = true);
                game.RunUntil(() => game.ServerGot("POST /v6/userActivity"), 60);
                Usefull.Request.GetUserData("random", r => userDataDone = true);
                game.RunUntil(() => tutorialDone, 300);

                List<string> lines = game.Requests.Where(l => l.Contains("/userActivity") || l.Contains("/TutorialProgress") || l.Contains("/getUserData")).ToList();
                Assert.Equal(new[] { "POST /v6/userActivity", "GET /v6/getUserData/random", "POST /v6/userActivity", "POST /v6/TutorialProgress" }, lines);
                Assert.True(activityDone && userDataDone);
            }
        }

        /// <summary>
        /// After the server manager stops (as on every fatal error), requests are dropped, without the token and
        /// behind the reinit gate, until a server-time or init request passes the gate.
        /// </summary>
        [Fact]
        public void StoppedManagerDropsRequestsUntilAnInitRoutePassesTheGate()
        {
            using (MainSceneHost host = new MainSceneHost())
            {
                BootedGame game = host.Game;
                string token = Singleton.ServerManager.UserAccessToken;
                bool answered = false;
                Singleton.ServerManager.StopServerManager();
                Assert.Equal(string.Empty, Singleton.ServerManager.UserAccessToken);
                Usefull.Request.PostUserActivity(r => answered = true, e => answered = true);

                Singleton.ServerManager.UserAccessToken = token;
                Usefull.Request.PostUserActivity(r => answered = true, e => answered = true);
                EngineLoop.RunFrames(30);
                Assert.False(answered);
                Assert.False(game.ServerGot("POST /v6/userActivity"));

                bool timeDone = false;
                Usefull.Request.GetServerTime(r => timeDone = true);
                Assert.False(Singleton.ServerManager.IsReinitSet());
                Usefull.Request.PostUserActivity(r => answered = true);
                game.RunUntil(() => timeDone && answered, 120);
                Assert.Single(game.Requests, l => l.StartsWith("POST /v6/userActivity"));
            }
        }

        /// <summary>
        /// A server in maintenance stops the server manager and shows the maintenance message with its hours;
        /// the player's OK resets the application, which logs in again and is back in mainScene.
        /// </summary>
        [Fact]
        public void MaintenanceAnswerShowsMessageAndOkResetsTheApplication()
        {
            using (MainSceneHost host = new MainSceneHost())
            {
                BootedGame game = host.Game;
                game.Server.AnswerNextWith("userActivity", new GameState.Reply(503, JsonNode.Parse(
                    "{\"error\":{\"type\":\"MAINTENANCE_MODE\",\"description\":\"\",\"uri\":\"\",\"data\":{\"lockit\":\"\",\"hours\":2,\"reason\":\"\"}}}")));
                Usefull.Request.PostUserActivity();
                MessagePopup popup = Singleton.GuiManager.Popups.MessagePopup;
                game.RunUntil(() => popup.IsShow(), 120);
                Assert.True(Singleton.ServerManager.IsReinitSet());
                Assert.Equal(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_20"), Label(popup.titleLabel));
                Assert.Equal(Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_15") + 2 + Singleton.TextManager.GetText("SHORT_HOUR"), Label(popup.messageLabel));

                int logins = game.Requests.Count(l => l.StartsWith("POST /v6/init"));
                popup.transform.Find("buttonOk").GetComponent<GUIWidgetInput>().OnClick();
                game.RunUntil(() => game.Requests.Count(l => l.StartsWith("POST /v6/init")) > logins, 900);
                game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN && Singleton.ScenesManager.IsSceneInIdleState(), 900);
                bool sent = false;
                Usefull.Request.PostUserActivity(r => sent = true);
                game.RunUntil(() => sent, 120);
            }
        }

        /// <summary>
        /// Error types the pipeline does not handle itself reach the caller's error handler and leave the
        /// manager running; UNAUTHORIZED reaches the caller only from the init route, elsewhere it stops the
        /// manager and shows the unauthorized message.
        /// </summary>
        [Fact]
        public void ErrorTypesGoToTheCallerOrToTheGlobalMessage()
        {
            using (MainSceneHost host = new MainSceneHost())
            {
                BootedGame game = host.Game;
                ErrorDataJSON.ErrorType? seen = null;
                Usefull.Request.GetUserData("nobody", null, e => seen = e.GetGeneralType());
                game.RunUntil(() => seen != null, 120);
                Assert.Equal(ErrorDataJSON.ErrorType.RESOURCE_NOT_FOUND, seen);
                Assert.False(Singleton.ServerManager.IsReinitSet());

                seen = null;
                game.Server.AnswerNextWith("init", GameState.Error(401, "UNAUTHORIZED", string.Empty, "/v6/init"));
                Usefull.Request.PostInit("{}", null, e => seen = e.GetGeneralType());
                game.RunUntil(() => seen != null, 120);
                Assert.Equal(ErrorDataJSON.ErrorType.UNAUTHORIZED, seen);

                seen = null;
                game.Server.AnswerNextWith("userActivity", GameState.Error(401, "UNAUTHORIZED", string.Empty, "/v6/userActivity"));
                Usefull.Request.PostUserActivity(null, e => seen = e.GetGeneralType());
                MessagePopup popup = Singleton.GuiManager.Popups.MessagePopup;
                game.RunUntil(() => popup.IsShow(), 120);
                Assert.Equal(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_31"), Label(popup.titleLabel));
                Assert.True(Singleton.ServerManager.IsReinitSet());
                Assert.Null(seen);
            }
        }

        private static string Label(GameObject label)
        {
            return label.GetComponent<TextMesh>().text;
        }
    }
}
