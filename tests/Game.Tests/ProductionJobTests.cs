// Production (job 7) and the storage (job 9) through the host program, from a copy of the tutorial city.
using System;
using System.Linq;
using Xunit;

public class ProductionJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	// A Fishery bought in the store and placed (the camera follows it to 640 360), finished now for a ruby and opened;
	// its first card, Fish, is produced, finished now from its production hint (536 423) for a ruby and collected.
	internal const string Fishery = "tap 70 45\nwait 1\ntap 280 510\nwait 0.5\ntap 190 510\nwait 0.5\ntap 100 510\nwait 1\ntap 556 273\nwait 1\n"
		+ "tap 640 360\nwait 1\npress btnFinishNow\nwait 1\ntap 640 395\nwait 2\n"
		+ "tap 640 360\nwait 1\ntap 100 510\nwait 1\ntap 536 423\nwait 1\ntap 100 510\nwait 2\ntap 536 423\nwait 2\n";

	// The Fishery's second card, the fish pie, needs two fish: the one missing is bought for a ruby, the pie produced,
	// and the fish leave the storage; the Fishery, tapped while it bakes, shows its profit.
	[Fact]
	public void AFishPieTakesItsFishOutOfTheStorage()
	{
		string output = city.Job(Fishery + "tap 640 360\nwait 1\ntap 730 435\nwait 1\ntap 190 510\nwait 1\nscreen\ntap 100 510\nwait 1\n"
			+ "tap 190 510\nwait 1\ntap 640 360\nwait 1\nscreen\nkey Escape\nwait 1\ntap 157 45\nwait 2\n");
		Assert.Contains("label lbl_count: \"1 / 2\"", output);
		Assert.Contains("label lblRentProfitValue: \"20\"", output);
		Assert.Equal(Stand.Coins(city.next) - 150 - 10 - 20, Stand.Coins(output));
		Assert.Equal(Stand.Rubies(city.next) - 3, Stand.Rubies(output));
		string storage = output.Substring(output.LastIndexOf("window WndBigStorage", StringComparison.Ordinal));
		Assert.Contains("label textField: \"Wheat lotus\"", storage);
		Assert.DoesNotContain("label textField: \"Fish\"", storage);
	}

	// The farm's wheat (5 coins each) fills the 20 cells (it breaks at its tenth harvest and is repaired); after the land
	// (500 coins) and the Fishery the fish finds the storage full: it stays at the Fishery, and the window that offers 20
	// cells for 250 coins, with too few coins left, opens the not-enough-money window.
	[Fact]
	public void AFullStorageTakesNothingInAndOffersCells()
	{
		string repair = "tap 765 490\nwait 1\ntap 370 510\nwait 1\n";
		string harvests = SpecialPlacesJobTests.NineHarvests + repair + string.Concat(Enumerable.Repeat(SpecialPlacesJobTests.Harvest, 10));
		string output = city.Job(harvests + "tap 675 346\nwait 2\ntap 100 510\nwait 2\n" + Fishery + "screen\npress btnBuy\nwait 1\nkey Escape\nwait 1\n");
		Assert.Contains("window WndStorageFull", output);
		Assert.Contains("window wndNotEnoughMoney", output.Substring(output.LastIndexOf("\nscene ", StringComparison.Ordinal)));
		Assert.Equal(Stand.Coins(city.next) - 19 * 5 - 500 - 150 - 10, Stand.Coins(output));
		Assert.Contains(output.Substring(output.LastIndexOf("\nmap", StringComparison.Ordinal)).Split('\n'), l => l.Contains("building Fishery(Clone)") && l.EndsWith("(PRODUCTION_COMPLETE)"));
	}
}
