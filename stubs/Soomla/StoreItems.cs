// Stand-in for the Soomla store's item model (namespace Soomla.Store): the asset list interface, the
// virtual currencies, currency packs and goods (single-use and lifetime), and how an item is paid for
// (with market money through a MarketItem, or with another virtual item). Only what the game's asset
// list and StoreController use; what a purchase gives is in StoreInventory.Give.
using System.Globalization;

namespace Soomla.Store
{
	/// <summary>The game's list of what its store holds; SoomlaStore.Initialize reads it.</summary>
	public interface IStoreAssets
	{
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
	}

	public abstract class VirtualItem
	{
		internal readonly string Name;
		public string ItemId { get; private set; }

		protected VirtualItem(string name, string description, string itemId)
		{
			Name = name;
			ItemId = itemId;
		}
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
	}

	public abstract class PurchasableVirtualItem : VirtualItem
	{
		public PurchaseType PurchaseType { get; private set; }

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId)
		{
			PurchaseType = purchaseType;
		}
	}

	/// <summary>Buying it gives CurrencyAmount of the currency CurrencyItemId.</summary>
	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		internal readonly int CurrencyAmount;
		internal readonly string CurrencyItemId;

		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
			CurrencyAmount = currencyAmount;
			CurrencyItemId = currencyItemId;
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) { }
	}

	/// <summary>Each purchase adds one to its balance.</summary>
	public class SingleUseVG : VirtualGood
	{
		public SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) { }
	}

	/// <summary>Bought once: its balance is 1 when owned, and it cannot be bought again.</summary>
	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) { }
	}

	/// <summary>How an item is paid for.</summary>
	public abstract class PurchaseType
	{
	}

	public class PurchaseWithMarket : PurchaseType
	{
		public MarketItem MarketItem { get; private set; }

		public PurchaseWithMarket(string productId, double price)
		{
			MarketItem = new MarketItem(productId, price);
		}
	}

	public class PurchaseWithVirtualItem : PurchaseType
	{
		internal readonly string TargetItemId;
		internal readonly int Amount;

		public PurchaseWithVirtualItem(string targetItemId, int amount)
		{
			TargetItemId = targetItemId;
			Amount = amount;
		}
	}

	/// <summary>A product of the market; the Market* details are filled in by the billing stand-in
	/// when the store starts, as the market's would be.</summary>
	public class MarketItem
	{
		internal readonly string ProductId;
		public double Price { get; private set; }
		public string MarketPriceAndCurrency { get; private set; }
		public string MarketCurrencyCode { get; private set; }
		public string MarketTitle { get; private set; }

		internal MarketItem(string productId, double price)
		{
			ProductId = productId;
			Price = price;
		}

		internal void SetMarketDetails(string title, string currencyCode)
		{
			MarketTitle = title;
			MarketCurrencyCode = currencyCode;
			MarketPriceAndCurrency = "$" + Price.ToString("0.00", CultureInfo.InvariantCulture);
		}
	}
}
