using UnityEngine;

/// <summary>
/// Store variant of the gem card: it shows an offer from gemStoreData with its price in coins or
/// rubies and a buy button, and it hides the arrows. SetData with an entry builds the price, then
/// reuses the base SetData for the stone details. NextStone and PrevStone cycle through the first
/// four store entries, skipping bought ones; entry 0 is always priced in coins.
/// </summary>
public class GemDescriptionCardStore : GemDescriptionCard 
{
    public SpriteButton btnBuy;
    public tk2dTextMesh lblStoneCost;

    public GameObject coinIcon;
    public GameObject rubieIcon;

	protected DataCore.GemStoreEntry entry;

	public void SetData(DataCore.GemStoreEntry entry, bool forCoins)
	{
		this.entry = entry;
        // The coin price is the ruby cost times DataCore.RubiesToCoins; the ruby price is the ruby
        // cost itself.
        price = new Price(forCoins ? MoneyType.COINS : MoneyType.RUBIES, forCoins ? entry.stone.rubiesCost * DataCore.RubiesToCoins : entry.stone.rubiesCost);
        Utilities.setText(lblStoneCost, price.amount);

		coinIcon.SetActive(forCoins);
		rubieIcon.SetActive (! forCoins);
	
		SetData(entry.stone);
        // The base SetData clears isNew, so it is set back to true for store stones.
        stone.isNew = true;
	}

    protected override void SetupArrows()
    {
        if (btnNext != null)
        {
            btnNext.gameObject.SetActive(false);
        }
        if (btnPrev != null)
        {
            btnPrev.gameObject.SetActive(false);
        }
    }

    protected override void NextStone()
    {
        int index = DataCore.Instance.gemStoreData.IndexOf(entry);
        while (true)
        {
            // Wraps over four entries, skipping bought ones; 3 goes to 0.
            index = (index + 1) % 4;
            if (! DataCore.Instance.gemStoreData[index].bought)
            {
                break;
            }
        }
        entry = DataCore.Instance.gemStoreData[index];
        // Only entry 0 is priced in coins.
        SetData(entry, index == 0);
    }

    protected override void PrevStone()
    {
        int index = DataCore.Instance.gemStoreData.IndexOf(entry);
        while (true)
        {
            // Adding 4 keeps the index non-negative; 0 goes to 3.
            index = (index - 1 + 4) % 4;
            if (! DataCore.Instance.gemStoreData[index].bought)
            {
                break;
            }
        }
        entry = DataCore.Instance.gemStoreData[index];
        SetData(entry, index == 0);
    }

	private void BuyStone()
	{
		if (entry == null)
		{
			return;
		}
	
        // When the gem store window is open, its icon for this entry gives the purchase position;
        // otherwise the card's own icon is used.
        var gemstore = WindowsController.Instance.GetIfOpened(Prefabs.WndGemStore) as GUIWndGemStore;

		DataCore.Instance.BuyGemStone(entry, price, gemstore != null ?
		                              Utilities.GuiToWorld(gemstore.GetIconPosition(DataCore.Instance.gemStoreData.IndexOf(entry)))
		                              : Utilities.GuiToWorld(stoneIcon.transform.position));
	
		// Only a completed purchase closes the card, after the store window is told to run Start
		// again.
		if (entry.bought)
		{
			if (gemstore)
			{
				gemstore.SendMessage("Start");
			}
			Close();
		}
	}

}
