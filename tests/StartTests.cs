/*
 * Starts a fresh game, waits five steps and checks that the last screen dump shows the title and
 * both buttons.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void TheSplashShowsTheTitleWithTheLoginAndGuestButtons()
	{
		using (var game = new Game())
		{
			string screen = Game.LastScreen(game.Run("wait 5", "screen"));
			Assert.Contains("TitleImage", screen);
			Assert.Contains("LoginButton [button]", screen);
			Assert.Contains("GuestButton [button]", screen);
		}
	}
}
