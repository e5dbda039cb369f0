/*
 * Base social provider whose virtual members are no-ops or defaults, overridden by platform
 * classes. It holds optional arrays of achievements and leaderboards, which the lookup helpers
 * search by a string ID taken from the overridable UID methods. Subclasses report sign-in changes
 * through ServiceAuthenticated, which raises onSignInResult.
 */
using UnityEngine.SocialPlatforms;

namespace Valvatix.SocialEngine
{
    public class SocialBase
    {
        /// <summary>
        /// achivement in progress (complete or not, depending on the criteria in wontrol panel)
        /// </summary>
        protected IAchievement[] _achievementsInProgress;
        protected ILeaderboard[] _allLeaderboards;
        public delegate void OnSignInResult(bool result);
        public event OnSignInResult onSignInResult = delegate { };

        public virtual void ShowAchievementUI(){}

        /// <summary>
        /// ResetAchievements this instance.
        /// </summary>
        public virtual void ResetAchievements(){}

        public virtual void SetAchievementProgressInternal(SystemAchievementManager.EAchievementType achievmentType, float progress){}

        /// <summary>
        /// Returns false both when the achievement is not found and when it is found but
        /// incomplete.
        /// </summary>
        public virtual bool IsAchievementComplete(SystemAchievementManager.EAchievementType achievmentType)
        {
            var ach = GetAchievement(achievmentType);
            if (ach != null)
                return ach.completed;

            return false;
        }

        /// <summary>
        /// Linear search by ID. It returns null when the array is unset or no entry matches.
        /// </summary>
        protected IAchievement GetAchievement(SystemAchievementManager.EAchievementType achievmentType)
        {
            if (_achievementsInProgress == null)
                return null;

            var searchedAchivmentID = GetAchivementUID(achievmentType);
            foreach (var elem in _achievementsInProgress)
            {
                if (elem.id == searchedAchivmentID)
                    return elem;
            }
            return null;
        }


        /// <summary>
        /// Returns unity achivment ID
        /// </summary>
        /// <returns></returns>
        public virtual string GetAchivementUID(SystemAchievementManager.EAchievementType type)
        {
            // The default ID is the enum name, for example WARLORD; platform classes map it to
            // their own IDs.
            return type.ToString();
        }

        public virtual void SetLeaderboardScoreInternal(SystemAchievementManager.ELeaderboardType leaderboardType, int score){}

        public virtual void ShowLeaderboardUI(){}

        protected ILeaderboard GetLeaderboard(SystemAchievementManager.ELeaderboardType leaderboardType)
        {
            if (_allLeaderboards == null)
            {
                return null;
            }
            var searchedLeaderboardID = GetLeaderboardUID(leaderboardType);
            foreach (var elem in _allLeaderboards)
            {
                if (elem.id == searchedLeaderboardID)
                    return elem;
            }
            return null;
        }

        protected virtual string GetLeaderboardUID(SystemAchievementManager.ELeaderboardType type)
        {
            // The default ID is the enum name, for example TOP_PLAYER. Social_Android does not
            // override this, so it submits scores under that name.
            return type.ToString();
        }


        public virtual void Initialize(){}

        public virtual void SignIn(){}

        public virtual void SignOut(){}

        public virtual void RegisterCallbacks(){}

        public virtual void UnregisterCallbacks(){}

        public virtual bool IsUserAuthenticated()
        {
            // Defaults to signed out, so with a provider that does not override this,
            // SystemAchievementManager's guarded calls return false.
            return false;
        }

        protected void ServiceAuthenticated(bool result)
        {
            // The event starts with an empty delegate, so it can be raised when nobody has
            // subscribed.
            onSignInResult(result);
        }
    }
}
