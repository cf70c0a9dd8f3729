// A receiver of assets that the bundle manager loads from an asset bundle.
namespace dlc
{
	public interface ILoadingBundleClient
	{
		// A client that is no longer alive gets no asset.
		bool isAlive { get; }

		void OnLoadingComplete(string bundleName, string assetName, object asset);
	}
}
