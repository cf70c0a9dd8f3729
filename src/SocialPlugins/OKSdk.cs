using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

namespace SocialPlugins
{
    /// <summary>
    /// Core singleton class, it manages all calls to JS functions from unity and handles callbacks
    /// <br><b>unity -> js -> SYNC_CALL(FAPI.method()) -> js -> unity</b></br>
    /// <br><b>unity -> js -> STATIC_CALL(showInvite()) -> unity</b></br>
    /// </summary>
    public class OKSdk
    {
        /// <summary>
        /// Error info from FAPI.client.invokeMethod
        /// </summary>
        public class ErrorInfo
        {
            /// <summary>
            /// Stays 0 when the payload is not a JSON object, as do message and data which stay
            /// null.
            /// </summary>
            public readonly int code;
            public readonly string message;
            public readonly string data;

            public ErrorInfo(JSONNode json)
            {
                var obj = json.AsObject;
                if (obj != null)
                {
                    code = json["error_code"].AsInt;
                    message = json["error_msg"];
                    // error_data is kept as its string form, so nested objects arrive serialized.
                    var jsonData = json["error_data"];
                    //for some reason error_data is "null" instead of null
                    if (jsonData.Value == "null")
                        jsonData = null;
                    data = jsonData;
                }
            }

            public override string ToString()
            {
                return string.Format("ErrorInfo({0},'{1}','{2}')", code, message, data);
            }
        }

        //pop-up callbacks. Usually they are multicasts
        /// <summary>
        /// Called when ShowInvite is done. string[] argument will hold list of users id who were actually invited
        /// </summary>
        static Action<string[]> Invited;
        /// <summary>
        /// Called when ShowNotification is done. string[] argument will hold list of users id to whom notification was sent
        /// </summary>
        static Action<string[]> Notified;
        /// <summary>
        /// Called when ShowPermission is done. Argument tells is permission is granted
        /// </summary>
        static Action<bool> PermissionsShown;
        /// <summary>
        /// Called when ShowPayment is done
        /// </summary>
        static Action<PaymentResults> PaymentShown;

        /// <summary>
        /// Called when PostMediatopic is done
        /// </summary>
        static Action<string/*post_id*/> MediatopicPosted;

        /// <summary>
        /// Fetch current user info
        /// For more information on fields https://apiok.ru/ext/oauth/users/getCurrentUser?offset=0_5_11
        /// </summary>
        /// <param name="onSuccess">Success callback. Returns JSONNode with following fields: uid, first_name, last_name, name, gender, age, pic_1, pic_2</param>
        /// <param name="onFail">Error description, please refer to http://apiok.ru/api/errors</param>
        public static void GetCurrentUser(IEnumerable<UserInfoFields> fields, Action<JSONNode> onSuccess, Action<ErrorInfo> onFail)
        {
            // An empty fields sequence sends an empty "fields" value; a null sequence throws
            // inside ToString.
            var dict = new Dictionary<string, string>
                {
                    {"method", "users.getCurrentUser"},
                    {"fields", ToString(fields)}
                };
            WebCommunicator.instance.CallApi(dict, onSuccess, onFail);
        }

        /// <summary>
        /// Fetch users info
        /// For more information on fields https://apiok.ru/ext/oauth/users/getInfo?offset=0_5_11_5
        /// </summary>
        /// <param name="onSuccess">Success callback. Returns JSONNode with following fields: uid, first_name, last_name, name, gender, age, pic_1, pic_2</param>
        /// <param name="onFail">Error description, please refer to http://apiok.ru/api/errors</param>
        public static void GetUsers(IEnumerable<string> uids, IEnumerable<UserInfoFields> fields, Action<JSONNode> onSuccess, Action<ErrorInfo> onFail)
        {
            var dict = new Dictionary<string, string>
                {
                    {"method", "users.getInfo"},
                    {"uids", ToString(uids)},
                    {"fields", ToString(fields)}
                };
            WebCommunicator.instance.CallApi(dict, onSuccess, onFail);
        }

        /// <summary>
        /// Get list of user's friends
        /// </summary>
        /// <param name="onSuccess">Success callback, returns array of uids</param>
        /// <param name="onFail">Fail callback, returns user friendly error message</param>
        public static void GetFriends(Action<string[]> onSuccess, Action<ErrorInfo> onFail)
        {
            CallApiWithStringArrayResult("friends.get", onSuccess, onFail);
        }

