// The jobs of the services and the device (video ads, notifications and push, deep links, trackers, the support ticket,
// snapshots, the companion watch), played through the host from copies of the shared tutorial city.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// A copy of the shared city played through the host one command at a time, against a stand-in of its own, so that a
// tap may go where the screen just before it shows (a walking resident) and the device's settings may be given; the
// game's data folder and the stand-in's state folder are read before they are dropped.
sealed class LiveCity : IDisposable
{
	readonly Stand stand = TutorialCity.Shared.Copy();
	readonly Process host;
	readonly StringBuilder output = new StringBuilder();

	public string data => stand.dataFolder;
	public string state => stand.stateFolder;

	public LiveCity(string launchLink = null)
	{
		ProcessStartInfo start = stand.HostStart();
		if (launchLink != null) start.Environment["GAME_LAUNCH_LINK"] = launchLink;
		host = Process.Start(start);
		host.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		host.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		host.BeginOutputReadLine();
		host.BeginErrorReadLine();
		Send("wait 1\ntap 510 396\nwait 6\n");
		CloseNews();
	}

	// The server's news closed by a tap beside it when it is in front: a launch link's window (its pack, its message) may
	// come before the news, and the tap would close that window instead.
	public void CloseNews()
	{
		if (Regex.IsMatch(Screen(), @"(^|\n)scene [^\n]*\nwindow WndNews\("))
			Send("tap 1200 700\nwait 2\n");
	}

	public void Send(string commands)
	{
		host.StandardInput.Write(commands);
		host.StandardInput.Flush();
	}

	// What `screen` prints once the commands sent before it have run (the host's answer to an unknown command ends it).
	public string Screen()
	{
		int from;
		lock (output) from = output.Length;
		Send("screen\nend-of-screen\n");
		for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromMinutes(3); Thread.Sleep(100))
			lock (output)
			{
				string text = output.ToString(from, output.Length - from);
				if (text.Contains("unknown command: end-of-screen")) return text;
			}
		throw new TimeoutException("no screen");
	}

	// Taps the resident whose quest's name starts so until the window that shows the text opens, again while it is out of
	// view or the tap opens no window or another resident's (a passer-by in front of it takes the tap), at most ten times.
	public void TapResident(string quest, string window)
	{
		for (int i = 0; i < 10; i++)
		{
			// The last screen's place (the text may hold an earlier screen, printed late).
			Match at = Regex.Match(Screen(), "resident .* quest " + quest + @"\S* at (\d+) (\d+)", RegexOptions.RightToLeft);
			Send(at.Success ? "tap " + at.Groups[1].Value + " " + at.Groups[2].Value + "\nwait 1\n" : "wait 1\n");
			string shown = at.Success ? Screen() : "no window open";
			if (shown.Contains(window)) return;
			if (!shown.Contains("no window open")) Send("key Escape\nwait 1\n");
		}
	}

	public JsonNode ServerState() => JsonNode.Parse(File.ReadAllText(Path.Combine(state, "state.json")));

	public string Quit()
	{
		Send("screen\nquit\n");
		host.StandardInput.Close();
		Assert.True(host.WaitForExit(120000));
		host.WaitForExit();
		lock (output)
		{
			Assert.DoesNotContain("Exception", output.ToString());
			return output.ToString();
		}
	}

	// A later start of this city once it has quit (the same data folder and stand-in, no launch link).
	public string Again(string commands) => stand.Play(commands);

	public void Dispose()
	{
		if (!host.HasExited) host.Kill();
		stand.Dispose();
	}
}

