using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class MapTests
{
	/// <summary>The new guest closes the language prompt, taps the car and passes level 0 with the
	/// right answers, back on the map.</summary>
	internal static readonly object[] FirstLevel = Game.NewGuest
		.Concat(new[] { "tap CloseButton", "tap PlayerCar/Root/Car/CarImage", "wait 5", "tap TutorialButton" })
		.Concat(Answers(3)).Append("wait 6").ToArray();

	/// <summary>Taps the right answer that many times, each followed by the result's Continue.</summary>
	internal static object[] Answers(int count)
	{
		return Enumerable.Range(0, count).SelectMany(i => new object[] { Game.RightAnswer, "wait 2", "tap ContinueButton", "wait 2" }).ToArray();
	}

	/// <summary>The screens printed in the output, in order.</summary>
	internal static string[] Screens(string output)
	{
		return output.Split("> screen\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();
	}

	/// <summary>The Tester's PlayerData row.</summary>
	internal static JsonNode Player(Game game)
	{
		return game.Rows("PlayerData").Single(r => (string)r["playerName"] == "Tester");
	}

	/// <summary>Bots saved on the device, as BotsManager keeps those a challenge refers to: they are
	/// loaded with the generated ones on the next start.</summary>
	internal static void SaveBots(Game game, params JsonObject[] bots)
	{
		game.Change("playerprefs.json", prefs =>
		{
			var strings = prefs["strings"].AsObject();
			var saved = bots.Select(b => b.ToJsonString()).Prepend((string)strings["SavedBots"]).Where(s => !string.IsNullOrEmpty(s));
			strings["SavedBots"] = string.Join(";", saved);
		});
	}

	internal static JsonObject Bot(int id, string name, string vehicle, int avatar, int level)
	{
		return new JsonObject
		{
			["botId"] = id, ["playerName"] = name, ["gender"] = "male", ["selectedVehicle"] = vehicle, ["guestAvatar"] = avatar,
			["country"] = "DE", ["gameplayLevel"] = level, ["purchasedVehicles"] = "{\"vehicles\":[\"r_bicycle\",\"" + vehicle + "\"]}",
			["Q_AnsweredCorrect"] = 20, ["Q_AnsweredWrong"] = 5, ["Q_AnsweredTotal"] = 25, ["Q_AverageTime"] = 100f,
			["AchievementsUnlocked"] = "",
		};
	}

	/// <summary>The picture of the map's cell named n ("" while it is hidden).</summary>
	static string Cell(string screen, int n)
	{
		string cells = screen.Substring(screen.IndexOf("\n      Cells\n", StringComparison.Ordinal));
		return Regex.Match(cells, @"\n {8}" + n + @"(?: \(picture (\w+)\))?\n").Groups[1].Value;
	}

	/// <summary>The lines of the object named so and of everything under it.</summary>
	internal static string Block(string screen, string name)
	{
		var lines = screen.Split('\n');
		int at = Array.FindIndex(lines, l => l.TrimStart().StartsWith(name, StringComparison.Ordinal));
		Assert.True(at >= 0, name + " is not on the screen");
		int indent = lines[at].Length - lines[at].TrimStart().Length;
		return string.Join("\n", lines.Skip(at).TakeWhile((l, i) => i == 0 || l.Length - l.TrimStart().Length > indent));
	}

	[Fact]
	public void TheCarStandsOnTheStoredLevelWithThePlayerFirstAndMovesOnAfterAPassedLevel()
	{
		using (var game = new Game())
		{
			string passed = Game.LastScreen(game.Run(FirstLevel.Append("screen").ToArray()));
			Assert.Equal(1, (int)Player(game)["gameplayLevel"]);
			// The car covers the cell it stands on; the next one opens.
			Assert.Equal("", Cell(passed, 2));
			Assert.Equal("cell", Cell(passed, 3));

			// Back at level 5, where three saved bots stand too: the player's avatar leads the group
			// and the others follow by the cost of their vehicles (the layout lists the cheapest first).
			game.Change("server.json", store => store["classes"]["PlayerData"].AsArray().Single(r => (string)r["playerName"] == "Tester")["gameplayLevel"] = 5);
			SaveBots(game, Bot(50, "Cheap", "m_scooter", 11, 5), Bot(51, "Dear", "a_airplane", 12, 5), Bot(52, "Middle", "c_police", 13, 5));
			var screens = Screens(game.Run("wait 15", "screen", "tap PlayerCar/Root/Car/CarImage", "wait 5", "screen"));
			string group = Block(screens[0], "PlayerAvatar");
			Assert.Contains("UserImage (picture avatar_" + (int)Player(game)["guestAvatar"] + ")", group.Split("ExtraAvatar")[0]);
			int cheap = group.IndexOf("avatar_11)"), middle = group.IndexOf("avatar_13)"), dear = group.IndexOf("avatar_12)");
			Assert.True(0 < cheap && cheap < middle && middle < dear, group);
			Assert.Equal("", Cell(screens[0], 6));
			Assert.Contains("cell_done", Enumerable.Range(1, 5).Select(n => Cell(screens[0], n)));
			Assert.DoesNotContain("cell_done", Enumerable.Range(6, 10).Select(n => Cell(screens[0], n)));
			Assert.Contains("LevelCaption \"Level 6\"", screens[1]);
		}
	}

	[Fact]
	public void TheAdminResetToLevelZeroClosesTheCellsAhead()
	{
		using (var game = new Game())
		{
			game.Run(Game.NewGuest);
			game.SetPlayer(("playerEmail", "admin@example.com"), ("gameplayLevel", 5));
			string screen = Game.LastScreen(game.Run("wait 15", "tap AdminButton", "tap AdminButton", "tap AdminResetButton", "wait 3", "screen"));
			Assert.Equal("cell", Cell(screen, 2));
			Assert.All(Enumerable.Range(3, 4), n => Assert.Equal("", Cell(screen, n)));
		}
	}

	[Fact]
	public void AnotherPlayersAvatarOpensTheirProfile()
	{
		using (var game = new Game())
		{
			game.Run(Game.NewGuest.Append("tap CloseButton").ToArray());
			var dear = Bot(51, "Dear", "s_santassleigh", 12, 0);
			dear["AchievementsUnlocked"] = "{\"_achievements\":[\"levels25\"],\"_achievements2\":[],\"_updateTime\":\"01/01/2017 10:00:10\"}";
			SaveBots(game, dear);

			// The group on the player's cell opens; the dearest vehicle's driver is the last avatar.
			string profile = Block(Game.LastScreen(game.Run("wait 15", "tap PlayerAvatar", "tap PlayerAvatar/ExtraMarkers/ExtraAvatar(Clone)", "wait 8", "screen")), "ProfilePopup");
			Assert.Contains("InfoName \"Dear\"", profile);
			Assert.Contains("InfoLevel \"Level: 1\"", profile);
			Assert.Contains("InfoFlag (picture DE)", profile);
			Assert.Contains("Percent \"80%\"\n              Count \"(20)\"", profile);
			Assert.Contains("Percent \"20%\"\n              Count \"(5)\"", profile);
			Assert.Contains("Seconds \"4.0\"", profile);
			Assert.Contains("NameLabel \"Bicycle\"", profile);
			Assert.Contains("NameLabel \"Santas Sleigh\"", profile);
			// Its achievements: the stored one unlocked, the others with its progress.
			Assert.Contains("Icon (picture levels25)", profile);
			Assert.Contains("IconSmaller (picture answers100)\n                ProgressBar\n                  Fill\n                  Percent \"20%\"", profile);
			Assert.Contains("Percent \"4%\"", Block(profile, "AchievementsProgress"));
		}
	}
}
