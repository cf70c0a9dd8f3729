/*
 * Shows a promotional offer for a pack of spins. Start looks up the promo card and the regular
 * spins card in the store's card list, fills the labels from their prices and locks the window
 * against closing. The regular price gets a red line sized to it after the first frame. Buying
 * goes through the store while a loading window is shown. Closing asks for confirmation first and
 * unlocks the window only when that confirmation returns false.
 */
using System;
using UnityEngine;

public class GUIWndActionSpin : GUIWindow
{
	public const string ACTION_CARD_ID = "25wofspinspromo";

	private const string SPINS_CARD_ID = "25wofspins";

	public tk2dTextMesh lblPrice;

	public tk2dSlicedSprite redLine;

	public tk2dTextMesh lblBuyBtn;

	public tk2dTextMesh lblDiscount;

	private BankCardData bcdAction;

	public static void Show(Action onShown = null, bool urgent = true)
	{
		WindowsController.EnqueueWindow(Prefabs.WndActionSpin, null, urgent, null, (GUIWindow a) => onShown.Fire());
	}

	protected override void Start()
	{
		base.Start();
		BankCardData spinsCard = null;
		try
		{
			foreach (BankCardData card in StoreKit.cards)
			{
				if (card.productIDShort == ACTION_CARD_ID)
				{
					bcdAction = card;
					// Scanning stops as soon as both cards have been seen, in either order.
					if (spinsCard != null)
					{
						break;
					}
				}
				if (card.productIDShort == SPINS_CARD_ID)
				{
					spinsCard = card;
					if (bcdAction != null)
					{
						break;
					}
				}
			}
		}
		catch (InvalidOperationException)
		{
			// If enumerating the store cards throws InvalidOperationException, the window closes
			// without logging a warning.
			CloseSelf();
			return;
		}
		if (bcdAction == null || spinsCard == null)
		{
			CloseSelf();
			ALNOMEX.Log.Warning("Action Spins: Bank cards not found!");
			return;
		}
		closingProhibited = true;
		Utilities.setText(lblBuyBtn, Localize.Text("Buy for") + " " + GUIWndBankCard.fixupPriceString(bcdAction.priceDisplayed));
		Utilities.setText(lblPrice, " " + GUIWndBankCard.fixupPriceString(spinsCard.priceDisplayed + " "));
		float fullPrice = ActionsRoundaboutItem.GetPriceValue(spinsCard.priceDisplayed);
		float promoPrice = ActionsRoundaboutItem.GetPriceValue(bcdAction.priceDisplayed);
		// The result is negative for a discount: a full price of 10 and a promo price of 5 give (5
		// - 10) / 10 = -0.5, which P0 formats as -50%.
		Utilities.setText(lblDiscount, ((promoPrice - fullPrice) / fullPrice).ToString("P0"));
		Analytics.ActionSpinsShown();
		// This runs at the end of the frame, after the text set above. The line is centred on the
		// price label, given a small negative z offset and stretched to the label's rendered
		// width.
		Timer.WaitForEndOfFrame(delegate
		{
			redLine.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
			redLine.transform.localPosition = lblPrice.transform.localPosition + new Vector3(0f, 0f, -0.01f);
			redLine.dimensions = new Vector2(lblPrice.GetComponent<Renderer>().bounds.size.x, redLine.dimensions.y);
		});
	}

	private void Buy()
	{
		WindowsController.EnqueueWindow(Prefabs.loading);
		StoreKit.Instance.Purchase(bcdAction.productID, delegate
		{
			WindowsController.ShowLoading(false);
		}, delegate
		{
			ALNOMEX.Log.Warning("SpinsAction: Purchase failed");
			WindowsController.Instance.CloseAllWindows(true);
			GUIErrorPopup.ShowLoadingError();
		});
	}

	private void onCloseBtn()
	{
		WindowsController.EnqueueWindow(Prefabs.WndConfirmation, new GUIWndConfirmation.Params(Localize.Text("action_protect_caution"), delegate(bool answer)
		{
			if (!answer)
			{
				Analytics.ActionSpinsClosed();
				// The flag is cleared before CloseSelf because Start set it to keep the window
				// open.
				closingProhibited = false;
				CloseSelf();
			}
		}, true, Localize.Text("action_protect_caution_button_return"), Localize.Text("action_protect_caution_button_cancel"), 1f), true);
	}
}
