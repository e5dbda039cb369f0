/*
 * Reads stylus hover events from a Java plugin on Android and turns them into StylusState values.
 * Initialize passes the current Unity activity to the plugin's static Initialize. On other
 * platforms it does nothing, so every query returns the default state, HOVER_EXIT at the origin.
 * GetStylusState consumes one pending Java motion event per call and keeps the result for later
 * calls.
 */
using UnityEngine;


public class StylusAndroidHover : IStylusDevice
{
    /// <summary>
    /// Null until Initialize runs on Android. The query methods check it before use.
    /// </summary>
    private AndroidJavaObject _plugin;
    private StylusState stylusState = new StylusState();
    
    /* IStylusDevice */
    public void Initialize()
    {
        if (Application.platform != RuntimePlatform.Android)
            return;

        if (_plugin != null)
        {
            // A plugin object that is already live is reused rather than initialized again.
            if (_plugin.GetRawObject() != System.IntPtr.Zero)
                return;
        }

        AndroidJavaClass unityPlugin =
            new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject javaActivity =
            unityPlugin.GetStatic<AndroidJavaObject>("currentActivity");

        using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.valvatix.hoverplugin.HoverPluginValvatix"))
        {
            _plugin = pluginClass.CallStatic<AndroidJavaObject>("Initialize", javaActivity);
        }
    }

    /* IStylusDevice */
    public bool HasPendingEvent()
    {
        return _plugin != null && _plugin.Call<bool>("HasPendingEvent");
    }

    /* IStylusDevice */
    public StylusState GetStylusState()
    {
        if (_plugin == null || _plugin.GetRawObject() == System.IntPtr.Zero)
            return stylusState;

        // With no new event, the last converted state is returned again.
        if (!_plugin.Call<bool>("HasPendingEvent"))
            return stylusState;

        var msEvt = _plugin.Call<AndroidJavaObject>("GetMotionEvent");

        StylusAction act = GetStylusActionFromJava(msEvt);
        Vector2 pos = GetStylusPosFromJava(msEvt);

        stylusState = new StylusState(act, pos);

        return stylusState;
    }

    private Vector2 GetStylusPosFromJava(AndroidJavaObject javaObj)
    {
        if (javaObj == null)
            return Vector2.zero;

        if (javaObj.GetRawObject() == System.IntPtr.Zero)
            return Vector2.zero;

        float x = javaObj.Call<float>("getX");
        float y = javaObj.Call<float>("getY");

        // Adhere to Unitys coordinate system where (0,0) is left bottom corner,
        // but to the Android coordinate system the (0,0) is UPPER left corner.

        return new Vector2(x, Screen.height - y);
    }

    private StylusAction GetStylusActionFromJava(AndroidJavaObject javaObj)
    {
        if (javaObj == null)
            return StylusAction.HOVER_EXIT;

        if (javaObj.GetRawObject() == System.IntPtr.Zero)
            return StylusAction.HOVER_EXIT;

        int type = javaObj.Call<int>("getAction");

        // The code maps 9 to HOVER_ENTER, 7 to HOVER_MOVE and 10 to HOVER_EXIT; any other value,
        // or a missing Java object, counts as HOVER_EXIT.
        if (type == 9)
            return StylusAction.HOVER_ENTER;

        if (type == 7)
            return StylusAction.HOVER_MOVE;

        if (type == 10)
            return StylusAction.HOVER_EXIT;

        return StylusAction.HOVER_EXIT;
    }
    /// <summary>
    /// Nothing runs per frame; events are pulled only inside GetStylusState.
    /// </summary>
    public void Update()
    {
    }
}
