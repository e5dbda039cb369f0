using System;
using System.Collections.Generic;

/// <summary>
/// The server's answer to getTopGlobalPlayers and getLeague (JSON): players in ranking order.
/// </summary>
[Serializable]
public class LeaderboardList
{
    [Serializable]
    public class LeaderboardPlayer
    {
        public string userId = string.Empty;
        public string display_name = string.Empty;
        public int trophies;
        public int attacksWon;
        public int defencesWon;
    }

    public List<LeaderboardPlayer> leaderboard = new List<LeaderboardPlayer>();
}
