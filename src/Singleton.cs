/*
 * Owns one instance of each game manager and exposes it through a static property, so any code can
 * reach a manager as Singleton.X. Awake records this component as the instance and constructs the
 * managers, but they are initialized only on the first Update, which also keeps the object across
 * scene loads. From the next frame on, Update, FixedUpdate and LateUpdate drive the managers in a
 * fixed order. Reinitialize tears the managers down so the next Update sets them up again, and
 * OnDisable drops every reference. Singleton<T> reaches the same managers by type through
 * reflection.
 */
using UnityEngine;
using System.Collections.Generic;

public class Singleton : MonoBehaviour
{
    /// <summary>
    /// Each manager is stored twice: the instance field is what the lifecycle methods call, and the
    /// static twin backs the public property. Create and DestroyObjects set each pair together.
    /// </summary>
    private ActivityManager       _activityManager   = null;
    private static ActivityManager _activityManagerS = null;
    private AdsManager          _adsManager        = null;
    private static AdsManager     _adsManagerS       = null;
    private AppAchievementManager _appAchievementManager = null;
    private static AppAchievementManager _appAchievementManagerS = null;
    private ApplicationSettingsManager _applicationSettings = null;
    private static ApplicationSettingsManager _applicationSettingsS = null;
    private BattleManager         _battleManager = null;
    private static BattleManager  _battleManagerS  = null;
    private BIManager             _BIManager = null;
    private static BIManager      _BIManagerS = null;
    private CameraManager         _cameraManager  = null;
    private static CameraManager  _cameraManagerS = null;
    private CastleManager         _castleManager      = null;
    private static CastleManager  _castleManagerS     = null;
    private CatapultManager       _catapultManager    = null;
    private static CatapultManager  _catapultManagerS     = null;
    private DataManager           _dataManager   = null;
    private static DataManager    _dataManagerS  = null;
    private DataViewer            _dataViewer    = null;
    private static DataViewer     _dataViewerS   = null;
    private ErrorHandler          _errorHandler     = null;
    private static ErrorHandler   _errorHandlerS    = null;
    private ExternalUtillsManager _externalUtillsManager        = null;
    private static ExternalUtillsManager   _externalUtillsManagerS       = null;
    private GameManager           _gameManager  = null;
    private static GameManager    _gameManagerS = null;
    private GuiManager            _guiManager   = null;
    private static GuiManager     _guiManagerS  = null;
    private InAppManager          _InAppManager = null;
    private static InAppManager   _InAppManagerS = null;
    private InputHandler          _inputHandler     = null;
    private static InputHandler   _inputHandlerS    = null;
    private LeaderboardManager    _leaderboardManager        = null;
    private static LeaderboardManager   _leaderboardManagerS       = null;
    private NotificationManager       _notificationManager        = null;
    private static NotificationManager   _notificationManagerS       = null;
    private ParticleManager       _particleManager  = null;
    private static ParticleManager    _particleManagerS = null;
    private ProjectileManager     _projectileManager     = null;
    private static ProjectileManager _projectileManagerS    = null;
    private RenderPriorityManager _renderPriorityManager          = null;
    private static RenderPriorityManager _renderPriorityManagerS = null;
    private ReplayManager     _replayManager      = null;
    private static ReplayManager _replayManagerS     = null;
    private ResourceManager       _resourceManager      = null;
    private static ResourceManager _resourceManagerS     = null;
    private ScenesManager         _scenesManager  = null;
    private static ScenesManager  _scenesManagerS = null;
    private ServerManager         _serverManager      = null;
    private static ServerManager  _serverManagerS     = null;
    private SharedSceneManager    _sharedSceneManager = null;
    private static SharedSceneManager _sharedSceneManagerS = null;
    private ShoppingMall         _ShoppingMall        = null;
    private static ShoppingMall    _ShoppingMallS       = null;
    private SiEventManager        _siEventManager = null;
    private static SiEventManager _siEventManagerS = null;
    private SoundsManager         _soundsManager      = null;
    private static SoundsManager  _soundsManagerS     = null;
    private StoryManager          _storyManager       = null;
    private static StoryManager   _storyManagerS      = null;
    private SystemAchievementManager      _systemAchievementManager   = null;
    private static SystemAchievementManager _systemAchievementManagerS  = null;
    private TextManager           _textManager  = null;
    private static TextManager    _textManagerS = null;
    private TimeMachine           _timeMachine  = null;
    private static TimeMachine    _timeMachineS = null;

