// Stand-in for the Unity engine's SceneManagement. Engine scene files are not written: a scene loads as an EMPTY scene
// of that name (the host creates the first scene's objects). A single (non-additive) load destroys the objects of the
// loaded scenes except those kept by DontDestroyOnLoad; an additive load keeps them. New objects go into the active scene.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>Engine side record of a scene.</summary>
    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public bool isLoaded;
        public int buildIndex = -1;
    }

    /// <summary>A scene: a handle to the engine's record (a copy stays comparable after the scene is unloaded).</summary>
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        internal SceneData Data
        {
            get { return SceneManager.Lookup(m_Handle); }
        }

        public string name
        {
            get { return Data?.name; }
        }

        public bool isLoaded
        {
            get { return Data != null && Data.isLoaded; }
        }

        public bool IsValid()
        {
            return Data != null && Data.isLoaded;
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            SceneData data = Data;
            if (data == null)
            {
                return roots.ToArray();
            }
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (go.transform.m_Parent is null && go.m_Scene == data)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle == rhs.m_Handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle != rhs.m_Handle;
        }

        public bool Equals(Scene other)
        {
            return m_Handle == other.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }

    /// <summary>How a scene is loaded.</summary>
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    /// <summary>Loads, unloads and switches scenes (each loads empty: see the file's top comment).</summary>
    public static class SceneManager
    {
        sealed class PendingLoad
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        static readonly Dictionary<int, SceneData> s_All = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static SceneData s_Active;
        static SceneData s_DontDestroy;
        static int s_NextHandle;

        /// <summary>Raised after a scene has loaded (the host adds the objects the engine scene would hold).</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static SceneData Lookup(int handle)
        {
            return handle != 0 && s_All.TryGetValue(handle, out SceneData d) ? d : null;
        }

        internal static void ResetScenes(string firstSceneName)
        {
            sceneLoaded = null;
            s_All.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            s_DontDestroy = null;
            s_Active = NewScene(firstSceneName ?? "Untitled");
            s_Active.buildIndex = 0;
        }

        internal static void EnsureScene()
        {
            if (s_Active == null)
            {
                s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : NewScene("Untitled");
            }
        }

        internal static SceneData ActiveSceneData
        {
            get
            {
                EnsureScene();
                return s_Active;
            }
        }

        static SceneData NewScene(string name)
        {
            SceneData data = new SceneData();
            data.handle = ++s_NextHandle;
            data.name = name;
            data.isLoaded = true;
            s_All[data.handle] = data;
            s_Loaded.Add(data);
            return data;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (s_DontDestroy == null)
            {
                s_DontDestroy = new SceneData();
                s_DontDestroy.handle = ++s_NextHandle;
                s_DontDestroy.name = "DontDestroyOnLoad";
                s_DontDestroy.isLoaded = true;
                s_All[s_DontDestroy.handle] = s_DontDestroy;
            }
            root.m_Scene = s_DontDestroy;
        }

        public static int sceneCount
        {
            get { return s_Loaded.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(ActiveSceneData.handle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = scene.Data;
            if (data == null || !data.isLoaded || data == s_DontDestroy)
            {
                Debug.LogError("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
                return false;
            }
            s_Active = data;
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Loaded.Count)
            {
                throw new ArgumentException("SceneManager.GetSceneAt: index out of range");
            }
            return new Scene(s_Loaded[index].handle);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData d in s_Loaded)
            {
                // Only the exact name is compared; Unity's GetSceneByName also matches a scene's
                // asset path.
                if (d.name == name)
                {
                    return new Scene(d.handle);
                }
            }
            return default(Scene);
        }

        // ---- loading ----

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // Any name is accepted and queued, and an empty scene of that name is made; Unity
            // instead logs an error for a scene that is not in the build settings and loads
            // nothing.
            QueueLoad(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return QueueLoad(sceneName, mode);
        }

        static AsyncOperation QueueLoad(string sceneName, LoadSceneMode mode)
        {
            PendingLoad p = new PendingLoad();
            p.name = sceneName;
            p.mode = mode;
            p.operation = new AsyncOperation();
            s_Pending.Add(p);
            return p.operation;
        }

        /// <summary>End of frame: performs the requested loads whose activation is allowed.</summary>
        internal static void ProcessPendingLoads()
        {
            foreach (PendingLoad p in s_Pending.ToArray())
            {
                if (!p.operation.allowSceneActivation)
                {
                    p.operation.m_Progress = 0.9f;
                    continue;
                }
                s_Pending.Remove(p);
                Load(p.name, p.mode);
                p.operation.SetDone();
            }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData d in s_Loaded.ToArray())
                {
                    Unload(d);
                }
            }
            SceneData data = NewScene(sceneName);
            if (mode == LoadSceneMode.Single)
            {
                s_Active = data;
            }
            sceneLoaded?.Invoke(new Scene(data.handle), mode);
        }

        // ---- unloading ----

        public static bool UnloadScene(string sceneName)
        {
            Scene s = GetSceneByName(sceneName);
            return UnloadScene(s);
        }

        public static bool UnloadScene(Scene scene)
        {
            SceneData data = scene.Data;
            if (data == null || !data.isLoaded || data == s_DontDestroy)
            {
                Debug.LogError("Scene to unload is invalid");
                return false;
            }
            if (s_Loaded.Count <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + data.name + " is not supported.");
                return false;
            }
            Unload(data);
            return true;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            // The unload runs at once and the operation comes back already done, whereas Unity
            // carries out an asynchronous unload over later frames.
            if (UnloadScene(sceneName))
            {
                op.SetDone();
                return op;
            }
            return null;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation op = new AsyncOperation();
            if (UnloadScene(scene))
            {
                op.SetDone();
                return op;
            }
            return null;
        }

        static void Unload(SceneData data)
        {
            GameObject[] roots = new Scene(data.handle).GetRootGameObjects();
            for (int i = roots.Length - 1; i >= 0; i--)
            {
                EngineLoop.DestroyNow(roots[i]);
            }
            data.isLoaded = false;
            s_Loaded.Remove(data);
            if (s_Active == data)
            {
                s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
            }
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            SceneData data = scene.Data;
            if (go == null || data == null || !data.isLoaded)
            {
                throw new ArgumentException("MoveGameObjectToScene: invalid object or scene");
            }
            if (!(go.transform.m_Parent is null))
            {
                throw new ArgumentException("Gameobject is not a root in a scene");
            }
            go.m_Scene = data;
        }
    }
}
