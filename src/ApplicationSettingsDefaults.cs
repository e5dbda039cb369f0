/*
 * Builds the default settings from an XML file read without encryption, then adds runtime build
 * values and the default quality. It stamps the current settings version so a store copied from it
 * counts as up to date. SaveSettings does nothing, so these defaults are never written back.
 */
using System.Collections.Generic;
using DataStructures;

public class ApplicationSettingsDefaults : ApplicationSettingsFile
{
    public ApplicationSettingsDefaults() : base(DataManager.PathData.ApplicationSettingsDefaultFilePath, Usefull.Crypto.ECryptoKey.NO_ENCRYPTION)
    {
        LoadDefaultRuntimeSettings();
        OverrideDefaultSettings();

        SetVersion(ApplicationSettingsManager.APPLICATION_SETTINGS_VERSION);
    }

    private void LoadDefaultRuntimeSettings()
    {
        // Build date, application version, branch and changeset are taken from the running build
        // when the defaults are created.
        SetString(ApplicationSettingsManager.Settings.s_buildDate.ToString(), Singleton.DataViewer.SystemData.GetCompilationDateString());
        SetString(ApplicationSettingsManager.Settings.s_appVersion.ToString(), Singleton.DataViewer.SystemData.GetApllicationVersion());
        SetString(ApplicationSettingsManager.Settings.s_branchName.ToString(), Singleton.DataViewer.MercurialData.GetBranch());
        SetString(ApplicationSettingsManager.Settings.s_changesetName.ToString(), Singleton.DataViewer.MercurialData.GetChangeset());

        SetString(ApplicationSettingsManager.Settings.m_qualitySettings.ToString(), "HD");
    }

    private void OverrideDefaultSettings()
    {
    }

    public override ApplicationSettingsData LoadSettings(string filePath, Usefull.Crypto.ECryptoKey cryptoKey)
    {
        return (XMLSerializer.DeserializeFromXMLTextAsset<ApplicationSettingsData>(filePath, cryptoKey));
    }

    /// <summary>
    /// Returns the loaded list itself, not a copy, so a caller that changes it changes these
    /// defaults.
    /// </summary>
    public override List<ApplicationSettingsDataTypeString> GetAllStrings()
    {
        return (_currentSettings.Strings);
    }

    public override List<ApplicationSettingsDataTypeInt> GetAllInts()
    {
        return (_currentSettings.Ints);
    }

    public override List<ApplicationSettingsDataTypeFloat> GetAllFloats()
    {
        return (_currentSettings.Floats);
    }

    public override void SaveSettings()
    {
    }
}
