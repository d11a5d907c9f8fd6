/*
 * Declares the store catalogue as static fields and hands it out through three getters:
 * currencies, goods (the fixed items followed by the vehicles array) and currency packs. Every
 * entry bought with market money is built by one of three helpers, Vehicle, Pack or Market, which
 * derive the item id or ask StoreController for the product id, while powerups are priced in a
 * currency's item id. The fields rely on C# running static initializers in textual order, so the
 * currencies come before anything that reads their ItemId, and each vehicle field comes before the
 * vehicles array.
 */
using Soomla.Store;

namespace Soomla.Store.Example
{
	/// <summary>
	/// The game's store asset list: the currencies coins, hints and donuts, the currency packs, the
	/// no-ads and lives items and the vehicles sold for market money, and the powerups sold for coins
	/// or hints. Item ids are the ones StoreController compares; market product ids are the ones
	/// StoreController asks the store for (GetProductID), and a vehicle's product id is its item id,
	/// because GetPriceForPurchase looks vehicles up by their item id.
	/// </summary>
	public class SoomlaAssets : IStoreAssets
	{
		/// <summary>
		/// Each call returns a new array holding the same three static currency objects.
		/// </summary>
		public VirtualCurrency[] GetCurrencies()
		{
			return new VirtualCurrency[] { coins, hints, donuts };
		}

		/// <summary>
		/// The eight non-vehicle goods come first, then the vehicles in the order of the vehicles
		/// array. Each call builds a fresh array, so changing the returned array leaves the
		/// catalogue untouched. A vehicle field left out of the vehicles array is not offered by
		/// the store.
		/// </summary>
		public VirtualGood[] GetGoods()
		{
			var goods = new System.Collections.Generic.List<VirtualGood>
			{
				noAds, lifeRefill, livesExtend, livesUnlim, powerupHint, powerupTime, powerupSkip, powerupRemove
			};
			goods.AddRange(vehicles);
			return goods.ToArray();
		}

		/// <summary>
		/// Fifteen packs: six of coins, three of hints and six of donuts, each built by Pack.
		/// </summary>
		public VirtualCurrencyPack[] GetCurrencyPacks()
		{
			return new VirtualCurrencyPack[]
			{
				coins300, coins750, coins2000, coins4500, coins10000, coins50000,
				hints3, hints9, hints27,
				donuts12, donuts60, donuts135, donuts300, donuts900, donuts2500
			};
		}

		#region Currencies

		/// <summary>
		/// These ItemIds are what the powerups' PurchaseWithVirtualItem and each Pack name as the
		/// currency paid or given. They are set first; moved below those users, they would still be
		/// null when ItemId is read, and the type's static initialization would fail.
		/// </summary>
		public static VirtualCurrency coins = new VirtualCurrency("Coins", "", "CoinsID");
		public static VirtualCurrency hints = new VirtualCurrency("Hints", "", "HintsID");
		public static VirtualCurrency donuts = new VirtualCurrency("Donuts", "", "DonutsID");

		#endregion

		#region Vehicles

