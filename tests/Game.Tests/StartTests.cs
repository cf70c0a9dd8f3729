// The start and the jobs as the README runs them: the host program (its own scene set-up, prefab resolver and data)
// in a process of its own, fed taps, against the game server stand-in (the one .ci/run started when GAME_SERVER_URL is
// set, else one started here). The jobs past the tutorial start from a copy of one city taken through it, each against
// a stand-in of its own (a server that already holds the city's later saves would ask which save to keep).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GameServer;
using Xunit;

// A game server stand-in and a data folder for the game, both dropped at the end.
public class Stand : IDisposable
{
	public readonly string dataFolder = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
	public readonly string stateFolder = Path.Combine(Path.GetTempPath(), "start-test-server-" + Guid.NewGuid().ToString("N"));
	readonly StandInServer own;
	readonly string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
	readonly string reports = Environment.GetEnvironmentVariable("GAME_REPORTS_URL");

	public Stand(bool ownServer = false, string serverData = null)
	{
		if (url != null && !ownServer) return;
		// A free port, taken again when another stand-in of this run took it between the probe and the start.
		for (int tries = 1; ; tries++)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			own = new StandInServer(port, stateFolder, serverData ?? Path.Combine(AppContext.BaseDirectory, "data", "server-data.json"));
			try { own.Start(); break; }
			catch (HttpListenerException) when (tries < 5) { }
		}
		url = own.Url + "call";
		reports = own.Url;
	}

	// Takes the files of another data folder: a copy of that city.
	public void CopyCity(string folder)
	{
		Directory.CreateDirectory(dataFolder);
		foreach (string file in Directory.GetFiles(folder))
			File.Copy(file, Path.Combine(dataFolder, Path.GetFileName(file)));
	}

	public void Dispose()
	{
		own?.Dispose();
		foreach (string folder in new[] { dataFolder, stateFolder })
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
	}

	// The host program on this data folder and stand-in, its input and output redirected.
	public ProcessStartInfo HostStart()
	{
		var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		start.Environment["GAME_DATA_PATH"] = dataFolder;
		start.Environment["GAME_SERVER_URL"] = url;
		start.Environment["GAME_REPORTS_URL"] = reports;
		return start;
	}

	public string Play(string commands)
	{
		using (var host = Process.Start(HostStart()))
		{
			host.StandardInput.Write(commands);
			host.StandardInput.Close();
			var error = host.StandardError.ReadToEndAsync();
			string output = host.StandardOutput.ReadToEnd();
			Assert.True(host.WaitForExit(300000));
			return output + error.Result;
		}
	}

	// A label of the HUD as `screen` prints it the last time.
	public static string Hud(string output, string label)
	{
		string[] hud = output.Split('\n').Reverse().TakeWhile(l => l != "hud").Reverse().ToArray();
		return hud.FirstOrDefault(l => l.Trim().StartsWith("label " + label + ":"));
	}

	public static int Coins(string output) => int.Parse(Hud(output, "labelCoins").Split('"')[1].Replace(",", ""));
	public static int Rubies(string output) => int.Parse(Hud(output, "labelRubies").Split('"')[1]);
}

// A new city taken through the tutorial, then started once more (the server's news shown and closed).
public class TutorialCity : IDisposable
{
	// A tap and the seconds to wait after it each: the notification question, the comic, then the dialogs' pages (the
	// shade at 1200 700), quest windows (370 630), the store's buy and the windows' main buttons (100 510), placing
	// the farm and the house (the place popup's OK at the spots the tutorial puts them), the HUD's quest rows, the hint bubbles.
	static readonly int[,] TutorialTaps =
	{
		{510, 396, 2}, {640, 360, 6}, {1200, 700, 1}, {1200, 700, 1}, {1200, 700, 1}, {1200, 700, 1}, {1200, 700, 1},
		{370, 630, 2}, {100, 510, 2}, {681, 403, 3}, {765, 525, 2}, {100, 510, 2}, {190, 634, 2}, {1200, 700, 1},
		{1200, 700, 1}, {1200, 700, 1}, {1200, 700, 1}, {1200, 700, 2}, {370, 630, 2}, {100, 510, 2}, {190, 576, 2},
		{1200, 700, 1}, {1200, 700, 1}, {1200, 700, 2}, {370, 630, 2}, {100, 510, 2}, {715, 406, 4}, {661, 553, 2},
		{100, 510, 2}, {1200, 700, 2}, {799, 528, 2}, {100, 510, 2}, {1200, 700, 1}, {1200, 700, 2}, {1200, 700, 2},
	};

