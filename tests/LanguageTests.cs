/*
 * Checks the language choice and the cached translation tables. The language picked at the first
 * prompt is stored in the player's row and still applies after a restart. A cached
 * localization_<code> file in the data folder is used while its version is current and fetched
 * again when it is older.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class LanguageTests
{
	static JsonNode Tester(Game game) { return game.Rows("PlayerData").Single(r => (string)r["playerName"] == "Tester"); }

	/// <summary>Back on the map, Settings, then Settings → language → English.</summary>
	static readonly string[] SettingsThenEnglish = { "wait 12", "tap SettingsButton", "screen", "tap LanguageButton", "tap LanguageToggle#1", "wait 3", "screen" };

	[Fact]
	public void TheSecondLanguageChosenAtTheFirstPromptChangesTheLabelsAndSurvivesARestart()
	{
		using (var game = new Game())
		{
			// first[1] is the language prompt before any choice. first[2] is the daily bonus
			// popup, already in German after LanguageToggle#2.
			var first = game.Run(Game.NewGuest.Concat(new[] { "screen", "tap LanguageToggle#2", "wait 3", "screen" }).ToArray()).Split("> screen\n");
			Assert.Contains("LanguageName \"Deutsch\"", first[1]);
			Assert.DoesNotContain("DailyPopup", first[1]);
			Assert.Contains("Title \"Tagesbonus\"", first[2]);
			Assert.Contains("Label \"Einsammeln\"", first[2]);
			Assert.Equal("de", (string)Tester(game)["language"]);
			Assert.True((bool)Tester(game)["languageSelected"]);

			// again[1] is Settings, still in German after the restart and with no language prompt.
			// again[2] follows the switch to English.
			var again = game.Run(SettingsThenEnglish).Split("> screen\n");
			Assert.DoesNotContain("LanguagesListPopup", again[1]);
			Assert.Contains("Title \"Einstellungen\"", again[1]);
			Assert.Contains("Title \"Settings\"", again[2]);
			Assert.Contains("Label \"Music\"", again[2]);
			Assert.Equal("en", (string)Tester(game)["language"]);
		}
	}

	[Fact]
	public void ACachedTableIsUsedWhileItsVersionIsCurrentAndAnOlderOneIsFetchedAgain()
	{
		using (var game = new Game())
		{
			game.Run(Game.NewGuest.Concat(new[] { "tap LanguageToggle#2", "wait 3" }).ToArray());
			// The German table gets version 1 with a marked title and is used as it stands.
			// English gets version 0, so it is fetched again, and its file then holds version 1.
			Cache(game, "de", 1, "Einstellungen (gespeichert)");
			Cache(game, "en", 0, "Settings (old)");

			var again = game.Run(SettingsThenEnglish).Split("> screen\n");
			Assert.Contains("Title \"Einstellungen (gespeichert)\"", again[1]);
			Assert.Contains("Title \"Settings\"", again[2]);
			Assert.Equal(1, (int)JsonNode.Parse(File.ReadAllText(Path.Combine(game.Data, "localization_en")))["version"]);
		}
	}

	/// <summary>Rewrites the cached table of a language with this version and Settings title.</summary>
	static void Cache(Game game, string code, int version, string settings)
	{
		// The file holds a JSON object with a version and an items map, and only these two values
		// change.
		string path = Path.Combine(game.Data, "localization_" + code);
		var table = JsonNode.Parse(File.ReadAllText(path));
		table["version"] = version;
		table["items"]["settings"] = settings;
		File.WriteAllText(path, table.ToJsonString());
	}
}
