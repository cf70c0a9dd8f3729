/*
 * Guards an operation with a timer: if it expires first, the cancel callback fires or, with
 * showLoading, the user is asked whether to keep waiting. Steps passed to RunNext run at once
 * while the timer is live and are otherwise held until the user agrees to wait. Finish or Cancel
 * stops the wait and marks completion, after which RunNext does nothing.
 */
using System;

public class WaitingOperation : ICancelable
{
	public const float WAIT_SECONDS = 15f;
	float waitSeconds;
	Action onCancel;

	Timer.IControl timer;
	bool isComplete;
	Action nextAction;
	bool isNextActionLast;
	bool showLoading;

	GUIWindow questionWindow;
	
	public WaitingOperation (float waitSeconds = WAIT_SECONDS, Action onCancel = null, bool showLoading = false)
	{
		this.waitSeconds = waitSeconds;
		this.onCancel = onCancel;
		this.showLoading = showLoading;

		if (waitSeconds > 0)
			StartWait ();
	}

	public void Finish ()
	{
		RunNext (null, false);
	}

	public void RunNext (Action action, bool lastAction = false)
	{
		if (isComplete)
			return;
		isNextActionLast = lastAction;
		if (waitSeconds <= 0) {
			action.Fire ();
		} else if (action == null) {
			StopWait ();
			isComplete = true;
		} else if (timer != null) {
			action ();
			if (isNextActionLast)
				RunNext (null);
		} else {
			nextAction = action;
		}
	}

	void StartWait ()
	{
		timer = Timer.DelayControlled (waitSeconds, OnWaitExpair);
		if (showLoading)
			WindowsController.ShowLoading (true, ()=>{
				Cancel ();
				onCancel.Fire ();
			});
	}

	void StopWait ()
	{
		if (timer != null) {
			timer.Stop ();
			timer = null;
			if (showLoading)
				WindowsController.ShowLoading (false);
		}
		if (questionWindow != null) {
			questionWindow.closingProhibited = false;
			questionWindow.CloseSelf ();
		}
	}

	void OnWaitExpair ()
	{
		if (isComplete)
			return;
		StopWait ();
		if (showLoading) {
			questionWindow = WindowsController.ShowQuestion (Localize.Text ("slow_connect_need_wait"), (onYes)=>{
				questionWindow = null;
				if (isComplete)
					return;

				if (onYes) {
					// A step marked last ends the operation instead of restarting the timer.
					if (!isNextActionLast)
						StartWait ();
					else
						isComplete = true;
					if (nextAction != null) {
						var action = nextAction;
						nextAction = null;
						action ();
					}
				} else {
					onCancel.Fire ();
				}
			});
		} else {
			onCancel.Fire ();
		}
	}
	
	public void Cancel ()
	{
		if (!isComplete) {
			// With waitSeconds zero or less, Finish leaves isComplete unset, so it is set here.
			Finish ();
			isComplete = true;
		}
	}

	public bool isCanceled {
		get {
			return isComplete;
		}
	}
}
