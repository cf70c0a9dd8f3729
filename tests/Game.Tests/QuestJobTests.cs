// Quests and levels past the tutorial, through the host program: the main quests' chain, the level-ups it brings
// and their rewards, and a city taken by play to the levels that the later places of the game ask for.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// A copy of the tutorial city taken through the main quests past the tutorial, by taps: l2q1 (learn fish baking)
// ends at level 5, l5q1 (buy the land beside the city) at level 64 (the secret laboratory's level); l9q9, the last
// quest (build a house), is then open. Each stage runs against a stand-in of its own, as a job's copy does.
public class LevelCity : IDisposable
{
	// A level-up window closed; the next comes at the game's next check (every 2 s).
	const string NextLevel = "tap 100 510\nwait 2.5\n";

	// From the tutorial city to level 5: the quest's go button to the technology tree (at fish baking), its research, the tree
	// closed, the quest's window, the rating's question declined, then level 3 (its window closed as soon as it is open, the
	// screen shown before and after), 4 and 5.
	internal const string ToFive = "press guiQuest_l2q1\nwait 2\npress button_go_l2q1_task1\nwait 3\npress btnResearch_fish_baking\nwait 2\nkey Escape\nwait 2\n"
		+ "tap 100 510\nwait 3\ntap 190 510\nuntil WindowNewLevel\nscreen\ntap 100 510\nwait 0.5\nscreen\nwait 2\n" + NextLevel + NextLevel;

	public readonly Stand atFive = new Stand(ownServer: true), atTop = new Stand(ownServer: true);
	public readonly string toFive, toTop;

