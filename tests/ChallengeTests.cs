using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// Missile challenges with friends: Ann Tester (the Facebook stand-in's user) sends one to her friend
/// Bob and gets one from him, as his app would have stored it; the vehicle a lost challenge breaks.
/// </summary>
public class ChallengeTests
{
	internal const string Bob = "plBob0000011";

	/// <summary>Ann's first launch with Facebook, past the prompts: 185 coins, no donuts.</summary>
	internal static readonly string[] LoggedIn = { "wait 6", "tap Login/LoginButton", "wait 2", "tap ConfirmPopup/Root/ConfirmButton", "wait 15",
		"tap CloseButton", "wait 2", "tap AcceptButton", "wait 2", "tap CloseButton", "wait 2", "tap CollectButton", "wait 2" };

	/// <summary>750 coins bought in the coin shop, the test marking them paid.</summary>
	internal static string[] Buy750Coins(Game game)
	{
		game.MarkPaid(StoreController.GetProductID(PurchaseType.Coins, 750));
		return new[] { "tap CoinShopButton", "tap BuyButton#2", "wait 2", "tap ConfirmButton", "tap CloseButton", "wait 3" };
	}

	/// <summary>The challenge button, a missile of the shop (the Firecracker is the last, #4), its
	/// details confirmed: the opponents to pick.</summary>
	internal static string[] Missile(int item)
	{
		return new[] { "tap ChallengeButton", "wait 2", "tap MissileItem(Clone)#" + item, "wait 2", "tap MissileDetailPopup(Clone)/Root/ConfirmButton", "wait 2" };
	}

	/// <summary>The Firecracker sent to Bob, the second friend of the list.</summary>
	static readonly string[] FirecrackerToBob = Missile(4).Concat(new[] { "tap OpponentItem(Clone)#2", "screen", "tap MissileOpponent(Clone)/Root/ConfirmButton", "wait 10", "screen" }).ToArray();

