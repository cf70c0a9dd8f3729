// Hands out the ids of new backend commands, rising across the whole run.
namespace ALNOMEX
{
	public interface ISequentalIdGenerator
	{
		long GetNextId();
	}
}
