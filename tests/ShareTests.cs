using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// Sharing: the cards of an achievement, a vehicle and the weekly rank photographed by the
/// SnapshotBooth, the completed game's picture, the coin and donut shops' posts, tweets and follows,
/// and the missile strike's recording. The share sheet records each share in shares.json.
/// </summary>
public class ShareTests
{
	static JsonArray Shares(Game game) { return JsonNode.Parse(File.ReadAllText(Path.Combine(game.Data, "shares.json"))).AsArray(); }

	static void AssertShare(JsonNode share, string kind, string caption, string message, int width, int height)
	{
		Assert.Equal(kind, (string)share["Kind"]);
		Assert.Equal(caption, (string)share["Caption"]);
		Assert.Equal(message, (string)share["Message"]);
		Assert.Equal(width, (int)share["ImageWidth"]);
		Assert.Equal(height, (int)share["ImageHeight"]);
	}

	[Fact]
	public void AnUnlockedAchievementAndVehicleAreSharedWithTheirCards()
	{
		using (var game = new Game())
		{
			// Levels 0 and 1 with right answers: the fifth in a row unlocks Streak of 5, level 2 the Scooter.
			var screens = MapTests.Screens(game.Run(RankTests.FirstLevelAndPopups
				.Concat(new[] { "wait 1", "tap PlayerCar/Root/Car/CarImage", "wait 5" }).Concat(MapTests.Answers(2))
				.Concat(new object[] { Game.RightAnswer, "wait 2", "tap ContinueButton", "wait 8", "screen",
					"tap AchievementPopup(Clone)/Root/LayoutUnlocked/ShareButton", "wait 1", "tap CloseButton", "wait 2", "screen",
					"tap VehiclePopup(Clone)/Root/SmallLayout/ShareButton", "wait 1", "tap CloseButton", "wait 2" }).ToArray()));
			Assert.Contains("AchievementTitle \"Streak of 5\"", MapTests.Block(screens[0], "AchievementPopup"));
			Assert.Contains("Caption \"Scooter\"", MapTests.Block(screens[1], "VehiclePopup"));

			var shares = Shares(game);
			Assert.Equal(2, shares.Count);
			AssertShare(shares[0], "media", "Achievement unlocked!", "I unlocked a new achievement!", 600, 315);
			AssertShare(shares[1], "media", "Vehicle unlocked!", "Look at my new vehicle!", 1200, 630);
		}
	}

	[Fact]
	public void TheWeeklyPodiumAndTheCompletedGameAreShared()
	{
		using (var game = new Game())
		{
			// Monday shortly before 04:00, the server's end of the week: the player is first of the
			// week; the full game is bought at the coin shop.
			game.Settings["GAME_CLOCK"] = "2026-12-14T03:58:00";
			game.MarkPaid(StoreController.GetProductID(PurchaseType.NoADs, 1));
			string weekly = Game.LastScreen(game.Run(RankTests.FirstLevelAndPopups.Concat(new[] { "wait 100", "screen",
				"tap WeeklyRankingPopup(Clone)/Root/ShareButton", "wait 1", "tap WeeklyRankingPopup(Clone)/Root/CloseButton", "wait 3",
				"tap CoinShopButton", "tap BuyButton#7", "wait 2", "tap ConfirmButton", "tap CloseButton", "wait 2" }).ToArray()));
			Assert.Contains("TrophyImage (picture trophy_1)", MapTests.Block(weekly, "WeeklyRankingPopup"));

			Levels.SetPlayer(game, ("gameplayLevel", 167));
			string done = Game.LastScreen(game.Run("wait 15", Levels.Car, "screen", "tap CongratulationsPopup(Clone)/Root/ShareButton", "wait 1"));
			Assert.Contains("CongratulationsPopup(Clone)", done);

			var shares = Shares(game);
			Assert.Equal(2, shares.Count);
			AssertShare(shares[0], "media", "Weekly ranking!", "Look at my place in this week's ranking!", 600, 315);
			AssertShare(shares[1], "media", "SpringfieldMania Completed", "I just completed all the levels of Springfield Mania! #springfieldmania", 1200, 630);
		}
	}

	[Fact]
	public void AFacebookPlayerPostsTweetsAndFollowsAndAnAdminSharesTheMissileStrikeRecording()
	{
		using (var game = new Game())
		{
			// Ann posts the game, tweets it and follows its pages from the shops; she is no admin.
			game.Settings["GAME_CLOCK"] = "2027-03-01T10:00:00";
			string output = game.Run(FacebookTests.SplashLogin.Concat(new[] { "tap CloseButton", "wait 2", "tap AcceptButton", "wait 2",
				"tap CloseButton", "wait 2", "tap CollectButton", "wait 2",
				"tap CoinShopButton", "tap BuyButton#9", "wait 2", "tap BuyButton#11", "tap BuyButton#10", "tap CloseButton", "wait 2",
				"tap DonutShopButton", "tap BuyButton#7", "tap BuyButton#7", "tap CloseButton", "wait 2",
				"tap AdminButton", "tap AdminButton", "screen" }).ToArray());
			Assert.DoesNotContain("AdminExplosionButton", Game.LastScreen(output));

			var post = Assert.Single(JsonNode.Parse(File.ReadAllText(Path.Combine(game.Data, "facebook_records.json")))["posts"].AsArray());
			Assert.Equal("feed", (string)post["edge"]);
			Assert.Equal("Check out this awesome new app! Springfield Mania! #springfieldmania", (string)post["message"]);
			Assert.Equal("http://share.example/game", (string)post["link"]);
			AssertShare(Assert.Single(Shares(game)), "twitter", null, "Check out this awesome new app! Springfield Mania! #springfieldmania app.example/download", 1200, 630);
			foreach (string page in new[] { "twitter:///user?screen_name=exampleapp", "https://twitter.com/exampleapp",
				"instagram://user/example_quiz_game", "https://instagram.com/example_quiz_game",
				"instagram://user/example_game_maker", "https://instagram.com/example_game_maker" })
				Assert.Contains("OpenURL: " + page + "\n", output);
			var row = (JsonObject)Assert.Single(game.Rows("PlayerData"), r => (string)r["playerName"] == "Ann Tester");
			foreach (string flag in new[] { "isFacebookSHared", "isTwitterShared", "isTwitterLiked", "isInstaFollowedSM", "isInstaFollowedAS" })
				Assert.True((bool)row[flag], flag);
		}
		using (var game = new Game())
		{
			// A guest whose row has an address of the config's AdminEmails tests a missile strike from
			// the admin tools: its recording is offered.
			game.Run(Game.NewGuest);
			game.SetPlayer(("playerEmail", "admin@example.com"));
			string output = game.Run("wait 15", "tap AdminButton", "tap AdminButton", "tap AdminExplosionButton", "wait 8", "screen",
				"tap EveryplayPopup(Clone)/Root/PlayButton", "tap EveryplayPopup(Clone)/Root/ShareButton", "tap EveryplayPopup(Clone)/Root/CloseButton", "wait 3");

			Assert.Contains("Title \"Your missile strike\"", MapTests.Block(Game.LastScreen(output), "EveryplayPopup"));
			Assert.Contains("Everyplay: playing the last recording", output);
			Assert.Contains("Everyplay: sharing the last recording", output);
			Assert.Contains("Ad: interstitial shown", output.Substring(output.IndexOf("tap EveryplayPopup(Clone)/Root/CloseButton")));
		}
	}
}
