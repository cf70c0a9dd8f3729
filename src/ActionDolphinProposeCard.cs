/*
 * Holds one purchasable card of the offer: its index, length in days, daily coins and rubies,
 * inventory count, helper and protection counts, product id and display prices. A card is built
 * from a server dictionary, from explicit values or from storage. Store and Restore use matching
 * keys, so a stored card comes back unchanged. The display price fields are filled in later by the
 * info parser.
 */
using System;
using System.Collections.Generic;

public sealed class ActionDolphinProposeCard : IInfo
{
	public ActionDolphinProposeCard()
	{
	}

	public ActionDolphinProposeCard(Dictionary<string, object> inDict, int index)
	{
		cardIndex = index;

		// The keys days, weekly_inventory, card.id_full, daily and manufacture_protects are read
		// directly, so a missing one throws; only friend_helps is optional and defaults to 0.
		daysCount = int.Parse( inDict["days"].ToString() );

		itemsCount = int.Parse(inDict["weekly_inventory"].ToString());

		productId = (inDict["card"] as Dictionary<string,object>)["id_full"].ToString();

		friendsHelpCount = 0;
		if (inDict.ContainsKey("friend_helps"))
		{
			friendsHelpCount = int.Parse(inDict["friend_helps"].ToString());
		}

		var days = inDict["daily"] as System.Collections.IList;

		// Only resource entries whose value is money or rubies are used; if several match, the
		// last one wins.
		foreach (Dictionary<string, object> day in days)
		{	
			if (day["type"].ToString() == "resource")
			{
				if (day["value"].ToString() == "money")
				{
					dayCoins = int.Parse(day["count"].ToString());
					// Under the "b" price variant the daily coins are multiplied by 10, so a count
					// of 50 becomes 500.
					if (ABTester.GetValue("price").ToLower().Equals("b"))
					{
						dayCoins *= 10;
					}
				}
				else if (day["value"].ToString() == "rubies")
				{
					dayRubies = int.Parse(day["count"].ToString());
				}
			}
		}


		productionProtectCount = int.Parse(inDict["manufacture_protects"].ToString());
	}


	public ActionDolphinProposeCard(int index, int days, int coins, int rubies, int items, string price)
	{
		cardIndex = index;
		daysCount = days;
		dayCoins = coins;
		dayRubies = rubies;
		itemsCount = items;
		cardPrice = price;
		// Index 0 gets no helps and any other index gets index+1, so index 2 gives 3.
		friendsHelpCount = (index == 0)? 0:index+1;
	}
	
	public int cardIndex{ get; private set; }
	public int daysCount{ get; private set; }
	public string cardPrice{ get; set; }
    public int cardPriceDiscountPercents { get; set; }
    public string strikedPrice { get; set; }
	public int dayCoins{ get; private set; }
	public int dayRubies{ get; private set; }
	public int itemsCount{ get; private set; }
	public int friendsHelpCount{ get; private set; }
	public int productionProtectCount{ get; private set; }
    public string productId { get; private set; }

	public void Store(IInfoStorage storage)
	{
		storage.SetValue("cardIndex", cardIndex);
		storage.SetValue("daysCount", daysCount );
		storage.SetValue("cardPrice", cardPrice );
		storage.SetValue("dayCoins", dayCoins);
		storage.SetValue("dayRubies", dayRubies);
		storage.SetValue("itemsCount", itemsCount);
		storage.SetValue("friendsHelpCount", friendsHelpCount);
		storage.SetValue("productionProtectCount", productionProtectCount);
	    storage.SetValue("productId", productId);
	    storage.SetValue("strikedPrice", strikedPrice);
        storage.SetValue("cardPriceDiscountPercents", cardPriceDiscountPercents);
	}
	
	public void Restore(IInfoStorage storage)
	{
	    cardIndex = storage.GetInt32("cardIndex",0);
	    daysCount = storage.GetInt32("daysCount", 0);		
		// Missing string keys come back as null and missing numbers as 0.
		cardPrice = storage.GetString("cardPrice",null);
		dayCoins = storage.GetInt32("dayCoins", 0);
		dayRubies = storage.GetInt32("dayRubies", 0);
		itemsCount = storage.GetInt32("itemsCount", 0);
		friendsHelpCount = storage.GetInt32("friendsHelpCount", 0);
		productionProtectCount = storage.GetInt32("productionProtectCount", 0);
	    productId = storage.GetString("productId", null);
	    strikedPrice = storage.GetString("strikedPrice", null);
        cardPriceDiscountPercents = storage.GetInt32("cardPriceDiscountPercents", 0);
	}
}
