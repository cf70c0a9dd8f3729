// Stands in for the game's server: starts the stand-in on 127.0.0.1 and runs until stopped (Ctrl+C or SIGTERM).
// Settings (argument, else environment variable, else default):
//   --port N     GAME_SERVER_PORT   8787
//   --state DIR  GAME_SERVER_STATE  <temp>/game-server-stand-in  (users, sessions and saves, kept across restarts)
//   --data FILE  GAME_SERVER_DATA   data/server-data.json beside the program (news, notices, bonuses, wheel)
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = int.Parse(Setting(args, "--port", "GAME_SERVER_PORT", "8787"));
			string state = Setting(args, "--state", "GAME_SERVER_STATE", Path.Combine(Path.GetTempPath(), "game-server-stand-in"));
			string data = Setting(args, "--data", "GAME_SERVER_DATA", Path.Combine(AppContext.BaseDirectory, "data", "server-data.json"));
			using (var server = new StandInServer(port, state, data))
			{
				var stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
				server.Start();
				Console.WriteLine("Game server stand-in listening on " + server.Url + " (state in " + state + ")");
				stop.WaitOne();
			}
			return 0;
		}

		static string Setting(string[] args, string option, string variable, string fallback)
		{
			int index = Array.IndexOf(args, option);
			if (index >= 0 && index + 1 < args.Length)
			{
				return args[index + 1];
			}
			string value = Environment.GetEnvironmentVariable(variable);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}
	}
}
