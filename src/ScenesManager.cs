/*
 * Drives scene changes through a state machine that advances at most one state per Update call, so
 * a full change spans many frames. Callers only record a target with ChangeScene. From IDLE the
 * machine fades a curtain in, unloads the current scene, cleans memory, loads the target
 * additively next to a persistent ShareScene, activates it and fades the curtain out. Subscribers
 * receive OnSceneClose, OnLevelStaticManagers and OnSceneLoad with BEGIN, PROGRESS and END phases
 * in a fixed order along that path. The class also remembers the last main or map scene for
 * returning, tracks pause and reset state, and turns an unhandled Escape into minimizing the app.
 */
using System;
using static BattleManager;
using static DataManager;
using static BIManager;
using static CastleManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Usefull;

public class ScenesManager : BaseSingletonObject
{
    #region Fields
    public enum ESceneType
    {
        SCENE_NONE = 0,
        SCENE_APPLICATION_START = 1,
        SCENE_MAIN = 2,
        SCENE_BATTLE = 3,
        SCENE_MAP = 4,
        SCENE_OTHER = 5,
        SCENE_WHATS_NEW = 6,
        SCENE_REPLAY = 7,
        SCENE_RESTART = 8,
        SCENE_SCOUT = 9,
    }

    private enum EState
    {
        IDLE = 0,
        CURTAINFADEIN = 1,
        WAITFORCURTAINFADEIN = 2,
        PRECLOSE = 3,
        CLOSE = 4,
        PREPARE_LOAD_DATA = 5,
        PREPARE_RESOURCES_START = 6,
        PREPARE_RESOURCES_PROGRESS = 7,
        LOAD = 8,
        LOADING = 9,
        POSTLOAD_BEGIN = 10,
        POSTLOAD_PROGRESS = 11,
        POSTLOAD_END = 12,
        BUILDSTATICBATCHER = 13,
        CURTAINFADEOUT = 14,
        WAITONEFRAMEANDCALLEND = 15,
    };

    public enum EApplicationLaunchType
    {
        IS_FIRST_LAUNCH = 0,
        IS_PAUSED = 1,
        IS_LAUNCH_FROM_BACKGROUND = 2,
    };

    public enum LevelStatePhase
    {
        BEGIN = 0,
        PROGRESS = 1,
        END = 2,
    };

    public delegate void LevelStateCallback(ESceneType scene, LevelStatePhase phase);

    /// <summary>
    /// Each event starts with a no-op handler, so the state machine can raise it without a null
    /// check.
    /// </summary>
    public event LevelStateCallback OnSceneLoad = (scene, phase) => { };

    public event LevelStateCallback OnSceneClose = (scene, phase) => { };

    public event LevelStateCallback OnLevelStaticManagers = (scene, phase) => { };

    public bool IsSharedSceneLoaded;

    public EApplicationLaunchType ApplicationLaunchType
    {
        get;
        private set;
    }

    public bool IsApplicationResetting
    {
        get;
        private set;
    }

    /// <summary>
    /// Set when the profile reports an application update. It is consumed once by
    /// ChangeToNextSceneAfterApplicationStart to show the what's-new scene.
    /// </summary>
    private bool _changeToWhatsNewScene;

    private EState _state;
    private ESceneType _targetSceneToLoad;
    private ESceneType _currentScene;
    /// <summary>
    /// Last MAIN or MAP scene left behind, used by ReturnToBaseScene. Leaving any other scene type
    /// never overwrites it.
    /// </summary>
    private ESceneType _returnScene;

    private AsyncOperation _sceneLoadOperation;
    private const float _CURTAIN_FADE_TIME_SEC = 0.15f;

    private DateTime _loadingTime;

    private DateTime _preloadTime;

    /// <summary>
    /// These two flags split Escape handling over two frames; see Update.
    /// </summary>
    private bool checkIfEscapeHandledByCurrentPopup = false;
    private bool thereWasAPopup = false;

    #endregion

    public ScenesManager()
    {
        _returnScene = ESceneType.SCENE_MAIN;
        _currentScene = ESceneType.SCENE_APPLICATION_START;
        _targetSceneToLoad = ESceneType.SCENE_NONE;

        ApplicationLaunchType = EApplicationLaunchType.IS_FIRST_LAUNCH; 
    }

    ~ScenesManager()
    {
    }

    protected override void InitInternal()
    {
        base.InitInternal();

        // Subscribed here and removed in DeinitInternal, which skips the removal when Singleton is
        // no longer valid.
        Singleton.DataManager.ProfileManager.OnApplicationUpdate += OnApplicationUpdate;
    }

