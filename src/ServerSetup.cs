using UnityEngine;
using static Usefull;

public static class ServerSetup
{ 
    private static string encryptedApiToken = "ENCRYPTED_API_TOKEN_PLACEHOLDER";
    private static string apiToken;
    private static string userToken;
    private static string hostname = string.Empty;

    public static string Hostname
    {
        get
        {
            // Cached after the first read; an empty string stands for "not computed yet".
            if (hostname == string.Empty)
            {
                hostname = GetServerHostname();
            }

            return hostname;
        }
    }

    public static string ApiVersion
    {
        get
        {
            return "v6";
        }
    }

    public static string ApplicationVersion
    {
        get
        {
            return "v6.2";
        }
    }

    public static string ApiToken
    {
        get
        {
            if (string.IsNullOrEmpty(apiToken))
            {
                // A token this build cannot decrypt (the placeholder) is sent empty; the server stand-in checks none.
                Crypto.TryDecryptFromBase64String(encryptedApiToken, Crypto.ECryptoKey.DEFAULT_KEY, out apiToken);
            }

            return apiToken;
        }
    }

    public static string UserToken
    {
        get
        {
            // A null token is replaced by an empty string, so callers never see null.
            if (userToken == null)
            {
                userToken = string.Empty;
            }

            return userToken;
        }

        set
        {
            userToken = value;
        }
    }

    /// <summary>
    /// The host may point the game at another server (e.g. "http://127.0.0.1:8095") through this
    /// environment variable; unset, the production hostname is used.
    /// </summary>
    public const string HostnameSettingName = "GAME_SERVER_HOSTNAME";

    private static string GetServerHostname()
    {
        string hostnameSetting = System.Environment.GetEnvironmentVariable(HostnameSettingName);
        if (!string.IsNullOrEmpty(hostnameSetting))
        {
            return hostnameSetting;
        }

        if (IsThisAProductionServer() == true)
        {
            return "https://api.game.example";
        }
        else
        {
            return "https://testing.api.game.example";
        }
    }

    /// <summary>
    /// True unless the hostname setting points elsewhere; production requests use https, others http.
    /// </summary>
    public static bool IsThisAProductionServer()
    {
        return string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(HostnameSettingName));
    }
}
