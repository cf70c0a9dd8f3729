/*
 * Asks the user to download missing asset bundles, shows download progress, and reports connection
 * or loading errors. CheckAndLoadBundles checks the bundles through ABManager and, if any is
 * NotLoaded or NoConfig, builds a LoadClient and enqueues this window with it; when the window
 * closes, the caller gets isContentLoaded. The window reaches the download only through IClient:
 * StartLoad with UpdateProgress as the callback, CancelLoad and Dispose. LoadClient polls its load
 * process every 0.2 seconds and turns the process state into ClientUpdateTypes. The state setter
 * reads mClient, so a client must be present before state is assigned.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using dlc;
using ALNOMEX;

public class GUIWndContentLoad : GUIWindow
{
    /// <summary>
    /// Events a client sends through the callback given to StartLoad; UpdateProgress maps each one
    /// to a panel or to closing the window.
    /// </summary>
    public enum ClientUpdateTypes
    {
        Progress,
        Complete,
        ConnectionError,
        LoadingError
    }

    public interface IClient : IDisposable
    {
        string confirmText { get; }
        string progressText { get; }
        float progress { get; }

        void StartLoad(Action<ClientUpdateTypes> onUpdate);
        void CancelLoad();
    }

    /// <summary>
    /// Holds either a bundle check result (before loading) or a load process (while loading), and
    /// hands over from one to the other inside StartLoad.
    /// </summary>
    class LoadClient : IClient
    {
        /// <summary>
        /// Shared parameters total_mb and loaded_mb, filled into both the confirm and the progress
        /// templates.
        /// </summary>
        Dictionary<string, object> mTemplateParams = new Dictionary<string, object>();
        Action<ClientUpdateTypes> mOnUpdate;
        StringTemplate mConfirmTextTemplate;
        StringTemplate mDefaultConfirmTextTemplate;
        StringTemplate mProgressTextTemplate;

        /// <summary>
        /// The bundle sizes summed and scaled by 0.000001, so a sum of 2,500,000 becomes 2.5 and is
        /// shown as "2.50".
        /// </summary>
        double mTotalMegabytes;

        ABManager.IBundleCheckResult mCheckResult;
        ABManager.IBundleLoadProcess mProcess;

        /// <summary>
        /// Restarting and RestartingCheck mark a pending restart callback; each callback acts only
        /// if the state is unchanged, so a cancel or dispose in between makes it a no-op.
        /// </summary>
        enum States { Idle, Process, Restarting, RestartingCheck, Complete, Disposed }
        States mState;

        public LoadClient(ABManager.IBundleCheckResult result, string confirmTextTemplate, string progressTextTemplate)
        {
            mCheckResult = result;
            UpdateTotalMegabytes();
            mConfirmTextTemplate = !string.IsNullOrEmpty(confirmTextTemplate) ? new StringTemplate(confirmTextTemplate) : null;
            mDefaultConfirmTextTemplate = new StringTemplate(GUIWndContentLoad.defaultConfirmTemplate);
            mProgressTextTemplate = new StringTemplate(progressTextTemplate);
            // Keeps polling every 0.2 s until it returns false, and acts only in Process state.
            // After a FatalError it goes on ticking while Idle, so a later StartLoad that returns
            // to Process is picked up by this same loop. Disposed or completion ends it.
            Timer.WaitWhile(() =>
            {
                if (mState == States.Disposed)
                    return false;

                if (mState == States.Process)
                {
                    switch (mProcess.state)
                    {
                        case ABManager.BundleLoadProcessStates.InProgress:
                            // loaded_mb is total times progress, e.g. 12.0 × 0.25 gives "3.00".
                            mTemplateParams["loaded_mb"] = (mTotalMegabytes * progress).ToString("0.00");
                            mOnUpdate(ClientUpdateTypes.Progress);
                            break;
                        case ABManager.BundleLoadProcessStates.FatalError:
                            mState = States.Idle;
                            // The error kind depends on reachability at the moment of failure:
                            // offline gives ConnectionError, otherwise LoadingError.
                            mOnUpdate(Application.internetReachability == NetworkReachability.NotReachable ? ClientUpdateTypes.ConnectionError : ClientUpdateTypes.LoadingError);
                            break;
                        // Any process state other than InProgress and FatalError counts as
                        // finished.
                        default:
                            mState = States.Complete;
                            mOnUpdate(ClientUpdateTypes.Complete);
                            return false;
                    }
                }
                return true;
            }, 0.2f);
        }

        public string confirmText
        {
            get
            {
                // The caller's template is used only when it was supplied and there is something
                // to download; otherwise the localized default text is used.
                return mConfirmTextTemplate != null && mTotalMegabytes > 0 ? mConfirmTextTemplate.ToString(mTemplateParams) : mDefaultConfirmTextTemplate.ToString(mTemplateParams);
            }
        }

        public string progressText
        {
            get { return mProgressTextTemplate.ToString(mTemplateParams); }
        }

        public float progress
        {
            // Reports 1 once Complete, the process progress while one exists, and 0 before any
            // process.
            get { return mState == States.Complete ? 1 : mProcess != null ? mProcess.progress : 0; }
        }

        /// <summary>
        /// Stores the callback first, so polling and restarts report to the newest one. A call is
        /// ignored while a check restart is pending.
        /// </summary>
        public void StartLoad(Action<ClientUpdateTypes> onUpdate)
        {
            mOnUpdate = onUpdate;
            if (mState == States.RestartingCheck)
                return;

            if (mCheckResult != null) // Check result first
            {
                // If something must be fetched and the device is offline, it fails at once and
                // stays in its current state.
                if (mCheckResult.GetInfos().Any(i => i.status == ABManager.BundleCheckStatus.NotLoaded || i.status == ABManager.BundleCheckStatus.NoConfig) && Application.internetReachability == NetworkReachability.NotReachable)
                {
                    mOnUpdate(ClientUpdateTypes.ConnectionError);
                    return;
                }
                else if (mCheckResult.GetInfos().Any(i => i.status == ABManager.BundleCheckStatus.NoConfig))
                {
                    // NoConfig means the check lacked configuration: re-run the check, recompute
                    // the sizes, and retry StartLoad after a short timer delay.
                    mState = States.RestartingCheck;
                    mCheckResult.Restart(() =>
                    {
                        if (mState == States.RestartingCheck)
                        {
                            UpdateTotalMegabytes();
                            mState = States.Idle;
                            Timer.Delay(0.31415927f, () => StartLoad(onUpdate));
                        }
                    });
                    return;
                }
                else
                {
                    // onPreLoad runs at most once; clearing it stops later retries from calling it
                    // again.
                    if (onPreLoad != null)
                    {
                        onPreLoad(config, mCheckResult);
                        onPreLoad = null;
                    }

                    // Process is set before the next polling tick. The check result is disposed
                    // once Process() has produced the load process.
                    mState = States.Process;
                    mProcess = mCheckResult.Process();
                    mCheckResult.Dispose();
                    mCheckResult = null;
                }
            }
            else
            {
                // With no check result, this is a retry after an error or cancel, so it needs
                // mProcess to be set. The restart yields a fresh check result, and StartLoad is
                // re-entered through the check branch. The captured process makes a callback from
                // an older process do nothing.
                mState = States.Restarting;
                var process = mProcess;
                mProcess.Restart(result =>
                {
                    if (mState == States.Restarting && process == mProcess)
                    {
                        mState = States.Idle;
                        mProcess.Dispose();
                        mProcess = null;
                        mCheckResult = result;
                        StartLoad(mOnUpdate);
                    }
                });
            }
        }

        /// <summary>
        /// Idle makes both the polling loop and any pending restart callback inert.
        /// </summary>
        public void CancelLoad()
        {
            mState = States.Idle;
            if (mProcess != null)
                mProcess.Cancel();
        }

        /// <summary>
        /// Disposed ends the polling loop at its next tick, and the callback is dropped so nothing
        /// reaches a closed window.
        /// </summary>
        public void Dispose()
        {
            mState = States.Disposed;
            mOnUpdate = null;
            if (mProcess != null)
                mProcess.Dispose();
            if (mCheckResult != null)
                mCheckResult.Dispose();
        }

        /// <summary>
        /// Needs a non-null mCheckResult. Also resets loaded_mb to "0.00" for the new total.
        /// </summary>
        void UpdateTotalMegabytes()
        {
            mTotalMegabytes = mCheckResult.GetInfos().Sum(i => i.size) * 0.000001;
            mTemplateParams["total_mb"] = mTotalMegabytes.ToString("0.00");
            mTemplateParams["loaded_mb"] = "0.00";
        }

        /// <summary>
        /// Set by CheckAndLoadBundles after construction; passed to onPreLoad just before loading
        /// starts.
        /// </summary>
        public System.Action<BundleConfig, ABManager.IBundleCheckResult> onPreLoad;
        public BundleConfig config;
    }

    /// <summary>
    /// Fake client with no real download: progress is wall-clock time over SIMULATE_SECONDS.
    /// mCancelCount cycles results: count 0 loads normally; a cancel makes it 1, so the next start
    /// gives ConnectionError (count 2), then LoadingError (count 3), then a normal load again.
    /// </summary>
    class TestClient : IClient
    {
        int mContentSize;
        DateTime mStartStamp;
        Action<ClientUpdateTypes> mOnUpdate;
        bool mComplete;
        int mCancelCount;

        const float SIMULATE_SECONDS = 10f;
        public TestClient(int contentSize)
        {
            mContentSize = contentSize;
        }

        public string confirmText
        {
            get
            {
                return "We recommend to load some content: " + (mContentSize * 0.000001).ToString("0.00") + " MB. Do you want to?";
            }
        }

        public string progressText
        {
            get
            {
                return (mContentSize * progress * 0.000001).ToString("0.00") + " MB" + " of " + (mContentSize * 0.000001).ToString("0.00") + " MB loaded";
            }
        }

        public float progress
        {
            get
            {
                // Elapsed time over 10 s, capped at 1: after 4 s this gives 0.4.
                var simulated = Mathf.Min(1, (float)(DateTime.UtcNow - mStartStamp).TotalSeconds / SIMULATE_SECONDS);
                // Gives 0 before a start or after a cancel or dispose, because mOnUpdate is null
                // then.
                return mComplete ? 1 : mOnUpdate != null ? (float)simulated : 0;
            }
        }

        public void StartLoad(Action<ClientUpdateTypes> onUpdate)
        {
            if (mCancelCount % 3 == 1)
            {
                mCancelCount++;
                onUpdate(ClientUpdateTypes.ConnectionError);
                return;
            }

            if (mCancelCount % 3 == 2)
            {
                mCancelCount++;
                onUpdate(ClientUpdateTypes.LoadingError);
                return;
            }

            mStartStamp = DateTime.UtcNow;
            mOnUpdate = onUpdate;

            // Ends when a cancel or dispose clears mOnUpdate, or when the simulated progress
            // reaches 1.
            Timer.WaitWhile(() =>
            {
                if (mOnUpdate == null)
                    return false;

                if (progress >= 1)
                {
                    mComplete = true;
                    mOnUpdate(ClientUpdateTypes.Complete);
                    return false;
                }

                mOnUpdate(ClientUpdateTypes.Progress);
                return true;
            }, 0.2f);
        }

        public void CancelLoad()
        {
            mOnUpdate = null;
            mCancelCount++;
        }

        public void Dispose()
        {
            mOnUpdate = null;
        }
    }

    public override string layer { get { return "messages"; } }
    /// <summary>
    /// Read by the close callback in CheckAndLoadBundles to tell the caller whether loading
    /// finished.
    /// </summary>
    public bool isContentLoaded { get; private set; }

    [Space(20), Header("CONFIRM")]
    public GameObject confirmState;
    public tk2dTextMesh confirmText;
    public SpriteButton confirmOk;
    public SpriteButton confirmCancel;

    [Space(20), Header("PROGRESS")]
    public GameObject progressState;
    public tk2dTextMesh progressText;
    public tk2dTextMesh progressValueText;
    public GUIProgressBar progressBar;
    public SpriteButton progressCancel;

    [Space(20), Header("ERROR")]
    public GameObject errorState;
    public GameObject errorConnectState;
    public SpriteButton errorConnectOk;
    public GameObject errorLoadingState;
    public SpriteButton errorLoadingOk;
    public SpriteButton errorSupport;

    enum States { Confirm, Progress, ConnectionError, LoadingError }
    States mState;

    IClient mClient;

    /// <summary>
    /// closingProhibited keeps the window open until CleanAndClose lifts it.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        confirmOk.onRelease += confirmOk_onRelease;
        confirmCancel.onRelease += confirmCancel_onRelease;
        progressCancel.onRelease += progressCancel_onRelease;
        errorConnectOk.onRelease += errorOk_onRelease;
        errorLoadingOk.onRelease += errorOk_onRelease;
        errorSupport.onRelease += errorSupport_onRelease;
        closingProhibited = true;
    }

    /// <summary>
    /// Opens the support link, then returns to the confirm panel so the user can retry.
    /// </summary>
    void errorSupport_onRelease()
    {
        Core.OpenURL(GameInfo.SupportEmailURL, 0.3f);
        state = States.Confirm;
    }

    void errorOk_onRelease()
    {
        state = States.Confirm;
    }

    /// <summary>
    /// Shows the confirm panel first, then stops the client. For LoadClient the cancel sets Idle,
    /// so later polling ticks send no more updates.
    /// </summary>
    void progressCancel_onRelease()
    {
        state = States.Confirm;
        mClient.CancelLoad();
    }

    void confirmCancel_onRelease()
    {
        CleanAndClose();
    }

    /// <summary>
    /// Loading starts only with an initialized network session; otherwise the connection error
    /// panel appears without calling the client.
    /// </summary>
    void confirmOk_onRelease()
    {
        if(NetworkService.IsSessionIntialized) {
            state = States.Progress;
            mClient.StartLoad(UpdateProgress);
        }
        else
            state = States.ConnectionError;
    }

    void SetData(IClient client)
    {
        mClient = client;
        state = States.Confirm;
    }

    /// <summary>
    /// The percentage is rounded, so progress 0.456 shows "46%". On Complete, closing goes through
    /// Timer.Delay instead of calling CleanAndClose inside the client's callback.
    /// </summary>
    void UpdateProgress(ClientUpdateTypes updateType)
    {
        switch (updateType)
        {
            case ClientUpdateTypes.Progress:
                progressText.text = mClient.progressText;
                progressValueText.text = (int)(Mathf.Round(mClient.progress * 100)) + "%";
                progressBar.setValue(mClient.progress);
                break;
            case ClientUpdateTypes.Complete:
                isContentLoaded = true;
                Timer.Delay(CleanAndClose);
                break;
            case ClientUpdateTypes.ConnectionError:
                state = States.ConnectionError;
                break;
            case ClientUpdateTypes.LoadingError:
                state = States.LoadingError;
                break;
        }
    }

    /// <summary>
    /// Exactly one of the confirm, progress or error panels is active, and both error kinds share
    /// errorState with their own sub-panel. Entering Confirm refreshes the text; entering Progress
    /// draws the current progress at once.
    /// </summary>
    States state
    {
        get
        {
            return mState;
        }
        set
        {
            mState = value;

            confirmState.SetActive(state == States.Confirm);
            progressState.SetActive(state == States.Progress);
            errorState.SetActive(state == States.ConnectionError || state == States.LoadingError);
            errorConnectState.SetActive(state == States.ConnectionError);
            errorLoadingState.SetActive(state == States.LoadingError);

            if (state == States.Confirm)
                confirmText.text = mClient.confirmText;
            else if (state == States.Progress)
                UpdateProgress(ClientUpdateTypes.Progress);
        }
    }


    /// <summary>
    /// Disposing the client stops its polling loop; the closing lock is lifted right before
    /// CloseSelf.
    /// </summary>
    void CleanAndClose()
    {
        if (mClient != null)
        {
            mClient.Dispose();
            mClient = null;
        }
        closingProhibited = false;
        CloseSelf();
    }

    /// <summary>
    /// Localized text for the case without a custom template, with a fallback if the key is
    /// missing.
    /// </summary>
    static string defaultConfirmTemplate { get { return Localize.HasKey("ContentLoad_description_common") ? Localize.Text("ContentLoad_description_common", null) : @"NO_LOCALE: It needs to load additional to continue. Do it now?"; } }

    public static void CheckAndLoadComixBundle(Action<bool> onComplete)
    {
        var template = Localize.HasKey("ContentLoad_description") ? Localize.Text("ContentLoad_description", null) : @"NO_LOCALE: It needs to load {total_mb} MB to view comix. Do it?";
        CheckAndLoadBundles(new[] { "comix" }, template, onComplete);
    }

    /// <summary>
    /// Checks only and never loads: gives true only if no bundle is NotLoaded or NoConfig.
    /// </summary>
    public static void CheckBundles(string[] bundleNames, Action<bool> onComplete)
    {
        ABManager.dlcManager.CheckBundles(bundleNames, result =>
        {
            var infos = result.GetInfos();
            var success = !infos.Any(i => i.status == ABManager.BundleCheckStatus.NotLoaded || i.status == ABManager.BundleCheckStatus.NoConfig);
            onComplete(success);
        });
    }

    /// <summary>
    /// Without a confirm template, the client shows the default confirm text.
    /// </summary>
    public static void CheckAndLoadBundles(string[] bundleNames, Action<bool> onComplete, Action<BundleConfig, ABManager.IBundleCheckResult> onPreLoad = null)
    {
        CheckAndLoadBundles(bundleNames, null, onComplete, onPreLoad);
    }

    /// <summary>
    /// If every bundle is present, onComplete(true) fires without a window. Otherwise it fetches
    /// the config cache, builds a LoadClient and queues this window. On close, onComplete gets
    /// isContentLoaded, which stays false if the user cancelled.
    /// </summary>
    public static void CheckAndLoadBundles(string[] bundleNames, string confirmTemplate, Action<bool> onComplete, Action<BundleConfig, ABManager.IBundleCheckResult> onPreLoad = null)
    {
        ABManager.dlcManager.CheckBundles(bundleNames, result =>
        {
            var infos = result.GetInfos();
            if (infos.Any(i => i.status == ABManager.BundleCheckStatus.NotLoaded || i.status == ABManager.BundleCheckStatus.NoConfig))
            {
                ABManager.dlcManager.GetConfigCache(config =>
                {
                    var progressTemplate = Localize.HasKey("ContentLoad_proress") ? Localize.Text("ContentLoad_proress", null) : @"NO_LOCALE: {loaded_mb} of {total_mb} MB loaded";
                    var client = new LoadClient(result, confirmTemplate, progressTemplate);
                    client.onPreLoad = onPreLoad;
                    client.config = config;
                    WindowsController.EnqueueWindow(Prefabs.GUIContentLoad, client, false, (wnd) =>
                    {
                        ActionExtension.Fire(onComplete, (wnd as GUIWndContentLoad).isContentLoaded);
                    });
                });
            }
            else
            {
                ActionExtension.Fire(onComplete, true);
            }
        });
    }

    /// <summary>
    /// Shows the window with the simulated client; onComplete fires on close whatever the outcome.
    /// </summary>
    public static void ShowTest(Action onComplete = null)
    {
        WindowsController.EnqueueWindow(Prefabs.GUIContentLoad, new TestClient(12345789), false, a => ActionExtension.Fire(onComplete));
    }
}
