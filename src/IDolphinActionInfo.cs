/*
 * Info for a dolphin action offer, all settable: friend help, the action type index, production
 * protection, coin and ruby amounts, day progress with remaining time, and the chest reward list.
 */
using System.Collections.Generic;

public interface IDolphinActionInfo : IInfo
{
	int friendsHelp { get; set; }

	int actionTypeIndex { get; set; }

	bool productionProtectPresent { get; set; }
	int productionProtect { get; set; }

	int coins { get; set; }
	int rubies { get; set; }

	int day { get; set; }
	int daysLeft { get; set; }
	float timeRemain { get; set; }
	int totalDays { get; set; }

	List<RewardItem> chestInventory { get; set; }
}
