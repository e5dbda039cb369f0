// The host's part for the engine scenes that show a castle other than the home one (scoutScene, battleScene,
// replayScene): they load empty here, so the objects the game finds there by name or type are made on every load.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Start.SceneParts;

namespace Start
{
    /// <summary>
    /// scoutScene's, battleScene's and replayScene's objects: cameras and camera operator, the castle the rooms are
    /// loaded into, the player's catapult in battle, and the replay layout.
    /// </summary>
    public static class CastleScenes
    {
        public static void CreateScout(Scene scene)
        {
            Cameras(scene, "mainMenuSceneCameraOperator", typeof(MainMenuCameraOperator));
            CastleFrame(scene);
            ScoutLayout(scene);
        }

        public static void CreateBattle(Scene scene)
        {
            Cameras(scene, "battleSceneCameraOperator", typeof(BattleCameraOperator));
            CastleFrame(scene);
            // The player's catapult the defending rooms aim at: the arm the finger pulls (a collider the input picks),
            // the pivot the pull is mirrored through (and the touch field's centre), the aim point below it, the
            // launcher point shown while aiming, the trajectory preview and the release force curve.
            MainScene.Catapult(scene, catapult =>
            {
                BaseCatapultControl control = catapult.AddComponent<BaseCatapultControl>();
                control.TouchPoint = Child(catapult, "TouchPoint");
                control.Arm = Child(catapult, "Arm", typeof(GUIWidgetInput), typeof(BoxCollider2D));
                control.Arm.GetComponent<GUIWidgetInput>().blockGestures = true;
                control.Arm.transform.localPosition = new Vector3(0f, 1f, 0f);
                control.ProjectileSpawnPosition = Child(control.Arm, "ProjectileSpawnPosition").transform;
                control.ProjectileSpawnPosition.localPosition = new Vector3(0f, 1f, 0f);
                control.PivotPosition = Child(catapult, "PivotPosition").transform;
                control.PivotPosition.localPosition = new Vector3(0f, 2f, 0f);
                control.TouchFieldPivot = control.PivotPosition;
                control.ShootingDirection = Child(control.PivotPosition.gameObject, "ShootingDirection").transform;
                control.Trajectory = Child(catapult, "Trajectory", typeof(BaseTrajectoryLineControl)).GetComponent<BaseTrajectoryLineControl>();
                control.Trajectory.NodeObjectRef = EngineLoop.CreatePrefab("TrajectoryNode", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseGraphicControl));
                control.ReleaseForceCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            });
            BattleLayout(scene);
        }

        public static void CreateReplay(Scene scene)
        {
            Cameras(scene, "mainMenuSceneCameraOperator", typeof(MainMenuCameraOperator));
            CastleFrame(scene);
            ReplayLayout(scene);
        }

        /// <summary>
        /// The game camera (the main camera), the GUI camera, the scene's camera operator and the particle container
        /// every scene holds (ParticleManager finds it by name).
        /// </summary>
        public static void Cameras(Scene scene, string operatorName, Type operatorType)
        {
            Camera(scene, "_GameCamera", "MainCamera", 15.36f);
            // The GUI camera draws the GUI layer only: the input picks world objects (the catapult's arm) through
            // the game camera.
            Camera(scene, "_GUICamera", "Untagged", 15.36f).GetComponent<Camera>().cullingMask = LayerMask.GetMask("GUI_MENU");
            Root(scene, operatorName, operatorType);
            Root(scene, "particleContainer", typeof(ParticleContainer)).GetComponent<ParticleContainer>().particles = new GameObject[0];
        }

        /// <summary>The castle the rooms are loaded into and the cache of destroyed pieces.</summary>
        private static void CastleFrame(Scene scene)
        {
            Root(scene, "castle", typeof(Castle), typeof(CastleHelper));
            Root(scene, "DestroyCache", typeof(DestroyCache));
        }

