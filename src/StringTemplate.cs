// Text with named placeholders, "{name}" or "{name:format}", filled from a dictionary or from the fields and properties of an (anonymous) object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

public class StringTemplate
{
	/// <summary>
	/// The name may hold letters, digits, '_' and '.', with an optional ":format" that contains no
	/// braces. "{count:N0}" gives group 1 "count" and group 2 "N0". A dotted name is looked up as
	/// one whole key.
	/// </summary>
	static readonly Regex Placeholder = new Regex(@"\{([A-Za-z0-9_.]+)(?::([^{}]*))?\}");

	readonly string mTemplate;
	readonly MatchCollection mMatches;

	public StringTemplate(string template)
	{
		mTemplate = template ?? string.Empty;
		// The matches are found once, here, and reused by every IsValid and ToString call. The
		// template text never changes afterwards.
		mMatches = Placeholder.Matches(mTemplate);
	}

	public static implicit operator StringTemplate(string template)
	{
		// A null string converts to a null template, not to an empty one.
		return template == null ? null : new StringTemplate(template);
	}

	public int CountTemplates { get { return mMatches.Count; } }

	// True when every placeholder has a value among the parameters.
	public bool IsValid(object parameters)
	{
		// With null parameters, any placeholder fails the lookup, so a template that has
		// placeholders is invalid. A template without placeholders is always valid.
		foreach (Match match in mMatches)
		{
			object value;
			if (!TryGetValue(parameters, match.Groups[1].Value, out value))
				return false;
		}
		return true;
	}

	public override string ToString()
	{
		return mTemplate;
	}

	// Placeholders without a value stay as they are.
	public string ToString(object parameters)
	{
		if (mMatches.Count == 0)
			return mTemplate;
		var sb = new StringBuilder();
		int last = 0;
		foreach (Match match in mMatches)
		{
			// The text between matches is copied, and each placeholder is replaced in between. "Hi
			// {name}!" with name "Ann" appends "Hi ", then "Ann", and the tail "!" is appended
			// after the loop.
			sb.Append(mTemplate, last, match.Index - last);
			object value;
			if (TryGetValue(parameters, match.Groups[1].Value, out value))
				sb.Append(Format(value, match.Groups[2].Success ? match.Groups[2].Value : null));
			else
				sb.Append(match.Value);
			last = match.Index + match.Length;
		}
		sb.Append(mTemplate, last, mTemplate.Length - last);
		return sb.ToString();
	}

	public string ToString(IDictionary<string, object> parameters)
	{
		// The cast makes this call the object overload instead of calling itself.
		return ToString((object)parameters);
	}

	static string Format(object value, string format)
	{
		if (value == null)
			return string.Empty;
		var formattable = value as IFormattable;
		// Unlike StringConverter, this formats in the current culture. A key that is present but
		// holds null turns its placeholder into empty text.
		return formattable != null ? formattable.ToString(format, CultureInfo.CurrentCulture) : value.ToString();
	}

	static bool TryGetValue(object parameters, string name, out object value)
	{
		value = null;
		if (parameters == null)
			return false;
		// The lookup order is: generic dictionary, then non-generic dictionary, then QuickObject,
		// then public instance property, then public field. The first kind that the parameters are
		// decides alone, and reflection matches names with case.
		var dict = parameters as IDictionary<string, object>;
		if (dict != null)
			return dict.TryGetValue(name, out value);
		var plain = parameters as IDictionary;
		if (plain != null)
		{
			if (!plain.Contains(name))
				return false;
			value = plain[name];
			return true;
		}
		var quick = parameters as IQuickObject;
		if (quick != null)
			return quick.TryGetValue(name, out value);
		Type type = parameters.GetType();
		var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
		// Indexers are skipped because reading them with no index arguments would throw.
		if (property != null && property.GetIndexParameters().Length == 0)
		{
			value = property.GetValue(parameters, null);
			return true;
		}
		var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
		if (field != null)
		{
			value = field.GetValue(parameters);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Being private, this interface can be implemented only by types nested in StringTemplate.
	/// </summary>
	interface IQuickObject
	{
		bool TryGetValue(string name, out object value);
	}

	// Two positional parameters, filling "{0}" and "{1}".
	public class QuickObject<T1, T2> : IQuickObject
	{
		readonly T1 mParam1;
		readonly T2 mParam2;

		public QuickObject(T1 param1, T2 param2)
		{
			mParam1 = param1;
			mParam2 = param2;
		}

		bool IQuickObject.TryGetValue(string name, out object value)
		{
			// No reflection is used. QuickObject<int, string>(3, "a") fills "{0}" with 3 and "{1}"
			// with "a". Any other name is not found, so its placeholder stays as text.
			value = name == "0" ? (object)mParam1 : name == "1" ? (object)mParam2 : null;
			return name == "0" || name == "1";
		}
	}
}
