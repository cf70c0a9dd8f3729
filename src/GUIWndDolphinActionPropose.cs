/*
 * Shows three dolphin offer cards in a scroll and updates their timers every frame from the
 * ActionDolphinPropose action. Buy purchases the chosen card. The scroll is active only while the
 * window is active, and the window closes once the action can no longer be found.
 */
using UnityEngine;

public class GUIWndDolphinActionPropose : GUIWindow
{
	public GUIDolphinActionCard[] cards;

	public Scroll scroll;

	public void SetData(ActionDolphinProposeInfo info)
	{
		// Exactly three cards are filled, so info must hold at least three.
		cards[0].SetData(info.cards[0], 0, info.cards[0].daysCount);
		cards[1].SetData(info.cards[1], 1, info.cards[1].daysCount);
		cards[2].SetData(info.cards[2], 2, info.cards[2].daysCount);
	}

	public override void WindowIsActive()
	{
		base.WindowIsActive();
		GetComponentInChildren<RoundaboutScroll>().Active = true;
	}

	public override void WindowIsInactive()
	{
		base.WindowIsInactive();
		GetComponentInChildren<RoundaboutScroll>().Active = false;
	}

	private void Buy(string stringIndex)
	{
		CloseSelf();
		// The window is already closed; when offline, only an error popup is shown.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			GUIErrorPopup.ShowLoadingError();
			return;
		}
		// stringIndex is one-based: "1" buys cards[0].
		int index = int.Parse(stringIndex) - 1;
		// The purchase runs inside a WaitingOperation created with 15 and PurchaseFailed. Both
		// store callbacks finish it, and on success the user profile is requested again.
		WaitingOperation wo = new WaitingOperation(15f, delegate
		{
			PurchaseFailed();
		}, true);
		wo.RunNext(delegate
		{
			StoreKit.Instance.Purchase(cards[index].productId, delegate
			{
				wo.Finish();
				UserProfile.Request(null, null, true);
			}, delegate
			{
				wo.Finish();
				PurchaseFailed();
			});
		}, false);
	}

	private void PurchaseFailed()
	{
		WindowsController.Instance.CloseAllWindows(false);
		GUIErrorPopup.ShowLoadingError();
	}

	private void InfoShow()
	{
		foreach (GUIDolphinActionCard card in cards)
		{
			if (card.isCurrent)
			{
				card.InfoShow();
			}
		}
	}

	private void Update()
	{
		SelnoMex.AqAction actionById = SelnoMex.Actions.GetActionById(SelnoMex.ActionType.ActionDolphinPropose);
		if (actionById != null)
		{
			foreach (GUIDolphinActionCard card in cards)
			{
				card.lblTimer.text = Utilities.timeFromInt(Mathf.RoundToInt(actionById.timeLeft), Utilities.TimeFormat.HH_MM_SS);
			}
		}
		else
		{
			CloseSelf();
		}
	}
}
