using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The host's part for mainScene, an engine scene that loads empty here. After a boot (BootedGame), creates the
    /// objects the game finds in mainScene by name or type (MainSceneLayout with the buttons and labels it reads,
    /// castle, DestroyCache, particleContainer, _GameCamera, _GUICamera, mainMenuSceneCameraOperator, catapult,
    /// lootCart), again on every later load of mainScene, and runs frames until the castle is loaded from the
    /// profile and the scene change has ended. Room prefabs load from src/Resources/Prefabs/Castle/Rooms/Edit.
    /// Use: using (MainSceneHost main = new MainSceneHost()) { ... main.Game ... }, or new MainSceneHost(game) after a
    /// BootedGame of the test's own.
    /// </summary>
    public sealed class MainSceneHost : IDisposable
    {
        public BootedGame Game { get; }

        public MainSceneLayout Layout { get; private set; }

        public Castle Castle { get; private set; }

        /// <summary>Exceptions the game logged (thrown in its frames) since this host was made, with their top frame.</summary>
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
            SceneManager.sceneLoaded += OnSceneLoaded;
            // The boot ends as mainScene has loaded, before the game's own load handlers ran for it.
            Scene mainScene = SceneManager.GetSceneByName("mainScene");
            if (mainScene.IsValid() && GameObject.Find("MainSceneLayout") == null)
            {
                CreateObjects(mainScene);
            }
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
            Game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN
                && Singleton.CastleManager.IsFullyInitialized() && !Singleton.ScenesManager.IsLoadInProgress());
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
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Application.logMessageReceived -= OnLog;
            if (_ownsGame)
            {
                Game.Dispose();
            }
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception)
            {
                Exceptions.Add(condition + " " + (stackTrace ?? string.Empty).Split('\n')[0].Trim());
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "mainScene")
            {
                CreateObjects(scene);
            }
        }

        private void CreateObjects(Scene scene)
        {
            GameObject gameCamera = Camera(scene, "_GameCamera", "MainCamera", 10f);
            GameObject guiCamera = Camera(scene, "_GUICamera", "Untagged", 384f);
            Root(scene, "mainMenuSceneCameraOperator", typeof(MainMenuCameraOperator));
            Root(scene, "DestroyCache", typeof(DestroyCache));
            Root(scene, "particleContainer", typeof(ParticleContainer)).GetComponent<ParticleContainer>().particles = new GameObject[0];
            Root(scene, "catapult", typeof(BaseCatapultHelper)).GetComponent<BaseCatapultHelper>().spriteCollections = new System.Collections.Generic.List<tk2dSpriteCollectionData>();
            Castle = Root(scene, "castle", typeof(Castle), typeof(CastleHelper)).GetComponent<Castle>();
            CreateLootCart(scene);
            Layout = CreateLayout(scene);
        }

        /// <summary>
        /// The loot cart with the parts LootCartBehavior reads: its travel curve, the resources on it, the anchor
        /// and the prefab of the collect notification.
        /// </summary>
        private static void CreateLootCart(Scene scene)
        {
            GameObject go = new GameObject("lootCart");
            go.SetActive(false);
            SceneManager.MoveGameObjectToScene(go, scene);
            LootCartBehavior cart = go.AddComponent<LootCartBehavior>();
            cart.locationLootCart = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            cart.v3OutsideLocalPoint = new Vector3(-30f, 0f, 0f);
            cart.resources = Child(go, "resources", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseGraphicControl));
            cart.notificationAnchor = Child(go, "notificationAnchor");
            cart.notificationPrefab = (GameObject)Resources.Load("Prefabs/Castle/Parts/LootCartNotification");
            go.SetActive(true);
        }

        private static GameObject Camera(Scene scene, string name, string tag, float orthographicSize)
        {
            GameObject go = Root(scene, name, typeof(Camera), typeof(BaseCamera));
            go.tag = tag;
            go.GetComponent<Camera>().orthographic = true;
            go.GetComponent<Camera>().orthographicSize = orthographicSize;
            go.transform.position = new Vector3(20f, 12f, -10f);
            return go;
        }

        private static GameObject Root(Scene scene, string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            SceneManager.MoveGameObjectToScene(go, scene);
            foreach (Type component in components)
            {
                go.AddComponent(component);
            }
            return go;
        }

        /// <summary>
        /// MainSceneLayout: the room options bar with its buttons, the new room accept/reject buttons, the
        /// HUD buttons and labels RefreshLayout reads, the room info label and the move arrows.
        /// </summary>
        private static MainSceneLayout CreateLayout(Scene scene)
        {
            GameObject root = new GameObject("MainSceneLayout");
            root.SetActive(false);
            SceneManager.MoveGameObjectToScene(root, scene);
            MainSceneLayout layout = root.AddComponent<MainSceneLayout>();
            layout.alignedControls = new GameObject[0];

            GameObject bar = Control(root, "SelectedRoomOptionsBar", typeof(BaseControlContainer));
            layout.SelectedRoomOptionsBar = bar;
            layout.InfoButton = Button(bar, "buttonInfo");
            layout.CancelButton = Button(bar, "buttonCancel");
            layout.UpgradeButton = Button(bar, "buttonUpgrade");
            GameObject upgradeContainer = Control(layout.UpgradeButton, "ButtonContainer", typeof(BaseControlContainer));
            Label(upgradeContainer, "buttonTextLabel");
            Control(upgradeContainer, "buttonResourcesSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer));
            layout.OptionsButton = Button(bar, "buttonOptions");
            Label(layout.OptionsButton, "buttonTextLabel");
            Control(layout.OptionsButton, "buttonIconSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer));
            layout.PremiumButton = CreatePremiumButton(bar);
            layout.CollectButton = Button(bar, "buttonCollect");
            Control(layout.CollectButton, "buttonIconSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer));
            layout.DestroyButton = Button(bar, "buttonDestroy");
            layout.FlipButton = Button(bar, "buttonFlip");
            layout.LootCartCollectButton = Button(bar, "buttonLootCartCollect");

            layout.ProfileButton = Button(root, "buttonProfile");
            Label(layout.ProfileButton, "playerNameLabel");
            Label(layout.ProfileButton, "playerTitleLabel");
            layout.PlayerPagon = CreatePagon(root);
            layout.BuildersCountLabel = Label(root, "BuildersCountLabel");
            layout.BuildersCountLabel.AddComponent<PulseColorBehaviour>();
            layout.TrophiesCountLabel = Label(root, "TrophiesCountLabel");
            layout.GoldButton = ResourceButton(root, "radialButtonGold");
            layout.ManaButton = ResourceButton(root, "radialButtonMana");
            layout.RubyButton = ResourceButton(root, "radialButtonGems");

            layout.RoomAnchor = Child(root, "RoomAnchor");
            layout.AcceptButton = Button(root, "buttonAccept");
            layout.RejectButton = Button(root, "buttonReject");
            layout.InfoLabel = CreateInfoLabel(root);

            layout.MapButton = Button(root, "buttonMap");
            layout.ShopButton = Button(root, "buttonShop");
            GameObject badge = Control(layout.ShopButton, "NotificationBadgeControl", typeof(NotificationBadgeControl));
            badge.GetComponent<NotificationBadgeControl>().BadgeLabel = Label(badge, "BadgeLabel");
            layout.BuildersButton = Button(root, "buttonBuilders");
            Button(root, "buttonAddBuilders");
            layout.TrophiesButton = Button(root, "buttonTrophies");
            layout.NotificationButton = Button(root, "buttonNotification");
            layout.SettingsButton = Button(root, "buttonSettings");
            layout.AchievementsButton = Button(root, "buttonAchievements");
            layout.LeagueButton = Button(root, "buttonLeague");

            layout.FlyingResourceControlPrefab = (GameObject)Resources.Load("Prefabs/GUI/Controls/FlyingResourceControl");

            layout.MoveArrowsContainer = Control(root, "MoveArrowsContainer", typeof(BaseControlContainer));
            foreach (string arrow in new[] { "roomArrowUp", "roomArrowDown", "roomArrowRight", "roomArrowLeft" })
            {
                Button(layout.MoveArrowsContainer, arrow);
            }

            layout.myButtons = Array.ConvertAll(root.GetComponentsInChildren<BaseButton>(true), b => b.gameObject);
            root.SetActive(true);
            return layout;
        }

        private static GameObject CreatePremiumButton(GameObject parent)
        {
            GameObject go = Child(parent, "buttonPremium");
            go.SetActive(false);
            PremiumButton premium = go.AddComponent<PremiumButton>();
            go.AddComponent<GUIWidgetInput>();
            premium.alignedControls = new GameObject[0];
            premium.ButtonLabel = Label(go, "premiumButtonLabel").GetComponent<TextFieldExtension>();
            premium.PriceContainer = Control(go, "PriceContainer", typeof(BaseControlContainer));
            Label(premium.PriceContainer, "premiumButtonTextLabel");
            Control(premium.PriceContainer, "premiumButtonResourcesSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer));
            go.SetActive(true);
            return go;
        }

        private static GameObject CreatePagon(GameObject parent)
        {
            GameObject go = Control(parent, "PlayerPagon", typeof(PagonControl));
            PagonControl pagon = go.GetComponent<PagonControl>();
            pagon.pagonBackground = Control(go, "pagonBackground", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer));
            pagon.ico1 = Control(go, "ico1", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer));
            pagon.ico2 = Control(go, "ico2", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer));
            pagon.ico3 = Control(go, "ico3", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer));
            foreach (string slot in new[] { "icoSlot1", "icoSlot2a", "icoSlot2b", "icoSlot3a", "icoSlot3b", "icoSlot3c" })
            {
                typeof(PagonControl).GetField(slot).SetValue(pagon, Child(go, slot));
            }
            return go;
        }

        private static GameObject CreateInfoLabel(GameObject parent)
        {
            GameObject go = Control(parent, "InfoLabel", typeof(MainSceneRoomInfoLabel));
            MainSceneRoomInfoLabel info = go.GetComponent<MainSceneRoomInfoLabel>();
            info.roomName = Label(go, "roomName").GetComponent<TextFieldExtension>();
            info.roomLevel = Label(go, "roomLevel").GetComponent<TextFieldExtension>();
            info.textBacground = Child(go, "textBacground", typeof(MeshRenderer), typeof(tk2dSlicedSprite)).GetComponent<tk2dSlicedSprite>();
            return go;
        }

        private static GameObject ResourceButton(GameObject parent, string name)
        {
            GameObject go = Button(parent, name);
            ResourceControl resource = go.AddComponent<ResourceControl>();
            resource.CurrentAmountLabel = Label(go, "CurrentAmountLabel").GetComponent<TextFieldExtension>();
            resource.MaxAmountLabel = Label(go, "MaxAmountLabel").GetComponent<TextFieldExtension>();
            resource.CurrentFillRateSprite = Child(go, "CurrentFillRateSprite", typeof(MeshRenderer), typeof(tk2dTiledSprite));
            resource.ResourceIconSprite = Child(go, "resourceIco", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseGraphicControl), typeof(ShakeBehaviour), typeof(PulseBehaviour));
            return go;
        }

        private static GameObject Button(GameObject parent, string name)
        {
            GameObject go = Control(parent, name, typeof(BaseButton), typeof(GUIWidgetInput));
            return go;
        }

        /// <summary>A control (its BaseControlContainer gets alignedControls) below parent.</summary>
        private static GameObject Control(GameObject parent, string name, params Type[] components)
        {
            GameObject go = Child(parent, name);
            go.SetActive(false);
            foreach (Type component in components)
            {
                Component added = go.AddComponent(component);
                if (added is BaseControlContainer container)
                {
                    container.alignedControls = new GameObject[0];
                }
            }
            go.SetActive(true);
            return go;
        }

        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            foreach (Type component in components)
            {
                child.AddComponent(component);
            }
            return child;
        }

        /// <summary>A text label: TextMesh with the game's TextFieldExtension and its BaseGraphicControl.</summary>
        private static GameObject Label(GameObject parent, string name)
        {
            return Control(parent, name, typeof(TextMesh), typeof(MeshRenderer), typeof(TextFieldExtension), typeof(BaseGraphicControl));
        }
    }
}
