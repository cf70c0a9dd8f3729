// Marks a class whose log lines carry its own type name (through LogHelperExtenstion).
namespace ALNOMEX
{
	public interface ILogHelper
	{
	}
}
