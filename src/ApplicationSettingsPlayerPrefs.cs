/*
 * Implements the same settings interface on Unity PlayerPrefs. Each setter writes the value,
 * records the key through AddKey in a newline-joined index string for its type, then calls
 * PlayerPrefs.Save to flush both writes. The getters and HasKey go straight to PlayerPrefs. Only
 * GetAllStrings, GetAllInts and GetAllFloats use the index, reading it through GetKeys, which
 * drops keys PlayerPrefs no longer holds.
 */
using System.Collections.Generic;
using UnityEngine;
using DataStructures;

namespace SharedModules
{
    /// <summary>
    /// The settings store the game uses, kept in PlayerPrefs. PlayerPrefs cannot list its keys, so the
    /// keys written through this store are also kept, one list per value type, under the _KEYS_ entries;
    /// GetAllStrings/Ints/Floats read them from there.
    /// </summary>
    public class ApplicationSettingsPlayerPrefs : ApplicationSettingsBase
    {
        private const string STRING_KEYS = "ApplicationSettings_KEYS_string";
        private const string INT_KEYS = "ApplicationSettings_KEYS_int";
        private const string FLOAT_KEYS = "ApplicationSettings_KEYS_float";
        /// <summary>
        /// Keys are joined with this character, so a key that contains a newline would be read back
        /// as separate keys.
        /// </summary>
        private const char KEY_SEPARATOR = '\n';

        public ApplicationSettingsPlayerPrefs()
        {
        }

        public override void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            AddKey(STRING_KEYS, key);
            PlayerPrefs.Save();
        }

        public override void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            AddKey(INT_KEYS, key);
            PlayerPrefs.Save();
        }

        public override void SetFloat(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
            AddKey(FLOAT_KEYS, key);
            PlayerPrefs.Save();
        }

        public override string GetString(string key, string defaultValue = null)
        {
            // Checked first because PlayerPrefs.GetString without a default gives an empty string
            // for a missing key, while this method returns defaultValue, which is null unless the
            // caller passes one.
            if (!PlayerPrefs.HasKey(key))
            {
                return defaultValue;
            }

            return PlayerPrefs.GetString(key);
        }

        public override int GetInt(string key, int defaultValue = -1)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public override float GetFloat(string key, float defaultValue = -1)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }

        public override bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public override void DeleteAll()
        {
            // This also removes the three index entries, so the GetAll methods return empty lists
            // afterwards.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }

        public override List<ApplicationSettingsDataTypeString> GetAllStrings()
        {
            List<ApplicationSettingsDataTypeString> result = new List<ApplicationSettingsDataTypeString>();
            // Each value is read for a listed key that GetKeys has already confirmed still exists.
            foreach (string key in GetKeys(STRING_KEYS))
            {
                ApplicationSettingsDataTypeString entry = new ApplicationSettingsDataTypeString();
                entry.key = key;
                entry.value = PlayerPrefs.GetString(key);
                result.Add(entry);
            }
            return result;
        }

        public override List<ApplicationSettingsDataTypeInt> GetAllInts()
        {
            List<ApplicationSettingsDataTypeInt> result = new List<ApplicationSettingsDataTypeInt>();
            foreach (string key in GetKeys(INT_KEYS))
            {
                ApplicationSettingsDataTypeInt entry = new ApplicationSettingsDataTypeInt();
                entry.key = key;
                entry.value = PlayerPrefs.GetInt(key);
                result.Add(entry);
            }
            return result;
        }

        public override List<ApplicationSettingsDataTypeFloat> GetAllFloats()
        {
            List<ApplicationSettingsDataTypeFloat> result = new List<ApplicationSettingsDataTypeFloat>();
            foreach (string key in GetKeys(FLOAT_KEYS))
            {
                ApplicationSettingsDataTypeFloat entry = new ApplicationSettingsDataTypeFloat();
                entry.key = key;
                entry.value = PlayerPrefs.GetFloat(key);
                result.Add(entry);
            }
            return result;
        }

        /// <summary>
        /// Keys listed under keysEntry that PlayerPrefs still holds.
        /// </summary>
        private List<string> GetKeys(string keysEntry)
        {
            List<string> keys = new List<string>();
            // A missing index reads as an empty string, and splitting it gives one empty item,
            // which the check below skips.
            string stored = PlayerPrefs.GetString(keysEntry, string.Empty);
            foreach (string key in stored.Split(KEY_SEPARATOR))
            {
                // Keys deleted from PlayerPrefs by other code are dropped here, so AddKey also
                // prunes them whenever it rewrites the index.
                if (!string.IsNullOrEmpty(key) && PlayerPrefs.HasKey(key))
                {
                    keys.Add(key);
                }
            }
            return keys;
        }

        private void AddKey(string keysEntry, string key)
        {
            List<string> keys = GetKeys(keysEntry);
            // Only a new key rewrites the index. For example, with an index holding a and b,
            // adding c stores a, b and c joined by newlines, while adding a again writes nothing.
            if (!keys.Contains(key))
            {
                keys.Add(key);
                PlayerPrefs.SetString(keysEntry, string.Join(KEY_SEPARATOR.ToString(), keys.ToArray()));
            }
        }
    }
}
