/*
 * Tracks achievement progress in the player profile and queues an on-screen notice whenever a
 * change moves an achievement to a higher progress step from balance data. Achievements are keyed
 * by their enum names through AchievementsNameResolver. Each Update call shows at most one queued
 * notice, and only while the notice control exists, is hidden and no scene is loading. Reward
 * collection compares lastCollectedReward with the current step, and IsAnyRewardAvaliable, run
 * when the main or map scene finishes loading, sets the new-achievement indicator.
 */
using System.Collections.Generic;
using UnityEngine;

public class AppAchievementManager : BaseSingletonObject
{
    public enum Achievements
    {
        achivFortress,
        achivMakeIt,
        achivBroaden,
        achivFirepower,
        achivGoldJaunt,
        achivElixirRaid,
        achivEndless,
        achivGraysons,
        achivRemember,
        achivEnemy,
        achivLeague,
        achivHome,
        achivVoyager,
        achivWall,

        achivEffort,
        achivManpower,
        achivSkies,
        achivLaser,
        achivShells,
        achivDestruction,
    }

    /// <summary>
    /// Assigned from outside; while it is null, Update leaves queued achievements waiting.
    /// </summary>
    public AchievementAccomplishedControl AccomplishedAchievementControl;

    //gdy w tym samym czasie, wpadnie dla achievementua dwie zdobycze to nie wyświetlajmy jeden na drugi tylko kolejkujmy
    private List<Achievements> _achievementsToShow = new List<Achievements>();
    

    public AppAchievementManager()
    {

    }

    ~AppAchievementManager()
    {
        
    }

    protected override void InitInternal()
    {
        base.InitInternal();
        Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
    }
    protected override void DeinitInternal()
    {
        base.DeinitInternal();
    }
    public void OnSceneLoad(ScenesManager.ESceneType scene, ScenesManager.LevelStatePhase phase)
    {
        if (scene == ScenesManager.ESceneType.SCENE_MAIN || scene == ScenesManager.ESceneType.SCENE_MAP)
        {
            if (phase == ScenesManager.LevelStatePhase.END)
            {
                AchievementIndicatorControl.bNewAchievement = IsAnyRewardAvaliable();;
            }
        }
    }
    /// <summary>
    /// Shows the oldest queued achievement first and removes it only after handing it to the
    /// control, so a busy or missing control delays notices without losing them.
    /// </summary>
    public void Update()
    {
        if (_achievementsToShow.Count > 0)
        {
            if (AccomplishedAchievementControl != null && 
                AccomplishedAchievementControl.IsHided() &&
                Singleton.ScenesManager.IsLoadInProgress() == false)
            {
                AccomplishedAchievementControl.ShowAccomplishedAchievControl(_achievementsToShow[0]);
                _achievementsToShow.RemoveAt(0);

                AchievementIndicatorControl.bNewAchievement = true;
            }
        }
    }

    /// <summary>
    /// Compares the step before and after the write to decide whether to queue a notice. Example:
    /// step 1 before, the increment pushes progress past the next threshold, step 2 after, so the
    /// achievement is queued; crossing two thresholds in one call still queues it only once.
    /// </summary>
    public void IncrementAchievementProgres(Achievements eAchievement, int incrementValue = 1)
    {
        int step = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementCurrentProgressStep(AchievementsNameResolver(eAchievement));

        Singleton.DataManager.ProfileManager.Writer.IncrementAchievementProgress(AchievementsNameResolver(eAchievement), incrementValue);

        int newstep = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementCurrentProgressStep(AchievementsNameResolver(eAchievement));

        if(step < newstep)
        {
            _achievementsToShow.Add(eAchievement);
        }
    }

    /// <summary>
    /// Ignores values not above the stored progress, so progress never moves backwards and an equal
    /// value queues nothing.
    /// </summary>
    public void SetAchievementProgres(Achievements eAchievement, int newProgres)
    {
        int oldProgres = Singleton.DataManager.ProfileManager.Viewer.GetAchievementData(AchievementsNameResolver(eAchievement)).currentProgress;
        if (oldProgres >= newProgres)
        {
            return;
        }

        int step = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementCurrentProgressStep(AchievementsNameResolver(eAchievement));
        Singleton.DataManager.ProfileManager.Writer.SetAchievementProgress(AchievementsNameResolver(eAchievement), newProgres);
        int newstep = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementCurrentProgressStep(AchievementsNameResolver(eAchievement));

        if (step < newstep)
        {
            _achievementsToShow.Add(eAchievement);
        }
    }

