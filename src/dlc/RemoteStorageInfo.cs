/*
 * Supplies bundle configs for one version and OS. LoadLocalConfig reads a packaged JSON resource
 * through the base class. GetConfig asks the backend for the asset list and reports the outcome
 * through callbacks. The requirements property marks this source as needing network access.
 */
namespace dlc
{
	using ALNOMEX;

	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Provide configurations to access bundle. Remote storage generally.
	/// </summary>
    public class RemoteStorageInfo : BaseStorageInfo, IRemoteStorageInfo

    {
		protected const string ConfigAssetPath = "ABManagement/Resources/BundleConfig.json";

		public readonly string version;

		public readonly string os;

		public RemoteStorageInfo(string version, string os)
		{
			this.version = version;
			this.os = os;
		}

		/// <summary>
		/// Load the bundle info from BundleConfig.json which is archived in Resources file. 
		/// </summary>
		/// <returns>bundle configation {@link BundleConfig}.</returns>
		public BundleConfig LoadLocalConfig()
		{
			return BaseStorageInfo.LoadLocalConfig(ConfigAssetPath);
		}

		public RemoteStorageRequirements requirements
		{
			get { return RemoteStorageRequirements.Internent; }
		}

		public void GetConfig(Action<BundleConfig> onComplete, Action<string> onFailed)
		{
			var args = new { version = this.version, os = this.os };

			BackEndRequest.Call("systemCommands.assets.find", args,
				(JsonObject result) =>
				{
					Log.Write("RemoteStorageInfo", "GetConfig result={0}", result);

					var entires = new Dictionary<string, BundleConfig.Entry>();

					// Each key in the response is a bundle name, and its value is a dictionary
					// holding a "path" location and a "meta" string of JSON for BundleMeta.
					foreach (string bundle in result.Keys)
					{
						object url = ((IDictionary<string, object>)result[bundle])["path"];
						var metaJsonString = (string)((IDictionary<string, object>)result[bundle])["meta"];

						var meta = JsonObject.ToObject<BundleMeta>(metaJsonString);
                        // Bundles whose meta string does not parse are logged and skipped, so the
                        // config passed to onComplete may hold fewer entries than the response.
                        if (meta != null)
                        {
                            var uri = url.ToString();
                            entires.Add(bundle, new BundleConfig.Entry() { uri = uri, meta = meta });
                        }
						else
						{
							Log.Error(string.Format("Config error: Invalid 'meta' field for bundle '{0}'", bundle));
						}
					}

					onComplete.Fire(new BundleConfig(entires));
				},
				(BackEndResult error) =>
				{
					Log.Write("RemoteStorageInfo", "GetConfig error={0}", error);

					// Only the fatal error's message text reaches the caller.
					onFailed.Fire(error.fatalError.Message);
				});
		}
    }
}
