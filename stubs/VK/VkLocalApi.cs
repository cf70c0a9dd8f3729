// Stand-in support for the VK stand-ins (not a vendor API): VK's web API answered locally for the one
// local user (SdkSupport.LocalUser). Its profile, no friend in the game (those to invite are the invitees), wall
// posts and app invites that succeed, group membership and photo albums kept for the run. The answer is VK's reply
// as JSON text: {"response": ...} or {"error": {"error_code": .., "error_msg": ..}}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SdkSupport
{
    public static class VkLocalApi
    {
        static readonly HashSet<string> groups = new HashSet<string>();
        static readonly Dictionary<long, string> albums = new Dictionary<long, string>();
        static long lastId;
        static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Answer(string method, IDictionary<string, string> args)
        {
            args = args ?? new Dictionary<string, string>();
            string Arg(string key) => args.TryGetValue(key, out var v) ? v : null;
            object userId = Id(LocalUser.UserId);
            switch (method)
            {
                case "users.get":
                    string asked = Arg("user_ids") ?? Arg("user_id") ?? LocalUser.UserId;
                    // Any id other than the local user's gives error 113 here, where VK's
                    // users.get answers for every existing user.
                    var unknown = asked.Split(',').Select(s => s.Trim()).FirstOrDefault(s => s.Length > 0 && s != LocalUser.UserId);
                    if (unknown != null) return Error(113, "Invalid user id: " + unknown + " (only the local user is known)");
                    return Reply(new[] { new Dictionary<string, object>
                    {
                        ["id"] = userId, ["first_name"] = LocalUser.FirstName, ["last_name"] = LocalUser.LastName, ["sex"] = 0, ["online"] = 1,
                    } });
                case "friends.get":
                    // Always an empty list, whatever arguments are passed, while VK returns the
                    // user's friends.
                    return Reply(new Dictionary<string, object> { ["count"] = 0, ["items"] = new object[0] });
                case "apps.getFriendsList":
                    // No friend plays; those to invite (type "invite") are the friends the user picks (LocalUser.Invitees).
                    var invitees = Arg("type") == "invite" ? LocalUser.Invitees : new string[0];
                    return Reply(new Dictionary<string, object> { ["count"] = invitees.Length, ["items"] = invitees.Select(id => Arg("extended") == "1"
                        ? (object)new Dictionary<string, object> { ["id"] = Id(id), ["first_name"] = "Friend", ["last_name"] = id } : Id(id)).ToArray() });
                case "wall.post":
                    return Reply(new Dictionary<string, object> { ["post_id"] = ++lastId });
                case "apps.sendRequest":
                    return string.IsNullOrEmpty(Arg("user_id")) ? Error(100, "One of the parameters specified was missing or invalid: user_id") : Reply(++lastId);
                case "groups.isMember":
                    return Reply(groups.Contains(Arg("group_id") ?? string.Empty) ? 1 : 0);
                case "groups.join":
                    if (string.IsNullOrEmpty(Arg("group_id"))) return Error(100, "One of the parameters specified was missing or invalid: group_id");
                    groups.Add(Arg("group_id"));
                    return Reply(1);
                case "photos.getAlbums":
                    return Reply(new Dictionary<string, object>
                    {
                        ["count"] = albums.Count,
                        ["items"] = albums.Select(a => new Dictionary<string, object> { ["id"] = a.Key, ["title"] = a.Value, ["owner_id"] = userId }).ToList(),
                    });
                case "photos.createAlbum":
                    long album = ++lastId;
                    albums[album] = Arg("title") ?? string.Empty;
                    return Reply(new Dictionary<string, object> { ["id"] = album, ["title"] = albums[album], ["owner_id"] = userId });
                case "photos.getUploadServer":
                    if (!long.TryParse(Arg("album_id"), out long target) || !albums.ContainsKey(target)) return Error(114, "Invalid album id");
                    return Reply(new Dictionary<string, object>
                    {
                        ["upload_url"] = "https://upload.vk.com/photos?album_id=" + target + "&user_id=" + LocalUser.UserId, ["album_id"] = target, ["user_id"] = userId,
                    });
                case "photos.save":
                    // Only album_id is checked. The server, photos_list and hash values that VK's
                    // photos.save requires from the upload are never read.
                    if (!long.TryParse(Arg("album_id"), out long saved) || !albums.ContainsKey(saved)) return Error(114, "Invalid album id");
                    return Reply(new[] { new Dictionary<string, object> { ["id"] = ++lastId, ["album_id"] = saved, ["owner_id"] = userId } });
                default:
                    return Error(3, "Unknown method passed: " + method);
            }
        }

        // VK sends numeric ids as numbers.
        static object Id(string id) => long.TryParse(id, out long n) ? (object)n : id;

        static string Reply(object response) => JsonSerializer.Serialize(new Dictionary<string, object> { ["response"] = response }, plain);

        public static string AuthorizationFailed(string reason) => Error(5, "User authorization failed: " + reason);

        static string Error(int code, string message) =>
            JsonSerializer.Serialize(new Dictionary<string, object> { ["error"] = new Dictionary<string, object> { ["error_code"] = code, ["error_msg"] = message } }, plain);

        // The parts of an answer: the response as JSON text, or the error message.
        public static bool Split(string answer, out string response, out string error)
        {
            using (var doc = JsonDocument.Parse(answer))
            {
                var root = doc.RootElement;
                response = root.TryGetProperty("response", out var r) ? r.GetRawText() : null;
                error = root.TryGetProperty("error", out var e) ? e.GetProperty("error_msg").GetString() : null;
            }
            return error == null;
        }
    }
}
