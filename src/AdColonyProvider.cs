/*
 * Connects the AdColony SDK to the VideoAdProvider interface. Initialize registers the start and
 * finish callbacks, then configures the SDK with the build version, app id and zone list. ShowAd
 * stores the caller's callback so that OnVideoFinished can pass the playback result back to it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class AdColonyProvider : VideoAdProvider
{
	private List<string> mZoneIds = new List<string>
	{
		"YOUR_ADCOLONY_ZONE_ID_1",
		"YOUR_ADCOLONY_ZONE_ID_2"
	};

	private const string mAppId = "YOUR_ADCOLONY_APP_ID";

	private Action<bool> mOnComplete;

	private string mCurrentZoneId
	{
		get
		{
			// Every availability check and show request uses the first zone in the list.
			return mZoneIds[0];
		}
	}

	public override bool isAvailable
	{
		get
		{
			return true;
		}
	}

	public override string providerId
	{
		get
		{
			return "adColony";
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		AdColony.OnVideoFinished = OnVideoFinished;
		AdColony.OnVideoStarted = OnVideoStarted;
		AdColony.Configure(GameInfo.AppBuildVersion.ToString(), mAppId, mZoneIds.ToArray());
		Trace("initialized");
	}

	public override void ShowAd(Action<bool> onComplete)
	{
		// Only one callback is held. A second ShowAd before the first video finishes replaces it,
		// so the earlier caller gets no result.
		mOnComplete = onComplete;
		AdColony.ShowVideoAd(mCurrentZoneId);
	}

	public override bool IsAdAvailable()
	{
		bool available = AdColony.IsVideoAvailable(mCurrentZoneId);
		Trace("video avail:" + available);
		return available;
	}

	public override void FetchAd()
	{
		base.FetchAd();
		Trace("fetch");
	}

	private void OnVideoStarted()
	{
		Trace("video is starting to play.");
	}

	private void OnVideoFinished(bool success)
	{
		Trace("video finished.:" + success);
		if (mOnComplete != null)
		{
			mOnComplete.Fire(success);
		}
	}
}