		// The vehicles come before anything that calls StoreController: StoreController's own static
		// table of vehicles reads these fields, and it may be built while this list is.
		public static VirtualGood vehicleSkateboard = Vehicle("Skateboard", 0.99);
		public static VirtualGood vehicleUnicycle = Vehicle("Unicycle", 0.99);
		public static VirtualGood vehicleBicycle = Vehicle("Bicycle", 0.99);
		public static VirtualGood vehicleTricycle = Vehicle("Tricycle", 0.99);
		public static VirtualGood vehicleScooter = Vehicle("Scooter", 0.99);
		public static VirtualGood vehicleMiniSUV = Vehicle("MiniSUV", 1.99);
		public static VirtualGood vehicleGreenStationWagon = Vehicle("GreenStationWagon", 1.99);
		public static VirtualGood vehicleOrangeStationWagon = Vehicle("OrangeStationWagon", 1.99);
		public static VirtualGood vehiclePickupTruck = Vehicle("PickupTruck", 1.99);
		public static VirtualGood vehicleRedConvertible = Vehicle("RedConvertible", 1.99);
		public static VirtualGood vehicleLuxuriousLimo = Vehicle("LuxuriousLimo", 1.99);
		public static VirtualGood vehicleVWBeetle = Vehicle("VWBeetle", 1.99);
		public static VirtualGood vehicleNinja = Vehicle("Ninja", 1.99);
		public static VirtualGood vehicleHumvee = Vehicle("Humvee", 2.99);
		public static VirtualGood vehicleSMChopper = Vehicle("SMChopper", 2.99);
		public static VirtualGood vehicleStepVan = Vehicle("StepVan", 2.99);
		public static VirtualGood vehiclePoliceCar = Vehicle("PoliceCar", 2.99);
		public static VirtualGood vehicleIceCreamTruck = Vehicle("IceCreamTruck", 2.99);
		public static VirtualGood vehicleMiniBus = Vehicle("MiniBus", 2.99);
		public static VirtualGood vehicleBoxTruck = Vehicle("BoxTruck", 2.99);
		public static VirtualGood vehicleLimo = Vehicle("Limo", 2.99);
		public static VirtualGood vehicleTowingTruck = Vehicle("TowingTruck", 2.99);
		public static VirtualGood vehicleNewsVan = Vehicle("NewsVan", 2.99);
		public static VirtualGood vehicleAmbulance = Vehicle("Ambulance", 2.99);
		public static VirtualGood vehicleSwatVan = Vehicle("SwatVan", 3.99);
		public static VirtualGood vehicleSportCar = Vehicle("SportCar", 3.99);
		public static VirtualGood vehicleFireTruck = Vehicle("FireTruck", 3.99);
		public static VirtualGood vehicleSpyder = Vehicle("Spyder", 3.99);
		public static VirtualGood vehicleM1143 = Vehicle("M1143", 3.99);
		public static VirtualGood vehicleSchoolBus = Vehicle("SchoolBus", 3.99);
		public static VirtualGood vehicleATFDingo = Vehicle("ATFDingo", 3.99);
		public static VirtualGood vehicleDoubleDecker = Vehicle("DoubleDecker", 3.99);
		public static VirtualGood vehicleSpaceship = Vehicle("Spaceship", 4.99);
		public static VirtualGood vehicleTourBus = Vehicle("TourBus", 4.99);
		public static VirtualGood vehicleT31 = Vehicle("T31", 4.99);
		public static VirtualGood vehicleHotAirBalloon = Vehicle("HotAirBalloon", 4.99);
		public static VirtualGood vehicleM60A2 = Vehicle("M60A2", 4.99);
		public static VirtualGood vehicleHelicopter = Vehicle("Helicopter", 4.99);
		public static VirtualGood vehicleAirplane = Vehicle("Airplane", 4.99);
		public static VirtualGood vehicleDumpTruck = Vehicle("DumpTruck", 4.99);
		public static VirtualGood vehicleSnowGlider = Vehicle("SnowGlider", 1.99);
		public static VirtualGood vehicleSnowMobile = Vehicle("SnowMobile", 2.99);
		public static VirtualGood vehicleSantasSleigh = Vehicle("SantasSleigh", 3.99);
		public static VirtualGood vehicleSled = Vehicle("Sled", 0.99);

		/// <summary>
		/// This array is filled after every vehicle field above because static initializers run in
		/// textual order; a vehicle field declared below this array would enter it as null.
		/// GetGoods appends this array, so a new vehicle needs both a field and an entry here.
		/// </summary>
		static VirtualGood[] vehicles =
		{
			vehicleSkateboard, vehicleUnicycle, vehicleBicycle, vehicleTricycle, vehicleScooter, vehicleMiniSUV,
			vehicleGreenStationWagon, vehicleOrangeStationWagon, vehiclePickupTruck, vehicleRedConvertible,
			vehicleLuxuriousLimo, vehicleVWBeetle, vehicleNinja, vehicleHumvee, vehicleSMChopper, vehicleStepVan,
			vehiclePoliceCar, vehicleIceCreamTruck, vehicleMiniBus, vehicleBoxTruck, vehicleLimo, vehicleTowingTruck,
			vehicleNewsVan, vehicleAmbulance, vehicleSwatVan, vehicleSportCar, vehicleFireTruck, vehicleSpyder,
			vehicleM1143, vehicleSchoolBus, vehicleATFDingo, vehicleDoubleDecker, vehicleSpaceship, vehicleTourBus,
			vehicleT31, vehicleHotAirBalloon, vehicleM60A2, vehicleHelicopter, vehicleAirplane, vehicleDumpTruck,
			vehicleSnowGlider, vehicleSnowMobile, vehicleSantasSleigh, vehicleSled
		};

		#endregion

		#region Powerups

		// Priced as the PowerupManager buttons show: the hint in hints, the others in coins.
		public static VirtualGood powerupHint = new SingleUseVG("Hint", "", "powerupHintSoomlaID", new PurchaseWithVirtualItem(hints.ItemId, 1));
		public static VirtualGood powerupTime = new SingleUseVG("Extra Time", "", "powerupTimeSoomlaID", new PurchaseWithVirtualItem(coins.ItemId, 10));
		public static VirtualGood powerupSkip = new SingleUseVG("Skip", "", "powerupSkipSoomlaID", new PurchaseWithVirtualItem(coins.ItemId, 25));
		public static VirtualGood powerupRemove = new SingleUseVG("Remove Answers", "", "powerupRemoveSoomlaID", new PurchaseWithVirtualItem(coins.ItemId, 60));

		#endregion

		#region Currency packs

