using UnityEngine;

/// <summary>
/// Handles the server's answers when the player picks an opponent: the start-battle reply (enemy
/// profile, trophies at stake, fight history id, castle) and the user-data reply used to scout,
/// visit or scout a random player. Each success hands the enemy castle to the profile manager,
/// whose castle-pull event makes CastleManager load it and change scene.
/// </summary>
public static class BattleUserLogic
{
    public static void OnBattleUserDataComplete(ServerRequest request)
    {
        StartBattleResponse response = request.GetData<StartBattleResponse>();
        BasicEnemyUserData enemyUserData = BasicEnemyUserData.FabricateBaseEnemyUserData(response.enemy.defenderID, response.enemy.user.userId, response.enemy.user.username, "No clan", response.enemy.user.profileType, response.enemy.user.trophies, response.enemy.user.gold, response.enemy.user.mana, response.enemy.user.level, response.enemy.user.throneLevel);

        Singleton.BattleManager.SetEnemyProfileData(enemyUserData, response.enemy.trophiesToEarn, response.fightHistory);

        SoundManager.PlaySFX(SoundManager.Load("fxGuiEnterBattle"), false, false, 0f, float.MaxValue, float.MaxValue, new Vector3(), (SoundManager.SongCallBack)null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        Singleton.DataManager.ProfileManager.CallOnCastleDataSyncPullEvent(response.enemy.user.castle.roomsList, response.enemy.user.castle.layout[response.enemy.user.castle.activeLayout], response.enemy.user.castle.resourcesList, DataManager.ProfileDataManager.ProfileDataPullResult.SYNC_PULL_SUCCESSFUL, DataManager.ProfileDataManager.ProfileDataPullUsage.BATTLE);
    }

    public static void OnScoutUserDataComplete(ServerRequest request)
    {
        OnUserDataComplete(request, DataManager.ProfileDataManager.ProfileDataPullUsage.SCOUT);
    }

    public static void OnRandomUserDataComplete(ServerRequest request)
    {
        OnUserDataComplete(request, DataManager.ProfileDataManager.ProfileDataPullUsage.RANDOM);
    }

    public static void OnVisitUserDataComplete(ServerRequest request)
    {
        OnUserDataComplete(request, DataManager.ProfileDataManager.ProfileDataPullUsage.VISIT);
    }

    /// <summary>
    /// Takes the search curtain away and tells the player why no opponent came (the server's
    /// text when it names one).
    /// </summary>
    public static void OnBattleUserDataError(ErrorDataJSON error)
    {
        Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.CURTAIN_SEARCH_BATTLE);

        string textKey = "SERVER_SYNC_PROBLEM";
        if (error != null && error.error != null && error.error.data != null && !string.IsNullOrEmpty(error.error.data.lockit))
        {
            textKey = error.error.data.lockit;
        }
        Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText(textKey), Color.red, true);
    }

    /// <summary>
    /// The user-data reply is the user's profile: read once for the enemy's banner data and once
    /// for the castle.
    /// </summary>
    private static void OnUserDataComplete(ServerRequest request, DataManager.ProfileDataManager.ProfileDataPullUsage usage)
    {
        Singleton.BattleManager.ScoutEnemyPlayerData = request.GetData<BasicEnemyUserData>();

        PlayerJSONProfile profile = request.GetData<PlayerJSONProfile>();
        Singleton.DataManager.ProfileManager.CallOnCastleDataSyncPullEvent(profile.castle.roomsList, profile.castle.layout[profile.castle.activeLayout], profile.castle.resourcesList, DataManager.ProfileDataManager.ProfileDataPullResult.SYNC_PULL_SUCCESSFUL, usage);
    }
}
