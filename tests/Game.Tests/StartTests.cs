// The start as the README runs it: the host program (its own scene set-up, prefab resolver and data) in a process of
// its own, fed the taps the game waits for, against the game server stand-in (the one .ci/run started when
// GAME_SERVER_URL is set, else one started here); a second start on the same data folder loads the save.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GameServer;
using Xunit;

public class StartTests : IDisposable
{
	const string Taps = "wait 1\ntap 510 396\nwait 2\ntap 640 360\nwait 8\nscreen\nquit\n";

	readonly string dataFolder = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
	readonly string stateFolder = Path.Combine(Path.GetTempPath(), "start-test-server-" + Guid.NewGuid().ToString("N"));
	readonly StandInServer own;
	readonly string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
	readonly string reports = Environment.GetEnvironmentVariable("GAME_REPORTS_URL");

	public StartTests()
	{
		if (url != null) return;
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		own = new StandInServer(port, stateFolder, Path.Combine(AppContext.BaseDirectory, "data", "server-data.json"));
		own.Start();
		url = own.Url + "call";
		reports = own.Url;
	}

	public void Dispose()
	{
		own?.Dispose();
		foreach (string folder in new[] { dataFolder, stateFolder })
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
	}

	string Play(string commands = Taps)
	{
		var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		start.Environment["GAME_DATA_PATH"] = dataFolder;
		start.Environment["GAME_SERVER_URL"] = url;
		start.Environment["GAME_REPORTS_URL"] = reports;
		using (var host = Process.Start(start))
		{
			host.StandardInput.Write(commands);
			host.StandardInput.Close();
			var error = host.StandardError.ReadToEndAsync();
			string output = host.StandardOutput.ReadToEnd();
			Assert.True(host.WaitForExit(300000));
			return output + error.Result;
		}
	}

	// The HUD's level, coins and rubies as `screen` prints them.
	static string[] Figures(string output)
	{
		string[] hud = output.Split('\n').SkipWhile(l => l != "hud").ToArray();
		return new[] { "labelLevel", "labelCoins", "labelRubies" }
			.Select(name => hud.FirstOrDefault(l => l.Trim().StartsWith("label " + name + ":"))).ToArray();
	}

	// The tutorial from a new city's start, a tap and the seconds to wait after it each: the notification question,
	// the comic, then the dialogs' pages (the shade at 1200 700), quest windows (370 630), the store's buy and the
	// windows' main buttons (100 510), placing the farm and the house, the HUD's quest rows, the hint bubbles.
	static readonly int[,] TutorialTaps =
	{
		{510, 396, 2}, {640, 360, 6}, {1200, 700, 1}, {1200, 700, 1}, {1200, 700, 1}, {1200, 700, 1}, {1200, 700, 1},
		{370, 630, 2}, {100, 510, 2}, {28, 492, 3}, {640, 395, 2}, {100, 510, 2}, {190, 634, 2}, {1200, 700, 1},
		{1200, 700, 1}, {1200, 700, 1}, {1200, 700, 1}, {1200, 700, 2}, {370, 630, 2}, {100, 510, 2}, {190, 576, 2},
		{1200, 700, 1}, {1200, 700, 1}, {1200, 700, 2}, {370, 630, 2}, {100, 510, 2}, {172, 528, 4}, {509, 423, 2},
		{100, 510, 2}, {1200, 700, 2}, {640, 401, 2}, {100, 510, 2}, {1200, 700, 1}, {1200, 700, 2}, {640, 401, 2},
	};

	[Fact]
	public void TheTutorialRunsToItsEndAndTheNextStartShowsTheServersNews()
	{
		var commands = new System.Text.StringBuilder("wait 1\n");
		for (int i = 0; i < TutorialTaps.GetLength(0); i++)
			commands.Append("tap " + TutorialTaps[i, 0] + " " + TutorialTaps[i, 1] + "\nwait " + TutorialTaps[i, 2] + "\n");
		string tutorial = Play(commands + "screen\nquit\n");
		Assert.Contains("building farm", tutorial);
		Assert.Contains("building residential_house_1", tutorial);
		Assert.Contains("label labelLevel: \"2\"", tutorial); // its three quests' experience ends level 1

		// The news comes once the tutorial is over.
		string next = Play("wait 1\ntap 510 396\nwait 6\nscreen\nquit\n");
		Assert.Contains("window WndNews", next);
		Assert.Contains("label label: \"Welcome\"", next);
	}

	[Fact]
	public void ANewCityIsSavedAndTheNextStartLoadsItWithTheSameFigures()
	{
		string first = Play();
		Assert.Contains("new game: True", first);
		string[] figures = Figures(first);
		Assert.All(figures, Assert.NotNull);
		Assert.Contains("button ShowBuildDialog", first);
		Assert.True(File.Exists(Path.Combine(dataFolder, "Save.dat")));

		string second = Play();
		Assert.Contains("new game: False", second);
		Assert.Equal(figures, Figures(second));
	}
}
