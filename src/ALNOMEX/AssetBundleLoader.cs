// The game's asset loader by name: assets of the content bundles that RefreshAssets brought in, then those shipped with the build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

using dlc;

namespace ALNOMEX
{
	public static class AssetBundleLoader
	{
		const float CONFIG_TIMEOUT_SECONDS = 20f;

		// Found by the asset's path in its bundle and by its file name without folder and extension.
		static readonly Dictionary<string, UnityEngine.Object> sAssets = new Dictionary<string, UnityEngine.Object>(StringComparer.OrdinalIgnoreCase);
		static int sContentVersion;

		public static T LoadAsset<T>(string name) where T : UnityEngine.Object
		{
			T asset = TryLoadAsset<T>(name);
			if (asset == null)
			{
				Log.Warning("[AssetBundleLoader] Asset '{0}' of type {1} not found", name, typeof(T).Name);
			}
			return asset;
		}

		public static TextAsset LoadTextAsset(string name)
		{
			return LoadAsset<TextAsset>(name);
		}

		// Null, without a warning, when nothing holds the name.
		public static T TryLoadAsset<T>(string name) where T : UnityEngine.Object
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			UnityEngine.Object asset;
			if (sAssets.TryGetValue(name, out asset) && asset != null && asset is T)
			{
				return (T)asset;
			}
			return Resources.Load(name, typeof(T)) as T;
		}

		public static bool ContainsAsset(string name)
		{
			return TryLoadAsset<UnityEngine.Object>(name) != null;
		}

		// The newest content version among the bundles brought in, or defValue if that is higher.
		public static int GetContentVersion(int defValue)
		{
			return Math.Max(sContentVersion, defValue);
		}

		// Brings in the bundles of the bundle config whose version is above contentVersion, from the engine's cache or
		// the server, and keeps their assets. Progress goes from (1, 0) to (n, n) for n bundles. Without a config (no
		// server, no network) only the assets shipped with the build are used.
		public static IEnumerator RefreshAssets(Action<string> log, Action<double, double> onProgress, int contentVersion)
		{
			onProgress.Fire(1, 0);
			var man = ABManager.dlcManager;
			BundleConfig config = null;
			bool received = false;
			man.GetConfigCache(c =>
			{
				config = c;
				received = true;
			});
			float deadline = Time.realtimeSinceStartup + CONFIG_TIMEOUT_SECONDS;
			while (!received && Time.realtimeSinceStartup < deadline)
			{
				yield return null;
			}
			if (config == null)
			{
				log.Fire("[AssetBundleLoader] RefreshAssets: no bundle config, content version " + contentVersion);
				onProgress.Fire(1, 1);
				yield break;
			}

			var entries = config.entires.Where(e => e.Value.meta.version > contentVersion).ToDictionary(e => e.Key, e => e.Value);
			if (entries.Count == 0)
			{
				log.Fire("[AssetBundleLoader] RefreshAssets: content version " + contentVersion + " is up to date");
				onProgress.Fire(1, 1);
				yield break;
			}

			ABManager.IBundleCheckResult check = null;
			man.CheckBundles(entries.Keys.ToArray(), r => check = r);
			while (check == null)
			{
				yield return null;
			}
			var status = check.GetStatus();
			if (status != ABManager.BundleCheckResultStatus.CanProcess)
			{
				log.Fire("[AssetBundleLoader] RefreshAssets: bundles cannot be loaded now: " + status);
				check.Dispose();
				onProgress.Fire(1, 1);
				yield break;
			}

			var client = new Client();
			foreach (var entry in entries)
			{
				foreach (var asset in entry.Value.meta.assets ?? new string[0])
				{
					check.AddClient(entry.Key, asset, client);
				}
			}
			log.Fire("[AssetBundleLoader] RefreshAssets: loading " + string.Join(", ", entries.Keys.ToArray()));
			var process = check.Process();
			bool done = false;
			process.Wait(p => done = true);
			while (!done)
			{
				onProgress.Fire(entries.Count, process.progress);
				yield return null;
			}

			if (process.state == ABManager.BundleLoadProcessStates.Finalized)
			{
				sContentVersion = Math.Max(sContentVersion, entries.Values.Max(e => e.meta.version));
				log.Fire("[AssetBundleLoader] RefreshAssets: content version " + sContentVersion + ", " + client.count + " assets");
			}
			else
			{
				log.Fire("[AssetBundleLoader] RefreshAssets: loading failed, content version stays " + GetContentVersion(contentVersion));
			}
			onProgress.Fire(entries.Count, entries.Count);
		}

		class Client : ILoadingBundleClient
		{
			public int count;

			public bool isAlive { get { return true; } }

			public void OnLoadingComplete(string bundleName, string assetName, object asset)
			{
				var obj = asset as UnityEngine.Object;
				if (obj == null)
				{
					return;
				}
				UnityEngine.Object.DontDestroyOnLoad(obj);
				sAssets[assetName] = obj;
				sAssets[Path.GetFileNameWithoutExtension(assetName)] = obj;
				count++;
			}
		}
	}
}
