/*
 * Caches the server's settings dictionary and hands it to callers. GetData answers at once from
 * the cache or queues the caller. Callers that supply a failure handler join a one-shot list that
 * is emptied on the next success or failure; the rest are added to a multicast listener fired by
 * FireRequest. RequestSettings allows one request at a time, guarded by mRequestStart, and retries
 * every two seconds after a failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ALNOMEX;

#region ServerData
public static class ServerData
{
	private class Requester
	{
		public Action <IDictionary<string, object>> onSuccess;
		public Action onFail;
	}

	private static IDictionary<string, object> mData = null;
	private static Action<IDictionary<string, object>> mListeners = null;
	private static List<Requester> mSingleTryRequests = new List<Requester>();
	private static bool mRequestStart = false;

	public static void GetData(Action<IDictionary<string, object>> onData, bool forceUpdate = false, Action onFail = null)
	{
		if (onData == null)
		{
			throw new ArgumentNullException("onData");
		}

		// With no cache and no forceUpdate the caller is only queued, and it is answered when some
		// request completes.
		if (mData != null && forceUpdate == false)
		{
			onData(mData);
		}
		else
		{
			if (onFail != null)
			{
				var newRequester = new Requester { onSuccess = onData, onFail = onFail };
				mSingleTryRequests.Add(newRequester);
			}
			else
			{
				mListeners += onData;
			}
		}

		if (forceUpdate)
		{
			// Invalidation comes after queuing, so a forced caller is served by the fresh
			// response; when a cache exists, the caller is also answered first from the old data.
			Invalidate();
		}
	}

	public static void Invalidate()
	{
		mData = null;
		RequestSettings();
	}

	public static void RequestSettings()
	{
		// A request already in flight serves new callers, because its success handler reads the
		// lists at the moment the response arrives.
		if (mRequestStart)
		{
			return;
		}
		mRequestStart = true;

		float waitBeforeNextTry = 2.0f;

		var     request     = default (Action); // type infer
		request             = () =>
		{
			BackEndRequest.CallWithSession("settings.get", new { }, 
				data =>
				{
					mData = (IDictionary<string, object>)data.InternalData;
					mRequestStart = false;
					// The list is copied and cleared before callbacks run, so a callback that
					// calls GetData again is queued for a later round.
					var lamdaCopy = mSingleTryRequests.ToArray();
					mSingleTryRequests.Clear();
					ActionExtension.FireRequest(ref mListeners, mData);
					foreach (Requester r in lamdaCopy)
					{
						r.onSuccess(mData);
					}
				},
                (error) =>
                {
                    // The retry is scheduled while mRequestStart stays true, so other calls return
                    // early until a success clears it; waiting one-shot callers get onFail for
                    // this failed attempt.
                    Timer.Delay(waitBeforeNextTry, request);

                    if (mSingleTryRequests.Count > 0)
                    {
                        var lambdaCopy = mSingleTryRequests.ToArray();
                        mSingleTryRequests.Clear();
                        foreach (Requester r in lambdaCopy)
                        {
                            r.onFail();
                        }
                    }
                });
		};

		request();
	}
}
#endregion
