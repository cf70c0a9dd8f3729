// The game's JSON object: a string-keyed view over parsed JSON (Dictionary, List, string, long, double, bool, null) with typed getters, conversion from and to objects, and JSON text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace ALNOMEX
{
	public class JsonObject : IEnumerable<KeyValuePair<string, object>>
	{
		/// <summary>
		/// Used for every number and date conversion, so JSON text does not depend on the machine's
		/// culture: 1.5 is written and read as 1.5, never 1,5.
		/// </summary>
		static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
		static readonly string[] ServerDateFormats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd" };

		/// <summary>
		/// Store unwraps a JsonObject to its dictionary before keeping it, so nested objects live
		/// here as plain dictionaries; other values are kept as given, without conversion.
		/// </summary>
		readonly IDictionary<string, object> mData;

		public JsonObject()
		{
			mData = new Dictionary<string, object>();
		}

		// Wraps the dictionary itself: changes made through either are seen by both.
		public JsonObject(IDictionary<string, object> data)
		{
			mData = data ?? new Dictionary<string, object>();
		}

		public IDictionary<string, object> InternalData { get { return mData; } }

		// Keys may be given as any object; its text is the key. A missing key reads as null.
		public object this[object key]
		{
			get
			{
				object value;
				// So 5 and "5" name the same entry; a null key throws NullReferenceException at
				// this ToString, unlike Contains, which returns false.
				return mData.TryGetValue(key.ToString(), out value) ? value : null;
			}
			set { mData[key.ToString()] = Store(value); }
		}

		public ICollection<string> Keys { get { return mData.Keys; } }

		public int Count { get { return mData.Count; } }

		public void Add(string key, object value)
		{
			// Unlike the indexer, which overwrites, this goes to IDictionary.Add, which on a
			// Dictionary throws ArgumentException for a key already present.
			mData.Add(key, Store(value));
		}

		public bool Contains(object key)
		{
			return key != null && mData.ContainsKey(key.ToString());
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return mData.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return mData.GetEnumerator();
		}

		public string GetString(string key, string defaultValue = null)
		{
			object value = this[key];
			if (value == null)
				return defaultValue;
			var text = value as string;
			if (text != null)
				return text;
			if (value is bool)
				return (bool)value ? "true" : "false";
			// Other values become text: 1.5 gives "1.5" in invariant form, and a nested dictionary
			// or list gives its compact JSON.
			var formattable = value as IFormattable;
			if (formattable != null)
				return formattable.ToString(null, Invariant);
			return Serialize(value, false);
		}

		// true, false, "true"/"false" (any case) or a number (not 0 is true).
		public bool GetBoolean(string key, bool defaultValue = false)
		{
			object value = this[key];
			if (value is bool)
				return (bool)value;
			var text = value as string;
			bool parsed;
			if (text != null && bool.TryParse(text.Trim(), out parsed))
				return parsed;
			double number;
			// Strings that are not true or false fall through to TryGetNumber, so "1" reads true
			// and "0" false; "yes", null or a list gives the default.
			return TryGetNumber(value, out number) ? number != 0 : defaultValue;
		}

		public int GetInt(string key, int defaultValue = 0)
		{
			double number;
			// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4; a numeric string
			// such as " 7 " gives 7.
			return TryGetNumber(this[key], out number) ? (int)Math.Round(number) : defaultValue;
		}

		public float GetFloat(string key, float defaultValue = 0f)
		{
			double number;
			// Narrowed from double, so very large or very precise numbers lose digits.
			return TryGetNumber(this[key], out number) ? (float)number : defaultValue;
		}

		// Enum values are read from their names (any case) or their numbers.
		public T GetEnum<T>(string key, T defaultValue) where T : struct
		{
			object value = this[key];
			if (value == null)
				return defaultValue;
			double number;
			// Strings are kept off this path, so "2" goes to the name parse; a number is truncated
			// by the long cast, so 2.9 gives the value 2.
			if (!(value is string) && TryGetNumber(value, out number))
				return (T)Enum.ToObject(typeof(T), (long)number);
			return StringUtils.ParseEnumOrDefault(value.ToString(), defaultValue);
		}

		public JsonObject GetObject(string key, JsonObject defaultValue = null)
		{
			object value = this[key];
			var json = value as JsonObject;
			if (json != null)
				return json;
			// A string-keyed dictionary is wrapped, so edits through the result change it in
			// place.
			var dict = value as IDictionary<string, object>;
			if (dict != null)
				return new JsonObject(dict);
			if (value is IDictionary)
			{
				var copy = (IDictionary<string, object>)ToModel(value);
				// Any other dictionary is deep-copied into the model and the copy is written back
				// under the key, so this read and later ones share one dictionary instead of each
				// getting its own copy.
				mData[key] = copy;
				return new JsonObject(copy);
			}
			return defaultValue;
		}

		// A list that is not yet a JsonArray is replaced by one, so changes made through the result stay in this object.
		public JsonArray GetArray(string key, JsonArray defaultValue = null)
		{
			object value = this[key];
			var array = value as JsonArray;
			if (array != null)
				return array;
			// Strings, dictionaries and JsonObjects are enumerable too, so they are excluded;
			// anything else enumerable becomes a JsonArray.
			if (value is IEnumerable && !(value is string) && !(value is IDictionary) && !(value is JsonObject))
			{
				array = new JsonArray((IEnumerable)value);
				mData[key] = array;
				return array;
			}
			return defaultValue;
		}

		// A date string without a zone is taken as UTC; a number is seconds since 1970-01-01 UTC.
		public DateTime GetUtcServerDate(string key, DateTime defaultValue)
		{
			object value = this[key];
			var text = value as string;
			DateTime date;
			if (text != null)
			{
				text = text.Trim();
				// The fixed formats are tried before the general parse; with AdjustToUniversal the
				// result's Kind is Utc.
				if (DateTime.TryParseExact(text, ServerDateFormats, Invariant, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date))
					return date;
				if (DateTime.TryParse(text, Invariant, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date))
					return date;
				return defaultValue;
			}
			double seconds;
			if (TryGetNumber(value, out seconds))
				return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
			return defaultValue;
		}

		public override string ToString()
		{
			return Serialize(mData, false);
		}

		public string ToString(bool pretty)
		{
			return Serialize(mData, pretty);
		}

		// JSON text is parsed; a dictionary, a JsonObject or any other object (an anonymous one, a class with public
		// fields) becomes a JsonObject. With copy false a string-keyed dictionary or a JsonObject is wrapped, not copied.
		public static JsonObject FromObject(object source, bool copy = true)
		{
			if (source == null)
				return null;
			var text = source as string;
			if (text != null)
			{
				object parsed = Parse(text);
				var parsedDict = parsed as IDictionary<string, object>;
				// Text holding an array or a scalar throws. The text "null" returns null, and
				// empty text throws from ParseValue as an unexpected end.
				if (parsedDict == null && parsed != null)
					throw new FormatException("JSON text is not an object.");
				return parsedDict == null ? null : new JsonObject(parsedDict);
			}
			var json = source as JsonObject;
			if (json != null)
				return copy ? new JsonObject((IDictionary<string, object>)ToModel(json.mData)) : json;
			var dict = source as IDictionary<string, object>;
			if (dict != null && !copy)
				return new JsonObject(dict);
			// Non-generic dictionaries, and string-keyed ones when copying, end up here. A list,
			// enum or number yields no dictionary and throws.
			var model = ToModel(source) as IDictionary<string, object>;
			if (model == null)
				throw new ArgumentException("Cannot make a JSON object of " + source.GetType().Name + ".");
			return new JsonObject(model);
		}

		// Fills a new T (public fields and properties, names matched without regard to case) from JSON text; null when the text is empty, "null" or not valid JSON.
		public static T ToObject<T>(string text)
		{
			if (string.IsNullOrEmpty(text))
				return default(T);
			try
			{
				// Any failure in parsing or converting is logged and swallowed. "null" gives
				// default(T), which for a value type is its zero value rather than null.
				return (T)ToType(Parse(text), typeof(T));
			}
			catch (Exception e)
			{
				Log.Warning("JsonObject.ToObject<" + typeof(T).Name + ">: " + e.Message);
				return default(T);
			}
		}

		static object Store(object value)
		{
			var json = value as JsonObject;
			// Shares rather than copies: the stored dictionary is the same one the given
			// JsonObject still edits.
			return json != null ? json.mData : value;
		}

		static bool TryGetNumber(object value, out double number)
		{
			number = 0;
			// Bools are not numbers here, so true never reads as 1.
			if (value == null || value is bool)
				return false;
			var text = value as string;
			if (text != null)
				return double.TryParse(text.Trim(), NumberStyles.Float, Invariant, out number);
			if (value is IConvertible && !(value is DateTime))
			{
				try
				{
					number = Convert.ToDouble(value, Invariant);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			return false;
		}

		#region Model: any value to the JSON model, the model to a typed object

		// A deep copy in the JSON model: dictionaries, lists, strings, longs, doubles, bools and nulls.
		internal static object ToModel(object value)
		{
			if (value == null || value is string || value is bool || value is long || value is double)
				return value;
			// Order matters: enums are tested before IConvertible, which they also implement, so
			// they become names, not numbers.
			if (value is Enum)
				return value.ToString();
			// float and decimal become double before the IConvertible step, which would otherwise
			// turn them into whole-number longs.
			if (value is float || value is decimal)
				return Convert.ToDouble(value, Invariant);
			// The remaining convertibles (int, short, byte, uint and the like) become long,
			// matching what Parse produces for integers.
			if (value is IConvertible && !(value is DateTime) && !(value is char))
				return Convert.ToInt64(value, Invariant);
			if (value is char || value is Guid)
				return value.ToString();
			if (value is DateTime)
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", Invariant);
			var json = value as JsonObject;
			// JsonObject is checked before IEnumerable, which it also implements; otherwise it
			// would become a list of key-value pairs.
			if (json != null)
				return ToModel(json.mData);
			var dict = value as IDictionary;
			// A Dictionary<string, object> also implements IDictionary, so it is copied here, with
			// its keys made invariant text.
			if (dict != null)
			{
				var result = new Dictionary<string, object>(dict.Count);
				foreach (DictionaryEntry entry in dict)
					result[Convert.ToString(entry.Key, Invariant)] = ToModel(entry.Value);
				return result;
			}
			var genericDict = value as IDictionary<string, object>;
			if (genericDict != null)
			{
				var result = new Dictionary<string, object>(genericDict.Count);
				foreach (var pair in genericDict)
					result[pair.Key] = ToModel(pair.Value);
				return result;
			}
			// Strings were returned earlier, so they are never split into characters here.
			var list = value as IEnumerable;
			if (list != null)
			{
				var result = new List<object>();
				foreach (var item in list)
					result.Add(ToModel(item));
				return result;
			}
			// Any other object becomes its public instance fields, then its readable non-indexed
			// properties; a property with a field's name overwrites the field's entry.
			var members = new Dictionary<string, object>();
			foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				members[field.Name] = ToModel(field.GetValue(value));
			foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.CanRead && property.GetIndexParameters().Length == 0)
					members[property.Name] = ToModel(property.GetValue(value, null));
			}
			return members;
		}

		static object ToType(object value, Type type)
		{
			if (type == typeof(object))
				return value;
			if (value == null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				return ToType(value, underlying);
			// Values already of the wanted type are returned as they are, except containers.
			// Containers are rebuilt below so their items are converted to the target's item
			// types.
			if (type.IsInstanceOfType(value) && !(value is IEnumerable && !(value is string)))
				return value;
			// Non-string values asked for as string become their JSON text: 5 gives "5", and a
			// dictionary gives its compact JSON.
			if (type == typeof(string))
				return value as string ?? Serialize(value, false);
			if (type.IsEnum)
				return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, Convert.ToInt64(value, Invariant));
			if (type == typeof(DateTime))
				return DateTime.Parse(value.ToString(), Invariant);
			// Covers the numeric types and bool: a parsed long 5 becomes an int 5 for an int
			// field.
			if (typeof(IConvertible).IsAssignableFrom(type))
				return Convert.ChangeType(value, type, Invariant);
			if (type == typeof(JsonObject))
				return FromObject(value, false);
			var dict = value as IDictionary<string, object>;
			// Arrays and generic lists need a list value; any other value fails the (IList) cast.
			if (type.IsArray)
			{
				var items = (IList)value;
				Array array = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(ToType(items[i], type.GetElementType()), i);
				return array;
			}
			if (type.IsGenericType && dict == null && typeof(IList).IsAssignableFrom(type))
			{
				var result = (IList)Activator.CreateInstance(type);
				Type itemType = type.GetGenericArguments()[0];
				foreach (var item in (IList)value)
					result.Add(ToType(item, itemType));
				return result;
			}
			// Everything that remains needs a JSON object; anything else is a FormatException.
			if (dict == null)
				throw new FormatException("Cannot read " + type.Name + " from " + value.GetType().Name + ".");
			if (typeof(IDictionary).IsAssignableFrom(type) && type.IsGenericType)
			{
				var result = (IDictionary)Activator.CreateInstance(type);
				Type itemType = type.GetGenericArguments()[1];
				foreach (var pair in dict)
					result[pair.Key] = ToType(pair.Value, itemType);
				return result;
			}
			// For a class this needs a parameterless constructor. Keys with no public field or
			// writable property are ignored, and a field wins over a property of the same name.
			object target = Activator.CreateInstance(type);
			foreach (var pair in dict)
			{
				var field = type.GetField(pair.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (field != null)
				{
					field.SetValue(target, ToType(pair.Value, field.FieldType));
					continue;
				}
				var property = type.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (property != null && property.CanWrite)
					property.SetValue(target, ToType(pair.Value, property.PropertyType), null);
			}
			return target;
		}

		#endregion

		#region JSON text

		internal static object Parse(string text)
		{
			int pos = 0;
			object value = ParseValue(text, ref pos);
			SkipSpace(text, ref pos);
			// The whole text must be one value; trailing white space is allowed, and any other
			// trailing character throws.
			if (pos != text.Length)
				throw new FormatException("Unexpected '" + text[pos] + "' after JSON value at " + pos + ".");
			return value;
		}

		static void SkipSpace(string text, ref int pos)
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
		}

		static object ParseValue(string text, ref int pos)
		{
			SkipSpace(text, ref pos);
			if (pos >= text.Length)
				throw new FormatException("Unexpected end of JSON.");
			char c = text[pos];
			if (c == '{')
			{
				var result = new Dictionary<string, object>();
				pos++;
				SkipSpace(text, ref pos);
				if (pos < text.Length && text[pos] == '}')
				{
					pos++;
					return result;
				}
				while (true)
				{
					SkipSpace(text, ref pos);
					string key = ParseString(text, ref pos);
					SkipSpace(text, ref pos);
					Expect(text, ref pos, ':');
					result[key] = ParseValue(text, ref pos);
					SkipSpace(text, ref pos);
					if (pos < text.Length && text[pos] == ',')
					{
						pos++;
						continue;
					}
					// A comma must be followed by another pair, so a trailing comma fails in
					// ParseString when it finds no opening quote.
					Expect(text, ref pos, '}');
					return result;
				}
			}
			if (c == '[')
			{
				var result = new List<object>();
				pos++;
				SkipSpace(text, ref pos);
				if (pos < text.Length && text[pos] == ']')
				{
					pos++;
					return result;
				}
				while (true)
				{
					result.Add(ParseValue(text, ref pos));
					SkipSpace(text, ref pos);
					if (pos < text.Length && text[pos] == ',')
					{
						pos++;
						continue;
					}
					Expect(text, ref pos, ']');
					return result;
				}
			}
			if (c == '"')
				return ParseString(text, ref pos);
			if (Word(text, ref pos, "true"))
				return true;
			if (Word(text, ref pos, "false"))
				return false;
			if (Word(text, ref pos, "null"))
				return null;
			int start = pos;
			// Collects any run of number characters and leaves validation to the parses below.
			while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0)
				pos++;
			string number = text.Substring(start, pos - start);
			long integer;
			// Whole numbers become long, so "12" gives 12L. "1.5" and "1e3" give doubles, and so
			// does an integer too large for long.
			if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(number, NumberStyles.AllowLeadingSign, Invariant, out integer))
				return integer;
			double real;
			if (number.Length > 0 && double.TryParse(number, NumberStyles.Float, Invariant, out real))
				return real;
			throw new FormatException("Bad JSON value at " + start + ".");
		}

		static bool Word(string text, ref int pos, string word)
		{
			if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0)
				return false;
			pos += word.Length;
			return true;
		}

		static void Expect(string text, ref int pos, char c)
		{
			if (pos >= text.Length || text[pos] != c)
				throw new FormatException("'" + c + "' expected in JSON at " + pos + ".");
			pos++;
		}

		static string ParseString(string text, ref int pos)
		{
			Expect(text, ref pos, '"');
			var sb = new StringBuilder();
			while (true)
			{
				if (pos >= text.Length)
					throw new FormatException("Unterminated JSON string.");
				char c = text[pos++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (pos >= text.Length)
					throw new FormatException("Unterminated JSON string.");
				char e = text[pos++];
				switch (e)
				{
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						// Exactly four hex digits make one UTF-16 unit; a character outside the
						// Basic Multilingual Plane arrives as two escapes, each appended alone.
						if (pos + 4 > text.Length)
							throw new FormatException("Bad \\u escape in JSON.");
						sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber, Invariant));
						pos += 4;
						break;
					// Any other escaped character stands for itself, which covers \" , \\ and \/.
					default: sb.Append(e); break;
				}
			}
		}

		internal static string Serialize(object value, bool pretty)
		{
			var sb = new StringBuilder();
			Write(sb, value, pretty, 0);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object value, bool pretty, int depth)
		{
			if (value == null)
			{
				sb.Append("null");
				return;
			}
			var text = value as string;
			if (text != null)
			{
				WriteString(sb, text);
				return;
			}
			if (value is bool)
			{
				sb.Append((bool)value ? "true" : "false");
				return;
			}
			// NaN and infinities have no JSON form and are written as null; "R" keeps enough
			// digits to read the same double back.
			if (value is double || value is float || value is decimal)
			{
				double d = Convert.ToDouble(value, Invariant);
				sb.Append(double.IsNaN(d) || double.IsInfinity(d) ? "null" : d.ToString("R", Invariant));
				return;
			}
			// Enum, char and DateTime are IConvertible too, so they must go to ToModel for their
			// text before the integer case below.
			if (value is Enum || value is char || value is Guid || value is DateTime)
			{
				Write(sb, ToModel(value), pretty, depth);
				return;
			}
			if (value is IConvertible)
			{
				// The remaining convertibles are integers written as long: an int 5 gives 5.
				sb.Append(Convert.ToInt64(value, Invariant).ToString(Invariant));
				return;
			}
			var json = value as JsonObject;
			if (json != null)
				value = json.mData;
			var dict = value as IDictionary;
			var genericDict = value as IDictionary<string, object>;
			if (dict != null || genericDict != null)
			{
				var pairs = new List<KeyValuePair<string, object>>();
				// The string-keyed view is preferred when present; otherwise the keys are made
				// invariant text.
				if (genericDict != null)
					pairs.AddRange(genericDict);
				else
					foreach (DictionaryEntry entry in dict)
						pairs.Add(new KeyValuePair<string, object>(Convert.ToString(entry.Key, Invariant), entry.Value));
				sb.Append('{');
				for (int i = 0; i < pairs.Count; i++)
				{
					if (i > 0)
						sb.Append(',');
					NewLine(sb, pretty, depth + 1);
					WriteString(sb, pairs[i].Key);
					sb.Append(pretty ? ": " : ":");
					Write(sb, pairs[i].Value, pretty, depth + 1);
				}
				// An empty object stays {} with no line break even when pretty, and an empty list
				// likewise stays [].
				if (pairs.Count > 0)
					NewLine(sb, pretty, depth);
				sb.Append('}');
				return;
			}
			var list = value as IEnumerable;
			if (list != null)
			{
				sb.Append('[');
				bool first = true;
				foreach (var item in list)
				{
					if (!first)
						sb.Append(',');
					NewLine(sb, pretty, depth + 1);
					Write(sb, item, pretty, depth + 1);
					first = false;
				}
				if (!first)
					NewLine(sb, pretty, depth);
				sb.Append(']');
				return;
			}
			Write(sb, ToModel(value), pretty, depth);
		}

		static void NewLine(StringBuilder sb, bool pretty, int depth)
		{
			// Two spaces per depth: {"a":1} printed pretty is an opening brace, a line with two
			// spaces then "a": 1, and a closing brace on its own line.
			if (pretty)
				sb.Append('\n').Append(' ', depth * 2);
		}

		static void WriteString(StringBuilder sb, string text)
		{
			sb.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4", Invariant));
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		#endregion
	}
}
