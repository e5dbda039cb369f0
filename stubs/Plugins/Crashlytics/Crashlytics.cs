// Stand-in for the Fabric Crashlytics plug-in's Crashlytics, so the game's code runs here.
using UnityEngine;

namespace Fabric.Crashlytics
{
    /// <summary>Crash reporting: a reported exception is only logged; nothing is sent.</summary>
    public static class Crashlytics
    {
        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            Debug.Log("Crashlytics: " + name + ": " + reason + "\n" + stackTraceString);
        }
    }
}
