/*
 * Drives the booted game through its meta screens and checks both what the UI shows and what
 * reaches the in-process game server. The helpers at the top are shared by every fact. Shown waits
 * until a popup is enabled before anything clicks it, and CloseFromX clicks the frame's close
 * button and waits for the hide. Type writes into the keyboard object the game holds, and Count
 * and LastPosted read the request log and the posted bodies the server records. Facts that read
 * Unity's log subscribe a handler and remove it in finally, whether or not an assertion fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Prime31;
using UnityEngine;
using Xunit;
using RoomType = DataManager.CastleDataManager.CastleData.RoomType;

namespace Game.Tests
{
    /// <summary>Meta and social: leagues, clans e-mail, achievements, Play Games, promotion,
    /// story hints and rating, notifications, options, support e-mails, debug menu, OS bridges.</summary>
    public class MetaTests
    {
        /// <summary>Types into the on-screen keyboard the game opened (the host's part), then runs a frame.</summary>
        internal static void Type(string text)
        {
            // The keyboard field is private, so it is read by reflection on the instance the input
            // handler returns. If the field name no longer matches, GetField returns null and the
            // next line throws a NullReferenceException.
            FieldInfo keyboard = typeof(KeyboardIOSAndroid).GetField("_touchKeyboard", BindingFlags.NonPublic | BindingFlags.Instance);
            ((TouchScreenKeyboard)keyboard.GetValue(Singleton.InputHandler.Keyboard.GetImplementation())).text = text;
            // One frame runs after the text is set, so game code updating in that frame sees the
            // new text before the caller's next click.
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Counts logged request lines by prefix. Anything after the given text, such as a path
        /// argument, still matches, and a route whose name merely starts with the given one is
        /// counted too.
        /// </summary>
        internal static int Count(BootedGame game, string request)
        {
            return game.Requests.Count(line => line.StartsWith(request));
        }

        /// <summary>The body of the route's count-th (or later) POST, once the server has it.</summary>
        internal static JsonObject LastPosted(BootedGame game, string route, int count = 1)
        {
            // Holds the body of the latest matching post seen by the predicate; it is reassigned
            // on every scan.
            JsonObject last = null;
            // The predicate rescans the whole posted list each frame rather than remembering where
            // it stopped, so posts made before this call also count. Routes are compared exactly
            // and without the method or version prefix that Count uses, for example
            // "postCollectAchievement".
            game.RunUntil(() =>
            {
                IReadOnlyList<GameServer.GameState.PostedBody> posted = game.Server.Posted;
                int found = 0;
                for (int i = 0; i < posted.Count; i++)
                {
                    if (posted[i].Route == route)
                    {
                        found++;
                        last = posted[i].Body;
                    }
                }
                // With count 2 and posts A, B and C already on the route, found reaches 3 and last
                // is C's body, not B's.
                return found >= count;
            }, 120);
            return last;
        }

        /// <summary>Runs game time forward 10 s a frame (time scaled up, frames not paced to the wall clock meanwhile).</summary>
        private static void PassGameSeconds(float seconds)
        {
            // The frame step is saved here so it can be put back after the fast-forward.
            float step = EngineLoop.FrameStep;
            EngineLoop.PaceInRealTime = false;
            // Each frame is made as long as Unity lets a single frame's delta be, and the time
            // scale stretches that to exactly 10 s of game time. For example, with
            // maximumDeltaTime at 0.25 the scale becomes 40, and 0.25 * 40 = 10.
            EngineLoop.FrameStep = Time.maximumDeltaTime;
            Time.timeScale = 10f / Time.maximumDeltaTime;
            // The frame count rounds down and then adds one, so slightly more time passes than was
            // asked. 200 s gives 21 frames, about 210 s, and 110 s gives 12 frames, about 120 s.
            EngineLoop.RunFrames((int)(seconds / 10f) + 1);
            // Scale, frame step and real-time pacing are put back in that order, so later frames
            // run normally.
            Time.timeScale = 1f;
            EngineLoop.FrameStep = step;
            EngineLoop.PaceInRealTime = true;
        }

        /// <summary>The popup of this type once fully shown (its buttons answer only then).</summary>
        internal static T Shown<T>(MainSceneHost main, PopupManager.EPopupType type) where T : BasePopup
        {
            // The host returns the popup of the given type. Its buttons are not clicked until
            // IsEnabled reports true, which can take some frames while the show animation runs.
            T popup = main.ShownPopup<T>(type);
            main.Game.RunUntil(() => popup.IsEnabled(), 60);
            return popup;
        }

        /// <summary>Clicks the popup's X (its frame's close button) and waits until the popup has hidden.</summary>
        internal static void CloseFromX(MainSceneHost main, BasePopup popup)
        {
            // The close button lives on the PopupBaseControl component of the popup's frame
            // object, not on the popup itself.
            main.Click(popup.popupBaseControls.GetComponent<PopupBaseControl>().popupCloseButton);
            // Waiting for the hide keeps the next click from landing while the popup is still
            // fading out.
            main.Game.RunUntil(() => popup.IsHided(), 60);
        }

        /// <summary>
        /// The main scene as the player sees it: on a new device the saved trophy count is 0, so
        /// MainSceneLayout greets the profile's trophies with the promotion popup; the player closes it.
        /// </summary>
        internal static MainSceneHost OpenMainScene()
        {
            // Constructing the host boots the game into the main scene.
            MainSceneHost main = new MainSceneHost();
            // Any failure during the greeting disposes the host before the exception propagates.
            // Without this, a booted game would be left running behind a failed fact.
            try
            {
                // Fifteen frames give the layout time to start the promotion popup, if it is going
                // to.
                EngineLoop.RunFrames(15);
                PromotedPopup promoted = Singleton.GuiManager.Popups.PromotedPopup;
                // The popup may be absent or not showing at all, in which case the scene is
                // returned as it is.
                if (promoted != null && promoted.IsShowOrShowInProgress())
                {
                    main.Game.RunUntil(() => promoted.IsEnabled(), 60);
                    // The OK button closes the promotion, and the wait that follows keeps the
                    // caller from clicking behind a closing popup.
                    main.ClickPopupButton(promoted, "okButton");
                    main.Game.RunUntil(() => promoted.IsHided(), 60);
                }
                return main;
            }
            catch
            {
                main.Dispose();
                throw;
            }
        }

        /// <summary>The trophies on a leaderboard's shown rows.</summary>
        private static List<int> ShownTrophies(SlideControlsContainer rows)
        {
            // Only active rows are read, since the slide container keeps inactive rows for unused
            // slots. int.Parse throws a FormatException if a shown trophy label is not plain
            // digits.
            return rows.slideButtons.Where(row => row.IsActive()).Select(row => int.Parse(row.GetComponent<LeaderboardPlayerControl>().playerTrophies.GetComponent<TextFieldExtension>().realText)).ToList();
        }

        /// <summary>
        /// Caching is checked by counting GET requests. There is one on the first open, none on a
        /// quick reopen, a second after the player's trophies change, and for the league list a
        /// second only after the 300 s window has run out.
        /// </summary>
        [Fact]
        public void TopPlayersFromTheLeagueButtonAreCachedUntilTrophiesChangeOr300Seconds()
        {
            using (MainSceneHost main = OpenMainScene())
            {
                BootedGame game = main.Game;
                main.Click("buttonLeague");
                TopPlayersPopup top = Shown<TopPlayersPopup>(main, PopupManager.EPopupType.TOP_PLAYERS_POPUP);
                // The first row turning active is the sign that the server's list has arrived and
                // been laid out.
                game.RunUntil(() => top.SlideContainer.GetComponent<SlideControlsContainer>().slideButtons[0].IsActive(), 120);
                Assert.Equal(1, Count(game, "GET /v6/getTopGlobalPlayers"));
                // The first row must show the same name the leaderboard manager cached at index 0.
                LeaderboardList.LeaderboardPlayer first = Singleton.LeaderboardManager.GetLeaderboarPlayerFromTopGlobal(0);
                Assert.False(string.IsNullOrEmpty(first.display_name));
                LeaderboardPlayerControl row = top.SlideContainer.GetComponent<SlideControlsContainer>().slideButtons[0].GetComponent<LeaderboardPlayerControl>();
                Assert.Equal(first.display_name, row.playerName.GetComponent<TextFieldExtension>().realText);

                // The row opens its player's profile.
                main.Click(row.myButtons[0]);
                ProfilePopup profile = Shown<ProfilePopup>(main, PopupManager.EPopupType.PROFILE_POPUP);
                game.RunUntil(() => profile.UserName.GetComponent<TextFieldExtension>().GetTextFromLabel() == first.display_name);
                // The profile popup fetched that row's player by user id rather than showing
                // cached data only.
                Assert.True(game.ServerGot("GET /v6/getUserData/" + first.userId));
                CloseFromX(main, profile);

                // Reopened at once: answered from the cache.
                main.ClickPopupButton(top, "buttonTopPlayers");
                Shown<TopPlayersPopup>(main, PopupManager.EPopupType.TOP_PLAYERS_POPUP);
                // Ten frames give any request time to go out, so a count that is still 1 shows the
                // cache answered.
                EngineLoop.RunFrames(10);
                Assert.Equal(1, Count(game, "GET /v6/getTopGlobalPlayers"));

                // The player's trophies changed: asked again.
                Singleton.DataManager.ProfileManager.Writer.ChangeYourTrophies(5);
                // The refresh is called directly here; the trophy change alone is what makes the
                // manager go back to the server.
                Singleton.LeaderboardManager.GetTopGlobalLeaderboard();
                game.RunUntil(() => Count(game, "GET /v6/getTopGlobalPlayers") == 2, 60);

                // The league list: asked once, then again only after 300 s.
                Singleton.LeaderboardManager.GetLeagueLeaderboard();
                // The first league request sets the time the 300 s window is measured from.
                game.RunUntil(() => Count(game, "GET /v6/getLeague") == 1, 60);
                EngineLoop.RunFrames(5);
                // About 210 s of game time pass here, still inside the window, so the call on the
                // next lines must not reach the server.
                PassGameSeconds(200f);
                Singleton.LeaderboardManager.GetLeagueLeaderboard();
                EngineLoop.RunFrames(5);
                Assert.Equal(1, Count(game, "GET /v6/getLeague"));
                // About 120 s more brings the total to roughly 330 s, past 300, so the next call
                // is sent.
                PassGameSeconds(110f);
                Singleton.LeaderboardManager.GetLeagueLeaderboard();
                game.RunUntil(() => Count(game, "GET /v6/getLeague") == 2, 60);
            }
        }

        /// <summary>
        /// buttonTrophies opens the league info (the trophies of each league); its my-league tab shows the
        /// player's league title and the getLeague list, the players of that league only; the clans' and top players' tabs
        /// lead back to both.
        /// </summary>
        [Fact]
        public void TrophiesOpenTheLeagueInfoWhoseTabsOpenMyLeagueWithTheLeagueList()
        {
            // The league info popup, its my-league tab and the tab chain through clans and top
            // players are checked in one pass.
            using (MainSceneHost main = OpenMainScene())
            {
                BootedGame game = main.Game;
                DataViewer.EconomyDataViewer economy = Singleton.DataViewer.EconomyData;
                main.Click("buttonTrophies");
                LeagueInfoPopup info = Shown<LeagueInfoPopup>(main, PopupManager.EPopupType.LEAGUE_INFO_POPUP);
                // The label shows the trophies needed for league 7 followed by a plus sign, taken
                // from the economy data.
                Assert.Equal(economy.GetRequiredTrophiesForLeague(7) + "+", info.league7TrophiesRequiredLabel.GetComponent<TextFieldExtension>().realText);

                main.ClickPopupButton(info, "buttonMyLeague");
                MyLeaguePopup league = Shown<MyLeaguePopup>(main, PopupManager.EPopupType.MY_LEAGUE_POPUP);
                SlideControlsContainer rows = league.SlideContainer.GetComponent<SlideControlsContainer>();
                game.RunUntil(() => rows.slideButtons[0].IsActive(), 120);
                // Opening my-league made exactly one league request.
                Assert.Equal(1, Count(game, "GET /v6/getLeague"));
                // The league title follows the player's own trophy count through the economy's
                // rank titles.
                Assert.Equal(economy.GetRankTitleByTrophies(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies()), league.leagueNameLabel.GetComponent<TextFieldExtension>().realText);
                Assert.Equal(Singleton.LeaderboardManager.GetLeaderboarPlayerFromMyLeague(0).display_name, rows.slideButtons[0].GetComponent<LeaderboardPlayerControl>().playerName.GetComponent<TextFieldExtension>().realText);
                // Only the players of the player's league; the top players board shows one of another league too.
                int myLeague = economy.GetPlayerLeagueByTrophies(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
                // Every shown row's trophy count must map to the player's league number. A row
                // from any other league fails the fact.
                Assert.All(ShownTrophies(rows), trophies => Assert.Equal(myLeague, economy.GetPlayerLeagueByTrophies(trophies)));

                // The chain goes from my-league to clans, to league info, to top players and back
                // to my-league, each step a tab button on the popup just shown.
                main.ClickPopupButton(league, "buttonClans");
                main.ClickPopupButton(Shown<ClansPopup>(main, PopupManager.EPopupType.CLANS_POPUP), "buttonLeagueInfo");
                main.ClickPopupButton(Shown<LeagueInfoPopup>(main, PopupManager.EPopupType.LEAGUE_INFO_POPUP), "buttonTopPlayers");
                TopPlayersPopup top = Shown<TopPlayersPopup>(main, PopupManager.EPopupType.TOP_PLAYERS_POPUP);
                SlideControlsContainer topRows = top.SlideContainer.GetComponent<SlideControlsContainer>();
                game.RunUntil(() => topRows.slideButtons[0].IsActive(), 120);
                // At least one top-players row is from another league, which shows the two boards
                // are filled from different lists.
                Assert.Contains(ShownTrophies(topRows), trophies => economy.GetPlayerLeagueByTrophies(trophies) != myLeague);
                main.ClickPopupButton(top, "buttonMyLeague");
                Shown<MyLeaguePopup>(main, PopupManager.EPopupType.MY_LEAGUE_POPUP);
                // No exception was logged while the popups switched.
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>
        /// The clans e-mail field is checked for rejected input, for the posted address, and for
        /// the tab switch between the league windows.
        /// </summary>
        [Fact]
        public void ClansSubscribePostsAnEmailWithAnAtSignOnly()
        {
            using (MainSceneHost main = OpenMainScene())
            {
                BootedGame game = main.Game;
                main.Click("buttonLeague");
                main.ClickPopupButton(Shown<TopPlayersPopup>(main, PopupManager.EPopupType.TOP_PLAYERS_POPUP), "buttonClans");
                ClansPopup clans = Shown<ClansPopup>(main, PopupManager.EPopupType.CLANS_POPUP);
                // No address yet (the server's placeholder): subscribing is offered.
                Assert.True(clans.SubscribeButton.GetComponent<BaseControl>().IsActive());
                BaseGraphicControl field = clans.EditLabelBackgroundSprite.GetComponent<BaseGraphicControl>();

                // Both an empty entry and a text with no at sign must be rejected.
                foreach (string rejected in new[] { string.Empty, "knight.example.com" })
                {
                    main.ClickPopupButton(clans, "emailEntry");
                    // Clicking the entry shows the field white again, so the red checked below
                    // comes from this attempt and not the one before.
                    Assert.Equal(Color.white, field.GetColor());
                    Type(rejected);
                    main.ClickPopupButton(clans, "subscribeButton");
                    // A rejected address turns the field red.
                    Assert.Equal(Color.red, field.GetColor());
                }
                // Ten frames give a post time to go out; none must arrive for the rejected inputs.
                EngineLoop.RunFrames(10);
                Assert.False(game.ServerGot("POST /v6/postClanEmail"));

                main.ClickPopupButton(clans, "emailEntry");
                Type("knight@example.com");
                main.ClickPopupButton(clans, "subscribeButton");
                // LastPosted waits until the server has the post and then reads the address from
                // its body.
                Assert.Equal("knight@example.com", (string)LastPosted(game, "postClanEmail")["email"]);
                // The local profile takes the address too.
                Assert.Equal("knight@example.com", Singleton.DataManager.ProfileManager.JSONData.email);
                // With an address saved, the subscribe button is hidden.
                Assert.False(clans.SubscribeButton.GetComponent<BaseControl>().IsActive());
                // A confirmation message follows a successful subscribe and is closed before the
                // tabs are used.
                CloseFromX(main, Shown<MessagePopup>(main, PopupManager.EPopupType.MESSAGE_POPUP));

                // The league tabs switch between the windows.
                main.ClickPopupButton(clans, "buttonTopPlayers");
                TopPlayersPopup top = Shown<TopPlayersPopup>(main, PopupManager.EPopupType.TOP_PLAYERS_POPUP);
                // Opening top players hides the clans window rather than stacking on it.
                Assert.True(clans.IsHided());
                main.ClickPopupButton(top, "buttonClans");
                // Going back shows the same clans instance, not a new one.
                Assert.Same(clans, Shown<ClansPopup>(main, PopupManager.EPopupType.CLANS_POPUP));
                CloseFromX(main, clans);
            }
        }

        /// <summary>
        /// Trophies the server took while the game kept its count (an attack lost with no hit costs half
        /// the offered trophies there and none in the game) come with the next login, here the restart the
        /// maintenance message's OK starts: mainScene then shows the demotion to the rank they give. (The game only
        /// ever adds trophies itself, so its rule that they never fall below zero has no player's path.)
        /// </summary>
        [Fact]
        public void TrophiesLostOnTheServerShowTheDemotionAtTheNextLogin()
        {
            // The server's trophy count is lowered by a lost attack while the game keeps its own
            // count. A forced restart then makes the new login report the drop.
            using (SceneHost host = new SceneHost())
            {
                BootedGame game = host.Game;
                MainSceneHost main = host.Main;
                int trophies = Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies();
                // The attack goes to the second map slot and ends with no hit fired. The summary's
                // OK leads back to the map.
                main.ClickPopupButton(MapBattleTests.EndBattle(host, MapBattleTests.Attack(host, MapBattleTests.OpenMap(host)[1])), "buttonOK");
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                // The server lowers its count asynchronously, so the test waits for it.
                game.RunUntil(() => (int)game.Server.Profile["trophies"] < trophies);
                int left = (int)game.Server.Profile["trophies"];
                // The game's own count has not moved, which is the gap the next login closes.
                Assert.Equal(trophies, Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies());
                // The player lets the banners of the achievements the trophies count for (enemy, then league) pass.
                AchievementAccomplishedControl banner = Singleton.AppAchievementManager.AccomplishedAchievementControl;
                // The wait ends only when the banner names the league achievement and has hidden,
                // which is the last of the two banners.
                game.RunUntil(() => banner.NameLabel.realText == Singleton.DataManager.BalconomyManager.Viewer.GetAppAchievementName("achivLeague") && banner.IsHided());

                // The next leaderboard request is answered with a 503 maintenance error, which
                // makes the game show a message whose OK restarts it.
                game.Server.AnswerNextWith("getTopGlobalPlayers", GameServer.GameState.Error(503, "MAINTENANCE_MODE", string.Empty, "/v6/getTopGlobalPlayers"));
                main.Click(Object.FindObjectOfType<MapSceneLayout>().GetChildByName("buttonLeague"));
                // Logins are counted before the OK so that the restart's new init can be told
                // apart from earlier ones.
                int logins = Count(game, "POST /v6/init");
                main.ClickPopupButton(Shown<MessagePopup>(main, PopupManager.EPopupType.MESSAGE_POPUP), "buttonOk");
                // The limit of 900 leaves room for a whole restart.
                game.RunUntil(() => Count(game, "POST /v6/init") > logins, 900);
                main.RunUntilLoaded();
                PromotedPopup demoted = Shown<PromotedPopup>(main, PopupManager.EPopupType.PROMOTED_POPUP);
                // The popup uses its downward label, not the promotion text.
                Assert.Equal(Singleton.TextManager.GetText("PROMOTED_POPUP_LABEL_DOWN"), demoted.popupLabel.realText);
                // The league shown is the rank title for the trophies the server kept.
                Assert.Equal(Singleton.DataViewer.EconomyData.GetRankTitleByTrophies(left), demoted.leagueNameLabel.GetComponent<TextFieldExtension>().realText);
                Assert.True(main.Exceptions.Count == 0, string.Join("\n", main.Exceptions));
            }
        }

        /// <summary>
        /// One achievement's rewards are claimed step by step. Each claim posts the achievement,
        /// its reward and its step, and adds that reward to the player's gems.
        /// </summary>
        [Fact]
        public void AchievementRewardsAreClaimedStepByStepFromTheAchievementsWindow()
        {
            using (MainSceneHost main = OpenMainScene())
            {
                BootedGame game = main.Game;
                AppAchievementManager achievements = Singleton.AppAchievementManager;
                DataManager.ProfileDataManager.ProfileDataViewer profile = Singleton.DataManager.ProfileManager.Viewer;
                AppAchievementManager.Achievements fortress = AppAchievementManager.Achievements.achivFortress;
                // The fortress achievement sits at position 0, so row 0 in the window below is
                // that achievement.
                Assert.Equal(fortress, Singleton.DataManager.BalconomyManager.Viewer.GetAppAchievementFromPosition(0));
                Assert.False(achievements.IsRewardAvaliable(fortress));

                // Steps 1 / 10 / 50 with rewards 5 / 10 / 25 (balconomy): progress 10 reaches the second step.
                achievements.IncrementAchievementProgres(fortress, 10);
                // Reaching a step shows the accomplished control with the achievement's name.
                game.RunUntil(() => achievements.AccomplishedAchievementControl.IsShowOrShowInProgress(), 60);
                Assert.Equal(Singleton.DataManager.BalconomyManager.Viewer.GetAppAchievementName("achivFortress"), achievements.AccomplishedAchievementControl.NameLabel.realText);
                // Setting progress to 3 after it reached 10 leaves it at 10, so setting progress
                // never lowers it here.
                achievements.SetAchievementProgres(fortress, 3);
                Assert.Equal(10, profile.GetAchievementData("achivFortress").currentProgress);
                Assert.True(achievements.IsRewardAvaliable(fortress));
                // The reward offered is the first unclaimed step's reward, 5, even though progress
                // already covers the second step.
                Assert.Equal(5, achievements.GetPlayerReward(fortress));

                main.Click("buttonAchievements");
                AchievementPopup popup = Shown<AchievementPopup>(main, PopupManager.EPopupType.ACHIEVEMENT_POPUP);
                AchievementControl row = popup.SlideContainer.GetComponent<SlideControlsContainer>().slideButtons[0].GetComponent<AchievementControl>();
                Assert.True(row.ClaimButton.GetComponent<BaseControl>().IsShowOrShowInProgress());
                // Gems are counted as hard plus hard bonus, because a reward may land in either.
                int gems = profile.GetHard() + profile.GetHardBonus();

                main.Click(row.ClaimButton);
                JsonObject body = LastPosted(game, "postCollectAchievement");
                Assert.Equal("achivFortress", (string)body["achievementId"]);
                Assert.Equal(5, (int)body["reward"]);
                // Steps are numbered from 0, so the first claim posts step 0.
                Assert.Equal(0, (int)body["step"]);
                Assert.Equal(gems + 5, profile.GetHard() + profile.GetHardBonus());

                main.Click(row.ClaimButton);
                // The second claim is the second post on the route, worth 10, which brings the
                // gain to 5 + 10 = 15.
                Assert.Equal(10, (int)LastPosted(game, "postCollectAchievement", 2)["reward"]);
                Assert.Equal(gems + 15, profile.GetHard() + profile.GetHardBonus());
                // At progress 10 the third step, which needs 50, is not reached, so nothing is
                // left to claim and the button hides.
                Assert.False(achievements.IsRewardAvaliable(fortress));
                Assert.False(row.ClaimButton.GetComponent<BaseControl>().IsShowOrShowInProgress());

                // The last step: its reward once, then the achievement is complete.
                achievements.SetAchievementProgres(fortress, 50);
                Assert.Equal(25, achievements.GetPlayerReward(fortress));
                // After the last reward is marked as collected, none is available. GetPlayerReward
                // still answers with the last step's 25 rather than 0.
                achievements.SetAchievementLastCollectReward(fortress);
                Assert.False(achievements.IsRewardAvaliable(fortress));
                Assert.Equal(25, achievements.GetPlayerReward(fortress));
            }
        }

        /// <summary>
        /// The windows the main scene's buttons and the rooms' options and info buttons open each close from their X
        /// (the frame's close button).
        /// </summary>
        [Fact]
        public void WindowsCloseFromTheirX()
        {
            // Each window is opened from its main-scene button and closed from its frame's X. The
            // room windows need their room selected first.
            using (MainSceneHost main = OpenMainScene())
            {
                foreach ((string button, PopupManager.EPopupType type) in new[] { ("buttonShop", PopupManager.EPopupType.SHOP_POPUP),
                    ("buttonLeague", PopupManager.EPopupType.TOP_PLAYERS_POPUP), ("buttonAchievements", PopupManager.EPopupType.ACHIEVEMENT_POPUP),
                    ("buttonSettings", PopupManager.EPopupType.OPTIONS_POPUP), ("buttonNotification", PopupManager.EPopupType.NOTIFICATION_POPUP),
                    ("buttonProfile", PopupManager.EPopupType.PROFILE_POPUP) })
                {
                    main.Click(button);
                    CloseFromX(main, Shown<BasePopup>(main, type));
                }
                foreach ((RoomType room, string button, PopupManager.EPopupType type) in new[] { (RoomType.ARMORY, "buttonOptions", PopupManager.EPopupType.ARMORY_POPUP),
                    (RoomType.AMMO_STORAGE, "buttonOptions", PopupManager.EPopupType.AMMO_STORAGE_POPUP), (RoomType.LABORATORY, "buttonOptions", PopupManager.EPopupType.LABORATORY_POPUP),
                    (RoomType.CATAPULT_WORKSHOP, "buttonOptions", PopupManager.EPopupType.CATAPULT_WORKSHOP_POPUP), (RoomType.THRONE, "buttonInfo", PopupManager.EPopupType.INFO_POPUP) })
                {
                    // One click on a room may not leave it selected. When the first click leaves
                    // another room or none selected, a second click is made, and the fact then
                    // goes on without checking again.
                    main.Click(main.Room(room));
                    if (Singleton.CastleManager.GetSelectedRoomGO() != main.Room(room))
                    {
                        main.Click(main.Room(room));
                    }
                    // The options and info buttons are looked up by name after the room is
                    // selected.
                    main.Click(button);
                    CloseFromX(main, Shown<BasePopup>(main, type));
                }
                // None of the opens or closes logged an exception.
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>
        /// The cache file is read as consecutive 4-byte integers until the end of the stream.
        /// BinaryReader reads them little-endian, and a length that is not a multiple of 4 makes
        /// the last ReadInt32 throw an EndOfStreamException.
        /// </summary>
        private static List<int> ReadNotificationIds()
        {
            List<int> ids = new List<int>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(DataManager.PathData.NotificationCachePath + "notificationCache.dat")))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    ids.Add(reader.ReadInt32());
                }
            }
            return ids;
        }

        /// <summary>
        /// Reminder scheduling on pause and cancelling on resume are checked through the
        /// notification plug-in's private schedule. The call-state bridge is checked by sending it
        /// the plug-in's state strings.
        /// </summary>
        [Fact]
        public void PausingSchedulesRemindersResumingCancelsThemAndTheCallStateBridgeRelaysCalls()
        {
            List<string> log = new List<string>();
            // Only the log message is kept; stack traces and log types are dropped.
            Application.LogCallback onLog = (condition, stackTrace, type) => log.Add(condition);
            Application.logMessageReceived += onLog;
            try
            {
                using (MainSceneHost main = OpenMainScene())
                {
                    // Remote push: the player's object id is the OneSignal tag.
                    Assert.Contains("OneSignal: tag UserObjectId = " + Singleton.DataManager.ProfileManager.JSONData._id, log);

                    // The plug-in's schedule is a private static dictionary keyed by notification
                    // id, so it is read by reflection with a null target.
                    Dictionary<int, AndroidNotificationConfiguration> scheduled = (Dictionary<int, AndroidNotificationConfiguration>)typeof(EtceteraAndroid).GetField("_scheduled", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    // Pausing writes the scheduled ids to the cache file, which the next line
                    // reads back.
                    EngineLoop.Pause(true);
                    List<int> ids = ReadNotificationIds();
                    Assert.NotEmpty(ids);
                    // Every id in the file must be in the plug-in's schedule, so the file and the
                    // schedule agree.
                    Assert.All(ids, id => Assert.True(scheduled.ContainsKey(id)));
                    // Among them is a reminder set 3600 s ahead with the come-back title.
                    Assert.Contains(ids, id => scheduled[id].secondsFromNow == 3600 && scheduled[id].title == Singleton.TextManager.GetText("COME_BACK_TITLE"));

                    // Back in front: all cancelled; the next pause saves only the new set.
                    EngineLoop.Pause(false);
                    Assert.All(ids, id => Assert.False(scheduled.ContainsKey(id)));
                    EngineLoop.Pause(true);
                    // The second pause writes the same number of ids, none of them reused, so each
                    // pause schedules a fresh set.
                    List<int> next = ReadNotificationIds();
                    Assert.Equal(ids.Count, next.Count);
                    Assert.Empty(next.Intersect(ids));
                    EngineLoop.Pause(false);

                    // The phone-call bridge the start made outlives the scene changes and passes the plug-in's states on.
                    List<CallStateBridge.ECallState> calls = new List<CallStateBridge.ECallState>();
                    CallStateBridge.Instance.OnCallStateChangeEvent += state => calls.Add(state);
                    // The strings "1", "2" and "0" come out as ringing, off-hook and idle. "9"
                    // yields no event, since only three states are expected. RequireReceiver makes
                    // Unity log an error if the bridge's object has no OnCallStateChange method.
                    foreach (string state in new[] { "1", "2", "0", "9" })
                    {
                        CallStateBridge.Instance.gameObject.SendMessage("OnCallStateChange", state, SendMessageOptions.RequireReceiver);
                    }
                    Assert.Equal(new[] { CallStateBridge.ECallState.CALL_STATE_RINGING, CallStateBridge.ECallState.CALL_STATE_OFFHOOK, CallStateBridge.ECallState.CALL_STATE_IDLE }, calls);
                }
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }

        /// <summary>
        /// The sound toggles, their saved flags, the help e-mail and the crash-report log are
        /// checked in one main scene.
        /// </summary>
        [Fact]
        public void OptionsSoundTogglesAreSavedAndHelpAndCrashReportEmailsCarryThePlayerAndTheError()
        {
            List<string> log = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) => log.Add(condition);
            Application.logMessageReceived += onLog;
            try
            {
                using (MainSceneHost main = OpenMainScene())
                {
                    PlayerJSONProfile player = Singleton.DataManager.ProfileManager.JSONData;
                    main.Click("buttonSettings");
                    OptionsPopup options = Shown<OptionsPopup>(main, PopupManager.EPopupType.OPTIONS_POPUP);
                    DataManager.TemporaryDataManager.TemporaryDataViewer saved = Singleton.DataManager.TemporaryManager.Viewer;
                    OnOffButtonControl music = options.MusicMuteButton.GetComponent<OnOffButtonControl>();
                    OnOffButtonControl sfx = options.SFXMuteButton.GetComponent<OnOffButtonControl>();
                    Assert.True(music.State);
                    Assert.True(sfx.State);
                    Assert.True(options.HelpButton.GetComponent<BaseControl>().IsActive());

                    // Muting music sets only the music flag, turns the button's state off and
                    // swaps its label to the off text.
                    main.ClickPopupButton(options, "MusicOnOffButton");
                    Assert.True(saved.IsMusicMuted());
                    Assert.False(saved.IsSFXMuted());
                    Assert.False(music.State);
                    Assert.Equal(Singleton.TextManager.GetText("MAINBTNOFF"), music.buttonLabel.realText);

                    main.ClickPopupButton(options, "SFXOnOffButton");
                    Assert.True(saved.IsSFXMuted());
                    Assert.False(sfx.State);

                    // Written at once: the saved file gives the same flags.
                    DataManager.TemporaryDataManager reloaded = new DataManager.TemporaryDataManager();
                    reloaded.LazyLoadTemporaryData();
                    Assert.True(reloaded.Viewer.IsMusicMuted());
                    Assert.True(reloaded.Viewer.IsSFXMuted());

                    // Toggling both back clears both flags.
                    main.ClickPopupButton(options, "MusicOnOffButton");
                    main.ClickPopupButton(options, "SFXOnOffButton");
                    Assert.False(saved.IsMusicMuted());
                    Assert.False(saved.IsSFXMuted());
                    Assert.True(music.State);

                    // Help: a support e-mail with the player's name and id.
                    main.ClickPopupButton(options, "buttonHelp");
                    // Help first asks for confirmation, and only its OK composes the mail, which
                    // shows up as a log line.
                    main.ClickPopupButton(Shown<MessagePopup>(main, PopupManager.EPopupType.MESSAGE_POPUP), "buttonOk");
                    // Single throws unless exactly one mail line was logged, so a second compose
                    // would fail the fact.
                    string mail = log.Single(line => line.StartsWith("Mail composer: "));
                    Assert.StartsWith("Mail composer: to support@castlegame.example, subject \"Help and support!\"", mail);
                    Assert.Contains("Username: " + player.username, mail);
                    Assert.Contains("UserId: " + player.userId, mail);

                    // The first exception is written as a crash report e-mail, later ones as a short note.
                    Debug.LogException(new System.InvalidOperationException("first failure"));
                    Debug.LogException(new System.InvalidOperationException("second failure"));
                    string written = File.ReadAllText(Path.Combine(DataManager.PathData.LogsPathName, "log.txt"));
                    string nl = System.Environment.NewLine;
                    // The first exception is written as an addressed report with the exception
                    // line and an error-message part, and it carries the build description.
                    Assert.Contains("CastleRevenge[Exception] to developers@castlegame.example" + nl + "InvalidOperationException: first failure" + nl + "Error message:", written);
                    Assert.Contains(Singleton.DataViewer.SystemData.GetBuildDescription(), written);
                    // The second exception gets only its line and the restart note.
                    Assert.Contains("InvalidOperationException: second failure" + nl + "There was bug before, please restart application!", written);
                }
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }

        /// <summary>
        /// Each debug menu button is clicked once and checked through its debug route's body and
        /// its effect on the game. The language button is checked across the restart it starts.
        /// </summary>
        [Fact]
        public void DebugMenuButtonsCallTheDebugRoutesAndChangeTheGame()
        {
            using (MainSceneHost main = OpenMainScene())
            {
                BootedGame game = main.Game;
                DataManager.ProfileDataManager.ProfileDataViewer profile = Singleton.DataManager.ProfileManager.Viewer;
                int gems = profile.GetHard() + profile.GetHardBonus();

                // Nothing in the code opens it; the scene's wiring did, as this does.
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.DEBUG_POPUP, new DebugPopup.DebugParams(0f), false);
                DebugPopup debug = Shown<DebugPopup>(main, PopupManager.EPopupType.DEBUG_POPUP);

                main.ClickPopupButton(debug, "CheatButton");
                // The cheat posts an amount of 5000, and the player's gems grow by the same 5000.
                Assert.Equal(5000, (int)LastPosted(game, "debug/AddGems")["amount"]);
                Assert.Equal(gems + 5000, profile.GetHard() + profile.GetHardBonus());

                bool pushProfile = Singleton.ServerManager.debugUpdateProfile;
                main.ClickPopupButton(debug, "UpdateServerButton");
                // The update button flips the server manager's profile-update flag; it makes no
                // request.
                Assert.Equal(!pushProfile, Singleton.ServerManager.debugUpdateProfile);

                main.ClickPopupButton(debug, "SetMediumCastleButton");
                // The medium castle button posts the MIDRANGE definition and a tutorial state of
                // 1, and then hides the menu.
                Assert.Equal("MIDRANGE", (string)LastPosted(game, "debug/changeCastle")["definitionType"]);
                Assert.Equal(1, (int)LastPosted(game, "TutorialProgress")["tutorialState"]);
                Assert.True(debug.IsHideOrHideInProgress());

                // A language button keeps the choice through the logout restart it starts.
                main.Game.RunUntil(() => debug.IsHided(), 60);
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.DEBUG_POPUP, new DebugPopup.DebugParams(0f), false);
                main.ClickPopupButton(Shown<DebugPopup>(main, PopupManager.EPopupType.DEBUG_POPUP), "PolishButton");
                // The setting changes at once, while the loaded language follows only after the
                // restart.
                Assert.Equal(TextManager.ELockKitLanguages.POLISH, Singleton.TextManager.LanguageSettings);
                int logins = Count(game, "POST /v6/init");
                // The restart message's OK logs out. The init count taken just before marks the
                // new login.
                main.ClickPopupButton(Shown<MessagePopup>(main, PopupManager.EPopupType.MESSAGE_POPUP), "buttonOk");
                game.RunUntil(() => Count(game, "POST /v6/init") > logins, 900);
                // After the new login, the loaded language is the one chosen before the restart.
                Assert.Equal(TextManager.ELockKitLanguages.POLISH, Singleton.TextManager.LoadedLanguage);
            }
        }

        /// <summary>
        /// The debug menu's find button opens the find-user window; the name typed there starts a battle
        /// against that player (postStartBattle by name); once that attack has ended, the menu's report button
        /// shows the report of the player's latest fight.
        /// </summary>
        [Fact]
        public void DebugMenuFindsAPlayerByNameToAttackAndReportsTheLatestFight()
        {
            // The find window's name is used as the battle's defender, and the fight's report is
            // opened from the menu afterwards.
            using (SceneHost host = new SceneHost())
            {
                MainSceneHost main = host.Main;
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.DEBUG_POPUP, new DebugPopup.DebugParams(0f), false);
                main.ClickPopupButton(Shown<DebugPopup>(main, PopupManager.EPopupType.DEBUG_POPUP), "buttonFind");
                FindUserPopup find = Shown<FindUserPopup>(main, PopupManager.EPopupType.FIND_USER_POPUP);
                main.ClickPopupButton(find, "enterUserName");
                Type("Edda");
                main.ClickPopupButton(find, "buttonFind");
                // The typed name is posted as the defender id, not a looked-up id.
                Assert.Equal("Edda", (string)LastPosted(main.Game, "postStartBattle")["defenderId"]);
                host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_BATTLE);
                // The battle scene names its enemy from that same name.
                Assert.Equal("Edda", Singleton.BattleManager.GetEnemyPlayerName());

                // The battle is begun and ended with no shots fired.
                SummaryPopup summary = MapBattleTests.EndBattle(host, MapBattleTests.Begin(host));
                // The wait holds until the attack list has an entry for the name, so the report
                // below has a fight to show.
                main.Game.RunUntil(() => FightNotificationLogic.GetList(NotificationPopup.ENotificationCategory.NOTIFICATION_ATTACK).Exists(n => n.PlayerName == "Edda"));
                main.ClickPopupButton(summary, "buttonOK");
                // Waiting for the load to start first means the RunUntilLoaded after it waits for
                // the load the OK started, not for the scene already loaded.
                main.Game.RunUntil(() => Singleton.ScenesManager.IsLoadInProgress());
                main.RunUntilLoaded();
                // Popups that appear on arrival are closed so they don't cover the menu.
                main.CloseShownPopups();

                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.DEBUG_POPUP, new DebugPopup.DebugParams(0f), false);
                main.ClickPopupButton(Shown<DebugPopup>(main, PopupManager.EPopupType.DEBUG_POPUP), "DefenceRaportButton");
                DefenceRaportPopup report = Shown<DefenceRaportPopup>(main, PopupManager.EPopupType.DEFENCE_RAPORT_POPUP);
                Assert.Equal("Edda", report.PlayerNameLabel.realText);
                // The report names the player, and its percentage reads 0% for this fight.
                Assert.Equal("0%", report.ResultPrcentageLabel.realText);
                Assert.Empty(main.Exceptions);
            }
        }

        /// <summary>
        /// A third win in a row (two on the server's count) asks for a rating when the summary's OK brings the
        /// map back: enjoying? yes; rate? yes opens the store's page and tells the server. A third battle that was no
        /// starred win (two on the server's count) with no projectile upgraded brings the smith's hint back in the castle.
        /// </summary>
        [Fact]
        public void AThirdWinAsksForARatingOnTheMapAndAThirdLostBattleBringsTheSmithsHint()
        {
            // The rating prompt and the smith's hint are both driven by counters set on the server
            // profile before boot, so one more battle reaches each third time.
            List<string> log = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) => log.Add(condition);
            Application.logMessageReceived += onLog;
            try
            {
                using (SceneHost host = new SceneHost(server =>
                {
                    // A streak of 2 on the server makes the coming win the third.
                    server.Profile["stats"]["winsStreak"] = 2;
                    // The third story entry's counter is set to 2, so one more battle that is not
                    // a starred win reaches three.
                    server.Profile["castle"]["storyProgressList"][2]["eventCounter"] = 2;
                }))
                {
                    BootedGame game = host.Game;
                    MainSceneHost main = host.Main;
                    // The second map slot is attacked and its throne is wrecked, which makes a
                    // win.
                    BattleSceneLayout layout = MapBattleTests.Attack(host, MapBattleTests.OpenMap(host)[1]);
                    MapBattleTests.Wreck(host, MapBattleTests.Shoot(host), RoomType.THRONE);
                    main.ClickPopupButton(MapBattleTests.EndBattle(host, layout), "buttonOK");
                    host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                    MessagePopup question = Shown<MessagePopup>(main, PopupManager.EPopupType.MESSAGE_POPUP);
                    Assert.Equal(Singleton.TextManager.GetText("RATE_ENJOYING"), question.messageLabel.GetComponent<TextFieldExtension>().realText);
                    main.ClickPopupButton(question, "buttonOk");
                    // The yes to enjoying turns the same message into the rating question. The
                    // wait also needs the popup enabled, because its text changes while it shows
                    // again.
                    game.RunUntil(() => question.messageLabel.GetComponent<TextFieldExtension>().realText == Singleton.TextManager.GetText("RATE_FEEDBACK") && question.IsEnabled(), 120);
                    main.ClickPopupButton(question, "buttonOk");
                    game.RunUntil(() => game.ServerGot("POST /v6/postUserRateApp"), 60);
                    // The store link is opened through Application.OpenURL, and its log line
                    // carries the review link.
                    Assert.Contains("Application.OpenURL: " + Singleton.StoryManager.GetReviewLink(), log);

                    // The third map slot is attacked with nothing wrecked, so the battle is not a
                    // starred win.
                    main.ClickPopupButton(MapBattleTests.EndBattle(host, MapBattleTests.Attack(host, Object.FindObjectOfType<MapManager>().mapSlots[2])), "buttonOK");
                    host.RunUntilLoaded(ScenesManager.ESceneType.SCENE_MAP);
                    main.Click(Object.FindObjectOfType<MapSceneLayout>().GetChildByName("buttonMyCastle"));
                    main.RunUntilLoaded();
                    StoryCharacterTextPopup hint = Shown<StoryCharacterTextPopup>(main, PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP);
                    // The hint text is read from the dialog label inside the left dialog box.
                    Assert.Equal(Singleton.TextManager.GetText("HINT_TEXT5"), hint.leftDialogBox.transform.Find("dialogTextLabel").GetComponent<TextFieldExtension>().realText);
                    Assert.True(main.Exceptions.Count == 0, string.Join("\n", main.Exceptions));
                }
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
        }

        /// <summary>
        /// Signed in to Play Games, a won battle that reaches rank 4 unlocks WARLORD; at the next launch, still
        /// signed in, a player whose profile comes at rank 7 gets OVERLORD.
        /// </summary>
        [Fact]
        public void AWonBattleReachingRankFourAndTheSignInAtRankSevenUnlockTheirRankAchievements()
        {
            // Play Games rank achievements are unlocked from a won battle and again at the next
            // launch's sign-in.
            List<string> unlocked = new List<string>();
            System.Action<string, bool> onUnlocked = (id, newlyUnlocked) => unlocked.Add(id);
            // Every unlock the plug-in reports adds its id to the list, whether or not it was
            // newly unlocked.
            GPGManager.unlockAchievementSucceededEvent += onUnlocked;
            try
            {
                // One trophy short of rank 4 (the balconomy's rank curve: 100 * 3^1.2 = 374).
                using (SceneHost host = new SceneHost(server => server.Profile["trophies"] = 373))
                {
                    // The player signs in with the Play Games account (the plug-in's own sign-in); rank 3 has no achievement.
                    PlayGameServices.authenticate();
                    // Signing in at rank 3 unlocks nothing.
                    Assert.Empty(unlocked);

                    BattleSceneLayout layout = MapBattleTests.Attack(host, MapBattleTests.OpenMap(host)[1]);
                    MapBattleTests.Wreck(host, MapBattleTests.Shoot(host), RoomType.THRONE);
                    MapBattleTests.EndBattle(host, layout);
                    // The win lifts the player's local rank to 4.
                    Assert.Equal(4, Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(Singleton.DataManager.ProfileManager.Viewer.GetYourTrophies()));
                    // Exactly one id is reported, the one for rank 4.
                    Assert.Equal(new[] { "CgkItcaMmYoREAIQAQ" }, unlocked);
                }

                // Rank 7 (100 * 6^1.2 = 859); the game signs in again by itself as mainScene loads.
                unlocked.Clear();
                using (SceneHost host = new SceneHost(server => server.Profile["trophies"] = 859))
                {
                    // The ids are compared after Distinct, so the same id reported more than once
                    // still passes; any other id fails.
                    Assert.Equal(new[] { "CgkItcaMmYoREAIQAg" }, unlocked.Distinct());
                }
            }
            finally
            {
                GPGManager.unlockAchievementSucceededEvent -= onUnlocked;
                // Signing out in finally keeps the sign-in from carrying into later facts, even
                // when an assertion fails.
                PlayGameServices.signOut();
            }
        }
    }
}
