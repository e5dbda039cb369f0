// Stand-in for the Prime31 Play Game Services plug-in's PlayGameServices, so the game's code runs here.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    /// <summary>
    /// A local player account for this process. Nobody is signed in until authenticate is called;
    /// silent sign-in works only after an earlier sign-in that was not signed out. Saved games
    /// (snapshots), unlocked achievements and best scores are kept in memory. Results come back
    /// through GPGManager's events before each call returns; nothing is shown on screen.
    /// </summary>
    public static class PlayGameServices
    {
        private const string PlayerId = "local-player";
        private const string NotSignedIn = "not signed in";

        private static bool _signedIn;
        private static bool _canSignInSilently;
        private static GPGToastPlacement _toastPlacement;
        private static readonly Dictionary<string, byte[]> _snapshots = new Dictionary<string, byte[]>();
        private static readonly HashSet<string> _unlockedAchievements = new HashSet<string>();
        private static readonly Dictionary<string, long> _bestScores = new Dictionary<string, long>();

        public static void authenticate()
        {
            _signedIn = true;
            _canSignInSilently = true;
            GPGManager.AuthenticationSucceeded(PlayerId);
        }

        public static void attemptSilentAuthentication()
        {
            if (_canSignInSilently)
            {
                _signedIn = true;
                GPGManager.AuthenticationSucceeded(PlayerId);
            }
            else
            {
                GPGManager.AuthenticationFailed("no earlier sign-in to resume");
            }
        }

        public static bool isSignedIn()
        {
            return _signedIn;
        }

        public static void signOut()
        {
            _signedIn = false;
            _canSignInSilently = false;
        }

        public static void setToastSettings(GPGToastPlacement placement)
        {
            _toastPlacement = placement;
        }

        public static void showAchievements()
        {
            Debug.Log("PlayGameServices: achievements " + string.Join(", ", _unlockedAchievements));
        }

        public static void showLeaderboards()
        {
            foreach (KeyValuePair<string, long> best in _bestScores)
            {
                Debug.Log("PlayGameServices: leaderboard " + best.Key + " best " + best.Value);
            }
        }

        /// <summary>Keeps the higher of the new and the best score for the leaderboard.</summary>
        public static void submitScore(string leaderboardId, long score, string scoreTag)
        {
            if (!_signedIn)
            {
                GPGManager.SubmitScoreFailed(leaderboardId, NotSignedIn);
                return;
            }
            long best;
            if (!_bestScores.TryGetValue(leaderboardId, out best) || score > best)
            {
                _bestScores[leaderboardId] = score;
            }
            Dictionary<string, object> report = new Dictionary<string, object>();
            report["leaderboardId"] = leaderboardId;
            report["score"] = score;
            report["bestScore"] = _bestScores[leaderboardId];
            report["scoreTag"] = scoreTag;
            GPGManager.SubmitScoreSucceeded(leaderboardId, report);
        }

        public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
        {
            if (!_signedIn)
            {
                GPGManager.UnlockAchievementFailed(achievementId, NotSignedIn);
                return;
            }
            bool newlyUnlocked = _unlockedAchievements.Add(achievementId);
            GPGManager.UnlockAchievementSucceeded(achievementId, newlyUnlocked);
        }

        /// <summary>Stores a copy of data under snapshotName; the conflict policy has nothing to settle with one device.</summary>
        public static void saveSnapshot(string snapshotName, bool createIfMissing, byte[] data, string description, GPGSnapshotConflictPolicy conflictPolicy)
        {
            if (!_signedIn)
            {
                GPGManager.SaveSnapshotFailed(NotSignedIn);
                return;
            }
            if (!createIfMissing && !_snapshots.ContainsKey(snapshotName))
            {
                GPGManager.SaveSnapshotFailed("no snapshot named " + snapshotName);
                return;
            }
            _snapshots[snapshotName] = data == null ? new byte[0] : (byte[])data.Clone();
            GPGManager.SaveSnapshotSucceeded();
        }

        public static void loadSnapshot(string snapshotName)
        {
            byte[] data;
            if (!_signedIn)
            {
                GPGManager.LoadSnapshotFailed(NotSignedIn);
            }
            else if (!_snapshots.TryGetValue(snapshotName, out data))
            {
                GPGManager.LoadSnapshotFailed("no snapshot named " + snapshotName);
            }
            else
            {
                GPGSnapshot snapshot = new GPGSnapshot();
                snapshot.snapshotData = (byte[])data.Clone();
                GPGManager.LoadSnapshotSucceeded(snapshot);
            }
        }

        public static void deleteSnapshot(string snapshotName)
        {
            if (_signedIn)
            {
                _snapshots.Remove(snapshotName);
            }
        }
    }
}
