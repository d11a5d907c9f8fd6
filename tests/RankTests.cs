/*
 * Two tests check the ranking boards after level 0 has been passed with three right answers under
 * a fixed clock. The first reads the weekly board, then the all-time board, then opens the profile
 * of the first row. The second lets the week end during the run and checks the first-place popup,
 * its 300-coin reward, the medal in the profile and the player's weekly data rolled over. Both
 * read field values from the printed screens with Rows and MapTests.Block.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class RankTests
{
	/// <summary>After level 0 the rating and the daily popups are closed.</summary>
	internal static readonly object[] FirstLevelAndPopups = MapTests.FirstLevel.Concat(new[] { "tap CloseButton", "wait 2", "tap CollectButton", "wait 2" }).ToArray();

	/// <summary>
	/// Collects the quoted value of each match in board order; the pattern also matches any field
	/// whose name ends with the given one, such as InfoName for Name.
	/// </summary>
	static string[] Rows(string board, string field)
	{
		return Regex.Matches(board, field + " \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
	}

	[Fact]
	public void TheBoardsListThePlayerAndTheBotsInOrderAndARowOpensItsProfile()
	{
		using (var game = new Game())
		{
			// The fixed clock is three days and eighteen hours before the Monday 04:00 ranking, so
			// after the run's waits the countdown reads 3 days and 17:5x.
			game.Settings["GAME_CLOCK"] = "2026-12-10T10:00:00";
			var screens = MapTests.Screens(game.Run(FirstLevelAndPopups.Concat(new[] { "tap BarButton", "tap TopRanksButton", "wait 2", "screen",
				"tap AllTimeTab", "screen", "tap RankItem(Clone)#1", "wait 3", "screen" }).ToArray()));

			// This week: the player's three right answers before the bots' none; the next ranking on
			// Monday 04:00.
			string weekly = MapTests.Block(screens[0], "TopRanksScreen");
			Assert.DoesNotContain("AllTimeLayout", weekly);
			Assert.DoesNotContain("InviteFriends", weekly);
			var names = Rows(weekly, "Name");
			Assert.True(names.Length >= 10);
			Assert.Equal("Tester", names[0]);
			// Only the player has answered this week: the first row has 3 right answers and each
			// bot has 0.
			Assert.Equal(new[] { "Correct answers: 3" }.Concat(Enumerable.Repeat("Correct answers: 0", names.Length - 1)), Rows(weekly, "Details"));
			// Places run 1, 2, 3 … with no gaps or shared places.
			Assert.Equal(Enumerable.Range(1, names.Length).Select(n => n.ToString()), Rows(weekly, "Place"));
			Assert.Contains("Days \"3\"\n          DaysLabel \"DAYS\"\n          Time \"17:5", weekly);

			// All time: by right answers, which for the bots follow their levels.
			string allTime = MapTests.Block(screens[1], "TopRanksScreen");
			Assert.DoesNotContain("WeeklyLayout", allTime);
			names = Rows(allTime, "Name");
			// Each Details value reads "Level N"; the prefix is cut off before parsing.
			var levels = Rows(allTime, "Details").Select(d => int.Parse(d.Substring("Level ".Length))).ToArray();
			Assert.Equal(names.Length, levels.Length);
			Assert.Equal(levels.OrderByDescending(l => l), levels);
			// The Tester passed level 0, so its stored gameplayLevel is 1 and the board shows
			// Level 2.
			Assert.Equal(2, levels[System.Array.IndexOf(names, "Tester")]);

			// The first row opens that player's profile.
			string profile = MapTests.Block(screens[2], "ProfilePopup");
			// RankItem(Clone)#1 is the first row, so the profile must be names[0]'s, with the
			// matching level.
			Assert.Contains("InfoName \"" + names[0] + "\"", profile);
			Assert.Contains("InfoLevel \"Level: " + levels[0] + "\"", profile);
		}
	}

	[Fact]
	public void AtTheWeeksEndThePlayerFirstOfTheWeekGetsThePopupAndItsReward()
	{
		using (var game = new Game())
		{
			// Monday shortly before 04:00, the server's end of the week.
			game.Settings["GAME_CLOCK"] = "2026-12-14T03:58:00";
			// The level, the popups and the 100-second wait carry the fixed clock past Monday
			// 04:00, so the week closes during the run.
			var screens = MapTests.Screens(game.Run(FirstLevelAndPopups.Concat(new[] { "wait 100", "screen",
				"tap WeeklyRankingPopup(Clone)/Root/CloseButton", "wait 3", "tap ProfileButton", "wait 3", "screen" }).ToArray()));

			string popup = MapTests.Block(screens[0], "WeeklyRankingPopup");
			Assert.Contains("TrophyImage (picture trophy_1)", popup);
			Assert.Contains("TrophyDesc \"You were first of the week!\"", popup);
			Assert.Contains("Value \"300\"", popup);
			// Reads the number under the Coins block of a screen, before and after the popup is
			// closed.
			int Coins(string screen) => int.Parse(Regex.Match(MapTests.Block(screen, "Coins"), "Value \"(\\d+)\"").Groups[1].Value);
			Assert.Equal(Coins(screens[0]) + 300, Coins(screens[1]));

			// The place is counted in the profile, and the new week starts from nothing.
			Assert.Contains("Medal (picture medal_1)\n                Count \"1\"", MapTests.Block(screens[1], "ProfilePopup"));
			// Q_WeeklyRanksData is kept as a JSON string in the row, so it is parsed a second
			// time.
			var week = JsonNode.Parse((string)MapTests.Player(game)["Q_WeeklyRanksData"]);
			Assert.Equal(1, (int)week["WeeklyPlace1"]);
			// The roll-over moves the 3 answers into PreviousWeekAnswered, resets the active count
			// to 0 and starts the new week at 04:00.
			Assert.Equal(0, (int)week["LastWeeklyPlace"]);
			Assert.Equal(3, (int)week["PreviousWeekAnswered"]);
			Assert.Equal(0, (int)week["ActiveWeekAnswered"]);
			Assert.Equal("12/14/2026 04:00:00", (string)week["_activeWeekStart"]);
		}
	}
}
