// The start's host part, usable by the start program and by tests: the game server stand-in in-process,
// the setting that points the game at it, the first scene's objects (applicationStart), and on every scene load
// the objects that engine scene holds (ShareScene here; mainScene, mapScene and the castle scenes in their own
// files); it runs the engine stand-in's frames until the game asks for mainScene and has loaded the castle.
using System;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Start.SceneParts;

namespace Start
{
    /// <summary>
    /// Does what the Unity host does for the game's first scenes and no more.
    /// </summary>
    public class StartHost
    {
        /// <summary>
        /// The scene the engine opens first (ScenesManager checks it by this name).
        /// </summary>
        public const string FirstSceneName = "applicationStart";

        public StandInServer Server { get; private set; }

        public ApplicationStart ApplicationStart { get; private set; }

        /// <summary>
        /// "mainScene" (or "whatsNewScene") once the game has asked for it and the engine loaded it; else null.
        /// </summary>
        public string RequestedScene { get; private set; }

        /// <summary>
        /// Written to for each step the host takes (the start program prints it).
        /// </summary>
        public event Action<string> OnStep = delegate { };

        /// <summary>
        /// Starts the game server stand-in on 127.0.0.1 (port 0: a free port) and returns its base URL.
        /// </summary>
        public string StartServer(int port = 0)
        {
            Server = new StandInServer();
            Server.Start(port);
            return Server.BaseUrl;
        }

        /// <summary>
        /// Sets the game's hostname setting (environment variable GAME_SERVER_HOSTNAME) to the server stand-in.
        /// </summary>
        public void PointGameAtServer()
        {
            Environment.SetEnvironmentVariable(ServerSetup.HostnameSettingName, Server.BaseUrl);
            OnStep(ServerSetup.HostnameSettingName + "=" + Server.BaseUrl);
        }

