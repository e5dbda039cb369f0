using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 4: the server request pipeline (queue, instant requests, retries, reinit gate, error handling).</summary>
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
    }
}
