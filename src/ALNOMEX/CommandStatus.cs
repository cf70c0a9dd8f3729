// Outcome of one backend command, as the server reports it next to the code.
namespace ALNOMEX
{
	public enum CommandStatus
	{
		OK,
		ERROR,
	}
}
