// Re-indents JSON text for people to read (debug dumps); the values and their order stay as they are.
using System.Text;

/// <summary>
/// Re-indents JSON by walking its characters once and tracking depth and whether it is inside a
/// string. Whitespace outside strings is dropped and new lines are inserted after openers and
/// commas and before closers. For example, {"a":[1,2]} becomes "a": [ on its own line under the
/// brace, with 1 and 2 each on their own line one level deeper.
/// </summary>
public static class JsonHelper
{
	public static string FormatJsonString(this string json, string indent = "\t")
	{
		if (string.IsNullOrEmpty(json))
			return json;
		var sb = new StringBuilder();
		int depth = 0;
		bool inString = false;
		for (int i = 0; i < json.Length; i++)
		{
			char c = json[i];
			if (inString)
			{
				sb.Append(c);
				// Inside a string the text is copied as it is. An escaped character is copied
				// along with its backslash, so \" does not end the string.
				if (c == '\\' && i + 1 < json.Length)
					sb.Append(json[++i]);
				else if (c == '"')
					inString = false;
				continue;
			}
			switch (c)
			{
				case '"':
					inString = true;
					sb.Append(c);
					break;
				case '{':
				case '[':
					sb.Append(c);
					int next = i + 1;
					while (next < json.Length && char.IsWhiteSpace(json[next]))
						next++;
					// An empty container stays on one line, and "[ ]" comes out as "[]" without a
					// change of depth.
					if (next < json.Length && (json[next] == '}' || json[next] == ']'))
					{
						sb.Append(json[next]);
						i = next;
						break;
					}
					depth++;
					NewLine(sb, indent, depth);
					break;
				case '}':
				case ']':
					// The depth drops before the line break so that the closer lines up with its
					// opener.
					depth--;
					NewLine(sb, indent, depth);
					sb.Append(c);
					break;
				case ',':
					sb.Append(c);
					NewLine(sb, indent, depth);
					break;
				case ':':
					sb.Append(": ");
					break;
				default:
					// Whitespace outside strings is dropped, so any existing layout is replaced
					// and not added to.
					if (!char.IsWhiteSpace(c))
						sb.Append(c);
					break;
			}
		}
		return sb.ToString();
	}

	static void NewLine(StringBuilder sb, string indent, int depth)
	{
		sb.Append('\n');
		for (int i = 0; i < depth; i++)
			sb.Append(indent);
	}
}
