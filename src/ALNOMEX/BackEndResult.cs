// The server's reply to a batch: {"result":[<command result>...]} or, when the whole batch failed,
// {"error":{"code":101,"status":"ERROR","message":"..."}}. Errors found by the client itself take the same shape.
using System.Collections;

namespace ALNOMEX
{
	public class BackEndResult
	{
		readonly JsonObject reply;

		public readonly CommandResult fatalError;
		public readonly CommandsResult result;

		public BackEndResult(IDictionary reply)
		{
			this.reply = JsonObject.FromObject(reply, false) ?? new JsonObject();
			var error = this.reply["error"] as IDictionary;
			if (error != null)
			{
				fatalError = new CommandResult(error);
			}
			var list = this.reply["result"] as IList;
			if (list != null)
			{
				result = new CommandsResult(list);
			}
		}

		public BackEndResult(CommandStatus status, CommandCode code, string message)
		{
			fatalError = new CommandResult(status, code, message);
			reply = new JsonObject();
			reply["error"] = fatalError.Json;
		}

		public static explicit operator JsonObject(BackEndResult result)
		{
			return result == null ? null : result.reply;
		}

		public override string ToString()
		{
			return reply.ToString();
		}
	}
}
