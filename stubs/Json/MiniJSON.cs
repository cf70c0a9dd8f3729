// Stand-in for MiniJSON: Deserialize (read by System.Text.Json) into MiniJSON's types — Dictionary<string, object>,
// List<object>, long, double, bool, string, null — and Serialize of dictionaries, lists and plain values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using SimpleJSONCore;

namespace MiniJSON
{
    public static class Json
    {
        // Text that is not JSON gives null, as MiniJSON does.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
                    return From(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = From(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new List<object>();
                    foreach (JsonElement x in e.EnumerateArray()) l.Add(From(x));
                    return l;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    string raw = e.GetRawText();
                    // MiniJSON picks long or double by the dot alone, so 1e5, or an integer past
                    // long's range, reads there as 0 from a failed long parse. Here it becomes a
                    // double.
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out long n)) return n;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); break;
                case string s: JsonText.Quote(sb, s); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case char c: JsonText.Quote(sb, c.ToString()); break;
                case IDictionary dict:
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry p in dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        JsonText.Quote(sb, p.Key.ToString());
                        sb.Append(':');
                        Write(sb, p.Value);
                    }
                    sb.Append('}');
                    break;
                case IList list:
                    sb.Append('[');
                    for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); Write(sb, list[i]); }
                    sb.Append(']');
                    break;
                case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); break;
                // MiniJSON turns a decimal into a double and writes it with "R", so 1.10m gives
                // 1.1 there but 1.10 here.
                case decimal m: sb.Append(m.ToString(CultureInfo.InvariantCulture)); break;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
                    sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
                default: JsonText.Quote(sb, v.ToString()); break;
            }
        }
    }
}