    /// <summary>
    /// Checks achievements in declaration order and stops at the first with an uncollected reward.
    /// For achivHome it also queues the notice once, guarded by a temporary flag that is saved at
    /// once. If an earlier achievement already has a reward, achivHome is not reached in that call.
    /// </summary>
    public bool IsAnyRewardAvaliable()
    {
        foreach (Achievements eAchievement in System.Enum.GetValues(typeof(Achievements)))
        {
            if(IsRewardAvaliable(eAchievement) == true)
            {
                if(eAchievement == Achievements.achivHome)
                {
                    if (Singleton.DataManager.TemporaryManager.Viewer.WasAccomplishedPopupShown() == false)
                    {
                        _achievementsToShow.Add(eAchievement);
                        Singleton.DataManager.TemporaryManager.Writer.WasAccomplishedPopupShown(true);
                        Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();
                    }
                }

                return true;
            }
        }

        return false;
        
    }

    /// <summary>
    /// A reward is available when lastCollectedReward differs from the current step and is not 2.
    /// Example: collected 1 with current step 2 gives true; collected 2 gives false at any step.
    /// </summary>
    public bool IsRewardAvaliable(Achievements eAchievement)
    {
        PlayerJSONProfile.Achievement achieve = Singleton.DataManager.ProfileManager.Viewer.GetAchievementData(AchievementsNameResolver(eAchievement));
        int currentStepProgress = Singleton.DataManager.BalconomyManager.Viewer.GetAchievementCurrentProgressStep(AchievementsNameResolver(eAchievement));

        if(achieve.lastCollectedReward > currentStepProgress)
        {
            Debug.LogWarning("zaliczony achievement nie powinien byc wyzszy niz wskazuje na to aktualny progres");
        }

        if (achieve.lastCollectedReward == currentStepProgress)
        {
            return false;
        }

        if (achieve.lastCollectedReward == 2)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Looks up the reward for the step after the last collected one, except when that value is 2,
    /// where step 2 itself is used. Example: collected 0 looks up step 1; collected 2 looks up step
    /// 2.
    /// </summary>
    public int GetPlayerReward(Achievements eAchievement)
    {
        int collectedStep = Singleton.DataManager.ProfileManager.Viewer.GetAchievementData(AchievementsNameResolver(eAchievement)).lastCollectedReward;
        if (collectedStep != 2)
        {
            collectedStep = collectedStep + 1;
        }
        return Singleton.DataManager.BalconomyManager.Viewer.GetRewardForAchievementStep(AchievementsNameResolver(eAchievement), collectedStep);
    }

    /// <summary>
    /// Advances lastCollectedReward by one per call, so calling it twice for one collection skips a
    /// step.
    /// </summary>
    public void SetAchievementLastCollectReward(Achievements eAchievement)
    {
        Singleton.DataManager.ProfileManager.Writer.SetNewLastCollectReward(AchievementsNameResolver(eAchievement),
            Singleton.DataManager.ProfileManager.Viewer.GetAchievementData(AchievementsNameResolver(eAchievement)).lastCollectedReward + 1);

        //jeżli człowiek w AccomplishPopupie nie kliknie w 'Collect' a wyjdzie z Home to moga wydarzyc sie rzeczy niepożądane
        //więć odblokowujemy mu Collect
        if (eAchievement == Achievements.achivHome)
        {
            Singleton.DataManager.TemporaryManager.Writer.WasAccomplishedPopupShown(false);
            Singleton.DataManager.TemporaryManager.SaveImmediatelyTemporaryData();
        }
    }

    /// <summary>
    /// The enum name is the key in both profile and balance data, so renaming a member breaks
    /// lookups of saved progress.
    /// </summary>
    public string AchievementsNameResolver(Achievements eAchievement)
    {
        return System.Enum.GetName(eAchievement.GetType(), eAchievement);
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws an ArgumentException for a name not in the
    /// enum.
    /// </summary>
    public Achievements AchievementsNameResolver(string sAchievement)
    {
        return (Achievements)System.Enum.Parse(typeof(Achievements), sAchievement);
    }
}
