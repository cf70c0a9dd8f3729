// The jobs of settings, saves and updates, each through the host program on a copy of the tutorial city.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class SettingsJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	[Fact]
	public void TheSettingsTabsOpenAGroupLinkTheFaqAndSupport()
	{
		// The settings, the social tab and its Facebook link, its VK groups shown and their two links (the first signs in
		// to VK), the FAQ tab, then its support button.
		string output = city.Job("tap 418 45\nwait 2\ntap 370 510\nwait 1\ntap 640 510\nwait 1\ntap 640 360\nwait 1\ntap 730 360\nwait 2\n"
			+ "tap 820 360\nwait 2\ntap 460 510\nwait 1\nscreen\ntap 550 510\nwait 2\n");
		Assert.Contains("OpenURL http://facebook.com/AquapolisGame", output);
		Assert.Contains("OpenURL http://vk.com/aqua_polis", output);
		Assert.Contains("OpenURL http://vk.com/vkgames", output);
		string faqTab = output.Substring(output.LastIndexOf("window wndSettings", System.StringComparison.Ordinal));
		Assert.Contains("button btnGetSupport", faqTab);
		Assert.DoesNotContain("button settingSoundCheckBox", faqTab.Substring(0, faqTab.IndexOf("\nhud", System.StringComparison.Ordinal)));
		Assert.Contains("window WndSupport(Clone)", output);
	}

	// What the play before the change printed.
	string firstPlay;

	// A copy of the city against a stand-in of its own: played first with before (if given), changed by change (given
	// its data folder), then played with commands, after which after sees the folder.
	string Changed(Action<string> change, string commands, string before = null, Action<string> after = null, string serverData = null)
	{
		using (var copy = new Stand(ownServer: true, serverData))
		{
			copy.CopyCity(city.stand.dataFolder);
			if (before != null) firstPlay = copy.Play(before + "quit\n");
			change(copy.dataFolder);
			string output = copy.Play(commands + "screen\nquit\n");
			after?.Invoke(copy.dataFolder);
			return output;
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

	[Fact]
	public void TheCloudSavesQuestionReloadsTheServersCityWhenTheCloudIsChosen()
	{
		// The copy collects the Residence's rent (10 coins), which turns the HUD's cloud save button on: pressed, it stores
		// the save in the cloud. The copy then takes the server's welcome gift and stores its save at its end; then its save
		// goes back to the city's, as on a device that stored it before the server's (its session count 0): the next start
		// asks which save to keep.
		string output = Changed(folder =>
		{
			string meta = Path.Combine(folder, "Save.meta.json"), played = File.ReadAllText(meta);
			foreach (string file in new[] { "Save.dat", "BackSave.dat", "Save.meta.json" })
				File.Copy(Path.Combine(city.stand.dataFolder, file), Path.Combine(folder, file), true);
			string restored = Regex.Replace(File.ReadAllText(meta), "\"sessions\":\\d+", "\"sessions\":0");
			// The user of this stand-in (the copy's first start made it) stays.
			foreach (Match user in Regex.Matches(played, "\"(Key|userIDmeta)\":\"\\w+\""))
				restored = Regex.Replace(restored, "\"" + user.Groups[1].Value + "\":\"\\w+\"", user.Value);
			File.WriteAllText(meta, restored);
		}, "wait 1\ntap 510 396\nwait 6\nscreen\ntap 190 510\nwait 8\n",
			"wait 1\ntap 510 396\nwait 6\ntap 1200 700\nwait 2\ntap 640 374\nwait 1.5\npress GUISaveProgress\nwait 3\ntap 592 45\nwait 2\ntap 100 510\nwait 3\n");
		const string Pressed = "[Analytics] ProcessStep(\"GUISaveProgress\", \"Pressed\", null)";
		Assert.Contains(Pressed, firstPlay);
		string pressed = firstPlay.Substring(firstPlay.IndexOf(Pressed, StringComparison.Ordinal));
		Assert.Contains("[Analytics] GameSaveTriggered", pressed.Substring(0, pressed.IndexOf("OnTouchBegin", StringComparison.Ordinal)));
		Assert.Contains("label cloudCoins: \"" + (Stand.Coins(city.next) + 510) + "\"", output);
		Assert.Equal(Stand.Coins(city.next) + 510, Stand.Coins(output));
	}

	[Fact]
	public void AStartDownloadsTheServersContentBundleAndKeepsItInTheEnginesCache()
	{
		string[] cached = null;
		string output = Changed(folder => { }, "wait 1\ntap 510 396\nwait 6\n",
			after: folder => cached = Directory.GetFiles(Path.Combine(folder, "UnityCache"), "faq", SearchOption.AllDirectories));
		Assert.Contains("[AssetBundleLoader] RefreshAssets: content version 2, 2 assets", output);
		Assert.Single(cached);
	}

	[Fact]
	public void ASaveOfANewerVersionStopsTheStartAtTheMandatoryUpdateWhoseButtonOpensTheStore()
	{
		// Both save files as a newer version of the game writes them: a save format above this version's, with their
		// hashes in the metadata.
		string output = Changed(folder =>
		{
			string meta = File.ReadAllText(Path.Combine(folder, "Save.meta.json"));
			foreach (var file in new[] { ("Save.dat", "hash"), ("BackSave.dat", "hashBackup") })
			{
				byte[] save = File.ReadAllBytes(Path.Combine(folder, file.Item1));
				BitConverter.GetBytes((int)StateFormat.Last + 1).CopyTo(save, 4);
				File.WriteAllBytes(Path.Combine(folder, file.Item1), save);
				string hash = ALNOMEX.Digest.MD5(ALNOMEX.Digest.MD5(save) + ALNOMEX.Digest.SHA256(save));
				meta = Regex.Replace(meta, "\"" + file.Item2 + "\":\"\\w+\"", "\"" + file.Item2 + "\":\"" + hash + "\"");
			}
			File.WriteAllText(Path.Combine(folder, "Save.meta.json"), meta);
		}, "wait 1\ntap 510 396\nwait 6\nscreen\ntap 100 510\nwait 1\n");
		Assert.Contains("Cannot load scene data version 19 (maximum supported is 18)", output);
		Assert.Contains("window WndMandatoryUpdate(Clone)", output);
		Assert.Contains("OpenURL https://play.google.com/store/apps/details", output);
		Assert.DoesNotContain("NullReferenceException", output);
	}

	[Fact]
	public void AnUpdateInTheServersNewsIsItsFirstPageWhoseButtonOpensTheStore()
	{
		// The stand-in's data announcing a newer version (its news' update).
		string data = Path.GetTempFileName();
		var server = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "server-data.json")));
		server["update"] = System.Text.Json.Nodes.JsonNode.Parse("{\"date\":1765843200,\"header\":\"Version 1.1\",\"text\":[\"New buildings\"],\"image\":\"news.png\",\"update_required\":0}");
		File.WriteAllText(data, server.ToJsonString());
		string output = Changed(folder => { }, "wait 1\ntap 510 396\nwait 6\nscreen\npress updateButton\nwait 2\n", serverData: data);
		File.Delete(data);
		Assert.Contains("label label: \"Version 1.1\"", output);
		Assert.Contains("button button [ButtonClick]: off screen", output); // the news' pages after it
		Assert.Contains("OpenURL https://play.google.com/store/apps/details", output);
		Assert.Contains("no window open", output);
	}
}
