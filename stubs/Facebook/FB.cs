// Stand-in for the Facebook SDK for Unity: FB, the calls into the SDK. The Graph API answers locally for
// the one local user (SdkSupport.LocalUser): "me" with its fields, the permissions granted at sign-in,
// an empty friend list, and posts (feed, photos, app requests) that succeed with a new id. Canvas
// payments answer unpaid unless a test sets TestMakePurchasesSucceed. Answers arrive on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using SdkSupport;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        internal static AccessToken currentToken;
        internal static Editor.EditorFacebook implementation;
        static int lastId;

        internal static string NewId() => (++lastId).ToString();

        // Sign-in, requests and shares go to the platform's implementation; on a device without one (Android here)
        // Init makes the desktop one. The local user's sign-in is remembered between runs, as the native SDK does.
        static Editor.EditorFacebook Implementation =>
            implementation ?? (implementation = new Editor.EditorFacebook(new Editor.EditorWrapper(null), new CallbackManager()));

        public static bool IsInitialized => implementation != null;
        public static bool IsLoggedIn => currentToken != null;

        public static void Init(InitDelegate onInitComplete = null)
        {
            implementation = Implementation;
            if (currentToken == null && LocalUser.IsSignedIn("facebook"))
                currentToken = new AccessToken(LocalUser.Token("facebook"), LocalUser.UserId, DateTime.UtcNow.AddDays(60), new[] { "public_profile" }, DateTime.UtcNow);
            SdkCallbacks.Later(() => onInitComplete?.Invoke());
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // The read permissions go to LogInWithPublishPermissions of the desktop
            // implementation, where the SDK's LogInWithReadPermissions asks for a read-permission
            // login.
            Implementation.LogInWithPublishPermissions(permissions, result =>
            {
                LocalUser.SetSignedIn("facebook", currentToken != null);
                callback?.Invoke(result);
            });
        }

        public static void LogOut()
        {
            Implementation.LogOut();
            LocalUser.SetSignedIn("facebook", false);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Implementation.AppRequest(message, null, null, to, filters, excludeIds, maxRecipients, data, title, callback);
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
            Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Implementation.FeedShare(toId, link, linkName, linkCaption, linkDescription, picture, mediaSource, callback);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            var answer = Graph(query, method, formData);
            SdkCallbacks.Later(() => callback?.Invoke(new Result(answer)));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            // The WWWForm is dropped and the request goes out with no form data, unlike the SDK,
            // which sends the form with the request.
            API(query, method, callback, (IDictionary<string, string>)null);
        }

        static ResultContainer Graph(string query, HttpMethod method, IDictionary<string, string> formData)
        {
            query = query ?? string.Empty;
            int mark = query.IndexOf('?');
            string path = (mark < 0 ? query : query.Substring(0, mark)).Trim('/');
            var args = new Dictionary<string, string>();
            if (mark >= 0)
                foreach (string pair in query.Substring(mark + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    args[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            if (formData != null) foreach (var kv in formData) args[kv.Key] = kv.Value;

            string token = args.TryGetValue("access_token", out var given) ? given : currentToken?.TokenString;
            if (string.IsNullOrEmpty(token)) return Error("An access token is required to request this resource.");

            string[] parts = path.Split('/');
            if (parts[0] != "me" && parts[0] != LocalUser.UserId) return Error("Unknown object '" + parts[0] + "': only the local user is known.");
            string edge = parts.Length > 1 ? string.Join("/", parts.Skip(1)) : string.Empty;
            string userId = LocalUser.UserId;

            if (method == HttpMethod.GET && edge == string.Empty)
            {
                var known = new Dictionary<string, object>
                {
                    ["id"] = userId, ["name"] = LocalUser.UserName, ["first_name"] = LocalUser.FirstName, ["last_name"] = LocalUser.LastName,
                };
                var fields = args.TryGetValue("fields", out var f) ? f.Split(',').Select(s => s.Trim()) : new[] { "id", "name" };
                var me = new Dictionary<string, object>();
                // Fields other than id, name, first_name and last_name are left out with no error,
                // where the Graph API answers a field that does not exist with an error.
                foreach (string field in fields) if (known.TryGetValue(field, out var value)) me[field] = value;
                return Reply(me);
            }
            if (method == HttpMethod.GET && edge == "permissions")
                return Reply(new Dictionary<string, object>
                {
                    ["data"] = GrantedPermissions().Select(p => new Dictionary<string, object> { ["permission"] = p, ["status"] = "granted" }).ToList(),
                });
            if (method == HttpMethod.GET && edge == "friends")
                return Reply(new Dictionary<string, object>
                {
                    ["data"] = new List<object>(), ["summary"] = new Dictionary<string, object> { ["total_count"] = 0 },
                });
            if (method == HttpMethod.POST && (edge == "feed" || edge == "photos" || edge == "apprequests"))
            {
                string id = NewId();
                var posted = new Dictionary<string, object> { ["id"] = edge == "feed" ? userId + "_" + id : id };
                if (edge == "photos") posted["post_id"] = userId + "_" + id;
                return Reply(posted);
            }
            return Error("Unsupported " + method + " request: " + path);
        }

        // An answer as it comes from the native side: JSON text, read into the shapes the game expects.
        internal static ResultContainer Reply(IDictionary<string, object> answer) => new ResultContainer(Utilities.ToJson(answer));

        internal static IEnumerable<string> GrantedPermissions()
        {
            var granted = new List<string> { "public_profile" };
            if (currentToken != null) granted.AddRange(currentToken.Permissions.Where(p => !granted.Contains(p)));
            return granted;
        }

        internal static ResultContainer Error(string message) => Reply(new Dictionary<string, object> { [Constants.ErrorKey] = message });

        public static class Canvas
        {
            // For tests only: the payment dialog takes every purchase as paid.
            public static bool TestMakePurchasesSucceed;

            public static void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax,
                string requestId, string pricepointId, string testCurrency, FacebookDelegate<IPayResult> callback)
            {
                Debug.Log("Facebook stand-in: Canvas.Pay " + product + " x" + quantity);
                var answer = new Dictionary<string, object>();
                if (!TestMakePurchasesSucceed)
                {
                    answer["error_code"] = 1;
                    answer["error_message"] = "payment for '" + product + "' failed: no payment was made";
                }
                else
                {
                    answer["payment_id"] = NewId();
                    answer["quantity"] = quantity;
                    answer["status"] = "completed";
                    answer["product"] = product;
                    if (!string.IsNullOrEmpty(requestId)) answer["request_id"] = requestId;
                }
                var container = Reply(answer);
                SdkCallbacks.Later(() => callback?.Invoke(new Result(container)));
            }
        }

        // Put on an object by the platform's start-up: it makes the platform's implementation and
        // hands it to FB, then removes itself.
        public abstract class CompiledFacebookLoader : MonoBehaviour
        {
            protected abstract FacebookGameObject FBGameObject { get; }

            void Start()
            {
                implementation = FBGameObject.Facebook;
                Destroy(this);
            }
        }
    }
}
