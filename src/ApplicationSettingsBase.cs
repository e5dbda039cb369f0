/*
 * Defines a typed key-value settings store whose subclasses supply the storage. Booleans are kept
 * as ints and the version as a float under b_version. InitializeFrom replaces an outdated store
 * with another store's entries.
 */
using System.Collections.Generic;
using DataStructures;
using SharedModules;

public abstract class ApplicationSettingsBase
{
    public virtual void SetBool(string key, bool value)
    {
        SetInt(key, value ? 1 : 0);
    }

    /// <summary>
    /// Reads -1 as missing and returns the default; any positive value is true, and 0 or any other
    /// negative value is false. Example: SetBool true stores 1, which reads back as true.
    /// </summary>
    public virtual bool GetBool(string key, bool defaultValue = false)
    {
        int result = GetInt(key, -1);

        if (result == -1)
        {
            return defaultValue;
        }

        return (result > 0) ? true : false;
    }

    public abstract void SetString(string key, string value);

    public abstract void SetInt(string key, int value);

    public abstract void SetFloat(string key, float value);

    public abstract string GetString(string key, string defaultValue = null);

    public abstract int GetInt(string key, int defaultValue = -1);

    public abstract float GetFloat(string key, float defaultValue = -1);

    public abstract bool HasKey(string key);

    public abstract void DeleteAll();

    public abstract List<ApplicationSettingsDataTypeString> GetAllStrings();

    public abstract List<ApplicationSettingsDataTypeInt> GetAllInts();

    public abstract List<ApplicationSettingsDataTypeFloat> GetAllFloats();

    /// <summary>
    /// A store without the key reads as 0.0, so it counts as older than
    /// APPLICATION_SETTINGS_VERSION.
    /// </summary>
    public float GetVersion()
    {
        return GetFloat("b_version", 0.0f);
    }

    public void SetVersion(float newVersion)
    {
        SetFloat("b_version", newVersion);
    }

    public virtual void InitializeFrom(ApplicationSettingsBase settingsToCopy)
    {
        if (GetVersion() < ApplicationSettingsManager.APPLICATION_SETTINGS_VERSION)
        {
            // Clearing first drops keys the source lacks; it also removes the version, which is
            // rewritten after the copy.
            DeleteAll();

            foreach (ApplicationSettingsDataTypeString item in settingsToCopy.GetAllStrings())
            {
                SetString(item.key, item.value);
            }

            foreach (ApplicationSettingsDataTypeFloat item in settingsToCopy.GetAllFloats())
            {
                SetFloat(item.key, item.value);
            }

            foreach (ApplicationSettingsDataTypeInt item in settingsToCopy.GetAllInts())
            {
                SetInt(item.key, item.value);
            }
        }

        // Runs even when no copy was made, so this store ends with the source's version either
        // way.
        SetVersion(settingsToCopy.GetVersion());
    }

    protected ApplicationSettingsBase()
    {
    }
};
