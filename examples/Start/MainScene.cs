// The host's part for mainScene, an engine scene that loads empty here: the objects the game finds there by name
// or type, made on every load of the scene.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Start.SceneParts;

namespace Start
{
    /// <summary>
    /// mainScene's objects: MainSceneLayout with the buttons and labels it reads, castle, DestroyCache,
    /// particleContainer, _GameCamera, _GUICamera, mainMenuSceneCameraOperator, the catapult, the loot cart and
    /// the video tent.
    /// Room prefabs load from src/Resources/Prefabs/Castle/Rooms/Edit.
    /// </summary>
    public static class MainScene
    {
        /// <summary>Catapult workshop levels the catapult has art for (a sprite collection each).</summary>
        public const int CatapultLevels = 5;

        public static void Create(Scene scene)
        {
            Camera(scene, "_GameCamera", "MainCamera", 10f).transform.position = new Vector3(20f, 12f, -10f);
            Camera(scene, "_GUICamera", "Untagged", 384f).transform.position = new Vector3(20f, 12f, -10f);
            Root(scene, "mainMenuSceneCameraOperator", typeof(MainMenuCameraOperator));
            Root(scene, "DestroyCache", typeof(DestroyCache));
            Root(scene, "particleContainer", typeof(ParticleContainer)).GetComponent<ParticleContainer>().particles = new GameObject[0];
            Catapult(scene);
            Root(scene, "castle", typeof(Castle), typeof(CastleHelper));
            CreateLootCart(scene);
            CreateVideoTent(scene);
            CreateLayout(scene);
        }