	LevelCity()
	{
		atFive.CopyCity(TutorialCity.Shared.stand.dataFolder);
		toFive = atFive.Play(TutorialCity.Start + ToFive + "screen\nquit\n");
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
	// The all quests window opened from the HUD, its new cards each turned (one of each kind that level 2 brings: at most six), closed.
	internal static readonly string TurnNewCards = "press questPanelIcon\nwait 2\n"
		+ string.Concat(Enumerable.Range(1, 6).Select(n => "press goNewMiniquestIcon " + n + "\nwait 1\n")) + "key Escape\nwait 2\n";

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
	public void TheLastMainQuestIsBuiltFromItsGoButtonAndItsContractIsBoughtAndOpensFromItsIcon()
	{
		// The HUD's quest row, its task's go button to the store, the house bought, placed and opened; then the HUD's
		// contract icon (its turn in its row of icons comes as the contract starts).
		string output = LevelCity.Shared.Job("press guiQuest_l9q9\nwait 2\npress button_go_l9q9_task1\nwait 2\npress button_buy_for_coins\nwait 2\n"
			+ "tap 556 273\nwait 3\ntap 640 395\nwait 3\nscreen\npress button_quest_complete\nwait 3\nscreen\npress btnBig\nwait 2\nscreen\n"
			+ "press GUIIconContract(Clone)\nwait 2\n");
		string[] screens = output.Split("\nscene ");
		string complete = screens[screens.Length - 4], contract = screens[screens.Length - 3], bought = screens[screens.Length - 2];
		string running = screens[screens.Length - 1];
		Assert.Contains("label textField: \"THE CITY'S CONTRACT\"", complete);
		Assert.Contains("label lblProfitValue: \"500\"", complete);
		Assert.Equal(Stand.Coins(complete) + 500, Stand.Coins(contract));
		Assert.Contains("window WndContract", contract);
		// The big contract costs 200 coins and runs for 16 hours.
		Assert.Equal(Stand.Coins(contract) - 200, Stand.Coins(bought));
		Assert.Contains("ContractStart(\"big\")", output);
		Assert.Contains("label lblTimeRemain: \"15:59:5", bought);
		Assert.DoesNotContain("window WndContract", bought);
		Assert.DoesNotContain("guiQuest_l9q9", bought);
		// The icon opens the running contract: its time and its rewards (the big one's rubies too).
		Assert.Contains("window WndContract", running);
		Assert.Contains("label lbl_BackCounter: \"15:59:", running);
		Assert.Contains("label lbl_active_reward_rubies: \"10\"", running);
	}

	[Fact]
	public void ABigProductionQuestIsSplitIntoSubQuestsAndItsTaskIsSkippedForRubies()
	{
		// At level 5 the big harvest (ten wheat lotus, more than three rounds of the city's one farm) asks first for three;
		// its task's skip button, then the quest's window closed (100 510): the next part comes as a sub quest.
		string output = LevelCity.Shared.Job("press guiQuest_l5q2\nwait 2\nscreen\npress buttonSkip\nwait 2\ntap 100 510\nwait 3\n", atLevelFive: true);
		string[] screens = output.Split("\nscene ");
		string task = screens[screens.Length - 2], done = screens[screens.Length - 1];
		Assert.Contains("label lblProgress: \"0/3\"", task);
		Assert.Contains("label lblSkipCost: \"5\"", task);
		Assert.Equal(Stand.Rubies(task) - 5, Stand.Rubies(done));
		Assert.Contains("button guiQuest_l5q2-1 ", done);
		Assert.DoesNotContain("guiQuest_l5q2 ", done);
	}

	[Fact]
	public void TheAllQuestsWindowShowsTheResidentsQuestsCancelsASellOrderWhichARubyRenewsAndTheQuestsRunOut()
	{
		using (var copy = TutorialCity.Shared.Copy())
		{
			// The HUD's mini quest icon; each new quest's card turned, the window opened again to show them, the sell order's
			// cancel button, then the cancelled card's speed-up. Then the garbage (571 394) cleared for its price: the garbage's
			// quest, come by chance at a start's first tick (1 - 0.92^30: at the tutorial's end, at the city's next start, at
			// this one), is done and waits in its card.
			string output = copy.Play(TutorialCity.Start + TurnNewCards
				+ "press questPanelIcon\nwait 2\nscreen\npress goDenied\nwait 2\nscreen\npress goWaitForNewQuest\nwait 2\nscreen\n"
				+ "key Escape\nwait 1\ntap 571 394\nwait 1\ntap 640 360\nwait 1\npress questPanelIcon\nwait 2\nscreen\nquit\n");
			Assert.DoesNotContain("Exception", output);
			string[] screens = output.Split("\nscene ");
			string shown = screens[screens.Length - 4], cancelled = screens[screens.Length - 3], renewed = screens[screens.Length - 2];
			string cleared = screens[screens.Length - 1];
			Assert.Contains("button guiQuest_ReachAndSellProduct_", shown);
			Assert.Contains("button goDenied [DenieQuest]", shown);
			Assert.Contains("AutoquestCancel", output);
			// The card waits for a new order, which a ruby brings at once; the order leaves its resident meanwhile.
			Assert.Contains("label lblNewQuestTimer: \"04:5", cancelled);
			Assert.Contains("label lblSpeedUpCost: \"1\"", cancelled);
			Assert.DoesNotContain("button goDenied", cancelled);
			const string SellOrder = "resident .* quest ReachAndSellProduct_";
			Assert.Matches(SellOrder, shown);
			Assert.DoesNotMatch(SellOrder, cancelled);
			Assert.Contains("AutoquestSpeedUpRegen", output);
			Assert.Equal(Stand.Rubies(cancelled) - 1, Stand.Rubies(renewed));
			Assert.Contains("button goDenied [DenieQuest]", renewed);
			Assert.DoesNotContain("label lblNewQuestTimer", renewed);
			Assert.Matches(SellOrder, renewed);

			Assert.Equal(Stand.Coins(renewed) - 60, Stand.Coins(cleared));
			Match garbage = Regex.Match(cleared, @"button (guiQuest_DestroyGarbage_\d+) ");
			Assert.True(garbage.Success, "no garbage's quest");
			Assert.Contains("label lblCount: \"1/1\"", cleared);

			// The quests' timers run (each an hour or more): the save's time (its header's, as the game reads it) set back
			// so that the shortest timer shown runs out 45 s from now, during the next start (the stand-in's second: no
			// window open), which shows its failure. First the garbage's card there gives its reward (2 coins a level).
			int shortest = Regex.Matches(cleared, "label lblTimer: \"([0-9:]+)\"")
				.Select(m => m.Groups[1].Value.Split(':').Aggregate(0, (seconds, part) => seconds * 60 + int.Parse(part))).Min();
			string save = Path.Combine(copy.dataFolder, "Save.dat"), meta = Path.Combine(copy.dataFolder, "Save.meta.json");
			byte[] data = File.ReadAllBytes(save);
			BitConverter.GetBytes(DateTime.Now.AddSeconds(45 - shortest).ToBinary()).CopyTo(data, 8);
			File.WriteAllBytes(save, data);
			string hash = ALNOMEX.Digest.MD5(ALNOMEX.Digest.MD5(data) + ALNOMEX.Digest.SHA256(data));
			File.WriteAllText(meta, Regex.Replace(File.ReadAllText(meta), "\"hash\":\"\\w+\"", "\"hash\":\"" + hash + "\""));
			string later = copy.Play("wait 1\ntap 510 396\nwait 6\npress questPanelIcon\nwait 2\npress " + garbage.Groups[1].Value + "\nwait 2\nscreen\n"
				+ "press button_quest_complete\nwait 2\nscreen\nkey Escape\nwait 36\nscreen\npress btnOkClose\nwait 1\nscreen\nquit\n");
			Assert.DoesNotContain("Exception", later);
			string[] laterScreens = later.Split("\nscene ");
			string complete = laterScreens[laterScreens.Length - 4], rewarded = laterScreens[laterScreens.Length - 3];
			Assert.Contains("window WndQuestCompleteLight", complete);
			Assert.Contains("label textField: \"CLEAN STREETS\"", complete);
			Assert.Equal(Stand.Coins(complete) + 4, Stand.Coins(rewarded));
			Assert.DoesNotContain(garbage.Groups[1].Value, rewarded);
			Assert.Contains("window GUIWndAutoQuestFailedLight", later);
			Assert.Contains("Close specific window:GUIWndAutoQuestFailedLight", later.Substring(later.LastIndexOf("OnTouchBegin", StringComparison.Ordinal))); // its OK closes it
			Assert.Contains("AutoquestTimeout", later);
		}
	}

}

// Apart, so that its minute runs beside the others.
public class HappinessJobTests
{
	const string Unhappy = "tap 10 710\nwait 1\npress Tools\npress Buildings\npress MakeOneBuildingUnhappy\n";

