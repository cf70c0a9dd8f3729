// Where the bundle manager finds its bundle config: the one shipped with the build and the current one.
namespace dlc
{
	using System;

	public interface IRemoteStorageInfo
	{
		RemoteStorageRequirements requirements { get; }

		BundleConfig LoadLocalConfig();

		void GetConfig(Action<BundleConfig> onComplete, Action<string> onFailed);
	}
}
