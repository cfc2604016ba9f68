// Stand-in for the Unity engine: Social, the social platform with nobody signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    /// <summary>
    /// Every report calls back with false and the UI calls do nothing.
    /// </summary>
    public static class Social
    {
        private static readonly ILocalUser _localUser = new LocalUser();

        public static ILocalUser localUser
        {
            get { return _localUser; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ShowLeaderboardUI()
        {
        }

        public static void ShowAchievementsUI()
        {
        }
    }
}