        /// <summary>
        /// Get list of users from friend list that uses this app
        /// </summary>
        /// <param name="onSuccess">Success callback, returns array of uids</param>
        /// <param name="onFail">Fail callback, returns user friendly error message</param>
        public static void GetAppFriends(Action<string[]> onSuccess, Action<ErrorInfo> onFail)
        {
            WebCommunicator.instance.CallApi("friends.getAppUsers", json =>
                {
                    // The app-users response wraps the ids in a "uids" array, unlike friends.get
                    // which returns the array directly.
                    var uids = json["uids"].AsArray.Childs.Select(ch => ch.Value).ToArray();
                    onSuccess.Fire(uids);
                }, onFail);
        }

        /// <summary>
        /// Shows invite pop-up with custom text.
        /// </summary>
        /// <param name="text">Popup text</param>
        /// <param name="uids">filter friends by uids</param>
        /// <param name="onComplete">Callback to invoke when application send invites to users.</param>
        public static void ShowInvite(string text, IEnumerable<string> uids = null, Action<string[]> onComplete = null)
        {
            // Only one invite pop-up may be open at a time; a second call while Invited is set is
            // logged and dropped, and its onComplete never fires.
            if (!CheckSingleCall("ShowInvite", Invited))
                return;
            // A null onComplete leaves Invited null, so the single-call guard cannot block a
            // second invite started before the first returns.
            Invited += onComplete;

            WebCommunicator.instance.ShowInvite(text, uids);
        }

        /// <summary>
        /// Shows notification pop-up with custom text
        /// </summary>
        /// <param name="text">Notifcation text</param>
        /// <param name="uids">Target users to send notification to</param>
        /// <param name="onComplete">Callback will return a list of users that actually received notification</param>
        public static void ShowNotification(string text, IEnumerable<string> uids = null, Action<string[]> onComplete = null)
        {
            // Same single-call rule as ShowInvite; a null onComplete leaves the guard unarmed.
            if (!CheckSingleCall("ShowNotification", Notified))
                return;
            Notified += onComplete;
            WebCommunicator.instance.ShowNotification(text, uids);
        }

        /// <summary>
        /// Shows payment pop-up
        /// </summary>
        /// <param name="name">Name of item</param>
        /// <param name="description">Description</param>
        /// <param name="code">Will be passed to payment callback</param>
        /// <param name="price">Item price</param>
        /// <param name="onComplete">Payment pop-up will fire this callback when payment is done</param>
        public static void ShowPayment(string name, string description, string code, int price, Action<PaymentResults> onComplete)
        {
            // A second payment while one is pending is refused and its callback is never invoked.
            if (!CheckSingleCall("ShowPayment", PaymentShown))
                return;

            PaymentShown += onComplete;
            WebCommunicator.instance.ShowPayment(name, description, code, price);
        }

        /// <summary>
        /// Ask for permissions first time and before reposts.
        /// Even if the user grants certain permission it does not guarantee successful api calls that needs this permission.
        /// Users always can revoke permissions via OK.ru interface.
        /// </summary>
        /// <param name="permissions"></param>
        /// <param name="onComplete"></param>
        public static void RequestPermissions(Permissions permissions, Action<bool> onComplete)
        {
            // Each permission bit is checked in turn, and the pop-up is shown only if any one is
            // missing.
            HasPermissions(permissions, has => {
                Trace("HasPermissions has=" + has);
                if (has)
                {
                    onComplete(true);
                }
                else
                {
                    // If a permission pop-up is already open, onComplete is never called for this
                    // request.
                    if (!CheckSingleCall("ShowPermission", PermissionsShown))
                        return;

                    //register callback
                    PermissionsShown += ok =>
                    {
                        // Granting in the dialog is not trusted alone; each flag is checked
                        // again through users.hasAppPermission before reporting success.
                        if (ok)
                            HasPermissions(permissions, onComplete);
                        else
                            onComplete(false);
                    };
                    // ShowPermission receives the individual flags, since the JS side expects
                    // separate permission names rather than a combined flags value.
                    Trace("HasPermissions ShowPermission({0})", permissions.ToString());
                    WebCommunicator.instance.ShowPermission(Enumerate(permissions));
                }
            });
        }

