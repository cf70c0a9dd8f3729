// Stands in for the game's server: the answer to each command the game's backend client sends, computed from the
// request, from what earlier requests stored (users, sessions, saves, settings) and from data/server-data.json
// (news, notices, bonuses, wheel of fortune, daily bonus days, bank cards). A command not listed here gets a
// COMMAND_NOT_DEFINED error result.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class StandInServer
	{
		const int USER_NOT_FOUND = 303;
		const int USER_TOKEN_WRONG = 454;

		JsonObject Execute(string name, JsonNode data, User user)
		{
			switch (name)
			{
				case "user.create": return CreateUser(data);
				case "session.start": return StartSession(data);
				case "systemCommands.gameLoading.start":
				case "systemCommands.gameLoading.step":
				case "systemCommands.gameLoading.finish":
					return new JsonObject { ["startId"] = Text(data, "startId") ?? Guid.NewGuid().ToString("N") };
				case "systemCommands.assets.find": return Bundles();
				case "currency.rate": return new JsonObject { ["rate"] = Data("currencyRate")?.DeepClone() ?? 1 };
				case "test.notify": return new JsonObject();
			}
			if (user == null)
			{
				throw new CommandError(NOT_AUTHORIZED, name + " needs a session.");
			}
			switch (name)
			{
				case "user.profile": return Profile(user);
				case "settings.get": return Settings();
				case "user.setSettings": return Keep(user.settings, data);
				case "user.setOption":
					user.options[Text(data, "option") ?? ""] = Text(data, "value");
					return new JsonObject();
				case "user.setSocialEmail":
					user.email = Text(data, "email");
					return new JsonObject();
				case "user.setDevicePush":
					user.push = Text(data, "reg_id");
					return new JsonObject();
				case "user.getFbToken": throw new CommandError(NOT_AUTHORIZED, "No social network is joined to this user.");
				case "game.save.checkLocalStatus": return CheckLocalStatus(user, data);
				case "game.save.store": return StoreSave(user, data);
				case "systemCommands.saves.getByUser": return user.save == null ? new JsonObject() : SaveJson(user.save);
				case "bank.info": return BankInfo(user);
				case "payment.confirm": return new JsonObject { ["pay"] = "fail", ["info"] = new JsonObject { ["state"] = "unpaid" } };
				case "news.get": return News(user);
				case "news.viewed":
					user.viewedNews = Items("news").Select(n => Number(n, "id")).ToList();
					return new JsonObject();
				case "notice.get": return Notice(data);
				case "support.addTicket": return AddTicket(user, data);
				case "holiday.complete": return new JsonObject();
				case "wheelFortune.content": return WheelContent(user);
				case "wheelFortune.spin": return Spin(user);
				case "wheelFortune.buySpins":
					user.wheelSpins += Math.Max(0, Number(data, "wheelSpins"));
					return new JsonObject { ["wheel_spins"] = user.wheelSpins };
				case "wheelFortune.needDecorBox": return new JsonObject();
				case "bonus.invite.accept": return new JsonObject();
				case "bonus.system.accept":
				case "bonus.pack.accept":
					return Accept(user.acceptedBonuses, data, Items("bonuses"), user);
				case "promos.deepLinking.accept": return Accept(user.acceptedDeepLinks, data, Items("deepLinkings"));
				case "promos.deepLinking.get": return ActivateDeepLink(user, data);
				case "bonus.daily.accept": return AcceptDaily(user);
				case "bonus.rubiesProduction.status": return RubiesProduction(user);
				case "ads.video.show": return (JsonObject)Data("videoAds")?.DeepClone() ?? new JsonObject();
				case "ads.video.view":
				case "promos.slots.show":
				case "promos.subscription.wish":
					return new JsonObject();
				case "promos.subscription.infoMain": return DolphinOffer();
				case "promos.subscription.infoDaily":
				case "promos.subscription.receiveDaily":
				case "promos.subscription.buildingProtect":
					throw new CommandError(CUS_NMCF, "No subscription: the stand-in takes no payments.");
				case "friends.info":
				case "friends.invite":
				case "friends.helpFix.requestRemind":
				case "friends.helpFix.remind":
					return new JsonObject();
				case "friends.helpFix.calcHelpsRequired": return CalcHelps(user, data);
				case "friends.helpFix.request": return RequestHelp(user, data);
				case "friends.helpFix.receive": return ReceiveHelp(user, data);
				case "friends.helpFix.confirmFix":
					if (user.helpFix != null && user.helpFix.progress >= user.helpFix.helps_required)
					{
						user.helpFix = null;
					}
					return new JsonObject();
				case "friends.helpFix.remove":
					user.helpFix = null;
					user.helpedYou.Clear();
					return new JsonObject();
				case "friends.invitedList": return new JsonObject { ["list"] = new JsonArray(), ["time_server"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) };
				case "friends.bot": return (JsonObject)Data("bot").DeepClone();
				case "friends.helpFix.help":
				case "friends.holiday.give":
				case "friends.holiday.giftReceive":
					throw new CommandError(CLN_NF, "No such friend: friend lists are empty.");
				case "social.login": return SocialLogin(user, data);
				case "social.relateAccount":
				case "social.relateAccount2":
					return RelateSocial(user, data);
			}
			throw new CommandError(COMMAND_NOT_DEFINED, "Unknown command: " + name);
		}

		const int CLN_NF = 310;
		const int CUS_NMCF = 324;
		const int CUS_NMCP = 325;

		JsonNode Data(string key)
		{
			return serverData[key];
		}

		JsonArray Items(string key)
		{
			return serverData[key] as JsonArray ?? new JsonArray();
		}

		JsonArray Items(string key, string inner)
		{
			return serverData[key]?[inner] as JsonArray ?? new JsonArray();
		}

		JsonObject CreateUser(JsonNode data)
		{
			var user = new User
			{
				uid = (++state.lastUser).ToString(CultureInfo.InvariantCulture),
				token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
				device = Text(data, "d"),
				platform = Text(data, "p"),
				wheelSpins = Number(Data("wheel"), "startSpins"),
			};
			state.users[user.uid] = user;
			return new JsonObject { ["uid"] = user.uid, ["token"] = user.token };
		}

		// The game proves itself by sending its token followed by its uid as "order".
		JsonObject StartSession(JsonNode data)
		{
			string uid = Text(data, "uid");
			User user;
			if (uid == null || !state.users.TryGetValue(uid, out user))
			{
				throw new CommandError(USER_NOT_FOUND, "User " + uid + " is not known.");
			}
			if (Text(data, "order") != user.token + user.uid)
			{
				throw new CommandError(USER_TOKEN_WRONG, "Wrong token for user " + uid + ".");
			}
			user.device = Text(data, "d") ?? user.device;
			user.lang = Text(data, "lang") ?? user.lang;
			user.sessionsCount++;
			string sid = Guid.NewGuid().ToString("N");
			foreach (string old in state.sessions.Where(s => s.Value == uid).Select(s => s.Key).ToList())
			{
				state.sessions.Remove(old);
			}
			state.sessions[sid] = uid;
			return new JsonObject { ["sid"] = sid, ["uid"] = uid, ["time_server"] = Now() };
		}

		// The data's settings; a tracking URL given as a path is one of the stand-in's own (its tracking log).
		JsonObject Settings()
		{
			var settings = (JsonObject)Data("settings")?.DeepClone() ?? new JsonObject();
			foreach (JsonNode track in settings["tracking"] as JsonArray ?? new JsonArray())
			{
				if (Text(track, "url") != null && !Text(track, "url").Contains("://"))
				{
					track["url"] = Url + Text(track, "url");
				}
			}
			return settings;
		}

		JsonObject Profile(User user)
		{
			var daily = new JsonArray();
			int day, nextDay, skipped;
			if (DailyBonusDue(user, out day, out nextDay, out skipped))
			{
				daily.Add(new JsonObject { ["day"] = day, ["nextDay"] = nextDay, ["daysSkipped"] = skipped });
			}
			int length = Items("settings", "bonusDaily").Count;
			var socials = new JsonObject();
			foreach (var social in user.socials)
			{
				socials[social.Key] = social.Value;
			}
			var profile = new JsonObject
			{
				["uid"] = user.uid,
				["exp"] = user.save == null ? 0 : user.save.exp,
				["money"] = user.save == null ? 0 : user.save.money,
				["country"] = user.country ?? Text(serverData, "country") ?? "US",
				["socials"] = socials,
				["purchases"] = new JsonArray(),
				["dailyBonuses"] = daily,
				["dailyBonusDay"] = user.dailyStreak,
				["nextDailyBonusDay"] = user.dailyStreak > 0 && length > 0 ? user.dailyStreak % length + 1 : 0,
				["isRubiesProductionConstructed"] = false,
				["systemBonuses"] = NotAccepted(Items("bonuses"), user.acceptedBonuses),
				["inviteBonuses"] = new JsonArray(),
				["helpedYouFriends"] = new JsonObject(user.helpedYou.Select(h => new System.Collections.Generic.KeyValuePair<string, JsonNode>(h.Key, h.Value))),
				["gaveYouFriends"] = new JsonObject(),
				["wheel_spins"] = user.wheelSpins,
				["deepLinkings"] = NotAccepted(DeepLinksOf(user), user.acceptedDeepLinks),
				["BreakdownEnabled"] = Data("breakdownEnabled")?.DeepClone() ?? true,
				["WOFSpinsDone"] = user.wheelSpinsDone > 0,
				["ab"] = Data("ab")?.DeepClone() ?? new JsonObject(),
				// The subscription is on offer while the data has one; no user ever holds it (the stand-in takes no payments).
				["promoSubscription"] = Data("dolphin") == null ? null : "can_buy",
			};
			if (user.helpFix != null)
			{
				profile["helpFix"] = new JsonObject
				{
					["building_id"] = user.helpFix.building_id, ["building_unique"] = user.helpFix.building_unique, ["progress"] = user.helpFix.progress,
					["helps_required"] = user.helpFix.helps_required, ["calculation_id"] = user.helpFix.calculation_id,
				};
			}
			return profile;
		}

		// A deep link of the data with a "code" is the user's once the user has activated that code; one without, everyone's.
		JsonArray DeepLinksOf(User user)
		{
			return new JsonArray(Items("deepLinkings").Where(d => Text(d, "code") == null || user.activatedDeepLinks.Contains(Number(d, "id")))
				.Select(d => d.DeepClone()).ToArray());
		}

		JsonObject ActivateDeepLink(User user, JsonNode data)
		{
			string code = Text(data, "promo_id");
			JsonNode link = Items("deepLinkings").FirstOrDefault(d => code != null && Text(d, "code") == code);
			if (link == null)
			{
				throw new CommandError(CLN_NF, "No promo has the code " + code + ".");
			}
			if (user.activatedDeepLinks.Contains(Number(link, "id")))
			{
				throw new CommandError(CUS_NMCP, "The promo " + code + " is already activated.");
			}
			user.activatedDeepLinks.Add(Number(link, "id"));
			return new JsonObject();
		}

		static JsonArray NotAccepted(JsonArray items, System.Collections.Generic.List<int> accepted)
		{
			return new JsonArray(items.Where(i => !accepted.Contains(Number(i, "id"))).Select(i => i.DeepClone()).ToArray());
		}

		static JsonObject Keep(System.Collections.Generic.Dictionary<string, string> store, JsonNode data)
		{
			var fields = data as JsonObject;
			if (fields != null)
			{
				foreach (var field in fields)
				{
					store[field.Key] = Text(fields, field.Key);
				}
			}
			return new JsonObject();
		}

		// NONE when the server has no save and the game none worth keeping, or the two agree; STORE_LOCAL when the game's
		// save is at least as far on (by its session count); LOAD_SAVED when the game has no current save of its own
		// (it sends -1); ASK_USER when the server's save is further on.
		JsonObject CheckLocalStatus(User user, JsonNode data)
		{
			int level = Number(data, "level", -1);
			StoredSave save = user.save;
			string status;
			if (save == null)
			{
				status = level < 0 ? "NONE" : "STORE_LOCAL";
			}
			else if (level < 0)
			{
				status = "LOAD_SAVED";
			}
			else if (level == save.level && Number(data, "exp") == save.exp && Number(data, "money") == save.money && Number(data, "rubies") == save.rubies)
			{
				status = "NONE";
			}
			else
			{
				status = Number(data, "sessions_count") >= save.sessions_count ? "STORE_LOCAL" : "ASK_USER";
			}
			var reply = new JsonObject { ["status"] = status };
			if (status == "LOAD_SAVED" || status == "ASK_USER")
			{
				reply["save_last"] = SaveJson(save);
			}
			return reply;
		}

		JsonObject StoreSave(User user, JsonNode data)
		{
			string content = Text(data, "save_content") ?? "";
			string hash = Text(data, "hash");
			if (hash != null && hash != Md5(content))
			{
				throw new CommandError(COMMAND_NOT_DEFINED, "The save's hash does not match its content.");
			}
			user.save = new StoredSave
			{
				level = Number(data, "level"),
				exp = Number(data, "exp"),
				money = Number(data, "money"),
				rubies = Number(data, "rubies"),
				pays_count = user.paysCount,
				sessions_count = user.sessionsCount,
				save_version = Number(data, "save_version"),
				save_content = content,
				hash = Md5(content),
				save_date = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
			};
			return new JsonObject { ["pays_count"] = user.paysCount, ["sessions_count"] = user.sessionsCount, ["save_date"] = user.save.save_date };
		}

		static JsonObject SaveJson(StoredSave save)
		{
			return new JsonObject
			{
				["level"] = save.level, ["exp"] = save.exp, ["money"] = save.money, ["rubies"] = save.rubies,
				["pays_count"] = save.pays_count, ["sessions_count"] = save.sessions_count, ["save_version"] = save.save_version,
				["save_date"] = save.save_date, ["save_content"] = save.save_content, ["hash"] = save.hash,
			};
		}

		// The content bundles of the data file (bundles: name -> its version, category and tags), each served from this
		// stand-in (bundles/NAME); the meta, a JSON string as the game reads it, adds the archive's size, its MD5 as the
		// bundle's hash and its files as the assets.
		JsonObject Bundles()
		{
			var reply = new JsonObject();
			foreach (var entry in Data("bundles") as JsonObject ?? new JsonObject())
			{
				byte[] file = BundleFile(entry.Key);
				if (file == null) continue;
				var meta = (JsonObject)entry.Value.DeepClone();
				meta["fileSize"] = file.Length;
				meta["hash128"] = Convert.ToHexString(MD5.HashData(file)).ToLowerInvariant();
				meta["assets"] = new JsonArray(BundleFiles(entry.Key).Select(f => (JsonNode)Path.GetFileName(f)).ToArray());
				reply[entry.Key] = new JsonObject { ["path"] = Url + "bundles/" + entry.Key, ["meta"] = meta.ToJsonString() };
			}
			return reply;
		}

		string[] BundleFiles(string name)
		{
			string folder = Path.Combine(dataFolder, "bundles", Path.GetFileName(name));
			return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
		}

		// A bundle's folder (data/bundles/NAME) as a zip archive, the same bytes each time (one date for every file); null
		// for no such folder.
		byte[] BundleFile(string name)
		{
			string[] files = BundleFiles(name);
			if (files.Length == 0) return null;
			var buffer = new MemoryStream();
			using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
			{
				foreach (string file in files)
				{
					ZipArchiveEntry entry = zip.CreateEntry(Path.GetFileName(file));
					entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
					using (Stream stream = entry.Open())
					{
						stream.Write(File.ReadAllBytes(file));
					}
				}
			}
			return buffer.ToArray();
		}

		// Lower-case hex MD5 of the UTF-8 text, the digest the game sends with its save.
		static string Md5(string text)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		}

		JsonObject News(User user)
		{
			var news = new JsonArray();
			foreach (JsonNode item in Items("news"))
			{
				var entry = (JsonObject)item.DeepClone();
				entry["is_new"] = user.viewedNews.Contains(Number(item, "id")) ? 0 : 1;
				// A picture's name in the data file is served by this stand-in (img/NAME).
				entry["image"] = Url + "img/" + Text(item, "image");
				news.Add(entry);
			}
			var reply = new JsonObject { ["news"] = news };
			if (Data("update") is JsonObject)
			{
				reply["update"] = Data("update").DeepClone();
				reply["update"]["image"] = Url + "img/" + Text(Data("update"), "image");
			}
			return reply;
		}

		JsonObject Notice(JsonNode data)
		{
			string name = Text(data, "name");
			JsonNode notice = Items("notices").FirstOrDefault(n => Text(n, "name") == name);
			if (notice == null)
			{
				throw new CommandError(COMMAND_NOT_DEFINED, "No notice named " + name + ".");
			}
			return new JsonObject { ["notice"] = notice.DeepClone() };
		}

		JsonObject AddTicket(User user, JsonNode data)
		{
			var ticket = new Ticket
			{
				id = state.tickets.Count + 1, uid = user.uid, time = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
				email = Text(data, "email"), description = Text(data, "description"), messageType = Text(data, "messageType"),
				userLang = Text(data, "userLang"), userName = Text(data, "userName"), saveFileLength = (Text(data, "saveFile64") ?? "").Length,
			};
			state.tickets.Add(ticket);
			return new JsonObject { ["id"] = ticket.id };
		}

		JsonObject WheelContent(User user)
		{
			JsonArray sectors = Data("wheel")?["sectors"] as JsonArray ?? new JsonArray();
			return new JsonObject { ["sectors"] = sectors.DeepClone(), ["wheel_spins"] = user.wheelSpins };
		}

		// Picks one sector by its "weight" (1 when absent), spends a spin and adds a spin prize back.
		JsonObject Spin(User user)
		{
			JsonArray sectors = Data("wheel")?["sectors"] as JsonArray;
			if (sectors == null || sectors.Count == 0)
			{
				throw new CommandError(COMMAND_NOT_DEFINED, "The wheel has no sectors.");
			}
			if (user.wheelSpins <= 0)
			{
				throw new CommandError(CUS_NMCF, "No wheel spins left.");
			}
			int total = sectors.Sum(s => Math.Max(0, Number(s, "weight", 1)));
			int roll = random.Next(Math.Max(1, total));
			JsonNode picked = sectors[sectors.Count - 1];
			foreach (JsonNode sector in sectors)
			{
				roll -= Math.Max(0, Number(sector, "weight", 1));
				if (roll < 0)
				{
					picked = sector;
					break;
				}
			}
			user.wheelSpins--;
			user.wheelSpinsDone++;
			foreach (JsonNode item in picked["bonus"] as JsonArray ?? new JsonArray())
			{
				if (Text(item, "type") == "resource" && Text(item, "value") == "wheel_spins")
				{
					user.wheelSpins += Number(item, "count");
				}
			}
			var bonus = new JsonObject { ["sector"] = Number(picked, "number"), ["items"] = picked["bonus"]?.DeepClone() };
			return new JsonObject { ["bonus"] = bonus, ["wheel_spins"] = user.wheelSpins };
		}

		// A bonus's wheel spins (wheel_spins) are the user's once it is accepted (the wheel's count is kept here).
		static JsonObject Accept(System.Collections.Generic.List<int> accepted, JsonNode data, JsonArray offered, User spinsTo = null)
		{
			var ids = data?["ids"] as JsonArray ?? new JsonArray();
			foreach (JsonNode id in ids)
			{
				int number = id == null ? 0 : id.GetValue<int>();
				if (!offered.Any(o => Number(o, "id") == number))
				{
					throw new CommandError(COMMAND_NOT_DEFINED, "Nothing with id " + number + " is offered.");
				}
				if (!accepted.Contains(number))
				{
					accepted.Add(number);
					if (spinsTo != null)
					{
						spinsTo.wheelSpins += Math.Max(0, Number(offered.First(o => Number(o, "id") == number), "wheel_spins"));
					}
				}
			}
			return new JsonObject { ["ids"] = ids.DeepClone() };
		}

		// The daily bonus is due once a calendar day (UTC) while settings.bonusDaily lists days. Days count from 1, as
		// the game reads them against that list: the day after the last one taken (user.dailyStreak), wrapping at the
		// list's length, or day 1 again after a skipped day.
		bool DailyBonusDue(User user, out int day, out int nextDay, out int skipped)
		{
			int length = Items("settings", "bonusDaily").Count;
			DateTime today = DateTime.UtcNow.Date;
			DateTime last = user.lastDailyBonus == null ? DateTime.MinValue : DateTime.ParseExact(user.lastDailyBonus, "yyyy-MM-dd", CultureInfo.InvariantCulture);
			skipped = user.lastDailyBonus == null ? 0 : Math.Max(0, (int)(today - last).TotalDays - 1);
			day = length == 0 ? 0 : (skipped > 0 ? 0 : user.dailyStreak % length) + 1;
			nextDay = length == 0 ? 0 : day % length + 1;
			return length > 0 && last < today;
		}

		JsonObject AcceptDaily(User user)
		{
			int day, nextDay, skipped;
			if (!DailyBonusDue(user, out day, out nextDay, out skipped))
			{
				throw new CommandError(COMMAND_NOT_DEFINED, "Today's daily bonus is already taken.");
			}
			user.dailyStreak = day;
			user.lastDailyBonus = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			// time_start: seconds until the next bonus is due (next UTC midnight); is_progress: the bonus was taken.
			long next = (long)(DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow).TotalSeconds + 1;
			return new JsonObject { ["time_start"] = next, ["is_progress"] = true, ["rubiesProduction"] = RubiesProduction(user) };
		}

		// The ruby farm's status: it grows the rubies of the data's rubyFarm in its seconds, from the user's first status. A status
		// that finds them grown gives them (is_progress false: the game's farm holds them until the player takes them), and the
		// farm grows the next ones from then. The status tells the growth's time and the seconds left of it.
		JsonObject RubiesProduction(User user)
		{
			JsonNode farm = Data("rubyFarm");
			long now = Now(), seconds = Number(farm, "seconds", 86400);
			if (user.rubyFarmStart == 0)
			{
				user.rubyFarmStart = now;
			}
			bool grown = farm != null && now - user.rubyFarmStart >= seconds;
			if (grown)
			{
				user.rubyFarmStart = now;
			}
			return new JsonObject { ["rubies"] = Number(farm, "rubies"), ["rubiesNextLevel"] = Number(farm, "rubiesNextLevel"), ["is_progress"] = !grown,
				["time_total"] = seconds, ["time_left"] = seconds - (now - user.rubyFarmStart) };
		}

		// The bank's cards from bankCards in the data (each sold for real money through the store, which the stand-in
		// never confirms), keyed by their short id, and the user's count of payments.
		JsonObject BankInfo(User user)
		{
			var cards = new JsonObject();
			foreach (JsonNode card in Items("bankCards"))
			{
				cards[Text(card, "id")] = card.DeepClone();
			}
			var reply = new JsonObject { ["cards"] = cards, ["donate_count"] = user.paysCount };
			// The bank's sale (promo) for a user who has not paid, from the session that the data names on, starting again every period.
			JsonNode promo = Data("bankPromo");
			if (promo != null && user.paysCount == 0 && user.sessionsCount >= Number(promo, "fromSession", 1))
			{
				long period = Math.Max(1, Number(promo, "period", 1));
				reply["promo"] = new JsonObject { ["period"] = period, ["remain"] = period - Now() % period };
			}
			return reply;
		}

		// The subscription offer: its packs from the data and the seconds left of the offer, which starts again every period.
		JsonObject DolphinOffer()
		{
			JsonNode offer = Data("dolphin");
			if (offer == null)
			{
				throw new CommandError(CUS_NMCF, "No subscription is on offer.");
			}
			long period = Math.Max(1, Number(offer, "period", 1));
			return new JsonObject { ["buyTimeRemain"] = period - Now() % period, ["promos"] = offer["promos"]?.DeepClone() };
		}

		JsonObject RelateSocial(User user, JsonNode data)
		{
			string network = Text(data, "network") ?? Text(data, "social_net");
			string socialId = Text(data, "social_id");
			if (network != null && socialId != null)
			{
				user.socials[network] = socialId;
				user.socialNames[network] = Text(data, "name_first");
			}
			return new JsonObject { ["uid"] = user.uid };
		}

		// The answer to a social sign-in (SocialRelation handles each status), from who holds the account and what the
		// signed-in user holds: an account of this user restarts the session; another user's account switches to that
		// user, asking first which save to keep when it has one (ASK_USER_CHANGE for a user with no account of its own,
		// else USER_CHANGE naming this user's networks); a new account joins this user, unless it holds one already:
		// then a new game is offered (ASK_GAME_NEW for a second account of the same network, ASK_SOCIAL_RELATE for
		// another network, which may join this user instead).
		JsonObject SocialLogin(User user, JsonNode data)
		{
			string network = Text(data, "social_net");
			string socialId = Text(data, "social_id");
			User owner = state.users.Values.FirstOrDefault(u => network != null && u.socials.ContainsKey(network) && u.socials[network] == socialId);
			// The game's own provider without a network signs in with no id: it is no account of anybody's.
			var accounts = user.socials.Where(s => !string.IsNullOrEmpty(s.Value)).Select(s => s.Key).ToList();
			if (string.IsNullOrEmpty(socialId))
			{
				owner = null;
				accounts.Clear();
			}
			if (owner == user)
			{
				return new JsonObject { ["status"] = "SESSION_RESTART", ["uid"] = user.uid, ["token"] = user.token };
			}
			if (owner != null)
			{
				var change = new JsonObject { ["status"] = "USER_CHANGE", ["uid"] = owner.uid, ["token"] = owner.token };
				if (owner.save != null)
				{
					change["save_last"] = SaveJson(owner.save);
					if (accounts.Count == 0)
					{
						change["status"] = "ASK_USER_CHANGE";
						change["socialInfo"] = SocialInfo(owner, network);
					}
					else
					{
						change["socials"] = new JsonArray(accounts.Select(k => (JsonNode)k).ToArray());
					}
				}
				return change;
			}
			if (accounts.Count > 0)
			{
				string held = accounts.Contains(network) ? network : accounts[0];
				return new JsonObject
				{
					["status"] = held == network ? "ASK_GAME_NEW" : "ASK_SOCIAL_RELATE", ["uid"] = user.uid, ["token"] = user.token,
					["socialInfo"] = SocialInfo(user, held),
				};
			}
			RelateSocial(user, data);
			return new JsonObject { ["status"] = "SOCIAL_RELATE", ["uid"] = user.uid, ["token"] = user.token };
		}

		static JsonObject SocialInfo(User user, string network)
		{
			user.socialNames.TryGetValue(network, out string name);
			return new JsonObject { ["social_net"] = network, ["social_id"] = user.socials[network], ["name_first"] = name ?? "" };
		}

		// Friends' help with a broken building. The user's only friend here is the bot: it gives each request all the
		// helps it needs, one for each ruby that the repair costs, which the user then collects from its card.
		JsonObject CalcHelps(User user, JsonNode data)
		{
			user.helpCalculation = new HelpRequest
			{
				building_id = Text(data, "building"), calculation_id = user.helpCalculation == null ? 1 : user.helpCalculation.calculation_id + 1,
				helps_required = Math.Max(1, Number(data, "fix_rubies")),
			};
			return new JsonObject { ["helps_required"] = user.helpCalculation.helps_required, ["calculation_id"] = user.helpCalculation.calculation_id };
		}

		JsonObject RequestHelp(User user, JsonNode data)
		{
			HelpRequest calculation = user.helpCalculation;
			if (calculation == null || calculation.calculation_id != Number(data, "helps_required") || calculation.building_id != Text(data, "building"))
			{
				throw new CommandError(COMMAND_NOT_DEFINED, "No such calculation of helps.");
			}
			user.helpFix = new HelpRequest
			{
				building_id = calculation.building_id, building_unique = Text(data, "building_unique"), calculation_id = calculation.calculation_id,
				helps_required = calculation.helps_required,
			};
			user.helpedYou.Clear();
			user.helpedYou[Text(Data("bot"), "uid")] = calculation.helps_required;
			return new JsonObject { ["helps_required"] = calculation.helps_required };
		}

		// The counters that each answer carries, which the game watches for changes: the friends' helps waiting for the user.
		static JsonObject Counters(User user)
		{
			return new JsonObject { ["HelpFix_Helps"] = user.helpedYou.Values.Sum() };
		}

		// The helps a friend gave are added to the request's progress; the last one repairs the building.
		JsonObject ReceiveHelp(User user, JsonNode data)
		{
			string friend = Text(data, "friendUid") ?? "";
			if (user.helpFix == null || !user.helpedYou.TryGetValue(friend, out int helps))
			{
				throw new CommandError(CLN_NF, "No help from " + friend + ".");
			}
			user.helpedYou.Remove(friend);
			user.helpFix.progress += helps;
			var answer = new JsonObject { ["progress"] = user.helpFix.progress, ["bonus"] = new JsonArray() };
			if (user.helpFix.progress >= user.helpFix.helps_required)
			{
				answer["status"] = "FIXED";
			}
			return answer;
		}

		static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}
}
