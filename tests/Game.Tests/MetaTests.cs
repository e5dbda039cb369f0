using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Prime31;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 33-37 and 39-44 (meta, social): leagues, clans e-mail, achievements, Play Games, promotion,
    /// story hints and rating, notifications, options, support e-mails, debug menu, OS bridges.</summary>
    public class MetaTests
    {
        /// <summary>Types into the on-screen keyboard the game opened (the host's part), then runs a frame.</summary>
        internal static void Type(string text)
        {
            FieldInfo keyboard = typeof(KeyboardIOSAndroid).GetField("_touchKeyboard", BindingFlags.NonPublic | BindingFlags.Instance);
            ((TouchScreenKeyboard)keyboard.GetValue(Singleton.InputHandler.Keyboard.GetImplementation())).text = text;
            EngineLoop.RunFrame();
        }

        internal static int Count(BootedGame game, string request)
        {
            return game.Requests.Count(line => line.StartsWith(request));
        }

        internal static JsonObject LastPosted(BootedGame game, string route)
        {
            return game.Server.Posted.Last(p => p.Route == route).Body;
        }

        /// <summary>Runs game time forward 10 s a frame (time scaled up, frames not paced to the wall clock meanwhile).</summary>
        private static void PassGameSeconds(float seconds)
        {
            float step = EngineLoop.FrameStep;
            EngineLoop.PaceInRealTime = false;
            EngineLoop.FrameStep = Time.maximumDeltaTime;
            Time.timeScale = 10f / Time.maximumDeltaTime;
            EngineLoop.RunFrames((int)(seconds / 10f) + 1);
            Time.timeScale = 1f;
            EngineLoop.FrameStep = step;
            EngineLoop.PaceInRealTime = true;
        }

        /// <summary>The popup of this type once fully shown (its buttons answer only then).</summary>
        internal static T Shown<T>(MainSceneHost main, PopupManager.EPopupType type) where T : BasePopup
        {
            T popup = main.ShownPopup<T>(type);
            main.Game.RunUntil(() => popup.IsEnabled(), 60);
            return popup;
        }

        /// <summary>
        /// The main scene as the player first sees it on a new device: the saved trophy count is 0, so
        /// MainSceneLayout greets the profile's trophies with the promotion popup; the player closes it.
        /// </summary>
        internal static MainSceneHost OpenMainScene()
        {
            MainSceneHost main = new MainSceneHost();
            PromotedPopup promoted = Shown<PromotedPopup>(main, PopupManager.EPopupType.PROMOTED_POPUP);
            main.ClickPopupButton(promoted, "okButton");
            main.Game.RunUntil(() => promoted.IsHided(), 60);
            return main;
        }

        [Fact]
        public void Job33_TopPlayersFromTheLeagueButtonAreCachedUntilTrophiesChangeOr300Seconds()
        {
            using (MainSceneHost main = OpenMainScene())
            {
                BootedGame game = main.Game;
                main.Click("buttonLeague");
                TopPlayersPopup top = Shown<TopPlayersPopup>(main, PopupManager.EPopupType.TOP_PLAYERS_POPUP);
                game.RunUntil(() => top.SlideContainer.GetComponent<SlideControlsContainer>().slideButtons[0].IsActive(), 120);
                Assert.Equal(1, Count(game, "GET /v6/getTopGlobalPlayers"));
                LeaderboardList.LeaderboardPlayer first = Singleton.LeaderboardManager.GetLeaderboarPlayerFromTopGlobal(0);
                Assert.False(string.IsNullOrEmpty(first.display_name));
                Assert.Equal(first.display_name, top.SlideContainer.GetComponent<SlideControlsContainer>().slideButtons[0].GetComponent<LeaderboardPlayerControl>().playerName.GetComponent<TextFieldExtension>().realText);

                // Reopened at once: answered from the cache.
                main.ClickPopupButton(top, "buttonTopPlayers");
                Shown<TopPlayersPopup>(main, PopupManager.EPopupType.TOP_PLAYERS_POPUP);
                EngineLoop.RunFrames(10);
                Assert.Equal(1, Count(game, "GET /v6/getTopGlobalPlayers"));

                // The player's trophies changed: asked again.
                Singleton.DataManager.ProfileManager.Writer.ChangeYourTrophies(5);
                Singleton.LeaderboardManager.GetTopGlobalLeaderboard();
                game.RunUntil(() => Count(game, "GET /v6/getTopGlobalPlayers") == 2, 60);

                // The league list: asked once, then again only after 300 s.
                Singleton.LeaderboardManager.GetLeagueLeaderboard();
                game.RunUntil(() => Count(game, "GET /v6/getLeague") == 1, 60);
                EngineLoop.RunFrames(5);
                PassGameSeconds(200f);
                Singleton.LeaderboardManager.GetLeagueLeaderboard();
                EngineLoop.RunFrames(5);
                Assert.Equal(1, Count(game, "GET /v6/getLeague"));
                PassGameSeconds(110f);
                Singleton.LeaderboardManager.GetLeagueLeaderboard();
                game.RunUntil(() => Count(game, "GET /v6/getLeague") == 2, 60);
            }
        }

        [Fact]
        public void Job34_ClansSubscribePostsAnEmailWithAnAtSignOnly()
        {
            using (MainSceneHost main = OpenMainScene())
            {
                BootedGame game = main.Game;
                main.Click("buttonLeague");
                main.ClickPopupButton(Shown<TopPlayersPopup>(main, PopupManager.EPopupType.TOP_PLAYERS_POPUP), "buttonClans");
                ClansPopup clans = Shown<ClansPopup>(main, PopupManager.EPopupType.CLANS_POPUP);
                BaseGraphicControl field = clans.EditLabelBackgroundSprite.GetComponent<BaseGraphicControl>();

                foreach (string rejected in new[] { string.Empty, "knight.example.com" })
                {
                    main.ClickPopupButton(clans, "emailEntry");
                    Assert.Equal(Color.white, field.GetColor());
                    Type(rejected);
                    main.ClickPopupButton(clans, "subscribeButton");
                    Assert.Equal(Color.red, field.GetColor());
                }
                EngineLoop.RunFrames(10);
                Assert.False(game.ServerGot("POST /v6/postClanEmail"));

                main.ClickPopupButton(clans, "emailEntry");
                Type("knight@example.com");
                main.ClickPopupButton(clans, "subscribeButton");
                game.RunUntil(() => game.ServerGot("POST /v6/postClanEmail"), 60);
                Assert.Equal("knight@example.com", (string)LastPosted(game, "postClanEmail")["email"]);
                Assert.Equal("knight@example.com", Singleton.DataManager.ProfileManager.JSONData.email);
                Assert.False(clans.SubscribeButton.GetComponent<BaseControl>().IsActive());
            }
        }
    }
}
