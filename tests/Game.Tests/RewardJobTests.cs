// The rewards and offers that the server hands out (jobs 20, 22, 29, 30, 37 and 38), each run through the host on a copy
// of the city taken through the tutorial (TutorialCity.Job), against a stand-in that takes no payments.
using System.Linq;
using Xunit;

public class RewardJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	// The last `screen`'s part from its first line to the HUD (the open windows).
	static int Rubies(string output) => int.Parse(Stand.Hud(output, "labelRubies").Split('"')[1]);

	static string Windows(string output) => output.Substring(output.LastIndexOf("\nscene ", System.StringComparison.Ordinal)).Split("\nhud\n")[0];

	[Fact]
	public void TheDailyBonusOfDayOneIsTakenFromItsHudIcon()
	{
		string output = city.Job("tap 1201 120\nwait 3\nscreen\ntap 100 510\nwait 4\n");
		Assert.Contains("label lblCaption: \"DAY 12\"", output); // the stand-in's twelve days, shown before the tap
		Assert.Equal(Stand.Coins(city.next) + 100, Stand.Coins(output));
		Assert.Contains("no window open", Windows(output));
		Assert.NotNull(Stand.Hud(output, "lblTimer")); // the time to the next day's bonus
	}

	[Fact]
	public void AnAdminAwardOfRubiesIsTakenAfterTheWelcomeGift()
	{
		// The friends button shows the server's awards one after the other: the welcome gift's coins, then the rubies.
		string output = city.Job("tap 592 45\nwait 2\ntap 100 510\nwait 3\nscreen\ntap 100 510\nwait 3\n");
		Assert.Contains("label txtMessage: \"Rubies for the mayor\"", output);
		Assert.Contains("label txtValue: \"3\"", output);
		Assert.Equal(Rubies(city.next) + 3, Rubies(output));
	}
}
