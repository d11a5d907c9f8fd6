/*
 * Drives the vehicle shop through scripted games and checks the shop rows, the car on the map and
 * the saved player row. Item cuts one shop row out of a dump by vehicle name, and Car reads the
 * picture of the player's car. The first test buys coins, buys and selects a car, then plays two
 * levels to reach the unlock; the others check a buy with too few coins and the category order in
 * another language.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class VehicleTests
{
	// The shop's rows in order: the snow vehicles first (Sled the 4th), then the cars (School Bus the
	// 10th, Green Car the 27th), the bikes and the aircraft.
	const string Shop = "tap VehicleShopButton", Sled = "tap VehicleItem(Clone)#4", SchoolBus = "tap VehicleItem(Clone)#10", GreenCar = "tap VehicleItem(Clone)#27";

	/// <summary>
	/// Only lines with the 18-space indent are crossed, so the match stays inside one item's child
	/// lines and stops at the first Name equal to the given text.
	/// </summary>
	static string Item(string screen, string name) { return Regex.Match(screen, "VehicleItem\\(Clone\\) \\[button\\]\n(?:                  .*\n)*?                  Name \"" + name + "\"").Value; }

	/// <summary>
	/// Skips the two lines after PlayerCar and captures the picture name on the CarImage line.
	/// </summary>
	static string Car(string screen) { return Regex.Match(screen, "PlayerCar\n.*\n.*\n +CarImage \\(picture (\\w+)\\)").Groups[1].Value; }

	[Fact]
	public void AVehicleIsBoughtWithCoinsAndUsedAndTheNextOneUnlocksOnItsLevel()
	{
		using (var game = new Game())
		{
			// Worked balance: the 25-coin bonus plus this paid 750 pack is 775, and the 500-coin
			// Green Car leaves the 275 asserted for dump 5.
			game.MarkPaid(StoreController.GetProductID(PurchaseType.Coins, 750));
			string output = game.Run(StoreTests.OnTheMap.Concat(new[] {
				"tap CoinShopButton", "tap BuyButton#2", "wait 2", "tap ConfirmButton", "tap CloseButton", "wait 3",
				"tap BarButton", Shop, "wait 2", GreenCar, "screen", "tap PurchaseButton", "wait 2", "screen", "tap CloseButton", GreenCar, "screen", "tap CloseButton",
				Sled, "tap PurchaseButton", "screen", "tap CloseButton", "tap CloseButton",
				SchoolBus, "tap PurchaseButton", "wait 2", "screen", "tap CloseButton", "tap CloseButton", "wait 3", "screen" })
				.Concat(StoreTests.PassLevel).Concat(StoreTests.PassLevel.Take(StoreTests.PassLevel.Length - 2)).Concat(new[] { "screen", "tap CloseButton", "wait 2", "screen" }).ToArray());
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			Assert.Contains("CoinsPrice \"500\"", screens[0]);
			Assert.Contains("LockIcon (picture vehicle_lock)", Item(screens[0], "School Bus"));
			Assert.Contains("NewLabel (picture vehicle_new)", Item(screens[0], "Sled"));
			Assert.DoesNotContain("LockIcon (picture", Item(screens[0], "Green Car"));
			// The bicycle is the vehicle selected before any purchase.
			Assert.Contains("Selected [toggle on]", Item(screens[0], "Bicycle"));
			Assert.Equal("r_bicycle_up", Car(screens[0]));

			Assert.Equal("c_greencar_up", Car(screens[1]));
			Assert.Contains("Selected [toggle on]", Item(screens[1], "Green Car"));
			Assert.Contains("UseText \"Use\"", screens[2]);
			Assert.Contains("Caption \"This vehicle only runs on snow.\"", screens[3]);
			Assert.Contains("StorePrice \"$3.99\"", screens[4]);
			// The School Bus is sold for money, not coins, so the unpaid billing leaves it
			// unbought.
			Assert.Contains("Billing: vehicleSchoolBusSoomlaID was not paid", output);
			Assert.Equal("275", StoreTests.Coins(screens[5]));

			// The unlock popup shows on level 2, before or after the popups the level brings.
			Assert.Contains("Title \"Vehicle unlocked!\"", screens[6] + screens[7]);
			Assert.Contains("Caption \"Scooter\"", screens[6] + screens[7]);
			Assert.Contains("VehiclesCounter \"1\"", screens[7]);
			var player = StoreTests.Player(game);
			Assert.Equal(2, (int)player["gameplayLevel"]);
			// Only the coin purchase is saved; the snow vehicle and the unpaid bus are absent.
			Assert.Equal("{\"vehicles\":[\"c_greencar\"]}", (string)player["purchasedVehicles"]);
			Assert.Equal("c_greencar", (string)player["selectedVehicle"]);

			// After another wait the map still shows the bought car, so the selection persists.
			Assert.Equal("c_greencar_up", Car(Game.LastScreen(game.Run("wait 10", "screen"))));
		}
	}

	[Fact]
	public void TooFewCoinsShowNoCoinsAndBuyNothing()
	{
		using (var game = new Game())
		{
			// The bonus is never collected here, so the balance stays 0 while Green Car costs 500.
			string screen = Game.LastScreen(game.Run(Game.NewGuest.Concat(new[] { "tap CloseButton", "tap BarButton", Shop, "wait 1", GreenCar, "tap PurchaseButton", "screen" }).ToArray()));
			Assert.Contains("Caption \"You don't have enough coins.\"", screen);
			Assert.Equal("0", StoreTests.Coins(screen));
			Assert.Equal("r_bicycle_up", Car(screen));
			var player = StoreTests.Player(game);
			// Nothing is written to the row when the buy fails.
			Assert.Equal("N/A", (string)player["purchasedVehicles"]);
			Assert.Equal("r_bicycle", (string)player["selectedVehicle"]);
		}
	}

	[Fact]
	public void TheShopOrdersItsCategoriesByTheirStringIdsInAnyLanguage()
	{
		// Opened again, then tapped once more while open: each category shows once.
		using (var game = new Game())
		{
			// LanguageToggle#2 switches the text to German; the shop is opened, closed, reopened
			// and tapped once more while open.
			string output = game.Run(Game.NewGuest.Concat(new[] { "tap LanguageToggle#2", "wait 3", "tap CollectButton", "wait 1",
				"tap BarButton", Shop, "wait 1", "tap CloseButton", "wait 1", Shop, "wait 1", Shop, "wait 1", "screen" }).ToArray());
			var categories = Regex.Matches(Game.LastScreen(output), "CategoryName \"(.*)\"").Select(m => m.Groups[1].Value);
			// Assert.Equal compares the sequence in order and by count, so a repeated category
			// fails it.
			Assert.Equal(new[] { "Zweiräder", "Autos", "Luftfahrzeuge", "Schnee" }, categories);
		}
	}
}