        /// <param name="attachements">Use existing or create new media items</param>
        /// <param name="onSuccess">Called when user press mark user does not mind to post</param>
        /// <param name="onFail">Called when user press skip button</param>
        public static void PostMediatopic(IEnumerable<MediaItem> attachements, Action onSuccess = null, Action onFail = null)
        {
            var attachment = new JSONClass();
            var media = new JSONArray();
            foreach (var a in attachements)
                media.Add(a.ToJson());
            attachment.Add("media", media);
            // There is no single-call guard here, so overlapping posts stack handlers on
            // MediatopicPosted and all of them fire on the first result.
            MediatopicPosted += post_id =>
            {
                // A null or empty post id, which the callback passes when the result is not "ok",
                // counts as a skip.
                if (!string.IsNullOrEmpty(post_id))
                    onSuccess.Fire();
                else
                    onFail.Fire();
            };
            WebCommunicator.instance.PostMediatopic(attachment);
        }

        public abstract class MediaItem
        {
            public abstract string type { get; }
            protected abstract void FillJson(JSONClass json);

            public JSONClass ToJson()
            {
                var json = new JSONClass();
                FillJson(json);
                // type is set after FillJson so a subclass cannot overwrite it.
                json["type"] = type;
                return json;
            }
        }

        /// <summary>
        /// https://apiok.ru/dev/REST_API/media.topic#editing-media-items
        /// </summary>
        public class MediaText : MediaItem
        {
            public override string type { get { return "text"; } }

            /// <summary>
            /// Text
            /// </summary>
            public string text { get; set; }

            protected override void FillJson(JSONClass json)
            {
                json["text"] = text;
            }
        }

        /// <summary>
        /// https://apiok.ru/dev/REST_API/media.topic#editing-media-items
        /// </summary>
        public class MediaLink : MediaItem
        {
            public override string type { get { return "link"; } }

            /// <summary>
            /// URL for link
            /// </summary>
            public string link { get; set; }

            protected override void FillJson(JSONClass json)
            {
                json["link"] = link;
            }
        }

        /// <summary>
        /// https://apiok.ru/dev/REST_API/media.topic#editing-media-items
        /// </summary>
        public class MediaPhoto : MediaItem
        {
            /// <summary>
            /// Picture, allowed types: app.photo, app.feed.photo, album
            /// </summary>
            public abstract class Item
            {
                public abstract string key { get; }

                protected Item()
                {
                }

                /// <summary>
                /// Id of item
                /// </summary>
                public string value { get; set; }

                public JSONClass ToJson()
                {
                    var json = new JSONClass();
                    // Each entry is a one-key object such as {"id": value} for Commit or
                    // {"photoId": value} for Photo.
                    json[key] = value;
                    return json;
                }
            }

            /// <summary>
            /// Photo from commit API using <see cref="UploadImage"/>
            /// </summary>
            public class Commit : Item
            {
                public override string key { get { return "id"; } }
            }

            /// <summary>
            /// Custom PhotoId
            /// </summary>
            public class Photo : Item
            {
                public override string key { get { return "photoId"; } }
            }

            public override string type { get { return "photo"; } }

            public Item[] list { get; set; }

            protected override void FillJson(JSONClass json)
            {
                var jsonList = new JSONArray();
                // list must be set before ToJson is called; a null list throws here.
                foreach (var item in list)
                    jsonList.Add(item.ToJson());
                json["list"] = jsonList;
            }
        }

        public enum PaymentResults
        {
            Undefined,
            /// <summary>
            /// State must be verified on your server side
            /// </summary>
            Ok,
            Failed
        }

        [Flags]
        public enum Permissions
        {
            None                = 0,
            PUBLISH_STREAM       = 1 << 0,
            SET_STATUS           = 1 << 1,
            PHOTO_CONTENT        = 1 << 2,
            MESSAGING            = 1 << 3,
            VALUABLE_ACCESS      = 1 << 4,
            USER_SETTINGS        = 1 << 5,
            LIKE                 = 1 << 6,
            APP_INVITE           = 1 << 7,
            GET_EMAIL            = 1 << 8,
            VIDEO_CONTENT        = 1 << 9,
            GROUP_CONTENT        = 1 << 10,
            PUBLISH_NOTE         = 1 << 11,
            LONG_ACCESS_TOKEN    = 1 << 12,
            PERSONAL_CONTENT     = 1 << 13,
            BLOCK_EVENTS         = 1 << 14,
        }

