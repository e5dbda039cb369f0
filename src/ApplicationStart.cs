/*
 * Drives the boot sequence from one MonoBehaviour. Start either creates the global singleton and
 * call-state bridge objects or reinitializes the existing singleton. Update then polls each frame
 * until the services, caching, iCloud sync and the additively loaded ShareScene are ready, and
 * then posts a login/init request. The reply installs the balconomy, profile, token and
 * credentials, while a three-second fake progress timer runs alongside it; the scene change
 * happens only after both have finished, triggered by whichever ends second. Init errors branch by
 * type into a credential reset and retry, a delayed retry, a restart prompt or a log entry.
 */
using System;
using System.IO;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class ApplicationStart : MonoBehaviour
{
    public LoadingSceneLayout loadingLayoutRef;
    public GameObject SingletonGORef;
    public GameObject CallStateBridgeGORef;

    /// <summary>
    /// Set when the ShareScene load is issued, so later frames wait on _shareSceneLoadOperation
    /// instead of issuing the load again.
    /// </summary>
    private bool _bSharedSceneIsLoading;
    /// <summary>
    /// Once set, Update returns before any loading or login work and leaves the restart scene
    /// change to take over.
    /// </summary>
    private bool _launchNotSupportedScene = false;
    private bool _loginInProgress = false;
    private bool _bInitOnce;
    private bool _bFirstInit;
    private AsyncOperation _shareSceneLoadOperation;
    private Timer fakeProgress = new Timer();
    private bool _loadingStarted;
    /// <summary>
    /// With _overrideSceneChange this forms a rendezvous: the init reply sets this flag, the timer
    /// sets _overrideSceneChange if the reply is not in yet, and whichever arrives second calls
    /// ChangeToNextScene.
    /// </summary>
    private bool _profileAndBalconomyInitDone;
    private bool _overrideSceneChange;
    
    void Start()
    {
        // A valid singleton means this scene was entered again after the app was already running,
        // so the existing services are reinitialized instead of being created a second time.
        _bFirstInit = !Singleton.IsValid;

        if (!_bFirstInit)
        {
            Singleton.Instance.Reinitialize();
        }

        if (_bFirstInit)
        {
            Instantiate(SingletonGORef);
        }

        if (_bFirstInit)
        {
            Instantiate(CallStateBridgeGORef);
        }
    }

    void OnDestroy()
    {
        // Detaches the timer callback so a timer that fires after this object is destroyed does
        // not call into it.
        if (fakeProgress != null)
        {
            fakeProgress.OnTimeElapsed -= new Timer.OnTimeElapsedHandler(OnFakeProgressTimerFinish);
        }
    }

    public void StartApplication()
    {
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = 120;

        // Stored URL parameters are dropped on each start, so nothing from an earlier launch
        // carries over.
        PlayerPrefs.DeleteKey("urlparameters");

        // On an unsupported device the flag makes Update stop early, and SetupDebug is skipped.
        if (!Singleton.DataViewer.DeviceData.IsThisDeviceSupported())
        {
            _launchNotSupportedScene = true;
            Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_RESTART);
            return;
        }

        SetupDebug();
    }


    private void SetupDebug()
    {
        // The memory-info overlay is created only when that setting is true; it defaults to off.
        if (Singleton.ApplicationSettings.GetBool(ApplicationSettingsManager.Settings.b_showMemInfo, false))
            GameObject.Instantiate(Resources.Load("Prefabs/Common/debugMemInfo"));
    }
    
    void Update()
    {
        // The singleton objects spawned in Start may not be valid until a later frame, so all work
        // waits for them.
        if (!Singleton.IsValid)
            return;

        // StartApplication runs only on the first launch and only once; a reinitialized run skips
        // the device check and debug setup.
        if (_bFirstInit && !_bInitOnce)
        {
            DebugUtils.Log("Start Application");
            StartApplication();
            _bInitOnce = true;
        }

        if (_launchNotSupportedScene)
        {
            return;
        }

        // Runs once: it shows the loading layout, starts the three-second timer and blocks input
        // until login begins.
        if (!_loadingStarted)
        {
            _loadingStarted = true;
            loadingLayoutRef.Activate(true);
            fakeProgress.Start(3.0f);
            fakeProgress.OnTimeElapsed += new Timer.OnTimeElapsedHandler(OnFakeProgressTimerFinish);
            Singleton.InputHandler.DisableInput();
        }

        if (!Caching.ready)
            return;

        if (iCloudHelper.DuringSync)
            return;

        // The bar shows the fake timer's fraction rather than real loading work; for example, 1.5
        // s into the 3.0 s count gives 0.5.
        loadingLayoutRef.UpdateLoadingProgressBar(fakeProgress.TimeFromStart / fakeProgress.TimeToCount);

        if (_bFirstInit)
        {
            // The first frame here issues the additive ShareScene load and returns; the next
            // branch then waits on later frames until the operation reports done.
            if (!Singleton.ScenesManager.IsSharedSceneLoaded && !_bSharedSceneIsLoading)
            {
                Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.GAME_START);
                _shareSceneLoadOperation = SceneManager.LoadSceneAsync("ShareScene", LoadSceneMode.Additive);
                _bSharedSceneIsLoading = true;
                return;
            }
            else
                if (!Singleton.ScenesManager.IsSharedSceneLoaded && _shareSceneLoadOperation.isDone)
                {
                    _bSharedSceneIsLoading = false;
                    Singleton.ScenesManager.IsSharedSceneLoaded = true;
                    
                    // The curtain is moved into ShareScene so it belongs to that additive scene,
                    // and it is hidden at once with zero duration.
                    GameObject go = Instantiate(Resources.Load("Prefabs/Curtains/Curtain")) as GameObject;
                    go.name = "Curtain";
                    SceneManager.MoveGameObjectToScene(go, SceneManager.GetSceneByName("ShareScene"));
                    go.GetComponent<BaseControl>().Hide(0f);
                    return;
                }
        }
        else
        {
            // On a re-entry the shared scene is taken as still loaded from the earlier run.
            Singleton.ScenesManager.IsSharedSceneLoaded = true;
        }

        // _loginInProgress lets this block run once per instance; the email is sent empty here,
        // unlike in TryLoginAgain.
        if (Singleton.ScenesManager.IsSharedSceneLoaded && !_loginInProgress)
        {
            Singleton.TimeMachine.SynchronizeUtcTime();
            Singleton.InputHandler.EnableInput();
            _loginInProgress = true;
            
            DataManager.CredentialsManager credentials = Singleton.DataManager.Credentials;

            string json = LoginPasswordData.GetLoginPasswordDataJSON(credentials.Name, string.Empty, credentials.Password);
            Usefull.Request.PostInit(json,
                new ServerRequestComplete(this.OnInitComplete),
                new ServerRequestError(this.OnInitError));
        }
    }
    private void ChangeToNextScene()
    {
        Singleton.BIManager.LogEvent<BIManager.GAME_LAUNCH_FLOW_BAEVENT>(BIManager.GAME_LAUNCH_FLOW_BAEVENT.LOADING_FINISHED);
        Singleton.ScenesManager.ChangeToNextSceneAfterApplicationStart();
    }
    /// <summary>
    /// Handles the first successful init reply. OnInitCompleteAfterError repeats these same steps
    /// for a retried login, so any change must be made in both.
    /// </summary>
    public void OnInitComplete(ServerRequest request)
    {
        InitData initData = request.GetData<InitData>();

        // When the offline flags are set, the received data is written as indented JSON to
        // persistent storage and overwrites any earlier copy.
        if (ServerManager.workOffline_Profile)
        {
            File.WriteAllText(Application.persistentDataPath + "/offlineProfile.json",JsonUtility.ToJson(initData.user, true));
        }

        if (ServerManager.workOffline_Balconomy)
        {
            File.WriteAllText(Application.persistentDataPath + "/offlineBalconomy.json", JsonUtility.ToJson(initData.balconomy, true));
        }

        Singleton.DataManager.BalconomyManager.InstallBalconomy(initData.balconomy);

        // The same token goes to both the server manager and ServerSetup, so both act for the
        // logged-in user.
        Singleton.ServerManager.UserAccessToken = initData.access_token;

        ServerSetup.UserToken = initData.access_token;

        string password = Singleton.DataManager.Credentials.Password;
        // A non-empty password in the reply replaces the stored one before the credentials are
        // saved.
        if (!string.IsNullOrEmpty(initData.password))
        {
            password = initData.password;
        }

        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER").EndInit();
        OneSignal.SendTag("UserObjectId", initData.user._id);

        Singleton.DataManager.Credentials.SaveCloudCredentials(initData.user._id, initData.user.userId, initData.user.email, password, Singleton.DataManager.Credentials.IsSecured);

        // The profile is installed before the user-change event is raised, so listeners see the
        // new user.
        Singleton.DataManager.ProfileManager.InstallProfile(initData.user,false);
        Singleton.ServerManager.RaiseUserChangeEvent();
        Singleton.DataManager.ProfileManager.JSONData.IsLogIn = true;

        Usefull.Request.GetFightHistory(FightNotificationLogic.OnGetFightHistoryComplete);

        _profileAndBalconomyInitDone = true;
        // Moves on only if the fake timer has already run out; otherwise OnFakeProgressTimerFinish
        // does it.
        if (_overrideSceneChange)
        {
            ChangeToNextScene();
        }
    }

    public void OnInitError(ErrorDataJSON error)
    {
        // Error types other than these four get no handling here, so startup stays on the loading
        // screen.
        switch (error.GetGeneralType())
        {
            case ErrorDataJSON.ErrorType.AUTH_FAILED:
                // Stored credentials are wiped and saved before the retry, so TryLoginAgain sends
                // the cleared values.
                Singleton.DataManager.Credentials.ClearCredentials();
                Singleton.DataManager.Credentials.Save();
                TryLoginAgain();
                break;
            case ErrorDataJSON.ErrorType.BATTLE_ONLINE:
                // ResetApplication removes itself from the popup event, so the answer is handled
                // once and returns to the start scene whichever button was chosen.
                Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += ResetApplication;
                Usefull.ShortCalls.ShowCustomMessage(Singleton.TextManager.GetText("MESSAGEPOPUPTITLE_24"),
                    Singleton.TextManager.GetText("MESSAGEPOPUPMASSAGE_14"));
                break;
            case ErrorDataJSON.ErrorType.FORBIDDEN:
                // A fresh timer retries after one second, and every FORBIDDEN reply schedules
                // another retry, with no count limit.
                Timer delayTimer = new Timer();
                delayTimer.OnTimeElapsed += TryLoginAgain;
                delayTimer.Start(1.0f);
                break;
            
            case ErrorDataJSON.ErrorType.VALIDATION_ERROR:
                Debug.LogError("Wrong Application Version");
                break;
        }
    }
    public void ResetApplication(bool buttonState)
    {
        Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= ResetApplication;
        Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_APPLICATION_START);
    }

    private void TryLoginAgain()
    {
        var credentials = Singleton.DataManager.Credentials;

        // Unlike the first request, this one includes the stored email, and its replies go to the
        // AfterError handlers.
        string json = LoginPasswordData.GetLoginPasswordDataJSON(credentials.Name, credentials.Email, credentials.Password);
        Usefull.Request.PostInit(json,
            new ServerRequestComplete(this.OnInitCompleteAfterError),
            new ServerRequestError(this.OnInitErrorAfterError));
    }

    public void OnInitCompleteAfterError(ServerRequest request)
    {
        InitData initData = request.GetData<InitData>();

        if (ServerManager.workOffline_Profile)
        {
            File.WriteAllText(Application.persistentDataPath + "/offlineProfile.json", JsonUtility.ToJson(initData.user, true));
        }

        if (ServerManager.workOffline_Balconomy)
        {
            File.WriteAllText(Application.persistentDataPath + "/offlineBalconomy.json", JsonUtility.ToJson(initData.balconomy, true));
        }

        Singleton.DataManager.BalconomyManager.InstallBalconomy(initData.balconomy);

        Singleton.ServerManager.UserAccessToken = initData.access_token;

        ServerSetup.UserToken = initData.access_token;

        string password = Singleton.DataManager.Credentials.Password;
        if (!string.IsNullOrEmpty(initData.password))
        {
            password = initData.password;
        }

        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER").EndInit();
        OneSignal.SendTag("UserObjectId", initData.user._id);

        Singleton.DataManager.Credentials.SaveCloudCredentials(initData.user._id, initData.user.userId,initData.user.email, password,Singleton.DataManager.Credentials.IsSecured);

        Singleton.DataManager.ProfileManager.InstallProfile(initData.user,false);
        Singleton.ServerManager.RaiseUserChangeEvent();
        Singleton.DataManager.ProfileManager.JSONData.IsLogIn = true;

        Usefull.Request.GetFightHistory(FightNotificationLogic.OnGetFightHistoryComplete);

        _profileAndBalconomyInitDone = true;
        if (_overrideSceneChange)
        {
            ChangeToNextScene();
        }
    }
    public void OnInitErrorAfterError(ErrorDataJSON error)
    {
        switch (error.GetGeneralType())
        {
            case ErrorDataJSON.ErrorType.AUTH_FAILED:
                // A second AUTH_FAILED is only logged, so no further retry follows.
                DebugUtils.LogError("Shouldn't get here!");
                break;
            case ErrorDataJSON.ErrorType.FORBIDDEN:
                Timer delayTimer = new Timer();
                delayTimer.OnTimeElapsed += TryLoginAgain;
                delayTimer.Start(1.0f);
                break;
            
            case ErrorDataJSON.ErrorType.VALIDATION_ERROR:
                Debug.LogError("Wrong Application Version");
                break;
        }
    }

    /// <summary>
    /// Fires when the three-second timer ends; it moves on if init already finished, and otherwise
    /// leaves the move to the init reply.
    /// </summary>
    public void OnFakeProgressTimerFinish()
    {
        if (_profileAndBalconomyInitDone)
        {
            ChangeToNextScene();
        }
        else
        {
            _overrideSceneChange = true;
        }
        // The handler detaches itself so it runs only once.
        fakeProgress.OnTimeElapsed -= new Timer.OnTimeElapsedHandler(OnFakeProgressTimerFinish);
    }
}