	// The happy tutorial: the debug menu leaves the Residence with no happiness, which starts it; the house's quest window,
	// its help comic (played over the city), then the house (its rent first). Its upgrade, finished for a ruby and opened,
	// resets the tutorial, which the house, unhappy still, starts again with a new quest: its window, the comic and the house
	// once more, whose help goes to the store's cheapest business. The Cafe, placed by itself where its radius takes in the
	// house, is finished for a ruby and opened, and its happiness, hurried in its window for one more, taken to the house:
	// the tutorial's quest is done. The next start (on the same stand-in) brings the happiness quests, once two houses are
	// left unhappy again, as new cards in the all quests window's second row (its first row turned first), each turned by its
	// own icon.
	[Fact]
	public void TheHappyTutorialEndsWhenABusinessBoughtForTheUnhappyHouseGivesItHappiness()
	{
		using (var copy = TutorialCity.Shared.Copy())
		{
			string output = copy.Play(TutorialCity.Start + QuestJobTests.TurnNewCards + Unhappy + "wait 1\ntap 1000 360\nwait 1\ntap 640 374\nwait 2\nscreen\n"
				+ "press btnShowDialog\nwait 3\ntap 640 360\nwait 8\ntap 640 374\nwait 4\ntap 640 374\nwait 2\nscreen\n"
				+ "press btnUpgradeNow\nwait 1\ntap 640 374\nwait 1\npress btnFinishNow\nwait 1\ntap 640 374\nwait 2\ntap 640 374\nwait 2\nscreen\n"
				+ "press btnShowDialog\nwait 3\ntap 640 360\nwait 8\ntap 640 374\nwait 2\npress btnToStore\nwait 2\nscreen\n"
				+ "press button_buy_for_coins\nwait 2\ntap 535 252\nwait 2\ntap 640 360\nwait 1\npress btnFinishNow\nwait 1\ntap 640 360\nwait 1\n"
				+ "tap 640 360\nwait 1\nscreen\npress btnFinishNow\nwait 1\ntap 640 360\nwait 2\ntap 640 333\nwait 2\nscreen\nkey Escape\nwait 1\n"
				+ Unhappy + "press MakeOneBuildingUnhappy\nwait 1\ntap 1000 360\nwait 1\nquit\n");
			Assert.DoesNotContain("Exception", output);
			string[] screens = output.Split("\nscene ");
			string quest = screens[screens.Length - 6], house = screens[screens.Length - 5], again = screens[screens.Length - 4];
			string store = screens[screens.Length - 3], business = screens[screens.Length - 2], happy = screens[screens.Length - 1];
			Assert.Contains("label textField: \"AN UNHAPPY HOUSE\"", quest);
			Assert.Contains("label lblHappyValue: \"0\"", house);
			// The upgrade's reset dropped the first quest; the new start made the second.
			Assert.Equal(2, Regex.Matches(output.Substring(0, output.IndexOf("HappySpeedup", StringComparison.Ordinal)), @"AutoquestCreate\(miniQuestReachAnyHappiness").Count);
			Assert.Contains("label textField: \"AN UNHAPPY HOUSE\"", again);
			Assert.Contains("label lblTitle: \"Cafe\"", store);
			Assert.Contains("label lbl_buildingsInRadius: \"1\"", business);
			Assert.Equal(Stand.Coins(store) - 150, Stand.Coins(business));
			Assert.Contains("HappySpeedup(\"Cafe\")", output);
			Assert.Equal(Stand.Rubies(business) - 1, Stand.Rubies(happy));
			Assert.Contains("window WndResidenceInfo", happy);
			Assert.Contains("label lblHappyValue: \"50\"", happy);

			// A start's first tick draws each quest by chance (the half-happy house's: 1 - 0.9^30, the tutorial's quest, not yet
			// taken, holding back the unhappy house's): up to three starts.
			const string HappinessQuest = @"AutoquestCreate\(miniQuestReach(Any|Max)Happiness";
			string later = "";
			for (int start = 0; start < 3 && !Regex.IsMatch(later, HappinessQuest); start++)
			{
				later = copy.Play("wait 1\ntap 510 396\nwait 6\nscreen\n" + QuestJobTests.TurnNewCards
					+ "press questPanelIcon\nwait 2\nscreen\nquit\n");
				Assert.DoesNotContain("Exception", later);
			}
			Assert.Matches(HappinessQuest, later);
			string cards = later.Substring(later.LastIndexOf("\nscene ", StringComparison.Ordinal));
			Assert.Matches(@"button guiQuest_Reach(Any|Max)Happiness_\d+ \[ShowQuestInfo\]: tap \d+ 360", cards); // the second row's
			Assert.DoesNotContain("goNewMiniquestIcon", cards);
		}
	}
}
