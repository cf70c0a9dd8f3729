/*
 * Video ad source: it is initialized, checked for availability, and asked to fetch or show an ad,
 * reporting completion as a bool.
 */
using System;

public interface IVideoAdProvider
{
	bool isAvailable { get; }
	string providerId { get; }

	void Initialize();
	bool IsAdAvailable();
	void FetchAd();
	void ShowAd(Action<bool> onComplete);
}
