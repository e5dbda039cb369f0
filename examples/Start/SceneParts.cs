// The host's building blocks for the objects an engine scene holds: each object is made inactive, gets its
// components and references, and is woken afterwards, as a loaded scene wakes its objects.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    /// <summary>
    /// Makes the scene objects the hosts of examples/Start put into a loaded scene.
    /// </summary>
    internal static class SceneParts
    {
        /// <summary>A root object of the scene with these components.</summary>
        public static GameObject Root(Scene scene, string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            SceneManager.MoveGameObjectToScene(go, scene);
            AddComponents(go, components);
            go.SetActive(true);
            return go;
        }

        /// <summary>A plain child object (no aligned controls to set).</summary>
        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            foreach (Type component in components)
            {
                child.AddComponent(component);
            }
            return child;
        }

        /// <summary>A control below parent: a BaseControlContainer among its components gets its (empty) alignedControls.</summary>
        public static GameObject Control(GameObject parent, string name, params Type[] components)
        {
            GameObject go = Child(parent, name);
            go.SetActive(false);
            AddComponents(go, components);
            go.SetActive(true);
            return go;
        }

        /// <summary>A text label: TextMesh with the game's TextFieldExtension and its BaseGraphicControl.</summary>
        public static GameObject Label(GameObject parent, string name, string text = "")
        {
            GameObject label = Control(parent, name, typeof(TextMesh), typeof(MeshRenderer), typeof(TextFieldExtension), typeof(BaseGraphicControl));
            label.GetComponent<TextMesh>().text = text;
            return label;
        }

        /// <summary>A sprite with its BaseGraphicControl.</summary>
        public static GameObject Sprite(GameObject parent, string name, params Type[] more)
        {
            GameObject sprite = Control(parent, name, typeof(MeshRenderer), typeof(tk2dSprite), typeof(BaseGraphicControl));
            AddComponents(sprite, more);
            return sprite;
        }

        /// <summary>A sprite showing spriteName of the collection the code switches it within.</summary>
        public static GameObject Sprite(GameObject parent, string name, tk2dSpriteCollectionData collection, string spriteName, params Type[] more)
        {
            GameObject sprite = Sprite(parent, name, more);
            sprite.GetComponent<tk2dSprite>().SetSprite(collection, spriteName);
            return sprite;
        }

        /// <summary>
        /// The scene's blank sprite collection (missing art) of the GUI sprites the code switches by name: the lit and
        /// unlit star (star01, star02), each rank tier's pagon background and icon (pagonBackground01, pagonIco01, ...)
        /// and the more names the scene's other sprites switch among.
        /// </summary>
        public static tk2dSpriteCollectionData GuiSprites(Scene scene, params string[] more)
        {
            List<tk2dSpriteDefinition> sprites = new List<tk2dSpriteDefinition> { new tk2dSpriteDefinition { name = "star01" }, new tk2dSpriteDefinition { name = "star02" } };
            for (int tier = 1; tier <= DataViewer.EconomyDataViewer.RANKS_COUNT / DataViewer.EconomyDataViewer.RANKS_IN_LEAGUE; tier++)
            {
                sprites.Add(new tk2dSpriteDefinition { name = "pagonBackground" + tier.ToString("00") });
                sprites.Add(new tk2dSpriteDefinition { name = "pagonIco" + tier.ToString("00") });
            }
            sprites.AddRange(Array.ConvertAll(more, name => new tk2dSpriteDefinition { name = name }));
            tk2dSpriteCollectionData collection = Root(scene, "GuiSprites", typeof(tk2dSpriteCollectionData)).GetComponent<tk2dSpriteCollectionData>();
            collection.spriteDefinitions = sprites.ToArray();
            return collection;
        }

        /// <summary>A button the input clicks (GUIWidgetInput) with its BaseButton.</summary>
        public static GameObject Button(GameObject parent, string name)
        {
            return Control(parent, name, typeof(BaseButton), typeof(GUIWidgetInput));
        }

        /// <summary>A resource counter: amount and maximum labels, fill bar and the icon it shakes and pulses.</summary>
        public static ResourceControl Resource(GameObject parent, string name)
        {
            GameObject go = Button(parent, name);
            ResourceControl resource = go.AddComponent<ResourceControl>();
            resource.CurrentAmountLabel = Label(go, "CurrentAmountLabel").GetComponent<TextFieldExtension>();
            resource.MaxAmountLabel = Label(go, "MaxAmountLabel").GetComponent<TextFieldExtension>();
            resource.CurrentFillRateSprite = Child(go, "CurrentFillRateSprite", typeof(MeshRenderer), typeof(tk2dTiledSprite));
            resource.ResourceIconSprite = Sprite(go, "resourceIco", typeof(ShakeBehaviour), typeof(PulseBehaviour));
            return resource;
        }

        /// <summary>A rank banner (pagon) with its background, icons (of the scene's GUI sprites) and icon slots.</summary>
        public static GameObject Pagon(GameObject parent, string name, tk2dSpriteCollectionData sprites)
        {
            GameObject go = Control(parent, name, typeof(PagonControl));
            PagonControl pagon = go.GetComponent<PagonControl>();
            pagon.pagonBackground = Sprite(go, "pagonBackground", sprites, "pagonBackground01");
            pagon.ico1 = Sprite(go, "ico1", sprites, "pagonIco01");
            pagon.ico2 = Sprite(go, "ico2", sprites, "pagonIco01");
            pagon.ico3 = Sprite(go, "ico3", sprites, "pagonIco01");
            pagon.icoSlot1 = Child(go, "icoSlot1");
            pagon.icoSlot2a = Child(go, "icoSlot2a");
            pagon.icoSlot2b = Child(go, "icoSlot2b");
            pagon.icoSlot3a = Child(go, "icoSlot3a");
            pagon.icoSlot3b = Child(go, "icoSlot3b");
            pagon.icoSlot3c = Child(go, "icoSlot3c");
            return go;
        }

        /// <summary>An orthographic camera with the game's BaseCamera and its move and shake curves.</summary>
        public static GameObject Camera(Scene scene, string name, string tag, float orthographicSize)
        {
            GameObject go = Root(scene, name, typeof(Camera), typeof(BaseCamera));
            go.tag = tag;
            go.GetComponent<Camera>().orthographic = true;
            go.GetComponent<Camera>().orthographicSize = orthographicSize;
            // The curves the camera moves along (linear, accelerate, slowdown, both): straight ramps.
            BaseCamera camera = go.GetComponent<BaseCamera>();
            camera.linearCurve = camera.accelerateCurve = camera.slowdownCurve = camera.acceleratedSlowdownCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            // A shake fades out (the tutorial's shots shake the camera as they land).
            camera.shakeCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            return go;
        }

        /// <summary>Marks a control the tutorial points at and lets through its mask (its TutorialControl of this type).</summary>
        public static GameObject Tutorial(GameObject control, TutorialManager.ETutorialControlType type)
        {
            control.AddComponent<TutorialControl>().tutorialControlType = type;
            return control;
        }

        /// <summary>The buttons below a layout, for its myButtons (the layout hears their clicks).</summary>
        public static GameObject[] ButtonsBelow(GameObject root)
        {
            return Array.ConvertAll(root.GetComponentsInChildren<BaseButton>(true), b => b.gameObject);
        }

        private static void AddComponents(GameObject go, Type[] components)
        {
            foreach (Type component in components)
            {
                Component added = go.AddComponent(component);
                if (added is BaseControlContainer container && container.alignedControls == null)
                {
                    container.alignedControls = new GameObject[0];
                }
            }
        }
    }
}
