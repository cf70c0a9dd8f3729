// Stand-in for Google Play Games for Unity: the platform. Sign-in succeeds for the one local user
// (SdkSupport.LocalUser); a silent sign-in succeeds only when the user signed in before and did not
// sign out. Achievements live in a local store that the game's reports fill. Answers arrive on a later
// frame; the achievement and leaderboard screens show nothing (the achievements screen logs the store's achievements).
using System;
using GooglePlayGames.BasicApi;
using SdkSupport;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesLocalUser
    {
        internal bool signedIn;

        public string id => signedIn ? LocalUser.UserId : string.Empty;
        public string userName => signedIn ? LocalUser.UserName : string.Empty;
        public bool authenticated => signedIn;
    }

    public class PlayGamesPlatform
    {
        const string Service = "google_play_games";
        static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null) InitializeInstance(new PlayGamesClientConfiguration.Builder().Build());
                return instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (instance == null) instance = new PlayGamesPlatform();
        }

        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        public PlayGamesLocalUser localUser => user;
        public PlayGamesClient Client { get; } = new PlayGamesClient();

        public void Authenticate(Action<bool> callback, bool silent = false)
        {
            bool success = !silent || LocalUser.IsSignedIn(Service);
            Trace((silent ? "silent " : "") + "sign-in " + (success ? "succeeded" : "failed: the user has not signed in before"));
            if (success)
            {
                user.signedIn = true;
                LocalUser.SetSignedIn(Service, true);
            }
            SdkCallbacks.Later(() => callback?.Invoke(success));
        }

        public void SignOut()
        {
            user.signedIn = false;
            LocalUser.SetSignedIn(Service, false);
        }

        public void GetIdToken(Action<string> callback)
        {
            string token = user.signedIn ? LocalUser.Token(Service) : null;
            SdkCallbacks.Later(() => callback?.Invoke(token));
        }

        public void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            bool done = user.signedIn && Client.Report(achievementId, progress);
            SdkCallbacks.Later(() => callback?.Invoke(done));
        }

        public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
        {
            bool done = user.signedIn && Client.Increment(achievementId, steps);
            SdkCallbacks.Later(() => callback?.Invoke(done));
        }

        public void ShowAchievementsUI() => Trace("achievements screen (nothing shown): " + Client.Describe());

        public void ShowLeaderboardUI() => Trace("leaderboards screen (nothing shown)");

        static void Trace(string message)
        {
            if (DebugLogEnabled) Debug.Log("Google Play Games stand-in: " + message);
        }
    }
}
