/*
 * Runs whole store scripts through Game.Run and checks the screen dumps and the saved PlayerData
 * row against each other. A script starts with OnTheMap, often adds PassLevel to earn coins, and
 * then taps shop buttons. Each "screen" command adds a dump, which Screens splits out by position;
 * Coins and Hints read the top-bar values from a dump. Products passed to MarkPaid before Run
 * succeed at billing, and any other product is logged as not paid and leaves every balance
 * unchanged.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class StoreTests
{
	/// <summary>After the sign-up: the language list closed and the daily bonus (25 coins) collected.</summary>
	internal static readonly object[] OnTheMap = Game.NewGuest.Concat(new[] { "tap CloseButton", "wait 3", "tap CollectButton", "wait 2" }).ToArray();

	/// <summary>The level at the car played with right answers, back on the map, the rating popup closed.</summary>
	internal static readonly object[] PassLevel =
	{
		"tap PlayerCar/Root/Car/CarImage", "wait 5", "tap TutorialButton", Game.RightAnswer, "tap ContinueButton", "wait 2",
		Game.RightAnswer, "tap ContinueButton", "wait 2", Game.RightAnswer, "wait 2", "tap ContinueButton", "wait 8", "tap CloseButton", "wait 3",
	};

	/// <summary>
	/// Captures the quoted Value two lines below a two-space-indented Coins line; a dump without
	/// that block gives an empty group value, which then fails the equality asserts.
	/// </summary>
	internal static string Coins(string screen) { return Regex.Match(screen, "  Coins\n +Shadow \"[^\"]*\"\n +Value \"([^\"]*)\"").Groups[1].Value; }

	/// <summary>
	/// Reads the Hints block the same way as Coins reads the Coins block.
	/// </summary>
	static string Hints(string screen) { return Regex.Match(screen, "  Hints\n +Shadow \"[^\"]*\"\n +Value \"([^\"]*)\"").Groups[1].Value; }

	/// <summary>
	/// Single throws when no row or more than one row has this player name, so a duplicate sign-up
	/// fails the test here.
	/// </summary>
	internal static JsonNode Player(Game game) { return game.Rows("PlayerData").Single(r => (string)r["playerName"] == "Tester"); }

	/// <summary>
	/// Skip(1) drops the output before the first dump; each piece also holds the output of the
	/// commands that follow it, up to the next "screen".
	/// </summary>
	static string[] Screens(string output) { return output.Split("> screen\n").Skip(1).ToArray(); }

	[Fact]
	public void ALevelsCoinsShowOnTheLabelAndTheRowAndUnpaidPacksLeaveTheBalances()
	{
		using (var game = new Game())
		{
			// Dumps in order: 0 on the map after the level, 1 to 3 in the coin, hint and donut
			// shops, and 4 after the lives buy and a restore from settings.
			string output = game.Run(OnTheMap.Concat(PassLevel).Concat(new[] { "screen",
				"tap CoinShopButton", "tap BuyButton#1", "wait 2", "screen", "tap CloseButton",
				"tap HintShopButton", "tap BuyButton#1", "wait 2", "screen", "tap CloseButton",
				"tap DonutShopButton", "screen", "tap CloseButton", "tap LivesButton", "tap LivesShopButton", "tap BuyButton#1", "wait 2",
				"tap LivesShopPopup(Clone)/Root/CloseButton", "tap LivesPopup(Clone)/Root/CloseButton", "wait 2",
				"tap BarButton", "tap SettingsButton", "tap RestoreButton", "wait 2", "screen" }).ToArray());
			var screens = Screens(output);
			var player = Player(game);
			int coins = (int)player["gameplayCoins"];
			Assert.Equal(1, (int)player["gameplayLevel"]);
			// The daily bonus alone gives 25, so only a level reward can push the balance above
			// it.
			Assert.True(coins > 25, "the level gave no coins");
			Assert.Equal(coins.ToString(), Coins(screens[0]));

			Assert.Contains("Title \"300 Coins\"", screens[1]);
			Assert.Contains("Price \"$0.99\"", screens[1]);
			Assert.Contains("TitleTop \"Remove ads\"", screens[1]);
			Assert.Contains("Title \"3 Hints\"", screens[2]);
			Assert.Contains("Price \"$4.99\"", screens[2]);
			Assert.Contains("Title \"2,500 Donuts\"", screens[3]);
			Assert.Contains("Price \"$99.99\"", screens[3]);
			// An unpaid buy must not reach the confirmation step.
			Assert.DoesNotContain("ConfirmPopup", screens[1] + screens[2]);
			Assert.Equal(coins.ToString(), Coins(screens[4]));
			Assert.Equal(Hints(screens[0]), Hints(screens[4]));
			// The row has no purchases field when no buy succeeded.
			Assert.Null(player["purchases"]);
			Assert.Contains("Billing: " + StoreController.GetProductID(PurchaseType.LifeRefill, 1) + " was not paid", output);

			Assert.Contains("Caption \"Your purchases have been restored.\"", screens[4]);
		}
	}

	[Fact]
	public void APaidPackGrowsTheBalanceAndIsTrackedAndPaidNoAdsRemovesTheAds()
	{
		using (var game = new Game())
		{
			// These must be marked before Run so the purchases in this script succeed.
			game.MarkPaid(StoreController.GetProductID(PurchaseType.Coins, 300));
			game.MarkPaid(StoreController.GetProductID(PurchaseType.NoADs, 1));
			game.MarkPaid(StoreController.GetProductID(PurchaseType.Hints, 3));
			// BuyButton#7 is the no-ads pack; dump 2 follows its confirmation, dump 3 the hint
			// buy.
			string first = game.Run(OnTheMap.Concat(PassLevel).Concat(new[] { "screen",
				"tap CoinShopButton", "tap BuyButton#1", "wait 2", "screen", "tap ConfirmButton",
				"tap BuyButton#7", "wait 2", "tap ConfirmButton", "screen", "tap CloseButton", "wait 3",
				"tap HintShopButton", "tap BuyButton#1", "wait 2", "tap ConfirmButton", "tap CloseButton", "wait 3", "screen" }).ToArray());
			var screens = Screens(first);
			int before = int.Parse(Coins(screens[0]));
			Assert.Contains("Caption \"Your purchase was successful.\"", screens[1]);
			Assert.DoesNotContain("Remove ads", screens[2]);
			Assert.Equal((before + 300).ToString(), Coins(screens[3]));
			Assert.Equal((int.Parse(Hints(screens[0])) + 3).ToString(), Hints(screens[3]));
			var player = Player(game);
			Assert.Equal(before + 300, (int)player["gameplayCoins"]);
			// EndsWith checks the last three tracked buys in buy order, each written as price and
			// title.
			Assert.EndsWith("($0.99 - 300 Coins,$2.99 - No Ads,$0.99 - 3 Hints)", (string)player["purchases"]);
			// The banner still shows in this run because ads are only removed partway through it.
			Assert.Contains("SHOWING BANNER", first);

			// The same game goes on from its saved state, so the paid no-ads flag must keep the
			// banner away.
			string again = game.Run("wait 10", "tap CoinShopButton", "screen");
			Assert.DoesNotContain("SHOWING BANNER", again);
			Assert.Contains("Title \"300 Coins\"", Game.LastScreen(again));
			Assert.DoesNotContain("Remove ads", Game.LastScreen(again));
		}
	}

	[Fact]
	public void ASocialRowGivesItsRewardOnceAndMarksOnlyItsOwnFlag()
	{
		using (var game = new Game())
		{
			// Both taps on BuyButton#13 open pages; dump 0 lacks both rows, so each tap claimed a
			// different row, and #9 is the share row.
			string first = game.Run(OnTheMap.Concat(new[] { "tap CoinShopButton", "tap BuyButton#13", "tap BuyButton#13", "screen",
				"tap BuyButton#9", "screen", "tap CloseButton", "tap CloseButton", "wait 3", "screen" }).ToArray());
			var screens = Screens(first);
			Assert.Contains("OpenURL: https://www.facebook.com/100000000000001", first);
			Assert.Contains("OpenURL: https://twitter.com/examplenewsroom", first);
			Assert.DoesNotContain("Like our studio's page", screens[0]);
			Assert.DoesNotContain("Follow our studio on Twitter", screens[0]);
			Assert.Contains("BigCaption \"Connect with Facebook to share.\"", screens[1]);
			// 145 is the 25-coin bonus plus the rewards of the two claimed rows; the share row
			// gives nothing without a connection.
			Assert.Equal("145", Coins(screens[2]));
			var player = Player(game);
			Assert.Equal(145, (int)player["gameplayCoins"]);
			Assert.True((bool)player["isFacebookASLiked"]);
			Assert.True((bool)player["isTwitterASLiked"]);
			Assert.False((bool)player["isFacebookLiked"]);
			Assert.False((bool)player["isTwitterLiked"]);
			Assert.False((bool)player["isFacebookSHared"]);

			// Coins earned elsewhere: the row's balance becomes the store's when the player comes back.
			string path = Path.Combine(game.Data, "server.json");
			var store = JsonNode.Parse(File.ReadAllText(path));
			// The file is edited between runs, so the game only sees the new balance when it reads
			// the store again.
			store["classes"]["PlayerData"].AsArray().Single(r => (string)r["playerName"] == "Tester")["gameplayCoins"] = 500;
			File.WriteAllText(path, store.ToJsonString());
			string again = Game.LastScreen(game.Run("wait 10", "tap CoinShopButton", "screen"));
			Assert.Equal("500", Coins(again));
			Assert.DoesNotContain("Like our studio's page", again);
			// The rows with the other flags are still offered, because claiming a row sets only
			// that row's own flag.
			Assert.Contains("Like our Facebook page", again);
			Assert.Contains("Follow us on Twitter", again);
			Assert.Contains("Share the game on Facebook", again);
		}
	}
}
