// Stand-in for the Soomla store (namespace Soomla.Store): SoomlaStore, StoreInfo, StoreInventory and
// StoreEvents as the game calls them, and Billing, the market's stand-in. Balances of currencies and
// goods are real and kept in soomla_store.json in the GAME_DATA folder. Buying an item priced in a
// virtual item takes that price (too small a balance throws, as the SDK's insufficient funds error
// does). An item priced in market money goes to Billing, which answers unpaid (the purchase is
// cancelled: nothing given, no OnMarketPurchase) unless a test has called Billing.MarkPaid for that
// product. Restoring transactions finds nothing. Store events come in a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Soomla.Store
{
	public static class StoreEvents
	{
		public static Action OnSoomlaStoreInitialized = delegate { };
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
		public static Action<bool> OnRestoreTransactionsFinished = delegate { };

		static StoreEvents()
		{
			Engine.OnReset += () =>
			{
				OnSoomlaStoreInitialized = delegate { };
				OnMarketPurchase = delegate { };
				OnRestoreTransactionsFinished = delegate { };
			};
		}
	}

	public static class SoomlaStore
	{
		/// <summary>Takes in the asset list, has the market fill in its products' details, and
		/// raises OnSoomlaStoreInitialized in the next frame.</summary>
		public static void Initialize(IStoreAssets storeAssets)
		{
			StoreInfo.SetAssets(storeAssets);
			Billing.FillDetails(StoreInfo.Purchasables);
			Engine.Later(() => StoreEvents.OnSoomlaStoreInitialized?.Invoke());
		}

		public static void RestoreTransactions()
		{
			Engine.Later(() => StoreEvents.OnRestoreTransactionsFinished?.Invoke(Billing.Restore()));
		}
	}

	public static class StoreInfo
	{
		static readonly Dictionary<string, VirtualItem> items = new Dictionary<string, VirtualItem>();

		static StoreInfo()
		{
			Engine.OnReset += () => items.Clear();
		}

		internal static void SetAssets(IStoreAssets assets)
		{
			items.Clear();
			var all = assets.GetCurrencies().Cast<VirtualItem>().Concat(assets.GetCurrencyPacks()).Concat(assets.GetGoods());
			foreach (var item in all) items[item.ItemId] = item;
		}

		internal static IEnumerable<PurchasableVirtualItem> Purchasables { get { return items.Values.OfType<PurchasableVirtualItem>(); } }

		internal static VirtualItem Find(string itemId)
		{
			VirtualItem item;
			return itemId != null && items.TryGetValue(itemId, out item) ? item : null;
		}

		internal static PurchasableVirtualItem Purchasable(string itemId)
		{
			var item = Find(itemId) as PurchasableVirtualItem;
			if (item == null) throw new InvalidOperationException("VirtualItemNotFoundException: no purchasable item with id " + itemId);
			return item;
		}

		public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId)
		{
			var item = Purchasables.FirstOrDefault(p => p.PurchaseType is PurchaseWithMarket m && m.MarketItem.ProductId == productId);
			if (item == null) throw new InvalidOperationException("VirtualItemNotFoundException: no item with product id " + productId);
			return item;
		}
	}

	public static class StoreInventory
	{
		static Dictionary<string, int> balances;

		static StoreInventory()
		{
			Engine.OnReset += () => balances = null;
		}

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "soomla_store.json"); } }

		static Dictionary<string, int> Balances
		{
			get
			{
				if (balances == null)
					balances = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FilePath)) : new Dictionary<string, int>();
				return balances;
			}
		}

		static int Balance(string itemId)
		{
			int balance;
			return Balances.TryGetValue(itemId, out balance) ? balance : 0;
		}

		/// <summary>Balances never go below zero.</summary>
		static void SetBalance(string itemId, int balance)
		{
			Balances[itemId] = Math.Max(0, balance);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Balances));
		}

		/// <summary>What getting (or, with a negative amount, losing) the item means: a pack moves its
		/// currency, a lifetime good is owned or not, anything else counts up or down.</summary>
		internal static void Give(string itemId, int amount)
		{
			var item = StoreInfo.Find(itemId);
			if (item is VirtualCurrencyPack pack)
				SetBalance(pack.CurrencyItemId, Balance(pack.CurrencyItemId) + amount * pack.CurrencyAmount);
			else if (item is LifetimeVG)
				SetBalance(itemId, amount > 0 ? 1 : amount < 0 ? 0 : Balance(itemId));
			else
				SetBalance(itemId, Balance(itemId) + amount);
		}

		public static int GetItemBalance(string itemId)
		{
			return Balance(itemId);
		}

		public static void GiveItem(string itemId, int amount)
		{
			Give(itemId, amount);
		}

		public static void TakeItem(string itemId, int amount)
		{
			Give(itemId, -amount);
		}

		/// <summary>Reads the balances again from the saved store.</summary>
		public static void RefreshLocalInventory()
		{
			balances = null;
		}

		public static bool CanAfford(string itemId)
		{
			var item = StoreInfo.Purchasable(itemId);
			var price = item.PurchaseType as PurchaseWithVirtualItem;
			return price == null || Balance(price.TargetItemId) >= price.Amount;
		}

		/// <summary>A virtual price is taken now and the item given; a market price goes to Billing,
		/// which completes in a later frame. An owned lifetime good is not bought again.</summary>
		public static void BuyItem(string itemId)
		{
			var item = StoreInfo.Purchasable(itemId);
			if (item is LifetimeVG && Balance(itemId) > 0)
			{
				Debug.Log("Soomla: " + itemId + " is already owned");
				return;
			}

			if (item.PurchaseType is PurchaseWithVirtualItem price)
			{
				if (Balance(price.TargetItemId) < price.Amount)
					throw new InvalidOperationException("InsufficientFundsException: " + itemId + " costs " + price.Amount + " " + price.TargetItemId
						+ ", the balance is " + Balance(price.TargetItemId));
				SetBalance(price.TargetItemId, Balance(price.TargetItemId) - price.Amount);
				Give(itemId, 1);
			}
			else
				Billing.Purchase(item, "");
		}
	}

	/// <summary>The market's stand-in. Nothing is paid unless a test pays for it with MarkPaid.</summary>
	public static class Billing
	{
		static readonly Dictionary<string, int> paid = new Dictionary<string, int>();
		static int orders;

		static Billing()
		{
			Engine.OnReset += () => { paid.Clear(); orders = 0; };
		}

		/// <summary>For tests only: the next purchase of this product is paid.</summary>
		public static void MarkPaid(string productId)
		{
			int count;
			paid.TryGetValue(productId, out count);
			paid[productId] = count + 1;
		}

		internal static void FillDetails(IEnumerable<PurchasableVirtualItem> items)
		{
			foreach (var item in items)
				if (item.PurchaseType is PurchaseWithMarket market) market.MarketItem.SetMarketDetails(item.Name, "USD");
		}

		internal static void Purchase(PurchasableVirtualItem item, string payload)
		{
			string productId = ((PurchaseWithMarket)item.PurchaseType).MarketItem.ProductId;
			Engine.Later(() =>
			{
				int count;
				if (!paid.TryGetValue(productId, out count) || count == 0)
				{
					Debug.Log("Billing: " + productId + " was not paid; the purchase is cancelled");
					return;
				}
				paid[productId] = count - 1;
				orders++;
				StoreInventory.Give(item.ItemId, 1);
				StoreEvents.OnMarketPurchase?.Invoke(item, payload, new Dictionary<string, string>
				{
					{ "orderId", "order-" + orders },
					{ "purchaseToken", "token-" + productId + "-" + orders },
				});
			});
		}

		/// <summary>Nothing was ever bought from this market, so there is nothing to restore.</summary>
		internal static bool Restore()
		{
			return true;
		}
	}
}