        /// <summary>
        /// Resets the engine stand-in to an empty first scene and watches scene loads: each scene gets its
        /// objects, mainScene / whatsNewScene is recorded as RequestedScene.
        /// </summary>
        public void ResetEngine()
        {
            RequestedScene = null;
            EngineLoop.Reset(FirstSceneName);
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// The first scene: ApplicationStart with its three inspector references (the LoadingSceneLayout in
        /// the scene, the Singleton prefab, the CallStateBridge prefab). Objects are built inactive and wired
        /// before they wake, as a loaded scene is. Made in the active scene at the first start, and in the
        /// applicationStart scene the game loads again (an application reset).
        /// </summary>
        public ApplicationStart CreateApplicationStartScene()
        {
            return CreateApplicationStartScene(SceneManager.GetActiveScene());
        }

        private ApplicationStart CreateApplicationStartScene(Scene scene)
        {
            LoadingSceneLayout loadingLayout = CreateLoadingSceneLayout();
            SceneManager.MoveGameObjectToScene(loadingLayout.gameObject, scene);

            GameObject startObject = new GameObject("ApplicationStart");
            startObject.SetActive(false);
            ApplicationStart = startObject.AddComponent<ApplicationStart>();
            ApplicationStart.loadingLayoutRef = loadingLayout;
            ApplicationStart.SingletonGORef = EngineLoop.CreatePrefab("Singleton", typeof(Singleton));
            ApplicationStart.CallStateBridgeGORef = EngineLoop.CreatePrefab("CallStateBridge", typeof(CallStateBridge));
            SceneManager.MoveGameObjectToScene(startObject, scene);

            loadingLayout.gameObject.SetActive(true);
            startObject.SetActive(true);
            OnStep("scene " + FirstSceneName + ": ApplicationStart, LoadingSceneLayout, Singleton and CallStateBridge prefabs");
            return ApplicationStart;
        }

        /// <summary>
        /// ShareScene is an engine scene that loads empty here; the host adds what it holds: the PopupManager
        /// (with its background mask, its static BlockCurtain, MessagePopup and CantorPopup, the achievement's
        /// AchievementAccomplishedControl, and the MessageManager) and the SharedSceneContainer (with its
        /// MaterialContainer) the game finds by name.
        /// </summary>
        public void CreateShareSceneObjects(Scene scene)
        {
            GameObject popups = new GameObject("PopupManager");
            popups.SetActive(false);
            PopupManager popupManager = popups.AddComponent<PopupManager>();
            popupManager.alignedControls = new GameObject[0];
            popupManager.backgroundMask = Child(popups, "backgroundMask", typeof(MeshRenderer), typeof(tk2dSlicedSprite), typeof(BaseGraphicControl));

            // The static popup every popup lookup starts from.
            GameObject blockCurtainObject = Child(popups, "BlockCurtain");
            BlockCurtain blockCurtain = blockCurtainObject.AddComponent<BlockCurtain>();
            blockCurtain.popupType = PopupManager.EPopupType.BLOCK_CURTAIN;
            blockCurtain.myButtons = new GameObject[0];
            blockCurtain.alignedControls = new GameObject[0];
            blockCurtain.infoLabel = Label(blockCurtainObject, "infoLabel", string.Empty);
            blockCurtain.RotateCircle = Child(blockCurtainObject, "RotateCircle", typeof(MeshRenderer), typeof(tk2dSprite), typeof(RotateBehaviour));
            // Showing any popup reads its base controls (the close button, the window background).
            blockCurtain.popupBaseControls = Child(blockCurtainObject, "popupBaseControls", typeof(PopupBaseControl));
            blockCurtain.popupBaseControls.GetComponent<PopupBaseControl>().alignedControls = new GameObject[0];
            // The message and exchange popups are static too: callers subscribe to their answer, or ask whether
            // they are up, right as they show them.
            UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Popups/MessagePopup"), popups.transform).name = "MessagePopup";
            UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Popups/CantorPopup"), popups.transform).name = "CantorPopup";
            // The control shown when an achievement is reached registers itself with AppAchievementManager.
            UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GUI/Controls/AchievementAccomplishedControl"), popups.transform).name = "AchievementAccomplishedControl";
            // The short coloured messages (ShortCalls.ShowSimpleMessageText) stack under the message manager.
            GameObject messages = Child(popups, "MessageManager", typeof(MessageManager));
            messages.AddComponent<BaseControlContainer>().alignedControls = new GameObject[0];
            messages.GetComponent<MessageManager>().MessagePrefab = (GameObject)Resources.Load("Prefabs/GUI/Controls/MessageText");
            SceneManager.MoveGameObjectToScene(popups, scene);

            GameObject container = new GameObject("SharedSceneContainer");
            container.SetActive(false);
            // No greyscale atlas materials: there is no art here.
            container.AddComponent<SharedSceneContainer>().materialContainer = container.AddComponent<MaterialContainer>();
            SceneManager.MoveGameObjectToScene(container, scene);

            popups.SetActive(true);
            container.SetActive(true);
            CreateTutorialManager(scene);
            OnStep("scene ShareScene: PopupManager (background mask, BlockCurtain), SharedSceneContainer and TutorialManager");
        }

        /// <summary>
        /// The TutorialManager lives in ShareScene, the scene that stays loaded: it follows the main, map and battle
        /// scene loads and resets itself when applicationStart loads. Its mask button, dialog boxes, arrow, hand,
        /// plan nodes and bottom anchor, and the prefabs of the scripted siege.
        /// </summary>
        private static void CreateTutorialManager(Scene scene)
        {
            GameObject root = new GameObject("TutorialManager");
            root.SetActive(false);
            SceneManager.MoveGameObjectToScene(root, scene);
            TutorialManager tutorial = root.AddComponent<TutorialManager>();
            tutorial.alignedControls = new GameObject[0];
            // The dialog characters' portraits and the hand's open and pressed icons.
            tk2dSpriteCollectionData sprites = GuiSprites(scene, "magik", "boss", "babeczka", "budowlaniec", "blacksmith", "TentLady", "hand01", "hand02");
            tutorial.maskButton = Control(root, "maskButton", typeof(MeshRenderer), typeof(tk2dSlicedSprite), typeof(GUIWidgetInput), typeof(BaseButton));
            tutorial.dialogBox = DialogBox(root, "dialogBox", sprites);
            tutorial.enemyDialogBox = DialogBox(root, "enemyDialogBox", sprites);
            tutorial.arrowIco = Control(root, "arrowIco", typeof(UIScaler), typeof(TutorialArrowControl));
            // The arrow keeps its size over the zoom range while its scaler is on.
            tutorial.arrowIco.GetComponent<UIScaler>().scaleMultiplierCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            TutorialArrowControl arrow = tutorial.arrowIco.GetComponent<TutorialArrowControl>();
            arrow.ArrowLabel = Label(tutorial.arrowIco, "ArrowLabel");
            arrow.ArrowLabel.AddComponent<ComponentRenderPriorityOffset>();
            arrow.ArrowIcon = Sprite(tutorial.arrowIco, "ArrowIcon", typeof(PointingBehaviour));
            tutorial.handControl = Child(root, "handControl");
            TutorialHandControl hand = tutorial.handControl.AddComponent<TutorialHandControl>();
            hand.HandIcon = Sprite(tutorial.handControl, "HandIcon", sprites, "hand01");
            hand.StartPos = Child(tutorial.handControl, "StartPos").transform;
            hand.EndPos = Child(tutorial.handControl, "EndPos").transform;
            tutorial.firstPlanNode = Child(root, "firstPlanNode");
            tutorial.secondPlanNode = Child(root, "secondPlanNode");
            tutorial.bottomAnchor = Child(root, "bottomAnchor");
            // The scripted siege's enemy catapult and the shots the enemy and the crossbow room fire in it.
            tutorial.EnemyCatapultPrefab = (GameObject)Resources.Load("Prefabs/Castle/Parts/TutorialEnemyCatapult");
            tutorial.TutoriaEnemyFastProjectilePrefab = (GameObject)Resources.Load("Prefabs/Castle/Projectiles/TutorialEnemyProjectile");
            tutorial.TutorialCrossbowBoltPrefab = (GameObject)Resources.Load("Prefabs/Castle/Projectiles/TutorialCrossbowBolt");
            root.SetActive(true);
        }

        private static GameObject DialogBox(GameObject parent, string name, tk2dSpriteCollectionData sprites)
        {
            GameObject box = Control(parent, name, typeof(TutorialDialogBox));
            TutorialDialogBox dialog = box.GetComponent<TutorialDialogBox>();
            dialog.dialogLabel = Label(box, "dialogLabel");
            dialog.dialogCharacter = Sprite(box, "dialogCharacter", sprites, "magik");
            return box;
        }

        /// <summary>
        /// Runs frames until the game has asked for mainScene (true) or maxFrames ran out (false).
        /// </summary>
        public bool RunUntilMainSceneRequested(int maxFrames)
        {
            return EngineLoop.RunUntil(() => { ReportProgress(); return RequestedScene != null; }, maxFrames);
        }

        /// <summary>True once mainScene's castle is loaded from the profile and the scene change has ended.</summary>
        public static bool IsCastleLoaded()
        {
            return Singleton.IsValid && Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN
                && Singleton.CastleManager.IsFullyInitialized() && !Singleton.ScenesManager.IsLoadInProgress();
        }

        /// <summary>Runs frames until mainScene's castle is loaded (true) or maxFrames ran out (false).</summary>
        public bool RunUntilCastleLoaded(int maxFrames)
        {
            return EngineLoop.RunUntil(IsCastleLoaded, maxFrames);
        }

        /// <summary>
        /// Reports what the player sees in mainScene: each room of the castle with its type and level, and the gold,
        /// mana, gems and builders the HUD shows.
        /// </summary>
        public void ReportCastle()
        {
            foreach (GameObject room in Singleton.CastleManager.myCastle.Rooms)
            {
                BaseRoom baseRoom = room.GetComponent<BaseRoom>();
                DataManager.CastleDataManager.CastleData.RoomData data = Singleton.DataManager.CastleManager.Viewer.GetRoomByName(baseRoom.GetRoomName());
                OnStep("room " + baseRoom.GetRoomName() + ": " + baseRoom.RoomType + " level " + data.Level);
            }
            MainSceneLayout layout = UnityEngine.Object.FindObjectOfType<MainSceneLayout>();
            OnStep("gold " + Amount(layout.GoldButton) + ", mana " + Amount(layout.ManaButton) + ", gems " + Amount(layout.RubyButton)
                + ", builders free/all " + layout.BuildersCountLabel.GetComponent<TextFieldExtension>().realText);
        }

        private static string Amount(GameObject resourceButton)
        {
            ResourceControl resource = resourceButton.GetComponent<ResourceControl>();
            string max = resource.MaxAmountLabel.realText;
            return resource.CurrentAmountLabel.realText + (string.IsNullOrEmpty(max) ? string.Empty : " of " + max);
        }

        private int _reportedQuarter = -1;
        private bool _reportedBalconomy;
        private bool _reportedProfile;

        /// <summary>
        /// Reports, between frames, what the game shows and holds: the loading bar's fill by quarters, then
        /// the installed balconomy and profile.
        /// </summary>
        private void ReportProgress()
        {
            ProgressBarControl bar = ApplicationStart != null && ApplicationStart.loadingLayoutRef != null ? ApplicationStart.loadingLayoutRef.LoadingProgressControl : null;
            // The bar is drawn full until the game first sets it, a frame or two in.
            if (bar != null && bar.ControlSize.x > 0f && Time.frameCount > 1)
            {
                float fill = bar.ProgressSprite.GetComponent<tk2dSlicedSprite>().dimensions.x / (bar.ControlSize.x - 2f * bar.progressBarFrameThickness);
                int quarter = Mathf.Clamp((int)(fill * 4f + 0.001f), 0, 4);
                if (quarter != _reportedQuarter)
                {
                    _reportedQuarter = quarter;
                    OnStep("loading bar " + (quarter * 25) + "%");
                }
            }
            if (!Singleton.IsValid)
            {
                return;
            }
            DataManager.BalconomyDataManager.BalconomyData balconomy = Singleton.DataManager.BalconomyManager.Data;
            if (!_reportedBalconomy && balconomy != null)
            {
                _reportedBalconomy = true;
                OnStep("balconomy installed: \"" + balconomy.name + "\" version " + balconomy.version + ", " + balconomy.config.roomsDefinitions.Count + " rooms, " + balconomy.config.projectilesDefinitions.Count + " projectiles");
            }
            PlayerJSONProfile profile = Singleton.DataManager.ProfileManager.JSONData;
            if (!_reportedProfile && profile != null && profile.IsLogIn)
            {
                _reportedProfile = true;
                OnStep("profile installed: " + profile.username + " (" + profile.userId + "), " + profile.trophies + " trophies, " + profile.castle.roomsList.Count + " rooms");
            }
        }

        public void Stop()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            if (Server != null)
            {
                Server.Stop();
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            OnStep("scene loaded: " + scene.name + " (" + mode + ")");
            switch (scene.name)
            {
                case FirstSceneName:
                    CreateApplicationStartScene(scene);
                    break;
                case "ShareScene":
                    CreateShareSceneObjects(scene);
                    break;
                case "mainScene":
                    MainScene.Create(scene);
                    RequestedScene = scene.name;
                    break;
                case "whatsNewScene":
                    RequestedScene = scene.name;
                    break;
                case "mapScene":
                    MapScene.Create(scene);
                    break;
                case "scoutScene":
                    CastleScenes.CreateScout(scene);
                    break;
                case "battleScene":
                    CastleScenes.CreateBattle(scene);
                    break;
                case "replayScene":
                    CastleScenes.CreateReplay(scene);
                    break;
            }
        }

        /// <summary>
        /// The loading screen: the full-screen picture, the progress bar and the loading label (inactive until
        /// UpdateLoadingProgressBar adds it once the texts are loaded).
        /// </summary>
        private static LoadingSceneLayout CreateLoadingSceneLayout()
        {
            GameObject root = new GameObject("LoadingSceneLayout");
            root.SetActive(false);
            LoadingSceneLayout layout = root.AddComponent<LoadingSceneLayout>();
            layout.myButtons = new GameObject[0];
            layout.alignedControls = new GameObject[0];
            layout.loadingSprite = Child(root, "loadingSprite", typeof(MeshRenderer), typeof(tk2dSprite));
            layout.LoadingLabel = Label(root, "LoadingLabel", "LOADINGLABEL");
            layout.LoadingLabel.SetActive(false);

            GameObject bar = Child(root, "LoadingProgressBar");
            ProgressBarControl progress = bar.AddComponent<ProgressBarControl>();
            progress.alignedControls = new GameObject[0];
            progress.ControlSize = new Vector2(400f, 40f);
            progress.ProgressFrame = Child(bar, "ProgressFrame", typeof(MeshRenderer), typeof(tk2dSlicedSprite));
            progress.ProgressBackground = Child(bar, "ProgressBackground", typeof(MeshRenderer), typeof(tk2dSlicedSprite));
            progress.ProgressSprite = Child(bar, "ProgressSprite", typeof(MeshRenderer), typeof(tk2dSlicedSprite));
            progress.ProgressLabel = Label(bar, "ProgressLabel", string.Empty).GetComponent<TextFieldExtension>();
            layout.LoadingProgressControl = progress;
            return layout;
        }
    }
}
