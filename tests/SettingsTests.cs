/*
 * Two tests check the map's settings and the rating prompt, and what is saved for each in the
 * player prefs, in the PlayerData row and in onesignal.json. The first turns music and
 * notifications off, sends feedback, then runs again to see the music stay off until it is turned
 * back on. The second passes level 0 with three right answers, rates the game, then moves the
 * stored level on and plays again to check the prompt does not come back. Both call Game.Run twice
 * on the same Game, so the second run starts from what the first one saved.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class SettingsTests
{
	/// <summary>A new guest on the map: the language prompt closed, the first daily bonus collected.</summary>
	static readonly string[] OnTheMap = Game.NewGuest.Concat(new[] { "tap CloseButton", "wait 2", "tap CollectButton", "wait 2" }).ToArray();

	/// <summary>
	/// Looks the player's row up again on each call, so it reflects the latest run.
	/// </summary>
	static JsonNode Tester(Game game) { return game.Rows("PlayerData").Single(r => (string)r["playerName"] == "Tester"); }

	[Fact]
	public void MusicTurnedOffStopsAndStaysOffAfterARestartAndFeedbackAndPushAreSaved()
	{
		using (var game = new Game())
		{
			var first = game.Run(OnTheMap.Concat(new[] { "screen", "tap SettingsButton", "tap MusicToggle", "tap NotificationsToggle", "screen",
				"tap FeedbackButton", "tap CloseButton", "wait 1" }).ToArray());
			// Without Skip(1), screens[0] is the text before the first marker and screens[1] the
			// first screen printed.
			var screens = first.Split("> screen\n");
			Assert.Contains("Sound MapMusic", screens[1]);
			Assert.Contains("MusicToggle [toggle off]", screens[2]);
			Assert.DoesNotContain("Sound MapMusic", screens[2]);
			Assert.Contains("OpenURL: mailto:support@game-feedback.example", first);
			// Only the toggles that were tapped change: music 0, push 0, while the sound effects
			// keep 1.
			var prefs = game.Prefs()["ints"];
			Assert.Equal(0, (int)prefs["musicSettings"]);
			Assert.Equal(1, (int)prefs["effectSettings"]);
			Assert.Equal(0, (int)prefs["pushSettings"]);
			Assert.Equal(1, (int)prefs["SA_FeedbackSent"]);
			Assert.True((bool)Tester(game)["SA_FeedbackSent"]);
			// Turning notifications off also ends the push subscription.
			Assert.False((bool)JsonNode.Parse(File.ReadAllText(Path.Combine(game.Data, "onesignal.json")))["Subscribed"]);

			// The wait lets the map come up again; the music stays silent until its toggle is
			// tapped, then MapMusic plays.
			var again = game.Run("wait 12", "screen", "tap SettingsButton", "screen", "tap MusicToggle", "wait 1", "screen").Split("> screen\n");
			Assert.DoesNotContain("Sound MapMusic", again[1]);
			Assert.Contains("MusicToggle [toggle off]", again[2]);
			Assert.Contains("NotificationsToggle [toggle off]", again[2]);
			Assert.Contains("Sound MapMusic", again[3]);
		}
	}

	[Fact]
	public void RateUsShowsOnItsLevelAndRatingOpensTheStorePageAndKeepsItAway()
	{
		using (var game = new Game())
		{
			// Passes a level with three right answers, each followed by Continue, and prints the
			// screen back on the map.
			var level = new object[] { "tap PlayerCar/Root/Car/CarImage", "wait 5", Game.RightAnswer, "wait 2", "tap ContinueButton", "wait 3",
				Game.RightAnswer, "wait 2", "tap ContinueButton", "wait 3", Game.RightAnswer, "wait 2", "tap ContinueButton", "wait 8", "screen" };
			string first = game.Run(OnTheMap.Concat(new object[] { "tap TutorialButton" }).Concat(level).Concat(new[] { "tap RateButton", "wait 1", "screen" }).ToArray());
			var screens = first.Split("> screen\n");
			// The next-to-last part is the screen after the level, with the prompt open; the last
			// is the screen after Rate was tapped.
			Assert.Contains("RateUsPopup", screens[screens.Length - 2]);
			Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=", first);
			Assert.DoesNotContain("RateUsPopup", screens[screens.Length - 1]);
			Assert.Equal(1, (int)game.Prefs()["ints"]["SA_GameRated"]);
			Assert.True((bool)Tester(game)["isGameRated"]);
			Assert.Equal(1, (int)Tester(game)["gameplayLevel"]);

			string path = Path.Combine(game.Data, "server.json");
			var store = JsonNode.Parse(File.ReadAllText(path));
			// Writes level 2 into the server's stored row, so the next level played is level 2 and
			// passing it stores 3.
			store["classes"]["PlayerData"].AsArray().Single(r => (string)r["playerName"] == "Tester")["gameplayLevel"] = 2;
			File.WriteAllText(path, store.ToJsonString());
			// Six right answers in a row unlock an achievement, whose popup comes first.
			string third = Game.LastScreen(game.Run(new object[] { "wait 12" }.Concat(level).Concat(new[] { "tap AchievementPopup(Clone)/Root/CloseButton", "wait 2", "screen" }).ToArray()));
			Assert.Contains("PlayerAvatar", third);
			// With SA_GameRated set, the prompt does not come back after another passed level.
			Assert.DoesNotContain("RateUsPopup", third);
			Assert.Equal(3, (int)Tester(game)["gameplayLevel"]);
		}
	}
}
