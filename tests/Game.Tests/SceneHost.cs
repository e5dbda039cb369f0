using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>
    /// The host's part of the engine scenes the map, PvP and replay jobs open (mapScene, scoutScene,
    /// battleScene, replayScene): they load empty here, so the objects the game finds there by name or
    /// type are made when the scene loads. Starts from a booted game in mainScene (MainSceneHost).
    /// </summary>
    public sealed class SceneHost : IDisposable
    {
        public MainSceneHost Main { get; }

        public BootedGame Game { get { return Main.Game; } }

        public SceneHost()
        {
            Main = new MainSceneHost();
            // The rank popup mainScene opens on entering may come a few frames after the scene loaded.
            EngineLoop.RunFrames(10);
            Main.CloseShownPopups();
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public void Dispose()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Main.Dispose();
        }

        /// <summary>Runs frames until the game has changed to the scene and ended loading it.</summary>
        public void RunUntilLoaded(ScenesManager.ESceneType scene)
        {
            Game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == scene && !Singleton.ScenesManager.IsLoadInProgress());
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            switch (scene.name)
            {
                case "mapScene":
                    Cameras(scene, "mapSceneCameraOperator", typeof(MapCameraOperator));
                    Map(scene);
                    MapLayout(scene);
                    break;
                case "scoutScene":
                    Cameras(scene, "mainMenuSceneCameraOperator", typeof(MainMenuCameraOperator));
                    CastleFrame(scene);
                    break;
                case "replayScene":
                    Cameras(scene, "mainMenuSceneCameraOperator", typeof(MainMenuCameraOperator));
                    CastleFrame(scene);
                    ReplayLayout(scene);
                    break;
                case "battleScene":
                    Cameras(scene, "battleSceneCameraOperator", typeof(BattleCameraOperator));
                    CastleFrame(scene);
                    Catapult(scene);
                    break;
            }
        }

        /// <summary>The game camera (the main camera), the GUI camera and the scene's camera operator.</summary>
        private static void Cameras(Scene scene, string operatorName, Type operatorType)
        {
            GameObject gameCamera = Root(scene, "_GameCamera", typeof(Camera), typeof(BaseCamera));
            gameCamera.tag = "MainCamera";
            gameCamera.GetComponent<Camera>().orthographic = true;
            gameCamera.GetComponent<Camera>().orthographicSize = 15.36f;
            GameObject guiCamera = Root(scene, "_GUICamera", typeof(Camera), typeof(BaseCamera));
            guiCamera.GetComponent<Camera>().orthographic = true;
            guiCamera.GetComponent<Camera>().orthographicSize = 15.36f;
            Root(scene, operatorName, operatorType);
        }

        /// <summary>Number of slots (0 = the player's own castle) and clouds on the hosted map.</summary>
        public const int MapSize = 6;

        /// <summary>
        /// The map: MapManager with its slots (slot index = location id) and clouds (cloud index = cloud id), and
        /// the CloudContainer that sets the clouds up when the scene loads. Built inactive and woken together.
        /// </summary>
        private static void Map(Scene scene)
        {
            GameObject map = new GameObject("map");
            map.SetActive(false);
            SceneManager.MoveGameObjectToScene(map, scene);
            map.AddComponent<MapManager>().alignedControls = new GameObject[0];
            MapCloud[] clouds = new MapCloud[MapSize];
            for (int i = 0; i < MapSize; i++)
            {
                GameObject slotObject = Child(map, "mapSlot" + i, typeof(GUIWidgetInput));
                MapSlot slot = slotObject.AddComponent<MapSlot>();
                slot.alignedControls = new GameObject[0];
                slot.iSlotID = i;
                slot.slotIco = Child(slotObject, "slotIco", typeof(MeshRenderer), typeof(tk2dSprite), typeof(DropBehaviour));
                slot.slotNameControl = Child(slotObject, "slotNameControl", typeof(BaseGraphicControl));
                slot.slotLabel = Child(slotObject, "slotLabel", typeof(TextMesh), typeof(MeshRenderer), typeof(TextFieldExtension), typeof(BaseGraphicControl));
                slot.slotLabelBackground = Child(slotObject, "slotLabelBackground", typeof(MeshRenderer), typeof(tk2dSlicedSprite));
                slot.slotPagon = Child(slotObject, "slotPagon", typeof(PagonControl));

                GameObject cloudObject = Child(map, "cloud" + i, typeof(GUIWidgetInput));
                MapCloud cloud = cloudObject.AddComponent<MapCloud>();
                cloud.alignedControls = new GameObject[0];
                cloud.iCloudID = i;
                cloud.cloudLabel = Child(cloudObject, "cloudLabel", typeof(TextMesh), typeof(MeshRenderer), typeof(TextFieldExtension), typeof(BaseGraphicControl));
                Child(cloudObject, "cloudSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseGraphicControl));
                clouds[i] = cloud;
            }
            GameObject cloudsOnMap = Child(map, "CloudsOnMap");
            cloudsOnMap.AddComponent<CloudContainer>().clouds = clouds;
            cloudsOnMap.GetComponent<CloudContainer>().alignedControls = new GameObject[0];
            map.SetActive(true);
        }

        /// <summary>The castle the rooms are loaded into and the cache of destroyed pieces.</summary>
        private static void CastleFrame(Scene scene)
        {
            Root(scene, "castle", typeof(Castle), typeof(CastleHelper));
            Root(scene, "DestroyCache", typeof(DestroyCache));
        }

        /// <summary>
        /// The map screen's layout: player banner, trophies, resource buttons (gems as radialButtonGems), the random
        /// attack button with its price, and the buttons that leave the map.
        /// </summary>
        private static void MapLayout(Scene scene)
        {
            GameObject root = new GameObject("MapSceneLayout");
            root.SetActive(false);
            SceneManager.MoveGameObjectToScene(root, scene);
            MapSceneLayout layout = root.AddComponent<MapSceneLayout>();
            layout.alignedControls = new GameObject[0];
            layout.ProfileButton = Button(root, "buttonProfile");
            Label(layout.ProfileButton, "playerNameLabel");
            Label(layout.ProfileButton, "playerTitleLabel");
            layout.TrophiesButton = Button(root, "buttonTrophies");
            Label(layout.TrophiesButton, "trophiesAmountLabel");
            Pagon(root, "PlayerPagon");
            layout.PlayerPagon = root.transform.Find("PlayerPagon").gameObject;
            layout.GoldButton = Resource(root, "radialButtonGold").gameObject;
            layout.ManaButton = Resource(root, "radialButtonMana").gameObject;
            layout.RubyButton = Resource(root, "radialButtonGems").gameObject;
            layout.NotificationButton = Button(root, "buttonNotification");
            layout.MyCastleButton = Button(root, "buttonMyCastle");
            layout.AchievementsButton = Button(root, "buttonAchievements");
            layout.LeagueButton = Button(root, "buttonLeague");
            GameObject battle = Button(root, "buttonBattle");
            layout.RandomButtonPriceControl = Child(battle, "RandomButtonPriceControl", typeof(PriceControl));
            layout.RandomButtonPriceControl.GetComponent<PriceControl>().alignedControls = new GameObject[0];
            layout.RandomButtonPriceControl.GetComponent<PriceControl>().priceLabel = Label(layout.RandomButtonPriceControl, "priceLabel");
            layout.RandomButtonPriceControl.GetComponent<PriceControl>().priceIco = Sprite(layout.RandomButtonPriceControl, "priceIco");
            layout.ProjectileButtonsContainer = Child(root, "ProjectileButtonsContainer", typeof(BaseControlContainer));
            layout.ProjectileButtonsContainer.GetComponent<BaseControlContainer>().alignedControls = new GameObject[0];
            layout.ProjectilesLayoutDesc = Child(layout.ProjectileButtonsContainer, "ProjectilesLayoutDesc", typeof(ProjectileControlLayoutDesc));
            layout.ProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().controlsCount = 5;
            layout.ProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().projectilesControlType = ProjectileControl.ProjectileControlMode.MAP_AND_SCOUT;
            Label(root, "availableAmmoLabel");
            layout.myButtons = new[] { layout.ProfileButton, layout.TrophiesButton, layout.RubyButton, layout.NotificationButton, layout.MyCastleButton, layout.AchievementsButton, layout.LeagueButton, battle };
            root.SetActive(true);
        }

        /// <summary>
        /// The replay screen's layout: enemy banner, loot counters, damage and timer labels, stars and the play,
        /// pause, restart and quit buttons.
        /// </summary>
        private static void ReplayLayout(Scene scene)
        {
            GameObject root = new GameObject("ReplaySceneLayout");
            root.SetActive(false);
            SceneManager.MoveGameObjectToScene(root, scene);
            ReplaySceneLayout layout = root.AddComponent<ReplaySceneLayout>();
            layout.alignedControls = new GameObject[0];
            layout.FlyingResourcePrefabRef = Resources.Load("Prefabs/GUI/Controls/FlyingResourceControl") as GameObject;
            layout.DamageResult = Label(root, "DamageResult").GetComponent<TextFieldExtension>();
            layout.ReplayTimer = Label(root, "ReplayTimer").GetComponent<TextFieldExtension>();
            layout.PlayerGold = Resource(root, "PlayerGold");
            layout.PlayerMana = Resource(root, "PlayerMana");
            layout.EnemyGold = Resource(root, "EnemyGold");
            layout.EnemyMana = Resource(root, "EnemyMana");
            layout.EnemyBanner = Child(root, "EnemyBanner", typeof(BaseControlContainer));
            layout.EnemyBanner.GetComponent<BaseControlContainer>().alignedControls = new GameObject[0];
            Label(layout.EnemyBanner, "enemyName");
            Label(layout.EnemyBanner, "enemyTitle");
            Pagon(layout.EnemyBanner, "enemyPagon");
            layout.StarsContainer = Child(root, "StarsContainer", typeof(BaseControlContainer));
            layout.StarsContainer.GetComponent<BaseControlContainer>().alignedControls = new GameObject[0];
            for (int i = 1; i <= 3; i++)
            {
                Sprite(layout.StarsContainer, "Star_" + i);
            }
            layout.FlyingStarControl = Child(root, "FlyingStarControl", typeof(FlyingStarControl));
            layout.FlyingStarControl.GetComponent<FlyingStarControl>().traceStar = Sprite(layout.FlyingStarControl, "traceStar");
            layout.FlyingStarControl.GetComponent<FlyingStarControl>().traceStar.AddComponent<PulseBehaviour>();
            layout.PlayButtonLabel = Label(root, "PlayButtonLabel");
            layout.PlayButtonIco = Sprite(root, "PlayButtonIco");
            layout.QuitButtonIco = Sprite(root, "QuitButtonIco");
            layout.buttonPlay = Button(root, "buttonPlay");
            layout.buttonPause = Button(root, "buttonPause");
            layout.buttonRestart = Button(root, "buttonRestart");
            layout.myButtons = new[] { layout.buttonPlay, layout.buttonPause, layout.buttonRestart, Button(root, "buttonQuit") };
            root.SetActive(true);
        }

        private static GameObject Label(GameObject parent, string name)
        {
            return Child(parent, name, typeof(TextMesh), typeof(MeshRenderer), typeof(TextFieldExtension), typeof(BaseGraphicControl));
        }

        private static GameObject Sprite(GameObject parent, string name)
        {
            return Child(parent, name, typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseGraphicControl));
        }

        private static GameObject Button(GameObject parent, string name)
        {
            GameObject button = Child(parent, name, typeof(GUIWidgetInput), typeof(BaseButton));
            button.GetComponent<BaseButton>().alignedControls = new GameObject[0];
            return button;
        }

        private static ResourceControl Resource(GameObject parent, string name)
        {
            ResourceControl resource = Child(parent, name, typeof(ResourceControl), typeof(BaseControlContainer)).GetComponent<ResourceControl>();
            resource.GetComponent<BaseControlContainer>().alignedControls = new GameObject[0];
            Sprite(resource.gameObject, "resourceIco");
            resource.CurrentAmountLabel = Label(resource.gameObject, "CurrentAmountLabel").GetComponent<TextFieldExtension>();
            return resource;
        }

        private static void Pagon(GameObject parent, string name)
        {
            PagonControl pagon = Child(parent, name, typeof(PagonControl)).GetComponent<PagonControl>();
            pagon.alignedControls = new GameObject[0];
            pagon.pagonBackground = Sprite(pagon.gameObject, "pagonBackground");
            pagon.ico1 = Sprite(pagon.gameObject, "ico1");
            pagon.ico2 = Sprite(pagon.gameObject, "ico2");
            pagon.ico3 = Sprite(pagon.gameObject, "ico3");
            pagon.icoSlot1 = Child(pagon.gameObject, "icoSlot1");
            pagon.icoSlot2a = Child(pagon.gameObject, "icoSlot2a");
            pagon.icoSlot2b = Child(pagon.gameObject, "icoSlot2b");
            pagon.icoSlot3a = Child(pagon.gameObject, "icoSlot3a");
            pagon.icoSlot3b = Child(pagon.gameObject, "icoSlot3b");
            pagon.icoSlot3c = Child(pagon.gameObject, "icoSlot3c");
        }

        /// <summary>The player's catapult the defending rooms aim at (its launcher point stays hidden until aimed).</summary>
        private static void Catapult(Scene scene)
        {
            GameObject catapult = new GameObject("catapult");
            catapult.SetActive(false);
            SceneManager.MoveGameObjectToScene(catapult, scene);
            catapult.AddComponent<BaseCatapultHelper>().spriteCollections = new System.Collections.Generic.List<tk2dSpriteCollectionData>();
            BaseCatapultControl control = catapult.AddComponent<BaseCatapultControl>();
            control.TouchPoint = Child(catapult, "TouchPoint");
            control.Arm = Child(catapult, "Arm", typeof(GUIWidgetInput));
            control.ProjectileSpawnPosition = Child(control.Arm, "ProjectileSpawnPosition").transform;
            catapult.SetActive(true);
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

        internal static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            foreach (Type component in components)
            {
                child.AddComponent(component);
            }
            return child;
        }
    }
}
