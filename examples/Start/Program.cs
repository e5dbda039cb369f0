// The start: does the host's part of the engine and no more. It starts the game server stand-in on
// 127.0.0.1, points the game at it through the GAME_SERVER_HOSTNAME setting, creates the first scene
// (applicationStart) with the game's own classes and ApplicationStart's inspector references, provides
// the objects the ShareScene scene holds when the game loads it, and runs the engine stand-in's frames
// until the game asks for mainScene (or a frame limit). The game's log goes to the console.
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    /// <summary>
    /// Entry point: `dotnet run --project examples/Start [port] [--frames N]`.
    /// </summary>
    public static class Program
    {
        private const int DefaultMaxFrames = 1800;

        private static string _requestedScene;

        public static int Main(string[] args)
        {
            int maxFrames = ReadFrameLimit(args);
            int framesIndex = Array.IndexOf(args, "--frames");
            string[] portArgs = framesIndex < 0 ? args : args.Where((arg, i) => i != framesIndex && i != framesIndex + 1).ToArray();
            StandInServer server = new StandInServer();
            server.OnRequest += line => Console.WriteLine("[server] " + line);
            server.Start(GameServer.Program.ReadPort(portArgs));
            Environment.SetEnvironmentVariable(ServerSetup.HostnameSettingName, server.BaseUrl);
            Console.WriteLine("[start] game server stand-in listening; " + ServerSetup.HostnameSettingName + "=" + server.BaseUrl);

            EngineLoop.Reset("applicationStart");
            EngineLoop.PaceInRealTime = true;
            SceneManager.sceneLoaded += OnSceneLoaded;
            CreateApplicationStartScene();
            Console.WriteLine("[start] scene applicationStart: ApplicationStart, LoadingSceneLayout, Singleton and CallStateBridge prefabs");

            bool asked = EngineLoop.RunUntil(() => _requestedScene != null, maxFrames);
            server.Stop();
            if (!asked)
            {
                Console.WriteLine("[start] the game did not ask for mainScene within " + maxFrames + " frames");
                return 1;
            }
            Console.WriteLine("[start] the game asked for " + _requestedScene + " at " + Time.time.ToString("0.0") + " s game time; stopping");
            return 0;
        }

        private static int ReadFrameLimit(string[] args)
        {
            int index = Array.IndexOf(args, "--frames");
            return index >= 0 && index + 1 < args.Length && int.TryParse(args[index + 1], out int frames) ? frames : DefaultMaxFrames;
        }

        /// <summary>
        /// The scene the engine opens first: ApplicationStart with its three inspector references. Objects are
        /// built inactive and wired before they wake, as a loaded scene is.
        /// </summary>
        private static void CreateApplicationStartScene()
        {
            GameObject singletonPrefab = Resources.Load<GameObject>("Start/Singleton");
            GameObject callStateBridgePrefab = Resources.Load<GameObject>("Start/CallStateBridge");
            LoadingSceneLayout loadingLayout = CreateLoadingSceneLayout();

            GameObject startObject = new GameObject("ApplicationStart");
            startObject.SetActive(false);
            ApplicationStart applicationStart = startObject.AddComponent<ApplicationStart>();
            applicationStart.loadingLayoutRef = loadingLayout;
            applicationStart.SingletonGORef = singletonPrefab;
            applicationStart.CallStateBridgeGORef = callStateBridgePrefab;

            loadingLayout.gameObject.SetActive(true);
            startObject.SetActive(true);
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
            layout.LoadingLabel.AddComponent<BaseGraphicControl>();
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

        /// <summary>
        /// ShareScene is an engine scene that loads empty here; the host adds what it holds: the PopupManager
        /// (with its background mask) and the SharedSceneContainer the game finds by name.
        /// </summary>
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Console.WriteLine("[start] scene loaded: " + scene.name + " (" + mode + ")");
            if (scene.name == "ShareScene")
            {
                GameObject popups = new GameObject("PopupManager");
                popups.SetActive(false);
                PopupManager popupManager = popups.AddComponent<PopupManager>();
                popupManager.alignedControls = new GameObject[0];
                popupManager.backgroundMask = Child(popups, "backgroundMask", typeof(MeshRenderer), typeof(tk2dSlicedSprite));
                popupManager.backgroundMask.AddComponent<BaseGraphicControl>();
                SceneManager.MoveGameObjectToScene(popups, scene);

                GameObject container = new GameObject("SharedSceneContainer");
                container.SetActive(false);
                container.AddComponent<SharedSceneContainer>();
                SceneManager.MoveGameObjectToScene(container, scene);

                popups.SetActive(true);
                container.SetActive(true);
                Console.WriteLine("[start] ShareScene: PopupManager and SharedSceneContainer created");
            }
            else if (scene.name == "mainScene" || scene.name == "whatsNewScene")
            {
                _requestedScene = scene.name;
            }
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

        /// <summary>
        /// A text label: TextMesh with the game's TextFieldExtension, showing the given lockit key's text.
        /// </summary>
        private static GameObject Label(GameObject parent, string name, string text)
        {
            GameObject label = Child(parent, name, typeof(TextMesh), typeof(MeshRenderer), typeof(TextFieldExtension));
            label.GetComponent<TextMesh>().text = text;
            return label;
        }
    }
}
