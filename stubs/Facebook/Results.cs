// Stand-in for the Facebook SDK for Unity: the results that reach the game's delegates, the result
// container the SDK builds them from, and the access token of the signed-in user.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppRequestResult : IResult { }
    public interface IPayResult : IResult { }

    // The answer as the native side sends it: a JSON object, or the dictionary it is parsed into.
    public class ResultContainer
    {
        internal string RawResult { get; }
        internal IDictionary<string, object> ResultDictionary { get; }

        public ResultContainer(IDictionary<string, object> dictionary)
        {
            ResultDictionary = dictionary ?? new Dictionary<string, object>();
            RawResult = Utilities.ToJson(ResultDictionary);
        }

        public ResultContainer(string result)
        {
            RawResult = result ?? string.Empty;
            ResultDictionary = Utilities.FromJson(RawResult) as IDictionary<string, object> ?? new Dictionary<string, object>();
        }

        internal string CallbackId => ResultDictionary.TryGetValue(Constants.CallbackIdKey, out var id) ? id as string : null;
    }

    internal class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult, IPayResult
    {
        public string Error { get; }
        public string RawResult { get; }
        public IDictionary<string, object> ResultDictionary { get; }

        public Result(ResultContainer container)
        {
            RawResult = container.RawResult;
            ResultDictionary = container.ResultDictionary;
            ResultDictionary.TryGetValue(Constants.ErrorKey, out var error);
            Error = error as string;
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken => FB.currentToken;

        public string TokenString { get; }
        public string UserId { get; }
        internal DateTime ExpirationTime { get; }
        internal List<string> Permissions { get; }
        internal DateTime? LastRefresh { get; }

        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            // A null permission list becomes empty here, and a null or empty token string or user
            // id is taken as given; the SDK's constructor throws on these.
            Permissions = permissions == null ? new List<string>() : permissions.ToList();
            LastRefresh = lastRefresh;
        }

        public string ToJson() => Utilities.ToJson(ToDictionary());

        internal Dictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>
            {
                ["access_token"] = TokenString,
                ["user_id"] = UserId,
                ["expiration_timestamp"] = new DateTimeOffset(ExpirationTime.ToUniversalTime()).ToUnixTimeSeconds(),
                ["permissions"] = Permissions,
            };
            if (LastRefresh.HasValue) dict["last_refresh"] = new DateTimeOffset(LastRefresh.Value.ToUniversalTime()).ToUnixTimeSeconds();
            return dict;
        }

        // Reads a login answer: the token's own fields, with granted_permissions taking the place of
        // the permission list when the answer has one. Null when the answer carries no token.
        internal static AccessToken FromDictionary(IDictionary<string, object> dict)
        {
            if (!(dict.TryGetValue("access_token", out var token) && token is string tokenString) || tokenString.Length == 0) return null;
            dict.TryGetValue("user_id", out var userId);
            object perms = dict.TryGetValue("granted_permissions", out var granted) ? granted : dict.TryGetValue("permissions", out var listed) ? listed : null;
            var permissions = perms is System.Collections.IEnumerable list ? list.Cast<object>().Select(p => p.ToString()).ToList() : new List<string>();
            return new AccessToken(tokenString, userId?.ToString(), FromUnix(dict, "expiration_timestamp") ?? DateTime.UtcNow.AddDays(60),
                permissions, FromUnix(dict, "last_refresh"));
        }

        static DateTime? FromUnix(IDictionary<string, object> dict, string key)
        {
            if (!dict.TryGetValue(key, out var value) || value == null) return null;
            return long.TryParse(value.ToString(), out long seconds) ? DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime : (DateTime?)null;
        }
    }
}