    protected override void DeinitInternal()
    {
        if (Singleton.IsValid)
        {
            Singleton.DataManager.ProfileManager.OnApplicationUpdate -= OnApplicationUpdate;
        }

        _returnScene = ESceneType.SCENE_MAIN;

        base.DeinitInternal();
    }


    private void OnApplicationUpdate(float previousVersion)
    {
        _changeToWhatsNewScene = true;
    }

    public ESceneType GetSceneType()
    {
        return _currentScene;
    }
    #region Public methods

    public void ChangeToNextSceneAfterApplicationStart()
    {
        // Treats the current scene as the start scene again, so the IDLE branch leaves it through
        // the curtain and unload path.
        _returnScene = ESceneType.SCENE_MAIN;
        _currentScene = ESceneType.SCENE_APPLICATION_START;

        if (_changeToWhatsNewScene == true)
        {
            ChangeScene(ESceneType.SCENE_WHATS_NEW);
            _changeToWhatsNewScene = false;
        }
        else
        {
            ChangeScene(ESceneType.SCENE_MAIN);
        }
    }

    public void ChangeScene(ESceneType sceneType)
    {
        // A reset stays flagged until the main scene is requested. Requesting any other scene,
        // including the start scene, leaves the flag on.
        if (IsApplicationResetting && sceneType == ESceneType.SCENE_MAIN)
        {
            IsApplicationResetting = false;
        }

        // Only records the request; Update picks it up from IDLE. A second call before then simply
        // replaces the target.
        _targetSceneToLoad = sceneType;
    }

    public void ReturnToBaseScene()
    {
        // Falls back to MAIN when no return scene is known or the player is already on it. For
        // example, current MAP with return MAP gives MAIN.
        if (_returnScene != ESceneType.SCENE_NONE && _currentScene != _returnScene)
        {
            ChangeScene(_returnScene);
        }
        else
        {
            ChangeScene(ESceneType.SCENE_MAIN);
        }
    }

    public ESceneType GetReturnSceneType()
    {
        if (_returnScene == ESceneType.SCENE_MAIN || _returnScene == ESceneType.SCENE_MAP)
        {
            return _returnScene;
        }
        return ESceneType.SCENE_MAIN;
    }

    /// <summary>
    /// Battle and recording are stopped only when a battle is in progress. The queued start scene
    /// is then loaded by Update like any other change.
    /// </summary>
    public void ResetApplication()
    {
        IsApplicationResetting = true;

        if (Singleton.GameManager.IsBattleInProgress())
        {
            Singleton.GameManager.DisableGameManager();

            if (Singleton.ReplayManager.IsRecording)
            {
                Singleton.ReplayManager.StopRecording();
            }
        }

        Singleton.ServerManager.StopServerManager();

        Singleton.CastleManager.SetCastleSource(CastleManager.CastleSource.CASTLE_FROM_PROFILE);

        Singleton.ScenesManager.ChangeScene(ESceneType.SCENE_APPLICATION_START);
    }

    public void OnApplicationPause(bool pause)
    {
        // Resume becomes LAUNCH_FROM_BACKGROUND only after a recorded pause, so a resume callback
        // at first start keeps IS_FIRST_LAUNCH.
        if (pause == false)
        {
            if (ApplicationLaunchType == EApplicationLaunchType.IS_PAUSED)
            {
                ApplicationLaunchType = EApplicationLaunchType.IS_LAUNCH_FROM_BACKGROUND;
            }
        }
        else
        {
            ApplicationLaunchType = EApplicationLaunchType.IS_PAUSED;
        }
    }

    #endregion Public methods


    public void AllItemsLoaded()
    {
        // Has an effect only while in POSTLOAD_PROGRESS, that is, from inside an OnSceneLoad
        // PROGRESS handler. The state machine moves on to POSTLOAD_END itself right afterwards
        // anyway.
        if (_state == EState.POSTLOAD_PROGRESS)
        {
            ChangeSceneLoadPhase(EState.POSTLOAD_END);
        }
    }

    public bool IsSceneInIdleState()
    {
        return _state == EState.IDLE;
    }

    /// <summary>
    /// Called one frame after Escape. A popup that was open then and is gone now took the Escape,
    /// so the app stays. With no popup, a popup still open, or no popup system, the app is
    /// minimized.
    /// </summary>
    private bool ShouldMinimizeApp()
    {
        if (Singleton.GuiManager.Popups == null)
        {
            return true;
        }
        if (thereWasAPopup == true && Singleton.GuiManager.Popups.currentPopup == null)
        {
            return false;
        }
        return true;
    }

