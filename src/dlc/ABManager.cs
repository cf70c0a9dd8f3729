/*
 * Downloads and caches Unity asset bundles described by a bundle config, which is fetched remotely
 * through ConfigCache with the locally loaded config as fallback. Callers resolve asset, category
 * or tag names to bundle names. CheckBundles then builds a BundleCheckResult whose per-bundle
 * status says whether each bundle is cached, stale, missing or unknown. Process turns that result
 * into a BundleLoadProcess, which starts one shared LoadingBundle per name. The manager keeps the
 * list of LoadingBundles and pumps them from the update dispatcher only while the list is
 * non-empty. Initialize, or the lazy dlcManager getter, must run first because the static helpers
 * read instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;
using MiniJSON;


namespace dlc
{
    public class ABManager
    {
        /// <summary>
        /// Multiplier on the summed bundle file sizes that CalculateCache sets as Unity's cache
        /// disk limit.
        /// </summary>
        const int BUNDLE_SIZE_COEF = 8;
        const int EXPIRE_CONFIG_SECONDS = 86400;

        /// <summary>
        /// Config loaded from the app's own storage at Initialize; used wherever the remote config
        /// is not available.
        /// </summary>
        private BundleConfig mLocalConfig;
        /// <summary>
        /// Fetches the remote config, throttles refetches and raises Changed when a new one
        /// arrives.
        /// </summary>
        private ConfigCache mConfigCache;
        private IRemoteStorageInfo mStorage;
        private IOnUpdateEventDispatcher mOnUpdateDispatcher;

        /// <summary>
        /// One LoadingBundle per bundle name being loaded; pumped by OnUpdate and pruned as each
        /// finishes, fails or is cleared.
        /// </summary>
        private List<LoadingBundle> mLoadingBundles;

        /// <summary>
        /// Set once by Initialize; a second Initialize throws.
        /// </summary>
        public static ABManager instance { get; private set; }

        // The API of the manager's callers: the manager made on first use, with the bundle config of the game server.
        private BundleConfig mKnownConfig;

        /// <summary>
        /// Creates the manager on first read with the default dispatcher and storage and no config
        /// cache storage, so no config is restored from disk.
        /// </summary>
        public static ABManager dlcManager
        {
            get
            {
                if (instance == null)
                {
                    Initialize(new OnUpdateEventDispatcher(), new RemoteStorageInfo(GameInfo.AppContentVersionDefault.ToString(), GameInfo.PlatformOSName));
                    // Subscribed after Initialize has already started the first fetch; until a
                    // fetch succeeds mKnownConfig stays null and HasPlatfomForBundle falls back to
                    // the local config.
                    instance.mConfigCache.Changed += config => instance.mKnownConfig = config;
                }
                return instance;
            }
        }

        // Once a bundle config is there, downloads the bundles that are neither cached nor unknown, with no client.
        public static void PendPreloadBundles(string[] bundleNames)
        {
            // Forces the manager into existence, since WaitForConfig reads instance directly.
            var man = dlcManager;
            WaitForConfig(config => man.CheckBundles(bundleNames, result =>
            {
                foreach (var info in result.GetInfos())
                {
                    // GetInfos returns a new list, so RemoveBundle can change the result inside
                    // this loop without disturbing the iteration; bundles unknown to the config or
                    // already cached at the configured version are dropped.
                    if (info.status == BundleCheckStatus.Undefined || info.status == BundleCheckStatus.UpToDate) result.RemoveBundle(info.name);
                }
                // What is left may still flag NoConfig or CanNotLoad (offline with an
                // internet-requiring storage); then the clients are released and nothing is
                // preloaded.
                if (result.GetStatus() != BundleCheckResultStatus.CanProcess)
                {
                    result.Dispose();
                    return;
                }
                // Each remaining bundle loads in the background; no one waits on the process that
                // Process returns.
                foreach (var info in result.GetInfos()) info.background = true;
                result.Process();
            }));
        }

        // Once a bundle config is there, loads these assets from the bundles that hold them and hands them to client.
        public static void PendPreloadAssets(string[] assetNames, ILoadingBundleClient client)
        {
            var man = dlcManager;
            WaitForConfig(config => man.LoadAssets(assetNames, client));
        }

        // "ufo" gives "ufo@2x" when the config has a bundle per sprite platform; a name with a platform stays as it is.
        public static string ToPlatformSpecificBundleName(string bundleName)
        {
            if (bundleName.IndexOf(tk2dABSpriteCollectionData.PlatformSeparator) >= 0 || !HasPlatfomForBundle(bundleName)) return bundleName;
            return tk2dABSpriteCollectionData.ToCurrentPlatformSpecificName(bundleName);
        }

        /// <summary>
        /// Looks for a current-platform variant of the name in the last remote config, or in the
        /// local config before one arrives: any platform suffix is stripped and the current one
        /// appended, so a plain name and one carrying another platform test the same key.
        /// </summary>
        public static bool HasPlatfomForBundle(string bundleName)
        {
            var man = dlcManager;
            var config = man.mKnownConfig ?? man.mLocalConfig;
            var name = tk2dABSpriteCollectionData.ToCurrentPlatformSpecificName(tk2dABSpriteCollectionData.ToPlatformIndependentName(bundleName));
            return config != null && config.entires.ContainsKey(name);
        }

        private ABManager(IOnUpdateEventDispatcher onUpdateDispatcher, BundleConfig localConfig, IRemoteStorageInfo storage, IBundleConfigCacheStorage configCacheStorage)
        {

            mLocalConfig = localConfig;
            mConfigCache = new ConfigCache(this, configCacheStorage);
            mStorage = storage;
            mLoadingBundles = new List<LoadingBundle>();
            mOnUpdateDispatcher = onUpdateDispatcher;
        }

        /// <summary>
        /// Throws if already initialized. Creates the instance, then asks the config cache for a
        /// config; when one comes back, remote or restored from cache storage, CalculateCache sizes
        /// Unity's bundle cache from it. A null result leaves the cache settings untouched.
        /// </summary>
        public static void Initialize(IOnUpdateEventDispatcher onUpdateDispatcher, IRemoteStorageInfo storage, IBundleConfigCacheStorage configCacheStorage = null)
        {
            if (instance != null) throw new InvalidOperationException("Already initialized");
            var localConfig = storage.LoadLocalConfig();
            instance = new ABManager(onUpdateDispatcher, localConfig, storage, configCacheStorage);
            instance.mConfigCache.GetConfig(config =>
            {
                if (config != null) CalculateCache(config);
            }, null);
        }

        /// <summary>
        /// Calls onComplete once with a non-null config. If none is available now it subscribes to
        /// Changed, unsubscribes on the first change and retries the whole lookup, so onComplete
        /// runs after the next successful remote fetch. Requires instance to be set.
        /// </summary>
        public static void WaitForConfig(Action<BundleConfig> onComplete)
        {
            instance.mConfigCache.GetConfig((config) =>
            {
                if (config != null) onComplete(config);
                else
                {
                    Action<BundleConfig> onChanged = null;
                    onChanged = (alnomex) =>
                    {
                        instance.mConfigCache.Changed -= onChanged;
                        // The changed value itself is ignored; the retry reads the config again
                        // through GetConfig.
                        WaitForConfig(onComplete);
                    };
                    instance.mConfigCache.Changed += onChanged;
                }
            }, null);
        }

        public IRemoteStorageInfo storage { get { return mStorage; } }

        /// <summary>
        /// Returns the keys of every config entry whose asset list contains at least one requested
        /// asset, using the remote config or else the local one; a bundle holding two requested
        /// assets appears once. Null goes to onComplete when no config exists at all.
        /// </summary>
        public void GetAssetBundleNames(string[] assetNames, Action<string[]> onComplete)
        {
            var inputAssets = new HashSet<string>(assetNames);
            Func<string, bool> amoungInputAssets = (a) => inputAssets.Contains(a);
            mConfigCache.GetConfig(config =>
            {
                config = config ?? mLocalConfig;
                if (config == null)
                {
                    onComplete(null);
                    return;
                }
                var names = config.entires.Where(e => e.Value.meta.assets.Any(amoungInputAssets)).Select(e => e.Key).ToArray();
                onComplete.Fire(names);
            }, null);
        }

        /// <summary>
        /// Same lookup as GetAssetBundleNames, matching entries whose meta category equals category
        /// exactly.
        /// </summary>
        public void GetCategoryBundleNames(string category, Action<string[]> onComplete)
        {
            mConfigCache.GetConfig(config =>
            {
                config = config ?? mLocalConfig;
                if (config == null)
                {
                    onComplete(null);
                    return;
                }
                var names = config.entires.Where(e => e.Value.meta.category == category).Select(e => e.Key).ToArray();
                onComplete.Fire(names);
            }, null);
        }

        /// <summary>
        /// Matches entries whose meta tag list contains tag.
        /// </summary>
        public void GetTagBundleNames(string tag, Action<string[]> onComplete)
        {
            mConfigCache.GetConfig(config =>
            {
                config = config ?? mLocalConfig;
                if (config == null)
                {
                    onComplete(null);
                    return;
                }
                var names = config.entires.Where(e => e.Value.meta.tags.Contains(tag)).Select(e => e.Key).ToArray();
                onComplete.Fire(names);
            }, null);
        }

        /// <summary>
        /// Undefined and NoConfig block Process; the other three statuses carry a uri and can be
        /// handed to a LoadingBundle.
        /// </summary>
        public enum BundleCheckStatus
        {
            Undefined = 0,
            NotLoaded = 1,
            NoConfig = 2,
            OutOfDate = 3,
            UpToDate = 4
        }

        /// <summary>
        /// Builds one BundleLoadInfo per requested name, in input order and keeping duplicates.
        /// Without a remote config, a name found in the local config gets NoConfig with its meta, a
        /// name not found gets Undefined, and no local config at all gives NoConfig. With a remote
        /// config, a name it lacks is Undefined; otherwise the status depends on Unity's cache.
        /// </summary>
        private void CheckBundlesInternal(string[] bundleNames, Action<List<BundleLoadInfo>> onComplete)
        {
            mConfigCache.GetConfig(config =>
            {
                var infos = bundleNames.Select(bundleName =>
                {
                    if (config == null)
                    {
                        if (mLocalConfig == null) return new BundleLoadInfo(this) { name = bundleName, status = BundleCheckStatus.NoConfig };
                        BundleConfig.Entry cacheEntry;
                        if (mLocalConfig.entires.TryGetValue(bundleName, out cacheEntry))
                        {
                            return new BundleLoadInfo(this) { name = bundleName, status = BundleCheckStatus.NoConfig, meta = cacheEntry.meta };
                        }
                        return new BundleLoadInfo(this) { name = bundleName, status = BundleCheckStatus.Undefined };
                    }
                    BundleConfig.Entry entry;
                    if (config.entires.TryGetValue(bundleName, out entry))
                    {
                        BundleCheckStatus status;
                        // Example: remote entry at hash B while the cache holds only the local
                        // entry's hash A gives OutOfDate; a cache holding neither gives NotLoaded.
                        if (Caching.IsVersionCached(entry.uri, entry.meta.GetHash128()))
                            status = BundleCheckStatus.UpToDate;
                        else
                        {
                            BundleConfig.Entry cacheEntry;
                            status = mLocalConfig != null && mLocalConfig.entires.TryGetValue(bundleName, out cacheEntry) && Caching.IsVersionCached(cacheEntry.uri, cacheEntry.meta.GetHash128())
                                ? BundleCheckStatus.OutOfDate
                                : BundleCheckStatus.NotLoaded;
                        }
                        return new BundleLoadInfo(this) { name = bundleName, status = status, meta = entry.meta, uri = entry.uri };
                    }
                    return new BundleLoadInfo(this) { name = bundleName, status = BundleCheckStatus.Undefined };
                }).ToList();
                onComplete(infos);
            }, null);
        }

        /// <summary>
        /// Flags combine across bundles; CanProcess (alias OK) is zero, meaning no flag is set. One
        /// Undefined and one NoConfig bundle give HasUndefined | NoConfig, value 0x5.
        /// </summary>
        [Flags]
        public enum BundleCheckResultStatus
        {
            CanProcess = 0x0,
            OK = CanProcess,
            HasUndefined = 0x1,
            CanNotLoad = 0x2,
            NoConfig = 0x4
        }

        /// <summary>
        /// Returned by CheckBundles. Either Process it, which hands its bundles and clients to a
        /// load process, or Dispose it to release the clients added to it.
        /// </summary>
        public interface IBundleCheckResult: IDisposable
        {
            IList<IBundleLoadInfo> GetInfos();
            void AddClient(string bundleName, string assetName, ILoadingBundleClient client, Type type = null);
            void RemoveBundle(string bundleName);
            BundleCheckResultStatus GetStatus();
            IBundleLoadProcess Process();
            void Restart(Action onComplete);
        }

        public interface IBundleLoadInfo
        {
            string name { get; }
            BundleCheckStatus status { get; }
            long size { get; }
            bool background { get; set; }
            void AddClient(string assetName, ILoadingBundleClient client, Type type = null);
        }

        /// <summary>
        /// Owns its infos until Process; after that infos is null and Dispose does nothing.
        /// </summary>
        private class BundleCheckResult : IBundleCheckResult
        {
            private ABManager mMan;

            public BundleCheckResult(ABManager man, List<BundleLoadInfo> infos)
            {
                mMan = man;
                this.infos = infos;
            }

            public List<BundleLoadInfo> infos { get; private set; }

            /// <summary>
            /// Returns a new list, so callers may remove bundles while iterating the result.
            /// </summary>
            IList<IBundleLoadInfo> IBundleCheckResult.GetInfos()
            {
                return infos.Cast<IBundleLoadInfo>().ToList();
            }

            /// <summary>
            /// Throws ArgumentException when no bundle of that name was checked; with duplicate
            /// names the first match gets the client.
            /// </summary>
            void IBundleCheckResult.AddClient(string bundleName, string assetName, ILoadingBundleClient client, Type type)
            {
                var info = infos.Find(i => i.name == bundleName);
                if (info == null) throw new ArgumentException(string.Format("Bundle {0} not found", bundleName));
                info.AddClient(assetName, client, type);
            }

            /// <summary>
            /// Removes only the first info with that name.
            /// </summary>
            public void RemoveBundle(string bundleName)
            {
                for (int i = 0; i < infos.Count; i++)
                {
                    if (infos[i].name == bundleName)
                    {
                        infos.RemoveAt(i);
                        break;
                    }
                }
            }

            /// <summary>
            /// ORs one flag per blocking bundle. NotLoaded counts as CanNotLoad only when the
            /// storage requires internet and the device is offline; OutOfDate and UpToDate never
            /// add a flag, so an OutOfDate bundle does not block processing even offline.
            /// </summary>
            BundleCheckResultStatus IBundleCheckResult.GetStatus()
            {
                var status = BundleCheckResultStatus.CanProcess;
                foreach (var info in infos)
                {
                    if (info.status == BundleCheckStatus.Undefined) status |= BundleCheckResultStatus.HasUndefined;
                    else if (info.status == BundleCheckStatus.NoConfig) status |= BundleCheckResultStatus.NoConfig;
                    else if (info.status == BundleCheckStatus.NotLoaded)
                    {
                        if ((mMan.mStorage.requirements & RemoteStorageRequirements.Internent) == RemoteStorageRequirements.Internent &&
                            Application.internetReachability == NetworkReachability.NotReachable)
                            status |= BundleCheckResultStatus.CanNotLoad;
                    }
                }
                return status;
            }

            /// <summary>
            /// Re-derives the status and throws InvalidOperationException for the first bundle that
            /// caused a flag. Otherwise starts a BundleLoadProcess over the same infos.
            /// </summary>
            IBundleLoadProcess IBundleCheckResult.Process()
            {
                var status = ((IBundleCheckResult)this).GetStatus();
                if (status != BundleCheckResultStatus.CanProcess)
                {
                    foreach (var info in infos)
                    {
                        if (info.status == BundleCheckStatus.Undefined) throw new InvalidOperationException("Cannot process undefined bundle: " + info.name);
                        if (info.status == BundleCheckStatus.NoConfig) throw new InvalidOperationException("Cannot load bundle: " + info.name + " - BundleConfig not loaded");
                        if (info.status == BundleCheckStatus.NotLoaded)
                        {
                            if ((mMan.mStorage.requirements & RemoteStorageRequirements.Internent) == RemoteStorageRequirements.Internent &&
                                Application.internetReachability == NetworkReachability.NotReachable)
                                throw new InvalidOperationException("Cannot load bundle: " + info.name);
                        }
                    }
                }

                var process = new BundleLoadProcess(mMan, infos);
                // Clearing infos moves ownership of the clients to the process, makes Dispose a
                // no-op and tells a pending Restart that this result was already processed.
                infos = null;
                return process;
            }

            /// <summary>
            /// Re-runs the check for the same names. If the result was processed meanwhile, the new
            /// infos are released and onComplete is not called; otherwise the new infos, which hold
            /// no clients, replace the old ones and onComplete runs.
            /// </summary>
            void IBundleCheckResult.Restart(Action onComplete)
            {
                mMan.CheckBundlesInternal(
                    infos.Select(i => i.name).ToArray(),
                    (infos) => {
                        if (this.infos == null)
                        {
                            foreach (var i in infos) i.RemoveAllClients();
                        }
                        else
                        {
                            this.infos = infos;
                            onComplete();
                        }
                    });
            }

            /// <summary>
            /// Withdraws every client request added through this result; after Process it does
            /// nothing.
            /// </summary>
            public void Dispose()
            {
                if (infos != null)
                {
                    foreach (var info in infos) info.RemoveAllClients();
                }
            }
        }

        /// <summary>
        /// Check result for one bundle plus the clients added through it; the clients are tracked
        /// so RemoveAllClients withdraws exactly these requests from the shared LoadingBundle.
        /// </summary>
        private class BundleLoadInfo: IBundleLoadInfo
        {
            private LoadingBundle mLoadingBundle;
            private List<ILoadingBundleClient> mHandlers;
            private ABManager mMan;

            public BundleLoadInfo(ABManager man)
            {
                mMan = man;
            }

            public string name { get; set; }
            public BundleCheckStatus status { get; set; }
            public long size { get { return meta != null ? meta.fileSize : 0; } }
            public BundleMeta meta { get; set; }
            public string uri { get; set; }

            /// <summary>
            /// Fetched lazily from the manager, which shares one LoadingBundle per name, so two
            /// infos for the same bundle feed the same load.
            /// </summary>
            public LoadingBundle loadingBundle
            {
                get
                {
                    if (mLoadingBundle == null)
                        mLoadingBundle = mMan.GetLoadingBundle(name);
                    return mLoadingBundle;
                }
            }

            public bool background { get; set; }

            /// <summary>
            /// Decides how progress weights this bundle.
            /// </summary>
            public bool hasClients { get { return mHandlers != null && mHandlers.Count > 0; } }

            public void AddClient(string assetName, ILoadingBundleClient client, Type type = null)
            {
                if (mHandlers == null) mHandlers = new List<ILoadingBundleClient>();
                mHandlers.Add(client);
                // Reading loadingBundle here may create and register a LoadingBundle, which
                // subscribes the manager to updates.
                loadingBundle.AddBundleRequest(assetName, client, type);
            }

            public void RemoveAllClients()
            {
                if (mHandlers != null)
                {
                    foreach (var h in mHandlers) loadingBundle.RemoveBundleRequest(h);
                    mHandlers = null;
                }
            }
        }

        public enum BundleLoadProcessStates
        {
            Loading,
            /// <summary>
            /// InProgress is an alias of Loading.
            /// </summary>
            InProgress = Loading,
            FatalError,
            Finalized
        }

        public interface IBundleLoadProcess: IDisposable
        {
            BundleLoadProcessStates state { get; }
            float progress { get; }
            void Wait(Action<IBundleLoadProcess> onComplete);
            void Cancel();
            void Restart(Action<IBundleCheckResult> onComplete);
        }

        /// <summary>
        /// Drives the LoadingBundles of a processed check and notifies waiters once none is loading
        /// or one has failed.
        /// </summary>
        private class BundleLoadProcess: IBundleLoadProcess
        {
            ABManager mMan;
            List<BundleLoadInfo> mInfos;
            /// <summary>
            /// Kept apart from mInfos because Dispose clears that list; Restart uses these names.
            /// </summary>
            string[] mInitialBundleNames;

            /// <summary>
            /// Starts loading each bundle not already in progress, so a bundle shared with another
            /// process is not restarted; the background flag, uri and hash come from the check.
            /// </summary>
            public BundleLoadProcess(ABManager man, List<BundleLoadInfo> infos)
            {
                mMan = man;
                mInfos = infos;
                mInitialBundleNames = infos.Select(i => i.name).ToArray();
                foreach (var info in infos)
                {
                    if (!info.loadingBundle.inProgress)
                        info.loadingBundle.StartLoading(info.background, info.uri, info.meta.GetHash128());
                }
            }

            /// <summary>
            /// Walks bundles in list order and returns at the first one that has failed or is still
            /// loading. Example: [loading, failed] gives Loading, while [failed, loading] gives
            /// FatalError. Finalized only when neither case occurs, including for an empty list.
            /// </summary>
            public BundleLoadProcessStates state
            {
                get
                {
                    for (int i = 0; i < mInfos.Count; i++)
                    {
                        if (LoadingBundle.IsError(mInfos[i].loadingBundle.lastResult)) return BundleLoadProcessStates.FatalError;
                        if (mInfos[i].loadingBundle.inProgress) return BundleLoadProcessStates.Loading;
                    }
                    return BundleLoadProcessStates.Finalized;
                }
            }

            /// <summary>
            /// A sum over bundles, not an average: a bundle with clients weighs download 0.7 and
            /// asset loading 0.3, while one without clients counts its download only. Example:
            /// download 1.0 and load 0.5 contribute 0.85.
            /// </summary>
            public float progress
            {
                get
                {
                    if (mInfos == null) return 0;
                    float progress = 0;
                    for (int i = 0; i < mInfos.Count; i++)
                    {
                        var info = mInfos[i];
                        if (info.hasClients) progress += info.loadingBundle.progressWWW * .7f + info.loadingBundle.progressLoad * .3f;
                        else progress += info.loadingBundle.progressWWW;
                    }
                    return progress;
                }
            }

            /// <summary>
            /// Subscribes OnUpdate to the dispatcher only for the first waiter; later waiters join
            /// the same event and all fire together.
            /// </summary>
            public void Wait(Action<IBundleLoadProcess> onComplete)
            {
                if (mComplete == null) mMan.mOnUpdateDispatcher.onUpdate += OnUpdate;
                mComplete += onComplete;
            }

            /// <summary>
            /// Withdraws the client requests before Dispose terminates the loading bundles.
            /// </summary>
            public void Cancel()
            {
                foreach (var info in mInfos)
                {
                    info.RemoveAllClients();
                }
                Dispose();
            }

            /// <summary>
            /// Starts a fresh check of the original names; onComplete receives a new result to
            /// Process.
            /// </summary>
            public void Restart(Action<IBundleCheckResult> onComplete)
            {
                mMan.CheckBundles(mInitialBundleNames, onComplete);
            }

            /// <summary>
            /// Fires pending waiters first, then terminates each LoadingBundle and empties the
            /// list, after which state reports Finalized and progress 0.
            /// </summary>
            public void Dispose()
            {
                FireComplete();
                foreach (var info in mInfos) info.loadingBundle.Terminate();
                mInfos.Clear();
            }

            event Action<IBundleLoadProcess> mComplete;

            /// <summary>
            /// Called each update while someone waits; FatalError or Finalized ends the wait.
            /// </summary>
            private void OnUpdate()
            {
                if (state != BundleLoadProcessStates.Loading)
                {
                    FireComplete();
                }
            }

            /// <summary>
            /// Does nothing when no one waits; otherwise unsubscribes from updates, invokes every
            /// waiter and then clears them.
            /// </summary>
            private void FireComplete()
            {
                if (mComplete != null)
                {
                    mMan.mOnUpdateDispatcher.onUpdate -= OnUpdate;
                    mComplete(this);
                    mComplete = null;
                }
            }
        }

        /// <summary>
        /// The callback receives the per-bundle infos wrapped in a result that is to be Processed
        /// or Disposed.
        /// </summary>
        public void CheckBundles(string[] bundleNames, Action<IBundleCheckResult> onComplete)
        {
            CheckBundlesInternal(bundleNames, (infos) => onComplete(new BundleCheckResult(this, infos)));
        }

        /// <summary>
        /// Maps every bundle name in the config to an array of its asset names; null when neither a
        /// remote nor a local config exists.
        /// </summary>
        public void GetBundleAssetsMap(Action<Dictionary<string, string[]>> onComplete)
        {
            mConfigCache.GetConfig(config =>
            {
                config = config ?? mLocalConfig;
                if (config == null)
                {
                    onComplete(null);
                    return;
                }
                var dict = new Dictionary<string, string[]>(config.entires.Count);
                foreach (var entry in config.entires)
                {
                    dict[entry.Key] = entry.Value.meta.assets.ToArray();
                }
                onComplete(dict);
            }, null);
        }

        /// <summary>
        /// Downloads the one bundle directly with UnityWebRequest on a SceneControl coroutine,
        /// bypassing the shared LoadingBundle list and its clients; Undefined or NoConfig gives
        /// null. The request carries the configured hash so Unity's cache can serve a cached
        /// version, and crc 0 skips the CRC check.
        /// </summary>
        public void LoadBundle(string bundleName, Action<AssetBundle> onComplete)
        {
            CheckBundles(new[] { bundleName }, (result) =>
            {
                // The check keeps one info per requested name, so index 0 is this bundle.
                var bundle = (BundleLoadInfo)result.GetInfos()[0];
                if (bundle.status != BundleCheckStatus.NoConfig && bundle.status != BundleCheckStatus.Undefined)
                {
                    var request = UnityWebRequest.GetAssetBundle(bundle.uri, bundle.meta.GetHash128(), 0);
                    SceneControl.Instance.StartCoroutine(LoadBundleRoutine(request, onComplete));
                }
                else
                {
                    onComplete.Fire(null);
                }
            });
        }

        private IEnumerator LoadBundleRoutine(UnityWebRequest request, Action<AssetBundle> onComplete)
        {
            yield return request.Send();
            onComplete.Fire(((DownloadHandlerAssetBundle)request.downloadHandler).assetBundle);
        }
        
        /// <summary>
        /// Like LoadBundle, but hands back the bundle name, uri, hash text and the download handler
        /// itself; empty strings and a null handler mean the bundle is unknown, has no config, or
        /// no SceneControl is present.
        /// </summary>
        public void GetBundleDownloadHandler(string bundleName, Action<string, string, string, DownloadHandlerAssetBundle> onComplete)
        {
            CheckBundles(new[] { bundleName }, (result) =>
            {
                var bundle = (BundleLoadInfo)result.GetInfos()[0];
                if (bundle.status != BundleCheckStatus.NoConfig && bundle.status != BundleCheckStatus.Undefined)
                {
                    var request = UnityWebRequest.GetAssetBundle(bundle.uri, bundle.meta.GetHash128(), 0);
                    if (SceneControl.Instance != null)
                    {
                        SceneControl.Instance.StartCoroutine(GetBundleHandler(request, bundleName, bundle.uri, bundle.meta.GetHash128().ToString(), onComplete));
                    }
                    else
                    {
                        onComplete.Fire(bundleName, string.Empty, string.Empty, null);
                    }
                }
                else
                {
                    onComplete.Fire(bundleName, string.Empty, string.Empty, null);
                }
            });
        }

        private IEnumerator GetBundleHandler(UnityWebRequest request, string bundleName, string uri, string hash, Action<string, string, string, DownloadHandlerAssetBundle> onComplete)
        {
            yield return request.Send();
            onComplete.Fire(bundleName, uri, hash, (DownloadHandlerAssetBundle)request.downloadHandler);
        }

        /// <summary>
        /// Resolves the bundles holding any of assetNames and requests every asset name from every
        /// such bundle for client. A check with any flag is logged and abandoned. The empty Wait
        /// callback keeps the process subscribed to updates until it finishes or fails.
        /// </summary>
        public void LoadAssets(string[] assetNames, ILoadingBundleClient client, Type type = null)
        {
            GetAssetBundleNames(
                assetNames,
                (bundleNames) =>
                {
                    // Null only when no config exists at all; then nothing is loaded or reported.
                    if (bundleNames == null) return;
                    CheckBundles(bundleNames, (result) =>
                    {
                        var checkStatus = result.GetStatus();
                        if (checkStatus != BundleCheckResultStatus.CanProcess)
                        {
                            Debug.LogError("Cannot load assets, bundle check status: " + checkStatus);
                            result.Dispose();
                            return;
                        }
                        foreach (var info in result.GetInfos())
                        {
                            // Each bundle is asked for all the names, not only those its meta
                            // lists.
                            foreach (var assetName in assetNames)
                            {
                                info.AddClient(assetName, client, type);
                            }
                        }
                        result.Process().Wait((a) => { });
                    });
                });
        }

        /// <summary>
        /// Pumps loading bundles each update, but not before Unity's cache is ready.
        /// </summary>
        void OnUpdate()
        {
            if (!Caching.ready) return;
            CheckAndCollectLoadingBundles();
        }

        /// <summary>
        /// Removes entries in place, advancing the index only for kept ones: cleared bundles are
        /// dropped, completed ones finished, failed ones terminated, and ones cleared by their own
        /// callbacks during Update dropped as well. Unsubscribes from updates once the list is
        /// empty; GetLoadingBundle subscribes again on the next add.
        /// </summary>
        private void CheckAndCollectLoadingBundles()
        {
            int i = 0;
            while (i < mLoadingBundles.Count)
            {
                var req = mLoadingBundles[i];
                if (req.isCleared) // already cleared
                {
                    mLoadingBundles.RemoveAt(i);
                }
                else
                {
                    var result = req.Update();
                    if (result == LoadingBundle.EResult.Completed)
                    {
                        req.Finish();
                        mLoadingBundles.RemoveAt(i);
                    }
                    else if (LoadingBundle.IsError(result))
                    {
                        req.Terminate();
                        mLoadingBundles.RemoveAt(i);
                    }
                    else if (req.isCleared) // cleared itself in callback
                    {
                        mLoadingBundles.RemoveAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }
            }

            if (mLoadingBundles.Count == 0)
            {
                mOnUpdateDispatcher.onUpdate -= OnUpdate;
            }
        }

        /// <summary>
        /// Prunes first, so a finished or cleared bundle of the same name is not reused, then
        /// returns the live LoadingBundle for the name or creates one. Subscribing only when the
        /// list goes from empty to one entry keeps a single OnUpdate subscription.
        /// </summary>
        private LoadingBundle GetLoadingBundle(string bundleName)
        {
            CheckAndCollectLoadingBundles();
            LoadingBundle loadingBundle = mLoadingBundles.Find((i) => i.name == bundleName);
            if (loadingBundle == null)
            {
                loadingBundle = new LoadingBundle(bundleName);
                if (mLoadingBundles.Count == 0)
                {
                    mOnUpdateDispatcher.onUpdate += OnUpdate;
                }
                mLoadingBundles.Add(loadingBundle);
            }
            return loadingBundle;
        }

        /// <summary>
        /// Holds the last remote config and the time before which GetConfig answers without
        /// refetching.
        /// </summary>
        class ConfigCache
        {
            ABManager mMan;
            DateTime mExpireStamp;
            BundleConfig mCachedValue;
            bool mPended;
            IBundleConfigCacheStorage mConfigCacheStorage;

            public ConfigCache(ABManager man, IBundleConfigCacheStorage configCacheStorage)
            {
                mMan = man;
                // MinValue makes the first GetConfig fetch.
                mExpireStamp = DateTime.MinValue;
                mConfigCacheStorage = configCacheStorage;
            }

            public event Action<BundleConfig> Changed;

            event Action<BundleConfig> mComplete;

            /// <summary>
            /// Queues onComplete and answers every queued callback together. Before the expiry
            /// stamp, or when offline, it answers at once from the held value. Otherwise it starts
            /// one remote fetch unless one is running, in which case the callback waits for that
            /// fetch. A success stores and persists the config, keeps it 12 hours and raises
            /// Changed before answering; a failure logs and allows a refetch after 1 minute,
            /// answering with whatever is held.
            /// </summary>
            public void GetConfig(Action<BundleConfig> onComplete, BundleConfig defValue)
            {
                mComplete += onComplete;
                var stamp = DateTime.UtcNow;
                if (stamp < mExpireStamp)
                {
                    Complete(defValue);
                }
                else if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    Complete(defValue);
                }
                else if (!mPended)
                {
                    // Guards against parallel fetches; Complete clears it.
                    mPended = true;
                    mMan.mStorage.GetConfig(
                        (config) =>
                        {
                            mCachedValue = config;
                            SaveCache();
                            mExpireStamp = DateTime.UtcNow + TimeSpan.FromHours(12);
                            if (Changed != null) Changed(mCachedValue);
                            Complete(defValue);
                        },
                        (message) =>
                        {
                            Debug.LogError(message);
                            mExpireStamp = DateTime.UtcNow + TimeSpan.FromMinutes(1);
                            Complete(defValue);
                        });
                }
            }

            /// <summary>
            /// Takes the queued callbacks, restores the config from cache storage if none is held
            /// yet, and answers with it or defConfig; every caller in this class passes null as
            /// defConfig.
            /// </summary>
            private void Complete(BundleConfig defConfig)
            {
                mPended = false;
                var onComplete = mComplete;
                mComplete = null;
                if (mCachedValue == null)
                {
                    mCachedValue = GetConfigFromCached();
                }
                onComplete.Fire(mCachedValue ?? defConfig);
            }

            /// <summary>
            /// Null without a cache storage, which is the case for the manager built by dlcManager.
            /// </summary>
            private BundleConfig GetConfigFromCached()
            {
                if (mConfigCacheStorage != null)
                {
                    return mConfigCacheStorage.Restore();
                }
                return null;
            }

            private void SaveCache()
            {
                if (mConfigCacheStorage != null)
                {
                    mConfigCacheStorage.Store(mCachedValue);
                }
            }
        }

        /// <summary>
        /// Sets Unity's cache limit to eight times the summed file sizes of all configured bundles:
        /// bundles of 10 MB and 30 MB give a 320 MB limit, and an empty config gives 0. Each
        /// configured version is then marked used so its expiry counts from now, and the expiration
        /// delay is set.
        /// </summary>
        static void CalculateCache(BundleConfig config)
        {
            var coef = BUNDLE_SIZE_COEF;
            long size = config.entires.Count > 0 ? config.entires.Values.Sum(e => e.meta.fileSize) : 0;
            size *= coef;
            Caching.maximumAvailableDiskSpace = size;
            foreach (var entry in config.entires.Values)
            {
                Caching.MarkAsUsed(entry.uri, entry.meta.GetHash128());
            }
            Caching.expirationDelay = 2592000;
        }

        /// <summary>
        /// Passes the cached config through with no local-config fallback, unlike the name lookups,
        /// so the callback can receive null.
        /// </summary>
        public void GetConfigCache(Action<BundleConfig> onComplete)
        {
            mConfigCache.GetConfig(onComplete, null);
        }
    }
}
