/// <summary>
/// Converts a server system bonus into one award for the admin award window. The checks run in a
/// fixed order, so a bonus with both money and rubies becomes a Coins award only and its other
/// fields are dropped. A named gift is looked up as a building, then a collection, then a product.
/// A gift found in none of them, or a bonus with nothing set, gives null.
/// </summary>
public class AdminAwardData
{
	public AdminAwardTypes type;
	public int amount;
	public string giftID;
	public BaseConsumable[] packItems;
	public string packID;

	public static AdminAwardData FromSystemBonus(UserProfile.SystemBonus bonus)
	{
		if (bonus.money > 0)
			return new AdminAwardData() { type = AdminAwardTypes.Coins, amount = bonus.money };

		if (bonus.rubies > 0)
			return new AdminAwardData() { type = AdminAwardTypes.Rubies, amount = bonus.rubies };

		if (bonus.holiday_money > 0)
			return new AdminAwardData() { type = AdminAwardTypes.Holiday, amount = bonus.holiday_money };

		if (bonus.exp > 0)
			return new AdminAwardData() { type = AdminAwardTypes.Xp, amount = bonus.exp };

		if (bonus.wheel_spins > 0)
			return new AdminAwardData() { type = AdminAwardTypes.WheelSpins, amount = bonus.wheel_spins };

		// A Pack is chosen only because packItems is non-null, so an empty array still makes a
		// Pack award with zero items.
		if (bonus.packItems != null)
			return new AdminAwardData() { type = AdminAwardTypes.Pack, packItems = bonus.packItems, packID = bonus.packID };

		if (!Extension.IsNullOrEmpty(bonus.gift))
		{
			if (BuildingData.ObjectByName(bonus.gift) != null)
				return new AdminAwardData() { type = AdminAwardTypes.Building, amount = bonus.gifts_amount, giftID = bonus.gift };

			if (CollectionData.ObjectByName(bonus.gift) != null)
				return new AdminAwardData() { type = AdminAwardTypes.Collection, amount = bonus.gifts_amount, giftID = bonus.gift };

			if (ProductData.ObjectByName(bonus.gift) != null)
				return new AdminAwardData() { type = AdminAwardTypes.Product, amount = bonus.gifts_amount, giftID = bonus.gift };
		}

		return null;
	}
}
