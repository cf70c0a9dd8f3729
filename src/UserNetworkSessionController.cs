/*
 * Runs one background coroutine that keeps the player registered with the backend. Each pass makes
 * sure a user id and token exist (user.create), opens a backend session (session.start), then
 * initialises cloud save storage. Only when that storage callback fires is the session treated as
 * started and SessionStarted raised. The static flags carry shared state: mRecreateUserPended
 * forces a new user, mIsSessionStarted is cleared whenever a new session id is set, and
 * stopWorkerPended ends the loop. InitializeController starts the worker, and WaitForSessionStart
 * polls for the started state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;

using UnityEngine;

using ALNOMEX;

public static class UserNetworkSessionController
{
    public static bool IsSessionStarted
    {
        get
        {
            // Both conditions must hold. Resetting the backend session id makes this false even
            // while mIsSessionStarted is still true.
            if (!BackEndRequest.IsSessionIntialized)
            {
                return false;
            }
            return mIsSessionStarted;
        }
    }

    public static event Action SessionStarted;

    static bool mInitialized = false;
    static bool mIsSessionStarted = false;
    static bool mRecreateUserPended = false;
    static bool stopWorkerPended = false;

    /// <summary>
    /// With no component given, the coroutine runs on PersistentGameObject.Instance. The returned
    /// action stops it on that same component.
    /// </summary>
    public static CancelAction WaitForSessionStart(Action onComplete, MonoBehaviour component = null)
    {
        if (component == null)
        {
            component = PersistentGameObject.Instance;
        }
        Coroutine co = component.StartCoroutine(WaitForSessionStartCo(onComplete));
        return () =>
        {
            component.StopCoroutine(co);
        };
    }

    static IEnumerator WaitForSessionStartCo(Action onComplete)
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        // The do-while always waits at least one frame, so onComplete never runs inside the
        // calling method, even if the session is already started.
        do
        {
            yield return wait;
        } while (!IsSessionStarted);

        onComplete.Fire();
    }

    public static void InitializeController()
    {
        // Repeated calls start no second worker. The worker clears mInitialized itself when it
        // exits, so a call made after UninitializeController but before the worker has seen the
        // stop request starts nothing.
        if (mInitialized)
        {
            return;
        }

        CoroutineHelper.StartCoroutineWrapper(Worker());

        mInitialized = true;
    }

    public static void UninitializeController()
    {
        if (!mInitialized)
        {
            return;
        }

        // This only sets a request. The worker sees it at the top of its next pass, which may come
        // after a long wait inside CreateUser or StartSession.
        stopWorkerPended = true;
    }

    public static void Debug_PendRecreateUser()
    {
        mRecreateUserPended = true;
        // Losing the session id makes StartSession run again. The pending flag makes CreateUser
        // build a new user once DataCore is actual.
        BackEndRequest.ResetSessionIdentifier();
    }

    private static string GetDeviceInfo()
    {
        string deviceModel = SystemInfo.deviceModel;
        string graphicsDeviceName = SystemInfo.graphicsDeviceName;
        string processorType = SystemInfo.processorType;
        return string.Format("{0} CPUx{1}:'{2}' RAM:{3} GPU:'{4}' VRAM:{5}", 
                             deviceModel, SystemInfo.processorCount, processorType, SystemInfo.systemMemorySize,
                             graphicsDeviceName, SystemInfo.graphicsMemorySize);
    }

    private static float GetScreenDiagonalInInches()
    {
        int w = Screen.width, h = Screen.height;
        float dpi = Screen.dpi;
        if (dpi <= 0)
        {
            return 0;
        }
        // Example: 1080x1920 at 480 dpi gives sqrt(4852800) ≈ 2202.9 pixels, divided by 480 ≈ 4.59
        // inches.
        return Mathf.Sqrt(w*w + h*h) / dpi;
    }

    #region Salt

    const string salt = "YOUR_SALT_HERE";

    #endregion

    #region utm_

    static Dictionary<string, string> utmParams;

    /// <summary>
    /// Pairs are split at the first '='. Pairs without '=' are dropped, later duplicates overwrite
    /// earlier ones, and nothing is URL-decoded. So "utm_source=x&amp;foo&amp;utm_term=a=b" yields
    /// utm_source→x and utm_term→a=b.
    /// </summary>
    private static Dictionary<string, string> ParseGetParams(string query)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(query))
        {
            foreach (var p in query.Split('&'))
            {
                int e = p.IndexOf('=');
                if (e >= 0)
                {
                    result[p.Substring(0, e)] = p.Substring(e + 1);
                }
            }
        }
        return result;
    }

    private static string GetUtmParam(string name)
    {
        // The referrer is parsed once, so later changes to ReferrerId are not seen. Missing names
        // yield an empty string.
        if (utmParams == null)
        {
            utmParams = ParseGetParams(GameInfo.ReferrerId);
        }
        string value;
        return utmParams.TryGetValue(name, out value) ? value : string.Empty;
    }

    #endregion

    #region Constants

    /// <summary>
    /// The yield instructions are cached and reused on every pass. wait2 is the five-second
    /// back-off after a failed request.
    /// </summary>
    const float waitTimeIfError = 5f;
    static WaitForSeconds wait1 = new WaitForSeconds(1f);
    static WaitForSeconds wait2 = new WaitForSeconds(waitTimeIfError);
    static WaitForEndOfFrame wait_eof = new WaitForEndOfFrame();

    #endregion

    static IEnumerator Worker()
    {
        ServerData.RequestSettings();

        // A recreate request set before the worker started is discarded.
        mRecreateUserPended = false;

        while (true)
        {
            if (stopWorkerPended)
            {
                mInitialized = false;
                stopWorkerPended = false;
                yield break;
            }

            // The one-second wait comes before every check, so offline passes don't spin.
            yield return wait1;

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                continue;
            }
            if (SaveFixManager.isInProgress)
            {
                // must not be any requests while fixing save
                continue;
            }
            // When credentials are missing but ComixViewed is set, the worker waits for DataCore
            // to become actual before trying to create a user.
            if ((string.IsNullOrEmpty(GameInfo.UserId) || string.IsNullOrEmpty(GameInfo.UserToken)) && GameInfo.ComixViewed)
            {
                while (!DataCore.AllDataIsActual)
                {
                    yield return wait_eof;
                }
            }

            // Both return at once when the credentials and a session id already exist. A
            // steady-state pass therefore costs only the one-second wait.
            yield return CreateUser();

            yield return StartSession();

            bool mightHaveSave = GameInfo.ComixViewed;
            if (mightHaveSave)
            {
                while (!DataCore.AllDataIsActual)
                {
                    yield return wait_eof;
                }
            }

            // StartSession clears mIsSessionStarted whenever it sets a new session id, so each new
            // session gets a fresh storage Initialize.
            if (!mIsSessionStarted && !mRecreateUserPended)
            {
                bool ok = true;
                try
                {
                    Log.Write("UserNetworkSessionController", "SaveFileCloudStorage.Initialize mIsSessionStarted={0} mRecreateUserPended={1}", mIsSessionStarted, mRecreateUserPended);
                    // PendSave runs before the flag is set. Subscribers to SessionStarted then
                    // already see IsSessionStarted as true.
                    SaveFileCloudStorage.Initialize(CloudSaveService.Instance, () =>
                    {
                        if (SceneControl.Instance != null)
                        {
                            SceneControl.Instance.PendSave(false);
                        }
                        mIsSessionStarted = true;
                        SessionStarted.Fire();
                    });
                }
                catch (Exception e)
                {
                    ALNOMEX.Log.Error(e.Message + "\n\n" + e.StackTrace);
                    ok = false;
                }

                // Waits for the storage callback, but stops early if the session id is lost or a
                // recreate is requested, so the outer loop can rebuild the session.
                while (ok && !mIsSessionStarted && BackEndRequest.IsSessionIntialized && !mRecreateUserPended)
                {
                    yield return wait_eof;
                }

                // The back-off applies only when Initialize threw and the session is still valid.
                if (!ok && BackEndRequest.IsSessionIntialized && !mRecreateUserPended)
                {
                    yield return wait2;
                }
            }
        }
    }

    #region Succession support

    public static IEnumerator CreateUser()
    {
        // Loops while the id or token is empty, or while a recreate is pending and data is actual.
        // Each try waits one second first, and a failed try waits five seconds more.
        while ((mRecreateUserPended && DataCore.AllDataIsActual) || string.IsNullOrEmpty(GameInfo.UserId) || string.IsNullOrEmpty(GameInfo.UserToken))
        {
            yield return wait1;

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                continue;
            }
            Log.Write("INFO", "Before create GameInfo.UserId={0}  GameInfo.DeviceId={1}  SystemInfo.deviceUniqueIdentifier={2}  GameInfo.PlatformOSName={3}  SystemInfo.operatingSystem={4}  SystemInfo.deviceModel={5}",
                GameInfo.UserId, GameInfo.DeviceId, DeviceId.id, GameInfo.PlatformOSName, SystemInfo.operatingSystem, SystemInfo.deviceModel);
            var getUserId = new BackEndRequest("user.create", new
            {
                v = GameInfo.AppBuildVersion,
                av = GameInfo.AppContentVersion,
                p = GameInfo.PlatformOSName,
                o = SystemInfo.operatingSystem,
                d = GameInfo.DeviceId,
                dm = SystemInfo.deviceModel,
                t = Utilities.isDevicePhone(),
                rfr = GameInfo.ReferrerId,
                utm_content = GetUtmParam("utm_content"),
                utm_term = GetUtmParam("utm_term"),
                utm_medium = GetUtmParam("utm_medium"),
                utm_source = GetUtmParam("utm_source"),
                utm_campaign = GetUtmParam("utm_campaign"),
                sd = GetScreenDiagonalInInches(),
                af = AppsFlyerClient.AppsFlyerUID,
                afcid = AppsFlyerClient.AppsFlyerCustomerID,
                push = CloudMessaging.registrationId,
                order = salt + GameInfo.DeviceId,
            });
            yield return getUserId.DoRequest();
            bool ok = true;
            try
            {
                JsonObject doc = getUserId.GetCommandResult();
                // A missing or non-string uid or token makes the cast throw. The catch below turns
                // that into a retry.
                GameInfo.UserId = (string)doc["uid"];
                GameInfo.UserToken = (string)doc["token"];
                LocalSaveFile.Info.metadata["userIDmeta"] = (string)doc["uid"];
                LocalSaveFile.Info.metadata["Key"] = (string)doc["token"];
                LocalSaveFile.Info.Commit();

                Log.Write("INFO", "After create GameInfo.UserId=" + GameInfo.UserId);
                // The flag is cleared only on success, so a failed recreate keeps retrying.
                mRecreateUserPended = false;
                break;
            }
            catch (Exception e)
            {
                Log.Error("user.create: " + e.Message + "\n\n" + e.StackTrace);
                ok = false;
            }

            if (!ok)
            {
                yield return new WaitForSeconds(waitTimeIfError);
            }
        }
        
    }

    public static IEnumerator StartSession()
    {
        // Stops once a session id exists or a recreate is requested. While offline it checks every
        // frame.
        while (!BackEndRequest.IsSessionIntialized && !mRecreateUserPended)
        {
            yield return wait_eof;

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                continue;
            }
            Log.Write("INFO", "Before session.start GameInfo.UserId={0}  GameInfo.DeviceId={1}  SystemInfo.deviceUniqueIdentifier={2}  GameInfo.PlatformOSName={3}  SystemInfo.operatingSystem={4}  SystemInfo.deviceModel={5}",
                GameInfo.UserId, GameInfo.DeviceId, DeviceId.id, GameInfo.PlatformOSName, SystemInfo.operatingSystem, SystemInfo.deviceModel);
            var sessionStart = new BackEndRequest("session.start", new
            {
                uid = GameInfo.UserId,
                v = GameInfo.AppBuildVersion,
                av = GameInfo.AppContentVersion,
                p = GameInfo.PlatformOSName,
                o = SystemInfo.operatingSystem,
                d = GameInfo.DeviceId,
                lang = Localize.GetSystemLanguage("English"),
                dm = SystemInfo.deviceModel,
                t = Utilities.isDevicePhone(),
                sd = GetScreenDiagonalInInches(),
                af = AppsFlyerClient.AppsFlyerUID,
                afcid = AppsFlyerClient.AppsFlyerCustomerID,
                push = CloudMessaging.registrationId,
                order = GameInfo.UserToken + GameInfo.UserId,
            });
            yield return sessionStart.DoRequest();
            bool ok = true;
            try
            {
                CommandResult status = sessionStart.GetCommandStatus();
                if (status != null)
                {
                    // Status 303 or 454 ends this loop and requests a new user. Worker then skips
                    // storage setup, and CreateUser replaces the user on the next pass.
                    if (status.Code == 303 || status.Code == 454)
                    {
                        Log.Error("USER NEED RECREATE! status.Code=" + status.Code);
                        mRecreateUserPended = true;
                        break;
                    }
                }
                JsonObject res = sessionStart.GetCommandResult();
                string sid = (string)res["sid"];
                Log.Trace("Setup session. SID:'{0}'", sid);
                // Clearing the flag before setting the new id makes Worker initialise cloud
                // storage again for this session.
                mIsSessionStarted = false;
                BackEndRequest.SetupSessionIdentifier(sid);
                Tracker.SetUserId(GameInfo.UserId);
            }
            catch (Exception e)
            {
                ALNOMEX.Log.Error(e.Message + "\n\n" + e.StackTrace);
                ok = false;
            }

            if (!ok)
            {
                // A failed start waits five seconds before the next request.
                yield return wait2;
            }
        }
    }

    #endregion
}
