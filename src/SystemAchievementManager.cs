/*
 * Game-facing front for platform achievements and leaderboards that hands every call to a
 * SocialBase provider, created in the constructor as the Android implementation. Sign-in is
 * attempted at the BEGIN phase of the first main scene load. Rank achievements are re-checked
 * whenever profile data refreshes, by converting trophies to a rank. Progress and score calls
 * return false without reaching the provider while the user is not authenticated.
 */
using Valvatix.SocialEngine;
using UnityEngine.SocialPlatforms;

public class SystemAchievementManager : BaseSingletonObject
{
    #region Singleton implementation
    /// <summary>
    /// The provider and its platform callbacks are set up at construction, before InitInternal, so
    /// sign-in results can arrive as soon as SignIn is called.
    /// </summary>
    public SystemAchievementManager()
    {
        Provider = new Social_Android();
        Provider.RegisterCallbacks();
    }
    #endregion

    public enum EAchievementType
    {
        WARLORD = 0,
        OVERLORD,
        CONQUEROR,
        KING,
        EMPEROR,
        DOMINATOR,
        COUNT,
    }

    public enum ELeaderboardType
    {
        TOP_PLAYER = 0,
    }

    public delegate void OnUserSignInEvent(bool result);

    /// <summary>
    /// On user sign In event.
    /// </summary>
    public OnUserSignInEvent onUserSignIn = delegate { };

    private SocialBase Provider { get; set; }

    /// <summary>
    /// Removes the provider's platform callbacks when this object is finalized.
    /// </summary>
    ~SystemAchievementManager()
    {
        Provider.UnregisterCallbacks();
        Provider = null;
    }

    protected override void InitInternal()
    {
        base.InitInternal();

        Singleton.ScenesManager.OnLevelStaticManagers += OnLevelStaticManagers;
        Singleton.DataManager.ProfileManager.OnProfileDataRefresh += OnProfileDataRefresh;
    }

    protected override void DeinitInternal()
    {
        if (Singleton.IsValid)
        {
            Singleton.ScenesManager.OnLevelStaticManagers -= OnLevelStaticManagers;
            Singleton.DataManager.ProfileManager.OnProfileDataRefresh -= OnProfileDataRefresh;
        }

        base.DeinitInternal();
    }

    /// <summary>
    /// Handles only the BEGIN phase of the main scene, then unsubscribes itself, so sign-in is
    /// attempted once per subscription.
    /// </summary>
    void OnLevelStaticManagers(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
        if (sceneType == ScenesManager.ESceneType.SCENE_MAIN && phase == ScenesManager.LevelStatePhase.BEGIN)
        {
            SignIn();
            Singleton.ScenesManager.OnLevelStaticManagers -= OnLevelStaticManagers;
        }
    }

    void OnProfileDataRefresh(PlayerJSONProfile profile)
    {
        CheckRankAchievementProgress(Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(profile.trophies));
    }

    /// <summary>
    /// Returns false only when not signed in. An achievement the provider reports as complete is
    /// skipped but still returns true.
    /// </summary>
    public bool SetAchievementProgress(EAchievementType achievementType, float progress)
    {
        if (!IsServiceAuthenticated())
        {
            return false;
        }

        if (Provider.IsAchievementComplete(achievementType))
        {
            return true;
        }

        Provider.SetAchievementProgressInternal(achievementType, progress);
        return true;
    }

    public void ShowAchievementUI()
    {
        Provider.ShowAchievementUI();
    }

    public void ResetAchievements()
    {
        Provider.ResetAchievements();
    }

    /// <summary>
    /// Matches exact ranks only: 4 sets WARLORD, 7 OVERLORD, 10 CONQUEROR, 13 KING, 16 EMPEROR and
    /// 19 DOMINATOR. Any other rank, such as 5 or 20, sets nothing. Progress 1 is passed for each.
    /// </summary>
    public void CheckRankAchievementProgress(int rank)
    {
        if (rank == 3 + 1)
        {
            SetAchievementProgress(EAchievementType.WARLORD, 1);
        }
        else if (rank == 6 + 1)
        {
            SetAchievementProgress(EAchievementType.OVERLORD, 1);
        }
        else if (rank == 9 + 1)
        {
            SetAchievementProgress(EAchievementType.CONQUEROR, 1);
        }
        else if (rank == 12 + 1)
        {
            SetAchievementProgress(EAchievementType.KING, 1);
        }
        else if (rank == 15 + 1)
        {
            SetAchievementProgress(EAchievementType.EMPEROR, 1);
        }
        else if (rank == 18 + 1)
        {
            SetAchievementProgress(EAchievementType.DOMINATOR, 1);
        }
    }

    #region leaderboards

    /// <summary>
    /// Same authentication guard as SetAchievementProgress; the score goes straight to the
    /// provider.
    /// </summary>
    public bool SetLeaderboardsScore(ELeaderboardType leaderboardType, int score)
    {
        if (!IsServiceAuthenticated())
        {
            return false;
        }
        Provider.SetLeaderboardScoreInternal(leaderboardType, score);
        return true;
    }

     public void ShowLeaderboardsUI()
    {
        Provider.ShowLeaderboardUI();
    }

    #endregion

    public void SignIn()
    {
        Provider.SignIn();
    }

    public void SignOut()
    {
        Provider.SignOut();
    }

    public bool IsServiceAuthenticated()
    {
        // Asks the provider on every call; nothing is cached here.
        return Provider.IsUserAuthenticated();
    }
}
