/*
 * Interface for a Google Play services API result, which reports its outcome through a Status
 * object.
 */
namespace Com.Google.Android.Gms.Common.Api
{
	public interface Result
	{
		Status getStatus();
	}
}
