/*
 * Scripted runs check the power-ups used during a level: a hint costs one hint, more time 10
 * coins, removing two wrong answers 60 coins and a skip 25 coins, and without the balance each one
 * shows a refusal and takes nothing. Each test splits the run's output at the "> screen" markers
 * to get the screens in order, then checks the balances the store saved in soomla_store.json.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class PowerupTests
{
	/// <summary>
	/// Reads the file again on each call, so a read after a run sees the balances saved by that
	/// run.
	/// </summary>
	static JsonNode Balances(Game game) { return JsonNode.Parse(File.ReadAllText(Path.Combine(game.Data, "soomla_store.json"))); }

	[Fact]
	public void EachPowerUpTakesItsPriceAndDoesItsWork()
	{
		using (var game = new Game())
		{
			game.Run(Levels.OnTheMap);
			// With 200 coins and 2 hints each price shows as a difference: 200 - 10 = 190, 190 -
			// 60 = 130, 130 - 25 = 105, and the hints go from 2 to 1.
			game.SetPlayer(("gameplayCoins", 200), ("gameplayHints", 2));
			string output = game.Run("wait 15", Levels.Car, "wait 5", "tap TutorialButton",
				"tap HintPowerup", "screen", "tap PopupConfirmButton", "screen", "tap HintCloseButton",
				"tap TimePowerup", "tap PopupConfirmButton", "screen",
				"tap RemovePowerup", "tap PopupConfirmButton", "screen",
				"tap SkipPowerup", "tap PopupConfirmButton", "wait 1", "screen");
			// Skip(1) drops the text before the first marker, so screens[0] is the output of the
			// first "screen" command.
			var screens = output.Split("> screen\n").Skip(1).ToArray();

			// The hint: asked for its price, then one hint taken and the question's hint shown.
			Assert.Contains("PopupText \"Show a hint for 1 hint?\"", screens[0]);
			Assert.Contains("HintsLabel \"1\"", screens[1]);
			// The log line reads "Correct answer is: index, word"; its first match belongs to the
			// question the hint was asked on.
			string word = Regex.Matches(output, @"Correct answer is: \d+, (.*)").First().Groups[1].Value;
			var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "server", "ImageQuestion.json"))).AsArray();
			// When the seed has no entry for the word, or the entry has no hint, the expected hint
			// is the word itself.
			string hint = (string)seed.FirstOrDefault(q => (string)q["word"] == word)?["hint"] ?? word;
			Assert.Contains("HintText \"" + hint + "\"", screens[1]);

			// More time: 10 coins for 15 seconds beyond the 30 of a question.
			Assert.Contains("CoinsLabel \"190\"", screens[2]);
			Assert.True(int.Parse(Regex.Match(screens[2], "TimeCaption \"(\\d+)\"").Groups[1].Value) > 30);

			// Two wrong answers taken away for 60 coins; the right one stays.
			Assert.Contains("CoinsLabel \"130\"", screens[3]);
			Assert.Equal(2, Regex.Matches(screens[3], "Answer\\d \\[button, disabled\\]").Count);
			int right = int.Parse(Regex.Match(output, @"Correct answer is: (\d+)").Groups[1].Value);
			// The logged index counts from 0 and the buttons from Answer1, hence the +1.
			Assert.Contains("Answer" + (right + 1) + " [button]", screens[3]);

			// A skip for 25 coins: the next question, still the first to answer.
			Assert.Contains("CoinsLabel \"105\"", screens[4]);
			// Exactly two log lines mean the skip brought one new question, and the caption still
			// at 1/3 means the skipped one was not counted as answered.
			Assert.Equal(2, Regex.Matches(output, "Correct answer is:").Count);
			Assert.Contains("QuestionCaption \"1/3\"", screens[4]);
			Assert.False(string.IsNullOrEmpty((string)game.Player()["skippedAndWrongQuestions"]));
			Assert.Equal(105, (int)Balances(game)["CoinsID"]);
			Assert.Equal(1, (int)Balances(game)["HintsID"]);
		}
	}

	[Fact]
	public void WithoutTheBalanceAPowerUpSaysSoAndTakesNothing()
	{
		using (var game = new Game())
		{
			// No SetPlayer here, so the new player's starting balances apply: 25 coins and 0
			// hints, as the asserts below expect.
			string output = game.Run(Levels.OnTheMap.Then(Levels.Car, "wait 5", "tap TutorialButton",
				"tap HintPowerup", "screen", "tap ConfirmPopup(Clone)/Root/CloseButton", "wait 1", "tap RemovePowerup", "screen"));
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("Caption \"You don't have enough hints.\"", screens[0]);
			Assert.Contains("Caption \"You don't have enough coins.\"", screens[1]);
			foreach (var screen in screens)
			{
				// No PopupPanel on any screen means the price confirmation never opened.
				Assert.DoesNotContain("PopupPanel", screen);
				Assert.Contains("CoinsLabel \"25\"", screen);
				Assert.Contains("HintsLabel \"0\"", screen);
			}
			Assert.Equal(25, (int)Balances(game)["CoinsID"]);
		}
	}
}
