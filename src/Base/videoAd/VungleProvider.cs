/*
 * Connects the video ad manager to the Vungle SDK for a single placement. Initialize starts the
 * SDK, subscribes to its events and requests the first ad. ShowAd stores the callback and plays
 * the ad if the placement is ready. When the SDK reports that an ad has finished, the next ad is
 * requested and the stored callback receives whether the view was completed.
 */
namespace Base.videoAd {
    using System;
    using ALNOMEX;

    public class VungleProvider : VideoAdProvider
    {
        private const string APP_ID = "YOUR_VUNGLE_APP_ID";
        private const string PLACEMENT_ID = "YOUR_VUNGLE_PLACEMENT_ID";
        /// <summary>
        /// Holds the callback from the latest ShowAd; AdFinished invokes it.
        /// </summary>
        private Action<bool> _onComplete;

        /// <summary>
        /// Always true, so AddProvider always initialises and keeps this provider.
        /// </summary>
        public override bool isAvailable { get { return true; } }

        public override bool IsAdAvailable()
        {
            // The SDK is queried twice, once for the trace and once for the result.
            Trace("video avail:" + Vungle.isAdvertAvailable(PLACEMENT_ID));
            return Vungle.isAdvertAvailable(PLACEMENT_ID);
        }

        public override string providerId
        {
            get { return VideoAdManager.VUNGLE_ID; }
        }

        public override void Initialize()
        {
            base.Initialize();
            Vungle.init(APP_ID);
            Vungle.adPlayableEvent += OnAdStatusChanged;
            DownloadNewAd();
            Vungle.onAdFinishedEvent += AdFinished;
            Trace("initialize");
        }

        /// <summary>
        /// If no ad is ready, playAd is not called and the callback is not invoked here.
        /// </summary>
        public override void ShowAd(Action<bool> onComplete)
        {
            _onComplete = onComplete;
            if (IsAdAvailable()) {
                Vungle.playAd(PLACEMENT_ID);
                Trace("video is starting to play.");
            }
        }

        private void AdFinished(string placementId, AdFinishedEventArgs obj)
        {
            Trace("finished: timeWatched=" + obj.TimeWatched + " completed=" + obj.IsCompletedView);
            Trace("placementId=" + placementId);
            // The next ad starts loading before the caller is told the outcome.
            DownloadNewAd();
            _onComplete.Fire(obj.IsCompletedView);
        }

        private void DownloadNewAd()
        {
            Trace("try download");
            Vungle.loadAd(PLACEMENT_ID);
        }

        /// <summary>
        /// Availability changes are only traced; IsAdAvailable asks the SDK directly each time.
        /// </summary>
        private void OnAdStatusChanged(string placementId, bool avail)
        {
            Trace("status=" + avail);
        }
    }
}
