/*
 * Connects the game to the VK social network through the VK plugin library and SDK. Setup stores
 * the app id, Initialize starts the SDK and later restores a previous session, and Login chains
 * library login with a user-info request before the user counts as logged in. The fetched user is
 * held in mMe, and IsLogined, UserId, UserName and graph all depend on it. Wall posts go through
 * Post, which allows one post at a time and reports through TaskCompleted. Image upload chains
 * album API calls, an HTTP upload and a wall post, while the social-graph methods page through
 * friend lists and send invites one user at a time.
 */
#define AQUALOG
using System;
using UnityEngine;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityVKPluginNS;
using System.Linq;
using ALNOMEX;
using VkontakteLib = SocialPlugins.Vkontakte;
using VkontakteUser = SocialPlugins.Vkontakte.VkUser;


public class VkontakteProvider : SocialProvider, ISocialGraph
{
    #region VkUserInfo

    /// <summary>
    /// Adapts a plugin VkUser to the ISocialUser and ISocialFriend interfaces; the identity and
    /// profile properties read straight through to the wrapped user.
    /// </summary>
    private class VkUserInfo : ISocialFriend, ISocialUser
    {
        private VkontakteUser mUser;

        public VkUserInfo(ISocialGraph provider, VkontakteUser user, bool hasApp)
        {
            _provider = provider;
            this.mUser = user;
            this.hasApp = hasApp;
        }

        ISocialGraph _provider;

        public ISocialGraph provider
        {
            get { return _provider; }
        }

        public string id
        {
            get { return mUser.id; }
        }

        public string firstName
        {

            get { return mUser.firstName; }
        }

        public string lastName
        {
            get { return mUser.lastName; }
        }

        public string avatarUrl
        {
            get { return mUser.avatarUrl; }
        }

        public UserGender gender
        {
            get
            {
                // Any sex value other than Male or Female, including an unset one, maps to
                // Undefined.
                return mUser.sex == VkontakteUser.Sex.Male ? UserGender.Male :
                       mUser.sex == VkontakteUser.Sex.Female ? UserGender.Female : UserGender.Undefined;
            }
        }

        public VkontakteUser user
        {
            get
            {
                return mUser;
            }
        }

        /// <summary>
        /// Fixed at construction: true for the logged-in user, and for friends it follows which
        /// list ('request' or 'invite') they were fetched from.
        /// </summary>
        public bool hasApp { get; private set; }

        public bool invited { get; set; }

    }

    #endregion

    public const string ALBUM_NAME = "Aquapolis";

    /// <summary>
    /// Values are numeric VK group ids, cast to int and sent as group_id by CheckSubscribedOnGroup
    /// and SubscribeOnGroup.
    /// </summary>
    public enum VKGroups
    {
        AquapolisSocialGroup = 48444289,
        VkontakteGamesGroup = 78616012,
    }

    /// <summary>
    /// Public page path for each group, keyed by the same enum values.
    /// </summary>
    public static readonly Dictionary<VKGroups, string> GroupLinks = new Dictionary<VKGroups, string>
    {
        { VKGroups.AquapolisSocialGroup, "vk.com/aqua_polis" },
        { VKGroups.VkontakteGamesGroup, "vk.com/vkgames" }
    };


    public override SocialCaps caps
    {
        get
        {
            // Combined flags for app and non-app friend lists, silent invites, image upload and
            // posting.
            SocialCaps result = SocialCaps.Friends | SocialCaps.FriendsNotApp | SocialCaps.InviteSilent | SocialCaps.UploadImage | SocialCaps.Posting;
            return result;
        }
    }

    /// <summary>
    /// Set by Setup and passed to the library's Init, so Setup must run before Initialize.
    /// </summary>
    string mApplicationId = null;
    /// <summary>
    /// True from Post until StopPosting; while it is set, further Post calls are rejected.
    /// </summary>
    bool mPostInProgress = false;
    /// <summary>
    /// Parameters of the post currently in progress, read by PostInternal.
    /// </summary>
    Dictionary<string, string> mParameters;
    /// <summary>
    /// "m", "f" or empty; filled from mMe in IssueOnLogin after a successful login.
    /// </summary>
    private string mSex = string.Empty;
    /// <summary>
    /// The logged-in user, set only once the user-info request succeeds; because IsLogined reads
    /// it, SDK login alone does not count as logged in.
    /// </summary>
    private VkUserInfo mMe;

