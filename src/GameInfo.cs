using UnityEngine;
using System;
using System.Collections.Generic;
using System.Web;

using SocialPlugins;
using ALNOMEX;

/// <summary>
/// Целиком статический класс, реализующий основную информацию о запущенной игре, работу с Android API, и т.д.
/// </summary>
public static class GameInfo
{
    public static readonly string API2_RELEASE = GameUris.API2_RELEASE;
    public static readonly string API2_DEBUG = GameUris.API2_DEBUG;
    public static readonly string FB_BROWSER_LOGIN_DEBUG = "http://dev.game-backend.example/fb-webgl/auth";
    public static readonly string FB_BROWSER_LOGIN_RELEASE = "http://api.game-backend.example/fb-webgl/auth";
    public static readonly string HEYZAP_PUBLISHER_ID = "YOUR_HEYZAP_PUBLISHER_ID";
    private const string GOOGLE_PLAY_GAME_URL = "https://play.google.com/store/apps/details?id=com.ixvevik.aquapolisgame";
    private const string AMAZON_GAME_URL = "https://www.amazon.com/gp/mas/dl/android?p=com.ixvevik.aquapolisgame";
    private const string SAMSUNG_GAME_URL = "samsungapps://ProductDetail/com.ixvevik.aquapolisgame";

    public static readonly string AQUA_ICON_URL;
    public static readonly string AQUA_ICON_BASE_URL;

    public static bool FACEBOOK_ENABLED = true;
    public static bool TWITTER_ENABLED = false;
    public static bool VKONTAKTE_ENABLED = true;

    private static readonly string SUPPORT_EMAIL = "support@game-studio.example";

    public const string ANDROID_PKG = "com.ixvevik.aquapolisgame";
    public const string ANDROID_APP_ID = "YOUR_ANDROID_APP_ID";

    public static string MARKET_GAME_URL { get { return GOOGLE_PLAY_GAME_URL; } }

    public const string VKONTAKTE_APP_ID = "YOUR_VK_APP_ID";

    public const string FB_GROUP_URL_WEBGL = "https://www.facebook.com/AquapolisGame";
    public const string FB_GROUP_URL = "facebook.com/AquapolisGame";
    public const string FB_APP_PAGE_URL = "fb://page/353141431469190";

    public const string VK_APP_URL_WEBGL = "https://vk.com/appYOUR_VK_APP_ID";

    private static int startReasonNotificationId = -1;
    private static bool bStartReasonIdWasRead = false;
    public static int StartReasonNotificationId
    {
        get
        {
            if (!bStartReasonIdWasRead)
            {
                bStartReasonIdWasRead = true;
                AndroidJavaClass proxy = new AndroidJavaClass("com.ixvevik.aquapolisgame.AquapolisNativeActivityProxy");
                startReasonNotificationId = proxy.GetStatic<int>("StartReasonNotificationId");
            }
            return startReasonNotificationId;
        }
        set { startReasonNotificationId = value; }
    }

    public static List<string> LaunchedDeepLink
    {
        get
        {
            AndroidJavaClass proxy = new AndroidJavaClass("com.ixvevik.aquapolisgame.AquapolisNativeActivityProxy");

            string deepLink = string.Empty;
            List<string> deepLinks = new List<string>();
            int linkIndex = 0;
            do
            {
                try
                {
                    deepLink = proxy.CallStatic<string>("GetLaunchedDeepLink", linkIndex);
                }
                catch (Exception e)
                {
                    ALNOMEX.Log.ReportException(e, false);
                    deepLink = string.Empty;
                }
                if (!deepLink.IsNullOrEmpty())
                {
                    ALNOMEX.Log.Write("GameInfo", "DeepLink got: \"" + deepLink + "\"");
                    deepLinks.Add(deepLink);
                    linkIndex++;
                }
            } while (!deepLink.IsNullOrEmpty());
            return deepLinks;
        }
    }

    public static string SupportEmailURL
    {
        get
        {
            return "mailto:" + SUPPORT_EMAIL + "?subject=myuserId:" + UserId + ",apk=" +
                GameInfo.AppBuildVersion + ",locale=" + Localize.GetISO639_1_LanguageCode() + "&body=";
        }
    }

    public static int AppBuildVersion
    {
        get { return GeneratedVersion.APP_BUILD_VERSION; }
    }

    public static int AppContentVersionDefault
    {
        get { return GeneratedVersion.APP_CONTENT_VERSION_DEFAULT; }
    }

    public static int AppContentVersion
    {
        get { return AssetBundleLoader.GetContentVersion(GeneratedVersion.APP_CONTENT_VERSION_DEFAULT); }
    }

    static public string Api2Url { 
        get {
            if (UnityEngine.Debug.isDebugBuild)
            {
                return API2_DEBUG;
            }
            return API2_RELEASE;
        }
    }

    static public string Api2Domen
    {
        get
        {
            Uri uri = new Uri(Api2Url);
            return uri.Host; 
        }
    }

