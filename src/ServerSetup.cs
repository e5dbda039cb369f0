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
                apiToken = Crypto.DecryptFromBase64String(encryptedApiToken);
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

    private static string GetServerHostname()
    {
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
    /// Always true, so every request uses https and the production hostname.
    /// </summary>
    public static bool IsThisAProductionServer()
    {
        return true;
    }
}
