using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Unsupported device, scene navigation, server clock, heartbeat and idle logout.</summary>
    public class SessionTests
    {
        /// <summary>A screen smaller than the layouts are made for sends the game to restartScene, with no login.</summary>
        [Fact]
        public void UnsupportedDeviceGoesToRestartSceneWithoutLoggingIn()
        {
            Screen.SetScreenSize(400, 240, 160f);
            try
            {
                using (BootedGame game = new BootedGame(false))
                {
                    game.Host.CreateApplicationStartScene();
                    game.RunUntil(() => SceneManager.GetSceneByName("restartScene").IsValid(), 300);
                    Assert.Equal(ScenesManager.ESceneType.SCENE_RESTART, Singleton.ScenesManager.GetSceneType());
                    EngineLoop.RunFrames(30);
                    Assert.False(game.ServerGot("POST /v6/init"));
                }
            }
            finally
            {
                Screen.SetScreenSize(1280, 720, 320f);
            }
        }

        /// <summary>
        /// buttonMap changes the scene behind the curtain, unloading mainScene and loading mapScene; the map's
        /// buttonMyCastle goes back to mainScene and the curtain lifts. There a tap on a band around the options popup
        /// closes it, and so does the back key. (The application reset the player reaches, the OK of a maintenance
        /// message, is ServerPipelineTests'.)
        /// </summary>
        [Fact]
        public void MapAndMyCastleButtonsChangeTheSceneBehindTheCurtain()
        {
            using (MainSceneHost host = new MainSceneHost())
            {
                Curtain curtain = SceneManager.GetSceneByName("ShareScene").GetRootGameObjects().First(go => go.name == "Curtain").GetComponent<Curtain>();
                host.Click("buttonMap");
                host.Game.RunUntil(() => curtain.IsShow(), 10);
                host.Game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAP && Singleton.ScenesManager.IsSceneInIdleState());
                Assert.True(SceneManager.GetSceneByName("mapScene").isLoaded);
                Assert.False(SceneManager.GetSceneByName("mainScene").IsValid());

                host.Click(UnityEngine.Object.FindObjectOfType<MapSceneLayout>().GetChildByName("buttonMyCastle"));
                host.Game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN && Singleton.ScenesManager.IsSceneInIdleState());
                Assert.False(SceneManager.GetSceneByName("mapScene").IsValid());
                host.Game.RunUntil(() => !curtain.IsShow(), 30);

                host.Click("buttonSettings");
                BasePopup options = MetaTests.Shown<BasePopup>(host, PopupManager.EPopupType.OPTIONS_POPUP);
                GUIWidgetInput band = options.popupBaseControls.GetComponent<PopupBaseControl>().colliderLeft.GetComponent<GUIWidgetInput>();
                band.onPress(new GUIWidgetInput.PressDesc { go = band.gameObject, pressState = GUIWidgetInput.PressDesc.PressState.PRESS });
                band.onPress(new GUIWidgetInput.PressDesc { go = band.gameObject, pressState = GUIWidgetInput.PressDesc.PressState.RELEASE });
                host.Game.RunUntil(() => options.IsHided(), 60);
                host.Click("buttonSettings");
                MetaTests.Shown<BasePopup>(host, PopupManager.EPopupType.OPTIONS_POPUP);
                Input.SetKey(KeyCode.Escape, true);
                Input.SetKey(KeyCode.Escape, false);
                host.Game.RunUntil(() => options.IsHided(), 60);
                Assert.Empty(host.Exceptions);
            }
        }

        /// <summary>
        /// The game's UTC time follows the server's clock, not the device's, at login and again on resume;
        /// a long stay in the background resets the application instead.
        /// </summary>
        [Fact]
        public void RealUtcTimeFollowsTheServerClock()
        {
            using (BootedGame game = new BootedGame(false))
            {
                game.Server.ClockOffset = TimeSpan.FromHours(2);
                game.Host.CreateApplicationStartScene();
                Assert.True(game.Host.RunUntilMainSceneRequested(1800));
                Assert.Equal(TimeMachine.UTCSyncState.UTC_TIME_SERWER, Singleton.TimeMachine.UTCTimeState);
                TimeSpan ahead = Singleton.TimeMachine.GetRealUtcTime() - DateTime.UtcNow;
                Assert.InRange(ahead.TotalMinutes, 119.0, 121.0);

                // Back from the background, the game asks the server's time again.
                game.Server.ClockOffset = TimeSpan.FromHours(3);
                EngineLoop.Pause(true);
                Assert.Equal(TimeMachine.UTCSyncState.UTC_TIME_LOCAL, Singleton.TimeMachine.UTCTimeState);
                EngineLoop.Pause(false);
                game.RunUntil(() => Singleton.TimeMachine.UTCTimeState == TimeMachine.UTCSyncState.UTC_TIME_SERWER, 120);
                ahead = Singleton.TimeMachine.GetRealUtcTime() - DateTime.UtcNow;
                Assert.InRange(ahead.TotalMinutes, 179.0, 181.0);

                // More than five minutes in the background (the time machine's stopwatch is moved back) resets the application.
                EngineLoop.Pause(true);
                SetField(Singleton.TimeMachine, "_timeBeforePause", Singleton.TimeMachine.timeSinceStartup - 301f);
                EngineLoop.Pause(false);
                Assert.True(Singleton.ScenesManager.IsApplicationResetting);
            }
        }

        /// <summary>
        /// After a minute the game posts its activity; after five minutes without input it logs out
        /// with the inactivity message and stops talking to the server.
        /// </summary>
        [Fact]
        public void HeartbeatAndIdleLogout()
        {
            using (MainSceneHost host = new MainSceneHost())
            {
                // TimeMachine measures real time with a stopwatch: the idle minutes are put on the manager's clocks.
                SetField(Singleton.ActivityManager, "fTimeFromLastHearthBeat", 59.9f);
                host.Game.RunUntil(() => host.Game.ServerGot("POST /v6/userActivity"), 120);

                SetField(Singleton.ActivityManager, "fTimeFromLastActivity", 299.9f);
                host.Game.RunUntil(() => Singleton.ServerManager.IsReinitSet(), 30);
                Assert.Equal(string.Empty, Singleton.ServerManager.UserAccessToken);
                host.Game.RunUntil(() => Singleton.GuiManager.Popups.MessagePopup != null && Singleton.GuiManager.Popups.MessagePopup.IsShow(), 60);
                Assert.Equal(Singleton.TextManager.GetText("ARE_YOU_THERE"), Singleton.GuiManager.Popups.MessagePopup.titleLabel.GetComponent<TextMesh>().text);
                Assert.Equal("You were logged out after a long time without any activity.", Singleton.GuiManager.Popups.MessagePopup.messageLabel.GetComponent<TextFieldExtension>().realText);
            }
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
