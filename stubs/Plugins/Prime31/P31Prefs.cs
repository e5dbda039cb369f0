// Stand-in for the Prime31 iCloud plug-in's P31Prefs, so the game's code runs here.
using System.Collections.Generic;

namespace Prime31
{
    /// <summary>The cloud key-value store, kept in memory for this process.</summary>
    public static class P31Prefs
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static bool hasKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public static void removeObjectForKey(string key)
        {
            _values.Remove(key);
        }

        public static void setString(string key, string value)
        {
            _values[key] = value;
        }

        /// <summary>The string under key, or null.</summary>
        public static string getString(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value as string : null;
        }

        public static void setBool(string key, bool value)
        {
            _values[key] = value;
        }

        /// <summary>The bool under key, or false.</summary>
        public static bool getBool(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) && value is bool && (bool)value;
        }

        /// <summary>Values are stored as they are set, so there is nothing left to send.</summary>
        public static bool synchronize()
        {
            return true;
        }
    }
}
