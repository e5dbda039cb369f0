// Stand-in for the Prime31 Etcetera plug-in's EtceteraAndroid, so the game's code runs here.
using System.Collections.Generic;

namespace Prime31
{
    /// <summary>Local notifications: scheduled ones are kept under the id they are given until cancelled. None is shown.</summary>
    public static class EtceteraAndroid
    {
        private static int _lastId;
        private static readonly Dictionary<int, AndroidNotificationConfiguration> _scheduled = new Dictionary<int, AndroidNotificationConfiguration>();

        public static int scheduleNotification(AndroidNotificationConfiguration config)
        {
            _lastId++;
            _scheduled[_lastId] = config;
            return _lastId;
        }

        public static void cancelNotification(int notificationId)
        {
            _scheduled.Remove(notificationId);
        }
    }
}
