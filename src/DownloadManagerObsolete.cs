/*
 * RequestUpdateFiles checks network reachability, the Enabled flag and the last server check
 * result in that order. Every path ends by reporting full progress, and none of them requests
 * anything.
 */
using System;
using System.Security.Cryptography;
using System.Collections;

using UnityEngine;

using ALNOMEX;

[Obsolete]
class DownloadManagerObsolete
{
    enum StateEnum
    {
        None,
        Checking,
        Requesting,
        Finished
    }

    private bool bEnabled = true;

    public DownloadManagerObsolete() { }

    public bool Enabled
    {
        get { return bEnabled; }
        set { bEnabled = value; }
    }

    public event Action<float/*total*/, float/*current*/> OnProgress;

    private void RaiseEvent_OnProgress(float total, float current)
    {
        if (OnProgress != null)
            OnProgress(total, current);
    }

    public void Ping_OnProgress(float total, float current)
    {
        // The total passed in is replaced by 1.25, so a finished ping reports 1.0 of 1.25 (80%).
        // For example, current 1 of total 2 becomes 0.5 of 1.25.
        RaiseEvent_OnProgress(1.25f, (current / total));
    }

    public IEnumerator RequestUpdateFiles()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Log.Warning("RequestUpdateFiles - internet not reachable.");

            RaiseEvent_OnProgress(1.0f, 1.0f);
            yield break;
        }

        if (!bEnabled)
        {
            RaiseEvent_OnProgress(1.0f, 1.0f);
            yield break;
        }

        if (GameInfo.NetworkInfo.LastCheckResult != GameInfo.NetworkInfo.ServerCheckResult.Success)
        {
            Log.Warning("RequestUpdateFiles - server not responding");
        }
        // Reached whether or not the server check succeeded; a failed check only adds a warning.
        RaiseEvent_OnProgress(1.0f, 1.0f);
    }
}
