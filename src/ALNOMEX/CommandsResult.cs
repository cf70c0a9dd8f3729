// The results of a batch, in the order the server wrote them: each item is the raw JSON object of one
// command's result (see CommandResult), found by the id of its command.
using System.Collections;
using System.Globalization;

namespace ALNOMEX
{
	public class CommandsResult : IEnumerable
	{
		readonly IList entries;

		public CommandsResult(IList entries)
		{
			this.entries = entries ?? new ArrayList();
		}

		public int Count { get { return entries.Count; } }

		// The raw result at that place, or null past the end.
		public object this[int index]
		{
			get { return index >= 0 && index < entries.Count ? entries[index] : null; }
		}

		public CommandResult GetResultById(long id)
		{
			foreach (object item in entries)
			{
				var entry = item as IDictionary;
				if (entry != null && entry.Contains("id") && entry["id"] != null
					&& System.Convert.ToInt64(entry["id"], CultureInfo.InvariantCulture) == id)
				{
					return new CommandResult(entry);
				}
			}
			return null;
		}

		public IEnumerator GetEnumerator()
		{
			return entries.GetEnumerator();
		}
	}
}
