/*
 * Fills one gem store slot from a store entry. An unbought entry shows the stone's icon, name,
 * size and price in coins or rubies. A bought entry instead shows the second group with the name
 * and size, and hides its stone icon. Both groups share a destination sprite chosen from the
 * stone's building type, with a phone suffix on phone devices. The stored entry is later passed to
 * the open gem store window when info is requested.
 */
using UnityEngine;

public class GemStoreSlot : MonoBehaviour 
{
	public GameObject grpGemStone;
	public tk2dSprite stoneIcon;
	public tk2dSprite destinationIcon;
	public tk2dTextMesh lblStoneName;
	public tk2dTextMesh lblStoneSize;
	public tk2dTextMesh lblStoneCost;
	public GameObject coinIcon;
	public GameObject rubieIcon;

	public GameObject grpNeedRefresh;
	public tk2dSprite stoneIconBought;
	public tk2dSprite destinationIconBought;
	public tk2dTextMesh lblStoneNameBought;
	public tk2dTextMesh lblStoneSizeBought;

	DataCore.GemStoreEntry entry;
	
	public void SetData(DataCore.GemStoreEntry entry, bool forCoins)
	{
		this.entry = entry;

		// The two groups are toggled opposite to each other, so exactly one of them is visible
		// after this call.
		grpGemStone.SetActive(!entry.bought);
		grpNeedRefresh.SetActive(entry.bought);

		if(!entry.bought)
		{
			entry.stone.SetIcon(stoneIcon, true);

			Utilities.setText(lblStoneName, entry.stone.LocalizedName);
			Utilities.setText(lblStoneSize, entry.stone.LocalizedSize);

			coinIcon.SetActive(forCoins);
			rubieIcon.SetActive(!forCoins);
			// The coin price is the ruby cost multiplied by DataCore.RubiesToCoins; for example, 5
			// rubies at a rate of 100 shows 500.
			if(forCoins)
				Utilities.setText(lblStoneCost, entry.stone.rubiesCost*DataCore.RubiesToCoins);
			else
				Utilities.setText(lblStoneCost, entry.stone.rubiesCost);
		}
		else
		{
			stoneIconBought.gameObject.SetActive(false);

			Utilities.setText(lblStoneNameBought, entry.stone.LocalizedName);
			Utilities.setText(lblStoneSizeBought, entry.stone.LocalizedSize);
		}

		string iconName = null;
		// The same sprite name goes to both destination icons, so each group shows the same
		// building-type marker.
		switch(entry.stone.AvailableBuildingType)
		{
		case BuildingTypeEnum.RESIDENCE:
			iconName = "HouseIcon";
			break;
		case BuildingTypeEnum.BUSINESS:
			iconName = "JoyIcon";
			break;
		case BuildingTypeEnum.PRODUCTION:
			iconName = "FactoryIcon";
			break;
		case BuildingTypeEnum.DECOR:
			iconName = "DecorIcon";
			break;
		default:
			destinationIcon.gameObject.SetActive(false);
			iconName = string.Empty;
			break;
		}
		if(Utilities.isDevicePhone())
		{
			iconName += "_phone";
		}
		destinationIcon.SetSprite(iconName);
		destinationIconBought.SetSprite(iconName);
	}

	void ShowInfo()
	{
		GUIWndGemStore wnd = WindowsController.Instance.GetIfOpened(Prefabs.WndGemStore) as GUIWndGemStore;
		if (wnd)
		{
			wnd.ShowStoneInfo(entry);
		}
	}
}
