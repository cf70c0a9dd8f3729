/*
 * Fetches overall and per-day dolphin action info asynchronously, reporting through either a
 * completion callback or a failure callback.
 */
using System;

public interface IDolphinActionLogic
{
	void GetOverralInfo(Action<ActionDolphinProposeInfo> onComplete, Action onFail);
	void GetDayInfo(Action<ActionDolphinInfo> onComplete, Action onFail);
}
