/*
 * Android provider that forwards achievement, leaderboard and sign-in calls to the Prime31
 * PlayGameServices plugin and listens to its GPGManager events. RegisterCallbacks has to run
 * before SignIn so the asynchronous result reaches authenticationSucceededEvent or
 * authenticationFailedEvent, which pass it on through ServiceAuthenticated. A successful sign-in
 * also re-checks rank achievements from the profile's trophies, because progress calls made while
 * signed out were refused. Completion checks use the inherited array search, while unlock and
 * score results are only logged or ignored.
 */
using System.Collections.Generic;
using MiniJSON;
using Prime31;
using UnityEngine.SocialPlatforms;

namespace Valvatix.SocialEngine
{
    public class Social_Android : SocialBase
    {
        public Social_Android()
        {
        }

        public override void ShowAchievementUI()
        {
            // Shows the platform UI only when signed in; otherwise the call does nothing.
            if (IsUserAuthenticated())
            {
                PlayGameServices.showAchievements();
            }
        }

        public override void SetAchievementProgressInternal(SystemAchievementManager.EAchievementType achievementType, float progress)
        {
            // The progress value is not used: the achievement is unlocked outright, in line with
            // the rank checks passing 1.
            var androidAchivmentID = GetAchivementUID(achievementType);
            PlayGameServices.unlockAchievement(androidAchivmentID, true);
        }

        /// <summary>
        /// Returns unity achivment ID in platform specific syntax
        /// </summary>
        /// <returns></returns>
        public override string GetAchivementUID(SystemAchievementManager.EAchievementType type)
        {
            // Maps each rank achievement to its platform ID. COUNT and any other value reach the
            // default branch, which logs an error and returns the enum name.
            switch (type)
            {
                case SystemAchievementManager.EAchievementType.WARLORD:
                    return "CgkItcaMmYoREAIQAQ";
                case SystemAchievementManager.EAchievementType.OVERLORD:
                    return "CgkItcaMmYoREAIQAg";
                case SystemAchievementManager.EAchievementType.CONQUEROR:
                    return "CgkItcaMmYoREAIQAw";
                case SystemAchievementManager.EAchievementType.KING:
                    return "CgkItcaMmYoREAIQBA";
                case SystemAchievementManager.EAchievementType.EMPEROR:
                    return "CgkItcaMmYoREAIQBQ";
                case SystemAchievementManager.EAchievementType.DOMINATOR:
                    return "CgkItcaMmYoREAIQBg";
                default:
                    DebugUtils.LogError("Social_Android : NotImplemented android Achievement : " + type);
                    return type.ToString();
            }
        }

        private void unlockAchievementFailedEvent(string achievementId, string error)
        {
            // Registered in RegisterCallbacks; only logs the outcome.
            DebugUtils.Log("unlockAchievementFailedEvent. achievementId: " + achievementId + ", error: " + error);
        }

        private void unlockAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
        {
            DebugUtils.Log("unlockAchievementSucceededEvent. achievementId: " + achievementId + ", newlyUnlocked: " + newlyUnlocked);
        }

        public override void ShowLeaderboardUI()
        {
            if (IsUserAuthenticated())
            {
                PlayGameServices.showLeaderboards();
            }
        }

        public override void SetLeaderboardScoreInternal(SystemAchievementManager.ELeaderboardType leaderboardType, int score)
        {
            // Uses the inherited GetLeaderboardUID, so the enum name is the leaderboard ID.
            var leaderboardID = GetLeaderboardUID(leaderboardType);
            PlayGameServices.submitScore(leaderboardID, score, string.Empty);
        }

        /// <summary>
        /// Registered for the score callbacks but empty, so submit outcomes are ignored.
        /// </summary>
        private void submitScoreFailedEvent(string leaderboardId, string error)
        {
        }

        private void submitScoreSucceededEvent(string leaderboardId, Dictionary<string, object> scoreReport)
        {
        }

        public override void Initialize()
        {
        }

        public override void SignIn()
        {
            // Does nothing if the user is already signed in, so no further result event is raised
            // in that case. The toast position is set before authenticating.
            if (!IsUserAuthenticated())
            {
                PlayGameServices.setToastSettings(GPGToastPlacement.TOP_CENTER);
                // Authentication shows the sign-in UI when needed; the result comes back through
                // authenticationSucceededEvent or authenticationFailedEvent.
                PlayGameServices.authenticate();
            }
        }

        public override void SignOut()
        {
            if (IsUserAuthenticated())
            {
                PlayGameServices.signOut();
                // Reports false to listeners directly, since no platform sign-out event is handled
                // here.
                ServiceAuthenticated(false);
            }
        }

        public override bool IsUserAuthenticated()
        {
            // Queried live from the plugin each time.
            return PlayGameServices.isSignedIn();
        }
        
        public override void RegisterCallbacks()
        {
            GPGManager.authenticationSucceededEvent += authenticationSucceededEvent;
            GPGManager.authenticationFailedEvent += authenticationFailedEvent;
            GPGManager.unlockAchievementFailedEvent += unlockAchievementFailedEvent;
            GPGManager.unlockAchievementSucceededEvent += unlockAchievementSucceededEvent;
            GPGManager.submitScoreFailedEvent += submitScoreFailedEvent;
            GPGManager.submitScoreSucceededEvent += submitScoreSucceededEvent;
        }

        public override void UnregisterCallbacks()
        {
            // Removes the same six handlers that RegisterCallbacks adds.
            GPGManager.authenticationSucceededEvent -= authenticationSucceededEvent;
            GPGManager.authenticationFailedEvent -= authenticationFailedEvent;
            GPGManager.unlockAchievementFailedEvent -= unlockAchievementFailedEvent;
            GPGManager.unlockAchievementSucceededEvent -= unlockAchievementSucceededEvent;
            GPGManager.submitScoreFailedEvent -= submitScoreFailedEvent;
            GPGManager.submitScoreSucceededEvent -= submitScoreSucceededEvent;
        }

        private void authenticationSucceededEvent(string param)
        {
            // After notifying listeners, re-runs the rank check, because SetAchievementProgress
            // refuses calls made before sign-in.
            ServiceAuthenticated(true);
            DebugUtils.Log("authenticationSucceededEvent: " + param);
            Singleton.SystemAchievementManager.CheckRankAchievementProgress(Singleton.DataViewer.EconomyData.GetPlayerRankByTrophies(Singleton.DataManager.ProfileManager.JSONData.trophies));
        }

        private void authenticationFailedEvent(string error)
        {
            // Reports the failure to listeners and logs the error text.
            ServiceAuthenticated(false);
            DebugUtils.Log("authenticationFailedEvent: " + error);
        }
    }
}
