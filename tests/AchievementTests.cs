/*
 * Drives the game through scripted runs and checks achievements: the streak popup, its 25-coin
 * reward, the unlocked list saved on the device and in the server's Tester row, the achievements
 * screen in a later run, and which saved list loads. Store writes both lists straight into
 * playerprefs.json and server.json before a run, Unlocked builds a list holding one owned entry
 * and an update time, and Coins reads the coin counter from a screen dump.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class AchievementTests
{
	const string OpenScreen = "tap AchievementsButton";

	/// <summary>
	/// If the Coins block has no quoted digits, the match yields an empty group and int.Parse
	/// throws, which fails the test.
	/// </summary>
	static int Coins(string screen)
	{
		return int.Parse(Regex.Match(MapTests.Block(screen, "Coins"), "Value \"(\\d+)\"").Groups[1].Value);
	}

	static string Unlocked(string owned, string time)
	{
		// The second list stays empty; the time string goes in as given, so the two tests'
		// timestamps decide which list loads.
		return "{\"_achievements\":[\"" + owned + "\"],\"_achievements2\":[],\"_updateTime\":\"" + time + "\"}";
	}

	/// <summary>Stores the unlocked lists of the device and of the PlayerData row, each with its time.</summary>
	static void Store(Game game, string onDevice, string onServer)
	{
		game.Change("playerprefs.json", prefs => prefs["strings"]["AchievementsUnlocked"] = onDevice);
		// Single throws unless exactly one PlayerData row is named Tester.
		game.Change("server.json", store => store["classes"]["PlayerData"].AsArray().Single(r => (string)r["playerName"] == "Tester")["AchievementsUnlocked"] = onServer);
	}

	[Fact]
	public void FiveRightAnswersInARowUnlockAnAchievementWithItsRewardAndTheScreenListsItAfterARestart()
	{
		using (var game = new Game())
		{
			// Level 0, then level 1 after the rating and daily popups: the fifth right answer in a row.
			var screens = MapTests.Screens(game.Run(MapTests.FirstLevel
				.Concat(new[] { "tap CloseButton", "wait 2", "tap CollectButton", "wait 3", "tap PlayerCar/Root/Car/CarImage", "wait 5" })
				.Concat(MapTests.Answers(2)).Concat(new object[] { Game.RightAnswer, "wait 2", "screen", "tap ContinueButton", "wait 8", "screen",
					"tap CloseButton", "wait 2", "tap CloseButton", "wait 3", "screen" }).ToArray()));
			// The level's own coins from the result screen, e.g. "Coins: +12" gives 12.
			int levelCoins = int.Parse(Regex.Match(screens[0], "ResultCoins \"Coins: \\+(\\d+)\"").Groups[1].Value);
			string popup = MapTests.Block(screens[1], "AchievementPopup");
			Assert.Contains("Caption \"Achievement unlocked!\"", popup);
			Assert.Contains("AchievementTitle \"Streak of 5\"", popup);
			Assert.Contains("Value \"25\"", popup);
			// The reward waits as pending coins with the level's until the popups are closed.
			Assert.DoesNotContain("AchievementPopup", screens[2]);
			// The counter must grow by the level's coins plus the reward only after the popups
			// close, e.g. 100 + 12 + 25 = 137.
			Assert.Equal(Coins(screens[1]) + levelCoins + 25, Coins(screens[2]));
			// The device prefs and the server row must hold the same list.
			foreach (string saved in new[] { (string)game.Prefs()["strings"]["AchievementsUnlocked"], (string)MapTests.Player(game)["AchievementsUnlocked"] })
			{
				var list = JsonNode.Parse(saved);
				Assert.Equal(new[] { "qconsequtive1" }, list["_achievements"].AsArray().Select(a => (string)a));
				Assert.Empty(list["_achievements2"].AsArray());
			}

			// A later run opens the achievements screen through the bar, then taps item #9 to show
			// that achievement's popup again.
			screens = MapTests.Screens(game.Run("wait 15", "tap BarButton", OpenScreen, "wait 3", "screen", "tap AchievementItem(Clone)#9", "wait 2", "screen"));
			// An unlocked entry shows its full Icon rather than IconSmaller.
			Assert.Contains("Icon (picture qconsequtive1)", screens[0]);
			Assert.DoesNotContain("IconSmaller (picture qconsequtive1)", screens[0]);
			popup = MapTests.Block(screens[1], "AchievementPopup");
			Assert.Contains("Caption \"Achievement unlocked!\"", popup);
			Assert.Contains("AchievementTitle \"Streak of 5\"", popup);
		}
	}

	[Fact]
	public void OnLoadTheNewerOfTheDevicesAndTheServersListsWins()
	{
		using (var game = new Game())
		{
			game.Run(Game.NewGuest.Append("tap CloseButton").ToArray());

			// The server's time is the later one, so levels25 shows as unlocked and the device's
			// answers100 only as IconSmaller.
			Store(game, Unlocked("answers100", "01/01/2020 10:00:00"), Unlocked("levels25", "01/02/2020 10:00:00"));
			string screen = Game.LastScreen(game.Run("wait 15", "tap BarButton", OpenScreen, "wait 3", "screen"));
			Assert.Contains("Icon (picture levels25)", screen);
			Assert.Contains("IconSmaller (picture answers100)", screen);

			// Now the device's time is the later one, so the two entries swap places.
			Store(game, Unlocked("answers100", "01/03/2020 10:00:00"), Unlocked("levels25", "01/02/2020 10:00:00"));
			screen = Game.LastScreen(game.Run("wait 15", "tap BarButton", OpenScreen, "wait 3", "screen"));
			Assert.Contains("Icon (picture answers100)", screen);
			Assert.Contains("IconSmaller (picture levels25)", screen);
		}
	}
}