    #region Init / inherited from ISocialProvider

    public void Setup(string applicationId)
    {
        trace("Setup('{0}')", applicationId);
        mApplicationId = applicationId;
    }

    public override void Initialize()
    {
        trace("Initialize()");
        // Whether the native VK Android package is installed is cached and reported to the backend
        // as a "True" or "False" string.
        isNativeAppInstalledCached = checkPackageAppIsPresent("com.vkontakte.android");
        BackEndRequest.CallOneWay("user.setOption", new { option = "vk.app", value = isNativeAppInstalledCached.ToString() });

        // The SDK is only started off WebGL, or on WebGL when the page was launched for the vk
        // provider; the provider is marked initialized either way.
        if (!GameInfo.isWebGL || WebGLPlugin.initialData.providerId == "vk")
        {
            // Init and auth completion share one handler, so an email that arrives with either
            // event is sent.
            VKSdk.instance.OnInitComplete += VKSdk_OnAuthChanged;
            VKSdk.instance.OnAuthComplete += VKSdk_OnAuthChanged;
            VkontakteLib.Init(mApplicationId);
        }
        else
        {
            trace("Is not VK WebGL - initialization skipped");
        }
        IsInitialized = true;
        // Session restore is deferred to a coroutine on a persistent object, which waits for game
        // data first.
        PersistentGameObject.Instance.StartCoroutine(WaitForAllDataIsActual());
    }

    private void VKSdk_OnAuthChanged(bool success, VKAccessToken token)
    {
        trace("VKSdk_OnAuthChanged success=" + success + " email=" + (token != null ? token.email : null));
        // Only a successful event with a non-empty email triggers SendUserEmail; failures and
        // tokens without email are only traced.
        if (success && (token != null) && !string.IsNullOrEmpty(token.email))
        {
            SendUserEmail();
        }
    }

    IEnumerator WaitForAllDataIsActual()
    {
        // Polls once per frame until DataCore reports that all data is actual.
        while (!DataCore.AllDataIsActual)
        {
            yield return new WaitForEndOfFrame();
        }

        // Restores mMe for a returning player whose SDK session is still valid; no Login is
        // pending, so mOnLogin is null and only the login-state change is raised.
        if (VkontakteLib.IsLogined && IsLoginedBefore)
        {
            RequestUserInfo(VKSdk.instance.accessToken.userId);
        }
    }

    void OnEnable()
    {
        trace("OnEnable()");
    }

    void OnDisable()
    {
        trace("OnDisable()");
    }

    #endregion


    #region Implementation of ISocialWall

    public System.Action<bool> TaskCompleted { get; set; }

    /// <summary>
    /// Expects "message" and "attachments" keys and reports the outcome through TaskCompleted.
    /// </summary>
    public void Post(Dictionary<string, string> parameters)
    {
        trace("Post()");
        // A second Post while one is running is logged and dropped without raising TaskCompleted,
        // so only the first post's result is reported.
        if (mPostInProgress)
        {
            ALNOMEX.Log.Error("VkontakteProvider: Post already in progress");
            return;
        }

        mPostInProgress = true;
        mParameters = parameters;

        StartPosting();
    }

    void StartPosting()
    {
        trace("StartPosting()");
        // Requires both SDK login and loaded user info; otherwise the post ends at once with
        // false.
        if (IsLogined == false)
        {
            trace("StartPosting: not logined.");
            StopPosting(false);
            return;
        }
        PostInternal();
    }

    void StopPosting(bool status)
    {
        trace("StopPosting({0})", status);
        // Subscribers run before the flag is cleared, so a handler that calls Post again from
        // inside TaskCompleted is rejected as still in progress.
        if (TaskCompleted != null) TaskCompleted(status);
        mPostInProgress = false;
    }

