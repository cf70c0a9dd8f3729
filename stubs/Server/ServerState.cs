// Stands in for the game's server: what it remembers (users, sessions, saves, settings, tickets), kept in memory
// and written to state.json in the state folder after each request that changed it, so a restart keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GameServer
{
	public class StoredSave
	{
		public int level;
		public int exp;
		public int money;
		public int rubies;
		public int pays_count;
		public int sessions_count;
		public int save_version;
		public string save_content;
		public string hash;
		public string save_date;
	}

	public class User
	{
		public string uid;
		public string token;
		public string device;
		public string platform;
		public string lang;
		public string country;
		public string email;
		public string push;
		public int sessionsCount;
		public int paysCount;
		public int wheelSpins;
		public int wheelSpinsDone;
		public int dailyStreak;
		public string lastDailyBonus;
		public long rubyFarmStart;
		public StoredSave save;
		public Dictionary<string, string> settings = new Dictionary<string, string>();
		public Dictionary<string, string> options = new Dictionary<string, string>();
		public Dictionary<string, string> socials = new Dictionary<string, string>();
		public Dictionary<string, string> socialNames = new Dictionary<string, string>();
		public HelpRequest helpCalculation;
		public HelpRequest helpFix;
		public Dictionary<string, int> helpedYou = new Dictionary<string, int>();
		public List<int> acceptedBonuses = new List<int>();
		public List<int> acceptedDeepLinks = new List<int>();
		public List<int> activatedDeepLinks = new List<int>();
		public List<int> viewedNews = new List<int>();
	}

	// A user's request for friends' help with a broken building, and the calculation of the helps it needs.
	public class HelpRequest
	{
		public string building_id;
		public string building_unique;
		public int progress;
		public int helps_required;
		public int calculation_id;
	}

	public class Ticket
	{
		public int id;
		public string uid;
		public string time;
		public string email;
		public string description;
		public string messageType;
		public string userLang;
		public string userName;
		public int saveFileLength;
	}

	public class ServerState
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

		public int lastUser;
		public Dictionary<string, User> users = new Dictionary<string, User>();
		public Dictionary<string, string> sessions = new Dictionary<string, string>();
		public List<Ticket> tickets = new List<Ticket>();

		public static ServerState Load(string folder)
		{
			string file = Path.Combine(folder, "state.json");
			if (!File.Exists(file))
			{
				return new ServerState();
			}
			return JsonSerializer.Deserialize<ServerState>(File.ReadAllText(file), options) ?? new ServerState();
		}

		public void Save(string folder)
		{
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "state.json");
			File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(this, options));
			File.Move(file + ".tmp", file, true);
		}

		public User UserOfSession(string sid)
		{
			string uid;
			User user;
			return sid != null && sessions.TryGetValue(sid, out uid) && users.TryGetValue(uid, out user) ? user : null;
		}
	}
}
