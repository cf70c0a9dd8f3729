// The black Friday mini event: its packs as promo offers for the promos roundabout, and the pack being bought (kept for the store's grant).
using System.Collections.Generic;

public class BlackFridayEvent
{
	public static MiniEventData.Pack packBackup;
	public static string packBackupName;

	readonly List<string> mPackNames = new List<string>();

	// Called while the event's data is being read, so only the names are kept; the packs are looked up when shown.
	public void GetInfos(List<string> packNames)
	{
		mPackNames.Clear();
		mPackNames.AddRange(packNames);
	}

	public List<AutoPromoInfo> infos
	{
		get
		{
			var result = new List<AutoPromoInfo>();
			var miniEvent = DataCore.Instance.miniEvent;
			if (miniEvent == null || miniEvent.data == null)
				return result;
			foreach (var name in mPackNames)
			{
				MiniEventData.Pack pack;
				if (miniEvent.data.packs.TryGetValue(name, out pack))
					result.Add(new AutoPromoInfo
					{
						pack = pack,
						promoName = name,
						promoTitle = Localize.Text(name + "_title"),
						promoDescription = Localize.Text(name + "_description"),
						promoDiscount = pack.discount
					});
			}
			return result;
		}
	}
}
