// Upgrades and speed-ups (job 10) through the host program, from a copy of the tutorial city.
using System;
using Xunit;

public class UpgradeJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	// The Residence (640 374) pays its rent, then its window upgrades it for 200 coins; the build window finishes the upgrade
	// now for a ruby, and the house, opened, shows level 2.
	[Fact]
	public void AHouseIsUpgradedFromItsWindowAndFinishedNowForARuby()
	{
		string output = city.Job("tap 640 374\nwait 3\ntap 640 374\nwait 1\nscreen\npress btnUpgradeNow\nwait 1\ntap 640 374\nwait 1\n"
			+ "press btnFinishNow\nwait 1\ntap 640 374\nwait 1\ntap 640 374\nwait 1\n");
		int upgraded = output.LastIndexOf("window WndResidenceInfo", StringComparison.Ordinal);
		string before = output.Substring(0, upgraded);
		Assert.Contains("label lblUpgradeCostCoins: \"200\"", before);
		Assert.Equal(Stand.Coins(before) - 200, Stand.Coins(output));
		Assert.Equal(Stand.Rubies(city.next) - 1, Stand.Rubies(output));
		Assert.Contains("label lblLevel: \"2\"", output.Substring(upgraded));
	}
}
