/*
 * Shows one purchasable spin pack. SetData picks an icon tier by pack size and shows either the
 * real-money or the ruby price group. It stores the product id for the buy button and the panel,
 * and creates the loading animation that the panel switches on during a purchase.
 */
using UnityEngine;

public class GUIWOFBankCard : MonoBehaviour
{
	public GameObject[] icons;

	public tk2dTextMesh value;
	public tk2dTextMesh priceReal;
	public tk2dTextMesh priceRubies;

	public GameObject buyRubyGroup;
	public GameObject buyRealGroup;

	public SpriteButton btnBuy;

	public AlignObjects alignRealBuyBtn;
	public AlignObjects alignRubyBuyBtn;

	[HideInInspector] internal MiniLoadingAnimation miniloading;

	public string productId { get; private set; }

	public void SetData(BankCardData card)
	{
		// Icon tiers are below 10, 10 to 24, and 25 and up.
		icons[0].SetActive(card.totalValue < 10);
		icons[1].SetActive(card.totalValue >= 10 && card.totalValue < 25);
		icons[2].SetActive(card.totalValue >= 25);
		buyRealGroup.SetActive(card.typePay == eTypePay.PAY_REAL);
		buyRubyGroup.SetActive(card.typePay == eTypePay.PAY_RUBIES);

		btnBuy.param = card.productID;
		productId = card.productID;
		Utilities.setText(value, card.totalValue);
		Utilities.setText(priceReal, GUIWndBankCard.fixupPriceString(card.priceDisplayed));
		Utilities.setText(priceRubies, card.price);

		alignRealBuyBtn.ForceAlign();
		alignRubyBuyBtn.ForceAlign();

		miniloading = new MiniLoadingAnimation(btnBuy.gameObject, false);
	}
}
