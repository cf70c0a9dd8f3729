// The city's special places as a player reaches them, through the host program from a copy of the tutorial city:
// breakdowns and their repair, hidden places, garbage and flowers, collections, gem stones, the wheel of fortune,
// the ruby farm, the UFO and the secret laboratory.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class SpecialPlacesJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	// The farm (at 765 490) makes its 2-second product nine times, each collected: with the tutorial's one, its life is spent
	// and it breaks. Its technology, farming (learned from the start), rises a level at the 5th, 10th and 20th wheat: the
	// level's window, shown and closed by its button, gives its rubies (1, 1 and 2).
	internal const string Harvest = "tap 765 490\nwait 0.5\ntap 100 510\nwait 2.2\ntap 765 490\nwait 0.7\n";
	internal const string TechnologyLevel = "screen\ntap 100 510\nwait 1\n";
	internal static string NineHarvests => string.Concat(Enumerable.Repeat(Harvest, 4)) + TechnologyLevel + string.Concat(Enumerable.Repeat(Harvest, 5)) + TechnologyLevel;

	// The lines that `screen` printed for the map the last time.
	static string[] Map(string output) => output.Split('\n').Reverse().TakeWhile(l => l != "map").ToArray();

	[Fact]
	public void AFarmBreaksAtItsTenthHarvestAndIsRepairedForRubies()
	{
		string output = city.Job(NineHarvests + "tap 765 490\nwait 1\nscreen\ntap 370 510\nwait 1\n");
		Assert.Contains("window WndBuildingBroken", output);
		Assert.Contains("label textField: \"LEAK\"", output);
		Assert.Contains("label textField: \"Close\"\n  button btnOk [OnOkButtonPressed]", output); // the technology level's window
		Assert.Contains(Map(output), l => l.Contains("building farm(Clone) at 765 490 (IDLE)"));
		Assert.Equal(Stand.Rubies(city.next) + 1 + 1 - 2, Stand.Rubies(output));
	}

	// The hidden place beside the city (its research balloon at 668 449, the place at 668 415): researched, finished for a
	// ruby, opened; its window then tells what was found.
	[Fact]
	public void AHiddenPlaceIsResearchedFinishedForARubyAndFound()
	{
		string output = city.Job("tap 668 449\nwait 1\ntap 100 510\nwait 1\ntap 668 415\nwait 1\ntap 190 510\nwait 1\ntap 668 449\nwait 1\ntap 668 415\nwait 1\n");
		Assert.Contains("[Analytics] ResearchSpeedup(\"quest_house2\")", output);
		Assert.Contains("label textField: \"Old lighthouse found\"", output);
		Assert.Equal(Stand.Rubies(city.next) - 1, Stand.Rubies(output));
	}

	// The new city's flower (626 408) pays its coins; its garbage (571 394) starts the ecology tutorial, which centres the
	// camera on it, and its popup's button (at the centre) clears it for its price.
	[Fact]
	public void AFlowerIsCollectedAndGarbageClearedForCoins()
	{
		string output = city.Job("tap 626 408\nwait 2\ntap 571 394\nwait 1\ntap 640 360\nwait 1\n");
		Assert.Contains("[Analytics] GarbageCollect(\"garbage_1\")", output);
		Assert.Equal(Stand.Coins(city.next) + 15 - 60, Stand.Coins(output));
		Assert.DoesNotContain(Map(output), l => l.Contains("building flower_1") || l.Contains("building garbage_1"));
	}

	// The Residence's rent (its balloon at 640 408) brings a wrench; the storage's tools tab (the HUD's collections button)
	// shows it, and its buy window (opened once the storage closes) sells one more for rubies.
	[Fact]
	public void ARentBringsAToolAndTheStorageSellsOneMoreForRubies()
	{
		string output = city.Job("tap 640 408\nwait 4\ntap 244 45\nwait 2\ntap 280 510\nwait 1\nkey Escape\nwait 2\nscreen\ntap 100 510\nwait 1\ntap 244 45\nwait 2\n");
		Assert.Contains("label textField: \"WRENCH\"", output);
		Assert.Contains("label lblCount: \"2\"", output.Substring(output.LastIndexOf("window WndBigStorage", StringComparison.Ordinal)).Split("\nhud")[0]);
		Assert.Equal(Stand.Rubies(city.next) - 2, Stand.Rubies(output));
	}

	// At level 5 the wheel of fortune (529 374) opens; its window, closed, keeps its free spin, so the next start finds the
	// wheel on (not a producing building). Its one spin (280 510) stops on the server's sector, whose prize the prize
	// window gives.
	[Fact]
	public void AtLevelFiveTheWheelOfFortuneSpinsAndGivesItsPrize()
	{
		using (var stand = TutorialCity.Copy(LevelCity.Shared.atFive.dataFolder))
		{
			string first = stand.Play(TutorialCity.Start + "tap 529 374\nwait 3\nkey Escape\nwait 2\nquit\n");
			string output = stand.Play("wait 1\ntap 510 396\nwait 6\nscreen\ntap 529 374\nwait 3\ntap 280 510\nwait 15\nscreen\ntap 100 510\nwait 2\nscreen\nquit\n");
			Assert.DoesNotContain("Exception", first + output);
			Assert.Contains(Map(output.Split("\nscene ")[1]), l => l.Contains("building quest_house23(Clone) at 529 374 (PRODUCTION_NORMAL)"));
			string before = output.Substring(0, output.LastIndexOf("\nscene ", StringComparison.Ordinal));
			string[] prize = before.Split("label lblPrize: \"")[1].Split('"')[0].Split(' ');
			Assert.Equal(prize[1] == "money" ? Stand.Coins(before) + int.Parse(prize[0]) : Stand.Coins(before), Stand.Coins(output));
			Assert.Equal(prize[1] == "rubies" ? Stand.Rubies(before) + int.Parse(prize[0]) : Stand.Rubies(before), Stand.Rubies(output));
		}
	}

	// The ruby turtle (543 339) stands beside the city and takes the server's farm status: growing from the start (for 20 s
	// in this stand-in's data), its window (a tap on it) shows the time left of the status and closes itself when it runs
	// out, when the next status finds the rubies grown; its balloon (543 374) then gives the farm's rubies. The farm then
	// takes the status again: its window shows the time left of the next growth, which the farm's end then finds grown. No
	// faster next level is told, so the window shows no time gained by it.
	[Fact]
	public void TheRubyTurtleGrowsTheServersRubiesWhichItsBalloonGives()
	{
		string data = Path.GetTempFileName();
		var server = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "server-data.json")));
		server["rubyFarm"]["seconds"] = 20;
		File.WriteAllText(data, server.ToJsonString());
		string output = LevelCity.Shared.Job("tap 543 339\nwait 1\nscreen\nwait 20\nscreen\ntap 543 374\nwait 2\ntap 543 339\nwait 1\nscreen\nwait 14\n",
			atLevelFive: true, serverData: data);
		File.Delete(data);
		string[] screens = output.Split("\nscene ");
		string growing = screens[screens.Length - 4], grown = screens[screens.Length - 3], again = screens[screens.Length - 2];
		Assert.Contains("window WndTurtleInfo", growing);
		Assert.Matches("label lblTimeLeft: \"00:(1\\d|0[1-9])\"", growing);
		Assert.DoesNotContain("lblUpgradedTime", growing);
		Assert.Contains(Map(growing), l => l.Contains("building quest_house22(Clone) at 543 339 (RUBY_FARM_PRODUCTION)"));
		Assert.Contains("no window open", grown);
		Assert.Contains(Map(grown), l => l.Contains("building quest_house22(Clone) at 543 339 (RUBY_FARM_PRODUCTION_COMPLETE)"));
		Assert.Equal(Stand.Rubies(grown) + (int)server["rubyFarm"]["rubies"], Stand.Rubies(again));
		Assert.Contains("window WndTurtleInfo", again);
		Assert.Matches("label lblTimeLeft: \"00:(1\\d|0[1-9])\"", again);
		Assert.Contains(Map(output), l => l.Contains("building quest_house22(Clone) at 543 339 (RUBY_FARM_PRODUCTION_COMPLETE)"));
	}

	// Past the tutorial the quest list's UFO row opens the UFO (closed again), as the UFO itself (765 298) does: its cargo
	// bay opened, its prize taken, loaded with the wheat lotus in storage (there since the city was loaded). The taps at
	// 100 510 go to the bay and to the prize window's button, wherever the random prize puts it; once the quest's window is
	// closed, its experience brings the next level.
	[Fact]
	public void TheUFOsBayIsOpenedAndLoadedForItsExperience()
	{
		string output = city.Job("press ufoQuestsButton\nwait 2\nscreen\nkey Escape\nwait 1\ntap 765 298\nwait 2\n" + string.Concat(Enumerable.Repeat("tap 100 510\nwait 2\n", 5))
			+ "press button_quest_complete\nwait 3\n");
		Assert.Contains("window WndUFO", output.Split("\nscene ")[2]);
		Assert.Contains("[Analytics] UFoOpenBay(\"ufo01\"", output);
		Assert.Contains("[Analytics] QuestComplete(\"ufo01\")", output);
		Assert.Contains("window WindowNewLevel", output.Substring(output.LastIndexOf("\nscene ", StringComparison.Ordinal)));
	}

	// Past the UFO's levels its landing site (765 298, its research balloon at 765 332) is researched twice; the quest list's
	// laboratory row then opens the secret laboratory over its loading sign, which its start closes (closed again), and so does
	// the site, whose first room (106 538) asks for a fish pie. A Fishery makes one (the pie's missing fish bought, the pie
	// finished now from its hint at 536 423, then collected), the camera following the Fishery leaves the site at 779 298; the
	// room's task loads the pie, and the room then gives its random prize, whose window's button is at 100 510 (a stone's shows
	// its card only when asked: none of the card's arrows).
	[Fact]
	public void PastTheUFOItsSiteIsResearchedIntoTheLaboratoryWhoseRoomIsLoadedForItsPrize()
	{
		const string Research = "tap 765 332\nwait 1\ntap 100 510\nwait 6\ntap 765 332\nwait 1\n";
		const string FishPie = "tap 640 360\nwait 1\ntap 730 360\nwait 1\ntap 190 510\nwait 1\ntap 100 510\nwait 1\ntap 190 510\nwait 1\n"
			+ "tap 536 423\nwait 1\ntap 100 510\nwait 2\ntap 536 423\nwait 2\n";
		string output = LevelCity.Shared.Job(Research + Research + "press labQuestsButton\nuntil WndLabaratory\nscreen\nkey Escape\nwait 1\n"
			+ ProductionJobTests.Fishery + FishPie
			+ "tap 779 298\nuntil WndLabaratory\ntap 106 538\nwait 2\nscreen\npress btnLoad\nwait 1\nscreen\npress btnLoadBay\nwait 2\n"
			+ "tap 106 538\nwait 2\nscreen\ntap 100 510\nwait 2\n");
		string[] screens = output.Split("\nscene ");
		Assert.Contains("window WndLabaratory", screens[2]);
		Assert.Contains("window WndLabTasks", screens[screens.Length - 4]);
		Assert.Contains("label lblProductCountGreen: \"1 / 1\"", screens[screens.Length - 4]);
		Assert.Contains("window WndLabLoad", screens[screens.Length - 3]);
		Assert.Contains("label lblProductCount: \"1 / 1\"", screens[screens.Length - 3]);
		Assert.Matches("window (WndMoneyToUser|WndGemFound)", screens[screens.Length - 2]);
		Assert.DoesNotContain("button btnNext", screens[screens.Length - 2]);
		Assert.Contains("[Analytics] QuestComplete(\"sl_5\")", output);
		Assert.DoesNotMatch("window (WndMoneyToUser|WndGemFound)", screens[screens.Length - 1]);
	}

	// At level 5 (the gems' level) the gem shop (751 319) sells its first two stones (their cards at 100 510 and 190 510,
	// bought at 640 510) for their rubies. The gems tutorial then runs to its end: its first quest's go button shows the farm (at 685 447 then),
	// whose first gem slot takes the tutorial's stone, and a wheat lotus made there with it ends the quest; the second's
	// research of fishing ends the tutorial. The slot's hint then tells its stone and offers only to take it out: to destroy
	// a stone that ages (the tutorial's is of a random class), to put an immortal one back into the storage. The storage's
	// gems tab (157 45, then its tab icon) holds what is left: a stone's card turns to the next by its arrow; the tab's Spread
	// (all selected, the card closed by a change of tab) puts them into buildings of their kind.
	[Fact]
	public void AtLevelFiveTheGemShopSellsAStoneThatABuildingTakes()
	{
		const string GemsTutorial = "press guiQuest_l9gem1\nwait 2\npress button_go_l9gem1_task0\nwait 2\ntap 685 447\nwait 1\npress slots0\nwait 1\n"
			+ "press btnPlaceGem\nwait 2\npress BtnProduce\nwait 4\ntap 685 447\nwait 2\npress button_quest_complete\nwait 2\n"
			+ "press guiQuest_l9gem2\nwait 2\npress button_go_l9gem2_task1\nwait 3\npress btnResearch_fishing\nwait 2\nkey Escape\nwait 2\npress button_quest_complete\nwait 2\n";
		string output = LevelCity.Shared.Job("tap 751 319\nwait 2\ntap 100 510\nwait 1\nscreen\ntap 640 510\nwait 2\ntap 190 510\nwait 1\nscreen\ntap 640 510\nwait 2\nkey Escape\nwait 1\n" + GemsTutorial
			+ "tap 685 447\nwait 1\npress slots0\nwait 1\nscreen\npress btnDestroyGem\nwait 1\npress btnRemoveGem\nwait 1\nkey Escape\nwait 1\n"
			+ "tap 157 45\nwait 2\npress tabIconsInactive3\nwait 2\nscreen\npress collectionItem(Clone)\nwait 1\npress btnNext\nwait 1\nscreen\n"
			+ "press tabIconsInactive0\nwait 1\npress tabIconsInactive3\nwait 1\npress btnSpread\nwait 1\npress btnSelectAll\nwait 1\npress btnConfirm\nwait 1\n", atLevelFive: true);
		string[] screens = output.Split("\nscene ");
		// Two stones bought, each for the price that its card shows.
		int Cost(string card) => int.Parse(card.Substring(card.LastIndexOf("label lblStoneCost: \"", StringComparison.Ordinal)).Split('"')[1]);
		string first = screens[screens.Length - 6], second = screens[screens.Length - 5];
		Assert.Equal(Stand.Rubies(first) - Cost(first), Stand.Rubies(second));
		Assert.Equal(Stand.Rubies(second) - Cost(second), Stand.Rubies(output));
		Assert.Matches("\\[Analytics\\] GemStonePlaced\\(\"\\w+\", \"\\w+\", \"farm\"", output);
		Assert.Contains("[Analytics] QuestComplete(\"l9gem2\")", output);
		string hint = screens[screens.Length - 4].Split("\nhud")[0];
		Assert.Contains("label gemDescription: ", hint); // the slot's stone, in its hint
		Assert.Contains(Regex.Match(output, "GemStonePlaced\\(\"(\\w+)\"").Groups[1].Value.StartsWith("timed") ? "button btnDestroyGem" : "button btnRemoveGem", hint);
		Assert.DoesNotContain("button btnPlaceGem", hint);
		Assert.Matches("\\[Analytics\\] GemStoneRemoved\\(\"\\w+\", \"\\w+\", \"farm\"\\)", output);
		string storage = screens[screens.Length - 3].Split("\nhud")[0];
		Assert.Contains("label caption: \"Gems\"", storage);
		Assert.Contains("label lblSize: ", storage); // the stone's size
		// The first stone's card, turned to the next stone by its arrow (the storage holds more than one).
		string browsed = screens[screens.Length - 2].Split("\nhud")[0];
		Assert.Contains("button btnPrev [PrevStone]", browsed);
		string secondName = Regex.Matches(storage, "label lblName: \"(.*)\"")[1].Groups[1].Value.Replace("\\n", " ");
		Assert.Contains("label lblStoneName: \"" + secondName.ToUpper() + "\"", browsed);
		Assert.Matches("label lblMessage: \"(The stones are in the buildings.|Stones with no building for them: \\d+.)\"", screens[screens.Length - 1]);
	}
}
