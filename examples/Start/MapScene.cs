// The host's part for mapScene, an engine scene that loads empty here: the objects the game finds there by name
// or type, made on every load of the scene.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Start.SceneParts;

namespace Start
{
    /// <summary>
    /// mapScene's objects: the cameras and the map's camera operator, the map (MapManager with its slots and clouds)
    /// and MapSceneLayout.
    /// </summary>
    public static class MapScene
    {
        /// <summary>Number of slots (0 = the player's own castle) and clouds on the map.</summary>
        public const int MapSize = 6;

        public static void Create(Scene scene)
        {
            CastleScenes.Cameras(scene, "mapSceneCameraOperator", typeof(MapCameraOperator));
            tk2dSpriteCollectionData sprites = GuiSprites(scene, SpriteNames());
            Map(scene, sprites);
            Layout(scene, sprites);
        }

        /// <summary>
        /// The names the map's sprites switch among besides the pagon's: a slot's icon shows the player's, an opponent's
        /// or a boss's castle at a throne level of the balconomy (user_Castle_01, opponent_Castle_01, boss_Castle_01, ...)
        /// or a defeated slot's tower (user_Tower); the random attack's price icon gold, mana or ruby.
        /// </summary>
        private static string[] SpriteNames()
        {
            List<string> names = new List<string> { "user_Tower", "gold", "mana", "ruby" };
            int throneLevels = Singleton.DataManager.BalconomyManager.Viewer.GetRoomMaxLevelData(DataManager.CastleDataManager.GetRoomId(DataManager.CastleDataManager.CastleData.RoomType.THRONE)).level;
            for (int level = 1; level <= throneLevels; level++)
            {
                names.Add("user_Castle_" + level.ToString("00"));
                names.Add("opponent_Castle_" + level.ToString("00"));
                names.Add("boss_Castle_" + level.ToString("00"));
            }
            return names.ToArray();
        }

        /// <summary>
        /// The map: MapManager with its slots (slot index = location id) and clouds (cloud index = cloud id), and
        /// the CloudContainer that sets the clouds up when the scene loads; slot 1 is the tutorial's enemy. Built inactive and
        /// woken together.
        /// </summary>
        private static void Map(Scene scene, tk2dSpriteCollectionData sprites)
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
                slot.slotIco.GetComponent<tk2dSprite>().SetSprite(sprites, "opponent_Castle_01");
                slot.slotNameControl = Child(slotObject, "slotNameControl", typeof(BaseGraphicControl));
                slot.slotLabel = Child(slotObject, "slotLabel", typeof(TextMesh), typeof(MeshRenderer), typeof(TextFieldExtension), typeof(BaseGraphicControl));
                slot.slotLabelBackground = Child(slotObject, "slotLabelBackground", typeof(MeshRenderer), typeof(tk2dSlicedSprite));
                slot.slotPagon = Child(slotObject, "slotPagon", typeof(PagonControl));

                GameObject cloudObject = Child(map, "cloud" + i, typeof(GUIWidgetInput), typeof(BoxCollider2D));
                MapCloud cloud = cloudObject.AddComponent<MapCloud>();
                cloud.alignedControls = new GameObject[0];
                cloud.iCloudID = i;
                cloud.cloudLabel = Child(cloudObject, "cloudLabel", typeof(TextMesh), typeof(MeshRenderer), typeof(TextFieldExtension), typeof(BaseGraphicControl));
                Child(cloudObject, "cloudSprite", typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseGraphicControl));
                clouds[i] = cloud;
            }
            // The tutorial's first enemy is the one in slot 1.
            Tutorial(map.transform.Find("mapSlot1").gameObject, TutorialManager.ETutorialControlType.TUT_MAP_ENEMY_BUTTON);
            GameObject cloudsOnMap = Child(map, "CloudsOnMap");
            cloudsOnMap.AddComponent<CloudContainer>().clouds = clouds;
            cloudsOnMap.GetComponent<CloudContainer>().alignedControls = new GameObject[0];
            map.SetActive(true);
        }

        /// <summary>
        /// The map screen's layout: player banner, trophies, resource buttons (gems as radialButtonGems), the random
        /// attack button with its price, the projectile buttons and the buttons that leave the map (my castle's carries the
        /// tutorial's TutorialControl).
        /// </summary>
        private static void Layout(Scene scene, tk2dSpriteCollectionData sprites)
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
            layout.PlayerPagon = Pagon(root, "PlayerPagon", sprites);
            layout.GoldButton = Resource(root, "radialButtonGold").gameObject;
            layout.ManaButton = Resource(root, "radialButtonMana").gameObject;
            layout.RubyButton = Resource(root, "radialButtonGems").gameObject;
            layout.NotificationButton = Button(root, "buttonNotification");
            layout.MyCastleButton = Button(root, "buttonMyCastle");
            Tutorial(layout.MyCastleButton, TutorialManager.ETutorialControlType.TUT_MAP_MY_CASTLE_BUTTON);
            layout.AchievementsButton = Button(root, "buttonAchievements");
            layout.LeagueButton = Button(root, "buttonLeague");
            GameObject battle = Button(root, "buttonBattle");
            layout.RandomButtonPriceControl = Control(battle, "RandomButtonPriceControl", typeof(PriceControl));
            layout.RandomButtonPriceControl.GetComponent<PriceControl>().priceLabel = Label(layout.RandomButtonPriceControl, "priceLabel");
            layout.RandomButtonPriceControl.GetComponent<PriceControl>().priceIco = Sprite(layout.RandomButtonPriceControl, "priceIco", sprites, "gold");
            layout.ProjectileButtonsContainer = Control(root, "ProjectileButtonsContainer", typeof(BaseControlContainer));
            layout.ProjectilesLayoutDesc = Child(layout.ProjectileButtonsContainer, "ProjectilesLayoutDesc", typeof(ProjectileControlLayoutDesc));
            layout.ProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().controlsCount = 5;
            layout.ProjectilesLayoutDesc.GetComponent<ProjectileControlLayoutDesc>().projectilesControlType = ProjectileControl.ProjectileControlMode.MAP_AND_SCOUT;
            Label(root, "availableAmmoLabel");
            layout.myButtons = new[] { layout.ProfileButton, layout.TrophiesButton, layout.RubyButton, layout.NotificationButton, layout.MyCastleButton, layout.AchievementsButton, layout.LeagueButton, battle };
            root.SetActive(true);
        }
    }
}