        public class PhotoCommit
        {
            /// <summary>
            /// SUCCESS | FAILED
            /// </summary>
            public readonly Statuses status;
            /// <summary>
            /// Photo id if status = SUCCESS
            /// </summary>
            public readonly string photo_id;
            /// <summary>
            /// Correct photo id. If your custom photo id was incorrect
            /// </summary>
            public readonly string assigned_photo_id;
            /// <summary>
            /// Photo tocken
            /// </summary>
            public readonly string token;

            public PhotoCommit(JSONNode json, string token)
            {
                // The status string is parsed case-insensitively, so "success" and "SUCCESS" both
                // map to SUCCESS; any other value throws.
                status = (Statuses)Enum.Parse(typeof(Statuses), json["status"].Value, true);
                photo_id = json.HasKey("photo_id") ? json["photo_id"].Value : null;
                assigned_photo_id = json.HasKey("assigned_photo_id") ? json["assigned_photo_id"].Value : null;
                this.token = token;
            }

            public override string ToString()
            {
                return string.Format("PhotoCommit({0},{1},{2})", status, photo_id, assigned_photo_id);
            }

            public enum Statuses
            {
                SUCCESS,
                FAILED,
            }
        }

        /// <summary>
        /// Upload image and commit it.
        /// The commit result will be passed to onComplete callback,
        /// or null in case of error
        /// https://apiok.ru/dev/REST_API/media.topic#upload-image
        /// </summary>
        /// <param name="image">Image to upload</param>
        /// <param name="albumName">Album name to upload to, created if missing; null - upload without album</param>
        /// <param name="onComplete">On upload complete callback</param>
        public static void UploadImage(Texture2D image, Action<PhotoCommit> onComplete, string albumName = null)
        {
            // The album list is always fetched, even with no albumName, and its failure aborts the
            // upload with null.
            WebCommunicator.instance.CallApi("photos.getAlbums", json =>
            {
                string albumId = null;
                if (!string.IsNullOrEmpty(albumName))
                {
                    // The first album whose title matches exactly is used; duplicate titles are
                    // not distinguished.
                    foreach (JSONNode album in json["albums"].AsArray.Childs)
                    {
                        if (album["title"].Value == albumName)
                        {
                            albumId = album["aid"];
                            break;
                        }
                    }
                }

                // This step is deferred in a closure so it can run either at once or after
                // createAlbum has produced an id.
                Action getUrlAction = () =>
                {
                    var dict = new Dictionary<string, string>
                    {
                        {"method", "photosV2.getUploadUrl"}
                    };
                    // With no album id, the upload URL is requested without "aid".
                    if (albumId != null)
                        dict["aid"] = albumId;

                    WebCommunicator.instance.CallApi(dict, urlJson =>
                    {
                        var upload_url = urlJson["upload_url"];

                        var form = new WWWForm();
                        // The image is always re-encoded as PNG under the form field "pic1".
                        form.AddBinaryData("pic1", image.EncodeToPNG());
                        WebCommunicator.instance.UploadForm(upload_url, form,
                            uploadResStr =>
                            {//On success
                                var uploadJson = JSON.Parse(uploadResStr);
                                var commitParams = new Dictionary<string, string>
                                {
                                    {"method", "photosV2.commit"}
                                };
                                // Only one image is uploaded, so this loop is expected to run
                                // once. With several entries the last one wins, and with none the
                                // commit has no photo_id or token and the indexer in the success
                                // handler throws.
                                foreach (var photo in uploadJson["photos"].AsObject)
                                {
                                    commitParams["photo_id"] = photo.Key;
                                    commitParams["token"] = photo.Value.AsObject["token"].Value;
                                }
                                

                                WebCommunicator.instance.CallApi(commitParams, commitJson =>
                                {
                                    // Only the first committed photo is reported.
                                    var photo = commitJson["photos"].AsArray[0];
                                    onComplete(new PhotoCommit(photo, commitParams["token"]));
                                }, error => onComplete(null)/*On fail*/);
                            },
                            uploadErrorStr =>
                            {//On fail
                                Error("Image upload error: " + uploadErrorStr);
                                onComplete(null);
                            });
                    }, error =>
                    {//On fail
                        onComplete(null);
                    });
                };

                // If an album name was given and no existing album matched, it is created first.
                if (string.IsNullOrEmpty(albumName) || albumId != null)
                {
                    getUrlAction();
                }
                else
                {
                    var apiParams = new Dictionary<string, string>
                        {
                            {"method", "photos.createAlbum"},
                            {"title", albumName},
                            {"type", "public"}
                        };
                    WebCommunicator.instance.CallApi(apiParams, aid =>
                    {
                        // The createAlbum result node is used directly as the new album id.
                        albumId = aid;
                        getUrlAction(); //Create albume success. Call getUrlAction
                    }, error => onComplete(null));//create album Fail#
                }
            }, error => onComplete(null)/*getAlbums Fail*/);
        }

