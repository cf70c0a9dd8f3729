// Stand-in for the Facebook SDK for Unity: the SDK's internals that the game's desktop login subclasses
// and calls (made public here): delegates, callback ids, the SDK's component on its hidden object,
// JSON helpers and the answer keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST }

    public enum OGActionType { }

    public static class Constants
    {
        public const string ErrorKey = "error";
        public const string CallbackIdKey = "callback_id";
    }

    public static class Utilities
    {
        public delegate void Callback<T>(T obj);

        static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ToJson(IDictionary<string, object> dictionary) => JsonSerializer.Serialize(dictionary, plain);

        // JSON text to the shapes the game reads: Dictionary<string, object>, List<object>, string,
        // long or double, bool, null. Text that is not JSON gives null.
        internal static object FromJson(string json)
        {
            try
            {
                using (var doc = JsonDocument.Parse(json)) return Convert(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }

    // Holds the game's delegates under the ids that travel with a request and come back in its answer.
    public class CallbackManager
    {
        readonly Dictionary<string, Action<Result>> callbacks = new Dictionary<string, Action<Result>>();
        int nextId;

        public string AddFacebookDelegate<T>(FacebookDelegate<T> callback) where T : IResult
        {
            if (callback == null) return null;
            string id = (++nextId).ToString();
            callbacks[id] = r => callback((T)(IResult)r);
            return id;
        }

        internal void OnFacebookResponse(ResultContainer answer)
        {
            string id = answer.CallbackId;
            if (id != null && callbacks.Remove(id, out var callback)) callback(new Result(answer));
        }
    }

    public interface IFacebookCallbackHandler { }

    // The SDK's component on its hidden object: native answers arrive there for the implementation.
    public class FacebookGameObject : MonoBehaviour, IFacebookCallbackHandler
    {
        public Editor.EditorFacebook Facebook { get; set; }
    }

    public static class ComponentFactory
    {
        public enum IfNotExist { AddNew }

        static GameObject sdkObject;

        // The SDK's one hidden object that lives across scenes; its component of that type, added when missing.
        public static T GetComponent<T>(IfNotExist ifNotExist = IfNotExist.AddNew) where T : MonoBehaviour
        {
            if (sdkObject == null)
            {
                sdkObject = new GameObject("FacebookSDK");
                UnityEngine.Object.DontDestroyOnLoad(sdkObject);
            }
            T component = sdkObject.GetComponent<T>();
            if (component == null) component = sdkObject.AddComponent<T>();
            return component;
        }
    }
}
