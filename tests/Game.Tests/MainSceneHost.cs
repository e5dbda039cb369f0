using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Drives mainScene, whose objects the start's host (examples/Start) makes when the scene loads: after a boot
    /// (BootedGame), runs frames until the castle is loaded from the profile and the scene change has ended, then
    /// clicks, finds and waits as a player does.
    /// Use: using (MainSceneHost main = new MainSceneHost()) { ... main.Game ... }, or new MainSceneHost(game) after a
    /// BootedGame of the test's own.
    /// </summary>
    public sealed class MainSceneHost : IDisposable
    {
        public BootedGame Game { get; }

        /// <summary>The layout of the mainScene loaded now.</summary>
        public MainSceneLayout Layout { get { return UnityEngine.Object.FindObjectOfType<MainSceneLayout>(); } }

        public Castle Castle { get { return Singleton.CastleManager.myCastle; } }

        /// <summary>
        /// Exceptions the game logged (thrown in its frames) since this host was made, with their top frame, and the sprite
        /// switches that found no sprite collection or no sprite of the name (missing art has a blank placeholder
        /// collection holding the names the code switches between).
        /// </summary>
        public System.Collections.Generic.List<string> Exceptions { get; } = new System.Collections.Generic.List<string>();

        private readonly bool _ownsGame;

        /// <summary>Boots a game of its own (disposed with this host).</summary>
        public MainSceneHost() : this(new BootedGame())
        {
            _ownsGame = true;
        }

        public MainSceneHost(BootedGame game)
        {
            Game = game;
            Application.logMessageReceived += OnLog;
            RunUntilLoaded();
            CloseShownPopups();
        }

        /// <summary>
        /// Waits for the popups the scene opened by itself (e.g. the rank promotion on entering) to load and
        /// closes them, as the player would before doing anything else.
        /// </summary>
        public void CloseShownPopups()
        {
            // The scene asks for them at its load's end; they load over a few frames.
            EngineLoop.RunFrames(10);
            // A popup whose load fails stays a loading proxy; the scene goes on without it.
            EngineLoop.RunUntil(() => Singleton.GuiManager.Popups.GetQueueLength() == 0
                && Array.TrueForAll(UnityEngine.Object.FindObjectsOfType<BasePopupProxy>(), proxy => !proxy.IsShowOrShowInProgress()), 120);
            foreach (BasePopup popup in UnityEngine.Object.FindObjectsOfType<BasePopup>())
            {
                if (popup.popupType != PopupManager.EPopupType.BLOCK_CURTAIN && popup.IsShowOrShowInProgress())
                {
                    popup.Hide(0f);
                }
            }
            EngineLoop.RunFrame();
        }

        /// <summary>Runs frames until mainScene's castle is loaded and the scene change has ended.</summary>
        public void RunUntilLoaded()
        {
            Game.RunUntil(Start.StartHost.IsCastleLoaded);
        }

        /// <summary>A layout button (or any object below the layout) by its object name, e.g. "buttonShop".</summary>
        public GameObject Find(string name)
        {
            return Layout.GetChildByName(name);
        }

        /// <summary>
        /// Clicks a button as the input does (its GUIWidgetInput), once its control has faded in (as a player
        /// waits for it), then runs a frame.
        /// </summary>
        public void Click(GameObject button)
        {
            BaseControl control = button.GetComponent<BaseControl>();
            if (control != null)
            {
                EngineLoop.RunUntil(() => control.IsEnabled() && control.GetVisibilityState() == BaseControl.VisibilityState.SHOW, 60);
            }
            button.GetComponent<GUIWidgetInput>().OnClick();
            EngineLoop.RunFrame();
        }

        public void Click(string layoutButtonName)
        {
            Click(Find(layoutButtonName));
        }

        /// <summary>The castle's first room object of this type.</summary>
        public GameObject Room(DataManager.CastleDataManager.CastleData.RoomType type)
        {
            return Castle.Rooms.Find(room => room != null && room.GetComponent<BaseRoom>().RoomType == type);
        }

        /// <summary>The popup of this type once shown (the proxy's window), else fails.</summary>
        public T ShownPopup<T>(PopupManager.EPopupType type) where T : BasePopup
        {
            Game.RunUntil(() => Singleton.GuiManager.Popups.GetPopup(type) is T popup && popup.IsShowOrShowInProgress(), 120);
            return (T)Singleton.GuiManager.Popups.GetPopup(type);
        }

        /// <summary>Clicks a popup button as its input does (the popup's OnWindowButtonClick hears it).</summary>
        public void ClickPopupButton(BasePopup popup, string buttonName)
        {
            GameObject button = Array.Find(popup.myButtons, b => b != null && b.name == buttonName);
            Assert.True(button != null, "no button " + buttonName + " on " + popup.name);
            Click(button);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            if (_ownsGame)
            {
                Game.Dispose();
            }
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || condition.StartsWith("ChangeSprite: no sprite") || condition.StartsWith("SetSprite - sprite"))
            {
                Exceptions.Add(condition + " " + (stackTrace ?? string.Empty).Split('\n')[0].Trim());
            }
        }
    }
}
