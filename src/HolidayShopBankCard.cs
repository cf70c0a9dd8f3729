/*
 * Displays a holiday bank card's value, formatted price and icon, and starts a store purchase for
 * its product ID. The purchase call is given a callback that shows the loading error popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class HolidayShopBankCard : MonoBehaviour
{
	public tk2dTextMesh lblValue;
	public tk2dBaseSprite icon;
	public tk2dTextMesh lblPrice;
	
	BankCardData bankCard;

    /// <summary>
    /// Maps a card's short product ID to its sprite name; the setter's lookup throws
    /// KeyNotFoundException for any ID not listed here.
    /// </summary>
    readonly Dictionary<string, string> bankIcons = new Dictionary<string, string> 
    {
        { "holiday1","event_bank_01" },
        { "holiday2","event_bank_02" },
        { "holiday3","event_bank_03" },
    };

    public BankCardData BankCard
    {
        set
        {
            bankCard = value;
            Utilities.setText(lblValue, bankCard.totalValue);
            Utilities.setText(lblPrice, GUIWndBankCard.fixupPriceString(bankCard.priceDisplayed));
            icon.SetSprite(bankIcons[bankCard.productIDShort]);
        }
    }

    static System.Action cka = null;

    void Buy()
    {
        // A Buy before the BankCard setter has run does nothing.
        if (bankCard == null)
            return;

        StoreKit.Instance.Purchase(bankCard.productID, null, () =>
        {
            GUIErrorPopup.ShowLoadingError();
        });
    }
}