    static public string ProxyUrl(string url)
    {
        Uri uri = new Uri(Api2Url);
        return string.Format("{0}://{1}/proxy-url/{2}",uri.Scheme, uri.Host, HttpUtility.UrlEncode(url.Substring(url.IndexOf("://") + 3)));
    }

    static public string PlatformOSName
    {
        get
        {
            string name = string.Empty;
#if UNITY_ANDROID
            name = "Android";
#elif UNITY_IOS
            name = "IOS";          
#else
            name = Application.platform.ToString();
#endif
            return name;
        }
    }

    static private void DeleteUnityPlayerPrefs()
    {
        UnityPlayerPrefsStorage prefs = new UnityPlayerPrefsStorage();
        Vkontakte.Store(prefs);
        GameCenterProvider.Store(prefs);
        Localize.Store(prefs);
        prefs.StoreInt("notification_allowed");
        UnityEngine.PlayerPrefs.DeleteAll();
        prefs.RestoreAll();
    }

    public static void ClearUser()
    {
        ALNOMEX.PlayerPrefs.Clear();
        DeleteUnityPlayerPrefs();
        SceneControl.SetLoadOnceContext(StateLoadContext.Empty);
    }

    public static string UserId
    {
        get
        {
            string s = string.Empty;

            #region 1. Сперва, пробуем прочитать из настроек игры (это приоритетный вариант)

            int numericUserId = ALNOMEX.PlayerPrefs.GetInt("userId", 0);
            if (numericUserId != 0)
            {
                s = numericUserId.ToString();
            }

            if (s.IsNullOrEmpty())
            {
                if (!ALNOMEX.PlayerPrefs.GetString("userId.str", null).IsNullOrEmpty())
                {
                    s = ALNOMEX.PlayerPrefs.GetString("userId.str", null);
                }
            }

            #endregion

            if (!s.IsNullOrEmpty())
            {
                #region 2. Ок так мы ее получили. Надо положить её в сейв

                if (!LocalSaveFile.Info.metadata.ContainsKey("userIDmeta"))
                {
                    LocalSaveFile.Info.metadata["userIDmeta"] = s;
                    LocalSaveFile.Info.Commit();
                }
                #endregion
            }
            else
            {
                #region 3. Нихрена так мы userid не получили, значит берем его из сейва

                int inactual;
                DictionaryStringObjectExtensions.TryGetIntValue(LocalSaveFile.Info.metadata, "inactual", out inactual);
                if (inactual != 1)
                {
                    DictionaryStringObjectExtensions.TryGetStringValue(LocalSaveFile.Info.metadata, "userIDmeta", out s);
                }
                #endregion
            }

            NetworkService.SetupUserIdentifier(s);

            return s;
        }
        set
        {
            #region 1. Запись в игровые настройки

            int numericUserId;
            if (int.TryParse(value, out numericUserId))
            {
                ALNOMEX.PlayerPrefs.SetInt("userId", numericUserId);
            }
            else if (!string.IsNullOrEmpty(value))
            {
                ALNOMEX.PlayerPrefs.SetInt("userId", 0);
            }
            if (!string.IsNullOrEmpty(value))
            {
                ALNOMEX.PlayerPrefs.SetString("userId.str", value);

                #region 2. Запись в сейв

                LocalSaveFile.Info.metadata["userIDmeta"] = value;
                LocalSaveFile.Info.Commit();
                #endregion

            }
            #endregion

            NetworkService.SetupUserIdentifier(value);
        }
    }

    public static string UserToken
    {
        get
        {
            #region 1. - 2. - аналогично получению UserId
            string keymeta = ALNOMEX.PlayerPrefs.GetString("Key", null);
            if (keymeta.IsNullOrEmpty())
            {
                int inactual;
                DictionaryStringObjectExtensions.TryGetIntValue(LocalSaveFile.Info.metadata, "inactual", out inactual);
                if (inactual != 1)
                    DictionaryStringObjectExtensions.TryGetStringValue(LocalSaveFile.Info.metadata, "Key", out keymeta);
            }
            else if (!LocalSaveFile.Info.metadata.ContainsKey("Key"))
            {

                LocalSaveFile.Info.metadata["Key"] = keymeta;

                LocalSaveFile.Info.Commit();
            }
            #endregion
            return keymeta;
        }
        set
        {
            ALNOMEX.PlayerPrefs.SetString("Key", value);
            LocalSaveFile.Info.metadata["Key"] = value;
            LocalSaveFile.Info.Commit();
        }
    }

    public static void TryRemoveUserIdsFromUnityPrefs()
    {
        if (UnityEngine.PlayerPrefs.HasKey("Key") && (SceneControl.Instance != null) && SceneControl.Instance.loadingComplete)
        {
            if (!DataVault.Contains("Key"))
            {
                UserId = UserId;
                UserToken = UserToken;
            }

            UnityEngine.PlayerPrefs.DeleteKey("userId");
            UnityEngine.PlayerPrefs.DeleteKey("userId.str");
            UnityEngine.PlayerPrefs.DeleteKey("Key");
            UnityEngine.PlayerPrefs.Save();

            SceneControl.Instance.SaveState(null);
        }
    }

