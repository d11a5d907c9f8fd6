using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Bots: the players BotsManager makes so that Ann has opponents in the random tab, a missile sent
/// to one, the result it comes to after its time, the challenge the bot sends back, and all of them
/// kept on the device across a restart.
/// </summary>
public class BotTests
{
	/// <summary>The bots of the random tab at those places (highest level first) picked, and the missile sent.</summary>
	static string[] ToBots(params int[] places)
	{
		return new[] { "tap RandomTab", "screen" }.Concat(places.Select(n => "tap OpponentItem(Clone)#" + n))
			.Concat(new[] { "tap MissileOpponent(Clone)/Root/ConfirmButton", "wait 2" }).ToArray();
	}

	/// <summary>Waits out the bot's delay (30 seconds at most), the time of the challenge just sent
	/// (the first the game reckons after it) and the release of its result.</summary>
	static readonly Func<string, string> UntilTheResult = output =>
	{
		string sent = output.Substring(output.LastIndexOf("> tap MissileOpponent(Clone)/Root/ConfirmButton", StringComparison.Ordinal));
		return "wait " + (int.Parse(Regex.Match(sent, @"CALCULATED CHALLENGE TIME: (\d+)").Groups[1].Value) + 40);
	};

	/// <summary>The name and the level shown of the nth bot of the random tab.</summary>
	static (string name, string level) Bot(string screen, int n)
	{
		var row = Regex.Matches(screen.Substring(screen.IndexOf("RandomsList", StringComparison.Ordinal)), "Name \"([^\"]+)\"\n *Details \"([^\"]+)\"")[n - 1];
		return (row.Groups[1].Value, row.Groups[2].Value);
	}

	/// <summary>The level shown for the bot in the random tab.</summary>
	static string Level(string screen, string bot) { return Regex.Match(screen, "Name \"" + bot + "\"\n *Details \"([^\"]+)\"").Groups[1].Value; }

	static string LevelUp(string level) { return "Level " + (int.Parse(level.Split(' ')[1]) + 1); }

	/// <summary>The entries BotsManager keeps under a PlayerPrefs key, each a JSON object.</summary>
	static JsonNode[] Saved(Game game, string key)
	{
		return ((string)game.Prefs()["strings"][key]).Split(';', StringSplitOptions.RemoveEmptyEntries).Select(s => JsonNode.Parse(s)).ToArray();
	}

	[Fact]
	public void AChallengeToABotIsResolvedAfterItsTimeAndTheBotsRevengeIsPlayed()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			// With 750 coins bought, Ann sends the Firecracker to her friend Bob and to a bot, 300 coins.
			var screens = ChallengeTests.Screens(game.Run(ChallengeTests.LoggedIn.Concat(ChallengeTests.Buy750Coins(game))
				.Concat(ChallengeTests.Missile(4)).Append("tap OpponentItem(Clone)#2").Concat(ToBots(2)).Concat(new object[] { "wait 8", "screen", UntilTheResult, "screen",
				"tap ChallengeResult(Clone)/Root/CloseButton", "tap EveryplayPopup(Clone)/Root/CloseButton", "wait 35", "screen",
				"tap ChallengeNewPopup(Clone)/Root/ConfirmButton", "wait 5", "tap TutorialButton" }).Concat(MapTests.Answers(3)).Concat(new object[] { "wait 10", "screen",
				"tap ChallengeResult(Clone)/Root/CloseButton", "tap EveryplayPopup(Clone)/Root/CloseButton", "wait 3" }).Concat(ChallengeTests.Missile(4)).Concat(new[] { "tap RandomTab", "screen" }).ToArray()));

