/*
 * Plays the Facebook logins through Game runs and checks what they leave behind. Each test sets
 * GAME_CLOCK, and the cancel case also sets FACEBOOK_LOGIN. After the commands run, the test reads
 * the printed screens and two files of the data folder: server.json, whose PlayerData rows are
 * matched by Facebook id, and facebook_records.json, which lists sent requests and deleted ones.
 * Coins and badge counts are read off screens with regular expressions, so rewards are checked as
 * differences between two screens rather than as totals. One test edits server.json between runs
 * to put rows for Ann and a stranger there before she logs in.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Facebook: logging in on the splash or in the game as the stand-in's test user Ann Tester, her
/// friends Bob, Cara and Dan on the map, their app requests in the Messages popup, invites, asking
/// for lives, a cancelled login, and the birthday gift.
/// </summary>
public class FacebookTests
{
	/// <summary>
	/// Rows are matched against these ids by exact string equality.
	/// </summary>
	const string Ann = "100000000000010", Bob = "100000000000011", Cara = "100000000000012", Dan = "100000000000013";

	/// <summary>The first launch: Connect with Facebook, the success confirm (shown), OK, the game loads.</summary>
	internal static readonly string[] SplashLogin = { "wait 6", "tap Login/LoginButton", "wait 2", "screen", "tap ConfirmPopup/Root/ConfirmButton", "wait 15" };

	/// <summary>
	/// Returns the first capture group of the pattern's first match as an int. If the screen has no
	/// match, the test fails with the pattern named rather than with a parse error.
	/// </summary>
	static int Number(string screen, string pattern)
	{
		var match = Regex.Match(screen, pattern);
		Assert.True(match.Success, "no " + pattern + " on the screen");
		return int.Parse(match.Groups[1].Value);
	}

	/// <summary>
	/// Exactly one line is expected between the Coins label and its Value line.
	/// </summary>
	static int Coins(string screen) { return Number(screen, "Coins\\n.*\\n\\s*Value \"(\\d+)\""); }
	static int Badge(string screen) { return Number(screen, "BarCounter \"(\\d+)\""); }

	/// <summary>
	/// Skip(1) drops the output before the first screen, so index 0 is the first screen printed.
	/// </summary>
	static string[] Screens(string output) { return output.Split("> screen\n").Skip(1).ToArray(); }

	static JsonNode Records(Game game) { return JsonNode.Parse(File.ReadAllText(Path.Combine(game.Data, "facebook_records.json"))); }

	/// <summary>
	/// Assert.Single fails when Ann has no row or more than one.
	/// </summary>
	static JsonObject AnnsRow(Game game) { return (JsonObject)Assert.Single(game.Rows("PlayerData"), r => (string)r["playerFacebookId"] == Ann); }

	[Fact]
	public void LoggingInOnTheSplashShowsTheFriendsOnTheMapAndTheirMessages()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			// After SplashLogin's own screen come the Messages popup before AcceptButton and the
			// screen after it.
			var commands = SplashLogin.Concat(new[] { "tap CloseButton", "wait 2", "screen", "tap AcceptButton", "wait 2", "screen",
				"tap CloseButton", "wait 2", "tap CollectButton", "wait 2" }).ToList();
			// The other players' markers on the map: a tap shows a player's profile.
			for (int i = 1; i <= 8; i++) commands.AddRange(new[] { "tap MapAvatar(Clone)#" + i, "screen", "tap ProfilePopup(Clone)/Root/CloseButton" });
			// Each marker MapAvatar(Clone)#1 to #8 is followed by a screen, so every screen from
			// index 3 on is a profile.
			string[] screens = Screens(game.Run(commands.ToArray()));

			Assert.Contains("Title \"Success!\"", screens[0]);
			string messages = screens[1], accepted = screens[2];
			Assert.Contains("Caption \"Bob sent you a life.\"", messages);
			Assert.Contains("Caption \"Cara is out of lives. Send a life!\"", messages);
			Assert.Contains("Caption \"Dan accepted your invitation.\"", messages);
			Assert.DoesNotContain("MessagesPopup", accepted);
			// Accepting the three messages adds 60 coins and lowers the badge by 3, both measured
			// against the screen before.
			Assert.Equal(Coins(messages) + 60, Coins(accepted));
			Assert.Equal(Badge(messages) - 3, Badge(accepted));
			string profiles = string.Join("", screens.Skip(3));
			Assert.Contains("InfoName \"Bob Sample\"\n            InfoLevel \"Level: 5\"", profiles);
			Assert.Contains("InfoName \"Dan Mockwell\"\n            InfoLevel \"Level: 8\"", profiles);

			var records = Records(game);
			// The two request ids asserted here end up in the deleted list, and the single
			// outgoing request goes to Cara alone.
			Assert.Contains("300000000000001", records["deleted"].AsArray().Select(d => (string)d));
			Assert.Contains("300000000000002", records["deleted"].AsArray().Select(d => (string)d));
			var sent = Assert.Single(records["requests"].AsArray());
			Assert.Equal(Cara, (string)Assert.Single(sent["to"].AsArray()));
			Assert.Equal("{\"type\":1,\"item\":1,\"amount\":1}", (string)sent["data"]);

			var row = AnnsRow(game);
			Assert.Equal("DE", (string)row["country"]);
			Assert.Equal("04/12/1990", (string)row["playerBirthdate"]);
			Assert.Contains(Dan, (string)row["InvitedFbFriendsID"]);
		}
	}

	/// <summary>Changes the server stand-in's store between runs.</summary>
	static void EditStore(Game game, Action<JsonArray> editPlayerData)
	{
		// Reads, edits and rewrites the whole store. The game sees the change only on its next
		// run, so this is called between runs.
		string path = Path.Combine(game.Data, "server.json");
		var store = JsonNode.Parse(File.ReadAllText(path));
		editPlayerData(store["classes"]["PlayerData"].AsArray());
		File.WriteAllText(path, store.ToJsonString());
	}

	/// <summary>
	/// The stored date shape is an object with __type Date and a UTC iso string with milliseconds.
	/// </summary>
	static JsonObject Date(DateTime utc) { return new JsonObject { ["__type"] = "Date", ["iso"] = utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") }; }

	[Fact]
	public void LoggingInFromTheGameKeepsTheHigherRowAndRewardsEachInvitedFriendOnce()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			// A guest run comes first, so this device has a Tester row before Ann's rows are
			// added.
			game.Run(Game.NewGuest.Concat(new[] { "tap CloseButton", "wait 2", "tap CollectButton", "wait 2" }).ToArray());
			// The guest has one life left; Ann played with Facebook on another phone up to level 3, was
			// rewarded for inviting Dan and has invited Bob, who has joined since.
			var now = new DateTime(long.Parse(File.ReadAllText(Path.Combine(game.Data, "clock.txt"))), DateTimeKind.Utc);
			// Ann's row is a deep copy of the guest row with its own objectId and deviceId, at
			// level 3, with Dan already invited and Bob still pending.
			EditStore(game, rows =>
			{
				var guest = rows.Single(r => (string)r["playerName"] == "Tester");
				guest["gameplayLives"] = 1;
				guest["lastLivesUpdated"] = Date(now);
				guest["livesRestoreStart"] = Date(now);
				var other = (JsonObject)guest.DeepClone();
				other["objectId"] = "annOtherPhone";
				other["deviceId"] = "another-phone";
				other["playerFacebookId"] = Ann;
				other["gameplayLevel"] = 3;
				other["isFacebookLoggedIn"] = true;
				other["InvitedFbFriendsID"] = "{\"invites\":[\"" + Dan + "\"]}";
				other["PendingFbFriendsID"] = "{\"invites\":[\"" + Bob + "\"]}";
				rows.Add(other);
				// A stranger whose Facebook id holds Ann's: his row is not hers.
				var stranger = (JsonObject)other.DeepClone();
				stranger["objectId"] = "strangersRow";
				// Prefixing 9 gives an id that contains Ann's but is not equal to it.
				stranger["playerFacebookId"] = "9" + Ann;
				stranger["gameplayLevel"] = 2;
				rows.Add(stranger);
			});

			// Screens in order are the map before the login, the connected confirm, and Messages
			// before and after accepting. The later lives and invite taps print no screen; their
			// effects are read from the files.
			string[] screens = Screens(game.Run("wait 15", "screen", "tap RightPanel/Facebook", "wait 8", "screen", "tap ConfirmButton", "wait 2",
				"screen", "tap AcceptButton", "wait 2", "screen",
				"tap LivesButton", "wait 2", "tap AskFriendsButton", "wait 1", "tap LivesPopup(Clone)/Root/CloseButton", "wait 1",
				"tap RightPanel/Facebook", "wait 2"));

			Assert.Contains("LivesCount \"1\"", screens[0]);
			Assert.Contains("Caption \"You are connected to Facebook.\"", screens[1]);
			string messages = screens[2], accepted = screens[3];
			Assert.Contains("Caption \"Bob accepted your invitation.\"", messages);
			Assert.DoesNotContain("Dan accepted your invitation.", messages);
			Assert.Contains("Caption \"Bob sent you a life.\"", messages);
			// Accepting adds 60 coins, and the life from Bob raises the count from 1 to 2.
			Assert.Equal(Coins(messages) + 60, Coins(accepted));
			Assert.Contains("LivesCount \"2\"", accepted);

			// The one row with this device's id is now the other phone's row at level 3, and the
			// stranger's row is still there exactly once.
			var row = Assert.Single(game.Rows("PlayerData"), r => (string)r["deviceId"] == "console-device-0001");
			Assert.Equal("annOtherPhone", (string)row["objectId"]);
			Assert.Single(game.Rows("PlayerData"), r => (string)r["objectId"] == "strangersRow");
			Assert.Equal(3, (int)row["gameplayLevel"]);
			// Bob follows Dan in the invited list, and Dan's message is absent, so his invite is
			// rewarded only once.
			Assert.Equal("{\"invites\":[\"" + Dan + "\",\"" + Bob + "\"]}", (string)row["InvitedFbFriendsID"]);
			// Inviting offers every friend; only those not yet playing stay pending.
			Assert.Equal("{\"invites\":[\"invite-token-0001\",\"invite-token-0002\"]}", (string)row["PendingFbFriendsID"]);
			var requests = Records(game)["requests"].AsArray().Select(r => (string)r["data"]).ToArray();
			// The three requests are compared in order as raw data strings.
			Assert.Equal(new[] { "{\"type\":1,\"item\":1,\"amount\":1}", "{\"type\":0,\"item\":1,\"amount\":1}", "{\"type\":0,\"item\":4,\"amount\":1}" }, requests);
		}
	}

	[Fact]
	public void OnTheBirthdayAGiftOf300CoinsComesAndItsDayIsSaved()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-04-12T10:00:00";
			// screens[0] is SplashLogin's confirm, screens[1] the gift popup, and screens[2] the
			// screen after accepting it.
			string[] screens = Screens(game.Run(SplashLogin.Concat(new[] { "tap CloseButton", "wait 2", "tap AcceptButton", "wait 2",
				"tap CloseButton", "wait 2", "screen", "tap AcceptButton", "wait 2", "screen" }).ToArray()));

			string gift = screens[1];
			Assert.Contains("Title \"Happy birthday!\"", gift);
			Assert.Contains("Caption \"Here are 300 coins as a gift.\"", gift);
			Assert.DoesNotContain("Happy birthday!", screens[2]);
			// The gift adds 300 to the coins shown on the gift screen.
			Assert.Equal(Coins(gift) + 300, Coins(screens[2]));
			Assert.StartsWith("2027-04-12", (string)AnnsRow(game)["lastBirthday"]["iso"]);
		}
	}

	[Fact]
	public void ACancelledLoginShowsFacebookFailedAndThePlayerGoesOnAsAGuest()
	{
		using (var game = new Game())
		{
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			game.Settings["FACEBOOK_LOGIN"] = "cancel";
			// After the failed splash login, the guest flow continues from NewGuest's second
			// command, skipping its first wait. The in-game attempt then follows on the map.
			string[] screens = Screens(game.Run(new[] { "wait 6", "tap Login/LoginButton", "wait 25", "screen" }
				.Concat(Game.NewGuest.Skip(1)).Concat(new[] { "tap CloseButton", "wait 2", "tap CollectButton", "wait 2",
				"tap RightPanel/Facebook", "wait 25", "screen", "tap ConfirmButton", "wait 2", "screen" }).ToArray()));

			// On the splash the login screen stays once the connection times out.
			Assert.Contains("LoginButton [button]", screens[0]);
			Assert.DoesNotContain("ConnectionLabel", screens[0]);
			Assert.Contains("Caption \"Unable to connect to Facebook.\"", screens[1]);
			// After the second failure, the player is back on the map with no confirm popup.
			Assert.DoesNotContain("ConfirmPopup", screens[2]);
			Assert.Contains("ProfileButton", screens[2]);
			// The guest row keeps N/A as its Facebook id, and no records file is written.
			Assert.Equal("N/A", (string)Assert.Single(game.Rows("PlayerData"), r => (string)r["playerName"] == "Tester")["playerFacebookId"]);
			Assert.False(File.Exists(Path.Combine(game.Data, "facebook_records.json")));
		}
	}
}
