// The running automatic promo (DataCore.autoPromoActions): its offer (AutoPromoInfo), a backup of the pack for the store's grant, and the asset bundle its window comes from.
using System;
using UnityEngine;

public class AutoPromoActions
{
	public AutoPromoInfo info;
	public MiniEventData.Pack packBackup;
	public DateTime startTime = DateTime.MinValue;
	public event Action onBundleLoaded;

	AssetBundle mAssetBundle;

	public AssetBundle assetBundle
	{
		get { return mAssetBundle; }
		set
		{
			mAssetBundle = value;
			if (value != null)
				onBundleLoaded.Fire();
		}
	}

	public MiniEventData.Pack pack { get { return info != null ? info.pack : null; } }
	public string promoName { get { return info != null ? info.promoName : string.Empty; } }
	public string promoTitle { get { return info != null ? info.promoTitle : string.Empty; } }
	public string promoDescription { get { return info != null ? info.promoDescription : string.Empty; } }
	public int promoDiscount { get { return info != null ? info.promoDiscount : 0; } }
	public float promoTime { get { return info != null ? info.promoTime : 0f; } }
	public bool IsInstant { get { return info != null && info.isInstant; } }

	// The pack is kept aside, so a purchase that ends after the offer was cleared is still granted.
	public void SetPromo(AutoPromoInfo info)
	{
		this.info = info;
		startTime = DateTime.MinValue;
		if (info != null && info.pack != null)
			packBackup = info.pack;
	}

	public void ProvideAndShow()
	{
		var p = pack ?? packBackup;
		if (p != null)
			GUIWndPackReceive.ProvideAndShow(p.items);
	}

	public void ClearPromoInfo()
	{
		info = null;
		startTime = DateTime.MinValue;
	}

	// The discounted follow-up of a promo is the running mini event's pack of that name, at that pack's discount.
	public static void GetPromoWithDiscount(string promoName)
	{
		var miniEvent = DataCore.Instance.miniEvent;
		MiniEventData.Pack pack = null;
		if (miniEvent == null || miniEvent.data == null || !miniEvent.data.packs.TryGetValue(promoName, out pack) || pack.discount <= 0)
			return;
		DataCore.Instance.autoPromoActions.SetPromo(new AutoPromoInfo
		{
			pack = pack,
			promoName = promoName,
			promoTitle = Localize.Text(promoName + "_title"),
			promoDescription = Localize.Text(promoName + "_description"),
			promoDiscount = pack.discount,
			promoTime = 3600f,
			isInstant = true
		});
		GUIWndAutoPromoAction.Show(null, true);
	}
}