    #region State machine

    public void Update()
    {
        // On the key-up frame, only note whether a popup was open. The check waits one frame so
        // the popup can react to Escape first.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            checkIfEscapeHandledByCurrentPopup = true;
            thereWasAPopup = false;
            if (Singleton.GuiManager.Popups != null && Singleton.GuiManager.Popups.currentPopup != null)
            {
                thereWasAPopup = true;
            }
        }
        else if (checkIfEscapeHandledByCurrentPopup == true)
        {
            if (ShouldMinimizeApp())
            {
                Usefull.Native.Android.MoveTaskToBack();
            }
            checkIfEscapeHandledByCurrentPopup = false;
        }
        // Each case does one step and sets the next state, so the next step runs on the following
        // Update.
        switch (_state)
        {
            case EState.IDLE:
                {
                    if (_targetSceneToLoad != ESceneType.SCENE_NONE)
                    {
                        // Without a current scene there is nothing to unload or cover, so the
                        // curtain and the close events are skipped.
                        if (_currentScene != ESceneType.SCENE_NONE)
                        {
                            ChangeSceneLoadPhase(EState.CURTAINFADEIN);
                        }
                        else
                        {
                            ChangeSceneLoadPhase(EState.CLOSE);
                        }
                    }
                }
                break;

            case EState.CURTAINFADEIN:
                {
                    // If the scene to unload is not loaded, the app is reset, which queues the
                    // start scene. The close events and the curtain are then skipped.
                    if (SceneManager.GetSceneByName(GetSceneName(_currentScene)).IsValid() == false)
                    {
                        Debug.LogWarning("Try to unload Scene, but scene isn't exists, scene: " + _currentScene);
                        ResetApplication();
                        ChangeSceneLoadPhase(EState.CLOSE);
                        return;
                    }

                    // OnSceneClose BEGIN fires while the old scene still exists. Its END fires two
                    // Update calls later in PRECLOSE, after the unload request.
                    OnSceneClose(_currentScene, LevelStatePhase.BEGIN);
                    Debug.Log("Unload Scene: " + _currentScene);
                    SceneManager.UnloadScene(GetSceneName(_currentScene));

                    // The curtain sits in ShareScene, so unloading the current scene does not
                    // remove it.
                    GetCurtainObject().GetComponent<Curtain>().ShowCurtain(_currentScene, _targetSceneToLoad, 0.2f);

                    SoundManager.PlaySFX(SoundManager.Load("fxGuiLoadingScreen"), false, false, 0f, float.MaxValue, float.MaxValue,
                        new Vector3(), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);

                    ChangeSceneLoadPhase(EState.WAITFORCURTAINFADEIN);
                }
                break;

            case EState.WAITFORCURTAINFADEIN:
                ChangeSceneLoadPhase(EState.PRECLOSE);
                break;

            case EState.PRECLOSE:
                OnSceneClose(_currentScene, LevelStatePhase.END);
                OnLevelStaticManagers(_currentScene, LevelStatePhase.END);
                ChangeSceneLoadPhase(EState.CLOSE);
                break;

            case EState.CLOSE:
                {
                    // Start time for the total loading time logged in CURTAINFADEOUT.
                    _loadingTime = DateTime.Now;

                    // Runs before _currentScene is switched, so it checks the outgoing scene.
                    CleanUp();

                    ChangeSceneLoadPhase(EState.PREPARE_LOAD_DATA);
                }
                break;

            case EState.PREPARE_LOAD_DATA:
                {
                    // Remember MAIN or MAP before it is replaced. For example, going from MAP to
                    // BATTLE leaves _returnScene at MAP for ReturnToBaseScene.
                    if (_currentScene == ESceneType.SCENE_MAIN || _currentScene == ESceneType.SCENE_MAP)
                    {
                        _returnScene = _currentScene;
                    }

                    _currentScene = _targetSceneToLoad;

                    ChangeSceneLoadPhase(EState.PREPARE_RESOURCES_START);
                }
                break;

            case EState.PREPARE_RESOURCES_START:
                {
                    _preloadTime = DateTime.Now;

                    ChangeSceneLoadPhase(EState.PREPARE_RESOURCES_PROGRESS);
                }
                break;

            case EState.PREPARE_RESOURCES_PROGRESS:
                {
                    ChangeSceneLoadPhase(EState.LOAD);
                    DebugUtils.Log("resource preload time: " + (DateTime.Now - _preloadTime).TotalMilliseconds + "[ms]");
                }
                break;

            case EState.LOAD:
                {
                    // Any loaded scene other than ShareScene at this point is a leftover. The
                    // first one found is unloaded, counted and reported, and the method returns,
                    // so the check repeats on the next Update before loading.
                    if (SceneManager.sceneCount > 1)
                    {
                        for (int i = 0; i < SceneManager.sceneCount; i++)
                        {
                            if (SceneManager.GetSceneAt(i).name != "ShareScene")
                            {
                                DebugUtils.LogWarning("ScenesManager: Load Scene - Scene " + SceneManager.GetSceneAt(i).name + " is still loaded");
                                Debug.Log("Try to unload Scene: " + _currentScene);
                                SceneManager.UnloadScene(SceneManager.GetSceneAt(i));
                                _bTwoScenesLoaded++;
                                Singleton.BIManager.LogEvent(BIManager.ERROR_STATE_BAEVENT.TWO_SCENES_LOADED_AT_THE_SAME_TIME, "OCURED", _bTwoScenesLoaded.ToString());
                                return;
                            }
                        }
                    }

                    // Once leftovers have been removed, one FIXED event is logged and the counter
                    // is cleared.
                    if (_bTwoScenesLoaded > 0)
                    {
                        Singleton.BIManager.LogEvent(BIManager.ERROR_STATE_BAEVENT.TWO_SCENES_LOADED_AT_THE_SAME_TIME, "FIXED", "0");
                        _bTwoScenesLoaded = 0;
                    }

                    Debug.Log("Load Scene Async: " + _targetSceneToLoad);
                    // Additive mode keeps ShareScene and its curtain loaded alongside the new
                    // scene.
                    _sceneLoadOperation = SceneManager.LoadSceneAsync(GetSceneName(_targetSceneToLoad), LoadSceneMode.Additive);
                    _sceneLoadOperation.allowSceneActivation = true;
                    // Cleared once the load has started, so a ChangeScene call made during
                    // loading is not lost and starts a new cycle from IDLE.
                    _targetSceneToLoad = ESceneType.SCENE_NONE;

                    ChangeSceneLoadPhase(EState.LOADING);
                }
                break;

            case EState.LOADING:
                // Polled once per Update until the async load finishes.
                if (_sceneLoadOperation.isDone == true)
                {
                    ChangeSceneLoadPhase(EState.POSTLOAD_BEGIN);
                }
                break;

            case EState.POSTLOAD_BEGIN:
                {
                    // The new scene is made active before any handlers run, so objects they create
                    // go into it.
                    SceneManager.SetActiveScene(SceneManager.GetSceneByName(GetSceneName(_currentScene)));
                    // Static managers get BEGIN before the scene listeners do.
                    OnLevelStaticManagers(_currentScene, LevelStatePhase.BEGIN);
                    OnSceneLoad(_currentScene, LevelStatePhase.BEGIN);

                    SoundConnection bundleConnection = SoundManager.GetSoundConnectionForThisLevel(GetSceneName(_currentScene));
                    if (bundleConnection != null && GetSceneName(_currentScene) != "ShareScene")
                    {
                        SoundManager.PlayConnection(bundleConnection, false);
                    }
                    ChangeSceneLoadPhase(EState.POSTLOAD_PROGRESS);
                }
                break;

            case EState.POSTLOAD_PROGRESS:
                OnSceneLoad(_currentScene, LevelStatePhase.PROGRESS);
                ChangeSceneLoadPhase(EState.POSTLOAD_END);
                break;

            case EState.POSTLOAD_END:
                {
                    // A second collection after loading, alongside the one in CleanUp.
                    System.GC.Collect();
                    ChangeSceneLoadPhase(EState.CURTAINFADEOUT);
                    PrintTextures("BEGIN");
                }
                break;

            case EState.CURTAINFADEOUT:
                    DebugUtils.Log("Total loading time: " + (DateTime.Now - _loadingTime).TotalMilliseconds + "[ms]");
                    // Uses the cached Curtain field, so GetCurtainObject must have run in an
                    // earlier state or cycle.
                    Curtain.GetComponent<Curtain>().HideCurtain(0.2f);
                    ChangeSceneLoadPhase(EState.WAITONEFRAMEANDCALLEND);
                    SoundManager.PlaySFX(SoundManager.Load("fxGuiLoadingScreen"), false, false, 0f, float.MaxValue, float.MaxValue,
                        new Vector3(), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
                    break;

            case EState.WAITONEFRAMEANDCALLEND:
                // IDLE is set before the END event, so handlers see the load as finished and any
                // ChangeScene they make starts on the next Update.
                ChangeSceneLoadPhase(EState.IDLE);
                OnSceneLoad(_currentScene, LevelStatePhase.END);
                PrintTextures("END");
                break;
        }

    }

