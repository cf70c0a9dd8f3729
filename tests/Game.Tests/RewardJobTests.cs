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

	[Fact]
	public void TheDailyBonusOfDayOneIsTakenFromItsHudIcon()
	{
		string output = city.Job("tap 1201 120\nwait 3\nscreen\ntap 100 510\nwait 4\n");
		Assert.Contains("label lblCaption: \"DAY 12\"", Window(output, "WndDailyBonus")); // the stand-in's twelve days
		Assert.Equal(Stand.Coins(city.next) + 100, Stand.Coins(output));
		Assert.Contains("no window open", Window(output));
		Assert.NotNull(Stand.Hud(output, "lblTimer")); // the time to the next day's bonus
	}

	[Fact]
	public void AnAdminAwardOfRubiesIsTakenAfterTheWelcomeGift()
	{
		// The friends button shows the server's awards one after the other: the welcome gift's coins, then the rubies.
		string output = city.Job("tap 592 45\nwait 2\ntap 100 510\nwait 3\nscreen\ntap 100 510\nwait 3\n");
		Assert.Contains("label txtMessage: \"Rubies for the mayor\"", output);
		Assert.Contains("label txtValue: \"3\"", output);
		Assert.Equal(Stand.Rubies(city.next) + 3, Stand.Rubies(output));
	}

	[Fact]
	public void TheHudsNewsButtonShowsTheNewsAndAnItemsButtonGoesWhereItSays()
	{
		string output = city.Job("tap 505 45\nwait 3\nscreen\ntap 100 510\nwait 2\n");
		string news = Window(output, "WndNews"); // the HUD's (the start's came before)
		Assert.Contains("label label: \"Welcome\"", news);
		Assert.Contains("label buttonLabel: \"Go\"", news); // the stand-in's news "Goto Settings"
		Assert.Contains("window wndSettings", Window(output));
	}

	[Fact]
	public void TheHolidayShopSellsADecorationForTheHolidayMoneyOfAnAward()
	{
		// The awards (coins, rubies, 50 holiday money), the friends' windows closed, then the shop: its second item costs 40.
		string output = city.Job("tap 592 45\nwait 2\ntap 100 510\nwait 2\ntap 100 510\nwait 2\ntap 100 510\nwait 2\ntap 1200 700\nwait 2\ntap 1200 700\nwait 1\n"
			+ "tap 853 45\nwait 2\nscreen\ntap 190 510\nwait 2\ntap 157 45\nwait 2\npress tabIconsInactive2\nwait 2\n");
		Assert.Contains("label lblHolidayMoneyPrice: \"40\"", Window(output, "WndEventShop"));
		string storage = Window(output); // the storage's buildings tab
		Assert.Contains("label itemName: \"Easter cottage\"", storage);
		Assert.Contains("label lblCount: \"In stock 1\"", storage);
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
		// The stand-in's sale (bankPromo) begins at a user's third session: a copy of the city started three times on one stand-in.
		using (var stand = city.Copy())
		{
			const string Start = "wait 1\ntap 510 396\nwait 6\n";
			for (int session = 1; session < 3; session++) stand.Play(Start + "tap 1200 700\nwait 1\nquit\n"); // the news read
			// The day's bank opens by itself, then the sale's window, whose button leads to the bank again; its first card bought.
			string output = stand.Play(Start + "screen\ntap 1200 700\nwait 2\nscreen\ntap 100 510\nwait 2\ntap 100 510\nwait 3\nscreen\nquit\n");
			Assert.DoesNotContain("Exception", output);
			Assert.Contains("window wndActionBank100", output);
			Assert.NotNull(Stand.Hud(output, "lblTimeRemain")); // the sale's time left
			Assert.Contains("window GUIErrorPopup", Window(output));
			Assert.Equal(Stand.Rubies(city.next), Stand.Rubies(output));
		}
	}

	[Fact]
	public void TheStorageOfferOfAPromoCodeShowsInTheOffersWindowAndItsPurchaseIsRefused()
	{
		// The stand-in's code STORAGE starts the storage cells offer (its bank card "st"); its buy button pressed.
		using (var live = new LiveCity("city-game://promo/STORAGE"))
		{
			live.Send("wait 3\nscreen\ntap 100 510\nwait 3\n");
			string output = live.Quit();
			string offer = Window(output, "GUIWndActionsRoundabout");
			Assert.Contains("label lblAddCells: \"+20\"", offer);
			Assert.Contains("label lblPrice: \"Buy for 1.99\"", offer);
			Assert.Contains("window GUIErrorPopup", Window(output));
			Assert.Equal(Stand.Coins(city.next), Stand.Coins(output));
			Assert.Equal(Stand.Rubies(city.next), Stand.Rubies(output));
		}
	}
}
