// Production (job 7), selling (job 8) and the storage (job 9) through the host program, from a copy of the tutorial city.
using System;
using System.Linq;
using Xunit;

public class ProductionJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	// A Fishery bought in the store and placed (the camera follows it to 640 360), finished now for a ruby and opened;
	// its first card, Fish, is not researched: its produce button opens the technology window, where fishing is researched
	// (free), and closed, the Fishery's window again with Fish chosen. Fish is produced, the rating's question (the
	// research's) declined by name (a city that is not asked has the quest list's UFO row there), the fish finished now from its production hint (536 423) for a ruby and collected.
	internal const string Fishery = "tap 70 45\nwait 1\ntap 280 510\nwait 0.5\ntap 190 510\nwait 0.5\ntap 100 510\nwait 1\ntap 556 273\nwait 1\n"
		+ "tap 640 360\nwait 1\npress btnFinishNow\nwait 1\ntap 640 395\nwait 2\n"
		+ "tap 640 360\nwait 1\ntap 100 510\nwait 1\npress btnResearch_fishing\nwait 1\nkey Escape\nwait 1\ntap 100 510\nwait 1\npress btnCancel\nwait 1\n"
		+ "tap 536 423\nwait 1\ntap 100 510\nwait 2\ntap 536 423\nwait 2\n";

	// The Fishery's second card, the fish pie, is not researched either: its produce button (190 510) opens the technology
	// window, where fish baking is researched (50 coins), and closed, the Fishery's window with the pie chosen. The pie
	// needs two fish: the one missing is bought for a ruby, the pie produced, and the fish leave the storage. The research
	// ends the quest l2q1: its window, then levels 3 to 5, are closed; the Fishery, tapped while it bakes, shows its profit.
	[Fact]
	public void AFishPieTakesItsFishOutOfTheStorage()
	{
		string output = city.Job(Fishery + "tap 640 360\nwait 1\ntap 730 360\nwait 1\ntap 190 510\nwait 1\nscreen\npress btnResearch_fish_baking\nwait 1\nkey Escape\nwait 1\n"
			+ "screen\ntap 190 510\nwait 1\nscreen\ntap 100 510\nwait 1\ntap 190 510\nwait 1\nscreen\n" + string.Concat(Enumerable.Repeat("tap 100 510\nwait 2.5\n", 4))
			+ "tap 640 360\nwait 1\nscreen\nkey Escape\nwait 1\ntap 157 45\nwait 2\n");
		Assert.Contains("[Analytics] TechnologyLearn(\"Fish\")", output);
		string[] screens = output.Split("\nscene ");
		string technologies = screens[screens.Length - 6], chosen = screens[screens.Length - 5], produced = screens[screens.Length - 3];
		Assert.Contains("window WndAchievements", technologies);
		Assert.Contains("button btnResearch_fish_baking [Research]", technologies);
		Assert.Equal(Stand.Coins(city.next) - 150 - 10, Stand.Coins(technologies));
		Assert.Contains("window WndProcessing", chosen);
		Assert.Contains("button BtnProduce [Buy]: tap 190 510", chosen); // the pie's details
		Assert.Contains("label lbl_count: \"1 / 2\"", output);
		Assert.Contains("window WndQuestComplete", produced);
		Assert.Equal(Stand.Coins(city.next) - 150 - 10 - 50 - 20, Stand.Coins(produced));
		Assert.Equal(Stand.Rubies(city.next) - 3, Stand.Rubies(produced));
		Assert.Contains("label lblRentProfitValue: \"20\"", screens[screens.Length - 2]);
		string storage = output.Substring(output.LastIndexOf("window WndBigStorage", StringComparison.Ordinal));
		Assert.Contains("label textField: \"Wheat lotus\"", storage);
		Assert.DoesNotContain("label textField: \"Fish\"", storage);
	}

	// The resident's product order (a few wheat lotus, 1 held) turned up in the all quests window (every new card turned: the
	// order comes last of up to six); the storage's wheat lotus (its sell window opens once the storage closes), sold: the
	// caution window asks first, and its sell button sells.
	[Fact]
	public void SellingWhatAnOrderNeedsAsksFirst()
	{
		string output = city.Job(QuestJobTests.TurnNewCards
			+ "tap 157 45\nwait 2\ntap 100 510\nwait 1\nkey Escape\nwait 2\n"
			+ "press btnSell\nwait 2\nscreen\npress btnSellProduct\nwait 2\n");
		string caution = output.Substring(output.LastIndexOf("window WndProductSellCaution", StringComparison.Ordinal));
		Assert.Contains("label lblProductCount: \"1/", caution); // the one held of what the order needs
		Assert.Contains("no window open", output.Substring(output.LastIndexOf("\nscene ", StringComparison.Ordinal)));
		Assert.Equal(Stand.Coins(city.next) + 10, Stand.Coins(output));
	}

	// The farm's wheat (5 coins each) fills the 20 cells (it breaks at its tenth harvest and is repaired; its technology's
	// levels are taken); after the land (500 coins) and the Fishery the fish finds the storage full: it stays at the
	// Fishery, and the window that offers 20 cells for 250 coins, with too few coins left, opens the not-enough-money
	// window.
	[Fact]
	public void AFullStorageTakesNothingInAndOffersCells()
	{
		string repair = "tap 765 490\nwait 1\ntap 370 510\nwait 1\n";
		string harvests = SpecialPlacesJobTests.NineHarvests + repair + string.Concat(Enumerable.Repeat(SpecialPlacesJobTests.Harvest, 10))
			+ SpecialPlacesJobTests.TechnologyLevel;
		string output = city.Job(harvests + "tap 675 346\nwait 2\ntap 100 510\nwait 2\n" + Fishery + "screen\npress btnBuy\nwait 1\nkey Escape\nwait 1\n");
		Assert.Contains("window WndStorageFull", output);
		// It shows what the cells lack, on the bank's cards.
		string money = output.Substring(output.LastIndexOf("\nscene ", StringComparison.Ordinal));
		Assert.Contains("window wndNotEnoughMoney", money);
		Assert.Contains("label lblCount: \"" + (250 - Stand.Coins(output)) + "\"", money);
		Assert.Contains("button bankButton [BtnPressed]", money);
		Assert.Equal(Stand.Coins(city.next) - 19 * 5 - 500 - 150 - 10, Stand.Coins(output));
		Assert.Contains(output.Substring(output.LastIndexOf("\nmap", StringComparison.Ordinal)).Split('\n'), l => l.Contains("building Fishery(Clone)") && l.EndsWith("(PRODUCTION_COMPLETE)"));
	}
}