	internal static string[] Screens(string output) { return output.Split("> screen\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray(); }

	internal static string Popups(string screen) { return screen.Substring(screen.IndexOf("\nPopupsCanvas\n", StringComparison.Ordinal)); }

	internal static JsonObject Ann(Game game) { return (JsonObject)game.Rows("PlayerData").Single(r => (string)r["playerFacebookId"] == "100000000000010"); }

	internal static string Id(JsonNode pointer) { return (string)pointer["objectId"]; }

	/// <summary>The notifications the OneSignal stand-in holds scheduled.</summary>
	internal static JsonArray Pushes(Game game)
	{
		return JsonNode.Parse(File.ReadAllText(Path.Combine(game.Data, "onesignal.json")))["Notifications"].AsArray();
	}

	/// <summary>Bob's challenge to Ann (a Firecracker: reach the next level in 3 × 20 + 60 seconds),
	/// stored in stand-by as his app stores it.</summary>
	static void FromBob(Game game)
	{
		string ann = (string)Ann(game)["objectId"];
		game.Change("server.json", store =>
		{
			var classes = store["classes"].AsObject();
			if (!classes.ContainsKey("Challenge")) classes["Challenge"] = new JsonArray();
			classes["Challenge"].AsArray().Add(new JsonObject
			{
				["objectId"] = "chFromBob001", ["status"] = "standBy", ["friends"] = true, ["opponentNotified"] = false, ["challengerNotified"] = false,
				["challenger"] = new JsonObject { ["__type"] = "Pointer", ["className"] = "PlayerData", ["objectId"] = Bob },
				["opponent"] = new JsonObject { ["__type"] = "Pointer", ["className"] = "PlayerData", ["objectId"] = ann },
				["challengePresetId"] = "firecracker", ["coinsPrice"] = 150, ["coinsReward"] = 200, ["livesDamage"] = 1, ["vehicleDamageSeconds"] = 600,
				["hintsReward"] = 1, ["donutsReward"] = 0, ["avoidDonutsPrice"] = 2, ["recoveryDonutsPrice"] = 2, ["secondsPerQuestion"] = 20,
				["secondsPerLevel"] = 60, ["levelsToBeat"] = 1, ["startLevel"] = 0, ["targetLevel"] = 0, ["challengeTime"] = 0,
			});
		});
	}

	static JsonNode Challenge(Game game, string id) { return game.Rows("Challenge").Single(r => (string)r["objectId"] == id); }

	[Fact]
	public void AMissileSentToFriendsIsStoredAndChargedForEachAndOneReceivedIsWonByPassingItsLevel()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			// Ann buys 750 coins and sends the Firecracker to Bob and Cara, the second and third friends.
			var screens = Screens(game.Run(LoggedIn.Concat(Buy750Coins(game))
				.Concat(Missile(4)).Concat(new[] { "tap OpponentItem(Clone)#2", "tap OpponentItem(Clone)#3", "screen", "tap MissileOpponent(Clone)/Root/ConfirmButton", "wait 10", "screen" }).ToArray()));
			Assert.Contains("Name \"Bob Sample\"", screens[0]);
			Assert.Contains("ChallengePrice\n        Caption \"Cost\"\n        Value \"300\"", screens[0]);
			Levels.AssertCounter(screens[1], "Coins", 185 + 750 - 2 * 150);
			Assert.Contains("StatusText \"STANDBY\"", screens[1]);
			// A row for each, stand-by, from Ann, with the Firecracker's values; and a push to each.
			var rows = game.Rows("Challenge");
			Assert.Equal(new[] { Bob, "plCara000012" }, rows.Select(r => Id(r["opponent"])).OrderBy(id => id));
			foreach (var row in rows)
			{
				Assert.Equal((string)Ann(game)["objectId"], Id(row["challenger"]));
				Assert.Equal(("standBy", "firecracker", true), ((string)row["status"], (string)row["challengePresetId"], (bool)row["friends"]));
				Assert.Equal(new[] { 150, 200, 1, 600, 1 }, new[] { "coinsPrice", "coinsReward", "livesDamage", "vehicleDamageSeconds", "levelsToBeat" }.Select(f => (int)row[f]));
			}
			foreach (string friend in new[] { Bob, "plCara000012" })
			{
				var push = Assert.Single(Pushes(game), p => (string)p["PlayerIds"][0] == "push-" + friend);
				Assert.Equal("Incoming missile!", (string)push["Title"]);
				Assert.Equal("Ann Tester sent you a missile. Escape it!", (string)push["Text"]);
			}

			// Bob has failed to reach his target level (his app stored it so), and has sent one to Ann.
			var sent = rows.Single(r => Id(r["opponent"]) == Bob);
			game.Change("server.json", store => store["classes"]["Challenge"].AsArray().Single(r => (string)r["objectId"] == (string)sent["objectId"])["status"] = "opponentFail");
			FromBob(game);
			screens = Screens(game.Run(new object[] { "wait 20", "screen", "tap ChallengeResult(Clone)/Root/CloseButton", "tap EveryplayPopup(Clone)/Root/CloseButton", "wait 3", "screen",
				"tap ChallengeNewPopup(Clone)/Root/ConfirmButton", "wait 5", "tap TutorialButton" }.Concat(MapTests.Answers(3)).Concat(new object[] { "wait 10", "screen",
				"tap ChallengeResult(Clone)/Root/CloseButton", "tap EveryplayPopup(Clone)/Root/CloseButton", "wait 3", "screen" }).ToArray()));

			// Ann's missile hit: its reward comes with the result.
			Assert.Contains("Message \"Your missile hit Bob Sample!\"\n        CoinsReward\n          Caption \"Coins\"\n          Value \"200\"", screens[0]);
			Assert.True((bool)Challenge(game, (string)sent["objectId"])["challengerNotified"]);
			// Bob's: the level to reach and the time, then the level passed in time.
			string received = Popups(screens[1]);
			Assert.Contains("ChallengerName \"Bob Sample\"", received);
			Assert.Contains("Description \"Reach level 2 before the time runs out!\"", received);
			Assert.Matches("Timer \"01:5\\d\"", received);
			Levels.AssertCounter(screens[1], "Coins", 635 + 200);
			Assert.Contains("Message \"You escaped Bob Sample's missile!\"", screens[2]);
			Assert.Equal((835 + 42 + 200).ToString("N0"), StoreTests.Coins(screens[3]));
			Levels.AssertCounter(screens[3], "Hints", 1 + 1);
			var won = Challenge(game, "chFromBob001");
			Assert.Equal("opponentSuccess", (string)won["status"]);
			Assert.Equal((0, 1, 120), ((int)won["startLevel"], (int)won["targetLevel"], (int)won["challengeTime"]));
			Assert.Equal(1, (int)Ann(game)["gameplayLevel"]);
			Assert.Contains(Pushes(game), p => (string)p["PlayerIds"][0] == "push-plBob0000011" && (string)p["Text"] == "Ann Tester escaped your missile.");
		}
	}

