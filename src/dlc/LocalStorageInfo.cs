namespace dlc
{
	using ALNOMEX;

	using System;
	using UnityEngine;

	/// <summary>
	/// Compare to RemoteStorageInfo, It supplies location of assetbundle for readonly Application.streamingAssetsPath.
	/// </summary>
    public class LocalStorageInfo : BaseStorageInfo, IRemoteStorageInfo

    {
		protected const string ConfigAssetPath = "ABManagement/Resources/LocalBundleConfig.json";

		public readonly string storagePath;

		public readonly string version;

		public readonly string os;

		/// <summary>
		/// Defaults the storage path to the read-only streaming assets folder; the public
		/// constructor then replaces it with its own path.
		/// </summary>
		private LocalStorageInfo(string version, string os)
		{
			this.storagePath = Application.streamingAssetsPath + "/LocalStorage";
			this.version = version;
			this.os = os;
		}

		public LocalStorageInfo(string path, string version, string os) : this(version, os)
		{
			this.storagePath = path;
		}

		/// <summary>
		/// GetNativeLocalStorage returns configured LocalStorageInfo by using Application.streamingAssetsPath to provide native tools.
		/// </summary>
		public static LocalStorageInfo GetNativeLocalStorage()
		{
			// Version and os are empty here, so this instance is only meant for paths built from
			// the streaming assets folder.
			return new LocalStorageInfo(string.Empty, string.Empty);
		}

		/// <summary>
		/// Load the bundle info from BundleConfig.json which is archived in Resources file. 
		/// </summary>
		/// <returns>bundle configation {@link BundleConfig}.</returns>
		public BundleConfig LoadLocalConfig()
		{
			BundleConfig result = BaseStorageInfo.LoadLocalConfig(ConfigAssetPath);

			if (result == null)
			{
				return null;
			}

			// Entries without a uri are pointed at the storage folder under their key, for example
			// "/LocalStorage/ui" for key "ui".
			foreach (var entry in result.entires)
			{
				if (string.IsNullOrEmpty(entry.Value.uri))
				{
					entry.Value.uri = this.storagePath + "/" + entry.Key;
				}
			}

			return result;
		}

		public RemoteStorageRequirements requirements
		{
			get { return RemoteStorageRequirements.None; }
		}

		public void GetConfig(Action<BundleConfig> onComplete, Action<string> onFailed)
		{
			// Loading is synchronous, so onComplete runs before this returns, and onFailed is
			// never called; a missing config is passed on as null.
			onComplete.Fire(this.LoadLocalConfig());
		}

		public string GetPath(string version, string os)
		{
			// For version "3" and os "ios" this gives "<storagePath>/3/ios".
			return this.storagePath + "/" + string.Format("{0}/{1}", version, os);
		}
	}
}
