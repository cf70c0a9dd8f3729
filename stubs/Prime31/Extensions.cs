// Stand-in for Prime31's helper extensions: null-safe fire() on Action delegates and
// string.dictionaryFromJson() (JSON objects as Dictionary<string, object>, arrays as List<object>,
// integers as long, other numbers as double).
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Prime31
{
    public static class ActionExtensions
    {
        public static void fire(this Action action) { if (action != null) action(); }
        public static void fire<T>(this Action<T> action, T arg) { if (action != null) action(arg); }
        public static void fire<T, U>(this Action<T, U> action, T first, U second) { if (action != null) action(first, second); }
    }

    public static class StringExtensions
    {
        // Null when the text is no JSON object.
        public static Dictionary<string, object> dictionaryFromJson(this string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                using (var doc = JsonDocument.Parse(json)) return Value(doc.RootElement) as Dictionary<string, object>;
            }
            catch (JsonException) { return null; }
        }

        static object Value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = Value(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in e.EnumerateArray()) list.Add(Value(item));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