    #endregion

    private void CleanUp(bool changeToLevelClear = true)
    {
        // When there is no current scene, nothing from an earlier scene is loaded, so the unload
        // and the collection are skipped.
        if (_currentScene != ESceneType.SCENE_NONE)
            {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }

    private void PrintTextures(string info)
    {
        // Does nothing unless the texture-logging setting is on. Output goes to the error
        // handler's log file.
        if (!Singleton.ApplicationSettings.GetBool(ApplicationSettingsManager.Settings.b_logTexturesInMemory))
            return;

        string texturesNameList = LeaksUtils.ListTexturesInMemory(GetSceneName(_currentScene), false);
        string stringToLog = _currentScene.ToString() + " " + info + " " + texturesNameList;
        Singleton.ErrorHandler.AppendToLogFile(stringToLog);
    }

    /// <summary>
    /// Calls to this method are removed at compile time unless DEBUG_SCENE_MANAGER is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_SCENE_MANAGER")]
    private void PrintReport(string info)
    {
        LeaksUtils.ListResourcesOfType(typeof(Texture2D), info);
        UnityEngine.Object[] resources = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
        LeaksUtils.FindReverseDependeniesForAllObjectsOfType<Texture2D>(ref resources);
    }

    public bool IsLoadInProgress()
    {
        return _state != EState.IDLE;
    }

    private void ChangeSceneLoadPhase(EState newState)
    {
        _state = newState;
    }

    public bool IsAnyGameScene()
    {
        if (_currentScene == ESceneType.SCENE_MAIN 
            || _currentScene == ESceneType.SCENE_MAP
            || _currentScene == ESceneType.SCENE_BATTLE
            || _currentScene == ESceneType.SCENE_REPLAY
            || _currentScene == ESceneType.SCENE_SCOUT)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool IsCurrentSceneFullyLoaded()
    {
        return _state == EState.IDLE;
    }

    /// <summary>
    /// Maps scene types to Unity scene names. SCENE_NONE and SCENE_OTHER have no name and yield an
    /// empty string.
    /// </summary>
    private string GetSceneName(ESceneType sceneType)
    {
        switch (sceneType)
        {
            case ESceneType.SCENE_APPLICATION_START:
                return "applicationStart";
            case ESceneType.SCENE_MAIN:
                return "mainScene";
            case ESceneType.SCENE_BATTLE:
                return "battleScene";
            case ESceneType.SCENE_MAP:
                return "mapScene";
            case ESceneType.SCENE_WHATS_NEW:
                return "whatsNewScene";
            case ESceneType.SCENE_REPLAY:
                return "replayScene";
            case ESceneType.SCENE_OTHER:
                break;
            case ESceneType.SCENE_RESTART:
                return "restartScene";
            case ESceneType.SCENE_SCOUT:
                return "scoutScene";
        }
        return string.Empty;
    }

    /// <summary>
    /// Counts the leftover scenes unloaded in LOAD since the last FIXED report.
    /// </summary>
    private int _bTwoScenesLoaded = 0;

    private GameObject Curtain = null;
    /// <summary>
    /// Lazily finds the root object named Curtain in ShareScene and caches it. If none exists, one
    /// is created from the Curtains prefab, moved into ShareScene so scene unloads keep it, and
    /// hidden at once.
    /// </summary>
    private GameObject GetCurtainObject()
    {
        if (Curtain == null)
        {
            GameObject[] SharedScenes = SceneManager.GetSceneByName("ShareScene").GetRootGameObjects();
            for (int i = 0; i < SharedScenes.Length; ++i)
            {
                if (SharedScenes[i].name == "Curtain")
                {
                    Curtain = SharedScenes[i];
                    break;
                }
            }
            if (Curtain == null)
            {
                DebugUtils.LogWarning("There was no curtain found! Creating another instance!");
                Curtain = GameObject.Instantiate(Resources.Load("Prefabs/Curtains/Curtain")) as GameObject;
                Curtain.name = "Curtain";
                SceneManager.MoveGameObjectToScene(Curtain, SceneManager.GetSceneByName("ShareScene"));
                Curtain.GetComponent<Curtain>().HideCurtain(0);
            }
        }
        return Curtain;
    }
}