	[Fact]
	public void AReceivedChallengeLostByTimeTakesALifeAndBreaksTheVehicleWhichDonutsRepair()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			game.Run(LoggedIn);
			FromBob(game);
			// The challenge starts as it shows; the player lets the time run out.
			var screens = Screens(game.Run("wait 15", "tap ChallengeNewPopup(Clone)/Root/CloseButton", "wait 120", "screen", "tap ChallengeResult(Clone)/Root/CloseButton",
				"tap EveryplayPopup(Clone)/Root/CloseButton", "wait 2", "screen"));
			Assert.Contains("OpponentFailMessage \"Bob Sample's missile hit you!\"", screens[0]);
			Assert.Contains("LivesCount \"2\"", screens[1]);
			var lost = Challenge(game, "chFromBob001");
			Assert.Equal("opponentFail", (string)lost["status"]);
			Assert.Equal("r_bicycle", (string)lost["vehicleId"]);
			Assert.Contains("\"VehicleId\":\"r_bicycle\"", (string)Ann(game)["brokenVehicles"]);
			Assert.Contains(Pushes(game), p => (string)p["PlayerIds"][0] == "push-plBob0000011" && (string)p["Text"] == "Your missile hit Ann Tester!");
			Assert.Single(Pushes(game), p => (string)p["Title"] == "Vehicle repaired");