        #region private
        /// <summary>
        /// Possible user info fields. Different from api. For whole list see http://apiok.ru/api/method/users.getCurrentUser/
        /// </summary>
        public enum UserInfoFields
        {
            birthday, age, first_name, last_name, name, locale, gender, has_email, location, current_location, current_status, current_status_id, current_status_track_id, current_status_date, current_status_date_ms, online, last_online, last_online_ms, photo_id, pic_1, pic_2, pic_3, pic_4, pic_5, pic50x50, pic128x128, pic128max, pic180min, pic240min, pic320min, pic190x190, pic224x224, pic288x288, pic640x480, pic600x600, pic1024x768, pic_full, pic_max, url_profile, url_profile_mobile, url_chat, url_chat_mobile, can_vcall, can_vmail, email, login, allows_anonym_access, allows_messaging_only_for_friends, registered_date, registered_date_ms, premium, _private, show_lock, has_service_invisible, relationship, accessible, presents, modified_ms, relations, is_activated, uid, friend, friend_invitation, blocks, blocked, capabilities, feed_subscription, notifications_subscription
        }

        /// <summary>
        /// Get user friendly string without '_' character for certain user info enum value.
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        static string ToString(UserInfoFields field)
        {
            var str = field.ToString();
            // Drops the leading underscore that lets enum members such as _private avoid C#
            // keywords, so _private is sent as "private".
            return str[0] == '_' ? str.Substring(1) : str;
        }

