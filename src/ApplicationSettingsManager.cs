/*
 * Exposes application settings through the Settings enum, using each member's name as the key in a
 * PlayerPrefs-backed store. On init it compares the stored version with
 * APPLICATION_SETTINGS_VERSION, and when the store is older it wipes it and reseeds it from
 * ApplicationSettingsDefaults. The getters and setters need InitInternal to have run. Before that,
 * or after DeinitInternal, the field is null and any call throws a NullReferenceException.
 */
using UnityEngine;
using DataStructures;
using SharedModules;
using static Usefull;

public class ApplicationSettingsManager : BaseSingletonObject
{
    /// <summary>
    /// Member names are the stored keys, so renaming one leaves the old value under the old key.
    /// </summary>
    public enum Settings
    {
        s_buildDate,
        s_appVersion,
        s_branchName,
        s_changesetName,
        f_musicVolume,
        f_effectsVolume,
        b_showDebugBar,
        b_sendCrashReports,
        b_logEnable,
        b_showMemInfo,
        b_logTexturesInMemory,
        s_currentConfig,
        s_currentEconomy,
        s_currentEconomyTag,

        m_economyFile,
        m_qualitySettings,
        m_language,
    }

    /// <summary>
    /// Raising this makes every older store get wiped and reseeded from defaults on its next init.
    /// </summary>
    public const float                  APPLICATION_SETTINGS_VERSION = 1.0f;
    
    private ApplicationSettingsBase     _settingsImplementation = null;

    public ApplicationSettingsManager()
    {
    }

    ~ApplicationSettingsManager()
    {
    }

    protected override void InitInternal()
    {
        base.InitInternal();

        _settingsImplementation = new ApplicationSettingsPlayerPrefs();

        // This check means the defaults, which load a file, are not built on every start. Example:
        // a first launch has no version, 0.0 < 1.0, so the store is seeded and set to 1.0; later
        // launches skip this.
        if (_settingsImplementation.GetVersion() < APPLICATION_SETTINGS_VERSION)
        {
            ApplicationSettingsDefaults _settingsFileDefaults = new ApplicationSettingsDefaults();
            _settingsImplementation.InitializeFrom(_settingsFileDefaults);
        }
    }

    protected override void DeinitInternal()
    {
        _settingsImplementation = null;

        base.DeinitInternal();
    }

    private static Crypto.ECryptoKey GetCryptoKeyForSettingsFile()
    {
        return Crypto.ECryptoKey.NO_ENCRYPTION;
    }

    public string GetString(Settings settingToGet, string defaultValue = null)
    {
        return _settingsImplementation.GetString(settingToGet.ToString(), defaultValue);
    }

    public float GetFloat(Settings settingToGet, float defaultValue = -1.0f)
    {
        return _settingsImplementation.GetFloat(settingToGet.ToString(), defaultValue);
    }

    public int GetInt(Settings settingToGet, int defaultValue = -1)
    {
        return _settingsImplementation.GetInt(settingToGet.ToString(), defaultValue);
    }

    public bool GetBool(Settings settingToGet, bool defaultValue = false)
    {
        return _settingsImplementation.GetBool(settingToGet.ToString(), defaultValue);
    }

    public void SetString(Settings settingToSet, string value)
    {
        _settingsImplementation.SetString(settingToSet.ToString(), value);
    }

    public void SetFloat(Settings settingToSet, float value)
    {
        _settingsImplementation.SetFloat(settingToSet.ToString(), value);
    }

    public void SetInt(Settings settingToSet, int value)
    {
        _settingsImplementation.SetInt(settingToSet.ToString(), value);
    }

    public void SetBool(Settings settingToSet, bool value)
    {
        _settingsImplementation.SetBool(settingToSet.ToString(), value);
    }

    public bool HasKey(Settings settingToCheck)
    {
        return _settingsImplementation.HasKey(settingToCheck.ToString());
    }
}