public class ServiceJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	// The bank's refused purchase shows the error popup, whose support button opens the form once the bank is closed.
	const string ToSupportForm = "tap 1201 45\nwait 2\ntap 100 510\nwait 3\npress btnSupport\nwait 2\ntap 1200 700\nwait 2\n";

	[Fact]
	public void ASupportTicketIsSentWithTheSaveAndAnEmptyEMailSendsNothing()
	{
		using (var live = new LiveCity())
		{
			live.Send(ToSupportForm + "tap 280 510\nwait 1\n");
			Assert.Contains("window WndSupport", live.Screen()); // the form stays, with its alert
			Assert.Empty(live.ServerState()["tickets"].AsArray());
			live.Send("tap 100 510\nwait 1\ntype The farm does not produce\ntap 190 510\nwait 1\ntype player@example.info\ntap 280 510\nwait 3\n");
			Assert.Contains("label lblMessage: \"Your message has been sent to support.\"", live.Quit());
			JsonNode ticket = live.ServerState()["tickets"].AsArray().Single();
			Assert.Equal("The farm does not produce", (string)ticket["description"]);
			Assert.Equal("player@example.info", (string)ticket["email"]);
			Assert.True((int)ticket["saveFileLength"] > 0);
		}
	}

	[Fact]
	public void APromoCodeOfTheLaunchLinkGrantsItsPackAndAnUnknownOneIsRefused()
	{
		using (var live = new LiveCity("city-game://promo/GIFT"))
		{
			live.Send("until WndCardPack\ntap 100 510\nwait 2\n"); // the pack's take button, once the server's pack has come
			Assert.Equal(Stand.Rubies(city.next) + 5, Stand.Rubies(live.Quit()));
		}
		using (var live = new LiveCity("city-game://promo/NOSUCH"))
		{
			live.Send("until GUIErrorPopup\n");
			Assert.Contains("label lblMessage: \"There is no such promo code.\"", live.Quit());
		}
		// A code with a message: its window may be closed only by its OK (a profile read before the server heard the message taken
		// may bring it again).
		using (var live = new LiveCity("city-game://promo/WELCOME"))
		{
			live.Send("until GUIAdminMessage\npress btnOk\nwait 1\n");
			string output = live.Quit();
			Assert.Contains("Close specific window:GUIAdminMessage", output.Substring(output.LastIndexOf("OnTouchBegin", StringComparison.Ordinal)));
		}
		// A pack closed before it is taken stays with the city: the next start shows it again, and its take button grants it.
		using (var live = new LiveCity("city-game://promo/GIFT"))
		{
			for (int i = 0; i < 30 && !live.Screen().Contains("window WndCardPack"); i++) live.Send("wait 1\n");
			live.Send("key Escape\nwait 1\n");
			live.CloseNews(); // when it came after the pack, so that the next start shows the pack alone
			live.Quit();
			string next = live.Again("wait 1\ntap 510 396\nuntil WndCardPack\nscreen\ntap 100 510\nwait 2\nscreen\nquit\n");
			Assert.Contains("window WndCardPack", next);
			Assert.Equal(Stand.Rubies(city.next) + 5, Stand.Rubies(next));
		}
	}

	[Fact]
	public void TheSnapshotIsSavedInTheGallery()
	{
		string output = city.Job("tap 1027 45\nwait 3\ntap 1280 0\nwait 2\n");
		Assert.Contains("window WndSnapShot", output);
		Assert.Contains("label lblMessage: \"The picture is saved in the gallery.\"", output);
	}

	[Fact]
	public void LeavingTheGameSchedulesTheNotificationOfAHouseUnderConstructionAndThePushRegistrationReachesTheServer()
	{
		using (var live = new LiveCity())
		{
			// A house (the residence, which builds in 30 s) bought and placed, then the game goes to the background: the
			// notification is due when the house is finished, not at once.
			live.Send("tap 70 45\nwait 2\ntap 370 510\nwait 1\ntap 190 510\nwait 1\ntap 100 510\nwait 2\ntap 556 273\nwait 1\npause\nwait 1\n");
			Assert.Matches(@"Shedule: #1 .*\(after 00:00:2\d\): 'A new house is built: its residents are moving in.'", live.Screen());
			live.Send("resume\nwait 1\n");
			live.Quit();
			Assert.StartsWith("push-", (string)live.ServerState()["users"]["1"]["push"]);
		}
	}

	[Fact]
	public void TheTrackersCallTheServersStartURL()
	{
		using (var live = new LiveCity())
		{
			live.Send("wait 2\n");
			live.Quit();
			Assert.Matches(@"^/track/start\?uid=\d+&level=2&device=\w+", File.ReadAllText(Path.Combine(live.state, "tracking.log")));
		}
	}

	[Fact]
	public void TheWatchHoldsTheCityAsLastSaved()
	{
		using (var live = new LiveCity())
		{
			live.Send("tap 70 45\nwait 2\ntap 370 510\nwait 1\ntap 100 510\nwait 2\ntap 556 273\nwait 1\n"); // a house bought
			string output = live.Quit();
			JsonNode home = JsonNode.Parse(File.ReadAllText(Path.Combine(live.data, "watch-screens.json")))["home"]["data"];
			Assert.Equal(Stand.Coins(output).ToString(), (string)home["coins"]["text"]);
		}
	}
}

// Apart, so that its minute's wait runs beside the others.
public class VideoAdJobTests
{
	[Fact]
	public void AResidentsVideoQuestPlaysTheAdAndPaysTheServersBonus()
	{
		using (var live = new LiveCity())
		{
			// The residents' quests come once a minute; the video's comes after the server's answer (ads.video.show).
			live.Send("wait 62\n");
			live.TapResident("WatchVideoAD", "button_go_miniQuestWatchVideoAD");
			live.Send("press button_go_miniQuestWatchVideoAD\nwait 3\n"); // the task's go button: the ad plays to its end
			live.TapResident("WatchVideoAD", "window WndQuestCompleteLight");
			live.Send("wait 2\ntap 100 510\nwait 2\n"); // the quest's completion, then its reward taken
			string output = live.Quit();
			Assert.Contains("video finished.:True", output);
			Assert.Equal(Stand.Rubies(TutorialCity.Shared.next) + 2, Stand.Rubies(output));
		}
	}
}
