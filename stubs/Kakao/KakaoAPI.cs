// Stand-in for the Kakao plugin for Unity (UnityKakaoPluginNS): sign-in succeeds for the one local user
// (SdkSupport.LocalUser), and the session stays until LogOut, across runs; friend lists are empty;
// invites and Kakao Story posts succeed. Answers arrive on a later frame.
using System;
using System.Collections.Generic;
using SdkSupport;

namespace UnityKakaoPluginNS
{
    public class KakaoUser
    {
        public long ID;
        public string UUID;
        public string nickname;
        public string avatarURL;
        public string supportedOS;
        public int invitesRemaining;
        public bool registeredApp;
    }

    public static class KakaoAPI
    {
        const string Service = "kakao";
        const string NotLoggedIn = "the user is not logged in to Kakao";

        public static bool IsLoggedIn => LocalUser.IsSignedIn(Service);

        // The local user has a Kakao Story account.
        public static bool IsKakaoStoryUser => IsLoggedIn;

        public static void Init(Action<bool> onComplete) => SdkCallbacks.Later(() => onComplete?.Invoke(true));

        public static void LogIn(Action onSuccess, Action<string> onFail)
        {
            LocalUser.SetSignedIn(Service, true);
            SdkCallbacks.Later(() => onSuccess?.Invoke());
        }

        public static void LogOut(Action onComplete)
        {
            LocalUser.SetSignedIn(Service, false);
            SdkCallbacks.Later(() => onComplete?.Invoke());
        }

        public static string GetToken() => IsLoggedIn ? LocalUser.Token(Service) : null;

        public static void GetUserInfo(Action<KakaoUser> onSuccess, Action<string> onFail)
        {
            if (!IsLoggedIn) { SdkCallbacks.Later(() => onFail?.Invoke(NotLoggedIn)); return; }
            var me = new KakaoUser
            {
                ID = long.TryParse(LocalUser.UserId, out long id) ? id : 0,
                UUID = LocalUser.UserId,
                nickname = LocalUser.UserName,
                avatarURL = string.Empty,
                supportedOS = "android",
                registeredApp = true,
            };
            SdkCallbacks.Later(() => onSuccess?.Invoke(me));
        }

        public static void GetFriends(Action<List<KakaoUser>> onSuccess, Action<string> onFail) => Friends(onSuccess, onFail);

        public static void GetInvitableFriends(Action<List<KakaoUser>> onSuccess, Action<string> onFail) => Friends(onSuccess, onFail);

        static void Friends(Action<List<KakaoUser>> onSuccess, Action<string> onFail)
        {
            if (!IsLoggedIn) SdkCallbacks.Later(() => onFail?.Invoke(NotLoggedIn));
            else SdkCallbacks.Later(() => onSuccess?.Invoke(new List<KakaoUser>()));
        }

        // The callback gets success and an error code (0 when it succeeded).
        public static void InviteFriend(string receiverId, string templateId, Dictionary<string, string> templateArgs, Action<bool, int> onComplete)
        {
            bool ok = IsLoggedIn && !string.IsNullOrEmpty(receiverId);
            SdkCallbacks.Later(() => onComplete?.Invoke(ok, ok ? 0 : -1));
        }

        public static void PostStory(string templateId, string message, Action<bool> onComplete)
        {
            bool ok = IsLoggedIn;
            SdkCallbacks.Later(() => onComplete?.Invoke(ok));
        }
    }
}