        /// <summary>
        /// The battle screen's layout: before the battle the start button (with the tutorial arrow on it), the
        /// countdown and the score points; in it the results (damage, time left, stars), the selected projectile
        /// (its button repeats the last shot), the return-to-catapult button; always the projectile buttons
        /// (ten, with empty slots), the loot counters, the enemy banner and the end battle button. The screen's
        /// corners bound the projectile indicators. The start button and the repeat carry the tutorial's TutorialControl.
        /// </summary>
        private static void BattleLayout(Scene scene)
        {
            GameObject root = new GameObject("BattleSceneLayout");
            root.SetActive(false);
            SceneManager.MoveGameObjectToScene(root, scene);
            BattleSceneLayout layout = root.AddComponent<BattleSceneLayout>();
            layout.alignedControls = new GameObject[0];
            // The end battle icon once a star is won and the loaded projectile's icon (of each projectile type of the balconomy).
            tk2dSpriteCollectionData sprites = GuiSprites(scene, "myCastleIco", "ammoBigIcon", "ammoFastIcon", "ammoClusterIcon", "ammoSpongeIcon", "ammoChainIcon",
                "ammoRocketIcon", "ammoDelayClusterIcon", "ammoFireballIcon", "ammoBoomerangIcon", "ammoCarpetIcon");
            layout.bottomLefAnchor = Child(root, "bottomLefAnchor");
            layout.topRightAnchor = Child(root, "topRightAnchor");
            layout.StartButtonContainer = Control(root, "StartButtonContainer", typeof(BaseControlContainer));
            GameObject start = Button(layout.StartButtonContainer, "StartBattleButton");
            layout.ArrowControl = Control(root, "ArrowControl", typeof(UIScaler), typeof(TutorialArrowControl));
            TutorialArrowControl arrow = layout.ArrowControl.GetComponent<TutorialArrowControl>();
            arrow.ArrowLabel = Label(layout.ArrowControl, "ArrowLabel");
            arrow.ArrowLabel.AddComponent<ComponentRenderPriorityOffset>();
            arrow.ArrowIcon = Sprite(layout.ArrowControl, "ArrowIcon", typeof(PointingBehaviour));
            GameObject counter = Control(root, "CounterToBattleStart", typeof(BaseControlContainer));
            layout.CounterToBeginBattle = Label(counter, "CounterToBeginBattle").GetComponent<TextFieldExtension>();
            Control(root, "scorePoints", typeof(BaseControlContainer));
            GameObject results = Control(root, "battleResults", typeof(BaseControlContainer));
            layout.DamageResult = Label(results, "DamageResult").GetComponent<TextFieldExtension>();
            layout.CounterToBattleEnd = Label(results, "CounterToBattleEnd").GetComponent<TextFieldExtension>();
            layout.StarsContainer = Control(results, "StarsContainer", typeof(BaseControlContainer));
            for (int i = 1; i <= 3; i++)
            {
                Sprite(layout.StarsContainer, "Star_" + i, sprites, "star02", typeof(PulseBehaviour));
            }
            layout.FlyingStarControl = Control(root, "FlyingStarControl", typeof(FlyingStarControl));
            FlyingStarControl flyingStar = layout.FlyingStarControl.GetComponent<FlyingStarControl>();
            flyingStar.traceProgress = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            flyingStar.traceStar = Sprite(layout.FlyingStarControl, "traceStar", typeof(PulseBehaviour));
            layout.ProjectileSelectorContainer = Control(root, "ProjectileSelectorContainer", typeof(BaseControlContainer));
            Sprite(layout.ProjectileSelectorContainer, "ProjectileSprite", sprites, "ammoBigIcon");
            Label(layout.ProjectileSelectorContainer, "SelectProjectileLabel");
            GameObject selected = Button(layout.ProjectileSelectorContainer, "SelectedProjectile");
            layout.ReturnToCatapultButton = Button(root, "buttonReturn");
            layout.ProjectileButtonsContainer = Control(root, "ProjectileButtonsContainer", typeof(BaseControlContainer));
            layout.BattleProjectilesLayoutDesc = Child(layout.ProjectileButtonsContainer, "BattleProjectilesLayoutDesc", typeof(ProjectileControlLayoutDesc));
            layout.BattleProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().controlsCount = 10;
            layout.BattleProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().projectilesControlType = ProjectileControl.ProjectileControlMode.BATTLE_SCENE_PROJECTILE_BUTTON;
            layout.EmptyAmmoSlotSpritePrefab = EngineLoop.CreatePrefab("EmptyAmmoSlotSprite", typeof(MeshRenderer), typeof(tk2dSlicedSprite));
            layout.PlayerGold = Resource(root, "PlayerGold");
            layout.PlayerMana = Resource(root, "PlayerMana");
            layout.EnemyGold = Resource(root, "EnemyGold");
            layout.EnemyMana = Resource(root, "EnemyMana");
            layout.FlyingResourcePrefabRef = Resources.Load("Prefabs/GUI/Controls/FlyingResourceControl") as GameObject;
            layout.EnemyBanner = Control(root, "EnemyBanner", typeof(BaseControlContainer));
            Label(layout.EnemyBanner, "enemyName");
            Label(layout.EnemyBanner, "enemyTitle");
            Pagon(layout.EnemyBanner, "enemyPagon", sprites);
            layout.QuitButton = Button(root, "buttonEndBattle");
            layout.EndBattleButtonIco = Sprite(layout.QuitButton, "EndBattleButtonIco", sprites, "myCastleIco");
            layout.EndBattleButtonText = Label(layout.QuitButton, "EndBattleButtonText").GetComponent<TextFieldExtension>();
            layout.ProjectileIndicatorPrefabRef = EngineLoop.CreatePrefab("ProjectileIndicator", typeof(ProjectileIndicatorControl));
            ProjectileIndicatorControl indicator = layout.ProjectileIndicatorPrefabRef.GetComponent<ProjectileIndicatorControl>();
            indicator.alignedControls = new GameObject[0];
            indicator.IndicatorSprite = EngineLoop.CreatePrefabChild(layout.ProjectileIndicatorPrefabRef, "IndicatorSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseGraphicControl));
            // The tutorial's battle: its start button and its quick shot (the selected projectile's repeat).
            Tutorial(start, TutorialManager.ETutorialControlType.TUT_BATTLE_START_BUTTON);
            Tutorial(selected, TutorialManager.ETutorialControlType.TUT_BATTLE_QUICK_SHOT_BUTTON);
            layout.myButtons = new[] { start, layout.QuitButton, layout.ReturnToCatapultButton, selected };
            root.SetActive(true);
        }

        /// <summary>
        /// The scout screen's layout: the player's and the enemy's resources, the enemy banner, the room info label,
        /// the projectile buttons, the attack, random (with its price) and quit buttons and the random scout's
        /// countdown.
        /// </summary>
        private static void ScoutLayout(Scene scene)
        {
            GameObject root = new GameObject("ScoutSceneLayout");
            root.SetActive(false);
            SceneManager.MoveGameObjectToScene(root, scene);
            ScoutSceneLayout layout = root.AddComponent<ScoutSceneLayout>();
            layout.alignedControls = new GameObject[0];
            // The quit icon of the scene returned to and the random scout's price icon.
            tk2dSpriteCollectionData sprites = GuiSprites(scene, "myCastleIco", "mapIco", "gold", "mana", "ruby");
            layout.PlayerResourcesContainer = Control(root, "PlayerResourcesContainer", typeof(BaseControlContainer));
            Resource(layout.PlayerResourcesContainer, "radialButtonGold");
            Resource(layout.PlayerResourcesContainer, "radialButtonMana");
            layout.EnemyResourcesContainer = Control(root, "EnemyResourcesContainer", typeof(BaseControlContainer));
            Resource(layout.EnemyResourcesContainer, "resourceGold");
            Resource(layout.EnemyResourcesContainer, "resourceMana");
            layout.EnemyBanner = Control(root, "EnemyBanner", typeof(BaseControlContainer));
            Label(layout.EnemyBanner, "enemyName");
            Label(layout.EnemyBanner, "enemyTitle");
            Pagon(layout.EnemyBanner, "enemyPagon", sprites);
            layout.RoomAnchor = Child(root, "RoomAnchor");
            layout.InfoLabel = MainScene.InfoLabel(root);
            layout.ProjectileButtonsContainer = Control(root, "ProjectileButtonsContainer", typeof(BaseControlContainer));
            layout.ProjectilesLayoutDesc = Child(layout.ProjectileButtonsContainer, "ProjectilesLayoutDesc", typeof(ProjectileControlLayoutDesc));
            layout.ProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().controlsCount = 5;
            layout.ProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().projectilesControlType = ProjectileControl.ProjectileControlMode.MAP_AND_SCOUT;
            layout.battleButton = Button(root, "buttonBattle");
            layout.randomButton = Button(root, "buttonRandom");
            GameObject price = Control(layout.randomButton, "PriceControl", typeof(PriceControl));
            price.GetComponent<PriceControl>().priceLabel = Label(price, "priceLabel");
            price.GetComponent<PriceControl>().priceIco = Sprite(price, "priceIco", sprites, "gold");
            layout.QuitButton = Button(root, "buttonQuit");
            layout.QuitButtonIco = Sprite(layout.QuitButton, "QuitButtonIco", sprites, "myCastleIco");
            layout.TimerContainer = Control(root, "TimerContainer", typeof(BaseControlContainer));
            layout.TimerLabel = Label(layout.TimerContainer, "TimerLabel").GetComponent<TextFieldExtension>();
            layout.myButtons = new[] { layout.battleButton, layout.randomButton, layout.QuitButton };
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
            // The quit icon of the scene returned to.
            tk2dSpriteCollectionData sprites = GuiSprites(scene, "myCastleIco", "mapIco");
            layout.FlyingResourcePrefabRef = Resources.Load("Prefabs/GUI/Controls/FlyingResourceControl") as GameObject;
            layout.DamageResult = Label(root, "DamageResult").GetComponent<TextFieldExtension>();
            layout.ReplayTimer = Label(root, "ReplayTimer").GetComponent<TextFieldExtension>();
            layout.PlayerGold = Resource(root, "PlayerGold");
            layout.PlayerMana = Resource(root, "PlayerMana");
            layout.EnemyGold = Resource(root, "EnemyGold");
            layout.EnemyMana = Resource(root, "EnemyMana");
            layout.EnemyBanner = Control(root, "EnemyBanner", typeof(BaseControlContainer));
            Label(layout.EnemyBanner, "enemyName");
            Label(layout.EnemyBanner, "enemyTitle");
            Pagon(layout.EnemyBanner, "enemyPagon", sprites);
            layout.StarsContainer = Control(root, "StarsContainer", typeof(BaseControlContainer));
            for (int i = 1; i <= 3; i++)
            {
                Sprite(layout.StarsContainer, "Star_" + i, sprites, "star02", typeof(PulseBehaviour));
            }
            layout.FlyingStarControl = Control(root, "FlyingStarControl", typeof(FlyingStarControl));
            FlyingStarControl flyingStar = layout.FlyingStarControl.GetComponent<FlyingStarControl>();
            flyingStar.traceProgress = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            flyingStar.traceStar = Sprite(layout.FlyingStarControl, "traceStar", typeof(PulseBehaviour));
            layout.PlayButtonLabel = Label(root, "PlayButtonLabel");
            layout.PlayButtonIco = Sprite(root, "PlayButtonIco");
            layout.QuitButtonIco = Sprite(root, "QuitButtonIco", sprites, "myCastleIco");
            layout.buttonPlay = Button(root, "buttonPlay");
            layout.buttonPause = Button(root, "buttonPause");
            layout.buttonRestart = Button(root, "buttonRestart");
            layout.myButtons = new[] { layout.buttonPlay, layout.buttonPause, layout.buttonRestart, Button(root, "buttonQuit") };
            root.SetActive(true);
        }
    }
}
