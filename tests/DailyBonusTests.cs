/*
 * Checks the daily bonus over runs on chosen days. Each run sets the clock through GAME_CLOCK, and
 * the test reads the printed screens and the Tester row of server.json. Between runs the row is
 * edited so that the next run starts from a chosen streak or last login.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class DailyBonusTests
{
	/// <summary>The phone's clock at ten in the morning of a March day.</summary>
	static Dictionary<string, string> Day(int day) { return new Dictionary<string, string> { ["GAME_CLOCK"] = "2026-03-" + day.ToString("00") + "T10:00:00Z" }; }

	/// <summary>A new guest on day 10 closes the language prompt and collects the first day's bonus.</summary>
	static string FirstDay(Game game)
	{
		// The screen is taken before CollectButton, so the last screen of the output still shows
		// the bonus popup.
		return game.Run(Day(10), Game.NewGuest.Concat(new[] { "tap CloseButton", "wait 2", "screen", "tap CollectButton", "wait 2" }).ToArray());
	}

	static JsonNode Tester(Game game) { return game.Rows("PlayerData").Single(r => (string)r["playerName"] == "Tester"); }

	static void SetStreak(Game game, int days)
	{
		string path = Path.Combine(game.Data, "server.json");
		var store = JsonNode.Parse(File.ReadAllText(path));
		// Single fails unless exactly one row is named Tester, and the game reads the new streak
		// only on its next run.
		store["classes"]["PlayerData"].AsArray().Single(r => (string)r["playerName"] == "Tester")["consecutiveDaysLogin"] = days;
		File.WriteAllText(path, store.ToJsonString());
	}

	/// <summary>
	/// The Shadow line is optional, so the counter matches whether or not it is printed.
	/// </summary>
	static void AssertCoins(string screen, int coins) { Assert.Matches("\n +Coins\n( +Shadow .*\n)? +Value \"" + coins + "\"", screen); }

	[Fact]
	public void TheNextDayTheBonusShowsThatDayAndPaysItsCoinsAndTheSameDayShowsNothing()
	{
		using (var game = new Game())
		{
			string first = Game.LastScreen(FirstDay(game));
			Assert.Contains("DailyPopup", first);
			Assert.Contains("RewardCaption \"25 Coins\"", first);
			Assert.Contains("DayNumber \"Day 7\"", first);
			// The last update late in the evening: the next morning is the next day all the same.
			game.Change("server.json", s => s["classes"]["PlayerData"].AsArray().Single(r => (string)r["playerName"] == "Tester")["lastlogin"]["iso"] = "2026-03-10T22:00:00.000Z");

			// Part 0 of the split is the output before the first screen, so next[1] shows the
			// popup and next[2] the map after collecting.
			var next = game.Run(Day(11), "wait 12", "screen", "tap CollectButton", "wait 2", "screen").Split("> screen\n");
			Assert.Contains("RewardCaption \"50 Coins\"", next[1]);
			Assert.DoesNotContain("DailyPopup", next[2]);
			// 75 is the first day's 25 plus the second day's 50.
			AssertCoins(next[2], 75);
			Assert.Equal(1, (int)Tester(game)["consecutiveDaysLogin"]);
			Assert.StartsWith("2026-03-11", (string)Tester(game)["lastlogin"]["iso"]);

			string sameDay = Game.LastScreen(game.Run(Day(11), "wait 12", "screen"));
			Assert.DoesNotContain("DailyPopup", sameDay);
			AssertCoins(sameDay, 75);
			Assert.Equal(1, (int)Tester(game)["consecutiveDaysLogin"]);
		}
	}

	[Fact]
	public void AfterTheSeventhDayOrAMissedDayTheStreakStartsAgainAtTheFirstDay()
	{
		using (var game = new Game())
		{
			FirstDay(game);
			SetStreak(game, 6);
			string afterSeventh = Game.LastScreen(game.Run(Day(11), "wait 12", "screen"));
			Assert.Contains("RewardCaption \"25 Coins\"", afterSeventh);
			Assert.Equal(0, (int)Tester(game)["consecutiveDaysLogin"]);

			SetStreak(game, 3);
			// Day 14 is at least two days past the last login, so the streak of 3 resets as well.
			string afterGap = Game.LastScreen(game.Run(Day(14), "wait 12", "screen"));
			Assert.Contains("RewardCaption \"25 Coins\"", afterGap);
			Assert.Equal(0, (int)Tester(game)["consecutiveDaysLogin"]);
		}
	}
}
