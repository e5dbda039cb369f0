// Stand-in for the Prime31 Play Game Services plug-in's GPGManager, so the game's code runs here.
using System;
using System.Collections.Generic;

namespace Prime31
{
    /// <summary>The results of PlayGameServices calls, raised before the call returns.</summary>
    public static class GPGManager
    {
        public static event Action<string> authenticationSucceededEvent;
        public static event Action<string> authenticationFailedEvent;
        public static event Action<GPGSnapshot> loadSnapshotSucceededEvent;
        public static event Action<string> loadSnapshotFailedEvent;
        public static event Action saveSnapshotSucceededEvent;
        public static event Action<string> saveSnapshotFailedEvent;
        public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
        public static event Action<string, string> submitScoreFailedEvent;
        public static event Action<string, bool> unlockAchievementSucceededEvent;
        public static event Action<string, string> unlockAchievementFailedEvent;

        /// <summary>
        /// Each raiser calls its handlers synchronously inside the PlayGameServices call. A handler
        /// that throws therefore propagates out of that call, and one that calls PlayGameServices
        /// again re-enters it. The real plug-in raises these events later, from callbacks sent by
        /// the native side.
        /// </summary>
        internal static void AuthenticationSucceeded(string playerId)
        {
            if (authenticationSucceededEvent != null) authenticationSucceededEvent(playerId);
        }

        internal static void AuthenticationFailed(string error)
        {
            if (authenticationFailedEvent != null) authenticationFailedEvent(error);
        }

        internal static void LoadSnapshotSucceeded(GPGSnapshot snapshot)
        {
            if (loadSnapshotSucceededEvent != null) loadSnapshotSucceededEvent(snapshot);
        }

        internal static void LoadSnapshotFailed(string error)
        {
            if (loadSnapshotFailedEvent != null) loadSnapshotFailedEvent(error);
        }

        internal static void SaveSnapshotSucceeded()
        {
            if (saveSnapshotSucceededEvent != null) saveSnapshotSucceededEvent();
        }

        internal static void SaveSnapshotFailed(string error)
        {
            if (saveSnapshotFailedEvent != null) saveSnapshotFailedEvent(error);
        }

        internal static void SubmitScoreSucceeded(string leaderboardId, Dictionary<string, object> report)
        {
            if (submitScoreSucceededEvent != null) submitScoreSucceededEvent(leaderboardId, report);
        }

        internal static void SubmitScoreFailed(string leaderboardId, string error)
        {
            if (submitScoreFailedEvent != null) submitScoreFailedEvent(leaderboardId, error);
        }

        internal static void UnlockAchievementSucceeded(string achievementId, bool newlyUnlocked)
        {
            if (unlockAchievementSucceededEvent != null) unlockAchievementSucceededEvent(achievementId, newlyUnlocked);
        }

        internal static void UnlockAchievementFailed(string achievementId, string error)
        {
            if (unlockAchievementFailedEvent != null) unlockAchievementFailedEvent(achievementId, error);
        }
    }
}
