// Stand-in for SimpleJSON (its old API: JSONClass, Childs): one node tree, parsed by System.Text.Json, declared
// both in SimpleJSON and in the VK SDK's copy UnityVKPluginNS.SimpleJSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace SimpleJSONCore
{
    public enum JSONKind { Null, Bool, Number, String, Object, Array, Missing }

    // N is the namespace's JSONNode, C its JSONClass (object), A its JSONArray.
    public abstract class Node<N, C, A> where N : Node<N, C, A>, new() where C : N, new() where A : N, new()
    {
        internal JSONKind kind = JSONKind.Null;
        internal string text = "";
        internal Dictionary<string, N> fields;
        internal List<N> items;
        N owner;              // a missing key's node: the object it was asked of, and the key
        string ownerKey;

        internal static N Make(JSONKind kind, string text = "")
        {
            N n = kind == JSONKind.Object ? new C() : kind == JSONKind.Array ? new A() : new N();
            n.kind = kind;
            n.text = text;
            if (kind == JSONKind.Object) n.fields = new Dictionary<string, N>();
            if (kind == JSONKind.Array) n.items = new List<N>();
            return n;
        }
        protected void MakeContainer(JSONKind containerKind)
        {
            kind = containerKind;
            if (containerKind == JSONKind.Object) fields = new Dictionary<string, N>();
            else items = new List<N>();
        }

        // A key or index that is not there reads as a node equal to null; writing into it creates the object
        // or array in its owner.
        N Missing(string key) => new N { kind = JSONKind.Missing, owner = (N)this, ownerKey = key };
        N Materialize(JSONKind containerKind)
        {
            N made = Make(containerKind);
            if (owner != null) { if (ownerKey != null) owner[ownerKey] = made; else owner.Add(made); }
            return made;
        }

        public N this[string key]
        {
            get => fields != null && key != null && fields.TryGetValue(key, out N n) ? n : Missing(key);
            set
            {
                if (kind == JSONKind.Missing) { Materialize(JSONKind.Object)[key] = value; return; }
                if (fields != null) fields[key] = value ?? Make(JSONKind.Null);
                else if (items != null) items.Add(value ?? Make(JSONKind.Null));
            }
        }

        public N this[int index]
        {
            get
            {
                if (items != null) return index >= 0 && index < items.Count ? items[index] : Missing(null);
                if (fields != null && index >= 0 && index < fields.Count) return fields.Values.ElementAt(index);
                return Missing(null);
            }
            set
            {
                if (items == null) return;
                if (index >= 0 && index < items.Count) items[index] = value ?? Make(JSONKind.Null); else items.Add(value ?? Make(JSONKind.Null));
            }
        }

        public void Add(N item) => Add(null, item);
        public void Add(string key, N item)
        {
            if (kind == JSONKind.Missing) { Materialize(key == null ? JSONKind.Array : JSONKind.Object).Add(key, item); return; }
            item = item ?? Make(JSONKind.Null);
            // On an object, a null key is stored under a fresh Guid. SimpleJSON does the same for
            // an empty key, which here is stored as the key "".
            if (items != null) items.Add(item);
            else if (fields != null) fields[key ?? Guid.NewGuid().ToString()] = item;
        }

        public string Value
        {
            get => kind == JSONKind.Null ? "null" : kind == JSONKind.Object || kind == JSONKind.Array || kind == JSONKind.Missing ? "" : text;
            set
            {
                if (kind == JSONKind.Object || kind == JSONKind.Array) return;
                if (kind == JSONKind.Missing) { owner?.Add(ownerKey, Make(JSONKind.String, value)); return; }
                kind = JSONKind.String;
                text = value ?? "";
            }
        }

        /// <summary>
        /// SimpleJSON reads AsInt with int.TryParse, so "2.5" gives 0 there, while here it is
        /// parsed as a double and cut to 2.
        /// </summary>
        public int AsInt => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : 0;
        public bool AsBool
        {
            get
            {
                if (bool.TryParse(Value, out bool b)) return b;
                // SimpleJSON counts any non-empty text that is not a boolean as true, so "0" is
                // true there but false here.
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d != 0;
            }
        }
        public C AsObject => this as C;
        public A AsArray => this as A;
        public int Count => items?.Count ?? fields?.Count ?? 0;
        public bool HasKey(string key) => fields != null && key != null && fields.ContainsKey(key);
        public IEnumerable<N> Childs => items ?? (IEnumerable<N>)fields?.Values ?? Enumerable.Empty<N>();

        protected IEnumerator<KeyValuePair<string, N>> FieldPairs() => (fields ?? new Dictionary<string, N>()).GetEnumerator();
        protected IEnumerator<N> ItemList() => (items ?? new List<N>()).GetEnumerator();

        protected static bool Same(N a, object b)
        {
            if (b is null) return a is null || a.kind == JSONKind.Missing;
            if (a is null) return b is N n && n.kind == JSONKind.Missing;
            return ReferenceEquals(a, b);
        }

        public static N Parse(string json)
        {
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            try
            {
                // Empty text gives null in SimpleJSON, while here it fails to parse and throws.
                using (JsonDocument doc = JsonDocument.Parse(json ?? "", options)) return From(doc.RootElement);
            }
            catch (JsonException e) { throw new Exception("JSON Parse: " + e.Message, e); }
        }

        static N From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    N o = Make(JSONKind.Object);
                    foreach (JsonProperty p in e.EnumerateObject()) o.fields[p.Name] = From(p.Value);
                    return o;
                case JsonValueKind.Array:
                    N a = Make(JSONKind.Array);
                    foreach (JsonElement x in e.EnumerateArray()) a.items.Add(From(x));
                    return a;
                case JsonValueKind.String: return Make(JSONKind.String, e.GetString());
                case JsonValueKind.Number: return Make(JSONKind.Number, e.GetRawText());
                case JsonValueKind.True: return Make(JSONKind.Bool, "true");
                case JsonValueKind.False: return Make(JSONKind.Bool, "false");
                default: return Make(JSONKind.Null);
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        void Write(StringBuilder sb)
        {
            switch (kind)
            {
                case JSONKind.Object:
                    sb.Append('{');
                    bool first = true;
                    foreach (var p in fields)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        JsonText.Quote(sb, p.Key);
                        sb.Append(':');
                        p.Value.Write(sb);
                    }
                    sb.Append('}');
                    break;
                case JSONKind.Array:
                    sb.Append('[');
                    for (int i = 0; i < items.Count; i++) { if (i > 0) sb.Append(','); items[i].Write(sb); }
                    sb.Append(']');
                    break;
                case JSONKind.String: JsonText.Quote(sb, text); break;
                case JSONKind.Number:
                // Old SimpleJSON writes every value quoted as a string, numbers and booleans too,
                // while here they are written bare.
                case JSONKind.Bool: sb.Append(text); break;
                default: sb.Append("null"); break;
            }
        }
    }
}

