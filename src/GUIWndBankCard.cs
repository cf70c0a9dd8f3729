// One currency card of the bank window: the amount, the price and the buy button of one BankCardData.
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class GUIWndBankCard : MonoBehaviour
{
	public tk2dTextMesh lblValue;
	public tk2dTextMesh lblPrice;
	public tk2dTextMesh lblOldPrice;
	public GameObject bestMarker;
	public GameObject discountMarker;
	public SpriteButton btnBuy;

	public BankCardData card { get; private set; }
	public event Action<GUIWndBankCard> OnBuy;

	// Store prices come with non-breaking and doubled spaces that the bitmap fonts do not draw.
	public static string fixupPriceString(string price)
	{
		if (string.IsNullOrEmpty(price))
			return string.Empty;
		return Regex.Replace(price.Replace('\u00A0', ' ').Replace('\u202F', ' '), @"\s+", " ").Trim();
	}

	public void SetData(BankCardData card)
	{
		this.card = card;
		if (lblValue != null)
			Utilities.setText(lblValue, card.totalValue);
		if (lblPrice != null)
			Utilities.setText(lblPrice, card.typePay == eTypePay.PAY_REAL ? fixupPriceString(card.priceDisplayed) : card.price.ToString());
		if (lblOldPrice != null)
		{
			lblOldPrice.gameObject.SetActive(card.isDiscount);
			if (card.isDiscount)
				Utilities.setText(lblOldPrice, fixupPriceString(card.GetFormatedOldPrice()));
		}
		if (bestMarker != null)
			bestMarker.SetActive(card.thebest);
		if (discountMarker != null)
			discountMarker.SetActive(card.isDiscount);
		if (btnBuy != null)
			btnBuy.onRelease = Buy;
	}

	public void Buy()
	{
		if (card != null)
			OnBuy.Fire(this);
	}
}
