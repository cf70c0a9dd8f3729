// A name pattern with '*' (any run of characters) and '?' (one character), matched against the whole name.
using System;
using System.Text.RegularExpressions;

public class Wildcard
{
	readonly Regex mRegex;

	public Wildcard(string pattern)
	{
		mRegex = new Regex("^" + Regex.Escape(pattern ?? string.Empty).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.Singleline);
	}

	public bool Match(string text)
	{
		return text != null && mRegex.IsMatch(text);
	}

	// A predicate for LINQ filters.
	public static Func<string, bool> IsMatch(string pattern)
	{
		return new Wildcard(pattern).Match;
	}
}
