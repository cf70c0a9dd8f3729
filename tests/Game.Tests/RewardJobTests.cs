// The rewards and offers that the server hands out (jobs 20, 22, 29, 30, 37 and 38), each run through the host on a copy
// of the city taken through the tutorial (TutorialCity.Job), against a stand-in that takes no payments.
using System.IO;
using Xunit;

public class RewardJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	// What the last `screen` that shows a window of that name prints of it (up to the HUD), or all the open windows of the last one.
	static string Window(string output, string name = "") =>
		output.Substring(System.Math.Max(0, output.LastIndexOf(name == "" ? "\nscene " : "window " + name, System.StringComparison.Ordinal))).Split("\nhud\n")[0];

	// After the awards, the friends button's windows (each with the server's answer) closed by a tap on the shade.
	const string Friends = "until wndSocialConnect\ntap 1200 700\nuntil wndSocialFriends\ntap 1200 700\nwait 1\n";

	[Fact]
	public void TheDailyBonusOfDayOneIsTakenFromItsHudIcon()
	{
		// The days dragged to the left, the day's card with its collect button off screen, and the arrow back to the day; the bonus
		// taken there, then its window opened again: the days with the time to the next one's, none to take.
		string output = city.Job("tap 1201 120\nwait 3\ndrag 900 400 300 400 0.5\nwait 1\nscreen\npress btnScrollLeft\nwait 1\ntap 100 510\nwait 4\nscreen\ntap 1201 120\nwait 3\n");
		string[] screens = output.Split("\nscene ");
		Assert.Contains("label lblCaption: \"DAY 12\"", screens[screens.Length - 3]); // the stand-in's twelve days
		Assert.Contains("button buttonGetBonus [Buy]: off screen", screens[screens.Length - 3]);
		Assert.Equal(Stand.Coins(city.next) + 100, Stand.Coins(output));
		Assert.Contains("no window open", screens[screens.Length - 2]);
		Assert.NotNull(Stand.Hud(output, "lblTimer")); // the time to the next day's bonus
		string again = Window(output, "WndDailyBonus");
		Assert.Contains("label lblCaption: \"DAY 12\"", again);
		Assert.Contains("label lblTimer:", again);
		Assert.DoesNotContain("buttonGetBonus", again);
	}

	[Fact]
	public void AKeyDaysChestOpensAndItsCoinsAreCollected()
	{
		// The stand-in's days from its third on, whose key opens the first chest: 500 coins and a part of the turtle's blueprint.
		string data = Path.GetTempFileName();
		var server = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data", "server-data.json")));
		var days = server["settings"]["bonusDaily"].AsArray();
		days.RemoveAt(0);
		days.RemoveAt(0);
		for (int i = 0; i < days.Count; i++) days[i]["day"] = i + 1;
		File.WriteAllText(data, server.ToJsonString());
		string output;
		using (var copy = new Stand(ownServer: true, data))
		{
			copy.CopyCity(city.stand.dataFolder);
			// The day's key taken; the chest's prizes fly out, and its collect button takes them.
			output = copy.Play(TutorialCity.Start + "tap 1201 120\nwait 3\ntap 100 510\nuntil btnCollect\nwait 8\nscreen\ntap 100 510\nwait 6\nscreen\nquit\n");
		}
		File.Delete(data);
		Assert.DoesNotContain("Exception", output);
		string chest = Window(output, "WndDailyBonus");
		Assert.Contains("label lbl_count: \"x500\"", chest);
		Assert.Contains("button btnCollect [CollectBonus]", chest);
		Assert.Equal(Stand.Coins(city.next) + 500, Stand.Coins(output));
		Assert.Contains("no window open", Window(output));
	}

	// The experience of the save that a start loads.
	static int Exp(string output) => int.Parse(System.Text.RegularExpressions.Regex.Match(output, @"LOCAL SAVE INFO: level=\d+ exp=(\d+)").Groups[1].Value);

	[Fact]
	public void TheServersAwardsOfFishAWrenchWheelSpinsAndExperienceAreTaken()
	{
		// At level 5, where the wheel opens: the seven awards (coins, rubies, holiday money, 2 fish, a wrench, 2 spins, 30
		// experience), the friends' windows closed, then the storage, its collections' tab and the wheel of fortune (529 374).
		// A later start loads the experience, and the friends button shows no award again.
		string output, later;
		using (var copy = TutorialCity.Copy(LevelCity.Shared.atFive.dataFolder))
		{
			output = copy.Play(TutorialCity.Start + SocialJobTests.Awards + Friends
				+ "tap 157 45\nwait 2\nscreen\npress tabIconsInactive1\nwait 1\nscreen\nkey Escape\nwait 1\ntap 529 374\nuntil wndWOF\nscreen\nquit\n");
			later = copy.Play("wait 1\ntap 510 396\nwait 6\ntap 592 45\nuntil wndSocialConnect\nscreen\nquit\n");
		}
		Assert.DoesNotContain("Exception", output + later);
		Assert.Equal(Exp(output) + 30, Exp(later));
		Assert.DoesNotContain("wndAdminAward", later);
		Assert.Contains("window wndSocialConnect", later);
		string[] screens = output.Split("\nscene ");
		Assert.Contains("label textField: \"Fish\"\n  label lblCostMoney: \"40\"\n  label lblQuantity: \"2\"", screens[screens.Length - 3]);
		Assert.Contains("label lblDescription: \"Wrench\"\n  label lblCount: \"1\"", screens[screens.Length - 2]); // the collections' tab
		Assert.Contains("label lblRotationsCount: \"3\"", Window(output, "wndWOF")); // the server's one and the award's two
	}

	[Fact]
	public void AnAdminAwardOfRubiesIsTakenAfterTheWelcomeGift()
	{
		// The friends button shows the server's awards one after the other: the welcome gift's coins, then the rubies.
		string output = city.Job("tap 592 45\nuntil wndAdminAward\ntap 100 510\nuntil wndAdminAward\nscreen\ntap 100 510\nwait 3\n");
		Assert.Contains("label txtMessage: \"Rubies for the mayor\"", output);
		Assert.Contains("label txtValue: \"3\"", output);
		Assert.Equal(Stand.Rubies(city.next) + 3, Stand.Rubies(output));
	}

	[Fact]
	public void TheHudsNewsButtonShowsTheNewsAndAnItemsButtonGoesWhereItSays()
	{
		// Two drags to the left turn to the last of the three pages, two to the right back to the first.
		string left = "drag 900 400 300 400 0.5\nwait 1\n", right = "drag 300 400 900 400 0.5\nwait 1\n";
		string output = city.Job("tap 505 45\nuntil WndNews\n" + left + left + "screen\n" + right + right + "tap 190 510\nwait 2\n");
		string news = Window(output, "WndNews"); // the HUD's (the start's came before)
		Assert.Contains("label label: \"Welcome\"", news);
		Assert.Contains("label buttonLabel: \"Go\"", news); // the stand-in's news "Goto Settings"
		Assert.Contains("button button [ButtonClick]: off screen (-2810 510)", news); // the first page's, two pages to the left
		Assert.Contains("button closeBtn [CloseSelf]", news);
		Assert.Contains("window wndSettings", Window(output));
	}

	[Fact]
	public void ANewsItemsShopButtonOpensTheStoreAtItsPage()
	{
		// The stand-in's one news item leads to the store's businesses, the store's first opening of the run.
		string data = Path.GetTempFileName();
		var server = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data", "server-data.json")));
		server["news"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"id\": 1, \"date\": 1765670400, \"header\": \"Shops\", \"text\": \"Open a cafe.\", \"image\": \"news.png\", \"shortcut\": \"Goto Shop BUSINESS\"}]");
		File.WriteAllText(data, server.ToJsonString());
		string output = TutorialCity.Job(city.stand.dataFolder, "tap 505 45\nuntil WndNews\ntap 190 510\nuntil WindowStore\n", data);
		File.Delete(data);
		Assert.Contains("window WindowStore", Window(output));
	}

	[Fact]
	public void TheHolidayShopSellsADecorationForTheHolidayMoneyOfAnAward()
	{
		// Without holiday money the shop's second item (40) asks for more: its window offers to ask friends or to produce the
		// holiday's products; it is closed with the shop. Then the awards (coins, rubies, 50 holiday money, fish, a wrench,
		// spins, experience), the friends' windows closed, and the shop again, which shows the holiday money before the purchase and after it.
		// The cottage bought waits in the storage's buildings tab, whose place button places it.
		string output = city.Job("tap 853 45\nwait 2\ntap 190 510\nwait 2\nscreen\ntap 1200 700\nwait 1\ntap 1200 700\nwait 1\n"
			+ SocialJobTests.Awards + Friends
			+ "tap 853 45\nwait 2\nscreen\ntap 190 510\nwait 2\ntap 853 45\nwait 2\nscreen\ntap 1200 700\nwait 1\ntap 157 45\nwait 2\npress tabIconsInactive2\nwait 2\n"
			+ "screen\npress BtnPlace\nwait 2\ntap 535 252\nwait 2\n");
		string notEnough = Window(output, "wndNotEnoughMoney");
		Assert.Contains("label lblDescr: \"Ask your friends for help.\"", notEnough);
		Assert.Contains("label lblDescr: \"Make holiday products and sell them.\"", notEnough);
		Assert.Contains("label lblHolidayMoneyPrice: \"40\"", Window(output, "WndEventShop"));
		// The holiday money: the awards' 50 before the purchase, 10 in the shop opened again after it.
		string[] shops = output.Split("window WndEventShop");
		Assert.Contains("label label: \"50\"", shops[shops.Length - 2].Split("\nhud\n")[0]);
		Assert.Contains("label label: \"10\"", Window(output, "WndEventShop"));
		string storage = Window(output.Substring(0, output.LastIndexOf("\nscene ", System.StringComparison.Ordinal))); // the storage's buildings tab
		Assert.Contains("label itemName: \"Easter cottage\"", storage);
		Assert.Contains("label lblCount: \"In stock 1\"", storage);
		// Placed from there (its place popup's OK).
		Assert.Contains("building easter_h_2(Clone) at 640 360 (CONSTRUCTING", output.Substring(output.LastIndexOf("\nscene ", System.StringComparison.Ordinal)));
	}

	[Fact]
	public void TheDolphinSubscriptionIsOfferedAndItsPurchaseIsRefused()
	{
		// The offer's icon (the server's promoSubscription "can_buy"), its window of three packs, the first pack bought.
		string output = city.Job("tap 1210 525\nwait 2\nscreen\ntap 100 510\nwait 3\n");
		string offer = Window(output, "WndActionDolphinPropose");
		Assert.Contains("label lblPrice: \"2.99\"", offer);
		Assert.Contains("label lblDays: \"30\"", offer);
		Assert.Contains("window GUIErrorPopup", Window(output));
		Assert.Equal(Stand.Coins(city.next), Stand.Coins(output));
		Assert.Equal(Stand.Rubies(city.next), Stand.Rubies(output));
	}

	[Fact]
	public void TheBanksSaleOfAThirdSessionLeadsToTheBankWhosePurchaseIsRefused()
	{
		// The stand-in's sale (bankPromo) begins at a user's third session: a copy of the city started three times on one stand-in,
		// whose data lack the dolphin offer, so that the sale's icon is the HUD's only turning offer icon and stays on screen.
		string data = Path.GetTempFileName();
		var server = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data", "server-data.json"))).AsObject();
		server.Remove("dolphin");
		File.WriteAllText(data, server.ToJsonString());
		using (var stand = TutorialCity.Copy(city.stand.dataFolder, data))
		{
			const string Start = "wait 1\ntap 510 396\nwait 6\n";
			for (int session = 1; session < 3; session++) stand.Play(Start + "tap 1200 700\nwait 1\nquit\n"); // the news read
			// The day's bank opens by itself, then the sale's window, whose button leads to the bank again, closed; the sale's
			// icon opens the bank too, whose first card is bought.
			string output = stand.Play(Start + "until WndBank\nscreen\ntap 1200 700\nwait 2\nscreen\ntap 100 510\nwait 2\ntap 1200 700\nwait 1\n"
				+ "press iconActionBank100(Clone)\nwait 2\nscreen\ntap 100 510\nwait 3\nscreen\nquit\n");
			File.Delete(data);
			Assert.DoesNotContain("Exception", output);
			Assert.Contains("window wndActionBank100", output);
			Assert.NotNull(Stand.Hud(output, "lblTimeRemain")); // the sale's time left
			string[] screens = output.Split("\nscene ");
			Assert.Contains("window WndBank", screens[screens.Length - 2]); // the icon's (the sale's bank was closed)
			Assert.Contains("window GUIErrorPopup", Window(output));
			Assert.Equal(Stand.Rubies(city.next), Stand.Rubies(output));
		}
	}

	[Fact]
	public void TheSpinsOfferOfAPromoCodeIsLeftAfterItsCaution()
	{
		// The stand-in's code SPINS offers 25 wheel spins at its promo card's price (bank cards 25wofspins and
		// 25wofspinspromo); its close button asks first, and the answer to leave (190 510) closes it.
		using (var live = new LiveCity("city-game://promo/SPINS"))
		{
			live.Send("until WndActionSpin\nscreen\ntap 190 510\nwait 2\nscreen\ntap 190 510\nwait 2\n");
			string output = live.Quit();
			string offer = Window(output, "WndActionSpin");
			Assert.Contains("label lblBuyBtn: \"Buy for 1.99\"", offer);
			Assert.Contains("label lblPrice: \" 4.99\"", offer);
			Assert.Contains("button btnBuy [Buy]", offer);
			Assert.Contains("window WndConfirmation", output);
			Assert.Contains("If you close this window, the offer will be gone. Leave it?", Window(output, "WndConfirmation"));
			Assert.Contains("[Analytics] ActionSpinsClosed()", output);
			Assert.Contains("no window open", Window(output));
		}
	}

	[Fact]
	public void TheStorageAndProtectionOffersShowInTheOffersWindowAndTheirPurchasesAreRefused()
	{
		// The stand-in's code STORAGE starts the storage cells offer (its bank card "st"); its buy button pressed, the refusal
		// closed. Then a second farm (the store's first card, placed and finished from its hint at 640 395) and the first
		// both broken from the debug menu (Tools > Buildings), with no wrench to mend them: the second breakdown brings the
		// protection offer (its bank card "protection"), whose buy button is pressed too.
		using (var live = new LiveCity("city-game://promo/STORAGE"))
		{
			live.Send("until GUIWndActionsRoundabout\n");
			string offer = Window(live.Screen(), "GUIWndActionsRoundabout");
			live.Send("tap 100 510\nwait 3\n");
			string refused = Window(live.Screen());
			live.Send("press btnOk\nwait 1\ntap 70 45\nwait 1\ntap 100 510\nwait 1\ntap 535 252\nwait 3\ntap 640 395\nwait 2\n"
				+ "tap 10 710\nwait 1\npress Tools\npress Buildings\npress BreakDownOneBuilding\nwait 1\npress BreakDownOneBuilding\ntap 1000 360\n"
				+ "until GUIWndActionsRoundabout\nscreen\npress btnBuy\nwait 3\n");
			string output = live.Quit();
			Assert.Contains("label lblAddCells: \"+20\"", offer);
			Assert.Contains("label lblPrice: \"Buy for 1.99\"", offer);
			Assert.Contains("window GUIErrorPopup", refused);
			string protect = Window(output, "GUIWndActionsRoundabout");
			Assert.Contains("label lblBuyBtn: \"Protect for 0.99\"", protect);
			Assert.Contains("label lblDiscount: \"-95 %\"", protect); // against the smallest ruby pack above 200 (280 for 19.99)
			Assert.Contains("[Analytics] ActionProtectShown(\"farm\")", output);
			Assert.Contains("window GUIErrorPopup", Window(output));
			Assert.Equal(Stand.Coins(city.next) - 100, Stand.Coins(output)); // the farm's
			Assert.Equal(Stand.Rubies(city.next), Stand.Rubies(output));
		}
	}

	[Fact]
	public void TheToolsAndDecorationOffersShowTheirPurchasesAreRefusedAndTheToolsOfferIsBackOnTheNextStart()
	{
		// At level 5 the farm broken from the debug menu takes the level's breakdown (a short circuit: two fuses of 5 rubies),
		// which brings the tools offer (its bank card "tools"), whose buy button is pressed; the store's factory (ecology -200)
		// is placed and finished from its hint, and tapped: its production window (the fish pie). The next start restores the tools offer (its window, its icon, its time left)
		// and counts the factory in the ecology: the garbage cleared then (60 coins) brings the decoration offer, the fountain
		// at half its 30 rubies, whose buy finds too few rubies.
		using (var stand = TutorialCity.Copy(LevelCity.Shared.atFive.dataFolder))
		{
			string first = stand.Play(TutorialCity.Start + "tap 10 710\nwait 1\npress Tools\npress Buildings\npress BreakDownOneBuilding\ntap 1000 360\n"
				+ "until GUIWndActionsRoundabout\nscreen\npress btnBuy\nwait 3\nscreen\npress btnOk\nwait 1\ntap 70 45\nwait 2\ntap 100 510\nwait 2\ntap 535 252\nwait 7\n"
				+ "tap 640 395\nwait 2\ntap 640 360\nuntil WndProcessing\nscreen\nkey Escape\nwait 1\nquit\n");
			string next = stand.Play("wait 1\ntap 510 396\nwait 6\nuntil GUIWndActionsRoundabout\nscreen\ntap 1200 700\nwait 2\ntap 571 394\nwait 1\ntap 640 360\n"
				+ "until GUIWndActionsRoundabout\nscreen\npress btnBuy\nwait 2\nscreen\nquit\n");
			Assert.DoesNotContain("Exception", first + next);
			string tools = Window(first, "GUIWndActionsRoundabout");
			Assert.Contains("label lblTotalRubies: \"47\"", tools); // five fuses, three wrenches, two pumps
			Assert.Contains("label totalPrice: \" ( 4.99 ) \"", tools); // the smallest ruby pack above them (60)
			Assert.Contains("button GUIToolsAction(Clone) [OnPress]", first);
			Assert.Contains("window GUIErrorPopup", first);
			Assert.Contains("label lblName: \"Fish pie\"", Window(first, "WndProcessing"));
			string restored = next.Split("\nscene ")[1];
			Assert.Matches("window GUIWndActionsRoundabout[^\n]*\n  label timer: \"5\\d:\\d\\d\"", restored);
			Assert.Matches("label lblTime: \"5\\d:\\d\\d\"\n", restored); // its icon's
			Assert.Contains("button GUIToolsAction(Clone) [OnPress]", restored);
			Assert.Contains("label lblName: \"Fountain\"\n  label lblPrice: \"15\"\n  label lblOldPrice: \"30\"", Window(next, "GUIWndActionsRoundabout"));
			Assert.Contains("button GUIDecorAction(Clone) [OnPress]", next);
			Assert.Contains("label lblCount: \"15\"", Window(next, "wndNotEnoughMoney"));
			Assert.Equal(Stand.Coins(first.Split("\nscene ")[1]) - 250 - 60, Stand.Coins(next));
			Assert.Equal(Stand.Rubies(first.Split("\nscene ")[1]), Stand.Rubies(next));
		}
	}
}
