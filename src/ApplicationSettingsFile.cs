/*
 * Keeps typed settings in memory as three lists of key/value entries and mirrors them to an XML
 * file through XMLSerializer, using the path and crypto key given to the constructor. The
 * constructor loads the file once. Every setter and DeleteAll change the in-memory lists and then
 * call SaveSettings, which writes the whole data object back to the same path. Getters and HasKey
 * read only memory, and LoadSettings and SaveSettings are virtual so a subclass can change how the
 * data is stored.
 */
using System.Collections.Generic;
using System.IO;

namespace DataStructures
{
    /// <summary>
    /// A settings store kept in an XML file (ApplicationSettingsData), read once when it is made and
    /// written again after every change. A key that is not stored reads as the default value passed to
    /// the getter.
    /// </summary>
    public class ApplicationSettingsFile : ApplicationSettingsBase
    {
        /// <summary>
        /// Replaced with a fresh empty object when loading yields null, so the methods below use
        /// its lists without null checks.
        /// </summary>
        protected ApplicationSettingsData _currentSettings;

        private string _filePath;
        private Usefull.Crypto.ECryptoKey _cryptoKey;

        /// <summary>
        /// A file that is missing or cannot be read gives an empty store.
        /// </summary>
        public ApplicationSettingsFile(string filePath, Usefull.Crypto.ECryptoKey cryptoKey)
        {
            _filePath = filePath;
            _cryptoKey = cryptoKey;

            // LoadSettings is virtual and runs here, in the base constructor, before any subclass
            // constructor body has run.
            _currentSettings = LoadSettings(filePath, cryptoKey);
            if (_currentSettings == null)
            {
                _currentSettings = new ApplicationSettingsData();
            }
        }

        public virtual ApplicationSettingsData LoadSettings(string filePath, Usefull.Crypto.ECryptoKey cryptoKey)
        {
            // A missing file returns null without calling the deserializer, and the constructor
            // turns that null into an empty store.
            if (!File.Exists(filePath))
            {
                return null;
            }

            return XMLSerializer.DeserializeFromXMLFile<ApplicationSettingsData>(filePath, cryptoKey);
        }

        public virtual void SaveSettings()
        {
            XMLSerializer.SerializeToXML<ApplicationSettingsData>(_currentSettings, _filePath, _cryptoKey);
        }

        public override void SetString(string key, string value)
        {
            // Find returns the first entry with this key, so if the file holds duplicates, only
            // that first one is read and updated. Each type has its own list, so the same key may
            // also exist under Ints or Floats.
            ApplicationSettingsDataTypeString entry = _currentSettings.Strings.Find(x => x.key == key);
            if (entry == null)
            {
                entry = new ApplicationSettingsDataTypeString();
                entry.key = key;
                _currentSettings.Strings.Add(entry);
            }
            entry.value = value;

            // The whole file is rewritten on every set: three SetInt calls write it three times.
            SaveSettings();
        }

        public override void SetInt(string key, int value)
        {
            ApplicationSettingsDataTypeInt entry = _currentSettings.Ints.Find(x => x.key == key);
            if (entry == null)
            {
                entry = new ApplicationSettingsDataTypeInt();
                entry.key = key;
                _currentSettings.Ints.Add(entry);
            }
            entry.value = value;

            SaveSettings();
        }

        public override void SetFloat(string key, float value)
        {
            ApplicationSettingsDataTypeFloat entry = _currentSettings.Floats.Find(x => x.key == key);
            if (entry == null)
            {
                entry = new ApplicationSettingsDataTypeFloat();
                entry.key = key;
                _currentSettings.Floats.Add(entry);
            }
            entry.value = value;

            SaveSettings();
        }

        public override string GetString(string key, string defaultValue = null)
        {
            ApplicationSettingsDataTypeString entry = _currentSettings.Strings.Find(x => x.key == key);
            return (entry != null) ? entry.value : defaultValue;
        }

        /// <summary>
        /// Only the Ints list is searched, so a key stored with SetString still returns the default
        /// here, which is -1 unless the caller passes one.
        /// </summary>
        public override int GetInt(string key, int defaultValue = -1)
        {
            ApplicationSettingsDataTypeInt entry = _currentSettings.Ints.Find(x => x.key == key);
            return (entry != null) ? entry.value : defaultValue;
        }

        public override float GetFloat(string key, float defaultValue = -1)
        {
            ApplicationSettingsDataTypeFloat entry = _currentSettings.Floats.Find(x => x.key == key);
            return (entry != null) ? entry.value : defaultValue;
        }

        /// <summary>
        /// True if the key is in any of the three lists, whatever its type.
        /// </summary>
        public override bool HasKey(string key)
        {
            return _currentSettings.Strings.Exists(x => x.key == key) ||
                   _currentSettings.Ints.Exists(x => x.key == key) ||
                   _currentSettings.Floats.Exists(x => x.key == key);
        }

        public override void DeleteAll()
        {
            _currentSettings.Strings.Clear();
            _currentSettings.Ints.Clear();
            _currentSettings.Floats.Clear();

            SaveSettings();
        }

        /// <summary>
        /// Returns the stored list itself, not a copy; entries added to it stay in memory and reach
        /// the file on the next SaveSettings.
        /// </summary>
        public override List<ApplicationSettingsDataTypeString> GetAllStrings()
        {
            return _currentSettings.Strings;
        }

        public override List<ApplicationSettingsDataTypeInt> GetAllInts()
        {
            return _currentSettings.Ints;
        }

        public override List<ApplicationSettingsDataTypeFloat> GetAllFloats()
        {
            return _currentSettings.Floats;
        }
    }
}
