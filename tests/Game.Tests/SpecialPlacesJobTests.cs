// The city's special places as a player reaches them, through the host program from a copy of the tutorial city:
// breakdowns and their repair, hidden places, garbage and flowers, collections, gem stones, the wheel of fortune,
// the ruby farm, the UFO and the secret laboratory.
using System;
using System.Linq;
using Xunit;

public class SpecialPlacesJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	// The farm (at 765 490) makes its 2-second product nine times, each collected: with the tutorial's one, its life is spent
	// and it breaks.
	internal static string NineHarvests => string.Concat(Enumerable.Repeat("tap 765 490\nwait 0.5\ntap 100 510\nwait 2.2\ntap 765 490\nwait 0.7\n", 9));

	// The lines that `screen` printed for the map the last time.
	static string[] Map(string output) => output.Split('\n').Reverse().TakeWhile(l => l != "map").ToArray();

	[Fact]
	public void AFarmBreaksAtItsTenthHarvestAndIsRepairedForRubies()
	{
		string output = city.Job(NineHarvests + "tap 765 490\nwait 1\nscreen\ntap 370 510\nwait 1\n");
		Assert.Contains("window WndBuildingBroken", output);
		Assert.Contains("label textField: \"LEAK\"", output);
		Assert.Contains(Map(output), l => l.Contains("building farm(Clone) at 765 490 (IDLE)"));
		Assert.Equal(int.Parse(Stand.Hud(city.next, "labelRubies").Split('"')[1]) - 2, int.Parse(Stand.Hud(output, "labelRubies").Split('"')[1]));
	}
}