    void PostInternal()
    {
        trace("PostInternal()");
        // The post is sent only when both keys are present; the library's error message is dropped
        // and only failure is reported.
        if (mParameters.ContainsKey("message") && mParameters.ContainsKey("attachments"))
        {
            trace("PostInternal() do work.");
            VkontakteLib.Post(mParameters["message"], mParameters["attachments"], OnPostSuccess, msg => OnPostError());
        }
    }

    void OnPostSuccess()
    {
        trace("OnPostSuccess()");
        StopPosting(true);
    }

    void OnPostError()
    {
        trace("OnPostError()");
        StopPosting(false);
    }

    #endregion

    string mUserInfo;
    public string UserInfo
    {
        get { return mUserInfo; }
        private set { mUserInfo = value; }
    }

    public override string UserId
    {
        // Null until the user-info request has completed, even when the SDK itself is logged in.
        get { return mMe != null ? mMe.id : null; }
    }

    public override string UserName
    {
        // Last name comes first, separated from the first name by one space.
        get { return mMe != null ? mMe.lastName + " " + mMe.firstName : null; }
    }

    public override bool IsLoginedBefore
    {
        // Persisted flag set in OnFirstLogin, independent of the current SDK state.
        get { return DataCore.PlayerMadeLoginToVK; }
    }

    public override string sex
    {
        get { return mSex; }
    }

    public override string GetUserEmail()
    {
        // Prefers the email from the SDK token; without a token it falls back to the base
        // provider's value.
        return VKSdk.instance.accessToken != null ? VKSdk.instance.accessToken.email : base.GetUserEmail();
    }

    public override void UserToken(Action<string> callback)
    {
        // Answers synchronously; an empty string means the library is not logged in.
        callback(VkontakteLib.IsLogined ? VkontakteLib.UserToken : string.Empty);
    }

    public override void OnFirstLogin()
    {
        DataCore.PlayerMadeLoginToVK = true;
        base.OnFirstLogin();
    }

    /// <summary>
    /// Caller's callback for the Login in progress; IssueOnLogin clears it before invoking it.
    /// </summary>
    Action<bool> mOnLogin = null;

    /// <summary>
    /// Calls are compiled in only where AQUALOG is defined, as it is at the top of this file.
    /// </summary>
    [Conditional("AQUALOG")]
    static void trace(string format, params object[] p)
    {
        // Without arguments the message goes through the overload that takes no format arguments.
        if (p == null || p.Length == 0)
        {
            ALNOMEX.Log.Write("VkontakteProvider", format);
        }
        else
        {
            ALNOMEX.Log.Write("VkontakteProvider", format, p);
        }
    }

    /// <summary>
    /// Login completes in two steps: library login yields a user id, then RequestUserInfo must
    /// succeed before onLogin(true) is called.
    /// </summary>
    public override void Login(Action<bool> onLogin)
    {
        trace("Login");
        mOnLogin = onLogin;
        VkontakteLib.Login(OnLoginSuccess, OnLoginError);
    }

    public override void Logout()
    {
        trace("Logout");
        // Nothing happens, not even a state-change event, unless IsLogined is true.
        if (IsLogined)
        {
            VkontakteLib.Logout();
            IssueLoginStateChanged();
        }
    }

    public override bool IsLogined
    {
        get
        {
            // Both the library session and the fetched user are required.
            return VkontakteLib.IsLogined && mMe != null;
        }
    }

    protected override bool IsAvailableInternal
    {
        get
        {
            // Order matters: a logged-in user keeps access whatever the language, while a new
            // login is only offered for Russian locales on supported platforms.
            if (!GameInfo.VKONTAKTE_ENABLED)
                return false;

            if (IsLogined)
                return true;

            if (Localize.GetISO639_1_LanguageCode() != "ru")
                return false;

            return VkontakteLib.IsAvailableOnCurrentPlatform;
        }
    }

    protected override void SendFirstLoginAnalytics()
    {
        trace("SendFirstLoginAnalytics");
        string uid = UserId;
        // Skipped when no user is loaded, since UserId would then be null.
        if (!string.IsNullOrEmpty(uid))
        {
            Analytics.SocialFirstLogin("vk", UserId, UserName, UserInfo);
        }
    }

