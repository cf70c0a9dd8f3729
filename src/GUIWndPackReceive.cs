// The pack opening window (WndCardPack): hands out the mini event's not yet consumed items one by one.
using System;
using UnityEngine;

/// <summary>
/// Hands out a mini event's pending items one press at a time. ProvideAndShow first adds items to
/// the mini event and then queues the window. Take consumes the next item and refreshes the labels,
/// and the window closes once nothing is left.
/// </summary>
public class GUIWndPackReceive : GUIWindow
{
	public tk2dTextMesh lblItem;
	public tk2dTextMesh lblCount;
	public tk2dTextMesh lblLeft;
	public SpriteButton btnTake;

	MiniEvent mMiniEvent;

	public static void ProvideAndShow(BaseConsumable[] items, MiniEvent miniEvent = null)
	{
		// Without a mini event argument, the current mini event from DataCore is used.
		miniEvent = miniEvent ?? DataCore.Instance.miniEvent;
		// New items are added before the window is queued, so it opens with them already pending.
		if (items != null)
			miniEvent.ProvideConsumables(items);
		Show(miniEvent);
	}

	public static void Show(MiniEvent miniEvent = null, Action<GUIWindow> onClose = null)
	{
		WindowsController.EnqueueWindow(Prefabs.WndCardPack, miniEvent ?? DataCore.Instance.miniEvent, false, onClose);
	}

	public void SetData(MiniEvent miniEvent)
	{
		mMiniEvent = miniEvent;
		if (btnTake != null)
			btnTake.onRelease = Take;
		Refresh();
	}

	public void Take()
	{
		// Pressing with nothing left just closes the window.
		if (mMiniEvent == null || mMiniEvent.notConsumedCount == 0)
		{
			CloseSelf();
			return;
		}
		// Passes the button's position, or null when the window has no button.
		mMiniEvent.ConsumeNext(true, btnTake != null ? (Vector2?)btnTake.transform.position : null);
		if (mMiniEvent.notConsumedCount == 0)
			CloseSelf();
		else
			Refresh();
	}

	void Refresh()
	{
		// Shows the next pending item and how many remain, or empty and 0 when there are none.
		var next = mMiniEvent != null ? mMiniEvent.notConsumedNext : null;
		if (lblItem != null)
			Utilities.setText(lblItem, next != null ? next.resName : string.Empty);
		if (lblCount != null)
			Utilities.setText(lblCount, next != null ? next.count : 0);
		if (lblLeft != null)
			Utilities.setText(lblLeft, mMiniEvent != null ? mMiniEvent.notConsumedCount : 0);
	}
}