		/// <summary>
		/// Example: coins300 is named "300 Coins", gives 300 units of CoinsID, and is sold for 0.99
		/// under StoreController.GetProductID(PurchaseType.Coins, 300).
		/// </summary>
		public static VirtualCurrencyPack coins300 = Pack("coins300SoomlaID", coins, global::PurchaseType.Coins, 300, 0.99);
		public static VirtualCurrencyPack coins750 = Pack("coins750SoomlaID", coins, global::PurchaseType.Coins, 750, 1.99);
		public static VirtualCurrencyPack coins2000 = Pack("coins2000SoomlaID", coins, global::PurchaseType.Coins, 2000, 4.99);
		public static VirtualCurrencyPack coins4500 = Pack("coins4500SoomlaID", coins, global::PurchaseType.Coins, 4500, 9.99);
		public static VirtualCurrencyPack coins10000 = Pack("coins10000SoomlaID", coins, global::PurchaseType.Coins, 10000, 19.99);
		public static VirtualCurrencyPack coins50000 = Pack("coins50000SoomlaID", coins, global::PurchaseType.Coins, 50000, 49.99);

		/// <summary>
		/// The hint packs pay into HintsID; hints3 is named "3 Hints".
		/// </summary>
		public static VirtualCurrencyPack hints3 = Pack("hints3SoomlaID", hints, global::PurchaseType.Hints, 3, 0.99);
		public static VirtualCurrencyPack hints9 = Pack("hints9SoomlaID", hints, global::PurchaseType.Hints, 9, 1.99);
		public static VirtualCurrencyPack hints27 = Pack("hints27SoomlaID", hints, global::PurchaseType.Hints, 27, 4.99);

		/// <summary>
		/// The donut packs pay into DonutsID; the names run from "12 Donuts" to "2500 Donuts".
		/// </summary>
		public static VirtualCurrencyPack donuts12 = Pack("donuts12SoomlaID", donuts, global::PurchaseType.Donuts, 12, 0.99);
		public static VirtualCurrencyPack donuts60 = Pack("donuts60SoomlaID", donuts, global::PurchaseType.Donuts, 60, 3.99);
		public static VirtualCurrencyPack donuts135 = Pack("donuts135SoomlaID", donuts, global::PurchaseType.Donuts, 135, 7.99);
		public static VirtualCurrencyPack donuts300 = Pack("donuts300SoomlaID", donuts, global::PurchaseType.Donuts, 300, 14.99);
		public static VirtualCurrencyPack donuts900 = Pack("donuts900SoomlaID", donuts, global::PurchaseType.Donuts, 900, 39.99);
		public static VirtualCurrencyPack donuts2500 = Pack("donuts2500SoomlaID", donuts, global::PurchaseType.Donuts, 2500, 99.99);

		#endregion

		#region No ads and lives

		/// <summary>
		/// A LifetimeVG stays owned once bought, so No Ads is bought only once. The three lives
		/// items are SingleUseVG, which are bought again for each use. All four take their product
		/// id from Market with amount 1.
		/// </summary>
		public static VirtualGood noAds = new LifetimeVG("No Ads", "", "noAdsSoomlaID", Market(global::PurchaseType.NoADs, 2.99));
		public static VirtualGood lifeRefill = new SingleUseVG("Life Refill", "", "lifeRefillSoomlaID", Market(global::PurchaseType.LifeRefill, 0.99));
		public static VirtualGood livesExtend = new SingleUseVG("Lives Extend", "", "livesExtendSoomlaID", Market(global::PurchaseType.LivesExtend, 1.99));
		public static VirtualGood livesUnlim = new SingleUseVG("Lives Unlimited", "", "livesUnlimSoomlaID", Market(global::PurchaseType.LivesUnlimited, 2.99));

		#endregion

		/// <summary>
		/// Example: Vehicle("Skateboard", 0.99) gives the item id "vehicleSkateboardSoomlaID" and
		/// returns a LifetimeVG named "Skateboard", sold for 0.99 on the market under that same id.
		/// </summary>
		static VirtualGood Vehicle(string name, double price)
		{
			string itemId = "vehicle" + name + "SoomlaID";
			return new LifetimeVG(name, "", itemId, new PurchaseWithMarket(itemId, price));
		}

		/// <summary>
		/// The item id is passed in rather than derived. The name joins the amount and the enum
		/// member's name, and the market product id is the one StoreController gives for this type
		/// and amount.
		/// </summary>
		static VirtualCurrencyPack Pack(string itemId, VirtualCurrency currency, global::PurchaseType type, int amount, double price)
		{
			return new VirtualCurrencyPack(amount + " " + type, "", itemId, amount, currency.ItemId,
				new PurchaseWithMarket(StoreController.GetProductID(type, amount), price));
		}

		/// <summary>
		/// Single items ask StoreController for the product id of their type with amount 1, the
		/// same lookup Pack makes with a pack's amount.
		/// </summary>
		static PurchaseWithMarket Market(global::PurchaseType type, double price)
		{
			return new PurchaseWithMarket(StoreController.GetProductID(type, 1), price);
		}
	}
}