	public readonly Stand stand = new Stand();
	public readonly string tutorial, next;

	public TutorialCity()
	{
		var commands = new System.Text.StringBuilder("wait 1\n");
		for (int i = 0; i < TutorialTaps.GetLength(0); i++)
			commands.Append("tap " + TutorialTaps[i, 0] + " " + TutorialTaps[i, 1] + "\nwait " + TutorialTaps[i, 2] + "\n");
		tutorial = stand.Play(commands + "screen\nquit\n");
		next = stand.Play(Start + "quit\n");
	}

	// One city for the job tests of every class (each class runs beside the others), dropped when the tests end.
	static readonly Lazy<TutorialCity> shared = new Lazy<TutorialCity>(() =>
	{
		var city = new TutorialCity();
		AppDomain.CurrentDomain.ProcessExit += (s, e) => city.Dispose();
		return city;
	});
	public static TutorialCity Shared => shared.Value;

	// The start of a city past the tutorial against a new stand-in: the notification question, the news closed (once it is
	// in front: a loaded server stand-in may bring it later).
	public const string Start = "wait 1\ntap 510 396\nwait 6\nuntil WndNews 20\nscreen\ntap 1200 700\nwait 2\n";

	// The taps after the start of a copy of a city's data folder, against a new stand-in (of that data file, if one is given).
	public static string Job(string folder, string taps, string serverData = null)
	{
		using (var copy = Copy(folder, serverData))
		{
			string output = copy.Play(Start + taps + "screen\nquit\n");
			Assert.DoesNotContain("Exception", output);
			return output;
		}
	}

	public string Job(string taps) => Job(stand.dataFolder, taps);

	// A copy of a city's data folder against a new stand-in of its own.
	public static Stand Copy(string folder, string serverData = null)
	{
		var copy = new Stand(ownServer: true, serverData);
		copy.CopyCity(folder);
		return copy;
	}

	public Stand Copy() => Copy(stand.dataFolder);

	public void Dispose() => stand.Dispose();
}

public class StartTests
{
	[Fact]
	public void ANewCityIsSavedAndTheNextStartLoadsItWithTheSameFigures()
	{
		using (var stand = new Stand())
		{
			const string Taps = "wait 1\ntap 510 396\nwait 2\ntap 640 360\nwait 8\nscreen\nquit\n";
			string first = stand.Play(Taps);
			Assert.Contains("new game: True", first);
			string[] figures = { Stand.Hud(first, "labelLevel"), Stand.Hud(first, "labelCoins"), Stand.Hud(first, "labelRubies") };
			Assert.All(figures, Assert.NotNull);
			Assert.Contains("button ShowBuildDialog", first);
			Assert.True(File.Exists(Path.Combine(stand.dataFolder, "Save.dat")));

			string second = stand.Play(Taps);
			Assert.Contains("new game: False", second);
			Assert.Equal(figures, new[] { Stand.Hud(second, "labelLevel"), Stand.Hud(second, "labelCoins"), Stand.Hud(second, "labelRubies") });
		}
	}
}

// Apart, so that its minute's wait runs beside the others.
public class LaterStartTests
{
	// A copy of the tutorial city started twice on one stand-in. The first start collects the Residence's rent (its balloon
	// at 640 408; the rent takes 60 s) and quits; the next, once that time has passed with the game closed, is a start that
	// the server knows: the rent is ready, no window opens, the HUD's collections button opens the storage, and the server's
	// profile reached the scene (its dolphin offer's icon).
	[Fact]
	public void TheNextStartFindsTheRentReadyAndTheHudTakesItsButtons()
	{
		using (var stand = TutorialCity.Shared.Copy())
		{
			string first = stand.Play(TutorialCity.Start + "tap 640 408\nwait 2\nscreen\nquit\n");
			Assert.Contains("building Residence(Clone) at 640 374 (RENT_COLLECTION)", first);
			System.Threading.Thread.Sleep(TimeSpan.FromSeconds(58));
			string later = stand.Play("wait 1\ntap 510 396\nwait 6\nscreen\ntap 244 45\nwait 2\nscreen\nquit\n");
			Assert.DoesNotContain("Exception", first + later);
			string start = later.Substring(0, later.LastIndexOf("\nscene ", StringComparison.Ordinal));
			Assert.Contains("no window open", start);
			Assert.Contains("building Residence(Clone) at 640 374 (RENT_COLLECTION_COMPLETE)", start);
			Assert.Contains("button GUIDolphinsActionIcon(Clone) [OnPress]", start);
			Assert.Contains("window WndBigStorage", later.Substring(start.Length));
		}
	}
}

