// The jobs of settings, saves and updates, each through the host program on a copy of the tutorial city.
using Xunit;

public class SettingsJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	[Fact]
	public void TheSettingsTabsOpenAGroupLinkTheFaqAndSupport()
	{
		// The settings, the social tab and its Facebook link, the FAQ tab, then its support button.
		string output = city.Job("tap 418 45\nwait 2\ntap 370 510\nwait 1\ntap 640 510\nwait 1\ntap 460 510\nwait 1\nscreen\ntap 550 510\nwait 2\n");
		Assert.Contains("OpenURL http://facebook.com/AquapolisGame", output);
		string faqTab = output.Substring(output.LastIndexOf("window wndSettings", System.StringComparison.Ordinal));
		Assert.Contains("button btnGetSupport", faqTab);
		Assert.DoesNotContain("button settingSoundCheckBox", faqTab.Substring(0, faqTab.IndexOf("\nhud", System.StringComparison.Ordinal)));
		Assert.Contains("window WndSupport(Clone)", output);
	}
}
