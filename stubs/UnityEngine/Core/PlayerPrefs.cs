// Stand-in for the Unity engine's PlayerPrefs: the values live in <data root>/PlayerPrefs.json (see Application.cs).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>Small key/value settings kept between runs in a file.</summary>
    public static class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, JsonNode> s_Values;

        static string FilePath
        {
            get { return Path.Combine(Application.DataRoot, "PlayerPrefs.json"); }
        }

        internal static void Unload()
        {
            lock (s_Lock)
            {
                s_Values = null;
            }
        }

        static Dictionary<string, JsonNode> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, JsonNode>();
                    if (File.Exists(FilePath))
                    {
                        try
                        {
                            JsonObject obj = JsonNode.Parse(File.ReadAllText(FilePath)) as JsonObject;
                            if (obj != null)
                            {
                                foreach (KeyValuePair<string, JsonNode> kv in obj)
                                {
                                    s_Values[kv.Key] = kv.Value?.DeepClone();
                                }
                            }
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs: unreadable file, starting empty: " + e.Message);
                        }
                    }
                }
                return s_Values;
            }
        }

        static void Set(string key, JsonNode value)
        {
            lock (s_Lock)
            {
                Values[key] = value;
                // Each change writes the whole file straight away, whereas Unity keeps changes in
                // memory until Save is called or the application quits.
                Save();
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, JsonValue.Create(value));
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, JsonValue.Create(value));
        }

        public static void SetString(string key, string value)
        {
            Set(key, JsonValue.Create(value ?? ""));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (s_Lock)
            {
                // Values read back from the file keep no type. So a float saved as a whole number,
                // such as 2f written as 2, comes back from GetInt after a reload, and an int such
                // as 3 comes back from GetFloat as 3f. Unity instead returns the default when a
                // key was stored with another type.
                if (Values.TryGetValue(key, out JsonNode v) && v is JsonValue jv && jv.TryGetValue(out int i))
                {
                    return i;
                }
                return defaultValue;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (s_Lock)
            {
                if (Values.TryGetValue(key, out JsonNode v) && v is JsonValue jv)
                {
                    if (jv.TryGetValue(out float f))
                    {
                        return f;
                    }
                    if (jv.TryGetValue(out double d))
                    {
                        return (float)d;
                    }
                }
                return defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (s_Lock)
            {
                if (Values.TryGetValue(key, out JsonNode v) && v is JsonValue jv && jv.TryGetValue(out string s))
                {
                    return s;
                }
                return defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                if (Values.Remove(key))
                {
                    Save();
                }
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Values.Clear();
                Save();
            }
        }

        /// <summary>Writes the values to the file (every change is written at once as well).</summary>
        public static void Save()
        {
            lock (s_Lock)
            {
                JsonObject obj = new JsonObject();
                foreach (KeyValuePair<string, JsonNode> kv in Values)
                {
                    obj[kv.Key] = kv.Value?.DeepClone();
                }
                string tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, obj.ToJsonString());
                File.Move(tmp, FilePath, true);
            }
        }
    }
}
