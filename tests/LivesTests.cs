using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class LivesTests
{
	/// <summary>The level started and lost with a wrong answer, back on the map.</summary>
	static readonly object[] LoseALife = { Levels.Car, "wait 5", Game.WrongAnswer, "tap ContinueButton", "wait 8" };

	/// <summary>The first start of level 0 shows its tutorial first.</summary>
	static readonly object[] LoseTheFirstLife = { Levels.Car, "wait 5", "tap TutorialButton", Game.WrongAnswer, "tap ContinueButton", "wait 8" };

	[Fact]
	public void LosingEveryLifeOpensTheLivesShopWhereAVideoGivesOneBack()
	{
		using (var game = new Game())
		{
			string output = game.Run(Levels.OnTheMap.Then(LoseTheFirstLife).Concat(LoseALife).Concat(LoseALife).Concat(new object[]
			{
				"screen", "tap LivesPopup(Clone)/Root/ConfirmButton", "wait 1", "tap LivesPopup(Clone)/Root/CloseButton", "wait 2",
				Levels.Car, "wait 1", "screen", "tap RewardButton", "wait 1", "screen", "wait 5", "screen",
			}).ToArray());
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("LivesPopup(Clone)", screens[0]);
			Assert.Contains("Title \"Out of lives\"", screens[0]);
			Assert.Contains("LivesCount \"0\"", screens[0]);
			// The refill goes to the market, which is not paid: nothing changes.
			Assert.Contains("Billing: " + StoreController.GetProductID(PurchaseType.LifeRefill, 1) + " was not paid", output);
			// Without a life the level does not start: the lives shop opens again.
			Assert.Contains("LivesPopup(Clone)", screens[1]);
			Assert.DoesNotContain("GameplayLayout", screens[1]);
			Assert.Contains("LivesCount \"0\"", screens[1]);
			// A video watched to its end gives a life; the next one waits for the cool-down.
			Assert.Contains("LivesCount \"1\"", screens[2]);
			Assert.Contains("Heart1 [toggle on", screens[2]);
			Assert.Contains("RewardButton [button, disabled]", screens[2]);
			Assert.Contains("RewardButton [button]", screens[3]);
		}
	}

	[Fact]
	public void LostLivesAndTheirTimerOutlastARestartAndEachPeriodBringsOneBack()
	{
		using (var game = new Game())
		{
			string first = Game.LastScreen(game.Run(Levels.OnTheMap.Then(LoseTheFirstLife).Concat(LoseALife).Append("screen").ToArray()));
			Assert.Contains("LivesCount \"1\"", first);
			Assert.Matches("TimerValue \"29:\\d\\d\"", first);
			// With push notifications on, the phone is to say when the lives are back.
			var pushes = JsonNode.Parse(File.ReadAllText(Path.Combine(game.Data, "onesignal.json")))["Notifications"].AsArray();
			var push = Assert.Single(pushes, p => (string)p["Title"] == "Lives recovered");
			Assert.Equal("You got 2 lives back. Come and play!", (string)push["Text"]);

			// The phone away twice for just under 20 minutes, then a minute, then until the second period
			// ends in play: a life a period.
			string output = game.Run("wait 15", "screen", "pause 1190", "pause 1190", "screen", "pause 60", "screen", "pause 1100", "wait 40", "screen");
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("LivesCount \"1\"", screens[0]);
			Assert.Matches("TimerValue \"2[89]:\\d\\d\"", screens[0]);
			Assert.Contains("LivesCount \"2\"", screens[1]);
			Assert.Matches("TimerValue \"19:\\d\\d\"", screens[1]);
			Assert.Contains("LivesCount \"2\"", screens[2]);
			Assert.Contains("LivesCount \"3\"", screens[3]);
			Assert.Equal(3, (int)game.Player()["gameplayLives"]);
		}
	}

	[Fact]
	public void PaidLivesFillTheBarRaiseTheMaximumAndGoUnlimited()
	{
		using (var game = new Game())
		{
			game.MarkPaid(StoreController.GetProductID(PurchaseType.LifeRefill, 1));
			game.MarkPaid(StoreController.GetProductID(PurchaseType.LivesExtend, 1));
			game.MarkPaid(StoreController.GetProductID(PurchaseType.LivesUnlimited, 1));
			const string Thanks = "tap ConfirmPopup(Clone)/Root/ConfirmButton";
			string output = game.Run(Levels.OnTheMap.Then(LoseTheFirstLife).Concat(new object[]
			{
				"tap LivesButton", "wait 1", "screen", "tap LivesPopup(Clone)/Root/ConfirmButton", "wait 2", "screen",
				"tap LivesButton", "wait 1", "tap LivesShopButton", "wait 1", "tap BuyButton#1", "wait 2", "screen", Thanks, "wait 1",
				"tap LivesShopPopup(Clone)/Root/CloseButton", "wait 1", "tap LivesPopup(Clone)/Root/CloseButton", "wait 2", "screen",
				"tap LivesButton", "wait 1", "tap LivesShopButton", "wait 1", "tap BuyButton#2", "wait 2", Thanks, "wait 1", "screen",
				"tap BuyButton#3", "wait 2", Thanks, "wait 1", "tap LivesShopPopup(Clone)/Root/CloseButton", "wait 1",
				"tap LivesPopup(Clone)/Root/CloseButton", "wait 2", "screen",
			}).ToArray());
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			// With lives left, the lives shop's confirm reads Continue and only closes it: nothing bought.
			Assert.Contains("ContinueText \"Continue\"", screens[0]);
			Assert.DoesNotContain("LivesPopup(Clone)", screens[1]);
			Assert.DoesNotContain("Thank you!", screens[1]);
			Assert.Contains("LivesCount \"2\"", screens[1]);
			// The refill from the lives store: the shop's hearts full at once, the bar once the shops are closed.
			Assert.Contains("Title \"Thank you!\"", screens[2]);
			Assert.Contains("Heart3 [toggle on", screens[2]);
			Assert.Contains("LivesCount \"3\"", screens[3]);
			// Five lives, all of them full.
			Assert.Contains("LivesCount \"5\"", screens[4]);
			Assert.Contains("Heart5 [toggle on", screens[4]);
			// Unlimited lives for an hour.
			Assert.Contains("UnlimitedFrame", screens[5]);
			Assert.Matches("TimerValue \"59:\\d\\d\"", screens[5]);
			var player = game.Player();
			Assert.Equal(5, (int)player["maxLives"]);
		}
	}
}