        /// <summary>
        /// Makes sure that callback is not set. Otherwise fire an error
        /// </summary>
        /// <param name="methodName">For error message</param>
        /// <param name="callback"></param>
        static bool CheckSingleCall(string methodName, object callback)
        {
            // Any non-null multicast means a pop-up of this kind is still waiting for its JS
            // callback.
            if (callback != null)
            {
                Error("{0} - already in progress", methodName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Join enumerable of fields into a string
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        static string ToString(IEnumerable<UserInfoFields> fields)
        {
            return string.Join(",", fields.Select(ToString).ToArray());
        }

        static string ToString(IEnumerable<string> strings)
        {
            // A null list becomes an empty string, so the pop-up is not filtered to particular
            // users.
            return strings != null ? string.Join(",", strings.ToArray()) : string.Empty;
        }

        static IEnumerable<Permissions> Enumerate(Permissions permissions)
        {
            // Tests bits 0 to 30, covering every flag defined in Permissions; set bits are yielded
            // in ascending order.
            for (int i = 0; i < 31; ++i)
            {
                var perm = permissions & (Permissions)(1 << i);
                if (perm != 0)
                    yield return perm;
            }
        }

        static void Trace(string format, params string[] args)
        {
            Debug.Log("[OKSdk] " + string.Format(format, args));
        }

        static void Error(string format, params string[] args)
        {
            Debug.LogError("[OKSdk] " + string.Format(format, args));
        }

        static void HasPermissions(Permissions permissions, Action<bool> onComplete)
        {
            // Permissions are checked one call at a time, and the first false ends the chain.
            var permissionList = Enumerate(permissions).ToList();
            Action<bool> checkNext = null;
            checkNext = ok =>
            {
                if (!ok)
                    onComplete(false);
                else if(permissionList.Count > 0)
                {
                    var permission = permissionList[0];
                    permissionList.RemoveAt(0);
                    HasPermission(permission, checkNext);
                }
                else
                    onComplete(true);
            };
            // Seeding with true starts the chain; with Permissions.None the list is empty and
            // onComplete(true) fires at once.
            checkNext(true);
        }

        static void HasPermission(Permissions permission, Action<bool> onComplete)
        {
            var dict = new Dictionary<string, string>
                    {
                        {"method", "users.hasAppPermission"},
                        {"ext_perm", permission.ToString()}
                    };
            WebCommunicator.instance.CallApi(dict, json =>
                {
                    var hasPerm = json.AsBool;
                    onComplete(hasPerm);
                },
                error => onComplete(false));
        }

        static void CallApiWithStringArrayResult(string method, Action<string[]> onSuccess, Action<ErrorInfo> onFail)
        {
            WebCommunicator.instance.CallApi(method, json =>
                {
                    // friends.get returns a bare array of ids.
                    var uids = json.AsArray.Childs.Select(ch => ch.Value).ToArray();
                    onSuccess.Fire(uids);
                }, onFail);
        }

        /// <summary>
        /// Class that acts as global point to register for JS callbacks
        /// </summary>
        class WebCommunicator : MonoBehaviour
        {
            static WebCommunicator _instance;

            public static WebCommunicator instance
            {
                get
                {
                    // Created lazily on first use, on a GameObject named "OKSdk" that survives
                    // scene loads so JS callbacks keep a receiver.
                    if (_instance == null)
                    {
                        Trace("WebCommunicator.instance");
                        var go = new GameObject("OKSdk");
                        DontDestroyOnLoad(go);
                        _instance = go.AddComponent<WebCommunicator>();
                    }
                    return _instance;
                }
            }

            Dictionary<int, CallbackPair> _callbacks = new Dictionary<int, CallbackPair>();

            class CallbackPair
            {
                public Action<JSONNode> onResult;
                public Action<ErrorInfo> onError;
            }

            WebCommunicator() { }

            int _callId = 0;
            Timer.IControl _paymentShownTimer;

            void WebGLPlugin_Focused()
            {
                // Refocusing the page while a permission pop-up is open is treated as a refusal.
                if (PermissionsShown != null)
                {
                    PermissionsShown(false);
                    PermissionsShown = null;
                }
                // A payment pop-up gives no reliable close event, so 3 seconds after refocus the
                // result is reported as Undefined unless a real callback arrives first.
                if (PaymentShown != null && _paymentShownTimer == null)
                {
                    _paymentShownTimer = Timer.DelayControlled(3, () => FirePayment(PaymentResults.Undefined));
                }
            }

            private void FirePayment(PaymentResults result)
            {
                // The handler is cleared and the fallback timer stopped so that only one result is
                // ever delivered.
                PaymentShown.Fire(result);
                PaymentShown = null;
                if (_paymentShownTimer != null)
                {
                    _paymentShownTimer.Stop();
                    _paymentShownTimer = null;
                }
            }

            public void CallApi(string method, Action<JSONNode> onResult, Action<ErrorInfo> onError)
            {
                CallApi(new Dictionary<string, string> { { "method", method } }, onResult, onError);
            }

            public void CallApi(Dictionary<string, string> parameters, Action<JSONNode> onResult, Action<ErrorInfo> onError)
            {
                // The id is incremented before use, so the first request is 1; it matches each
                // response to its callbacks.
                _callId++;
                var jsonParams = new JSONClass();
                foreach (var param in parameters)
                    jsonParams.Add(param.Key, param.Value);

                var sendJsonObj = new JSONClass();
                sendJsonObj["request_id"] = _callId.ToString();
                sendJsonObj["params"] = jsonParams;
                // The callbacks stay in _callbacks until Native_OnCallback receives a reply with
                // this id.
                _callbacks[_callId] = new CallbackPair { onResult = onResult, onError = onError };

                Application.ExternalCall("OKUnity.api", sendJsonObj.ToString());
            }

            public void ShowInvite(string text, IEnumerable<string> uids)
            {
                Application.ExternalCall("FAPI.UI.showInvite", text, string.Empty, OKSdk.ToString(uids));
            }

            public void ShowNotification(string text, IEnumerable<string> uids)
            {
                Application.ExternalCall("FAPI.UI.showNotification", text, string.Empty, OKSdk.ToString(uids));
            }

            public void ShowPayment(string name, string description, string code, int price)
            {
                OKSdk.Trace("ShowPayment+");
                //from apiok.ru
                Application.ExternalCall("FAPI.UI.showPayment",
                    name,
                    description,
                    code,
                    price,
                    null, //goodsData,
                    null, //otherData,
                    "ok", //currency = ok or test
                    "true");
                OKSdk.Trace("ShowPayment-");
            }

            public void PostMediatopic(JSONClass attachment)
            {
                Application.ExternalCall("OKUnity.postMediatopic", attachment.ToString());
            }

            public void ShowPermission(IEnumerable<Permissions> permissions)
            {
                OKSdk.Trace("WebCommunicator.ShowPermission");
                var params_json = string.Format("[\"{0}\"]", string.Join("\",\"", permissions.Select(p => p.ToString()).ToArray()));
                OKSdk.Trace("WebCommunicator.ShowPermission permissions=" + params_json);
                Application.ExternalCall("FAPI.UI.showPermissions", params_json);
            }

            public void UploadForm(string url, WWWForm form, Action<string> onSuccess, Action<string> onFail)
            {
                StartCoroutine(UploadFormRoutine(url, form, onSuccess, onFail));
            }

            IEnumerator UploadFormRoutine(string url, WWWForm form, Action<string> onSuccess, Action<string> onFail)
            {
                var www = new WWW(url, form);
                // Polling stops early as soon as an error appears.
                while (!www.isDone && string.IsNullOrEmpty(www.error))
                    yield return null;
                if (string.IsNullOrEmpty(www.error))
                    onSuccess(www.text);
                else
                    onFail(www.error);
                www.Dispose();
            }

            void Native_OnAPI_callback(string jsonStr)
            {
                OKSdk.Trace("Native_OnAPI_callback jsonStr={0}", jsonStr);
                var json = JSON.Parse(jsonStr);
                string method = json["method"];
                string result = json["result"];
                string data = json["data"];
                // Any result other than "ok" is treated as failure or cancel.
                bool isOk = result == "ok";

                if (method == "showInvite")
                {
                    // A cancelled invite reports an empty array. Each handler is cleared after
                    // firing so the next pop-up can pass CheckSingleCall.
                    OKSdk.Invited.Fire(isOk ? data.Split(',') : new string[0]);
                    OKSdk.Invited = null;
                }
                else if (method == "showNotification")
                {
                    OKSdk.Notified.Fire(isOk ? data.Split(',') : new string[0]);
                    OKSdk.Notified = null;
                }
                else if (method == "showPermissions")
                {
                    OKSdk.PermissionsShown.Fire(isOk);
                    OKSdk.PermissionsShown = null;
                }
                else if (method == "showPayment")
                {
                    if (isOk)
                        FirePayment(PaymentResults.Ok);
                    else
                        FirePayment(PaymentResults.Failed);
                }
                else if (method == "postMediatopic")
                {
                    OKSdk.MediatopicPosted.Fire(isOk ? data : null);
                    OKSdk.MediatopicPosted = null;
                }
                else
                    OKSdk.Error("Method '{0}' callback not implemented", method);
            }

            void Native_OnCallback(string jsonStr)
            {
                OKSdk.Trace("Native_OnCallback json: {0}", jsonStr);
                var json = JSON.Parse(jsonStr);
                int callId = json["request_id"].AsInt;
                CallbackPair callbacks;
                if (_callbacks.TryGetValue(callId, out callbacks))
                {
                    // Removed before firing so a callback that starts a new request does not see a
                    // stale entry.
                    _callbacks.Remove(callId);
                    var data = json["data"];
                    string status = json["status"].Value;
                    if (status == "success")
                    {
                        OKSdk.Trace("Native_OnCallback success");
                        callbacks.onResult.Fire(data);
                    }
                    else
                    {
                        OKSdk.Trace("Native_OnCallback error");
                        // Any status other than "success" is routed to onError.
                        callbacks.onError.Fire(new ErrorInfo(data));
                    }
                }
                else
                    OKSdk.Error("request not found: " + callId);
            }
        }
        #endregion
    }
}
