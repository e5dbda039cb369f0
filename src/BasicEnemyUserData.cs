using System;

/// <summary>
/// What the game knows about an opponent: as the server sends it for a map slot or a battle (JSON,
/// field names are the keys), or made up locally by FabricateBaseEnemyUserData.
/// </summary>
[Serializable]
public class BasicEnemyUserData
{
    /// <summary>
    /// The field name keeps its underscore so it matches the "_id" key in the server JSON.
    /// </summary>
    public string _id = string.Empty;
    public string userId = string.Empty;
    public string username = string.Empty;
    public string clan_name = string.Empty;
    /// <summary>
    /// Contains "BOSS" for boss castles.
    /// </summary>
    public string profileType = string.Empty;
    public int trophies;
    public int gold;
    public int mana;
    public int level;
    public int throneLevel;

    public static BasicEnemyUserData FabricateBaseEnemyUserData(string id, string userId, string username, string clanName, string profileType, int trophies, int gold, int mana, int level, int throneLevel)
    {
        BasicEnemyUserData enemyUserData = new BasicEnemyUserData();
        enemyUserData._id = id;
        enemyUserData.userId = userId;
        enemyUserData.username = username;
        enemyUserData.clan_name = clanName;
        enemyUserData.profileType = profileType;
        enemyUserData.trophies = trophies;
        enemyUserData.gold = gold;
        enemyUserData.mana = mana;
        enemyUserData.level = level;
        enemyUserData.throneLevel = throneLevel;
        return enemyUserData;
    }
}
