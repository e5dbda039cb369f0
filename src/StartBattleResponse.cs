using System;

/// <summary>
/// The server's answer to postStartBattle (JSON, field names are the keys): the defender with its
/// castle, the trophies a win earns, and the id of the fight history entry the battle is written to.
/// </summary>
[Serializable]
public class StartBattleResponse
{
    /// <summary>
    /// The defender, with the castle the battle is fought against.
    /// </summary>
    [Serializable]
    public class EnemyUserData : BasicEnemyUserData
    {
        public PlayerJSONProfile.CastleData castle = new PlayerJSONProfile.CastleData();
    }

    [Serializable]
    public class EnemyData
    {
        public string defenderID = string.Empty;
        public int trophiesToEarn;
        public EnemyUserData user = new EnemyUserData();
    }

    public EnemyData enemy = new EnemyData();
    public string fightHistory = string.Empty;
}
