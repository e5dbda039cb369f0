/*
 * Connects an Android call-status Java plugin to C# subscribers. Start makes this object the
 * persistent instance and creates the plugin on the Android UI thread. OnCallStateChange maps the
 * strings "0", "1" and "2" to ECallState and raises OnCallStateChangeEvent; any other string is
 * ignored.
 */
using UnityEngine;

public class CallStateBridge : MonoBehaviour {
    static CallStateBridge _instance;

    AndroidJavaObject _plugin;

    public enum ECallState
    {
        CALL_STATE_IDLE = 0,
        CALL_STATE_RINGING = 1,
        CALL_STATE_OFFHOOK = 2,
    }

    public static CallStateBridge Instance
    {
        get
        {
            // Falls back to searching the scene when accessed before Start has assigned _instance.
            if (_instance == null)
                _instance = FindObjectOfType<CallStateBridge>();

            return _instance;
        }
    }

    public delegate void CallStateHandler(ECallState callState);
    /// <summary>
    /// The empty default delegate lets the event be raised with no null check, even when it has no
    /// subscribers.
    /// </summary>
    public event CallStateHandler OnCallStateChangeEvent = delegate { };

    void Start()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
        Initialize();
    }

    public void Initialize()
    {
        // Skips setup when a plugin object exists and still holds a live Java reference.
        if (_plugin != null && _plugin.GetRawObject() != System.IntPtr.Zero)
            return;

        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activityInstance = playerClass.GetStatic<AndroidJavaObject>("currentActivity");

        // _plugin is assigned only when the UI thread runs this delegate, so it can still be null
        // right after Initialize returns.
        activityInstance.Call("runOnUiThread", (AndroidJavaRunnable)delegate
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.valvatix.plugins.callstatus.CallStatus"))
            {
                _plugin = jc.CallStatic<AndroidJavaObject>("Initialize", activityInstance);
            }
        });
    }

    public void OnCallStateChange(string state)
    {
        switch(state)
        {
            case "0":
                OnCallStateChangeEvent(ECallState.CALL_STATE_IDLE);
                break;
            case "1":
                OnCallStateChangeEvent(ECallState.CALL_STATE_RINGING);
                break;
            case "2":
                OnCallStateChangeEvent(ECallState.CALL_STATE_OFFHOOK);
                break;
            default:
                break;
        }
    }
}
