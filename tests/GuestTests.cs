/*
 * Checks signing up as a guest. The full sign-up stores a Tester row in server.json, and a second
 * run goes straight to the map without the guest button. Each bad nickname shows its own message
 * while the form stays usable for the next try.
 */
using System.Linq;
using Xunit;

public class GuestTests
{
	/// <summary>
	/// Tapped after each nickname, so every error gets its own screen.
	/// </summary>
	const string Confirm = "tap PlayAsGuestPopup/Root/Buttons/ConfirmButton";

	[Fact]
	public void AGuestSignsUpEntersTheMapAndComesBackStraightIn()
	{
		using (var game = new Game())
		{
			string first = Game.LastScreen(game.Run(Game.NewGuest.Append("screen").ToArray()));
			Assert.Contains("ProfileButton", first);
			var row = Assert.Single(game.Rows("PlayerData"), r => (string)r["playerName"] == "Tester");
			Assert.Equal("male", (string)row["gender"]);
			Assert.False(string.IsNullOrEmpty((string)row["deviceId"]));
			Assert.False(string.IsNullOrEmpty((string)row["country"]));

			// The second run is the player coming back: there is no guest button, and there is
			// still only one Tester row.
			string again = game.Run("wait 15", "screen");
			Assert.DoesNotContain("GuestButton [button]", again);
			Assert.Contains("ProfileButton", Game.LastScreen(again));
			Assert.Single(game.Rows("PlayerData"), r => (string)r["playerName"] == "Tester");
		}
	}

	[Fact]
	public void EachNicknameErrorShowsItsMessageAndTheFormStaysUsable()
	{
		using (var game = new Game())
		{
			// Confirming with nothing filled in gives screens[0]. Then come nicknames that are too
			// short (2 letters), too long (26), taken and offensive, and finally a valid one, each
			// followed by a screen.
			string output = game.Run(new[] { "wait 6", "tap GuestButton", "wait 2", "tap FlagItem(Clone)", "tap PlayAsGuestFlagsPopup/Root/ConfirmButton",
				Confirm, "screen",
				"tap MaleAvatar", "tap AvatarItem(Clone)", "tap PlayAsGuestAvatarsPopup/Root/ConfirmButton",
				"type NicknameInput Ab", Confirm, "screen",
				"type NicknameInput Averyveryverylongnickname1", Confirm, "screen",
				"type NicknameInput Taken", Confirm, "screen",
				"type NicknameInput Joe Idiot", Confirm, "screen",
				"type NicknameInput Bob", Confirm, "wait 20", "screen" });
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("You can't leave  this empty.", screens[0]);
			Assert.Contains("Select an avatar", screens[0]);
			Assert.Contains("Nickname must be at least 3 characters.", screens[1]);
			Assert.Contains("Nickname must be less than 25 characters long.", screens[2]);
			Assert.Contains("That nickname is taken. Try another.", screens[3]);
			Assert.Contains("Offensive words are not welcome here. Choose another name.", screens[4]);
			Assert.Contains("ProfileButton", screens[5]);
			Assert.Single(game.Rows("PlayerData"), r => (string)r["playerName"] == "Bob");
		}
	}
}