        /// <summary>
        /// The player's catapult: its frame and arm sprites and a blank sprite collection a workshop level
        /// ("0_upgrade_N" with "Rocket_frame_N" and "Rocket_arm_N"), which CatapultManager picks by the level;
        /// parts wires what a scene's catapult holds besides, before it wakes.
        /// </summary>
        public static GameObject Catapult(Scene scene, Action<GameObject> parts = null)
        {
            GameObject go = new GameObject("catapult");
            go.SetActive(false);
            SceneManager.MoveGameObjectToScene(go, scene);
            BaseCatapultHelper catapult = go.AddComponent<BaseCatapultHelper>();
            catapult.spriteCollections = new List<tk2dSpriteCollectionData>();
            for (int level = 1; level <= CatapultLevels; level++)
            {
                tk2dSpriteCollectionData collection = Child(go, "0_upgrade_" + level, typeof(tk2dSpriteCollectionData)).GetComponent<tk2dSpriteCollectionData>();
                collection.spriteDefinitions = new[] { new tk2dSpriteDefinition { name = "Rocket_frame_" + level }, new tk2dSpriteDefinition { name = "Rocket_arm_" + level } };
                catapult.spriteCollections.Add(collection);
            }
            catapult.frame = Child(go, "frame", typeof(MeshRenderer), typeof(tk2dSprite)).GetComponent<tk2dSprite>();
            catapult.frame.SetSprite(catapult.spriteCollections[0], "Rocket_frame_1");
            catapult.arm = Child(go, "arm", typeof(MeshRenderer), typeof(tk2dSprite)).GetComponent<tk2dSprite>();
            catapult.arm.SetSprite(catapult.spriteCollections[0], "Rocket_arm_1");
            parts?.Invoke(go);
            go.SetActive(true);
            return go;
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

        /// <summary>
        /// The free-gems video tent beside the castle, clicked as a whole (GUIWidgetInput), with the parts
        /// VideoTentControl reads: the tent, the anchor its character (blank) stands on, the anchor of its
        /// notification and the point the off-screen indicator traces, and the prefabs of both.
        /// </summary>
        private static void CreateVideoTent(Scene scene)
        {
            GameObject go = new GameObject("videoTent");
            go.SetActive(false);
            SceneManager.MoveGameObjectToScene(go, scene);
            go.AddComponent<GUIWidgetInput>();
            VideoTentControl tent = go.AddComponent<VideoTentControl>();
            tent.alignedControls = new GameObject[0];
            tent.TentObject = Sprite(go, "tent");
            tent.characterAnchor = Control(go, "characterAnchor", typeof(BaseControlContainer));
            tent.characterAnimatorPrefab = EngineLoop.CreatePrefab("character");
            tent.notificationAnchor = Child(go, "notificationAnchor");
            tent.VisibilityCheckTransform = Child(go, "visibilityCheck").transform;
            tent.notificationPrefab = (GameObject)Resources.Load("Prefabs/Castle/Parts/VideoTentNotification");
            tent.IndicatorPrefab = (GameObject)Resources.Load("Prefabs/Castle/Parts/VideoTentIndicator");
            go.SetActive(true);
        }

        /// <summary>
        /// MainSceneLayout: the room options bar with its buttons, the new room accept/reject buttons, the
        /// HUD buttons and labels RefreshLayout reads, the room info label, the move arrows and the screen's corner
        /// anchors (off-screen indicators keep between them); the buttons the tutorial points at carry its TutorialControl.
        /// </summary>
        private static MainSceneLayout CreateLayout(Scene scene)
        {
            GameObject root = new GameObject("MainSceneLayout");
            root.SetActive(false);
            SceneManager.MoveGameObjectToScene(root, scene);
            MainSceneLayout layout = root.AddComponent<MainSceneLayout>();
            layout.alignedControls = new GameObject[0];
            // The upgrade's and the collect's resource icons (gold, mana) and the options icon of the rooms with options.
            tk2dSpriteCollectionData sprites = GuiSprites(scene, "gold", "mana", "armory", "ammo_storage", "laboratory", "catapult_workshop");

            GameObject bar = Control(root, "SelectedRoomOptionsBar", typeof(BaseControlContainer));
            layout.SelectedRoomOptionsBar = bar;
            layout.InfoButton = Button(bar, "buttonInfo");
            layout.CancelButton = Button(bar, "buttonCancel");
            layout.UpgradeButton = Button(bar, "buttonUpgrade");
            GameObject upgradeContainer = Control(layout.UpgradeButton, "ButtonContainer", typeof(BaseControlContainer));
            Label(upgradeContainer, "buttonTextLabel");
            Control(upgradeContainer, "buttonResourcesSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer)).GetComponent<tk2dSprite>().SetSprite(sprites, "gold");
            layout.OptionsButton = Button(bar, "buttonOptions");
            Label(layout.OptionsButton, "buttonTextLabel");
            Control(layout.OptionsButton, "buttonIconSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer)).GetComponent<tk2dSprite>().SetSprite(sprites, "armory");
            layout.PremiumButton = CreatePremiumButton(bar);
            layout.CollectButton = Button(bar, "buttonCollect");
            Control(layout.CollectButton, "buttonIconSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseControlContainer)).GetComponent<tk2dSprite>().SetSprite(sprites, "gold");
            layout.DestroyButton = Button(bar, "buttonDestroy");
            layout.FlipButton = Button(bar, "buttonFlip");
            layout.LootCartCollectButton = Button(bar, "buttonLootCartCollect");

            layout.ProfileButton = Button(root, "buttonProfile");
            Label(layout.ProfileButton, "playerNameLabel");
            Label(layout.ProfileButton, "playerTitleLabel");
            layout.PlayerPagon = Pagon(root, "PlayerPagon", sprites);
            layout.BuildersCountLabel = Label(root, "BuildersCountLabel");
            layout.BuildersCountLabel.AddComponent<PulseColorBehaviour>();
            layout.TrophiesCountLabel = Label(root, "TrophiesCountLabel");
            layout.GoldButton = Resource(root, "radialButtonGold").gameObject;
            layout.ManaButton = Resource(root, "radialButtonMana").gameObject;
            layout.RubyButton = Resource(root, "radialButtonGems").gameObject;

            layout.RoomAnchor = Child(root, "RoomAnchor");
            layout.AcceptButton = Button(root, "buttonAccept");
            layout.RejectButton = Button(root, "buttonReject");
            layout.InfoLabel = InfoLabel(root);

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

            layout.bottomLefAnchor = Child(root, "bottomLefAnchor");
            layout.topRightAnchor = Child(root, "topRightAnchor");

            // The controls the tutorial points at in mainScene.
            Tutorial(layout.ShopButton, TutorialManager.ETutorialControlType.TUT_SHOP_BUTTON);
            Tutorial(layout.AcceptButton, TutorialManager.ETutorialControlType.TUT_ACCEPT_ROOM_PLACEMENT_BUTTON);
            Tutorial(layout.PremiumButton, TutorialManager.ETutorialControlType.TUT_BOOST_ROOM_CONSTRUCTION_BUTTON);
            Tutorial(layout.OptionsButton, TutorialManager.ETutorialControlType.TUT_ARMORY_BUTTON);
            Tutorial(layout.MapButton, TutorialManager.ETutorialControlType.TUT_MAP_BUTTON);
            Tutorial(layout.UpgradeButton, TutorialManager.ETutorialControlType.TUT_UPGRADE_ROOM_BUTTON);
            Tutorial(layout.AchievementsButton, TutorialManager.ETutorialControlType.TUT_ACHIEVEMENTS_BUTTON);

            layout.myButtons = ButtonsBelow(root);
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

        /// <summary>The label naming a selected room and its level (the scout screen has one too).</summary>
        public static GameObject InfoLabel(GameObject parent)
        {
            GameObject go = Control(parent, "InfoLabel", typeof(MainSceneRoomInfoLabel));
            MainSceneRoomInfoLabel info = go.GetComponent<MainSceneRoomInfoLabel>();
            info.roomName = Label(go, "roomName").GetComponent<TextFieldExtension>();
            info.roomLevel = Label(go, "roomLevel").GetComponent<TextFieldExtension>();
            info.textBacground = Child(go, "textBacground", typeof(MeshRenderer), typeof(tk2dSlicedSprite)).GetComponent<tk2dSlicedSprite>();
            return go;
        }
    }
}
