// The jobs that the host's hold, drag and wheel reach, on a copy of the tutorial city (farm at 765 490, house at
// 799 493, tree at 661 350): moving, rotating and selling a building and the edit modes (job 5), the camera's pan, zoom
// and hidden buildings (job 46), and the place popup's OK button, which follows its building when the camera moves.
using System;
using System.Linq;
using Xunit;

public class TouchJobTests
{
	readonly TutorialCity city = TutorialCity.Shared;

	// The screen point of a building in each `screen` of the output that shows it, in order.
	static int[][] At(string output, string building) =>
		output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("building " + building + "(Clone) at "))
			.Select(l => l.Split(' ').Skip(3).Take(2).Select(int.Parse).ToArray()).ToArray();

	static string LastScreen(string output) => output.Substring(output.LastIndexOf("\nscene ", StringComparison.Ordinal));

	[Fact]
	public void AHeldBuildingIsRotatedMovedAndPutDownTheTreeIsSoldAndARoadLaidAndTakenUp()
	{
		// A hold lifts the farm, its popup rotates it, a drag moves it and OK (on the other side once rotated) puts it
		// down; in edit mode a tap picks the tree up and its sale asks first; edit roads lays a road and takes it up.
		string output = city.Job("hold 765 492 1\nwait 1\ntap 849 403\nwait 1\ndrag 765 492 665 452 1\nwait 1\ntap 745 365\nwait 1\n"
			+ "tap 1120 135\nwait 1\ntap 661 352\nwait 1\ntap 577 430\nwait 1\nscreen\ntap 100 510\nwait 1\n"
			+ "tap 1120 210\nwait 1\ntap 560 300\nwait 1\nscreen\ntap 560 300\nwait 1\n");
		Assert.Contains("BuildingMove(\"farm\")", output);
		Assert.Equal(new[] { 661, 452 }, At(output, "farm").Last());
		Assert.Contains("label textField: \"Sell the building for 5 coins?\"", output);
		Assert.DoesNotContain("building Tree", LastScreen(output));
		string roadLaid = output.Substring(0, output.LastIndexOf("\nscene ", StringComparison.Ordinal));
		Assert.Equal(Stand.Coins(city.next), Stand.Coins(roadLaid)); // the tree's 5 coins paid the road
		Assert.Equal(Stand.Coins(city.next) + 1, Stand.Coins(output)); // the road taken up pays 1 back
	}

	[Fact]
	public void TheCameraPansZoomsAndHidesTheBuildingsAndTheBottomBar()
	{
		// A drag to the left pans as far as the world's bounds let it, the wheel zooms in, the zoom button goes to the
		// widest preset, the grid button hides the buildings and the hide-bottom button slides the bottom bar off screen. The
		// grid button again brings the buildings back with their balloons: the Residence's rent is collected by its balloon.
		string output = city.Job("drag 640 300 240 300 1\nwait 1\nscreen\nwheel 1\nwait 1\nscreen\ntap 1120 435\nwait 1\nscreen\n"
			+ "tap 1120 285\nwait 1\nscreen\ntap 1120 360\nwait 1\nscreen\ntap 1120 285\nwait 1\ntap 637 403\nwait 2\n");
		string[] screens = output.Split("\nscene ");
		string hidden = screens[screens.Length - 2];
		int[][] farm = At(output, "farm"), house = At(output, "residential_house_1");
		Assert.Equal(5, farm.Length); // the start, the pan, the wheel, the zoom button; then hidden; then back
		Assert.Equal(new[] { 685, 490 }, farm[1]);
		Func<int, int> apart = i => house[i][0] - farm[i][0];
		Assert.True(apart(2) > apart(1) && apart(3) < apart(1), string.Join(" ", Enumerable.Range(0, 4).Select(apart)));
		Assert.DoesNotContain("building residential_house_1", hidden); // the garbage is a service and stays
		Assert.Contains("button ShowBuildDialog [ShowBuildDialog]: off screen", hidden);
		Assert.Equal(Stand.Coins(city.next) + 10, Stand.Coins(output));
	}

	[Fact]
	public void ThePlacePopupsOkFollowsItsBuildingWhenTheCameraMoves()
	{
		// The house bought in the store waits at the screen's centre with its OK below left (556 273); a drag pans the
		// camera 66 pixels (to its limit there) and the OK goes with it. Another house bought (the store opens at its tab)
		// waits with its cancel above right (745 462), which takes it away unpaid.
		string output = city.Job("tap 70 45\nwait 2\ntap 370 510\nwait 1\ntap 100 510\nwait 2\ndrag 300 600 900 600 1\nwait 1\ntap 622 273\nwait 2\nscreen\n"
			+ "tap 70 45\nwait 2\ntap 100 510\nwait 2\ntap 745 462\nwait 1\n");
		Assert.Equal(Stand.Coins(city.next) - 100, Stand.Coins(output));
		Assert.Contains("building residential_house_1(Clone) at 706 360 (CONSTRUCTING", output);
		Assert.DoesNotContain("(PREPARING_BUILDING)", LastScreen(output));
		Assert.DoesNotContain("place_building_button_ok", LastScreen(output));
	}
}