    void IssueOnLogin(bool success)
    {
        trace("IssueOnLogin({0})", success);
        // On success the sex code is derived and the login-state change raised before the caller's
        // callback runs.
        if (success)
        {
            if (mMe != null)
            {
                mSex = mMe.user.sex == VkontakteUser.Sex.Male ? "m" :
                        mMe.user.sex == VkontakteUser.Sex.Female ? "f" :
                        string.Empty;
                trace("sex=" + mSex);
            }
            IssueLoginStateChanged();
        }
        if (mOnLogin != null)
        {
            // The callback is cleared before it runs, so a new Login started from inside it keeps
            // its own callback.
            Action<bool> callback = mOnLogin;
            mOnLogin = null;
            callback(success);
        }
    }

    void RequestUserInfo(string userId)
    {
        trace("RequestUserInfo({0})", userId);
        // OnLoginError is also the failure path here, so a failed user-info request ends a pending
        // post and fails the pending Login.
        VkontakteLib.RequestUserInfo(userId, OnUserInfoSuccess, OnLoginError);
    }

    void OnLoginSuccess(string userId)
    {
        trace("OnLoginSuccess({0})", userId);
        RequestUserInfo(userId);
    }

    /// <summary>
    /// Shared failure handler for library login and user-info requests; it reports false through
    /// StopPosting before failing the Login callback.
    /// </summary>
    void OnLoginError(string error = null)
    {
        trace("OnLoginError({0})", error);
        StopPosting(false);
        IssueOnLogin(false);
    }

    void OnUserInfoSuccess(VkontakteUser userInfo)
    {
        // The current user is always marked as having the app; the raw user is serialized to JSON
        // and kept in UserInfo for analytics.
        mMe = new VkUserInfo(this, userInfo, true);
        UserInfo = MiniJSON.Json.Serialize(userInfo);
        trace("OnUserInfoSuccess('{0}')", UserInfo);
        IssueOnLogin(true);
    }

    #region File upload
    public override void UploadImage(Texture2D image, ALNOMEX.AsyncCallback callback, string fileName)
    {
        trace("UploadImage " + fileName);
        // Called through SocialProvider, callback defaults to null: the results then go to one that does nothing.
        if (callback == null) callback = new ALNOMEX.AsyncCallback(null);
        // RequestSettings runs the continuation immediately, so the upload chain starts
        // synchronously.
        RequestSettings(VKSettings.VK_PER_PHOTOS, () => UploadImageInternal(image, callback, fileName));
    }

    /// <summary>
    /// Waits frame by frame for the request to finish or fail, then calls exactly one of the two
    /// callbacks and disposes the request.
    /// </summary>
    private IEnumerator UploadFormRoutine(string url, WWWForm form, Action<string> onSuccess, Action<string> onFail)
    {
        var www = new WWW(url, form);
        while (!www.isDone && string.IsNullOrEmpty(www.error))
        {
            yield return null;
        }
        if (string.IsNullOrEmpty(www.error))
        {
            onSuccess(www.text);
        }
        else
        {
            onFail(www.error);
        }
        www.Dispose();
    }

    private void UploadForm(string url, WWWForm form, Action<string> onSuccess, Action<string> onFail)
    {
        // The upload runs on a helper coroutine host, so this returns before the upload finishes.
        CoroutineHelper.StartCoroutineWrapper(UploadFormRoutine(url, form, onSuccess, onFail));
    }

