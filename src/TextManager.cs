/*
 * Loads a localization table from a tab-separated text resource into a dictionary and serves
 * lookups by key, with placeholder substitution for up to three parameters. The language comes
 * from the saved setting or from the device's system language. Changing it stores the choice, logs
 * the user out when the services are up, and rebuilds the table. Keys with no entry come back
 * unchanged as their own text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TextManager: BaseSingletonObject
{
	public enum ELockKitLanguages
	{
		ENGLISH = 0,
		FRENCH,
		GERMAN,
		ITALIAN,
		PORTUGUESE,
		DUTCH,
		POLISH,
		SPANISH,
		SWEDISH,
		KOREAN,
		CHINESE,
		RUSSIAN,
		SYSTEM_LANGUAGE,
		HASH,
		MAXLENGTH
	}

	public ELockKitLanguages LoadedLanguage { get; private set; }
    /// <summary>
    /// Resolution order: a missing or empty setting and the value "SYSTEM_LANGUAGE" both map from
    /// the device language. A name that does not exactly match an enum member falls back to
    /// ENGLISH; for example, lower-case "english" does not match. Otherwise the stored name is
    /// parsed.
    /// </summary>
    public ELockKitLanguages LanguageSettings
    {
        get
        {
            string sCurrentLanguage = string.Empty;
                sCurrentLanguage = Singleton.ApplicationSettings.GetString(ApplicationSettingsManager.Settings.m_language, null);
            if (string.IsNullOrEmpty(sCurrentLanguage))
            {
                return GetLockKitLanguageFromSystemLanguage();
            }

            if (sCurrentLanguage.Equals("SYSTEM_LANGUAGE"))
            {
                return GetLockKitLanguageFromSystemLanguage();
            }

            if (!Enum.IsDefined(typeof(ELockKitLanguages), sCurrentLanguage))
            {
                return ELockKitLanguages.ENGLISH;
            }

            return (ELockKitLanguages)Enum.Parse(typeof (ELockKitLanguages), sCurrentLanguage);
        }
        set
        {
            // The choice is saved as the enum name, which the getter parses back.
            Singleton.ApplicationSettings.SetString(ApplicationSettingsManager.Settings.m_language, value.ToString());
            if (Singleton.IsValid)
            {
                Singleton.ServerManager.LogoutUser("Change Language");
            }
            ReloadLockit(value);
        }
    }

    public Dictionary<string, string>   _lockitDict;

	~TextManager()
	{
	}
    protected override void InitInternal()
    {
        base.InitInternal();

        _lockitDict = new Dictionary<string, string>();

        ELockKitLanguages languageSettings = LanguageSettings;
        LoadLockit(languageSettings);
    }

	
	protected override void DeinitInternal()
    {
        _lockitDict = null;

		base.DeinitInternal();
	}

    private void ReloadLockit(ELockKitLanguages language)
    {
        // A new dictionary is needed because LoadLockit uses Add, which would throw on keys
        // already present.
        _lockitDict = null;
        _lockitDict = new Dictionary<string, string>();

        LoadLockit(language);
    }
    public string GetText(string lockitID)
    {
        if (lockitID == null)
            return string.Empty;

        string res;
        if (_lockitDict.TryGetValue(lockitID, out res))
        {
            // Strips only the single trailing carriage return left by CRLF line endings, since the
            // file is split on '\n' alone.
            if (res.EndsWith("\r"))
                res = res.Remove(res.Length - 1);
            return res;
        }
        return lockitID;
    }

    public string GetTextParametrized(string lockitID, string parameter)
    {
        string res;
        if (_lockitDict.TryGetValue(lockitID, out res))
        {
            // Every "{1}" in the entry is replaced; for example, "Win {1} coins" with "5" becomes
            // "Win 5 coins".
            return res.Replace("{1}", parameter);
        }
        return lockitID;
    }

    public string GetTextParametrized(string lockitID, string parameter1, string parameter2)
    {
        string res;
        if (_lockitDict.TryGetValue(lockitID, out res))
        {
            // Replacements run in order, so a "{2}" inside parameter1 is itself replaced by
            // parameter2.
            res = res.Replace("{1}", parameter1);
            res = res.Replace("{2}", parameter2);
            return res;
        }
        return lockitID;
    }
    
    public string GetTextParametrized(string lockitID, string parameter1, string parameter2, string parameter3)
    {
        string res;
        if (_lockitDict.TryGetValue(lockitID, out res))
        {
            res = res.Replace("{1}", parameter1);
            res = res.Replace("{2}", parameter2);
            res = res.Replace("{3}", parameter3);
            return res;
        }
        return lockitID;
    }
    private void LoadLockit(ELockKitLanguages language)
    {
        // The path is "Lockit/" plus the lower-cased enum name, so FRENCH loads "Lockit/french"; a
        // missing resource falls back to English.
        string path = GetLockitPath(language);
        var textAsset = Resources.Load<TextAsset>(path);
        if (textAsset == null)
        {
            DebugUtils.Log("textAsset is null: " + path + "  Loading default English");

            path = GetFallBackLockitPath();
            textAsset = Resources.Load<TextAsset>(path);
        }
        
        // Splitting on both newline and tab flattens "key\tvalue" lines into alternating key and
        // value elements, so each line must hold exactly one tab; an extra tab shifts every later
        // pair.
        var sepChars = new char[] { '\n', '\t' };
        string[] split = textAsset.text.Split(sepChars);
        StringBuilder sb = new StringBuilder(150);

        string newLine = string.Empty;
        newLine += '\n';

        // Reads pairs; an unpaired last element (e.g. after a trailing newline) is skipped.
        for (int i = 0; i + 1 < split.Length; i += 2)
        {
            // Clears the shared builder so each pair starts empty.
            sb.Length = 0;

            // Values may write line breaks as a backslash followed by n, and these two characters
            // become real newlines here.
            if (split[i + 1].Contains("\\n"))
            {
                sb.Append(split[i + 1]);
                sb.Replace("\\n", newLine);
                split[i + 1] = sb.ToString();
            }

            // Add throws on a duplicate key, so each key may appear only once in the file.
            _lockitDict.Add(split[i], split[i + 1]);
        }

        // Records the requested language even when the English fallback was the one loaded.
        LoadedLanguage = language;
    }

    private string GetLockitPath(ELockKitLanguages language)
    {
        string path = "Lockit/";
        path += language.ToString().ToLower();

        return path;
    }

    private string GetFallBackLockitPath()
    {
        return "Lockit/english";
    }

    private ELockKitLanguages GetLockKitLanguageFromSystemLanguage()
    {

          // Device languages not listed here, Chinese among them, map to ENGLISH.
          switch (Application.systemLanguage )
        {
            case SystemLanguage.English: return ELockKitLanguages.ENGLISH;
            case SystemLanguage.French: return ELockKitLanguages.FRENCH;
            case SystemLanguage.German: return ELockKitLanguages.GERMAN;
            case SystemLanguage.Italian: return ELockKitLanguages.ITALIAN;
            case SystemLanguage.Dutch: return ELockKitLanguages.DUTCH;
            case SystemLanguage.Portuguese: return ELockKitLanguages.PORTUGUESE;
            case SystemLanguage.Polish: return ELockKitLanguages.POLISH;
            case SystemLanguage.Spanish: return ELockKitLanguages.SPANISH;
            case SystemLanguage.Swedish: return ELockKitLanguages.SWEDISH;
            case SystemLanguage.Korean: return ELockKitLanguages.KOREAN;
            case SystemLanguage.Russian: return ELockKitLanguages.RUSSIAN;
        }

        return ELockKitLanguages.ENGLISH;
    }
}