			// Back with the bicycle broken: too few donuts to repair it, two videos bring them.
			screens = Screens(game.Run("wait 15", Levels.Car, "wait 2", "screen", "tap ConfirmButton", "wait 1", "screen", "tap CloseButton",
				Levels.Car, "wait 2", "tap RewardButton", "wait 2", "screen", "wait 5", "tap RewardButton", "wait 3", "screen", "tap ConfirmButton", "wait 3", "screen"));
			Assert.Contains("Label \"Repair now for 2 donuts\"", Popups(screens[0]));
			Assert.Contains("Caption \"You don't have enough donuts.\"", Popups(screens[1]));
			Assert.Contains("RewardButton [button, disabled]", Popups(screens[2]));
			Levels.AssertCounter(screens[2], "Donuts", 1);
			Assert.DoesNotContain("RewardButton", Popups(screens[3]));
			Levels.AssertCounter(screens[3], "Donuts", 2);
			Assert.DoesNotContain("ChallengeVehicleRecoveryPopup", Popups(screens[4]));
			Levels.AssertCounter(screens[4], "Donuts", 0);
			Assert.DoesNotContain("r_bicycle", (string)Ann(game)["brokenVehicles"]);
			Assert.DoesNotContain(Pushes(game), p => (string)p["Title"] == "Vehicle repaired");
		}
	}

	[Fact]
	public void AReceivedChallengeIsAvoidedForDonuts()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			// Ann follows the game's photo page for 2 donuts, the price to avoid Bob's missile.
			game.Run(LoggedIn.Concat(new[] { "tap DonutShopButton", "tap BuyButton#7", "wait 2", "tap CloseButton", "wait 2" }).ToArray());
			FromBob(game);
			var screens = Screens(game.Run("wait 15", "screen", "tap AvoidButton", "wait 5", "screen"));
			Assert.Contains("Label \"Avoid it for 2 donuts\"", Popups(screens[0]));
			Levels.AssertCounter(screens[0], "Donuts", 2);
			Assert.DoesNotContain("ChallengeNewPopup", screens[1]);
			Levels.AssertCounter(screens[1], "Donuts", 0);
			var avoided = Challenge(game, "chFromBob001");
			Assert.Equal("opponentSuccess", (string)avoided["status"]);
			Assert.True((bool)avoided["opponentNotified"]);
			Assert.Contains(Pushes(game), p => (string)p["PlayerIds"][0] == "push-plBob0000011" && (string)p["Text"] == "Ann Tester escaped your missile.");
		}
	}

	[Fact]
	public void TooFewCoinsSendNothingAndCancellingAStandByChallengeRefundsItsCoinsAndItsPush()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			// The Mega Bomb costs 1,500 coins: Ann has 185. She gives it up and sends the Firecracker.
			var screens = Screens(game.Run(LoggedIn.Concat(Missile(1)).Concat(new[] { "tap OpponentItem(Clone)#2", "tap MissileOpponent(Clone)/Root/ConfirmButton", "wait 1", "screen",
				"tap ConfirmPopup(Clone)/Root/CloseButton", "tap MissileOpponent(Clone)/Root/CloseButton", "tap ConfirmPopup(Clone)/Root/ConfirmButton", "wait 2" })
				.Concat(FirecrackerToBob).Concat(new[] { "wait 5", "tap ChallengeMarker(Clone)", "screen", "tap ConfirmPopup(Clone)/Root/ConfirmButton", "wait 3",
				"tap ProfileButton", "wait 2", "tap ProfilePopup(Clone)/Root/CloseButton", "wait 2", "screen" }).ToArray()));
			Assert.Contains("Value \"1,500\"", screens[0]);
			Assert.Contains("Caption \"You don't have enough coins.\"", Popups(screens[0]));
			Levels.AssertCounter(screens[2], "Coins", 35);
			Assert.Contains("BigCaption \"Do you really want to cancel this challenge? Your coins will be refunded.\"", Popups(screens[3]));
			Assert.DoesNotContain("ChallengeMarker(Clone)", screens[4]);
			Levels.AssertCounter(screens[4], "Coins", 185);
			var canceled = Assert.Single(game.Rows("Challenge"));
			Assert.Equal("canceled", (string)canceled["status"]);
			Assert.True((bool)canceled["challengerNotified"]);
			// The push to Bob, kept under the challenge's id, is called back.
			Assert.DoesNotContain(Pushes(game), p => (string)p["PlayerIds"][0] == "push-plBob0000011");
		}
	}

	[Fact]
	public void AMissileSentAsTheNetworkDropsStillGoesToTheBotAndChargesItAlone()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			game.Run(LoggedIn.Concat(Buy750Coins(game)).ToArray());
			// Ann picks Bob and a bot; the server can't be reached from just before she confirms.
			var screen = Game.LastScreen(game.Run(new Dictionary<string, string> { ["GAME_SERVER_UNREACHABLE"] = "35.5" }, new[] { "wait 20" }.Concat(Missile(4))
				.Concat(new[] { "tap OpponentItem(Clone)#2", "tap RandomTab", "tap OpponentItem(Clone)#2", "tap MissileOpponent(Clone)/Root/ConfirmButton", "wait 5", "screen" }).ToArray()));
			Assert.DoesNotContain("MissileOpponent(Clone)", screen);
			Levels.AssertCounter(screen, "Coins", 935 - 150);
			Assert.Empty(game.Rows("Challenge"));
			Assert.Single(((string)game.Prefs()["strings"]["ChallengesToBots"]).Split(';', StringSplitOptions.RemoveEmptyEntries));
		}
	}

	[Fact]
	public void AMissileThatHitAFriendWhoseRowNoLongerNamesHisFacebookAccountShowsItsResult()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			game.Run(LoggedIn.Concat(FirecrackerToBob).ToArray());
			// Bob failed to reach his level, and his row went on without his Facebook account.
			game.Change("server.json", store =>
			{
				store["classes"]["Challenge"][0]["status"] = "opponentFail";
				store["classes"]["PlayerData"].AsArray().Single(r => (string)r["objectId"] == Bob)["playerFacebookId"] = "N/A";
			});
			string result = Popups(Game.LastScreen(game.Run("wait 30", "screen")));
			Assert.Contains("Message \"Your missile hit Bob Sample!\"\n        CoinsReward\n          Caption \"Coins\"\n          Value \"200\"", result);
		}
	}
}