    /// <summary>
    /// Chains VK calls: find or create the album named ALBUM_NAME, get its upload URL, POST the
    /// PNG, save the photo, then post it to the wall. Each failure ends in callback.Fail, and only
    /// the final wall post's success calls callback.Succeed.
    /// </summary>
    private void UploadImageInternal(Texture2D image, ALNOMEX.AsyncCallback callback, string fileName)
    {
        trace("UploadImageInternal " + fileName);

        // Wrapper for SDK requests: on error it traces and fails the upload callback without
        // calling onSuccess, so no stage needs its own error handling.
        Action<string, Dictionary<string, string>, Action<UnityVKPluginNS.SimpleJSON.JSONNode>> actionApi = (method, parameters, onSuccess) =>
        {
            trace(method);

            VKSdk.instance.Request(method, parameters, (response, error) =>
            {
                if (error != null)
                {
                    trace(string.Format("{0} FAILED with: {1}", method, error.message));
                    callback.Fail();
                }
                else
                {
                    onSuccess(response.json);
                }
            });
        };

        Action<string> actionUpload = url =>
        {
            var form = new WWWForm();
            // The texture is encoded as PNG and sent under the form field "file1".
            form.AddBinaryData("file1", image.EncodeToPNG());

            // The upload URL returned by VK is routed through the game's proxy before the request
            // is made.
            string fullUrl = GameInfo.ProxyUrl(url);

            trace("UploadImageInternal UploadForm  url={0}", fullUrl);

            UploadForm(fullUrl, form, jsonStr =>
            {
                trace("Upload complete with with jsonStr:" + jsonStr);

                // An empty response, or one not starting with '{', is treated as an error rather
                // than a JSON object.
                if (string.IsNullOrEmpty(jsonStr) || jsonStr[0] != '{')
                {
                    trace("Upload FAILED because of invalid json");
                    callback.Fail();
                    return;
                }

                UnityVKPluginNS.SimpleJSON.JSONNode jsonData = null;
                try
                {
                    jsonData = UnityVKPluginNS.SimpleJSON.JSON.Parse(jsonStr);
                }
                catch (Exception e)
                {
                    trace("Upload FAILED because of JSON Parse error ({0})", e.Message);
                    callback.Fail();
                    return;
                }

                // These upload result fields are passed unchanged to photos.save; SimpleJSON nodes
                // convert implicitly to strings for the dictionary.
                UnityVKPluginNS.SimpleJSON.JSONNode server = jsonData["server"];
                UnityVKPluginNS.SimpleJSON.JSONNode photo = jsonData["photos_list"];
                UnityVKPluginNS.SimpleJSON.JSONNode albumId = jsonData["aid"];
                UnityVKPluginNS.SimpleJSON.JSONNode hash = jsonData["hash"];

                var paramsSave = new Dictionary<string, string>
                {
                    {"album_id", albumId},
                    {"server", server},
                    {"photos_list", photo},
                    {"hash", hash},
                };

                actionApi("photos.save", paramsSave, save_json =>
                {
                    trace("Upload SUCCEEDED");

                    // Builds the attachment list as photo<ownerId>_<photoId> followed by a link;
                    // for example, user 10 and photo 20 give "photo10_20," plus the link. Only the
                    // first saved photo is used.
                    string attachedPhotos = string.Format(
                        "photo{0}_{1},{2}",
                        UserId,
                        save_json.AsArray[0]["id"].Value,
                        "https://vk.com/appYOUR_VK_APP_ID");

                    // The wall post uses the album name as its message text.
                    VkontakteLib.Post(ALBUM_NAME, attachedPhotos,
                        () =>
                        {
                            trace("UploadImageInternal post succeeded");
                            callback.Succeed();
                        },
                        msg =>
                        {
                            trace("UploadImageInternal post failed");
                            callback.Fail();
                        });
                });
            },
            error =>
            {
                trace("Upload FAILED with: {0}", error);
                callback.Fail();
            });
        };

        // Gets the upload server for an album id and continues with actionUpload.
        Action<int> actionGetServer = albumId => actionApi("photos.getUploadServer",
            new Dictionary<string, string> {{"album_id", albumId.ToString()}},
            json => actionUpload(json["upload_url"]));

        // Creates the album when none is found and feeds the new id into actionGetServer.
        Action actionCreateAlbum = () => actionApi("photos.createAlbum",
            new Dictionary<string, string> { { "title", ALBUM_NAME } },
            json => actionGetServer(json["id"].AsInt));

        // The first album whose title equals ALBUM_NAME is used; an id of 0 is treated as not
        // found, so a new album is created.
        actionApi("photos.getAlbums", new Dictionary<string, string> {{"owner_id", UserId}}, json =>
        {
            var albumId = 0;
            ALNOMEX.Log.Write("VkontakterProvider", "photos.getAlbums");
            foreach (var albumInfo in json["items"].AsArray)
            {
                ALNOMEX.Log.Write("VkontakterProvider", string.Format("photos.getAlbums items: title={0}", albumInfo["title"]));
                if (albumInfo["title"].Value == ALBUM_NAME)
                {
                    albumId = albumInfo["id"].AsInt;
                    ALNOMEX.Log.Write("VkontakterProvider", string.Format("photos.getAlbums items: id={0}", albumId));
                    break;
                }
            }
            if (albumId != 0)
            {
                actionGetServer(albumId);
            }
            else
            {
                ALNOMEX.Log.Write("VkontakterProvider", string.Format("photos.getAlbums '{0}' not found - need to be created", ALBUM_NAME));
                actionCreateAlbum();
            }
        });
    }
    #endregion

