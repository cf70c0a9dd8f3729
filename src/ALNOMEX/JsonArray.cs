// The game's JSON array: a list of JSON-model values (objects are kept as their dictionaries) that writes itself as JSON text.
using System.Collections;
using System.Collections.Generic;

namespace ALNOMEX
{
	public class JsonArray : List<object>
	{
		public JsonArray()
		{
		}

		public JsonArray(IEnumerable items)
		{
			foreach (var item in items)
			{
				var json = item as JsonObject;
				Add(json != null ? json.InternalData : item);
			}
		}

		public override string ToString()
		{
			return JsonObject.Serialize(this, false);
		}
	}
}
