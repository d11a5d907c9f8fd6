/*
 * Runs the game with scripted commands and checks the ad log, the WiFi indicator and a reload
 * after a long pause. Tests change the stored server data or Game.Settings (unreachable server,
 * fixed clock) before a run, then split the output at each "> screen" command to read the screen
 * dumps.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class AdsTests
{
	const string Car = "tap PlayerCar/Root/Car/CarImage";

	[Fact]
	public void AGuestAtLevelOneSeesTheBannerAndALostLevelTheNativeBannerAndAnInterstitial()
	{
		using (var game = new Game())
		{
			// A new guest's first run logs no ad at all.
			Assert.DoesNotContain("Ad: ", game.Run(Game.NewGuest));
			string path = Path.Combine(game.Data, "server.json");
			var store = JsonNode.Parse(File.ReadAllText(path));
			// Only the Tester row is set to level 1, so the next run starts where the banner
			// shows.
			store["classes"]["PlayerData"].AsArray().Single(r => (string)r["playerName"] == "Tester")["gameplayLevel"] = 1;
			File.WriteAllText(path, store.ToJsonString());

			string output = game.Run("wait 15", "screen", Car, "wait 5", "wait 32", "tap ContinueButton", "wait 5");
			// Only command echoes and ad lines are kept, so their interleaving can be compared in
			// order.
			var lines = output.Split('\n').Where(l => l.StartsWith("Ad: ") || l.StartsWith("> ")).Select(l => l.Trim()).ToArray();
			Assert.Equal(new[]
			{
				"> wait 15", "Ad: banner shown", "> screen", "> " + Car, "Ad: banner hidden", "> wait 5", "> wait 32", "Ad: native banner shown",
				"> tap ContinueButton", "Ad: native banner hidden", "> wait 5", "Ad: banner shown", "Ad: interstitial shown", "Ad: interstitial closed", "> quit",
			}, lines);
			Assert.Contains("WiFi (picture wifi_on)", Game.LastScreen(output));
		}
	}

	[Fact]
	public void WhenTheServerCantBeReachedTheConnectionCheckShowsNetworkFailedAfterItsTimeout()
	{
		using (var game = new Game())
		{
			// The server answers while the guest signs up and the level loads, then no more.
			game.Settings["GAME_SERVER_UNREACHABLE"] = "60";
			string output = game.Run(Game.NewGuest.Concat(new[]
			{
				"screen", Car, "wait 5", "tap TutorialButton", "wait 32", "tap ContinueButton", "wait 5", "screen", "wait 25", "screen",
			}).ToArray());
			// Skip(1) drops the output before the first screen command.
			var screens = output.Split("> screen\n").Skip(1).ToArray();

			Assert.Contains("WiFi (picture wifi_on)", screens[0]);
			// Before the timeout the indicator only shows the check, with no popup yet.
			Assert.Contains("WiFi (picture wifi_check)", screens[1]);
			Assert.DoesNotContain("ConfirmPopup", screens[1]);
			Assert.Contains("WiFi (picture wifi_off)", screens[2]);
			Assert.Contains("Caption \"No connection. Check your network and try again.\"", screens[2]);
		}
	}

	[Fact]
	public void APauseOfMoreThanTwentyMinutesReloadsTheGameFromTheSplash()
	{
		using (var game = new Game())
		{
			// The long pause crosses midnight: the reloaded splash makes the day's challenges from bots.
			game.Settings["GAME_CLOCK"] = "2027-03-01T23:30:00";
			// 1190 seconds stays under twenty minutes and 1210 goes over; from 23:30 the two
			// pauses add up to 40 minutes, ending at 00:10.
			string output = game.Run(Game.NewGuest.Concat(new[] { "pause 1190", "screen", "pause 1210", "screen", "wait 20", "screen" }).ToArray());
			var screens = output.Split("> screen\n").Skip(1).ToArray();

			Assert.Contains("ProfileButton", screens[0]);
			Assert.DoesNotContain("SplashCanvas", screens[0]);
			Assert.Contains("SplashCanvas", screens[1]);
			Assert.DoesNotContain("MapCanvas", screens[1]);
			Assert.Contains("ProfileButton", screens[2]);
			// After the reload exactly one MapCanvas line must appear.
			Assert.Single(screens[2].Split('\n'), l => l == "MapCanvas");
		}
	}
}
