// Part of the Unity engine stand-in: the player loop (the host's side of the engine) and the object registry.
// The host (the start program, tests) drives it: EngineLoop.Reset("firstScene"), then RunFrame/RunFrames/RunUntil.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Runs the engine's frames: Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end of frame,
    /// then the destruction of objects Destroy was called on. Entry point for the host program and tests.</summary>
    public static class EngineLoop
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_TimedDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Action> s_MainThreadQueue = new List<Action>();
        static readonly Stopwatch s_Wall = Stopwatch.StartNew();
        static float s_FixedAccumulator;
        static bool s_InFrame;

        /// <summary>When true, an exception thrown by a script message or coroutine is thrown on out of RunFrame
        /// (after being logged) instead of only being logged as the engine does.</summary>
        public static bool RethrowExceptions { get; set; }

        /// <summary>Game seconds one frame lasts (unscaled). Default 1/30 s.</summary>
        public static float FrameStep { get; set; } = 1f / 30f;

        /// <summary>When true, RunFrame waits so that frames do not run faster than FrameStep of wall time.</summary>
        public static bool PaceInRealTime { get; set; }

        /// <summary>Number of exceptions scripts threw since the last Reset.</summary>
        public static int ExceptionCount { get; private set; }

        /// <summary>The last exception a script threw since the last Reset, or null.</summary>
        public static Exception LastException { get; private set; }

        /// <summary>Engine-internal hook run after each FixedUpdate step (for a physics stand-in).</summary>
        internal static event Action PhysicsStep;

        /// <summary>True once the game (Application.Quit) or the host (Quit) quit; cleared by Reset.</summary>
        public static bool QuitRequested { get; private set; }

        static int s_MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

        /// <summary>True on the thread that runs the frames (the one that last called Reset or RunFrame).</summary>
        internal static bool IsMainThread
        {
            get { return System.Threading.Thread.CurrentThread.ManagedThreadId == s_MainThreadId; }
        }

        /// <summary>True while a frame runs.</summary>
        public static bool InFrame
        {
            get { return s_InFrame; }
        }

        // ---- host entry ----

        /// <summary>Destroys every object, clears scenes (and SceneManager.sceneLoaded's handlers), time, input and
        /// caches, and opens an empty first scene of the given name (the engine's first scene of the build).</summary>
        public static void Reset(string firstSceneName = "Untitled")
        {
            s_MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            DestroyAllRoots();
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_DestroyQueue.Clear();
            s_TimedDestroys.Clear();
            lock (s_MainThreadQueue)
            {
                s_MainThreadQueue.Clear();
            }
            Coroutines.Clear();
            s_FixedAccumulator = 0f;
            ExceptionCount = 0;
            LastException = null;
            QuitRequested = false;
            Time.ResetClock();
            Input.ResetState();
            Application.ResetState();
            SceneManager.ResetScenes(firstSceneName);
            Resources.ClearCache();
        }

        /// <summary>Runs one frame.</summary>
        public static void RunFrame()
        {
            if (s_InFrame)
            {
                throw new InvalidOperationException("RunFrame called from inside a frame.");
            }
            s_MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            SceneManager.EnsureScene();
            if (PaceInRealTime)
            {
                double due = Time.s_LastFrameWall + FrameStep;
                double now = s_Wall.Elapsed.TotalSeconds;
                if (now < due)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(due - now));
                }
            }
            Time.s_LastFrameWall = s_Wall.Elapsed.TotalSeconds;
            s_InFrame = true;
            try
            {
                Time.BeginFrame(FrameStep);
                RunMainThreadQueue();
                RunStarts();

                s_FixedAccumulator += Time.deltaTime;
                int fixedSteps = 0;
                float fixedStep = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : 0.02f;
                while ((s_FixedAccumulator >= fixedStep && fixedSteps < 10) || (fixedSteps == 0 && Time.timeScale > 0f))
                {
                    s_FixedAccumulator = Math.Max(0f, s_FixedAccumulator - fixedStep);
                    fixedSteps++;
                    Time.s_InFixed = true;
                    CallOnAll(MessageKind.FixedUpdate);
                    PhysicsStep?.Invoke();
                    Time.s_InFixed = false;
                }

                RunStarts();
                CallOnAll(MessageKind.Update);
                RunInvokes();
                Coroutines.RunPhase(WaitKind.NextFrame);
                RunStarts();
                CallOnAll(MessageKind.LateUpdate);
                Coroutines.RunPhase(WaitKind.EndOfFrame);
                RunTimedDestroys();
                ProcessDestroyQueue();
                SceneManager.ProcessPendingLoads();
                ProcessDestroyQueue();
                Input.EndFrame();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
            }
        }

        /// <summary>Runs frames until the condition holds (checked before each frame); false when maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                RunFrame();
            }
            return condition();
        }

        /// <summary>The application goes to the background (true) or comes back (false): OnApplicationPause(bool) to all scripts.</summary>
        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
            Broadcast("OnApplicationFocus", !paused);
        }

        /// <summary>The application quits: OnApplicationQuit to all scripts, then every object is destroyed.</summary>
        public static void Quit()
        {
            QuitRequested = true;
            Broadcast("OnApplicationQuit", null);
            DestroyAllRoots();
        }

        /// <summary>Makes a prefab template in code, like a prefab asset: in no scene, found by no Find, its scripts not
        /// woken (no Awake/OnEnable/Start) until Object.Instantiate clones it. AddComponent on it wakes nothing either.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            GameObject go = new GameObject(name, true);
            foreach (Type t in components)
            {
                go.AddComponent(t);
            }
            return go;
        }

        /// <summary>Adds a child object to a prefab template made by CreatePrefab (or to one of its children).</summary>
        public static GameObject CreatePrefabChild(GameObject parent, string name, params Type[] components)
        {
            GameObject go = CreatePrefab(name, components);
            go.transform.m_Parent = parent.transform;
            parent.transform.m_Children.Add(go.transform);
            return go;
        }

        /// <summary>Destroys every scene object, the newest first (later objects tend to lean on earlier ones,
        /// such as the game's singletons, in their OnDestroy).</summary>
        static void DestroyAllRoots()
        {
            GameObject[] all = s_GameObjects.ToArray();
            for (int i = all.Length - 1; i >= 0; i--)
            {
                if (!all[i].m_Destroyed && all[i].transform.m_Parent is null)
                {
                    DestroyNow(all[i]);
                }
            }
        }

        /// <summary>Queues an action to run on the main thread at the start of the next frame (thread-safe).</summary>
        public static void RunOnMainThread(Action action)
        {
            lock (s_MainThreadQueue)
            {
                s_MainThreadQueue.Add(action);
            }
        }

        static void RunMainThreadQueue()
        {
            Action[] actions;
            lock (s_MainThreadQueue)
            {
                actions = s_MainThreadQueue.ToArray();
                s_MainThreadQueue.Clear();
            }
            foreach (Action a in actions)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
            }
        }

        static void Broadcast(string message, object value)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
                {
                    Messages.Call(mb, message, value, value != null, out bool _);
                }
            }
        }

        // ---- exceptions ----

        /// <summary>Logs an exception a script threw, as the engine does, and keeps the loop going.</summary>
        internal static void ReportException(Exception e)
        {
            ExceptionCount++;
            LastException = e;
            Debug.LogException(e);
            if (RethrowExceptions)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
            }
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
            if (go.m_Scene == null)
            {
                go.m_Scene = SceneManager.ActiveSceneData;
            }
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed)
                {
                    yield return go;
                }
            }
        }

        /// <summary>Active objects (or components on active objects) of the type, in creation order.</summary>
        internal static IEnumerable<Object> FindActiveObjects(Type type, bool firstOnly)
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    if (firstOnly)
                    {
                        yield break;
                    }
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                        if (firstOnly)
                        {
                            yield break;
                        }
                    }
                }
            }
        }

        /// <summary>Every live object: scene objects (active or not), prefab templates and their components.</summary>
        internal static List<Object> AllObjects()
        {
            List<Object> all = new List<Object>();
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed)
                {
                    all.Add(go);
                    foreach (Component c in go.m_Components)
                    {
                        if (!c.m_Destroyed)
                        {
                            all.Add(c);
                        }
                    }
                }
            }
            return all;
        }

        // ---- components and activation ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (type == typeof(Transform))
            {
                return go.transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && go.GetComponent(needed) == null)
                    {
                        AddComponent(go, needed);
                    }
                }
            }
            Component c = CreateComponent(type, go);
            if (c is MonoBehaviour mb && go.activeInHierarchy)
            {
                Wake(mb);
            }
            return c;
        }

        /// <summary>Makes the component object and attaches it, without waking it.</summary>
        internal static Component CreateComponent(Type type, GameObject go)
        {
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            return c;
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Awoken || mb.m_Destroyed)
            {
                return;
            }
            mb.m_Awoken = true;
            s_Behaviours.Add(mb);
            CallMessage(mb, MessageKind.Awake);
            if (!mb.m_Destroyed && mb.enabled && mb.m_GameObject.activeInHierarchy && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                CallMessage(mb, MessageKind.OnEnable);
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.m_Awoken || mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                CallMessage(mb, MessageKind.OnEnable);
            }
            else if (!mb.enabled && mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                CallMessage(mb, MessageKind.OnDisable);
            }
        }

        /// <summary>After SetActive or SetParent: wakes/enables or disables the scripts below the object.</summary>
        internal static void OnHierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive)
            {
                return;
            }
            if (now)
            {
                Activate(go);
            }
            else
            {
                Deactivate(go);
            }
        }

        static void Activate(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    if (!mb.m_Awoken)
                    {
                        Wake(mb);
                    }
                    else if (mb.enabled && !mb.m_OnEnableCalled && go.activeInHierarchy)
                    {
                        mb.m_OnEnableCalled = true;
                        CallMessage(mb, MessageKind.OnEnable);
                    }
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                Activate(child.m_GameObject);
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    if (mb.m_OnEnableCalled)
                    {
                        mb.m_OnEnableCalled = false;
                        CallMessage(mb, MessageKind.OnDisable);
                    }
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                Deactivate(child.m_GameObject);
            }
        }

        // ---- messages of the loop ----

        internal enum MessageKind
        {
            Awake,
            OnEnable,
            Start,
            FixedUpdate,
            Update,
            LateUpdate,
            OnDisable,
            OnDestroy,
        }

        static readonly string[] s_MessageNames = Enum.GetNames(typeof(MessageKind));
        static readonly Dictionary<Type, MethodInfo[]> s_MessageTables = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo GetMessage(Type type, MessageKind kind)
        {
            if (!s_MessageTables.TryGetValue(type, out MethodInfo[] table))
            {
                table = new MethodInfo[s_MessageNames.Length];
                for (int i = 0; i < table.Length; i++)
                {
                    table[i] = Messages.FindParameterless(type, s_MessageNames[i]);
                }
                s_MessageTables[type] = table;
            }
            return table[(int)kind];
        }

        static void CallMessage(MonoBehaviour mb, MessageKind kind)
        {
            MethodInfo m = GetMessage(mb.GetType(), kind);
            if (m == null)
            {
                return;
            }
            object result = Messages.Invoke(mb, m, null);
            if (kind == MessageKind.Start && result is System.Collections.IEnumerator routine && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                Coroutines.Start(mb, routine);
            }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started && !mb.m_Destroyed && mb.m_OnEnableCalled)
                {
                    mb.m_Started = true;
                    CallMessage(mb, MessageKind.Start);
                }
            }
        }

        static void CallOnAll(MessageKind kind)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started && !mb.m_Destroyed && mb.m_OnEnableCalled)
                {
                    CallMessage(mb, kind);
                }
            }
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || mb.m_Invokes.Count == 0)
                {
                    continue;
                }
                foreach (InvokeEntry e in mb.m_Invokes.ToArray())
                {
                    if (mb.m_Destroyed || !mb.m_Invokes.Contains(e) || Time.time < e.DueTime)
                    {
                        continue;
                    }
                    if (e.RepeatRate > 0f)
                    {
                        e.DueTime += e.RepeatRate;
                        if (e.DueTime < Time.time)
                        {
                            e.DueTime = Time.time + e.RepeatRate;
                        }
                    }
                    else if (e.RepeatRate == 0f)
                    {
                        e.DueTime = Time.time + Time.deltaTime;
                    }
                    else
                    {
                        mb.m_Invokes.Remove(e);
                    }
                    Messages.Call(mb, e.MethodName, null, false, out bool found);
                    if (!found)
                    {
                        Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + e.MethodName + " couldn't be called.");
                    }
                }
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_TimedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj.m_DestroyPending)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (!(obj is GameObject) && !(obj is Component))
            {
                DestroyNow(obj);
                return;
            }
            obj.m_DestroyPending = true;
            s_DestroyQueue.Add(obj);
        }

        static void RunTimedDestroys()
        {
            foreach (KeyValuePair<Object, float> entry in s_TimedDestroys.ToArray())
            {
                if (Time.time >= entry.Value)
                {
                    s_TimedDestroys.Remove(entry);
                    if (!Object.IsNullOrDestroyed(entry.Key))
                    {
                        QueueDestroy(entry.Key);
                    }
                }
            }
        }

        internal static void ProcessDestroyQueue()
        {
            while (s_DestroyQueue.Count > 0)
            {
                Object obj = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                if (!obj.m_Destroyed)
                {
                    DestroyNow(obj);
                }
            }
        }

        /// <summary>Destroys at once: OnDisable and OnDestroy of the scripts (children too), then the object compares equal to null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                DestroyTree(go);
                Transform parent = go.transform.m_Parent;
                if (!(parent is null))
                {
                    parent.m_Children.Remove(go.transform);
                    go.transform.m_Parent = null;
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                DestroyComponent(c);
                c.m_GameObject?.m_Components.Remove(c);
            }
            else
            {
                obj.m_Destroyed = true;
                obj.OnObjectDestroyed();
            }
        }

        /// <summary>Destroys the object and everything below it: first the scripts' OnDestroy, parents before
        /// children, while the whole tree still exists (a parent's OnDestroy may still reach its children), then
        /// every object and component of the tree compares equal to null.</summary>
        static void DestroyTree(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    ReleaseComponent(c);
                }
            }
            foreach (GameObject g in tree)
            {
                if (g.m_Destroyed)
                {
                    continue;
                }
                foreach (Component c in g.m_Components.ToArray())
                {
                    MarkDestroyed(c);
                }
                g.m_Destroyed = true;
                s_GameObjects.Remove(g);
                g.OnObjectDestroyed();
            }
        }

        static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                CollectTree(child.m_GameObject, into);
            }
        }

        static void DestroyComponent(Component c)
        {
            ReleaseComponent(c);
            MarkDestroyed(c);
        }

        /// <summary>OnDisable (if enabled) and OnDestroy (if it woke) of a script; its coroutines and Invokes stop.</summary>
        static void ReleaseComponent(Component c)
        {
            if (c.m_Destroyed || !(c is MonoBehaviour mb))
            {
                return;
            }
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                CallMessage(mb, MessageKind.OnDisable);
            }
            mb.StopAllCoroutines();
            mb.m_Invokes.Clear();
            if (s_Behaviours.Remove(mb))
            {
                CallMessage(mb, MessageKind.OnDestroy);
            }
        }

        static void MarkDestroyed(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            c.m_Destroyed = true;
            c.OnObjectDestroyed();
        }
    }
}
