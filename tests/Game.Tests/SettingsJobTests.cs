// The jobs of settings, saves and updates, each through the host program on a copy of the tutorial city.
using System;
using System.IO;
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

	// A copy of the city, changed by change (given its data folder), started against a stand-in of its own.
	string Changed(Action<string> change, string commands)
	{
		using (var copy = new Stand(ownServer: true))
		{
			Directory.CreateDirectory(copy.dataFolder);
			foreach (string file in Directory.GetFiles(city.stand.dataFolder))
				File.Copy(file, Path.Combine(copy.dataFolder, Path.GetFileName(file)));
			change(copy.dataFolder);
			return copy.Play(commands + "screen\nquit\n");
		}
	}

	[Fact]
	public void ADamagedSaveFallsBackToTheBackupSave()
	{
		string output = Changed(folder =>
		{
			byte[] save = File.ReadAllBytes(Path.Combine(folder, "Save.dat"));
			save[save.Length / 2] ^= 0xff;
			File.WriteAllBytes(Path.Combine(folder, "Save.dat"), save);
		}, "wait 1\ntap 510 396\nwait 6\n");
		Assert.Contains("Error: Bad CRC32 in Save.dat", output);
		Assert.Contains("new game: False", output);
		Assert.Equal(Stand.Coins(city.next), Stand.Coins(output));
	}
}
