/// <summary>
/// Static lab tables. TryGiveGatche hands out the fixed prize pack for a room number, and
/// GetRoomNumber maps a tapped grid cell to the room number SelectSector expects.
/// </summary>
public static class LaboratoryData 
{
	/// <summary>
	/// n is the room number from SelectSector. Rooms 30, 35, 38, 41, 50, 52 and 69 pass a pack to
	/// miniEvent.ProvideConsumables and return true; every other number returns false and the
	/// caller draws a random prize instead.
	/// </summary>
	public static bool TryGiveGatche(int n)
	{
		DataCore datacore = DataCore.Instance;
		switch (n) {
		case 30:
			// prizes is declared in this section, but C# scopes it to the whole switch, so the
			// later cases only assign it. Each array is sized to its exact entry count (6 here),
			// so adding a prize means growing the size too.
			BaseConsumable[] prizes = new BaseConsumable[6];
			// Packs open with rubies and immortal_1 gems and end with buildings; this one has
			// three gems and two buildings.
			prizes[0] = new ConsumableRubies(100);
			prizes[1] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.AdditionalProduct); 
			prizes[2] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseHappinessLosing); 
			prizes[3] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseProductionTime);
			prizes[4] = new ConsumableBuilding ("turkey_underwater", 1);
			prizes[5] = new ConsumableBuilding ("Cornucopia", 2);
			
			datacore.miniEvent.ProvideConsumables(prizes);
			return true;
		case 35:
			// The largest pack: 11 entries, with 1000 rubies, five gems and five buildings.
			prizes = new BaseConsumable[11];
			prizes[0] = new ConsumableRubies(1000);
			prizes[1] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.AdditionalProduct);
			prizes[2] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseHappinessLosing);
			prizes[3] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseProductionTime);
			prizes[4] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseRentCollectionTime);
			prizes[5] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.AllwaysGiveTool);
			prizes[6] = new ConsumableBuilding ("Christ", 1);
			prizes[7] = new ConsumableBuilding ("Mayflower", 1);
			prizes[8] = new ConsumableBuilding ("santa_house", 1);
			prizes[9] = new ConsumableBuilding ("easter_h_3",1);
			prizes[10] = new ConsumableBuilding ("d_Big_Ben",1);
			
			datacore.miniEvent.ProvideConsumables(prizes);
			return true;
		case 38:
			// 8 entries: 100 rubies, three gems and four buildings.
			prizes = new BaseConsumable[8];
			prizes[0] = new ConsumableRubies(100);
			prizes[1] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.AdditionalProduct);
			prizes[2] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseHappinessLosing);
			prizes[3] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseProductionTime);
			prizes[4] = new ConsumableBuilding ("ghost_lighthouse", 1);
			prizes[5] = new ConsumableBuilding ("ghost_tree", 1);
			prizes[6] = new ConsumableBuilding ("witcher_cauldron", 1);
			prizes[7] = new ConsumableBuilding ("scarecrow", 1);
			
			datacore.miniEvent.ProvideConsumables(prizes);
			return true;
		case 41:
			prizes = new BaseConsumable[7];
			prizes[0] = new ConsumableRubies(100);
			prizes[1] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.AdditionalProduct);
			prizes[2] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseHappinessLosing);
			prizes[3] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseProductionTime);
			prizes[4] = new ConsumableBuilding ("Olympic_flame", 1);
			prizes[5] = new ConsumableBuilding ("Olympian_disk", 1);
			prizes[6] = new ConsumableBuilding ("Olympian_spear", 1);
			
			datacore.miniEvent.ProvideConsumables(prizes);
			return true;
		case 50:
			prizes = new BaseConsumable[8];
			prizes[0] = new ConsumableRubies(100);
			prizes[1] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.AdditionalProduct);
			prizes[2] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseHappinessLosing);
			prizes[3] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseProductionTime);
			prizes[4] = new ConsumableBuilding ("christmas_fair", 1);
			prizes[5] = new ConsumableBuilding ("christmas_fir_tree", 1);
			prizes[6] = new ConsumableBuilding ("snowman", 1);
			prizes[7] = new ConsumableBuilding ("snow_fish", 1);
			
			datacore.miniEvent.ProvideConsumables(prizes);
			return true;
			//сиднейская опера
		case 52:
			prizes = new BaseConsumable[7];
			prizes[0] = new ConsumableRubies(100);
			prizes[1] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.AdditionalProduct);
			prizes[2] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseHappinessLosing);
			prizes[3] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseProductionTime);
			prizes[4] = new ConsumableBuilding ("Sydney_Opera_House", 1);
			prizes[5] = new ConsumableBuilding ("tv_studio", 1);
			prizes[6] = new ConsumableBuilding ("roundabout", 1);
			
			datacore.miniEvent.ProvideConsumables(prizes);
			return true;
			//паска лаборатории
		case 69:
			prizes = new BaseConsumable[8];
			prizes[0] = new ConsumableRubies(100);
			prizes[1] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.AdditionalProduct);
			prizes[2] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseHappinessLosing);
			prizes[3] = new ConsumableGem(GemsData.GemClass.immortal_1, GemsData.PropertyType.DecreaseProductionTime);
			prizes[4] = new ConsumableBuilding ("easter_h_1", 1);
			prizes[5] = new ConsumableBuilding ("easter_h_2", 1);
			prizes[6] = new ConsumableBuilding ("d_easter_chick", 1);
			prizes[7] = new ConsumableBuilding ("d_easter_rabbit", 1);
			
			datacore.miniEvent.ProvideConsumables(prizes);
			return true;
		}
		
		// Returning false tells DeliverPrizeToUser to use its random prize.
		return false;
	}

	/// <summary>
	/// GetLength(1) is the column count and GetLength(0) the row count, both 13. Coordinates
	/// outside them, such as the row -1 from a tap at the very top edge, return null.
	/// </summary>
	public static int? GetRoomNumber(int x, int y)
	{
		if (x < 0 || x >= roomsBtns.GetLength(1) || y < 0 || y >= roomsBtns.GetLength(0))
		{
			return null;
		}
		else return roomsBtns [y, x];
	}
	
	/// <summary>
	/// Indexed [row, column] with row 0 at the top. Every cell holds a room number, and a room
	/// spanning several cells repeats its number in each, so a tap anywhere on it selects the same
	/// room. For example, row 0 columns 5 and 6 and row 1 column 5 are all room 4.
	/// </summary>
	private static readonly int[,] roomsBtns =
	{
		{ 1,  2,  2,  3,  3,  4,  4,  5,  6,  6,  7,  7,  8 },
		{ 9,  9, 10, 11, 11,  4, 12, 13, 13, 14, 14,  7,  8 },
		{ 9, 15, 16, 16, 17, 18, 12, 19, 13, 28, 20, 29, 21 },
		{22, 15, 23, 23, 24, 25, 26, 27, 27, 28, 30, 29, 31 },
		{22, 32, 33, 34, 24, 35, 26, 36, 36, 37, 38, 39, 31 },
		
		{40, 32, 42, 43, 43, 44, 45, 46, 47, 48, 49, 39, 50 },
		{40, 41, 42, 53, 44, 44, 45, 47, 47, 48, 49, 51, 52 },
		{54, 55, 55, 53, 56, 57, 58, 59, 60, 61, 61, 62, 63 },
		{54, 64, 65, 66, 56, 67, 68, 69, 60, 70, 62, 62, 63 },
		{71, 64, 72, 66, 73, 67, 68, 74, 74, 82, 75, 83, 76 },
		
		{71, 77, 78, 78, 79, 79, 80, 80, 81, 82, 82, 83, 91 },
		{92, 84, 85, 85, 86, 86, 87, 88, 88, 89, 89, 90, 91 },
		{92, 93, 93, 94, 95, 95, 87, 96, 97, 97, 98, 90, 99 },
	};
}