    #region ISocialGraph
    /// <summary>
    /// Combines VK friends without the app with the backend's invite records. It returns the
    /// friends still invitable, how many were already invited, the friend count before filtering,
    /// and a time span derived from the oldest pending invite.
    /// </summary>
    public void GetInvitableFriends(Action<IList<ISocialFriend>, int, int, TimeSpan> onComplete, Action<string> onFailed)
    {
        var invitedFriendsCount = 0;
        GetFriendsInfo(FriendType.NotUseApp,
            friends =>
            {
                var invitableFriends = new List<ISocialFriend>(friends);
                // Count taken before already-invited friends are removed.
                var invitableFriendsCount = invitableFriends.Count;
                BackEndRequest.CallWithSession("friends.invitedList", null,
                    answer =>
                    {
                        invitedFriendsCount = 0;
                        var timeOnServer = DateTime.Parse(((object) answer["time_server"]).ToString());
                        var maxResurrectionTime = DateTime.MaxValue;
                        var list = (IList) (object) answer["list"];
                        foreach (IDictionary friend in list)
                        {
                            // Entries with a join date are friends who already joined; they
                            // neither count as invited nor affect the time.
                            if (friend.Contains("date_join") && !friend["date_join"].ToString().IsNullOrEmpty())
                                continue;

                            // Entries with a social id count as invited, and that friend is
                            // removed from the invitable list.
                            if (friend.Contains("social_id") && !friend["social_id"].ToString().IsNullOrEmpty())
                            {
                                invitedFriendsCount++;
                                invitableFriends.RemoveAll(fr => fr.id == friend["social_id"].ToString());
                            }
                            // Keeps the earliest date_add among entries that have not joined.
                            maxResurrectionTime = maxResurrectionTime < DateTime.Parse(friend["date_add"].ToString()) ? maxResurrectionTime : DateTime.Parse(friend["date_add"].ToString());
                        }
                        // The span runs to one hour after the earliest pending invite, measured
                        // from server time; an invite added 20 minutes before server time gives 40
                        // minutes.
                        onComplete(invitableFriends, invitedFriendsCount, invitableFriendsCount, TimeSpan.FromHours(1) + (maxResurrectionTime - timeOnServer));
                    },
                    error =>
                    {
                        onFailed("Failed to get invited friends list");
                    });
            },
            error =>
            {
                onFailed(error);
            }
        );
    }

    /// <summary>
    /// Pages through a list API 5000 items at a time, advancing offset by 5000 while onListChunk
    /// reports items left, then calls onComplete.
    /// </summary>
    void GetList(string method, Dictionary<string, object> p,
        Func<IDictionary<string, object>, int> onListChunk,
        Action onComplete, Action<string> onError)
    {
        var count = 5000;
        var offset = 0;

        // Declared before assignment so that updateProgress and onData can call each other.
        Action<IDictionary<string, object>> onData = null;
        Action updateProgress = () =>
        {
            // The same parameter dictionary is changed in place for each page.
            p["count"] = count;
            p["offset"] = offset;
            trace("{0} progress {1} {2}", method, count, offset);
            VkontakteLib.API(method, p, onData, onError);
        };

        onData = data =>
        {
            // For a total of 12000, 7000 remain after the first page, 2000 after the second and 0
            // after the third, which fires onComplete.
            int leftCount = onListChunk(data);
            if (leftCount > 0)
            {
                offset += count;
                updateProgress();
            }
            else
            {
                onComplete.Fire();
            }
        };
        updateProgress();
    }

