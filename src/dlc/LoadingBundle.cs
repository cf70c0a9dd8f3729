// One asset bundle on its way in for the bundle manager: download (or cache), then the assets its clients asked for.
namespace dlc
{
	using System;
	using System.Collections.Generic;

	using ALNOMEX;

	using UnityEngine;

	public class LoadingBundle
	{
		public enum EResult
		{
			None,
			InProgress,
			Completed,
			DownloadError,
			LoadError,
			Terminated
		}

		class Request
		{
			public string assetName;
			public ILoadingBundleClient client;
			public Type type;
			public UnityEngine.Object asset;
		}

		private readonly List<Request> mRequests = new List<Request>();
		private WWW mWWW;
		private AssetBundle mBundle;
		private int mLoadedCount;

		public LoadingBundle(string name)
		{
			this.name = name;
			lastResult = EResult.None;
		}

		public string name { get; private set; }
		public bool background { get; private set; }
		public bool inProgress { get; private set; }
		public bool isCleared { get; private set; }
		public EResult lastResult { get; private set; }

		public float progressWWW
		{
			get
			{
				if (mBundle != null || lastResult == EResult.Completed) return 1;
				return mWWW != null ? mWWW.progress : 0;
			}
		}

		public float progressLoad
		{
			get
			{
				if (lastResult == EResult.Completed) return 1;
				return mRequests.Count > 0 ? (float)mLoadedCount / mRequests.Count : 0;
			}
		}

		public static bool IsError(EResult result)
		{
			return result == EResult.DownloadError || result == EResult.LoadError;
		}

		public void AddBundleRequest(string assetName, ILoadingBundleClient client, Type type)
		{
			mRequests.Add(new Request { assetName = assetName, client = client, type = type ?? typeof(UnityEngine.Object) });
		}

		// A bundle that lost its last client before it started is not loaded at all.
		public void RemoveBundleRequest(ILoadingBundleClient client)
		{
			for (int i = mRequests.Count - 1; i >= 0; i--)
			{
				if (mRequests[i].client == client)
				{
					if (i < mLoadedCount) mLoadedCount--;
					mRequests.RemoveAt(i);
				}
			}
			if (mRequests.Count == 0 && !inProgress && lastResult == EResult.None) isCleared = true;
		}

		// The bundle comes from the engine's cache when this hash is there, otherwise from uri.
		public void StartLoading(bool background, string uri, Hash128 hash)
		{
			this.background = background;
			inProgress = true;
			isCleared = false;
			lastResult = EResult.InProgress;
			mLoadedCount = 0;
			Log.Write("LoadingBundle", "StartLoading {0} from {1}", name, uri);
			mWWW = WWW.LoadFromCacheOrDownload(uri, hash, 0);
		}

		// Called each frame by the manager: first the download, then one requested asset a frame.
		public EResult Update()
		{
			if (!inProgress) return lastResult;
			if (mBundle == null)
			{
				if (!mWWW.isDone) return lastResult;
				if (!string.IsNullOrEmpty(mWWW.error))
				{
					Log.Error("[LoadingBundle] Bundle '{0}' download failed: {1}", name, mWWW.error);
					return Fail(EResult.DownloadError);
				}
				mBundle = mWWW.assetBundle;
				mWWW.Dispose();
				mWWW = null;
				if (mBundle == null)
				{
					Log.Error("[LoadingBundle] Bundle '{0}' is not an asset bundle", name);
					return Fail(EResult.LoadError);
				}
				return lastResult;
			}
			if (mLoadedCount < mRequests.Count)
			{
				var request = mRequests[mLoadedCount++];
				if (request.client.isAlive) request.asset = mBundle.LoadAsset(request.assetName, request.type);
				return lastResult;
			}
			lastResult = EResult.Completed;
			return lastResult;
		}

		// Hands the loaded assets to the clients still alive; an asset the bundle does not hold is skipped.
		public void Finish()
		{
			inProgress = false;
			var requests = mRequests.ToArray();
			Clear();
			foreach (var request in requests)
			{
				if (!request.client.isAlive) continue;
				if (request.asset == null)
				{
					Log.Warning("[LoadingBundle] Bundle '{0}' holds no asset '{1}' of type {2}", name, request.assetName, request.type.Name);
					continue;
				}
				request.client.OnLoadingComplete(name, request.assetName, request.asset);
			}
		}

		// Stops a load that is under way; the result of a finished or failed load stays as it was.
		public void Terminate()
		{
			if (inProgress) lastResult = EResult.Terminated;
			inProgress = false;
			Clear();
		}

		private EResult Fail(EResult result)
		{
			inProgress = false;
			lastResult = result;
			return result;
		}

		// The loaded objects stay with their clients; the bundle itself is let go.
		private void Clear()
		{
			if (mWWW != null)
			{
				mWWW.Dispose();
				mWWW = null;
			}
			if (mBundle != null)
			{
				mBundle.Unload(false);
				mBundle = null;
			}
			mRequests.Clear();
			mLoadedCount = 0;
			isCleared = true;
		}
	}
}
