// Stand-in for the VK SDK for Unity (UnityVKPluginNS): sign-in succeeds for the one local user
// (SdkSupport.LocalUser) and the session stays until ForceLogout, across runs; requests are answered by
// the local VK API (VkLocalApi). Answers and events arrive on a later frame.
using System;
using System.Collections.Generic;
using SdkSupport;
using UnityVKPluginNS.SimpleJSON;

namespace UnityVKPluginNS
{
    public enum VKSettings { VK_PER_FRIENDS, VK_PER_PHOTOS }

    public class VKError
    {
        public string message;
    }

    public class VKResponse
    {
        public JSONNode json;
    }

    public class VKAccessToken
    {
        public string accessToken;
        public string userId;
        public string email;

        // A token as VK's sign-in page hands it back: "access_token=..&expires_in=..&user_id=.." (the part
        // after '#' of the page address), or the bare token.
        public static VKAccessToken ParseAccessTokenData(string data)
        {
            var token = new VKAccessToken();
            data = data ?? string.Empty;
            if (data.Contains("#")) data = data.Substring(data.IndexOf('#') + 1);
            if (!data.Contains("=")) { token.accessToken = data; return token; }
            foreach (string pair in data.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0) continue;
                string value = Uri.UnescapeDataString(pair.Substring(eq + 1));
                switch (pair.Substring(0, eq))
                {
                    case "access_token": token.accessToken = value; break;
                    case "user_id": token.userId = value; break;
                    case "email": token.email = value; break;
                }
            }
            return token;
        }
    }

    public class VKSdk
    {
        const string Service = "vk";
        static VKSdk sdk;

        public static VKSdk instance => sdk ?? (sdk = new VKSdk());

        public event Action<bool, VKAccessToken> OnInitComplete;
        public event Action<bool, VKAccessToken> OnAuthComplete;
        public event Action<VKAccessToken> OnReceivedNewToken;

        // The local token never expires, so this event never fires.
        public event Action<VKAccessToken> OnTokenHasExpired { add { } remove { } }

        public VKAccessToken accessToken { get; private set; }
        public bool isLoggedIn => accessToken != null;

        // The game runs as a plain app, not from VK's games catalogue.
        public bool instaledFromCatalog => false;

        public void Init(string appId, string[] scope)
        {
            if (LocalUser.IsSignedIn(Service)) accessToken = LocalToken();
            var token = accessToken;
            SdkCallbacks.Later(() => OnInitComplete?.Invoke(true, token));
        }

        public void Authorize(string[] scope)
        {
            accessToken = LocalToken();
            LocalUser.SetSignedIn(Service, true);
            var token = accessToken;
            SdkCallbacks.Later(() =>
            {
                OnReceivedNewToken?.Invoke(token);
                OnAuthComplete?.Invoke(true, token);
            });
        }

        public void ForceLogout()
        {
            accessToken = null;
            LocalUser.SetSignedIn(Service, false);
        }

        public void Request(string method, Dictionary<string, string> parameters, Action<VKResponse, VKError> callback)
        {
            string answer = isLoggedIn
                ? VkLocalApi.Answer(method, parameters)
                : VkLocalApi.AuthorizationFailed("the user is not signed in");
            SdkCallbacks.Later(() =>
            {
                if (VkLocalApi.Split(answer, out string response, out string error)) callback?.Invoke(new VKResponse { json = JSON.Parse(response) }, null);
                else callback?.Invoke(null, new VKError { message = error });
            });
        }

        static VKAccessToken LocalToken() => new VKAccessToken { accessToken = LocalUser.Token(Service), userId = LocalUser.UserId };
    }
}