    void GetList_getFriendsList(Dictionary<string, object> p,
        Func<IDictionary<string, object>, int> onListChunk,
        Action onComplete,
        Action<string> onError)
    {
        // Each friends-list query goes through RequestSettings with the friends permission before
        // apps.getFriendsList is paged.
        RequestSettings(VKSettings.VK_PER_FRIENDS, () =>
            GetList("apps.getFriendsList", p, onListChunk, onComplete, onError), onError);
    }

    void GetFriendsInfoList(bool appFriend, Action<IList<ISocialFriend>> onComplete, Action<string> onFailed)
    {
        var param = new Dictionary<string, object>();
        param["extended"] = 1;
        // 'request' lists friends with the app and 'invite' friends without it; extended=1 returns
        // user objects with the listed fields.
        param["type"] = appFriend ? "request" : "invite";
        param["fields"] = "bdate,online,sex,photo_100";

        var result = new List<ISocialFriend>();
        // Completion handler: delivers the accumulated list once paging ends.
        var getNextChunk = new Action(() => onComplete.Fire(result));
        var promessAdaption = new Func<IDictionary<string, object>, int>((IDictionary<string, object> data) =>
        {
            var response = (IDictionary<string, object>)data["response"];

            var countLeft = int.Parse(response["count"].ToString());
            var friends = (IList)response["items"];
            foreach (IDictionary<string, object> f in friends)
            {
                result.Add(new VkUserInfo(this, new VkontakteUser(f), appFriend));
            }
            // Remaining equals the total reported by VK minus the friends collected over all pages
            // so far.
            return countLeft - result.Count;
        });
        GetList_getFriendsList(param, promessAdaption, getNextChunk, onFailed);
    }

    void GetFriendsIdsList(bool appFriend, Action<IList<string>> onComplete, Action<string> onFailed)
    {
        var param = new Dictionary<string, object>();
        // With extended=0 the items are plain ids, which are converted to strings.
        param["extended"] = 0;
        param["type"] = appFriend ? "request" : "invite";

        var result = new List<string>();
        var getNextChunk = new Action(() => onComplete.Fire(result));
        var promessAdaption = new Func<IDictionary<string, object>, int>((IDictionary<string, object> data) =>
        {
            var response = (IDictionary<string, object>)data["response"];
            var countLeft = int.Parse(response["count"].ToString());
            var friends = (IList)response["items"];
            foreach (var id in friends)
            {
                result.Add(id.ToString());
            }
            return countLeft - result.Count;
        });
        GetList_getFriendsList(param, promessAdaption, getNextChunk, onFailed);
    }

    public override string providerId
    {
        get { return "vk"; }
    }

    public override ISocialGraph graph
    {
        // Exposes the graph only while logged in.
        get { return IsLogined ? this : null; }
    }

    public ISocialUser user
    {
        get { return mMe; }
    }

    public bool isInviteToApplicationModal
    {
        get { return false; }
    }

    public bool multipleInvitationAvailable
    {
        get { return false; }
    }

    public void GetFriendsId(FriendType type, Action<IList<string>> onComplete, Action<string> onFailed)
    {
        if (type != FriendType.Both)
        {
            // For a single type, AppUser selects the 'request' list and any other type the
            // 'invite' list.
            GetFriendsIdsList(type == FriendType.AppUser, onComplete, onFailed);
        }
        else
        {
            // For Both, non-app friends are fetched first and app friends second; the combined
            // list is delivered once, and a failure in either step goes to onFailed.
            var all = new List<string>();
            Action<IList<string>> appUsers = list =>
            {
                all.AddRange(list);
                onComplete.Fire(all);
            };
            Action<IList<string>> appNotInstalled = list =>
            {
                all.AddRange(list);
                GetFriendsIdsList(true, appUsers, onFailed);
            };
            GetFriendsIdsList(false, appNotInstalled, onFailed);
        }
    }

    public void GetFriendsInfo(FriendType type, Action<IList<ISocialFriend>> onComplete, Action<string> onFailed)
    {
        // Same sequencing as GetFriendsId, but returns full friend objects.
        if (type != FriendType.Both)
        {
            GetFriendsInfoList(type == FriendType.AppUser, onComplete, onFailed);
        }
        else
        {
            var all = new List<ISocialFriend>();
            Action<IList<ISocialFriend>> appUsers = list =>
            {
                all.AddRange(list);
                onComplete.Fire(all);
            };
            Action<IList<ISocialFriend>> appNotInstalled = list =>
            {
                all.AddRange(list);
                GetFriendsInfoList(true, appUsers, onFailed);
            };
            GetFriendsInfoList(false, appNotInstalled, onFailed);
        }
    }

