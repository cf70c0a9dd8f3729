// Quests and levels past the tutorial, through the host program: the main quests' chain, the level-ups it brings
// and their rewards, and a city taken by play to the levels that the later places of the game ask for.
using System;
using System.IO;
using System.Linq;
using Xunit;

// A copy of the tutorial city taken through the main quests past the tutorial, by taps: l2q1 (learn fish baking)
// ends at level 5, l5q1 (buy the land beside the city) at level 64 (the secret laboratory's level); l9q9, the last
// quest (build a house), is then open. Each stage runs against a stand-in of its own, as a job's copy does.
public class LevelCity : IDisposable
{
	// A level-up window closed; the next comes at the game's next check (every 2 s), and a window open for less
	// than 0.3 s (real time) would give no reward.
	const string NextLevel = "tap 100 510\nwait 2.5\n";

	public readonly Stand atFive = new Stand(ownServer: true), atTop = new Stand(ownServer: true);
	public readonly string toFive, toTop;

	LevelCity()
	{
		atFive.CopyCity(TutorialCity.Shared.stand.dataFolder);
		// The technology tree's research, the tree closed, the quest's window, the rating's question declined, then
		// level 3 (shown before and after its window is closed), 4 and 5.
		toFive = atFive.Play(TutorialCity.Start + "tap 331 45\nwait 3\ntap 100 647\nwait 2\nkey Escape\nwait 2\n"
			+ "tap 100 510\nwait 3\ntap 190 510\nwait 2.5\nscreen\ntap 100 510\nwait 0.5\nscreen\nwait 2\n" + NextLevel + NextLevel + "screen\nquit\n");
		atTop.CopyCity(atFive.dataFolder);
		// The territory's banner and its purchase for coins, the quest's window, then the levels 6 to 64.
		toTop = atTop.Play(TutorialCity.Start + "tap 675 346\nwait 2\ntap 100 510\nwait 3\ntap 100 510\nwait 3\n"
			+ string.Concat(Enumerable.Repeat(NextLevel, 59)) + "screen\nquit\n");
	}

	static readonly Lazy<LevelCity> shared = new Lazy<LevelCity>(() =>
	{
		var city = new LevelCity();
		AppDomain.CurrentDomain.ProcessExit += (s, e) => city.Dispose();
		return city;
	});
	public static LevelCity Shared => shared.Value;

	// The taps after the start of a copy of the city at level 64 (or at level 5, where the UFO's level check may
	// still pass), against a new stand-in.
	public string Job(string taps, bool atLevelFive = false, string serverData = null) => TutorialCity.Job((atLevelFive ? atFive : atTop).dataFolder, taps, serverData);

	public void Dispose()
	{
		atFive.Dispose();
		atTop.Dispose();
	}
}

public class QuestJobTests
{
	[Fact]
	public void TheMainQuestsExperienceRaisesTheLevelAndTheLevelUpWindowGivesItsReward()
	{
		var city = LevelCity.Shared;
		Assert.DoesNotContain("Exception", city.toFive + city.toTop);
		string[] screens = city.toFive.Split("\nscene ");
		string shown = screens[screens.Length - 3], closed = screens[screens.Length - 2];
		Assert.Contains("label lbl_levelValue: \"3\"", shown);
		Assert.Contains("label lbl_coinsReward: \"50\"", shown);
		Assert.Contains("label lbl_rubiesReward: \"1\"", shown);
		Assert.Equal(Stand.Coins(shown) + 50, Stand.Coins(closed));
		Assert.Equal(Stand.Rubies(shown) + 1, Stand.Rubies(closed));
		Assert.Contains("label labelLevel: \"5\"", city.toFive);
		Assert.Contains("label labelLevel: \"64\"", city.toTop);
		Assert.Contains("button guiQuest_l9q9", city.toTop);
	}

	[Fact]
	public void TheLastMainQuestIsBuiltFromItsGoButtonAndItsContractIsBought()
	{
		// The HUD's quest row, its task's go button to the store, the house bought, placed and opened.
		string output = LevelCity.Shared.Job("press guiQuest_l9q9\nwait 2\npress button_go_l9q9_task1\nwait 2\npress button_buy_for_coins\nwait 2\n"
			+ "tap 556 273\nwait 3\ntap 640 395\nwait 3\nscreen\npress button_quest_complete\nwait 3\nscreen\npress btnBig\nwait 2\n");
		string[] screens = output.Split("\nscene ");
		string complete = screens[screens.Length - 3], contract = screens[screens.Length - 2], bought = screens[screens.Length - 1];
		Assert.Contains("label textField: \"THE CITY'S CONTRACT\"", complete);
		Assert.Contains("label lblProfitValue: \"500\"", complete);
		Assert.Equal(Stand.Coins(complete) + 500, Stand.Coins(contract));
		Assert.Contains("window WndContract", contract);
		// The big contract costs 200 coins and runs for 16 hours.
		Assert.Equal(Stand.Coins(contract) - 200, Stand.Coins(bought));
		Assert.Contains("ContractStart(\"big\")", bought);
		Assert.Contains("label lblTimeRemain: \"15:59:5", bought);
		Assert.DoesNotContain("window WndContract", bought);
		Assert.DoesNotContain("guiQuest_l9q9", bought);
	}

	[Fact]
	public void TheAllQuestsWindowShowsTheResidentsQuestsAndCancelsASellOrder()
	{
		// The HUD's mini quest icon; each new quest's card turned (at most three: two kinds at level 2), the window
		// opened again to show them, the sell order's cancel button.
		string output = TutorialCity.Shared.Job("press questPanelIcon\nwait 2\npress goNewMiniquestIcon 1\nwait 1\npress goNewMiniquestIcon 2\nwait 1\n"
			+ "press goNewMiniquestIcon 3\nwait 1\nkey Escape\nwait 2\npress questPanelIcon\nwait 2\nscreen\npress goDenied\nwait 2\n");
		string[] screens = output.Split("\nscene ");
		string shown = screens[screens.Length - 2], cancelled = screens[screens.Length - 1];
		Assert.Contains("button guiQuest_ReachAndSellProduct_", shown);
		Assert.Contains("button goDenied [DenieQuest]", shown);
		Assert.Contains("AutoquestCancel", cancelled);
		// The card waits for a new order, which a ruby would bring at once.
		Assert.Contains("label lblNewQuestTimer: \"04:5", cancelled);
		Assert.Contains("label lblSpeedUpCost: \"1\"", cancelled);
		Assert.DoesNotContain("button goDenied", cancelled);
	}

}