    /// <summary>
    /// Holds the last Singleton whose Awake ran; a second instance's Awake would replace it and,
    /// through Create, replace every static manager.
    /// </summary>
    private static Singleton _instance = null;
    /// <summary>
    /// Set by OnDisable and cleared only by Awake; while it is set, IsValid is false.
    /// </summary>
    private static bool      _isQuitting = false;
    /// <summary>
    /// False until the first Update has run Initialize, and false again after Reinitialize.
    /// </summary>
    private static bool      _isInitialized = false;

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Static properties
    ////////////////////////////////////////////////////////////////////////////////////////////////
    public static ActivityManager ActivityManager
    {
        // These getters return a manager as soon as Awake has run, before it is initialized, and
        // return null after OnDisable. Check IsValid when initialization matters.
        get { return _activityManagerS; }
    }
    public static AdsManager AdsManager
    {
        get { return _adsManagerS; }
    }
    public static AppAchievementManager AppAchievementManager
    {
        get { return _appAchievementManagerS; }
    }
    public static ApplicationSettingsManager ApplicationSettings
    {
        get { return _applicationSettingsS; }
    }
    public static BattleManager BattleManager
    {
        get { return _battleManagerS; }
    }
    public static BIManager BIManager
    {
        get { return _BIManagerS; }
    }
    public static CameraManager CameraManager
    {
        get { return _cameraManagerS; }
    }
    public static CastleManager CastleManager
    {
        get { return _castleManagerS; }
    }
    public static CatapultManager CatapultManager
    {
        get { return _catapultManagerS; }
    }
    public static DataManager DataManager
    {
        get { return _dataManagerS; }
    }
    public static DataViewer DataViewer
    {
        get { return _dataViewerS; }
    }
    public static ErrorHandler ErrorHandler
    {
        get { return _errorHandlerS; }
    }
    public static ExternalUtillsManager ExternalUtillsManager
    {
        get { return _externalUtillsManagerS; }
    }
    public static GameManager GameManager
    {
        get { return _gameManagerS; }
    }
    public static GuiManager GuiManager
    {
        get { return _guiManagerS; }
    }
    public static InAppManager InAppManager
    {
        get { return _InAppManagerS; }
    }
    public static InputHandler InputHandler
    {
        get { return _inputHandlerS; }
    }
    public static LeaderboardManager LeaderboardManager
    {
        get { return _leaderboardManagerS; }
    }
    public static NotificationManager NotificationManager
    {
        get { return _notificationManagerS; }
    }
    public static ParticleManager ParticleManager
    {
        get { return _particleManagerS; }
    }
    public static ProjectileManager ProjectileManager
    {
        get { return _projectileManagerS; }
    }
    public static RenderPriorityManager RenderPriorityManager
    {
        get { return _renderPriorityManagerS; }
    }
    public static ReplayManager ReplayManager
    {
        get { return _replayManagerS; }
    }
    public static ResourceManager ResourceManager
    {
        get { return _resourceManagerS; }
    }
    public static ScenesManager ScenesManager
    {
        get { return _scenesManagerS; }
    }
    public static ServerManager ServerManager
    {
        get { return _serverManagerS; }
    }
    public static SharedSceneManager SharedSceneManager
    {
        get { return _sharedSceneManagerS; }
    }
    public static ShoppingMall ShoppingMall
    {
        get { return _ShoppingMallS; }
    }
    public static SiEventManager SiEventManager
    {
        get { return _siEventManagerS; }
    }
    public static SoundsManager SoundsManager
    {
        get { return _soundsManagerS; }
    }
    public static StoryManager StoryManager
    {
        get { return _storyManagerS; }
    }
    public static SystemAchievementManager SystemAchievementManager
    {
        get { return _systemAchievementManagerS; }
    }
    public static TextManager TextManager
    {
        get { return _textManagerS; }
    }
    public static TimeMachine TimeMachine
    {
        get { return _timeMachineS; }
    }
    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Properties
    ////////////////////////////////////////////////////////////////////////////////////////////////
    public static bool IsValid
    {
        // Example: in the frame between Awake and the first Update, _instance is set but
        // _isInitialized is false, so this is false, and LateUpdate, OnApplicationPause and
        // OnApplicationQuit do nothing.
        get { return ((_isQuitting == false) && (_instance != null) && (_isInitialized)); }
    }

