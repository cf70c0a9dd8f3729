/*
 * Reports progress for an update-file check without fetching any files. The offline exit, the
 * disabled exit and the normal end each raise OnProgress at 1 of 1. A failed last server check
 * only logs a warning.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ALNOMEX;



[Obsolete]
class DownloadManager
{
    enum StateEnum
    {
        None,
        Checking    ,
        Requesting  ,
        Finished    ,
    }



    public event Action<float, float>       OnProgress;
    void RaiseEvent_OnProgress(float total, float current)
    {
        if( OnProgress != null ) OnProgress(total, current);
    }

    bool        bEnabled        = true;
    public bool Enabled
    {
        get
        {
            return bEnabled;
        }
        set
        {
            bEnabled    = value;
        }
    }



    /// <summary>
    /// Scales against 1.25, so a finished ping reports 1 of 1.25, that is 80%.
    /// </summary>
    public void    Ping_OnProgress(float total, float current)
    {
        RaiseEvent_OnProgress(1.25f, current/total);
    }



    public IEnumerator      RequestUpdateFiles()
    {
        if( Application.internetReachability == NetworkReachability.NotReachable )
        {
            Log.Warning("RequestUpdateFiles - internet not reachable.");

            RaiseEvent_OnProgress(1.0f, 1f);
            yield break;
        }

        if( !bEnabled )
        {
            RaiseEvent_OnProgress(1.0f, 1f);
            yield break;
        }

        if(GameInfo.NetworkInfo.LastCheckResult != GameInfo.NetworkInfo.ServerCheckResult.Success)
        {
            Log.Warning("RequestUpdateFiles - server not responding");
        }

        RaiseEvent_OnProgress(1.0f, 1f);
    }
}