    public static void ChangeUser(string uid, string token)
    {
        Log.Write("GameInfo", string.Format("ChangeUser({0})", uid));
        UserId = uid;
        UserToken = token;

        LocalSaveFile.Info.metadata.Remove("userIDmeta");
        LocalSaveFile.Info.metadata.Remove("Key");
        LocalSaveFile.Info.metadata["inactual"] = 1;
        LocalSaveFile.Info.Commit();
    }

    public static string ReferrerId
    {
        get
        {
            return ALNOMEX.PlayerPrefs.GetString("referrerId", string.Empty);
        }
        set
        {
            ALNOMEX.PlayerPrefs.SetString("referrerId", value);
        }
    }

    static public string DeviceId
    {
        get
        {
            string deviceId = 
                #if UNITY_EDITOR
                SystemInfo.deviceUniqueIdentifier;
                #else
                global::DeviceId.id;
        		#endif

            if (!string.IsNullOrEmpty(deviceId))
            {
            	return deviceId;
            }

            if (ALNOMEX.PlayerPrefs.TryGetString("DeviceId", ref deviceId))
            {
                return deviceId;
            }

            var rnd = new System.Random(UnityEngine.Random.value.ToString().GetHashCode() ^ DateTime.UtcNow.ToString("o").GetHashCode());
            var buf = new byte[32];
            rnd.NextBytes(buf);
            deviceId = Digest.MD5(buf);
            ALNOMEX.PlayerPrefs.SetString("DeviceId", deviceId);

            return deviceId;
        }
    }

    static private void GetRefId()
    {
        if (ReferrerId.Length <= 0)
        {
            AndroidJavaObject ajc = new AndroidJavaObject("com.ixvevik.aquapolisgame.AquapolisApplication");
            string str = ajc.GetStatic<string>("installRef");
            if (str.Length > 0)
            {
                ReferrerId = str;
                ALNOMEX.Log.Warning("GAMEINFO: REF=" + ReferrerId);
            }
            else
            {
                ReferrerId = string.Empty;
            }
        }
    }

    static public bool isAmazonBuild
    {
        get
        {
#if UNITY_ANDROID && AMAZON_PURCHASING
            return true;
#else
            return false;
#endif
        }
    }

    static public bool isWebGL
    {
        get
        {
#if UNITY_WEBGL
            return true;
#else
            return false;
#endif
        }
    }

    static public bool isAmazonDevice
    {
        get
        {
            return SystemInfo.deviceModel.StartsWith("Amazon");
        }
    }

    private const string PREFS_COMIX_VIEWED_KEY = "comix_viewed";
    public static bool ComixViewed
    {
        get
        { 
            return UnityEngine.PlayerPrefs.GetInt(PREFS_COMIX_VIEWED_KEY, 0) != 0; 
        }
        set
        {
            if (value)
            {
                UnityEngine.PlayerPrefs.SetInt(PREFS_COMIX_VIEWED_KEY, 1);
            }
            else
            {
                UnityEngine.PlayerPrefs.DeleteKey(PREFS_COMIX_VIEWED_KEY);
            }
        }
    }

    public static string CreateIconLink(string folder, string name)
    {
        return AQUA_ICON_BASE_URL + folder + "/" + name + ".png";
    }

    static GameInfo()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        OnScreenLog.AddLine(StartReasonNotificationId.ToString());
        GetRefId();
#endif
        IBackendProvider backendProvider = new BackendProviderCombined(new BackendProviderUnityEngine(), new BackendProvider());
        NetworkService.Init(backendProvider, Api2Url, 15000);
        AQUA_ICON_URL = GameUris.CompleteScheme("game-studio.example/img/aqua_icon.png", GameUris.Schemes.ValidOrDefault);
        AQUA_ICON_BASE_URL = GameUris.CompleteScheme("www.game-studio.example/images/", GameUris.Schemes.ValidOrDefault);
    }

    private const string APPLE_APPSTORE_GAME_URL = "https://itunes.apple.com/app/aquapolis/id821674198";

    public const string OSX_BUNDLE_ID = "com.ixvevik.aquapolisgame.osx";
    private const string APPLE_MACSTORE_GAME_URL = "https://itunes.apple.com/app/aquapolis/id1130321601";

    static public void Initialize()
    {
        UserNetworkSessionController.InitializeController();
    }

    public static class NetworkInfo
    {
        private static string RandomString()
        {
            System.Random random = new System.Random();
            return random.NextDouble().ToString();
        }

        public enum ServerCheckResult
        {
            Unknown,
            Success,
            Failed,
        }
        public static ServerCheckResult LastCheckResult { get { return lastCheckResult; } }

        private static ServerCheckResult lastCheckResult = ServerCheckResult.Unknown;
    }

    public const string IOS_APP_ID = "821674198";
    public const string IOS_PKG = "com.ixvevik.aquapolisgame";
}
