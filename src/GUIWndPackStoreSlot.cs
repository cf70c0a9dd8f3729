// One pack of the mini-event pack store: its items, its discount and its price, bought through the bank card the pack names; also loads the event's pack icon.
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// One pack slot of the pack store. SetData stores the pack, writes its items, discount and price,
/// and turns a press of the button into the OnBuy event for the store window. The static methods
/// build and download the event's pack icon.
/// </summary>
public class GUIWndPackStoreSlot : MonoBehaviour
{
	public tk2dTextMesh lblItems;
	public tk2dTextMesh lblPrice;
	public tk2dTextMesh lblDiscount;
	public Renderer picture;
	public SpriteButton btnBuy;

	public string packName { get; private set; }
	public MiniEventData.Pack pack { get; private set; }
	public event Action<GUIWndPackStoreSlot> OnBuy;

	public static string GetIconUrl(MiniEvent miniEvent)
	{
		// The URL is built from the event's name and a fixed file name.
		return GameUris.GetImageUrl(miniEvent.data.name, "pack_icon.png");
	}

	public static void DownloadIcon(MiniEvent miniEvent, MonoBehaviour owner, Action<Texture2D> onComplete)
	{
		if (miniEvent == null || miniEvent.data == null)
		{
			// Without event data, the callback gets null and nothing is downloaded.
			onComplete.Fire(null);
			return;
		}
		// The downloader gets the owner, the URL and a cache file name that differs per event.
		new CachedImageDownloader(owner, GetIconUrl(miniEvent), "MiniEvent_" + miniEvent.data.name + "_pack_icon.png", onComplete);
	}

	public void SetData(string packName, MiniEventData.Pack pack)
	{
		this.packName = packName;
		this.pack = pack;
		if (lblItems != null)
			Utilities.setText(lblItems, string.Join(", ", pack.items.Select(i => i.count + " " + i.resName).ToArray()));
		if (lblDiscount != null)
			Utilities.setText(lblDiscount, "-" + pack.discount + "%");
		var card = pack.price is ConsumableBankCard ? ((ConsumableBankCard)pack.price).GetCard() : null;
		if (lblPrice != null)
			Utilities.setText(lblPrice, card != null ? GUIWndBankCard.fixupPriceString(card.priceDisplayed) : pack.price.count.ToString());
		if (btnBuy != null)
			btnBuy.onRelease = () => OnBuy.Fire(this);
	}
}