    public static Singleton Instance
    {
        get { return _instance; }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Functions
    ////////////////////////////////////////////////////////////////////////////////////////////////
    private void Awake()
    {
        // Construction happens here and initialization only in Update. Between the two, every
        // static accessor returns a manager whose Initialize has not yet run.
        _instance = this;
        _isQuitting = false;
        _isInitialized = false;
        Create();
    }

    /// <summary>
    /// Only constructs the managers; nothing here calls Initialize.
    /// </summary>
    private void Create()
    {
        Debug.Log("Create Singleton");

        _applicationSettings = new ApplicationSettingsManager();
        _applicationSettingsS = _applicationSettings;
        _renderPriorityManager = new RenderPriorityManager();
        _renderPriorityManagerS = _renderPriorityManager;
        _scenesManager = new ScenesManager();
        _scenesManagerS = _scenesManager;
        _timeMachine = new TimeMachine();
        _timeMachineS = _timeMachine;
        _siEventManager = new SiEventManager();
        _siEventManagerS = _siEventManager;
        _dataManager = new DataManager();
        _dataManagerS = _dataManager;
        _dataViewer = new DataViewer();
        _dataViewerS = _dataViewer;
        _inputHandler = new InputHandler();
        _inputHandlerS = _inputHandler;
        _errorHandler = new ErrorHandler();
        _errorHandlerS = _errorHandler;
        _guiManager = new GuiManager();
        _guiManagerS = _guiManager;
        _particleManager = new ParticleManager();
        _particleManagerS = _particleManager;
        _textManager = new TextManager();
        _textManagerS = _textManager;
        _BIManager = new BIManager();
        _BIManagerS = _BIManager;
        _ShoppingMall = new ShoppingMall();
        _ShoppingMallS = _ShoppingMall;
        _InAppManager = new InAppManager();
        _InAppManagerS = _InAppManager;
        _externalUtillsManager = new ExternalUtillsManager();
        _externalUtillsManagerS = _externalUtillsManager;
        _notificationManager = new NotificationManager();
        _notificationManagerS = _notificationManager;
        _adsManager = new AdsManager();
        _adsManagerS = _adsManager;
        _gameManager = new GameManager();
        _gameManagerS = _gameManager;
        _battleManager = new BattleManager();
        _battleManagerS = _battleManager;
        _cameraManager = new CameraManager();
        _cameraManagerS = _cameraManager;
        _castleManager = new CastleManager();
        _castleManagerS = _castleManager;
        _catapultManager = new CatapultManager();
        _catapultManagerS = _catapultManager;
        _projectileManager = new ProjectileManager();
        _projectileManagerS = _projectileManager;
        _resourceManager = new ResourceManager();
        _resourceManagerS = _resourceManager;
        _storyManager = new StoryManager ();
        _storyManagerS = _storyManager;
        _serverManager = new ServerManager ();
        _serverManagerS = _serverManager;
        _replayManager = new ReplayManager();
        _replayManagerS = _replayManager;
        _activityManager = new ActivityManager ();
        _activityManagerS = _activityManager;
        _sharedSceneManager = new SharedSceneManager ();
        _sharedSceneManagerS = _sharedSceneManager;
        _appAchievementManager = new AppAchievementManager();
        _appAchievementManagerS = _appAchievementManager;
        _leaderboardManager = new LeaderboardManager ();
        _leaderboardManagerS = _leaderboardManager;
        _systemAchievementManager = new SystemAchievementManager ();
        _systemAchievementManagerS = _systemAchievementManager;
        _soundsManager = new SoundsManager ();
        _soundsManagerS = _soundsManager;
    }

    /// <summary>
    /// Order matters here. ScenesManager is initialized before SiEventManager, whose InitInternal
    /// subscribes to a ScenesManager event. DataManager is initialized before SoundsManager, whose
    /// InitInternal reads saved mute flags through Singleton.DataManager. For managers built on
    /// BaseSingletonObject, as SiEventManager and SoundsManager are, a second call deinitializes
    /// before initializing again. This method does not set _isInitialized; only Update does.
    /// </summary>
    public void Initialize()
    {
        Debug.Log("Initialize Singleton");

        _timeMachine.Initialize();
        _applicationSettings.Initialize();
        _textManager.Initialize();
        _inputHandler.Initialize();

        _renderPriorityManager.Initialize ();
        _scenesManager.Initialize();
        _dataManager.Initialize();
        _dataViewer.Initialize();
        _errorHandler.Initialize();
        _serverManager.Initialize();
        _BIManager.Initialize();
        _ShoppingMall.Initialize();
        _InAppManager.Initialize();
        _adsManager.Initialize();
        _externalUtillsManager.Initialize();
        _particleManager.Initialize();
        _guiManager.Initialize();
        _gameManager.Initialize();
        _battleManager.Initialize();
        _cameraManager.Initialize();
        _castleManager.Initialize();
        _catapultManager.Initialize();
        _projectileManager.Initialize();
        _resourceManager.Initialize ();
        _storyManager.Initialize ();
        _replayManager.Initialize ();
        _notificationManager.Initialize();
        _activityManager.Initialize ();
        _appAchievementManager.Initialize();
        _soundsManager.Initialize ();
        _siEventManager.Initialize();
        _sharedSceneManager.Initialize ();
        _leaderboardManager.Initialize ();
        _systemAchievementManager.Initialize ();
    }
    
    /// <summary>
    /// The first call initializes and returns, so managers get their first Update one frame after
    /// Initialize. DontDestroyOnLoad keeps this object, and with it the manager references, across
    /// scene loads. After Reinitialize this branch runs again.
    /// </summary>
    private void Update()
    {
        if (_isInitialized == false)
        {
            Initialize ();
            _isInitialized = true;
            Debug.Log ("Singleton initialized");
            DontDestroyOnLoad (gameObject);
            return;
        }
        
        // SiEventManager.Update runs ahead of most managers, so handler removals queued during the
        // previous frame are applied before those managers update.
        _timeMachine.Update();
        _siEventManager.Update();
        _inputHandler.Update();

        _scenesManager.Update();
        _particleManager.Update ();
        _gameManager.Update();
        _battleManager.Update();
        _castleManager.Update();
        _catapultManager.Update();
        _serverManager.Update ();
        _projectileManager.Update ();
        _activityManager.Update ();
        _sharedSceneManager.Update ();
        _appAchievementManager.Update ();
        _leaderboardManager.Update ();
        _ShoppingMall.Update ();
    }
    
    private void FixedUpdate()
    {
        // ReplayManager is the only manager driven by the fixed timestep.
        _replayManager.FixedUpdate();
    }

    private void LateUpdate()
    {
        if (IsValid == false) { return; }
        _inputHandler.LateUpdate();
    }

    /// <summary>
    /// Unity passes true when the application pauses and false when it resumes; focus carries that
    /// value unchanged to each manager below.
    /// </summary>
    private void OnApplicationPause( bool focus )
    {
        if (IsValid == false) { return; }
        // Pause and resume are ignored while the current scene is the application start or restart
        // scene. global:: is needed because inside this class ScenesManager names the static
        // property, not the type.
        if(ScenesManager.GetSceneType()==global::ScenesManager.ESceneType.SCENE_APPLICATION_START||ScenesManager.GetSceneType()==global::ScenesManager.ESceneType.SCENE_RESTART)
            return;
        _scenesManager.OnApplicationPause(focus);
        _dataManager.OnApplicationPause(focus);
        _timeMachine.OnApplicationPause(focus);
        _adsManager.OnApplicationPause (focus);
        _notificationManager.OnApplicationPause(focus);
    }

    private void OnApplicationQuit()
    {
        // Only NotificationManager gets a quit call; the other managers receive no shutdown call
        // here.
        if (IsValid == false) { return; }
        _notificationManager.OnApplicationQuit ();
    }

    private void OnGUI()
    {
        
    }

    /// <summary>
    /// Only writes a log line; its arguments are not read.
    /// </summary>
    private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive) {

        Debug.Log ("Notification OPENED !!!");
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Deinitializes the managers roughly in reverse of Initialize order but keeps the objects, so
    /// the next Update calls Initialize on the same instances. When called after initialization,
    /// IsValid stays true until the flag is cleared at the end. SiEventManager's DeinitInternal
    /// therefore still sees IsValid and unsubscribes from ScenesManager, which is deinitialized
    /// after it.
    /// </summary>
    public void Reinitialize()
    {
        Debug.Log("Deinitialize Singleton");
        
        _soundsManager.Deinitialize ();
        _systemAchievementManager.Deinitialize ();
        _leaderboardManager.Deinitialize ();
        _appAchievementManager.Deinitialize ();
        _sharedSceneManager.Deinitialize ();
        _activityManager.Deinitialize ();
        _replayManager.Deinitialize ();
        _serverManager.Deinitialize ();
        _storyManager.Deinitialize ();
        _resourceManager.Deinitialize ();
        _projectileManager.Deinitialize();
        _catapultManager.Deinitialize();
        _castleManager.Deinitialize();
        _cameraManager.Deinitialize();
        _battleManager.Deinitialize();
        _gameManager.Deinitialize();
        _adsManager.Deinitialize();
        _notificationManager.Deinitialize();
        _externalUtillsManager.Deinitialize ();
        _InAppManager.Deinitialize();
        _ShoppingMall.Deinitialize ();
        _BIManager.Deinitialize ();
        _textManager.Deinitialize();
        _particleManager.Deinitialize();
        _guiManager.Deinitialize();
        _errorHandler.Deinitialize();
        _inputHandler.Deinitialize();
        _dataViewer.Deinitialize();
        _dataManager.Deinitialize();
        _siEventManager.Deinitialize();
        _timeMachine.Deinitialize ();
        _scenesManager.Deinitialize();
        _renderPriorityManager.Deinitialize ();
        _applicationSettings.Deinitialize ();

        // Clearing this makes IsValid false, which skips LateUpdate, pause and quit handling, and
        // sends the next Update back through Initialize and DontDestroyOnLoad.
        _isInitialized = false;
    }

    /// <summary>
    /// Drops every manager reference, static and instance, without deinitializing any manager.
    /// After this, each static accessor and Singleton&lt;T&gt;.Instance return null.
    /// </summary>
    private void DestroyObjects()
    {
        _soundsManagerS = null;
        _soundsManager = null;
        _systemAchievementManagerS = null;
        _systemAchievementManager = null;
        _leaderboardManagerS = null;
        _leaderboardManager = null;
        _appAchievementManagerS = null;
        _appAchievementManager = null;
        _sharedSceneManagerS = null;
        _sharedSceneManager = null;
        _activityManagerS = null;
        _activityManager = null;
        _replayManagerS = null;
        _replayManager = null;
        _serverManagerS = null;
        _serverManager = null;
        _storyManagerS = null;
        _storyManager = null;
        _resourceManagerS = null;
        _resourceManager = null;
        _projectileManagerS = null;
        _projectileManager = null;
        _catapultManagerS = null;
        _catapultManager = null;
        _castleManagerS = null;
        _castleManager = null;
        _cameraManagerS = null;
        _cameraManager = null;
        _battleManagerS = null;
        _battleManager = null;
        _gameManagerS = null;
        _gameManager = null;
        _adsManagerS = null;
        _adsManager = null;
        _notificationManagerS = null;
        _notificationManager = null;
        _externalUtillsManagerS = null;
        _externalUtillsManager = null;
        _InAppManagerS = null;
        _InAppManager = null;
        _ShoppingMallS = null;
        _ShoppingMall = null;
        _BIManagerS = null;
        _BIManager = null;
        _textManagerS = null;
        _textManager = null;
        _particleManagerS = null;
        _particleManager = null;
        _guiManagerS = null;
        _guiManager = null;
        _errorHandlerS = null;
        _errorHandler = null;
        _inputHandlerS = null;
        _inputHandler = null;
        _dataViewerS = null;
        _dataViewer = null;
        _dataManagerS = null;
        _dataManager = null;
        _siEventManagerS = null;
        _siEventManager = null;
        _timeMachineS = null;
        _timeMachine = null;
        _scenesManagerS = null;
        _scenesManager = null;
        _renderPriorityManagerS = null;
        _renderPriorityManager = null;
        _applicationSettingsS = null;
        _applicationSettings = null;
    }

    private void OnDisable()
    {
        // OnDisable also runs when the component is only disabled, not destroyed. Since only Awake
        // clears _isQuitting, IsValid stays false until another Awake.
        _isQuitting = true;
        DestroyObjects();
        _instance = null;
        Debug.Log ("Singleton Destroyed");
    }
}

/// <summary>
/// Generic accessor: Singleton&lt;X&gt;.Instance is the manager that Singleton's static property of
/// type X returns (null outside the span the static properties cover).
/// </summary>
public static class Singleton<T> where T : class
{
    /// <summary>
    /// Resolved once per closed type T on first use: the first public static property of Singleton
    /// whose declared type is exactly T, so base types do not match. Example:
    /// Singleton&lt;SoundsManager&gt; finds the SoundsManager property and returns _soundsManagerS,
    /// and Singleton&lt;Singleton&gt; matches Instance. A T with no such property leaves this null,
    /// so reading Instance throws NullReferenceException.
    /// </summary>
    private static readonly System.Reflection.PropertyInfo _property = System.Array.Find(
        typeof(Singleton).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static),
        p => p.PropertyType == typeof(T));

    public static T Instance
    {
        // Each read goes through reflection to the static field's current value, so it follows
        // Awake and OnDisable just as the static properties do.
        get { return (T)_property.GetValue(null); }
    }
}
