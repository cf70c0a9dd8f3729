// Base of the offer pages of the actions roundabout (GUIWndActionsRoundabout): the page's parameters, its close button and the price-string helpers the pages share.
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class ActionsRoundaboutItem : MonoBehaviour
{
	static readonly Regex NumberInPrice = new Regex(@"\d+(?:[.,\s\u00A0]\d{3})*(?:[.,]\d+)?");

	[HideInInspector] public GUIWndActionsRoundabout window;
	[HideInInspector] public bool isMomental;

	public bool IsOnFront { get; set; }

	public abstract void SetData(object param);

	// The number in a store price such as "$4.99" or "149,00 руб."; 0 when there is none.
	public static float GetPriceValue(string price)
	{
		if (string.IsNullOrEmpty(price))
			return 0f;
		var match = NumberInPrice.Match(price);
		if (!match.Success)
			return 0f;
		string number = match.Value.Replace("\u00A0", string.Empty).Replace(" ", string.Empty);
		int last = number.LastIndexOfAny(new[] { '.', ',' });
		// A separator followed by three digits groups thousands; any other one marks the decimals.
		if (last >= 0 && number.Length - last - 1 != 3)
			number = number.Substring(0, last).Replace(".", string.Empty).Replace(",", string.Empty) + "." + number.Substring(last + 1);
		else
			number = number.Replace(".", string.Empty).Replace(",", string.Empty);
		float value;
		return float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
	}

	// The value written in the place of the number of a price string, with its currency sign and decimals.
	public static string makePriceString(float value, string priceTemplate)
	{
		var match = string.IsNullOrEmpty(priceTemplate) ? Match.Empty : NumberInPrice.Match(priceTemplate);
		if (!match.Success)
			return value.ToString("0.##", CultureInfo.InvariantCulture);
		int sep = match.Value.LastIndexOfAny(new[] { '.', ',' });
		int decimals = sep >= 0 && match.Value.Length - sep - 1 != 3 ? match.Value.Length - sep - 1 : 0;
		string number = value.ToString("F" + decimals, CultureInfo.InvariantCulture);
		if (decimals > 0 && match.Value[sep] == ',')
			number = number.Replace('.', ',');
		return priceTemplate.Substring(0, match.Index) + number + priceTemplate.Substring(match.Index + match.Length);
	}

	public void OnCloseBtn()
	{
		if (window != null)
			window.RemoveItem(this);
		else
			CloseItem();
	}

	public void CloseItem()
	{
		if (isMomental)
			MomentalActionClosed();
		Destroy(gameObject);
	}

	// A one-off offer is gone once its page closes.
	protected virtual void MomentalActionClosed()
	{
		isMomental = false;
	}
}
