// Keeps the last bundle config received, for runs that cannot fetch it.
namespace dlc
{
	public interface IBundleConfigCacheStorage
	{
		void Store(BundleConfig config);

		BundleConfig Restore();
	}
}
