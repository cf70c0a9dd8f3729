// A backend result code: the number the server sends, with names for the codes the game reacts to.
// Callers compare it with the named codes and with plain numbers, and switch on it.
using System.Collections.Generic;

namespace ALNOMEX
{
	public struct CommandCode
	{
		public const int SUCCESS = 0;

		// Made by the client itself when a reply is missing or incomplete.
		public const int NET_COMM_ERROR = 1;
		public const int COMMAND_NOT_DEFINED = 2;
		public const int COMMAND_NOT_FOUND = 3;
		public const int COMMAND_DATA_NOT_FOUND = 4;

		// Sent by the server.
		public const int NOT_AUTHORIZED = 101;
		public const int DEVICE_CHANGED = 102;
		public const int SERVER_MAINTENANCE = 103;
		public const int INVALID_DATE = 104;
		public const int CLN_NF = 310;
		public const int CLN_AU = 312;
		public const int CUS_NMCF = 324;
		public const int CUS_NMCP = 325;

		static readonly Dictionary<int, string> names = new Dictionary<int, string>
		{
			{ SUCCESS, "SUCCESS" }, { NET_COMM_ERROR, "NET_COMM_ERROR" }, { COMMAND_NOT_DEFINED, "COMMAND_NOT_DEFINED" },
			{ COMMAND_NOT_FOUND, "COMMAND_NOT_FOUND" }, { COMMAND_DATA_NOT_FOUND, "COMMAND_DATA_NOT_FOUND" },
			{ NOT_AUTHORIZED, "NOT_AUTHORIZED" }, { DEVICE_CHANGED, "DEVICE_CHANGED" }, { SERVER_MAINTENANCE, "SERVER_MAINTENANCE" },
			{ INVALID_DATE, "INVALID_DATE" }, { CLN_NF, "CLN_NF" }, { CLN_AU, "CLN_AU" }, { CUS_NMCF, "CUS_NMCF" }, { CUS_NMCP, "CUS_NMCP" },
		};

		readonly int value;

		public CommandCode(int value)
		{
			this.value = value;
		}

		public static implicit operator CommandCode(int value)
		{
			return new CommandCode(value);
		}

		public static implicit operator int(CommandCode code)
		{
			return code.value;
		}

		// The name of a known code, e.g. "NOT_AUTHORIZED (101)"; other codes as their number.
		public override string ToString()
		{
			string name;
			return names.TryGetValue(value, out name) ? name + " (" + value + ")" : value.ToString();
		}
	}
}
