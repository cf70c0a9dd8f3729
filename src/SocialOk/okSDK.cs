/*
 * Wraps a web page's JavaScript social API for a Unity build. Static methods of OKSdk build
 * requests and send them through one hidden WebCommunicator component, which calls page functions
 * with Application.ExternalCall and gets answers back through its Native_ methods. Generic API
 * calls are matched to their handlers by an increasing request id. The dialog calls (invite,
 * notification, payment, permissions, media topic) each keep one pending callback in a static
 * field, which the answer handler fires and clears. Multi-step operations such as permission
 * checks and image upload chain asynchronous calls through nested callbacks and report any failure
 * as false or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

namespace SocialOk
{
    /// <summary>
    /// All public entry points are static, and all state lives in the static pending-dialog fields
    /// and in the single WebCommunicator instance, so callers never create an OKSdk.
    /// </summary>
    public class OKSdk
    {
        /// <summary>
        /// Member names are sent as request field names through ToString(UserInfoFields), so
        /// renaming a member changes the value sent. A leading underscore is stripped, which lets
        /// _private go out as the keyword private.
        /// </summary>
        public enum UserInfoFields
        {
            birthday,
            age,
            first_name,
            last_name,
            name,
            locale,
            gender,
            has_email,
            location,
            current_location,
            current_status,
            current_status_id,
            current_status_track_id,
            current_status_date,
            current_status_date_ms,
            online,
            last_online,
            last_online_ms,
            photo_id,
            pic_1,
            pic_2,
            pic_3,
            pic_4,
            pic_5,
            pic50x50,
            pic128x128,
            pic128max,
            pic180min,
            pic240min,
            pic320min,
            pic190x190,
            pic224x224,
            pic288x288,
            pic640x480,
            pic600x600,
            pic1024x768,
            pic_full,
            pic_max,
            url_profile,
            url_profile_mobile,
            url_chat,
            url_chat_mobile,
            can_vcall,
            can_vmail,
            email,
            login,
            allows_anonym_access,
            allows_messaging_only_for_friends,
            registered_date,
            registered_date_ms,
            premium,
            _private,
            show_lock,
            has_service_invisible,
            relationship,
            accessible,
            presents,
            modified_ms,
            relations,
            is_activated,
            uid,
            friend,
            friend_invitation,
            blocks,
            blocked,
            capabilities,
            feed_subscription,
            notifications_subscription,
        }

        /// <summary>
        /// Each named value has its own bit, so values can be combined with |. Enumerate splits a
        /// combination back into single flags, and each flag's name is sent as-is in permission
        /// requests, so renaming a member changes what is sent.
        /// </summary>
        [Flags]
        public enum Permissions
        {
            None = 0,

            PUBLISH_STREAM = 1 << 0,
            SET_STATUS = 1 << 1,
            PHOTO_CONTENT = 1 << 2,
            MESSAGING = 1 << 3,
            VALUABLE_ACCESS = 1 << 4,
            USER_SETTINGS = 1 << 5,
            LIKE = 1 << 6,
            APP_INVITE = 1 << 7,
            GET_EMAIL = 1 << 8,
            VIDEO_CONTENT = 1 << 9,
            GROUP_CONTENT = 1 << 10,
            PUBLISH_NOTE = 1 << 11,
            LONG_ACCESS_TOKEN = 1 << 12,
            PERSONAL_CONTENT = 1 << 13,
            BLOCK_EVENTS = 1 << 14,
        }

        /// <summary>
        /// Undefined is also the result the focus handler reports when a payment dialog got no
        /// answer within its fallback delay.
        /// </summary>
        public enum PaymentResults
        {
            /// <summary>
            /// Совершение платежа еще не было отклонено или успешно проведено.
            /// </summary>
            Undefined,

            /// <summary>
            /// Платеж успешно проведен.
            /// </summary>
            Ok,

            /// <summary>
            /// Отмена совершения платежа (например, пользователь отказался от него).
            /// </summary>
            Failed,
        }

        /// <summary>
        /// Built from the data node of a failed API answer. When that node is not a JSON object,
        /// AsObject gives null and every field keeps its default of 0 or null.
        /// </summary>
        public class ErrorInfo
        {
            private readonly int code;
            private readonly string message;
            private readonly string data;


            public ErrorInfo(JSONNode json)
            {
                var jsonAsObject = json.AsObject;

                if (jsonAsObject != null)
                {
                    code = json["error_code"].AsInt;
                    message = json["error_msg"];
                    var data = json["error_data"];

                    // error_data can arrive as the literal text null. It is turned into a null
                    // reference so that ToString prints an empty slot, for example
                    // ErrorInfo(100,'msg','').
                    if (data.Value == "null")
                    {
                        data = null;
                    }

                    this.data = data;
                }
            }

            public override string ToString()
            {
                return string.Format("ErrorInfo({0},'{1}','{2}')", code, message, data);
            }
        }

        /// <summary>
        /// Holds the result of committing one uploaded photo, together with the upload token that
        /// UploadImage sent with the commit.
        /// </summary>
        public class PhotoCommit
        {
            public enum Statuses
            {
                SUCCESS,
                FAILED,
            }

            public readonly string photo_id;
            public readonly Statuses status;
            public readonly string assigned_photo_id;
            public readonly string token;

            public PhotoCommit(JSONNode json, string token)
            {
                // Parsing ignores case, so a status of success maps to SUCCESS. Status text that
                // matches neither member makes Enum.Parse throw.
                status = (Statuses)Enum.Parse(typeof(Statuses), json["status"].Value, true);
                // photo_id and assigned_photo_id are optional in the answer and stay null when
                // their key is absent.
                photo_id = JsonUtils.HasKey(json, "photo_id") ? json["photo_id"].Value : null;
                assigned_photo_id = JsonUtils.HasKey(json, "assigned_photo_id") ? json["assigned_photo_id"].Value : null;
                this.token = token;
            }

            public override string ToString()
            {
                return string.Format("PhotoCommit({0},{1},{2})", status, photo_id, assigned_photo_id);
            }
        }

        /// <summary>
        /// Base for one entry of a media topic's media array. Subclasses supply the type tag and
        /// their own fields.
        /// </summary>
        public abstract class MediaItem
        {
            protected abstract string type { get; }

            public JSONClass ToJson()
            {
                var json = new JSONClass();
                // FillJson runs first and type is written afterwards, so a type key set by a
                // subclass is overwritten. For example, a MediaText with text hi gives {text: hi,
                // type: text}.
                FillJson(json);
                json["type"] = type;
                return json;
            }

            protected abstract void FillJson(JSONClass json);
        }

        public class MediaPhoto : MediaItem
        {
            protected override string type { get { return "photo"; } }

            public Item[] list { get; set; }

            protected override void FillJson(JSONClass json)
            {
                var jsonList = new JSONArray();
                // list must be set before ToJson. Each item becomes a one-key object, so a Photo
                // with value 5 and a Commit with value 7 give list [{photoId: 5}, {id: 7}].
                foreach (var item in list)
                {
                    jsonList.Add(item.ToJson());
                }
                json["list"] = jsonList;
            }

            /// <summary>
            /// The subclass fixes key, and the caller sets value to the identifier that goes under
            /// that key.
            /// </summary>
            public abstract class Item
            {
                public abstract string key { get; }
                public string value { get; set; }

                public JSONClass ToJson()
                {
                    var json = new JSONClass();
                    json[key] = value;
                    return json;
                }
            }

            public class Photo : Item
            {
                public override string key { get { return "photoId"; } }
            }

            public class Commit : Item
            {
                public override string key { get { return "id"; } }
            }
        }

        public class MediaApp : MediaItem
        {
	        string _url;
	        string _pictureURL;
	        string _title;
	        string _mark;

	        /// <summary>
	        /// text is used both as the topic's text and as the title of its single image.
	        /// </summary>
	        public MediaApp(string text, string link, string pictureURL, string mark)
	        {
		        _url = link;
		        _title = text;
		        _mark = mark;
		        _pictureURL = pictureURL;
	        }
	        protected override string type { get { return "app"; } }

	        protected override void FillJson(JSONClass json)
	        {
		        JSONArray images = new JSONArray();
		        JSONClass img = new JSONClass();
		        img["url"] = _pictureURL;
		        img["title"] = _title;
		        img["mark"] = _mark;
		        images.Add(img);
		        JSONArray actions = new JSONArray();
		        JSONClass act = new JSONClass();
		        // The single action button has fixed text and mark values that do not depend on
		        // the constructor arguments.
		        act["text"] = "Играть";
		        act["mark"] = "Play";
		        actions.Add(act);
		        json["text"] = _title;
		        json["images"] = images;
		        json["actions"] = actions;
	        }
        }

        public class MediaText : MediaItem
        {
            protected override string type { get { return "text"; } }

            public string text { get; set; }

            protected override void FillJson(JSONClass json)
            {
                json["text"] = text;
            }
        }

        public class MediaLink : MediaItem
        {
            protected override string type { get { return "link"; } }

            public string link { get; set; }

            protected override void FillJson(JSONClass json)
            {
                json["url"] = link;
            }
        }

        /// <summary>
        /// Is a MonoBehaviour so it can run coroutines and receive calls from the page. It is
        /// created lazily as one component on a persistent GameObject, and it reads and clears the
        /// OKSdk static callback fields directly.
        /// </summary>
        private sealed class WebCommunicator : MonoBehaviour
        {
            private static WebCommunicator _instance;

            /// <summary>
            /// Holds the delayed payment fallback started after focus returns, or null when none is
            /// scheduled. The null check keeps WebGLPlugin_Focused from starting a second one.
            /// </summary>
            private Timer.IControl _paymentShownTimer;
            /// <summary>
            /// Grows by one on every CallApi, giving each request a distinct request_id for the
            /// lifetime of the instance. The first request gets 1.
            /// </summary>
            private int _callId;

            class CallbackPair
            {
                public Action<JSONNode> onResult;
                public Action<ErrorInfo> onError;
            }

            /// <summary>
            /// Maps request ids to the caller's handlers until Native_OnCallback receives the
            /// matching answer and removes the entry.
            /// </summary>
            private Dictionary<int, CallbackPair> _callbacks = new Dictionary<int, CallbackPair>();


            private WebCommunicator()
            {
            }


            public static WebCommunicator instance
            {
                get
                {
                    // Unity's overloaded == also treats a destroyed component as null, so a new
                    // object is created in that case too.
                    if (_instance == null)
                    {
                        Trace("WebCommunicator.instance");

                        var dll = new GameObject("OKSdk");
                        // DontDestroyOnLoad keeps the object and its pending handlers alive across
                        // scene loads.
                        DontDestroyOnLoad(dll);
                        _instance = dll.AddComponent<WebCommunicator>();
                    }
                    return _instance;
                }
            }




            /// <summary>
            /// Runs when the page reports that focus has returned to the game. A pending
            /// permissions dialog is then treated as closed without a grant, so RequestPermissions
            /// answers false. For a pending payment it only schedules a fallback: if no showPayment
            /// answer arrives through Native_OnAPI_callback within the 3f delay, the payment is
            /// reported as Undefined.
            /// </summary>
            private void WebGLPlugin_Focused()
            {
                if (_permissionsShown != null)
                {
                    _permissionsShown.Fire(false);
                    _permissionsShown = null;
                }

                if (_paymentShown != null && _paymentShownTimer == null)
                {
                    _paymentShownTimer = Timer.DelayControlled(3f, () => {
                        FirePayment(PaymentResults.Undefined);
                    });
                }
            }

            /// <summary>
            /// Single exit for every payment outcome, whether it comes from the page answer or from
            /// the fallback timer. It fires the callback once, clears the pending field so that a
            /// new ShowPayment is allowed, and stops any fallback timer so it cannot fire a second
            /// result.
            /// </summary>
            private void FirePayment(PaymentResults result)
            {
                _paymentShown.Fire(result);
                _paymentShown = null;

                if (_paymentShownTimer != null)
                {
                    _paymentShownTimer.Stop();
                    _paymentShownTimer = null;
                }
            }


            /// <summary>
            /// Shortcut for API methods that take no parameters other than method.
            /// </summary>
            public void CallApi(string method, Action<JSONNode> onResult, Action<ErrorInfo> onError)
            {
                CallApi(new Dictionary<string, string> { { "method", method } }, onResult, onError);
            }

            /// <summary>
            /// Sends one API request. The parameters become the params object, which is wrapped
            /// with request_id, for example {request_id: 3, params: {method: friends.get}}, and
            /// passed as one JSON string to the page function OKUnity.api.
            /// </summary>
            public void CallApi(Dictionary<string, string> parameters, Action<JSONNode> onResult, Action<ErrorInfo> onError)
            {
                _callId++;

                JSONNode jsonParams = new JSONClass();
                foreach (var p in parameters)
                {
                    jsonParams.Add(p.Key, p.Value);
                }

                JSONNode jsonRoot = new JSONClass();
                jsonRoot["request_id"] = _callId.ToString();
                jsonRoot["params"] = jsonParams;

                // The handlers are stored under the same id that was just written into the
                // request, which is how Native_OnCallback finds them later.
                _callbacks[_callId] = new CallbackPair { onResult = onResult, onError = onError };

                Application.ExternalCall("OKUnity.api", jsonRoot.ToString());
            }


            public void ShowInvite(string text, IEnumerable<string> uids)
            {
                // uids are joined with commas, and a null list becomes an empty string. The second
                // argument is always empty.
                Application.ExternalCall("FAPI.UI.showInvite", text, string.Empty, OKSdk.ToString(uids));
            }


            public void ShowNotification(string text, IEnumerable<string> uids)
            {
                Application.ExternalCall("FAPI.UI.showNotification", text, string.Empty, OKSdk.ToString(uids));
            }


            public void ShowPayment(string name, string description, string code, int price)
            {
                Trace("ShowPayment+");
                Application.ExternalCall("FAPI.UI.showPayment", name, description, code, price, null, null, "ok", "true");
                Trace("ShowPayment-");
            }


            /// <summary>
            /// attachment is the object built by OKSdk.PostMediatopic with a media array. The
            /// answer comes back through Native_OnAPI_callback with method postMediatopic.
            /// </summary>
            public void PostMediatopic(JSONClass attachment)
            {
                Application.ExternalCall("OKUnity.postMediatopic", attachment.ToString());
            }


            public void ShowPermission(IEnumerable<Permissions> permissions)
            {
                Trace("WebCommunicator.ShowPermission");

                // Builds the JSON array of flag names by hand. For example, PUBLISH_STREAM and
                // LIKE become ["PUBLISH_STREAM","LIKE"]. The names are C# identifiers, which
                // cannot contain quotes.
                var permStr = string.Format("[\"{0}\"]", string.Join("\",\"", permissions.Select(p => p.ToString()).ToArray()));

                Trace("WebCommunicator.ShowPermission permissions=" + permStr);

                Application.ExternalCall("FAPI.UI.showPermissions", permStr);
            }


            /// <summary>
            /// Runs the coroutine on this persistent object, so the upload continues across scene
            /// loads. Exactly one of onSuccess or onFail is called.
            /// </summary>
            public void UploadForm(string url, WWWForm form, Action<string> onSuccess, Action<string> onFail)
            {
                StartCoroutine(UploadFormRoutine(url, form, onSuccess, onFail));
            }

            private IEnumerator UploadFormRoutine(string url, WWWForm form, Action<string> onSuccess, Action<string> onFail)
            {
                var www = new WWW(url, form);

                // Polls once per frame until the request finishes or reports an error, whichever
                // comes first.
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

                // Releases the request only after the callback has received the response text or
                // the error.
                www.Dispose();
            }


            // Methods for plugin to invoke
            // ----------------------------
            private void Native_OnAPI_callback(string jsonStr)
            {
                // Receives answers to the dialog-style calls as JSON with method, result and data.
                // A result equal to ok means success. data is a comma-separated id list for invite
                // and notification, so a,b becomes [a, b], and it is the post id for
                // postMediatopic. Each branch fires the static pending callback and then clears
                // it, which lets CheckSingleCall accept the next call of that kind.
                Trace("Native_OnAPI_callback jsonStr={0}", jsonStr);

                var json = JSON.Parse(jsonStr);

                var method = (string)json["method"];
                var result = (string)json["result"];
                var data = (string)json["data"];

                var isOk = (result == "ok");

                if (method == "showInvite")
                {
                    // A failed invite reports an empty array rather than null. The notification
                    // branch below works the same way.
                    _invited.Fire(isOk ? data.Split(',') : new string[] { });
                    _invited = null;
                }
                else if (method == "showNotification")
                {
                    _notified.Fire(isOk ? data.Split(',') : new string[] { });
                    _notified = null;
                }
                else if (method == "showPermissions")
                {
                    _permissionsShown.Fire(isOk);
                    _permissionsShown = null;
                }
                else if (method == "showPayment")
                {
                    // Any result other than ok counts as Failed. Undefined only comes from the
                    // focus fallback.
                    if (isOk)
                    {
                        FirePayment(PaymentResults.Ok);
                    }
                    else
                    {
                        FirePayment(PaymentResults.Failed);
                    }
                }
                else if (method == "postMediatopic")
                {
                    // A failed post passes null, which the PostMediatopic handler treats as
                    // failure, the same as an empty id.
                    _mediatopicPosted.Fire(isOk ? data : null);
                    _mediatopicPosted = null;
                }
                else if (method == "prepareMidroll")
                {
                }
                else
                {
                    // Unknown method names are only logged, and no pending callback is touched.
                    Error("Method '{0}' callback not implemented", method);
                }
            }

            private void Native_OnCallback(string jsonStr)
            {
                // Receives answers to CallApi as JSON with request_id, status and data. The entry
                // is removed before the handler runs, so each id is answered at most once even if
                // the handler throws. Only status success goes to onResult. Any other status wraps
                // data in ErrorInfo.
                Trace("Native_OnCallback json: {0}", jsonStr);

                var json = JSONNode.Parse(jsonStr);

                var requestId = json["request_id"].AsInt;

                CallbackPair callback;
                if (_callbacks.TryGetValue(requestId, out callback))
                {
                    _callbacks.Remove(requestId);

                    var data = json["data"];

                    var status = json["status"].Value;

                    if (status == "success")
                    {
                        Trace("Native_OnCallback success");
                        callback.onResult.Fire(data);
                    }
                    else
                    {
                        Trace("Native_OnCallback error");
                        callback.onError.Fire(new ErrorInfo(data));
                    }
                }
                else
                {
                    // Answers for unknown or already answered ids are logged and dropped.
                    Error("request not found: " + requestId);
                }
            }
        }


        /// <summary>
        /// There is one pending callback per dialog kind, and non-null means that dialog is in
        /// progress. Native_OnAPI_callback, FirePayment or the focus handler fires it and resets it
        /// to null.
        /// </summary>
        private static Action<string[]> _invited;
        private static Action<string[]> _notified;
        private static Action<bool> _permissionsShown;
        private static Action<PaymentResults> _paymentShown;
        private static Action<string> _mediatopicPosted;


        /// <summary>
        /// fields become a comma-separated list of names, so name and _private give name,private.
        /// </summary>
        public static void GetCurrentUser(IEnumerable<UserInfoFields> fields, Action<JSONNode> onSuccess, Action<ErrorInfo> onFail)
        {
            var parameters = new Dictionary<string, string>
            {
                { "method", "users.getCurrentUser" },
                { "fields", ToString(fields) },
            };
            
            WebCommunicator.instance.CallApi(parameters, onSuccess, onFail);
        }

        /// <summary>
        /// Only the first 100 uids are sent, and any further ids are dropped without notice.
        /// </summary>
        public static void GetUsers(IEnumerable<string> uids, IEnumerable<UserInfoFields> fields, Action<JSONNode> onSuccess, Action<ErrorInfo> onFail)
        {
            var parameters = new Dictionary<string, string>
            {
                { "method", "users.getInfo" },
                { "uids", ToString(uids.Take(100)) },
                { "fields", ToString(fields) },
            };

            WebCommunicator.instance.CallApi(parameters, onSuccess, onFail);
        }

        /// <summary>
        /// Expects the answer itself to be a JSON array of ids.
        /// </summary>
        public static void GetFriends(Action<string[]> onSuccess, Action<ErrorInfo> onFail)
        {
            CallApiWithStringArrayResult("friends.get", onSuccess, onFail);
        }

        public static void GetAppFriends(Action<string[]> onSuccess, Action<ErrorInfo> onFail)
        {
            WebCommunicator.instance.CallApi("friends.getAppUsers", json =>
            {
                // Unlike GetFriends, this answer is an object whose uids field holds the array.
                var uids = json["uids"].AsArray.Childs.Select(ch => ch.Value).ToArray();

                onSuccess.Fire(uids);
            }, onFail);
        }

        public static void ShowInvite(string text, IEnumerable<string> uids = null, Action<string[]> onComplete = null)
        {
            // A second call while an invite is pending is logged and ignored, and its onComplete
            // is never called.
            if (!CheckSingleCall("ShowInvite", _invited)) return;

            // _invited is null here, so += just stores onComplete.
            _invited += onComplete;

            WebCommunicator.instance.ShowInvite(text, uids);
        }

        public static void ShowNotification(string text, IEnumerable<string> uids = null, Action<string[]> onComplete = null)
        {
            if (!CheckSingleCall("ShowNotification", _notified)) return;

            _notified += onComplete;

            WebCommunicator.instance.ShowNotification(text, uids);
        }

        /// <summary>
        /// Uses the same single-call guard as ShowInvite. The result arrives either from the page
        /// answer or, after focus returns, from the Undefined fallback.
        /// </summary>
        public static void ShowPayment(string name, string description, string code, int price, Action<PaymentResults> onComplete)
        {
            if (!CheckSingleCall("ShowPayment", _paymentShown)) return;

            _paymentShown += onComplete;

            WebCommunicator.instance.ShowPayment(name, description, code, price);
        }

        /// <summary>
        /// First checks every requested flag, and if all are held, onComplete(true) runs without a
        /// dialog. Otherwise it shows the dialog and, once the page reports it as shown, checks all
        /// flags again, because only some may have been granted. For example, asking for
        /// PUBLISH_STREAM | LIKE when only LIKE is held shows the dialog for both flags and then
        /// re-checks both.
        /// </summary>
        public static void RequestPermissions(Permissions permissions, Action<bool> onComplete)
        {
            HasPermissions(permissions, has =>
            {
                Trace("HasPermissions has=" + has);

                if (has)
                {
                    // уже получили все разрешения, больше ничего не делаем

                    onComplete(true);
                }
                else
                {
                    // If another permissions dialog is pending, this call returns without ever
                    // calling onComplete.
                    if (!CheckSingleCall("ShowPermission", _permissionsShown)) return;

                    _permissionsShown += ok =>
                    {
                        if (ok)
                        {
                            // запрос разрешений показан, надо проверить что все разрешения получены

                            HasPermissions(permissions, onComplete);
                        }
                        else
                        {
                            // запрос разрешений закрыт пользователем, не все разрешения получены

                            onComplete(false);
                        }
                    };

                    Trace("HasPermissions ShowPermission({0})", permissions.ToString());

                    WebCommunicator.instance.ShowPermission(Enumerate(permissions));
                }
            });
        }

        /// <summary>
        /// Each item's ToJson goes into one media array, so a MediaText and a MediaLink give
        /// {media: [{text, type: text}, {url, type: link}]}. Success is decided only by whether a
        /// non-empty post id comes back.
        /// </summary>
        public static void PostMediatopic(IEnumerable<MediaItem> attachements, Action onSuccess = null, Action onFail = null)
        {
            var attachment = new JSONClass();
            var jsonMedia = new JSONArray();
            foreach (var media in attachements)
            {
                jsonMedia.Add(media.ToJson());
            }
            attachment["media"] = jsonMedia;

            _mediatopicPosted += post_id =>
            {
                if (!string.IsNullOrEmpty(post_id))
                {
                    onSuccess.Fire();
                }
                else
                {
                    onFail.Fire();
                }
            };

            WebCommunicator.instance.PostMediatopic(attachment);
        }

        /// <summary>
        /// Runs a chain of asynchronous steps: list the albums, pick one by exact title, create it
        /// when a name is given but not found, get an upload URL, upload the texture as PNG in form
        /// field pic1, then commit the photo. A failure at any step ends the chain with
        /// onComplete(null), and success ends it with a PhotoCommit.
        /// </summary>
        public static void UploadImage(Texture2D image, Action<PhotoCommit> onComplete, string albumName = null)
        {
            WebCommunicator.instance.CallApi("photos.getAlbums", json =>
            {
                string albumId = null;

                // Without a name there is no album lookup, and the URL request carries no aid.
                if (!string.IsNullOrEmpty(albumName))
                {
                    foreach (var album in json["albums"].AsArray.Childs)
                    {
                        if (album["title"].Value == albumName)
                        {
                            albumId = album["aid"];

                            break;
                        }
                    }
                }

                // Captures albumId as a closure variable, so a value set later by the createAlbum
                // answer is the one that gets sent.
                Action getUrlAction = () =>
                {
                    var parameters = new Dictionary<string, string>
                    {
                        { "method", "photosV2.getUploadUrl"}
                    };

                    if (albumId != null)
                    {
                        parameters["aid"] = albumId;
                    }

                    WebCommunicator.instance.CallApi(parameters, urlJson =>
                    {
                        var uploadUrl = urlJson["upload_url"];

                        var form = new WWWForm();
                        // The texture is encoded only once the URL has arrived, and EncodeToPNG
                        // requires a readable texture.
                        form.AddBinaryData("pic1", image.EncodeToPNG());

                        WebCommunicator.instance.UploadForm(uploadUrl, form, uploadResStr =>
                        {
                            var uploadRes = JSON.Parse(uploadResStr);

                            var commitParams = new Dictionary<string, string> { { "method", "photosV2.commit" } };

                            // Each pass overwrites both keys, so when the answer holds several
                            // photos, the last entry is the one committed.
                            foreach (KeyValuePair<string, JSONNode> photo in uploadRes["photos"].AsObject)
                            {
                                commitParams["photo_id"] = photo.Key;
                                commitParams["token"] = photo.Value.AsObject["token"].Value;
                            }

                            WebCommunicator.instance.CallApi(commitParams, commitJson =>
                            {
                                // Only the first entry of the photos array becomes the result,
                                // paired with the token that was sent.
                                var photo_commit = commitJson["photos"].AsArray[0];

                                onComplete(new PhotoCommit(photo_commit, commitParams["token"]));
                            },
                            error =>
                            {
                                onComplete(null);
                            });
                        },
                        uploadErrorStr =>
                        {
                            Error("Image upload error: " + uploadErrorStr);

                            onComplete(null);
                        });
                    },
                    error =>
                    {
                        onComplete(null);
                    });
                };

                // Goes straight on when no album was requested or one was found. Otherwise the
                // album is created first.
                if (string.IsNullOrEmpty(albumName) || albumId != null)
                {
                    getUrlAction();
                }
                else
                {
                    var createAlbumParams = new Dictionary<string, string>
                    {
                        { "method", "photos.createAlbum" },
                        { "title", albumName },
                        { "type", "public" },
                    };

                    WebCommunicator.instance.CallApi(createAlbumParams, aid =>
                    {
                        // The createAlbum answer node is taken as the album id through
                        // SimpleJSON's implicit conversion to string.
                        albumId = aid;

                        getUrlAction();
                    }, 
                    error =>
                    {
                        onComplete(null);
                    });
                }
            },
            error =>
            {
                onComplete(null);
            });
        }


        /// <summary>
        /// Checks the flags one request at a time, each starting only after the previous answer,
        /// and stops at the first false. For example, with three flags where the second is missing,
        /// two requests are made and onComplete(false) runs once. None calls onComplete(true) at
        /// once with no request.
        /// </summary>
        private static void HasPermissions(Permissions permissions, Action<bool> onComplete)
        {
            var permissionList = Enumerate(permissions).ToList();

            // Declared before it is assigned so the lambda can pass itself as the next-step
            // callback.
            Action<bool> checkNext = null;
            checkNext = ok =>
            {
                if (!ok)
                {
                    onComplete(false);
                }
                else if (permissionList.Count > 0)
                {
                    var permission = permissionList[0];
                    permissionList.RemoveAt(0);
                    HasPermission(permission, checkNext);
                }
                else
                {
                    onComplete(true);
                }
            };

            // The initial true starts the chain and stands for no failure so far.
            checkNext(true);
        }

        /// <summary>
        /// The flag's enum name is the ext_perm value. The answer is read as a boolean, and an API
        /// error counts as not granted.
        /// </summary>
        private static void HasPermission(Permissions permission, Action<bool> onComplete)
        {
            var parameters = new Dictionary<string, string>
            {
                { "method", "users.hasAppPermission" },
                { "ext_perm", permission.ToString() },
            };

            WebCommunicator.instance.CallApi(parameters, json =>
            {
                var has = json.AsBool;

                onComplete(has);
            },
            error =>
            {
                onComplete(false);
            });
        }

        private static void CallApiWithStringArrayResult(string method, Action<string[]> onSuccess, Action<ErrorInfo> onFail)
        {
            WebCommunicator.instance.CallApi(method, json =>
            {
                var uids = json.AsArray.Childs.Select(ch => ch.Value).ToArray();

                onSuccess.Fire(uids);
            }, onFail);
        }

        /// <summary>
        /// Only checks the field. The caller must assign its callback afterwards for the guard to
        /// hold on the next call.
        /// </summary>
        private static bool CheckSingleCall(string methodName, object callback)
        {
            if (callback != null)
            {
                Error("{0} - already in progress", methodName);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes one leading underscore, so _private becomes private. Other names pass through
        /// unchanged.
        /// </summary>
        private static string ToString(UserInfoFields field)
        {
            var str = field.ToString();

            if (str[0] == '_')
            {
                str = str.Substring(1);
            }

            return str;
        }

        private static string ToString(IEnumerable<UserInfoFields> fields)
        {
            return string.Join(",", fields.Select(ToString).ToArray());
        }

        private static string ToString(IEnumerable<string> strings)
        {
            // A null sequence gives an empty string, which ShowInvite and ShowNotification send
            // when no uids are given.
            return strings != null ? string.Join(",", strings.ToArray()) : string.Empty;
        }

        /// <summary>
        /// Yields each set bit as its own flag, lowest bit first, testing bits 0 to 30. For
        /// example, 65 (PUBLISH_STREAM | LIKE) yields PUBLISH_STREAM then LIKE, and None yields
        /// nothing. Evaluation is lazy, so the bits are tested again each time the result is
        /// enumerated.
        /// </summary>
        private static IEnumerable<Permissions> Enumerate(Permissions permissions)
        {
            for (var i = 0; i < 31; ++i)
            {
                var perm = permissions & (Permissions)(1 << i);

                if (perm != 0)
                {
                    yield return perm;
                }
            }
        }

        /// <summary>
        /// Formats args into format with string.Format, then logs with an [OKSdk] prefix through
        /// MonoBehaviour.print. Error below uses the same layout through Debug.LogError.
        /// </summary>
        private static void Trace(string format, params string[] args)
        {
            MonoBehaviour.print("[" + "OKSdk" + "] " + string.Format(format, args));
        }

        private static void Error(string format, params string[] args)
        {
            Debug.LogError("[" + "OKSdk" + "] " + string.Format(format, args));
        }
    }
}
