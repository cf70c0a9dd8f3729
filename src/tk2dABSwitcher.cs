/*
 * Swaps stub tk2d sprites for their real atlases loaded from asset bundles. On Awake it collects
 * the switched-off tk2dSpriteABSwitch components under itself and the roots, then gathers their
 * bundle names. It either asks the dlc manager to check and load those bundles, with each switch
 * as a loading client, or, for a single bundle already in the static preload cache, hands the
 * cached objects straight to the matching switches. Both paths end in FireSwitchComplete, which
 * sets mSwitched, runs the queued Wait callbacks and notifies the optional loading view. The
 * static methods fill and empty that shared cache of BundlePreloadState entries.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using dlc;

public class tk2dABSwitcher : MonoBehaviour {
	[Tooltip("Process switches automatically after create")]
	public bool auto = true;
	[Tooltip("Root game objects to manager switches in")]
	public GameObject[] roots;
	[Tooltip("Use this game object as root")]
	public bool includeSelf = true;

	public tk2dABSwitcherLoading loadEvents;

	private bool mSwitched;

	private event Action onSwitchComplete;

	/// <summary>
	/// A caller that registers after the switch has finished is called at once; earlier callers are
	/// queued and cleared after a single firing.
	/// </summary>
	public void Wait(Action onComplete) {
		if (mSwitched) {
			onComplete.Invoke();
		} else {
			onSwitchComplete += onComplete;
		}
	}

	void Awake() {
		if (Application.isPlaying)
			if (auto)
				Apply();
	}

	void FireSwitchComplete() {
		if (loadEvents != null)
			Timer.Delay(this, 0, () => { loadEvents.OnLoadingComplete(); });
		mSwitched = true;
		onSwitchComplete.Fire();
		onSwitchComplete = null;
	}

	void Apply() {
		if (loadEvents != null)
			loadEvents.gameObject.SetActive(true);
		// A set, so a switch found both under this object and under a root is loaded only once.
		var switchSet = new HashSet<tk2dSpriteABSwitch>();
		if (includeSelf) {
			foreach (var sw in tk2dSpriteABSwitch.FindSwitchedOff(gameObject))
				switchSet.Add(sw);
		}
		foreach (var root in roots) {
			if (root != null) {
				foreach (var sw in tk2dSpriteABSwitch.FindSwitchedOff(root))
					switchSet.Add(sw);
			}
		}
		if (switchSet.Count > 0) {
			// Duplicate bundle names collapse before the platform-specific mapping; three switches
			// that point at two bundles give a two-element array.
			var bundles = new HashSet<string>(switchSet.Select(sw => sw.bundle)).Select(ABManager.ToPlatformSpecificBundleName).ToArray();
			if (bundles.Length > 0) {
				var loadAction = new Action(() => {
					var man = ABManager.dlcManager;
					man.CheckBundles(bundles, (checkResult) => {
						var status = checkResult.GetStatus();

						ALNOMEX.Log.Write("tk2dABSwitcher", string.Format("man.CheckBundles: status={0}", status));

						if (status == dlc.ABManager.BundleCheckResultStatus.OK) {
							foreach (var sw in switchSet) {
								var bundle = ABManager.ToPlatformSpecificBundleName(sw.bundle);
								// Switches whose bundle has platform variants ask for the
								// platform-specific collection name; the others use the collection
								// name as it is.
								var asset = ABManager.HasPlatfomForBundle(sw.bundle)
										? tk2dABSpriteCollectionData.ToCurrentPlatformSpecificName(sw.collection)
										: sw.collection;
								checkResult.AddClient(bundle, asset, sw, typeof(GameObject));
							}
							var process = checkResult.Process();
							if (loadEvents != null) {
								// Reports progress each tick while the process runs; the wait ends
								// once the completion callback below clears process.
								Timer.WaitWhile(this, () => {
									if (process == null)
										return false;
									loadEvents.OnProgress(process.progress);
									return true;
								}, 0f);
							}
							process.Wait((a)=> {
								ALNOMEX.Log.Write("tk2dABSwitcher", string.Format("process.Wait: process.state={0}", process.state));
								process = null;

								FireSwitchComplete();
							});
						} else {
							// A failed bundle check still completes the switch and leaves the
							// stubs in place.
							FireSwitchComplete();
						}
					});
				});

				var specificBundle = ABManager.ToPlatformSpecificBundleName(bundles[0]);

				BundlePreloadState state;
				// The cache shortcut applies only to a single bundle; several bundles, or a bundle
				// with no cache entry, load through the dlc manager.
				if (bundles.Length == 1 && _PreloadedBundles.TryGetValue(specificBundle, out state)) {
					Action<BundlePreloadState> onLoaded = (st) => {
						// A null state means the preload failed, so this falls back to a normal
						// load.
						if (st == null) {
							loadAction();
							return;
						}

						foreach (var sw in switchSet) {
							var asset = ABManager.HasPlatfomForBundle(sw.bundle)
										? tk2dABSpriteCollectionData.ToCurrentPlatformSpecificName(sw.collection)
										: sw.collection;
							foreach (var go in st.objects) {
								// Cached objects are matched to switches by comparing the
								// GameObject name with the expected asset name.
								if (go.name == asset)
									((ILoadingBundleClient)sw).OnLoadingComplete(specificBundle, asset, go);
							}
						}
						FireSwitchComplete();
					};
					// If the preload is still running, onLoaded waits on the state's Loaded event.
					if (state.loaded)
						onLoaded(state);
					else
						state.Loaded += onLoaded;
				} else {
					loadAction();
				}
				return;
			}
		}
		FireSwitchComplete();
	}

	/// <summary>
	/// Loads every asset listed for the bundle in the dlc config into the shared cache. A call for
	/// a bundle already cached only adds the listener. The entry is added before the asynchronous
	/// check, so calls made while the check runs find it.
	/// </summary>
	public static void PreloadBundleObjects(string bundleName, Action<bool> onComplete = null) {
		string bundle = ABManager.ToPlatformSpecificBundleName(bundleName);
		BundlePreloadState state;
		if (_PreloadedBundles.TryGetValue(bundle, out state)) {
			if (onComplete != null)
				state.AddCompleteListener(onComplete);
			return;
		}
		state = new BundlePreloadState();
		if (onComplete != null)
			state.AddCompleteListener(onComplete);
		_PreloadedBundles[bundle] = state;
		var man = ABManager.dlcManager;
		man.CheckBundles(new []{ bundle }, (checkResult) => {
			var status = checkResult.GetStatus();

			ALNOMEX.Log.Write("tk2dABSwitcher", string.Format("PreloadBundleObjects man.CheckBundles: status={0}", status));

			if (status == dlc.ABManager.BundleCheckResultStatus.OK) {
				man.GetConfigCache(config => {
					if (config == null) {
						ALNOMEX.Log.Error("[tk2dABSwitcher] man.GetConfigCache: config is null");
						_PreloadedBundles.Remove(bundle);
						state.Destroy();
						return;
					}
					if (!config.entires.ContainsKey(bundle)) {
						ALNOMEX.Log.Error("[tk2dABSwitcher] man.GetConfigCache: bundle '{0}' not found in config", bundle);
						_PreloadedBundles.Remove(bundle);
						state.Destroy();
						return;
					}
					foreach (var asset in config.entires[bundle].meta.assets) {
						var assetName = Path.GetFileNameWithoutExtension(asset);
						checkResult.AddClient(bundle, assetName, state, typeof (GameObject));
					}
					var process = checkResult.Process();
					process.Wait(a => {
						ALNOMEX.Log.Write("tk2dABSwitcher", string.Format("process.Wait: process.state={0}", process.state));

						// When the process ends, Loaded subscribers get the state, or null if no
						// GameObject arrived; in that case the entry is dropped and the listeners
						// get false.
						state.loaded = true;
						var loaded = state.Loaded;
						state.Loaded = null;
						if (state.objects == null) {
							state.FireComplete(false);
							state = null;
							_PreloadedBundles.Remove(bundle);
						}
						loaded.Fire(state);
						if (state != null)
							state.FireComplete(true);

					});
				});
			} else {
				// On a failed check the entry is removed, waiters get null so Apply falls back to
				// a normal load, and the state is destroyed.
				_PreloadedBundles.Remove(bundle);
				var loaded = state.Loaded;
				state.Loaded = null;
				loaded.Fire(null);
				state.Destroy();
			}
		});
	}

	/// <summary>
	/// Uses the name as given, without the platform-specific mapping applied when entries are
	/// added.
	/// </summary>
	public static void RemoveBundleObject(string bundleName) {
		BundlePreloadState state;
		if (_PreloadedBundles.TryGetValue(bundleName, out state)) {
			_PreloadedBundles.Remove(bundleName);
			state.Destroy();
		}
	}

	/// <summary>
	/// Adds cache entries for the bundles in a check result, keyed by info.name, and skips bundles
	/// already cached; each bundle gets one CacheLoadWrap that counts down its assets.
	/// </summary>
	public static void CacheLoaded(BundleConfig config, dlc.ABManager.IBundleCheckResult result) {
		var infos = result.GetInfos();
		foreach (var info in infos) {
			var assets = config.entires[info.name].meta.assets;
			if (_PreloadedBundles.ContainsKey(info.name))
				continue;
			var state = new BundlePreloadState();
			_PreloadedBundles[info.name] = state;
			var clr = new CacheLoadWrap(state, assets.Length);
			foreach (var asset in assets) {
				var assetName = Path.GetFileNameWithoutExtension(asset);
				result.AddClient(info.name, assetName, clr, typeof(GameObject));
			}
		}
	}

	private static readonly Dictionary<string, BundlePreloadState> _PreloadedBundles = new Dictionary<string, BundlePreloadState>();

	class BundlePreloadState : ILoadingBundleClient {
		public bool loaded;
		public List<GameObject> objects;

		public Action<BundlePreloadState> Loaded;
		private Action<bool> _CompleteListeners;

		private bool _isAlive = true;

		public bool isAlive { get { return _isAlive; } }

		public void AddCompleteListener(Action<bool> listener) {
			// A listener added after objects exist is called with true immediately.
			if (objects != null) {
				listener(true);
				return;
			}
			_CompleteListeners += listener;
		}

		/// <summary>
		/// Destroys any loaded objects, marks the state dead so later deliveries are ignored, and
		/// gives waiting listeners false.
		/// </summary>
		public void Destroy() {
			if (objects != null) {
				foreach (var obj in objects) {
					UnityEngine.Object.Destroy(obj);
				}
			}
			_isAlive = false;
			FireComplete(false);
		}

		public void OnLoadingComplete(string bundleName, string assetName, object assetObj) {
			if (!_isAlive)
				return;
			var go = assetObj as GameObject;
			if (go == null)
				return;
			if (objects == null)
				objects = new List<GameObject>();
			// Loaded atlas objects survive scene loads until Destroy removes them.
			DontDestroyOnLoad(go);
			objects.Add(go);
		}

		public void FireComplete(bool result) {
			if (_CompleteListeners != null) {
				_CompleteListeners(result);
				_CompleteListeners = null;
			}
		}
	}

	/// <summary>
	/// Counts down the deliveries for one bundle; when the last expected asset arrives it marks the
	/// state loaded and fires Loaded and the complete listeners, with null and false if none of the
	/// assets was a GameObject. Deliveries after the count reaches zero are ignored.
	/// </summary>
	class CacheLoadWrap : ILoadingBundleClient {
		private BundlePreloadState _state;
		private int _assetCount;
		public CacheLoadWrap(BundlePreloadState state, int assetCount) {
			_state = state;
			_assetCount = assetCount;
		}

		bool ILoadingBundleClient.isAlive { get { return _state.isAlive; } }

		void ILoadingBundleClient.OnLoadingComplete(string bundleName, string assetName, object assetObj) {
			if (_assetCount <= 0)
				return;
			--_assetCount;
			_state.OnLoadingComplete(bundleName, assetName, assetObj);
			if (_assetCount == 0) {
				_state.loaded = true;
				if (_state.objects == null)
					_PreloadedBundles.Remove(bundleName);
				_state.Loaded.Fire(_state.objects != null ? _state : null);
				_state.FireComplete(_state.objects != null);
			}
		}
	}
}
