// The social jobs as a player reaches them, through the host program from a copy of the tutorial city: friends' help
// with a broken building and invites, the settings' account rows, posts, achievements, rating the app and a new game
// on another account.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class SocialJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	// The friends button: the server's seven awards taken, then Facebook joined from the connect window (the list opens);
	// each window comes with the server's reply.
	internal static readonly string Awards = "tap 592 45\n" + string.Concat(Enumerable.Repeat("until wndAdminAward\ntap 100 510\n", 7));
	static readonly string FacebookFromFriends = Awards + "until btnFBLogin\ntap 100 510\nuntil wndSocialFriends\n";
	// The settings window's social tab, and Facebook's row's login.
	const string FacebookFromSettings = "tap 418 45\nwait 2\ntap 370 510\nwait 1\ntap 370 435\nwait 4\n";
	// The technology window's research of fish baking (below the holiday's egg painting, fishing and farming), its window
	// closed, then the quest that it completes.
	const string Research = "tap 331 45\nwait 3\ntap 100 716\nwait 2\nkey Escape\nwait 2\nkey Escape\nwait 2\n";

	// The research's quest brings levels 3 to 5: their windows closed one by one (the game checks every 2 s).
	const string LevelsThreeToFive = "tap 100 510\nwait 2.5\ntap 100 510\nwait 2.5\ntap 100 510\nwait 2.5\n";

	// What `screen` printed the last time and the time before.
	static string Last(string output, int back = 0) =>
		output.Split(new[] { "scene Loading" }, StringSplitOptions.None).Reverse().ElementAt(back);

	[Fact]
	public void TheBotsHelpRepairsABrokenFarmWhichIsSharedThen()
	{
		// The broken farm's ask button (once the server has counted the helps), the friends list's help from the bot (once
		// the list has come) and the window that it repairs.
		string output = city.Job(FacebookFromFriends + "key Escape\nwait 1\n" + SpecialPlacesJobTests.NineHarvests
			+ "tap 765 490\nuntil btnAsk\npress btnAsk\nwait 2\nkey Escape\nwait 1\ntap 592 45\nuntil btnConfirmHelp\npress btnConfirmHelp\n"
			+ "until wndRepairedByFriends\nscreen\ntap 100 510\nwait 3\n");
		Assert.Contains("[GameFriendsManager] friends.helpFix.request", output);
		Assert.Contains("[Analytics] ReportSocialCardPosted(\"8\", \"fb\")", output); // the server's helpfix_need card
		Assert.Contains("window wndRepairedByFriends", Last(output, 1));
		Assert.Contains("building farm(Clone) at 765 490 (IDLE)", Last(output));
		Assert.Contains("[Analytics] ReportSocialCardPosted(\"9\", \"fb\")", output); // helpfix_done
		Assert.Contains("[Analytics] Achievement(\"first_fix\"", output);
	}

	// Facebook joined from the player's card in the list (the connect window closed), then the help panel's ask and the holiday
	// panel's (each posts the server's helpfix_need card), the invite tab's button (at Invite after that login, as after the
	// tab's own), then a blank invite card's: each sends the friends picked. Then, in Russian, VK joined from the connect
	// window (its reward): its tab's invite button opens VK's list of friends to invite, whose friend's button invites; a
	// later start finds VK still joined.
	[Fact]
	public void AnInviteIsSentToTheFriendsPickedOnFacebookAndOnVKAndTheListComesBackWithTheBotAtItsLevel()
	{
		string output = city.Job(Awards + "until btnFBLogin\ntap 1200 700\nuntil btnConnect\npress btnConnect\nuntil btnInvite\npress askButton\nwait 2\npress btnAskHelp\nwait 2\npress goInvite\nwait 3\npress btnInvite\nwait 3\n");
		Assert.Contains("[GameFriendsManager] friends.helpFix.requestRemind", output);
		Assert.Equal(2, output.Split("[Analytics] ReportSocialCardPosted(\"8\", \"fb\")").Length - 1);
		Assert.Equal(2, output.Split("[GameFriendsManager] friends.invite").Length - 1);
		Assert.Contains("window wndSocialFriends", Last(output));
		Assert.DoesNotContain("window loading", Last(output));
		// Only the blank invite cards invite: the player's card and the bot's show no invite button.
		Assert.Equal(Last(output).Split("label txtSocialName: \" \"").Length, Last(output).Split("button btnInvite [Invite]").Length);
		// The bot's level as the server gives it (10), read back from the experience that the game makes of it.
		Assert.Contains("label txtSocialName: \"Bot \"\n  label txtLevel: \"10\"", Last(output));
		using (var stand = city.Copy())
		{
			string vk = stand.Play(TutorialCity.Start + "tap 418 45\nuntil wndSettings\npress lang_ru\nwait 2\nkey Escape\nwait 1\n" + Awards
				+ "until btnVKLogin\nscreen\npress btnVKLogin\nuntil goInvite\npress goInvite\nwait 3\npress btnInvite\nwait 3\nscreen\nquit\n");
			string later = stand.Play("wait 1\ntap 510 396\nwait 6\nscreen\nquit\n");
			Assert.DoesNotContain("Exception", vk + later);
			Assert.Contains("social.relateAccount2 social_net=vk", vk);
			Assert.Equal(Stand.Rubies(Last(vk, 1)) + 5, Stand.Rubies(vk));
			Assert.Contains("label txtInfo: \"Friend\\n100000000000002\"", vk);
			Assert.Equal(1, vk.Split("[GameFriendsManager] friends.invite").Length - 1);
			Assert.Contains("SocialRelation: OnLoginInternal: is silent login of vk", later);
			Assert.Equal(Stand.Rubies(vk), Stand.Rubies(later));
		}
	}

	[Fact]
	public void TheSettingsRowLogsInToFacebookWithItsRewardAndOutAgain()
	{
		string output = city.Job(FacebookFromSettings + "screen\ntap 460 435\nwait 2\n");
		Assert.Contains("label userName: \"Local Player\"", Last(output, 1));
		Assert.Contains("button logOut [Logout]: tap 460 435", Last(output, 1));
		Assert.Contains("button logIn [Login]: tap 370 435", Last(output));
		Assert.Equal(Stand.Rubies(city.next) + 5, Stand.Rubies(output));
	}

	[Fact]
	public void AResearchIsPostedToFacebook()
	{
		string output = city.Job(FacebookFromSettings + "key Escape\nwait 1\n" + Research + "key Escape\nwait 2\n");
		Assert.Contains("[GameFlow] TryStartSocialActivity type=TechResearchComplete", output);
		Assert.Contains("[Analytics] ReportSocialCardPosted(\"3\", \"fb\")", output); // the server's technology card
	}

	[Fact]
	public void TheRatingAskedAfterAResearchOpensTheStorePage()
	{
		string output = city.Job(Research + "screen\ntap 100 510\nwait 2\n");
		Assert.Contains("window WndRateUs", Last(output, 1));
		Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=", output);
		Assert.DoesNotContain("window WndRateUs", Last(output));
	}

	// Then a later start: the player is signed in to Google Play again and the achievement's progress is read back from the save.
	[Fact]
	public void TheFirstResearchIsAGooglePlayAchievementAndTheScreensOpenFromTheSettings()
	{
		const string SocialTab = "tap 418 45\nwait 2\ntap 370 510\nwait 1\n";
		using (var stand = city.Copy())
		{
			string output = stand.Play(TutorialCity.Start + Research + "tap 190 510\nwait 2.5\n" + LevelsThreeToFive + SocialTab + "tap 370 360\nwait 4\ntap 280 360\nwait 1\ntap 1000 510\nwait 1\nquit\n");
			string later = stand.Play("wait 1\ntap 510 396\nwait 6\n" + SocialTab + "screen\ntap 280 360\nwait 1\nquit\n");
			Assert.DoesNotContain("Exception", output + later);
			Assert.Contains("[Analytics] Achievement(\"first_research\", 2)", output);
			Assert.Contains("achievements screen (nothing shown): achievement_first_research unlocked", output);
			Assert.Contains("leaderboards screen (nothing shown)", output);
			Assert.Contains("button logOut [Logout]: tap 460 360", later);
			Assert.Contains("achievements screen (nothing shown): achievement_first_research unlocked", later);
		}
	}

	// Then another copy of the city against the same server: its Facebook login finds the account of the first city's game,
	// whose save it takes once the code shown is typed (the confirmation cannot be closed else); its Google Play login then
	// finds the new game's account, chosen from the two games' cards and confirmed. The choice waits as a player reads:
	// the window's opening sends the save to the cloud, and a push still encoding when the account changes is sent to
	// the chosen account's game (SaveFileCloudStorage.PushLocalSaveToServer), which the choice then loads.
	[Fact]
	public void ASecondNetworksAccountStartsANewGameWhenThePlayerSaysSoAndAnotherCityTakesEachAccountsGame()
	{
		using (var stand = city.Copy())
		{
			string output = stand.Play(TutorialCity.Start + FacebookFromSettings + "tap 370 360\nwait 4\nscreen\ntap 100 510\nwait 10\nscreen\nquit\n");
			Assert.DoesNotContain("Exception", output);
			Assert.Contains("label textField: \"This game is joined to Local (Facebook). Start a new game for Local Player (Google Play Games)", Last(output, 1));
			Assert.Contains("[Rules] Load state, new game: True", output);
			Assert.Equal("  label labelLevel: \"1\"", Stand.Hud(output, "labelLevel"));
			Directory.Delete(stand.dataFolder, true);
			stand.CopyCity(city.stand.dataFolder);
			string other = TypingTheCode(stand, TutorialCity.Start + FacebookFromSettings + "until wndSocialLoad\npress cloudSaveButton\nuntil wndSocialLoad_Confirm\n"
				+ "key Escape\npress inputBackground\nscreen\n", "press btnConfirm\nwait 10\ntap 418 45\nuntil wndSettings\ntap 370 510\nwait 1\ntap 370 360\n"
				+ "until btnChoose\nscreen\nwait 6\npress btnChoose 2\nuntil GUIQuestion\npress btnOk\nwait 10\nscreen\nquit\n");
			Assert.DoesNotContain("Exception", other);
			Assert.Contains("Close is prohibit!", other);
			// Each game taken from the server, the first city's with the reward of this device's first login to the stub
			// network: its silent login, queued behind Facebook's, ends (a few server calls) before Google Play's, the next task.
			Assert.Equal(2, other.Split("status=LOAD_SAVED").Length - 1);
			string cloudRubies = Last(other, 2).Split('\n').First(l => l.StartsWith("  label lblRubies:")).Split('"')[1];
			Assert.Equal(int.Parse(cloudRubies) + 5, Stand.Rubies(Last(other, 1)));
			Assert.Contains("window WndSocialChoice", Last(other, 1));
			Assert.Contains("label lblLevel: \"1\"", Last(other, 1));
			Assert.Equal("  label labelLevel: \"1\"", Stand.Hud(other, "labelLevel"));
		}
	}

	// The host on a stand, played with the commands up to a screen that shows a save's code, then that code typed and the rest.
	static string TypingTheCode(Stand stand, string before, string after)
	{
		using (var host = Process.Start(stand.HostStart()))
		{
			var output = new System.Text.StringBuilder();
			var error = host.StandardError.ReadToEndAsync();
			host.StandardInput.Write(before);
			host.StandardInput.Flush();
			string line, code = null;
			while (code == null && (line = host.StandardOutput.ReadLine()) != null)
			{
				output.AppendLine(line);
				if (line.StartsWith("  label lblCaptcha: ")) code = line.Split('"')[1];
			}
			host.StandardInput.Write("type " + code + "\n" + after);
			host.StandardInput.Close();
			output.Append(host.StandardOutput.ReadToEnd());
			Assert.True(host.WaitForExit(300000));
			return output + error.Result;
		}
	}
}
