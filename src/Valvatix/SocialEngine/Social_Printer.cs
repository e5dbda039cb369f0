/*
 * Logging-only provider that writes each achievement and leaderboard call as a warning instead of
 * contacting a platform. It reports itself as signed in and every achievement as incomplete, so
 * SystemAchievementManager's guards pass and every progress call reaches the log.
 */
using MiniJSON;
using Prime31;
using UnityEngine.SocialPlatforms;

namespace Valvatix.SocialEngine
{
    public class Social_Printer : SocialBase
    {
        public Social_Printer()
        {
        }

        public override void ShowAchievementUI()
        {
            LogInternal("Provider : ShowAchievementUI");
        }

        public override void ResetAchievements()
        {
            LogInternal("Provider : ResetAchievements");
        }

        public override bool IsAchievementComplete(SystemAchievementManager.EAchievementType achievementType)
        {
            // Never complete, so SystemAchievementManager skips no progress call.
            return false;
        }

        public override void SetAchievementProgressInternal(SystemAchievementManager.EAchievementType achievementType, float progress)
        {
            LogInternal("Provider : SetAchievementProgressInternal [" + achievementType + "]  progress : " + progress);
        }

        public override void SetLeaderboardScoreInternal(SystemAchievementManager.ELeaderboardType leaderboardType, int score)
        {
            LogInternal("Provider : SetLeaderboardScoreInternal [" + leaderboardType + "]  with score :" + score);
        }

        public override void ShowLeaderboardUI()
        {
            LogInternal("Provider : ShowLeaderboardUI");
        }

        public override void Initialize()
        {
            LogInternal("Social_Printer : Initialize");
        }

        public override bool IsUserAuthenticated()
        {
            // Signed in on every query, so the manager's authentication guards never block a call.
            return true;
        }

        private void LogInternal(string log)
        {
            // Shared sink for every log line, written at warning level.
            DebugUtils.LogWarning(log);
        }
    }

}
