using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>What the tests of a level share: the map reached, the level started, the player's row changed.</summary>
static class Levels
{
	/// <summary>The player's car on the map: tapping it starts the level at its cell.</summary>
	public const string Car = "tap PlayerCar/Root/Car/CarImage";

	/// <summary>A new guest on the map, past the first prompts: English kept, the daily coins (25) collected.</summary>
	public static readonly string[] OnTheMap = Game.NewGuest.Concat(new[] { "tap LanguagesListPopup(Clone)/Root/CloseButton", "wait 1", "tap CollectButton", "wait 2" }).ToArray();

	/// <summary>The commands after those given.</summary>
	public static object[] Then(this string[] first, params object[] commands) { return first.Concat(commands).ToArray(); }

	/// <summary>Sets values of the player's stored row, as the server holds them for the next run.</summary>
	public static void SetPlayer(this Game game, params (string field, JsonNode value)[] values)
	{
		string path = Path.Combine(game.Data, "server.json");
		var store = JsonNode.Parse(File.ReadAllText(path));
		var row = store["classes"]["PlayerData"].AsArray().Single(r => (string)r["playerName"] == "Tester");
		foreach (var (field, value) in values) row[field] = value;
		File.WriteAllText(path, store.ToJsonString());
	}

	public static JsonNode Player(this Game game) { return game.Rows("PlayerData").Single(r => (string)r["playerName"] == "Tester"); }

	/// <summary>A counter of the map's top bar (Coins, Hints, Donuts) shows this value.</summary>
	public static void AssertCounter(string screen, string counter, int value)
	{
		Assert.Matches(new Regex(counter + "\n *Shadow \"" + value + "\"\n *Value \"" + value + "\"\n"), screen);
	}
}

public class LevelTests
{
	[Fact]
	public void RightAnswersPassTheFirstLevelAndTheCarDrivesToTheNextCell()
	{
		using (var game = new Game())
		{
			string output = game.Run(Levels.OnTheMap.Then(Levels.Car, "wait 5", "screen", "tap TutorialButton",
				Game.RightAnswer, "screen", "tap ContinueButton", "wait 1",
				Game.RightAnswer, "tap ContinueButton", "wait 1",
				Game.RightAnswer, "screen", "tap ContinueButton", "wait 8",
				"tap RateUsPopup(Clone)/Root/CloseButton", "wait 2", "screen"));
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("LevelCaption \"Level 1\"", screens[0]);
			Assert.Contains("TutorialButton [button]", screens[0]);
			// An answer in the first seconds is worth the band's most coins, 3 x 3.
			Assert.Contains("ResultTitle \"Correct!\"", screens[1]);
			Assert.Contains("ResultCoins \"Coins: +9\"", screens[1]);
			Assert.Contains("ProgressCaption \"1/3\"", screens[1]);
			// Three quick answers and a bonus of 5 for each one answered without help; a hint for the streak.
			Assert.Contains("ResultLevel \"Level 1 complete\"", screens[2]);
			Assert.Contains("ResultCoins \"Coins: +42\"", screens[2]);
			Assert.Contains("ResultHints \"Hints: +1\"", screens[2]);
			// Back on the map: the rewards released, the car on cell 2 with cell 3 ahead.
			Assert.DoesNotContain("GameplayLayout", screens[3]);
			Levels.AssertCounter(screens[3], "Coins", 25 + 42);
			Levels.AssertCounter(screens[3], "Hints", 1);
			Assert.Contains("LivesCount \"3\"", screens[3]);
			Assert.Contains("3 (picture cell)", screens[3]);
			var player = game.Player();
			Assert.Equal(1, (int)player["gameplayLevel"]);
			Assert.Equal(67, (int)player["gameplayCoins"]);
		}
	}

