// The server's answer to one command: {"id":7,"code":0,"status":"OK","message":"","data":{...},"warnings":[{"code":1,"message":"..."}]}.
// A missing status is OK for code 0 (SUCCESS) and ERROR for any other code.
using System.Collections;
using System.Collections.Generic;

namespace ALNOMEX
{
	public class CommandResult
	{
		public class Warning
		{
			public int code;
			public string message;
		}

		readonly JsonObject entry;

		public CommandResult(IDictionary entry)
		{
			// With copy false a string-keyed dictionary is wrapped, not copied, so later changes
			// to it show here. A null entry gives an empty object whose getters all return their
			// defaults.
			this.entry = JsonObject.FromObject(entry, false) ?? new JsonObject();
		}

		public CommandResult(CommandStatus status, CommandCode code, string message)
		{
			entry = new JsonObject();
			entry["code"] = (int)code;
			entry["status"] = status.ToString();
			entry["message"] = message;
		}

		public CommandCode Code { get { return entry.GetInt("code", CommandCode.SUCCESS); } }

		public CommandStatus Status
		{
			// A missing status follows the code: {"code":3} alone reads as ERROR, and {} reads as
			// OK because a missing code is SUCCESS.
			get { return entry.GetEnum("status", Code == CommandCode.SUCCESS ? CommandStatus.OK : CommandStatus.ERROR); }
		}

		public string Message { get { return entry.GetString("message", string.Empty); } }

		public JsonObject data { get { return entry.GetObject("data"); } }

		public IList<Warning> warnings
		{
			get
			{
				// Null when the key is missing. Otherwise a new list is built on each call, so
				// changing it leaves the entry alone, and items that are not objects are skipped.
				JsonArray list = entry.GetArray("warnings");
				if (list == null)
				{
					return null;
				}
				var result = new List<Warning>();
				foreach (object item in list)
				{
					JsonObject warning = JsonObject.FromObject(item, false);
					if (warning != null)
					{
						result.Add(new Warning { code = warning.GetInt("code"), message = warning.GetString("message") });
					}
				}
				return result;
			}
		}

		internal JsonObject Json { get { return entry; } }

		public override string ToString()
		{
			return entry.ToString();
		}
	}
}
