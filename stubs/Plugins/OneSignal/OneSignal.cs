// Stand-in for the OneSignal push plug-in's OneSignal, so the game's code runs here.
using UnityEngine;

/// <summary>Push notifications: setting up and tagging are only logged; no push service is reached.</summary>
public static class OneSignal
{
    /// <summary>The set-up begun by StartInit, finished by EndInit.</summary>
    public class UnityBuilder
    {
        private readonly string _appId;

        internal UnityBuilder(string appId)
        {
            _appId = appId;
        }

        public void EndInit()
        {
            Debug.Log("OneSignal: initialized for app " + _appId);
        }
    }

    public static UnityBuilder StartInit(string appId, string googleProjectNumber)
    {
        return new UnityBuilder(appId);
    }

    public static void SendTag(string key, string value)
    {
        Debug.Log("OneSignal: tag " + key + " = " + value);
    }
}