	[Fact]
	public void AWrongAnswerCostsALifeAndTheNextStartGoesOnAtTheQuestionReached()
	{
		using (var game = new Game())
		{
			string output = game.Run(Levels.OnTheMap.Then(Levels.Car, "wait 5", "tap TutorialButton",
				Game.RightAnswer, "tap ContinueButton", "wait 1", Game.WrongAnswer, "screen", "tap ContinueButton", "wait 8", "screen",
				Levels.Car, "wait 5", "screen"));
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("ResultTitle \"Wrong answer!\"", screens[0]);
			Assert.Contains("ResultLevel \"Level 1 failed\"", screens[0]);
			Assert.DoesNotContain("GameplayLayout", screens[1]);
			Assert.Contains("LivesCount \"2\"", screens[1]);
			Assert.Contains("2 (picture cell)", screens[1]);
			Assert.Equal(0, (int)game.Player()["gameplayLevel"]);
			// The next start goes on at the question reached: one answered, the second asked.
			Assert.Contains("QuestionCaption \"2/3\"", screens[2]);
			Assert.Contains("ProgressCaption \"1/3\"", screens[2]);
		}
	}

	[Fact]
	public void ALevelLeftPartWayGoesOnAtItsQuestionAndCostsTheLifeAtStake()
	{
		using (var game = new Game())
		{
			game.Run(Levels.OnTheMap.Then(Levels.Car, "wait 5", "tap TutorialButton", Game.RightAnswer, "tap ContinueButton", "wait 1"));
			string output = game.Run("wait 15", Levels.Car, "wait 5", "screen", Game.RightAnswer, "screen",
				"tap ContinueButton", "wait 1", Game.WrongAnswer, "tap ContinueButton", "wait 8");
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("QuestionCaption \"2/3\"", screens[0]);
			Assert.Contains("ProgressCaption \"1/3\"", screens[0]);
			Assert.Contains("LivesCount \"2\"", screens[0]);
			// The coins of the question answered before the restart are kept: 9, and 6 for this one.
			Assert.Contains("ResultCoins \"Coins: +15\"", screens[1]);
			// The wrong answer took them all, for the next start too: 6 and a bonus of 5 for the last question.
			Assert.Contains("ResultCoins \"Coins: +11\"", Game.LastScreen(game.Run("wait 15", Levels.Car, "wait 5", Game.RightAnswer, "screen")));
		}
	}

	[Fact]
	public void WhenTheTimeRunsOutALifeIsLost()
	{
		using (var game = new Game())
		{
			string output = game.Run(Levels.OnTheMap.Then(Levels.Car, "wait 5", "tap TutorialButton", "wait 30", "screen", "tap ContinueButton", "wait 8", "screen"));
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("ResultTitle \"Time's up!\"", screens[0]);
			Assert.Contains("TimeCaption \"0\"", screens[0]);
			Assert.Contains("LivesCount \"2\"", screens[1]);
			Assert.Contains("2 (picture cell)", screens[1]);
		}
	}

	[Fact]
	public void FromLevelTenTheDemoEndsAndItsPurchaseStaysUnpaid()
	{
		using (var game = new Game())
		{
			game.Run(Levels.OnTheMap);
			game.SetPlayer(("gameplayLevel", 10));
			string output = game.Run("wait 15", Levels.Car, "screen", "tap BuyButton", "wait 2", Levels.Car, "screen");
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("EndOfDemoPopup(Clone)", screens[0]);
			Assert.Contains("was not paid", output);
			Assert.Contains("EndOfDemoPopup(Clone)", screens[1]);
			Assert.DoesNotContain("GameplayLayout", screens[1]);
		}
	}

	[Fact]
	public void TheBoughtFullGamePlaysOnPastTheDemoToTheCongratulations()
	{
		using (var game = new Game())
		{
			game.Run(Levels.OnTheMap);
			game.SetPlayer(("gameplayLevel", 10));
			game.MarkPaid(StoreController.GetProductID(PurchaseType.NoADs, 1));
			string output = game.Run("wait 15", Levels.Car, "tap BuyButton", "wait 2", "screen", "tap ConfirmPopup(Clone)/Root/CloseButton", Levels.Car, "wait 5", "screen");
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("ConfirmPopup(Clone)", screens[0]);
			Assert.Contains("LevelCaption \"Level 11\"", screens[1]);

			game.SetPlayer(("gameplayLevel", 167));
			Assert.Contains("CongratulationsPopup(Clone)", Game.LastScreen(game.Run("wait 15", Levels.Car, "screen")));
		}
	}
}
