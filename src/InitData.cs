using System;

/// <summary>
/// The server's answer to init (JSON, field names are the keys): the player's profile, the balconomy,
/// the access token for later requests, and a password when the server made a new account.
/// </summary>
[Serializable]
public class InitData
{
    public PlayerJSONProfile user = new PlayerJSONProfile();
    public DataManager.BalconomyDataManager.BalconomyData balconomy;
    public string access_token = string.Empty;
    public string password = string.Empty;
}