namespace SimpleJSON
{
    public class JSONNode : SimpleJSONCore.Node<JSONNode, JSONClass, JSONArray>
    {
        /// <summary>
        /// SimpleJSON wraps a null string as data whose Value is null, while here it becomes a null
        /// node whose Value is the text "null".
        /// </summary>
        public static implicit operator JSONNode(string s) => Make(s == null ? SimpleJSONCore.JSONKind.Null : SimpleJSONCore.JSONKind.String, s ?? "");
        public static implicit operator string(JSONNode d) => d == null ? null : d.Value;
        public static bool operator ==(JSONNode a, object b) => Same(a, b);
        public static bool operator !=(JSONNode a, object b) => !Same(a, b);
        public override bool Equals(object obj) => Same(this, obj);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
    }

    public class JSONClass : JSONNode
    {
        public JSONClass() { MakeContainer(SimpleJSONCore.JSONKind.Object); }
        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => FieldPairs();
    }

    public class JSONArray : JSONNode
    {
        public JSONArray() { MakeContainer(SimpleJSONCore.JSONKind.Array); }
        public IEnumerator<JSONNode> GetEnumerator() => ItemList();
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => JSONNode.Parse(aJSON);
    }
}

namespace UnityVKPluginNS.SimpleJSON
{
    public class JSONNode : SimpleJSONCore.Node<JSONNode, JSONClass, JSONArray>
    {
        public static implicit operator JSONNode(string s) => Make(s == null ? SimpleJSONCore.JSONKind.Null : SimpleJSONCore.JSONKind.String, s ?? "");
        public static implicit operator string(JSONNode d) => d == null ? null : d.Value;
        public static bool operator ==(JSONNode a, object b) => Same(a, b);
        public static bool operator !=(JSONNode a, object b) => !Same(a, b);
        public override bool Equals(object obj) => Same(this, obj);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
    }

    public class JSONClass : JSONNode
    {
        public JSONClass() { MakeContainer(SimpleJSONCore.JSONKind.Object); }
        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => FieldPairs();
    }

    public class JSONArray : JSONNode
    {
        public JSONArray() { MakeContainer(SimpleJSONCore.JSONKind.Array); }
        public IEnumerator<JSONNode> GetEnumerator() => ItemList();
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => JSONNode.Parse(aJSON);
    }
}