public class JobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	string Job(string taps) => city.Job(taps);

	[Fact]
	public void TheTutorialRunsToItsEndAndTheNextStartShowsTheServersNews()
	{
		Assert.Contains("building farm", city.tutorial);
		Assert.Contains("building residential_house_1", city.tutorial);
		Assert.Contains("label labelLevel: \"2\"", city.tutorial); // its three quests' experience ends level 1
		// The news comes once the tutorial is over.
		Assert.Contains("window WndNews", city.next);
		Assert.Contains("label label: \"Welcome\"", city.next);
	}

	[Fact]
	public void ABankPurchaseStaysUnpaidAndGrantsNothing()
	{
		string output = Job("tap 1201 45\nwait 2\ntap 100 510\nwait 3\n");
		Assert.Contains("window GUIErrorPopup", output);
		Assert.Equal(Stand.Hud(city.next, "labelRubies"), Stand.Hud(output, "labelRubies"));
		Assert.Equal(Stand.Coins(city.next), Stand.Coins(output));
	}

	[Fact]
	public void ResearchingATechnologySpendsItsCostOnce()
	{
		// Below the holiday's egg painting (level 10, closed): fishing (free), fish baking, then fish baking's place once
		// more; farming is learned from the start (it counts the tutorial's wheat).
		string output = Job("tap 331 45\nwait 3\ntap 100 579\nwait 1\ntap 100 716\nwait 2\nscreen\ntap 100 716\nwait 2\n");
		Assert.Contains("TechnologyLearn(\"FishPie\")", output);
		string[] screens = output.Split("\nscene ");
		string researched = screens[screens.Length - 2];
		Assert.Contains("label pBarValue: \"1 / 5\"", researched);
		Assert.Contains("label pBarValue: \"0 / 5\"", researched);
		Assert.DoesNotContain("button btn", researched.Substring(0, researched.IndexOf("\nhud", StringComparison.Ordinal)));
		Assert.Equal(Stand.Coins(city.next) - 50, Stand.Coins(output)); // the second tap charged nothing
	}

	[Fact]
	public void TheServersWelcomeGiftIsTakenFromTheFriendsButton()
	{
		string output = Job("tap 592 45\nuntil wndAdminAward\ntap 100 510\nwait 3\n");
		Assert.Equal(Stand.Coins(city.next) + 500, Stand.Coins(output)); // the stand-in's gift of 500 coins
	}

	// The land is bought at level 2, before the quest to buy it (l5q1, of level 5) comes: the research of fish baking then
	// brings levels 3 to 5 and that quest, whose land is bought already. The next start's load checks the quests' places
	// (the save patches) and completes it.
	[Fact]
	public void TheTerritoryBesideTheCityIsBoughtForCoinsAndItsLaterQuestIsDoneAtTheNextLoad()
	{
		using (var copy = city.Copy())
		{
			string output = copy.Play(TutorialCity.Start + "tap 675 346\nwait 2\ntap 100 510\nwait 3\nscreen\n" + LevelCity.ToFive + "screen\nquit\n");
			string next = copy.Play(TutorialCity.Start + "quit\n");
			Assert.DoesNotContain("Exception", output + next);
			Assert.Contains("TerritoryBuy(2)", output);
			string[] screens = output.Split("\nscene ");
			string bought = screens[screens.Length - 4];
			Assert.Equal(Stand.Coins(city.next) - 500, Stand.Coins(bought));
			Assert.DoesNotContain("territory banner Level 2", bought.Substring(bought.LastIndexOf("\nhud", StringComparison.Ordinal)));
			Assert.Contains("label labelLevel: \"5\"", screens[screens.Length - 1]);
			Assert.Contains("button guiQuest_l5q1", screens[screens.Length - 1]);
			Assert.Contains("[Analytics] QuestComplete(\"l5q1\")", next);
			Assert.Contains("window WndQuestComplete", next);
		}
	}

	[Fact]
	public void TheBuffsButtonShowsThatTheyAreComingSoon()
	{
		Assert.Contains("window WndComingSoon", Job("tap 940 45\nwait 1\n"));
	}

	[Fact]
	public void TheBackKeyAsksAndTheGameSavesAndQuitsOnOk()
	{
		string output = Job("key Escape\nwait 1\nscreen\ntap 100 510\nwait 2\n");
		Assert.Contains("button button_ok [OkCall]", output);
		string after = output.Substring(output.LastIndexOf("OnTouchBegin (100.0, 510.0)", StringComparison.Ordinal));
		Assert.Contains("[Analytics] GameClose()", after);
		Assert.Contains("SaveData File.Move", after);
		Assert.DoesNotContain("\nhud\n", after); // quit before the last screen
	}

	// The debug menu (a debug build's): opened by a tap in its corner, its Tools > Money > IncreaseCoins adds twice the coins; a
	// key bound in hotkeys.json switches to the billboard editor, where a banner dragged within its territory is saved, and back;
	// the menu closed, the HUD takes taps again.
	[Fact]
	public void TheDebugMenuAddsCoinsAndItsHotkeyTakesTheBillboardEditor()
	{
		using (var copy = city.Copy())
		{
			File.WriteAllText(Path.Combine(copy.dataFolder, "hotkeys.json"), "[{\"path\": \"Debug Menu/Tools/Toggle Billboard Edit Mode\", \"key\": \"F2\"}]");
			string output = copy.Play(TutorialCity.Start + "tap 10 710\nwait 1\npress Tools\npress Money\npress IncreaseCoins\nwait 1\nscreen\nkey F2\n"
				+ "tap 1000 360\nwait 1\ndrag 675 346 678 343 0.5\nkey F2\ntap 157 45\nwait 2\nscreen\nquit\n");
			Assert.DoesNotContain("Exception", output);
			Assert.Contains("  label \"Debug Menu > Tools > Money\"", output);
			Assert.Equal(3 * Stand.Coins(city.next), Stand.Coins(output));
			Assert.Contains("position=\"55,50\"", File.ReadAllText(Path.Combine(copy.dataFolder, "TerritoryBillboards.xml")));
			Assert.Contains("window WndBigStorage", output);
		}
	}

	// The store, a tab, its first card and the buy.
	static string Buy(string tab) => "tap 70 45\nwait 1\ntap " + tab + " 510\nwait 0.5\ntap 190 510\nwait 0.5\ntap 100 510\nwait 1\n";
	const string Place = "tap 556 273\nwait 1\n";

	[Fact]
	public void BuildingsBoughtInTheStoreArePlacedUntilTheCoinsRunShortAndADecorationRaisesTheEcology()
	{
		// The land beside the city (500 coins), the Residence (the residences' first card), two fisheries, then a
		// fishery for the 25 coins left: its window opens when the store is closed. The Residence, of no colour variant, is
		// placed with no colour button. Then, with rubies from the debug menu, the fountain (the decorations' first card, 30
		// rubies) placed where the game puts it: the city's ecology takes its 300 at once. The next one, dragged onto it, is
		// refused and cancelled; the first is opened by its balloon.
		string output = Job("tap 675 346\nwait 2\ntap 100 510\nwait 2\n" + Buy("370") + "screen\n" + Place + Buy("280") + Place + Buy("280") + Place + Buy("280") + "key Escape\nwait 1\n"
			+ "screen\nkey Escape\nwait 1\ntap 10 710\nwait 1\npress Tools\npress Money\npress IncreaseRubies\npress IncreaseRubies\ntap 1200 360\nwait 1\n"
			+ "tap 70 45\nwait 1\ntap 460 510\nwait 1\npress btnBuyForRubies\nwait 2\ntap 535 252\nwait 2\n"
			+ "drag 640 365 640 351 1\nwait 1\ntap 535 242\nwait 1\nscreen\ntap 745 452\nwait 1\ntap 640 386\nwait 2\n");
		string placing = output.Split("\nscene ")[2];
		Assert.Contains("button place_building_button_ok", placing);
		Assert.DoesNotContain("btnChangeColor", placing);
		Assert.Contains("\"0\"", Stand.Hud(city.next, "labelEcology"));
		Assert.Contains("\"300\"", Stand.Hud(output, "labelEcology"));
		Assert.Equal(Stand.Coins(city.next) - 900, Stand.Coins(output));
		Assert.Equal(2, output.Split('\n').Reverse().TakeWhile(l => l != "map").Count(l => l.Contains("building Residence")));
		Assert.Contains("window wndNotEnoughMoney", output);
		Assert.Equal(3, output.Split('\n').Count(l => l.Contains("button bankButton [BtnPressed]")));
		string[] screens = output.Split("\nscene ");
		Assert.Contains("building fountain(Clone) at 640 351 (PREPARING_BUILDING)", screens[screens.Length - 2]);
		Assert.Equal(new[] { "building fountain(Clone) at 640 351 (IDLE)" }, screens[screens.Length - 1].Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("building fountain")));
	}
}