    /// <summary>
    /// Sends apps.sendRequest invites one user at a time under a loading window, then reports all
    /// of the given ids; a null or empty ids array completes at once with an empty array.
    /// </summary>
    public void InviteToApplication(string message, Action<IList<string>> onComplete, Action<string> onFailed,
        string title = null, string[] ids = null)
    {
        if (ids.IsNullOrEmpty())
        {
            onComplete.Fire(new string[0]);
            return;
        }
        // Ids are popped from a stack, so invites go out in the reverse order of the array.
        var task = new Stack<string>(ids);
        var sw = new Stopwatch();
        sw.Start();

        Action<IDictionary<string, object>> processNextUser = null;
        // Each API success re-enters this handler, which sends the next invite or finishes once
        // the stack is empty.
        processNextUser = result =>
        {
            if (task.Count == 0)
            {
                WindowsController.ShowLoading(false);
                onComplete.Fire(ids);
                return;
            }

            var ellapsedS = (float)sw.Elapsed.TotalSeconds;
            // Keeps requests about a third of a second apart; if 0.1 s has passed since the last
            // request, the next one waits 0.233 s.
            var requestDelayS = Mathf.Max(0.333f - ellapsedS, 0);
            if (result == null)
                requestDelayS = 0;
            sw.Reset();
            sw.Start();

            var apiRequestParams = new Dictionary<string, object>();
            // The message text is URL-escaped before it is sent.
            apiRequestParams["text"] = Uri.EscapeDataString(message);
            apiRequestParams["type"] = "invite";
            apiRequestParams["name"] = "invite";
            apiRequestParams["separate"] = "1";
            apiRequestParams["separate"] = "user_id";
            apiRequestParams["user_id"] = task.Pop();
            // An error stops the chain: the loading window closes and the remaining ids are not
            // sent.
            VkontakteLib.API("apps.sendRequest", requestDelayS, apiRequestParams, processNextUser, msg =>
            {
                WindowsController.ShowLoading(false);
                onFailed.Fire(msg);
            });
        };

        // Closing the loading window reports failure and nulls both captured callbacks, so later
        // Fire calls in the chain see null instead of the caller's delegates.
        WindowsController.ShowLoading(true, () =>
        {
            onComplete = null;
            onFailed.Fire("Closed by user");
            onFailed = null;
        });
        // A null result marks the first call, which is sent without delay.
        processNextUser(null);
    }

    /// <summary>
    /// VK answers 1 for a member; any error is reported as not subscribed.
    /// </summary>
    public void CheckSubscribedOnGroup(VKGroups group, Action<bool> onChecked)
    {
        var param = new Dictionary<string, object>();
        param["group_id"] = (int)group;
        VkontakteLib.API("groups.isMember", param,
            success =>
            {
                onChecked(int.Parse(success["response"].ToString()) == 1);
            },
            error =>
            {
                onChecked(false);
            });
    }

    /// <summary>
    /// True only when groups.join answers 1; errors report false.
    /// </summary>
    public void SubscribeOnGroup(VKGroups group, Action<bool> onFinished)
    {
        var param = new Dictionary<string, object>();
        param["group_id"] = (int)group;
        VkontakteLib.API("groups.join", param,
            success =>
            {
                onFinished(int.Parse(success["response"].ToString()) == 1);
            },
            error =>
            {
                onFinished(false);
            });
    }

    /// <summary>
    /// Invokes onComplete at once; no permission request is made here.
    /// </summary>
    void RequestSettings(VKSettings settings, Action onComplete, Action<string> onError = null)
    {
        onComplete();
    }
    #endregion

    public void ShowInviteBox()
    {}

    /// <summary>
    /// ShowInviteBox has an empty body, so this call has no visible effect.
    /// </summary>
    public override void ShowInviteModal()
    {
        ShowInviteBox();
    }
}