			var (bot, level) = Bot(screens[0], 2);
			Levels.AssertCounter(screens[1], "Coins", 185 + 750 - 300);
			Assert.Equal(2, Regex.Matches(screens[1], "ChallengeMarker\\(Clone\\)").Count);
			Assert.Equal(ChallengeTests.Bob, ChallengeTests.Id(Assert.Single(game.Rows("Challenge"))["opponent"]));
			// The bot's result was decided when the missile went: hit, its reward; escaped, the bot
			// moved up a level. The push telling it was due when the time ran out.
			string result = ChallengeTests.Popups(screens[2]);
			bool hit = result.Contains("ChallengerSuccessLayout");
			Assert.Contains(hit ? "Message \"Your missile hit " + bot + "!\"" : "ChallengerFailMessage \"" + bot + " escaped your missile.\"", result);
			Assert.Contains(ChallengeTests.Pushes(game), p => (string)p["Text"] == (hit ? "Your missile hit " + bot + "!" : bot + " escaped your missile."));
			Assert.Empty(Saved(game, "ChallengesToBots"));
			// Its revenge comes, is played as a friend's, and its push was sent when it was queued.
			Assert.Contains("ChallengerName \"" + bot + "\"", ChallengeTests.Popups(screens[3]));
			Assert.Contains("Message \"You escaped " + bot + "'s missile!\"", screens[4]);
			Assert.Equal((635 + (hit ? 200 : 0) + 42 + 200).ToString("N0"), StoreTests.Coins(screens[5]));
			Assert.Contains(ChallengeTests.Pushes(game), p => (string)p["Text"] == bot + " sent you a missile. Escape it!");
			// Hit, the bot's vehicle is broken and it leaves the random tab; escaped, it is a level up.
			if (hit) Assert.DoesNotContain("Name \"" + bot + "\"", screens[5]);
			else Assert.Equal(LevelUp(level), Level(screens[5], bot));
			Assert.Single(game.Rows("Challenge"));
		}
	}

	[Fact]
	public void BotChallengesAndTheirBotsSurviveARestart()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			// With 750 coins bought, Ann sends the Firecracker to the second and the third bots.
			string tab = Game.LastScreen(game.Run(ChallengeTests.LoggedIn.Concat(ChallengeTests.Buy750Coins(game))
				.Concat(ChallengeTests.Missile(4)).Concat(ToBots(2, 3)).ToArray()));
			var (hit, _) = Bot(tab, 2);
			var (escaped, level) = Bot(tab, 3);
			string ann = (string)ChallengeTests.Ann(game)["objectId"];
			// Each Ann's, the Firecracker (the first preset), in stand-by or, past its bot's delay, active.
			var toBots = Saved(game, "ChallengesToBots");
			Assert.Equal(2, toBots.Length);
			Assert.All(toBots, c => Assert.Equal((ann, 0), ((string)c["chChallengerId"], (int)c["chPresetId"])));
			Assert.All(toBots, c => Assert.InRange((int)c["chStatus"], (int)Challenge.ChallengeStatus.StandBy, (int)Challenge.ChallengeStatus.Active));
			var bots = Saved(game, "SavedBots");
			string[] ids = new[] { hit, escaped }.Select(name => bots.Single(b => (string)b["playerName"] == name)["botId"].ToString()).ToArray();
			Assert.Equal(ids, toBots.Select(c => (string)c["chOpponentId"]));
			// The day's challenges from bots, the config's one or two, each 30 to 120 minutes after the
			// one before; and the revenge of each bot challenged, due minutes after its result.
			var byBots = Saved(game, "ChallengesByBots");
			Assert.All(byBots, c => Assert.Equal(ann, (string)c["chOpponentId"]));
			var start = new DateTime(2027, 3, 1, 10, 0, 0);
			var daily = byBots.Where(c => DateTime.Parse((string)c["chDelay"]) >= start.AddMinutes(30)).ToArray();
			Assert.InRange(daily.Length, 1, 2);
			Assert.All(daily, c => Assert.True(DateTime.Parse((string)c["chDelay"]) <= start.AddMinutes(240)));
			Assert.Equal(ids, byBots.Except(daily).Select(c => (string)c["chChallengerId"]));
			// This time the first bot fails and the second makes it, whatever was decided.
			game.Change("playerprefs.json", prefs =>
			{
				toBots[0]["chResult"] = "win";
				toBots[1]["chResult"] = "lose";
				prefs["strings"]["ChallengesToBots"] = toBots[0].ToJsonString() + ";" + toBots[1].ToJsonString();
			});

			// The revenges may come before the results: Ann closes them (they start), and each result
			// shows once no popup is open.
			const string CloseRevenge = "tap ChallengeNewPopup(Clone)/Root/CloseButton";
			var screens = ChallengeTests.Screens(game.Run(new[] { "wait 10", "screen", "wait " + (toBots.Max(c => (int)c["chTime"]) + 30), CloseRevenge, "wait 8", "screen",
				"tap ChallengeResult(Clone)/Root/CloseButton", "tap EveryplayPopup(Clone)/Root/CloseButton", "wait 2", CloseRevenge, "wait 15", "screen",
				"tap ChallengeResult(Clone)/Root/CloseButton", "tap EveryplayPopup(Clone)/Root/CloseButton", "wait 2", CloseRevenge, "wait 2" }
				.Concat(ChallengeTests.Missile(4)).Concat(new[] { "tap RandomTab", "screen" }).ToArray()));
			Assert.Equal(2, Regex.Matches(screens[0], "ChallengeMarker\\(Clone\\)").Count);
			string results = ChallengeTests.Popups(screens[1]) + ChallengeTests.Popups(screens[2]);
			Assert.Contains("Message \"Your missile hit " + hit + "!\"", results);
			Assert.Contains("ChallengerFailMessage \"" + escaped + " escaped your missile.\"", results);
			Levels.AssertCounter(screens[3], "Coins", 935 - 300 + 200);
			// The one hit has its vehicle broken: no opponent until repaired. The other is a level up.
			Assert.DoesNotContain("Name \"" + hit + "\"", screens[3]);
			Assert.Equal(LevelUp(level), Level(screens[3], escaped));
			Assert.Empty(Saved(game, "ChallengesToBots"));
			var kept = Saved(game, "ChallengesByBots").Select(c => (string)c["chId"]).ToArray();
			Assert.All(daily, c => Assert.Contains((string)c["chId"], kept));
		}
	}

	[Fact]
	public void BotsLoadWhenTheConfigCannotBeFetchedAndASavedChallengeNoLongerLoads()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			game.Run(ChallengeTests.LoggedIn.Concat(ChallengeTests.Buy750Coins(game)).Concat(ChallengeTests.Missile(4)).Concat(ToBots(2, 3)).ToArray());
			// The first challenge names a preset this version does not have.
			game.Change("playerprefs.json", prefs =>
			{
				var toBots = Saved(game, "ChallengesToBots");
				toBots[0]["chPresetId"] = 9;
				prefs["strings"]["ChallengesToBots"] = toBots[0].ToJsonString() + ";" + toBots[1].ToJsonString();
			});
			string second = (string)Saved(game, "ChallengesToBots")[1]["chId"];

			// Back, the network drops as the bots' limits are asked for: the bots come all the same.
			string tab = Game.LastScreen(game.Run(new Dictionary<string, string> { ["GAME_SERVER_UNREACHABLE"] = "5" },
				new[] { "wait 25" }.Concat(ChallengeTests.Missile(4)).Concat(new[] { "tap RandomTab", "screen" }).ToArray()));
			Assert.NotEmpty(Bot(tab, 1).name);
			Assert.Equal(second, (string)Assert.Single(Saved(game, "ChallengesToBots"))["chId"]);
		}
	}

	[Fact]
	public void AChallengeCanceledWhileAwayIsRefundedOnce()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			// With 750 coins bought, Ann sends the Firecracker to Bob and to a bot, 300 coins.
			game.Run(ChallengeTests.LoggedIn.Concat(ChallengeTests.Buy750Coins(game)).Concat(ChallengeTests.Missile(4))
				.Append("tap OpponentItem(Clone)#2").Concat(ToBots(2)).ToArray());
			// Her cancel of Bob's reached the server, but the game was closed before it noted the refund.
			game.Change("server.json", store => store["classes"]["Challenge"][0]["status"] = "canceled");

			// Back, the refund comes once, however often the challenges are asked for after it: Ann
			// sends another missile to a bot.
			string screen = Game.LastScreen(game.Run(new[] { "wait 20" }.Concat(ChallengeTests.Missile(4)).Concat(ToBots(3))
				.Concat(new[] { "wait 15", "tap ProfileButton", "wait 2", "tap ProfilePopup(Clone)/Root/CloseButton", "wait 2", "screen" }).ToArray()));
			Levels.AssertCounter(screen, "Coins", 185 + 750 - 300 + 150 - 150);
		}
	}
}
