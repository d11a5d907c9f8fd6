/*
 * Wraps the Soomla store so the game can track coins, hints and donuts, start real-money
 * purchases, react to finished purchases and keep on-screen balance labels in step with the stored
 * inventory. The static methods all reach one MonoBehaviour through the instance property, which
 * holds the label references and runs coroutines. Init must run first: it subscribes to Soomla
 * events and starts Soomla, and most give, set and read methods check isSoomlaReady before
 * touching inventory. A market purchase flows from MakePurchase through StoreInventory.BuyItem to
 * Soomla's OnMarketPurchase event, then onMarketPurchase, which maps the item to a type and
 * amount, and finally OnPurchaseCompleted, which grants goods and refreshes the UI. Earned amounts
 * can be held as pending values, and balances can be snapshotted before a change, so that
 * UpdateLabelsAnimated can count labels up or down from the old value.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Soomla.Store;
using Soomla.Store.Example;
using Facebook.Unity;

/**
 * StoreController.cs
 * Handle Coins!
 */
public class StoreController : MonoBehaviour
{
	/// <summary>
	/// Set by RestorePurchases; onRestoreFinished shows its success popup only when this is true,
	/// so a restore the player did not request shows nothing.
	/// </summary>
	protected bool didRequestRestore;
	/// <summary>
	/// Balance snapshots taken just before a purchase or spend. UpdateLabelsAnimated treats any
	/// value above zero as the starting point of its count animation and resets it to -1 once used,
	/// so a snapshot of 0 behaves like no snapshot.
	/// </summary>
	private static int _coinsBeforePurchase;
	private static int _hintsBeforePurchase;
	private static int _donutsBeforePurchase;

	protected static StoreController _instance;
	/// <summary>
	/// Lazily resolves the single instance: it uses the cached reference, then the first
	/// StoreController in the scene, and otherwise creates a new GameObject with one attached. This
	/// lets the static methods run even when none was placed in the scene.
	/// </summary>
	protected static StoreController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<StoreController>();
			}
			
			if (_instance == null)
			{
				_instance = new GameObject("StoreController").AddComponent<StoreController>();
			}
			
			return _instance;
		}
	}

	/// <summary>
	/// Set to true only by the OnSoomlaStoreInitialized handler that Init registers.
	/// </summary>
	private static bool _isSoomlaReady = false;

	public static bool isSoomlaReady
	{
		get { return _isSoomlaReady; }
		protected set { _isSoomlaReady = value; }
	}

	/// <summary>
	/// Amounts earned or spent but not yet written to Soomla inventory. Labels show them added to
	/// the stored balance, and ReleasePending writes them to inventory and zeroes them.
	/// </summary>
	protected static int _pendingCoins = 0;
	protected static int _pendingHints = 0;
	protected static int _pendingDonuts = 0;

	public static int PendingDonuts { get { return _pendingDonuts; } }

	/// <summary>
	/// Maps game vehicle ids to Soomla virtual goods. GetVehiclePurchase looks entries up by key,
	/// and onMarketPurchase searches in reverse, by the value's ItemId.
	/// </summary>
	public static Dictionary<string, VirtualGood> VehiclePurchasesDict =
		new Dictionary<string, VirtualGood>()
		{
			{ "r_skateboard", SoomlaAssets.vehicleSkateboard },
			{ "r_unicycle", SoomlaAssets.vehicleUnicycle },
			{ "r_bicycle", SoomlaAssets.vehicleBicycle },
			{ "r_tricycle", SoomlaAssets.vehicleTricycle },
			
			{ "m_scooter", SoomlaAssets.vehicleScooter },
			
			{ "c_truck", SoomlaAssets.vehicleMiniSUV },
			{ "c_greencar", SoomlaAssets.vehicleGreenStationWagon },
			{ "t_orange", SoomlaAssets.vehicleOrangeStationWagon },
			{ "t_pickup", SoomlaAssets.vehiclePickupTruck },
			{ "c_red", SoomlaAssets.vehicleRedConvertible },
			{ "c_luxlimo", SoomlaAssets.vehicleLuxuriousLimo },
			{ "c_vwbeetle", SoomlaAssets.vehicleVWBeetle },
			
			{ "m_ninja", SoomlaAssets.vehicleNinja },
			
			{ "t_humvee", SoomlaAssets.vehicleHumvee },
			{ "m_chopper", SoomlaAssets.vehicleSMChopper },
			{ "v_Van", SoomlaAssets.vehicleStepVan },
			{ "c_police", SoomlaAssets.vehiclePoliceCar },
			{ "t_icreamtruck", SoomlaAssets.vehicleIceCreamTruck },
			{ "b_beetlebus", SoomlaAssets.vehicleMiniBus },
			{ "t_delivery", SoomlaAssets.vehicleBoxTruck },
			{ "c_limo", SoomlaAssets.vehicleLimo },
			{ "t_towing", SoomlaAssets.vehicleTowingTruck },
			{ "v_news", SoomlaAssets.vehicleNewsVan },
			{ "v_ambulance", SoomlaAssets.vehicleAmbulance },
			{ "v_swat", SoomlaAssets.vehicleSwatVan },
			{ "c_redsportcar", SoomlaAssets.vehicleSportCar },
			{ "t_fire", SoomlaAssets.vehicleFireTruck },
			{ "m_spyder", SoomlaAssets.vehicleSpyder },
			{ "a_m1143", SoomlaAssets.vehicleM1143 },
			{ "b_school", SoomlaAssets.vehicleSchoolBus },
			{ "a_atfdingo", SoomlaAssets.vehicleATFDingo },
			{ "b_double", SoomlaAssets.vehicleDoubleDecker },
			{ "a_spaceship", SoomlaAssets.vehicleSpaceship },
			{ "b_tour", SoomlaAssets.vehicleTourBus },
			{ "a_tank", SoomlaAssets.vehicleT31 },
			{ "a_hotairballoon", SoomlaAssets.vehicleHotAirBalloon },
			{ "a_m60a2", SoomlaAssets.vehicleM60A2 },
			{ "a_helicopter", SoomlaAssets.vehicleHelicopter },
			{ "a_airplane", SoomlaAssets.vehicleAirplane },
			{ "t_constructions", SoomlaAssets.vehicleDumpTruck },
			{ "s_snowglider", SoomlaAssets.vehicleSnowGlider },
			{ "s_voyageurd2", SoomlaAssets.vehicleSnowMobile },
			{ "s_santassleigh", SoomlaAssets.vehicleSantasSleigh },
			{ "s_sled", SoomlaAssets.vehicleSled }
		};

	/// <summary>
	/// Updated by the Set*LabelsText methods. The single game* labels are optional: they are
	/// registered at runtime through SetCoinLabel and the other setters and are null-checked before
	/// use.
	/// </summary>
	public TextDuplicator[] coinLabels;
	public TextDuplicator[] hintLabels;
	public TextDuplicator[] donutLabels;
	public TextDuplicator gameCoinLabel;
	public TextDuplicator gameHintLabel;
	public TextDuplicator gameDonutLabel;
	public GameController gameController;
	/// <summary>
	/// Purchase description read by PayCallback when it reports a completed payment.
	/// </summary>
	static PurchaseType _type;
	static int _amount;
	static string _parameter;

	public StoreController()
	{

	}

	/// <summary>
	/// The ready handler is added before SoomlaStore.Initialize so it is already in place when
	/// Soomla raises the event.
	/// </summary>
	public static void Init()
	{
		Logger.LogTimed("StoreController.Init() -> wait for soomla store to be initialized");

		instance.gameController = FindObjectOfType<GameController>();

		StoreEvents.OnSoomlaStoreInitialized += () =>
		{
			Logger.LogTimed("Soomla store initialized");
			isSoomlaReady = true;
		};

		// Skips a second initialization once Soomla has reported ready.
		if (!isSoomlaReady)
		{
			SoomlaStore.Initialize(new SoomlaAssets());
		}

		StoreEvents.OnMarketPurchase += instance.onMarketPurchase;
		StoreEvents.OnRestoreTransactionsFinished += instance.onRestoreFinished;

		UpdateLabels(false);
	}

	public static void SetCoinLabel(TextDuplicator label)
	{
		instance.gameCoinLabel = label;
	}

	public static void SetHintLabel(TextDuplicator label)
	{
		instance.gameHintLabel = label;
	}

	public static void SetDonutLabel(TextDuplicator label)
	{
		instance.gameDonutLabel = label;
	}

	/// <summary>
	/// Builds a display title used for analytics events. A vehicle falls back to its raw id when
	/// VehicleDatabase has no entry, and any type not listed returns "N/A".
	/// </summary>
	public static string GetTitleForPurchase(PurchaseType type, int amount, string parameter = "")
	{
		if (type == PurchaseType.Coins)
		{
			return amount + " Coins";
		}

		if (type == PurchaseType.Hints)
		{
			return amount + " Hints";
		}
		
		if (type == PurchaseType.Donuts)
		{
			return amount + " Donuts";
		}

		if (type == PurchaseType.NoADs)
		{
			return "NoAds";
		}

		if (type == PurchaseType.LifeRefill)
		{
			return "Life Refill";
		}

		if (type == PurchaseType.LivesExtend)
		{
			return "Lives Extend";
		}

		if (type == PurchaseType.LivesUnlimited)
		{
			return "Lives Unlimited";
		}

		if (type == PurchaseType.Vehicle)
		{
			VehicleEntry v = VehicleDatabase.instance.GetVehicleWithId(parameter);

			if (v != null)
			{
				return v.name;
			}

			return parameter;
		}

		return "N/A";
	}

	public static double GetPriceValueForPurchase(PurchaseType type, int amount, string parameter = "")
	{
		return 0;
	}
	
	/// <summary>
	/// Vehicles use the Soomla good's ItemId as the product id, and other types use GetProductID.
	/// The method returns "N/A" when the vehicle is unknown or the market item is null. The cast
	/// assumes the item is priced through PurchaseWithMarket.
	/// </summary>
	public static string GetPriceForPurchase(PurchaseType type, int amount, string parameter = "")
	{
		string productId = "";
		string price = "N/A";

		if (type == PurchaseType.Vehicle)
		{
			VirtualGood vehicleItem = GetVehiclePurchase(parameter);
			if (vehicleItem == null) return price;

			productId = vehicleItem.ItemId;
		}
		else
		{
			productId = GetProductID(type, amount);
		}

		PurchasableVirtualItem purchasableVirtualItem = StoreInfo.GetPurchasableItemWithProductId(productId);
		MarketItem marketItem = ((PurchaseWithMarket)purchasableVirtualItem.PurchaseType).MarketItem;
		if (marketItem != null)
		{
			price = marketItem.MarketPriceAndCurrency;
		}

		return price;
	}

	/// <summary>
	/// Maps a type and pack size to a Soomla item id. An unlisted amount leaves string.Empty (Coins
	/// with 750 gives coins750's id, while Coins with 500 gives ""), and MakePurchase treats that
	/// as nothing to buy. Vehicle has no case here, so it reaches default and throws; callers route
	/// vehicles through GetVehiclePurchase instead.
	/// </summary>
	public static string GetItemId(PurchaseType type, int amount)
	{
		string itemId = string.Empty;

		switch (type)
		{
			case PurchaseType.Coins:

				switch (amount)
				{
					case 300:
						itemId = SoomlaAssets.coins300.ItemId;
						break;

					case 750:
						itemId = SoomlaAssets.coins750.ItemId;
						break;

					case 2000:
						itemId = SoomlaAssets.coins2000.ItemId;
						break;

					case 4500:
						itemId = SoomlaAssets.coins4500.ItemId;
						break;

					case 10000:
						itemId = SoomlaAssets.coins10000.ItemId;
						break;

					case 50000:
						itemId = SoomlaAssets.coins50000.ItemId;
						break;
				}

				break;

			case PurchaseType.Hints:

				switch (amount)
				{
					case 3:
						itemId = SoomlaAssets.hints3.ItemId;
						break;

					case 9:
						itemId = SoomlaAssets.hints9.ItemId;
						break;

					case 27:
						itemId = SoomlaAssets.hints27.ItemId;
						break;
				}
				break;

			case PurchaseType.Donuts:

				switch (amount)
				{
					case 2500:
						itemId = SoomlaAssets.donuts2500.ItemId;
						break;
					case 900:
						itemId = SoomlaAssets.donuts900.ItemId;
						break;
					case 300:
						itemId = SoomlaAssets.donuts300.ItemId;
						break;
					case 135:
						itemId = SoomlaAssets.donuts135.ItemId;
						break;
					case 60:
						itemId = SoomlaAssets.donuts60.ItemId;
						break;
					case 12:
						itemId = SoomlaAssets.donuts12.ItemId;
						break;
				}

				break;

			case PurchaseType.NoADs:
				itemId = SoomlaAssets.noAds.ItemId;
				break;

			case PurchaseType.LifeRefill:
				itemId = SoomlaAssets.lifeRefill.ItemId;
				break;

			case PurchaseType.LivesExtend:
				itemId = SoomlaAssets.livesExtend.ItemId;
				break;

			case PurchaseType.LivesUnlimited:
				itemId = SoomlaAssets.livesUnlim.ItemId;
				break;

			case PurchaseType.None:
				break;

			default:
				throw new ArgumentOutOfRangeException("type");
		}

		return itemId;
	}

	/// <summary>
	/// FirstOrDefault on an unknown id yields a default KeyValuePair, whose Value is null, so
	/// callers get null for an id that is not in the table.
	/// </summary>
	public static VirtualGood GetVehiclePurchase(string vehicleId)
	{
		var foundItem = VehiclePurchasesDict.FirstOrDefault(kvp => kvp.Key == vehicleId);
		return foundItem.Value;
	}

	/// <summary>
	/// Uses the same pack sizes as GetItemId but returns store product ids. An unlisted amount or
	/// None keeps "N/A", and Vehicle throws.
	/// </summary>
	public static string GetProductID(PurchaseType type, int amount)
	{
		string productId = "N/A";

		switch (type)
		{
			case PurchaseType.Coins:

				switch (amount)
				{
					case 300:
						productId = "com.valritor.springfieldmania.300coins";
						break;

					case 750:
						productId = "com.valritor.springfieldmania.750coins";
						break;

					case 2000:
						productId = "com.valritor.springfieldmania.2000coins";
						break;

					case 4500:
						productId = "com.valritor.springfieldmania.4500coins";
						break;

					case 10000:
						productId = "com.valritor.springfieldmania.10000coins";
						break;

					case 50000:
						productId = "com.valritor.springfieldmania.50000coins";
						break;
				}

				break;

			case PurchaseType.Hints:

				switch (amount)
				{
					case 3:
						productId = "com.valritor.springfieldmania.iap3hints";
						break;

					case 9:
						productId = "com.valritor.springfieldmania.iap9hints";
						break;

					case 27:
						productId = "com.valritor.springfieldmania.iap27hints";
						break;
				}
				break;

			case PurchaseType.Donuts:

				switch (amount)
				{
					case 2500:
						productId = "com.valritor.springfieldmania.2500donuts";
						break;
					case 900:
						productId = "com.valritor.springfieldmania.900donuts";
						break;
					case 300:
						productId = "com.valritor.springfieldmania.300donuts";
						break;
					case 135:
						productId = "com.valritor.springfieldmania.135donuts";
						break;
					case 60:
						productId = "com.valritor.springfieldmania.60donuts";
						break;
					case 12:
						productId = "com.valritor.springfieldmania.12donuts";
						break;
				}

				break;

			case PurchaseType.NoADs:
				productId = "com.valritor.springfieldmania.iapremoveads";
				break;

			case PurchaseType.LifeRefill:
				productId = "com.valritor.springfieldmania.liferefill";
				break;

			case PurchaseType.LivesExtend:
				productId = "com.valritor.springfieldmania.livesextend";
				break;

			case PurchaseType.LivesUnlimited:
				productId = "com.valritor.springfieldmania.livesunlim";
				break;

			case PurchaseType.None:
				break;

			default:
				throw new ArgumentOutOfRangeException("type");
		}

		return productId;
	}

	/// <summary>
	/// Returns early when the lives extension is already in effect (max lives of 5) or unlimited
	/// lives are running. The purchase result arrives later through onMarketPurchase rather than
	/// from this call.
	/// </summary>
	public static void MakePurchase(PurchaseType type, int amount, string parameter = "")
	{
		if (type == PurchaseType.LivesExtend && LivesCounter.MaxLives == 5)
		{
			return;
		}

		if (type == PurchaseType.LivesUnlimited && LivesCounter.IsUnlimited)
		{
			return;
		}

		string itemId;

		if (type == PurchaseType.Vehicle)
		{
			itemId = GetVehiclePurchase(parameter).ItemId;
		}
		else
		{
			itemId = GetItemId(type, amount);
		}

		// The currency balance is snapshotted before BuyItem so UpdateLabelsAnimated can count up
		// from the pre-purchase value once Soomla credits the pack.
		if (itemId != string.Empty)
		{
			if (type == PurchaseType.Coins)
			{
				_coinsBeforePurchase = GetItemAmount(type);
			}

			if (type == PurchaseType.Hints)
			{
				_hintsBeforePurchase = GetItemAmount(type);
			}

			if (type == PurchaseType.Donuts)
			{
				_donutsBeforePurchase = GetItemAmount(type);
			}

			StoreInventory.BuyItem(itemId);
		}
	}

	

	/// <summary>
	/// Parses the payment result's raw JSON and unwraps a nested "response" object when present. On
	/// success it fires an analytics purchase event and calls OnPurchaseCompleted with the stored
	/// _type, _amount and _parameter. Otherwise it writes the status value to the hosting page's
	/// console through ExternalCall.
	/// </summary>
	static void PayCallback(IPayResult result)
    {
        if (result != null)
        {
			Dictionary<string, object> dict = ANMiniJSON.Json.Deserialize(result.RawResult) as Dictionary<string, object>;

			if (dict.ContainsKey("response"))
			{
				dict = dict["response"] as Dictionary<string, object>;
			}

            // && binds tighter than ||, so either status == "completed" or did_complete == "True"
            // counts as success.
            if (dict.ContainsKey("status") && Convert.ToString(dict["status"]) == "completed" 
			    || dict.ContainsKey("did_complete") && Convert.ToString(dict["did_complete"]) == "True")
            {
				double price = GetPriceValueForPurchase(_type, _amount, _parameter);
				string title = GetTitleForPurchase(_type, _amount, _parameter);
				new SMEvents.Purchase(price, "USD", title).FireEvent();

				OnPurchaseCompleted(_type, _amount, true, _parameter);
            }
            else if (dict.ContainsKey("status"))
            {
                Application.ExternalCall("console.log", Convert.ToString(dict["status"]));
            }
            else if (dict.ContainsKey("did_complete"))
            {
                Application.ExternalCall("console.log", Convert.ToString(dict["did_complete"]));
            }
        }
    }

	/// <summary>
	/// Coins, hints and donuts get no grant here. For those types the method only refreshes labels
	/// from Soomla inventory, while vehicles, lives and ad removal are applied to their own
	/// systems.
	/// </summary>
	public static void OnPurchaseCompleted(PurchaseType type, int amount, bool success, string parameter = "")
	{
		if (success)
		{
			if (type == PurchaseType.Vehicle)
			{
				// Give vehicle
				instance.gameController.OnVehiclePurchased(parameter);

				// Update menu selection
				VehicleShopScreen screen = FindObjectOfType<VehicleShopScreen>();

				if (screen != null)
				{
					screen.OnPurchaseComplete(parameter);
				}

				VehicleDetailPopup detailPopup = FindObjectOfType<VehicleDetailPopup>();

				if (detailPopup != null)
				{
					detailPopup.OnPurchaseCompleted(parameter);
				}
			}

			if (type == PurchaseType.LifeRefill)
			{
				// Refill lives are added as pending and become visible when
				// LivesCounter.ReleasePending runs.
				LivesCounter.Instance.AddLivesPending(LivesCounter.MaxLives);
			}

			if (type == PurchaseType.LivesExtend)
			{
				LivesCounter.Instance.SetMaxLives(5);
			}

			if (type == PurchaseType.LivesUnlimited)
			{
				LivesCounter.Instance.StartUnlimitedTimer();
			}

			if (type == PurchaseType.NoADs)
			{
				/// Remove ads from the game
				if (FindObjectOfType<CoinsShopPopup>() != null)
				{
					FindObjectOfType<CoinsShopPopup>().OnAdsPurchased();
				}
				
				GameplayManager.instance.map.HideAdBanner();
			}

			// Coins possibly came from a powerup
			if (FindObjectOfType<CoinsShopPopup>() != null)
			{
				FindObjectOfType<CoinsShopPopup>().OnPurchaseCompleted(type);
			}

			// Only update if there are no new pending popups (needed in case that the Remove Ad was clicked)
			var popupManager = FindObjectOfType<PopupManager>();
			// When a popup is still active, neither the labels nor the pending lives are refreshed
			// here.
			if (popupManager == null || popupManager.activePopup == null)
			{
				UpdateLabelsAnimated(0.1f, true);
				LivesCounter.Instance.ReleasePending();
			}

			// Auto start level if purchasing lives on the Reserved popup
			if (type == PurchaseType.LifeRefill && popupManager != null)
			{
				Popup popup = popupManager.TryGetSpawnedPopup(PopupType.LiveShop);

				if (popup != null && popup is LivesPopup)
				{
					(popup as LivesPopup).OnRefillPurchase();
				}
			}
		}

		Debug.Log("Purchase " + type + " x " + amount + " completed " + success);

		// The static confirmType must be set before PopupShow so the shown popup uses its
		// purchase-success variant.
		if (success)
		{
			PopupManager manager = FindObjectOfType<PopupManager>();
			ConfirmPopup.confirmType = ConfirmPopup.Type.PurchaseSuccess;
			manager.PopupShow(PopupType.Oops);
		}
	}

	/// <summary>
	/// Recomputes pending from each snapshot and tweens from the old balance to the new one.
	/// Example: with a snapshot of 1000 and 1300 in Soomla after buying 300 coins, pending becomes
	/// 300 and the labels count 1000 to 1300. Without a snapshot, the tween runs from the stored
	/// balance to the balance plus the earned pending.
	/// </summary>
	protected static void UpdateLabelsAnimated(float delay, bool shouldSave)
	{
		// Get coins, hints, and donuts from SOOMLA
		int soomlaCoins = StoreInventory.GetItemBalance(SoomlaAssets.coins.ItemId);

		if (_coinsBeforePurchase > 0)
		{
			_pendingCoins = soomlaCoins - _coinsBeforePurchase;
			soomlaCoins = _coinsBeforePurchase;
		}

		// Account for pending coins that were earned, but not given, before giving to totalCoins
		int totalCoins = soomlaCoins + _pendingCoins;

		if (_pendingCoins > 0)
		{
			SoundManager.PlaySound(SoundClip.CoinsAnimation, false, false, 1.0f);
		}

		// The coin tween's OnComplete calls UpdateLabels, which resets every label to its stored
		// Soomla balance. The donut and hint tweens take 0.5s against the coin tween's 1s, so they
		// finish before that overwrite.
		DOTween.To(x =>
		{
			SetCoinLabelsText((int)x); 
		},
		soomlaCoins, totalCoins, 1f).SetDelay(delay).SetEase(Ease.OutSine).OnComplete(() =>
		{
			UpdateLabels(shouldSave);
		});

		int soomlaDonuts = StoreInventory.GetItemBalance(SoomlaAssets.donuts.ItemId);

		if (_donutsBeforePurchase > 0)
		{
			_pendingDonuts = soomlaDonuts - _donutsBeforePurchase;
			soomlaDonuts = _donutsBeforePurchase;
		}

		int totalDonuts = soomlaDonuts + _pendingDonuts;

		DOTween.To(x =>
		{
			SetDonutLabelsText((int)x);
		},
		soomlaDonuts, totalDonuts, 0.5f).SetDelay(delay).SetEase(Ease.OutSine);

		int soomlaHints = StoreInventory.GetItemBalance(SoomlaAssets.hints.ItemId);

		if (_hintsBeforePurchase > 0)
		{
			_pendingHints = soomlaHints - _hintsBeforePurchase;
			soomlaHints = _hintsBeforePurchase;
		}

		int totalHints = soomlaHints + _pendingHints;

		DOTween.To(x =>
		{
			SetHintLabelsText((int)x);
		},
		soomlaHints, totalHints, 0.5f).SetDelay(delay).SetEase(Ease.OutSine);

		// The tweens already captured their start and end values, so clearing the snapshots and
		// pending values here does not change the running animations. Only currencies that had a
		// snapshot are cleared.
		if (_coinsBeforePurchase > 0)
		{
			_coinsBeforePurchase = -1;
			_pendingCoins = 0;
		}

		if (_hintsBeforePurchase > 0)
		{
			_hintsBeforePurchase = -1;
			_pendingHints = 0;
		}

		if (_donutsBeforePurchase > 0)
		{
			_donutsBeforePurchase = -1;
			_pendingDonuts = 0;
		}
	}

	protected IEnumerator LabelUpdateRoutine(float delay, bool shouldSave)
	{
		yield return new WaitForSeconds(delay);

		UpdateLabels(shouldSave);
	}

	/// <summary>
	/// The coroutine runs on the instance, so it needs that GameObject to be active.
	/// </summary>
	public static void UpdateLabelsWithDelay(float delay, bool shouldSave)
	{
		instance.StartCoroutine(instance.LabelUpdateRoutine(delay, shouldSave));
	}

	/// <summary>
	/// Writes the stored Soomla balances straight to the labels with no animation. When shouldSave
	/// is true, it also pushes them with the current life count to ParseManager's user.
	/// </summary>
	public static void UpdateLabels(bool shouldSave)
	{
		// Get coins, hints, and donuts from SOOMLA
		int soomlaCoins = StoreInventory.GetItemBalance(SoomlaAssets.coins.ItemId);
		int soomlaHints = StoreInventory.GetItemBalance(SoomlaAssets.hints.ItemId);
		int soomlaDonuts = StoreInventory.GetItemBalance(SoomlaAssets.donuts.ItemId);

		SetCoinLabelsText(soomlaCoins);
		SetHintLabelsText(soomlaHints);
		SetDonutLabelsText(soomlaDonuts);

		// Update player on Parse
		if (shouldSave)
		{
			ParseManager.user.SetGameData(0, soomlaCoins, soomlaHints, soomlaDonuts, LivesCounter.CurrentLife, true);
		}
	}
	
	/// <summary>
	/// "N0" adds digit-group separators according to the current culture. Integer division
	/// truncates values, so 199999 shows as "199k". A value of 2500000 first becomes "2,500k" and
	/// is then replaced by "2m", while anything below 100000 is shown in full.
	/// </summary>
	protected static void SetCoinLabelsText(int amount)
	{
		string text = amount.ToString("N0");

		if (amount >= 100000)
		{
			text = (amount / 1000).ToString("N0") + "k";
		}
		
		if (amount >= 1000000)
		{
			text = (amount / 1000000).ToString("N0") + "m";
		}
		
		foreach (TextDuplicator label in instance.coinLabels)
		{
			label.text = text;
		}

		if (instance.gameCoinLabel != null)
		{
			instance.gameCoinLabel.text = text;
		}
	}

	/// <summary>
	/// Donuts are never abbreviated, so large values keep full separated digits.
	/// </summary>
	protected static void SetDonutLabelsText(int amount)
	{
		string text = amount.ToString("N0");

		foreach (TextDuplicator label in instance.donutLabels)
		{
			label.text = text;
		}

		if (instance.gameDonutLabel != null)
		{
			instance.gameDonutLabel.text = text;
		}
	}

	/// <summary>
	/// Hints use plain ToString with no group separators.
	/// </summary>
	protected static void SetHintLabelsText(int amount)
	{
		foreach (TextDuplicator label in instance.hintLabels)
		{
			label.text = amount.ToString();
		}

		if (instance.gameHintLabel != null)
		{
			instance.gameHintLabel.text = amount.ToString();
		}
	}

	/// <summary>
	/// Fires an analytics event from the market item's price, currency code and title, then maps
	/// the Soomla item id to a type and pack size.
	/// </summary>
	public void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
	{
		int amount = 0;
		PurchaseType type = PurchaseType.Coins;

		MarketItem mi = ((PurchaseWithMarket)pvi.PurchaseType).MarketItem;
		double price = mi.Price;
		string currencyCode = mi.MarketCurrencyCode;
		string marketTitle = mi.MarketTitle;
		new SMEvents.Purchase(price, currencyCode, marketTitle).FireEvent();

		switch (pvi.ItemId)
		{
			case "donuts2500SoomlaID":
				type = PurchaseType.Donuts;
				amount = 2500;
				break;
				
			case "donuts900SoomlaID":
				type = PurchaseType.Donuts;
				amount = 900;
				break;
				
			case "donuts300SoomlaID":
				type = PurchaseType.Donuts;
				amount = 300;
				break;
				
			case "donuts135SoomlaID":
				type = PurchaseType.Donuts;
				amount = 135;
				break;
				
			case "donuts60SoomlaID":
				type = PurchaseType.Donuts;
				amount = 60;
				break;
				
			case "donuts12SoomlaID":
				type = PurchaseType.Donuts;
				amount = 12;
				break;

			case "hints3SoomlaID":
				type = PurchaseType.Hints;
				amount = 3;
				break;

			case "hints9SoomlaID":
				type = PurchaseType.Hints;
				amount = 9;
				break;

			case "hints27SoomlaID":
				type = PurchaseType.Hints;
				amount = 27;
				break;

			case "coins300SoomlaID":
				type = PurchaseType.Coins;
				amount = 300;
				break;
			
			case "coins750SoomlaID":
				type = PurchaseType.Coins;
				amount = 750;
				break;

			case "coins2000SoomlaID":
				type = PurchaseType.Coins;
				amount = 2000;
				break;

			case "coins4500SoomlaID":
				type = PurchaseType.Coins;
				amount = 4500;
				break;

			case "coins10000SoomlaID":
				type = PurchaseType.Coins;
				amount = 10000;
				break;

			case "coins50000SoomlaID":
				type = PurchaseType.Coins;
				amount = 50000;
				break;

			case "noAdsSoomlaID":
				type = PurchaseType.NoADs;
				amount = 1;
				break;

			case "lifeRefillSoomlaID":
				type = PurchaseType.LifeRefill;
				amount = 1;
				break;

			case "livesExtendSoomlaID":
				type = PurchaseType.LivesExtend;
				amount = 1;
				break;

			case "livesUnlimSoomlaID":
				type = PurchaseType.LivesUnlimited;
				amount = 1;
				break;

			default:
				break;
		}

		// An amount still at 0 means the id matched no currency or lives pack, so the item is
		// looked up as a vehicle by its good's ItemId. First requires a match and throws
		// InvalidOperationException if none is found. The vehicle is passed to OnPurchaseCompleted
		// with an amount of 0.
		if (amount == 0)
		{
			string vehicleId = VehiclePurchasesDict.First(kvp => kvp.Value.ItemId == pvi.ItemId).Key;

			if (!string.IsNullOrEmpty(vehicleId))
			{
				type = PurchaseType.Vehicle;
				OnPurchaseCompleted(type, amount, true, vehicleId);
				return;
			}
		}

		OnPurchaseCompleted(type, amount, true);
	}

	public void onRestoreFinished(bool success)
	{
		if (success && didRequestRestore)
		{
			// Show popup
			PopupManager manager = FindObjectOfType<PopupManager>();
			ConfirmPopup.confirmType = ConfirmPopup.Type.RestoreSuccess;
			manager.PopupShow(PopupType.Oops);
		}
	}

	public static void RestorePurchases()
	{
		instance.didRequestRestore = true;

		SoomlaStore.RestoreTransactions();
	}

	void Update()
	{
	}

	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset. It takes the whole
	/// coin and hint balances out of Soomla inventory.
	/// </summary>
	protected void Reset()
	{
		StoreInventory.TakeItem("CoinsID", StoreInventory.GetItemBalance("CoinsID"));
		StoreInventory.TakeItem("HintsID", StoreInventory.GetItemBalance("HintsID"));
	}

	/// <summary>
	/// Before Soomla is ready, the grant is deferred to a coroutine that waits for readiness. The
	/// deferred grant uses GiveItemsOnInit's default update value of true, not the update argument
	/// passed here.
	/// </summary>
	public static void GiveCoins(int amount, bool update = true)
	{
		if (!isSoomlaReady)
		{
			Debug.LogWarning("Soomla not ready");
			instance.StartCoroutine(instance.GiveItemsOnInit(PurchaseType.Coins, amount));
		}
		else
		{
			GiveItem("CoinsID", amount, update);
		}
	}

	public static void GiveDonuts(int amount, bool update = true)
	{
		if (!isSoomlaReady)
		{
			Debug.LogWarning("Soomla not ready");
			instance.StartCoroutine(instance.GiveItemsOnInit(PurchaseType.Donuts, amount));
		}
		else
		{
			GiveItem("DonutsID", amount, update);
		}
	}

	/// <summary>
	/// postGive means the amount is already in Soomla inventory. The snapshot is then set to the
	/// balance minus the pending amount so the animation starts from the old value. Example: with a
	/// balance of 1200 that already includes 200 just given, the snapshot becomes 1000 and the
	/// animation counts 1000 to 1200.
	/// </summary>
	public static void GiveCoinsPending(int amount, bool postGive=false)
	{
		_pendingCoins += amount;

		if (postGive)
		{
			_coinsBeforePurchase = GetItemAmount(PurchaseType.Coins) - _pendingCoins;
		}
	}

	public static void GiveHintsPending(int amount)
	{
		_pendingHints += amount;
	}

	public static void GiveDonutsPending(int amount, bool postGive = false)
	{
		_pendingDonuts += amount;

		if (postGive)
		{
			_donutsBeforePurchase = GetItemAmount(PurchaseType.Donuts) - _pendingDonuts;
		}
	}

	/// <summary>
	/// UpdateLabelsAnimated runs first. For a currency with a snapshot it recomputes pending from
	/// inventory and zeroes it, so the Give call that follows adds 0 and the postGive amount is not
	/// granted twice. Pending values without a snapshot are written to inventory. Deferred grants
	/// keep the amount they captured, so zeroing afterwards does not lose them.
	/// </summary>
	public static void ReleasePending(float delay=0.1f)
	{
		UpdateLabelsAnimated(delay, true);
		GiveCoins(_pendingCoins, false);
		GiveHints(_pendingHints, false);
		GiveDonuts(_pendingDonuts, false);
		_pendingCoins = 0;
		_pendingHints = 0;
		_pendingDonuts = 0;
	}

	public static void GiveHints(int amount, bool update = true)
	{
		if (!isSoomlaReady)
		{
			Debug.LogWarning("Soomla not ready");
			instance.StartCoroutine(instance.GiveItemsOnInit(PurchaseType.Hints, amount));
		}
		else
		{
			GiveItem("HintsID", amount, update);
		}
	}

	/// <summary>
	/// Before Soomla is ready, this only logs a warning and nothing is given. After a grant, the
	/// update flag schedules a saved label refresh one frame-scale delay later.
	/// </summary>
	public static void GiveItem(string itemId, int amount, bool update = true)
	{
		if (!isSoomlaReady)
		{
			Debug.LogWarning("Soomla not ready");
		}
		else
		{
			StoreInventory.GiveItem(itemId, amount);

			if (update)
			{
				UpdateLabelsWithDelay(0.01f, true);
			}
		}
	}

	/// <summary>
	/// Before Soomla is ready, NoADs reports 1 and every other type reports 0. The lives types and
	/// None always return 0.
	/// </summary>
	public static int GetItemAmount(PurchaseType type)
	{
		int amount = 0;

		if (!isSoomlaReady)
		{
			Debug.LogWarning("Soomla not ready " + type);

			if (type == PurchaseType.NoADs)
			{
				return 1;
			}

			return 0;
		}

		switch (type)
		{
			case PurchaseType.Coins:
				amount = StoreInventory.GetItemBalance("CoinsID");
				break;

			case PurchaseType.Hints:
				amount = StoreInventory.GetItemBalance("HintsID");
				break;

			case PurchaseType.Donuts:
				amount = StoreInventory.GetItemBalance("DonutsID");
				break;

			case PurchaseType.NoADs:
				amount = StoreInventory.GetItemBalance(SoomlaAssets.noAds.ItemId);
				break;
				
			case PurchaseType.LifeRefill:
				break;
				
			case PurchaseType.LivesExtend:
				break;
				
			case PurchaseType.LivesUnlimited:
				break;
				
			case PurchaseType.None:
				break;
				
			default:
				throw new ArgumentOutOfRangeException("type");
		}

		return amount;
	}

	/// <summary>
	/// Maps a powerup to its Soomla item id; an unlisted powerup throws.
	/// </summary>
	protected static string GetPowerupID(PowerupType type)
	{
		string powerupId = string.Empty;

		switch (type)
		{
			case PowerupType.Hint:
				powerupId = SoomlaAssets.powerupHint.ItemId;
				break;
			
			case PowerupType.Time:
				powerupId = SoomlaAssets.powerupTime.ItemId;
				break;

			case PowerupType.Skip:
				powerupId = SoomlaAssets.powerupSkip.ItemId;
				break;

			case PowerupType.Remove:
				powerupId = SoomlaAssets.powerupRemove.ItemId;
				break;

			default:
				throw new ArgumentOutOfRangeException("type");
		}

		return powerupId;
	}

	/// <summary>
	/// Replaces the balance by taking the whole current amount and then giving the new one, and
	/// finally schedules a saved label refresh.
	/// </summary>
	public static void SetCoins(int amount)
	{
		if (!isSoomlaReady)
		{
			Debug.LogWarning("Soomla not ready");
		}
		else
		{
			int balance = GetItemAmount(PurchaseType.Coins);
			StoreInventory.TakeItem("CoinsID", balance);
			StoreInventory.GiveItem("CoinsID", amount);
			UpdateLabelsWithDelay(0.01f, true);
		}
	}

	public static void SetHints(int amount)
	{
		if (!isSoomlaReady)
		{
			Debug.LogWarning("Soomla not ready");
		}
		else
		{
			int balance = GetItemAmount(PurchaseType.Hints);
			StoreInventory.TakeItem("HintsID", balance);
			StoreInventory.GiveItem("HintsID", amount);
			UpdateLabelsWithDelay(0.01f, true);
		}
	}

	public static void SetDonuts(int amount)
	{
		if (!isSoomlaReady)
		{
			Debug.LogWarning("Soomla not ready");
		}
		else
		{
			int balance = GetItemAmount(PurchaseType.Donuts);
			StoreInventory.TakeItem("DonutsID", balance);
			StoreInventory.GiveItem("DonutsID", amount);
			UpdateLabelsWithDelay(0.01f, true);
		}
	}

	/// <summary>
	/// Returns false before Soomla is ready. Otherwise StoreInventory.CanAfford checks the
	/// powerup's virtual-currency price against the current balance.
	/// </summary>
	public static bool CanUsePowerup(PowerupType type)
	{
		if (!isSoomlaReady)
		{
			Debug.LogWarning("Soomla not ready");
			return false;
		}

		string itemId = GetPowerupID(type);

		if (itemId == string.Empty)
		{
			return false;
		}

		return StoreInventory.CanAfford(itemId);
	}

	/// <summary>
	/// Compares only the stored balance, so pending coins are ignored. Before Soomla is ready the
	/// balance reads as 0, so any positive cost fails.
	/// </summary>
	public static bool CanPurchaseWithCoins(int cost)
	{
		if (GetItemAmount(PurchaseType.Coins) < cost)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Reads the Soomla balance directly, without the readiness check that GetItemAmount performs.
	/// </summary>
	public static bool CanPurchaseWithDonuts(int cost)
	{
		if (StoreInventory.GetItemBalance(SoomlaAssets.donuts.ItemId) < cost)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The coin deduction is only queued as negative pending and is not written until
	/// ReleasePending runs. Example: with 500 coins and a cost of 300, pending becomes -300, an
	/// animated refresh shows 200, and ReleasePending later gives -300 to inventory.
	/// </summary>
	public static bool PurchaseVehicle(string id, int cost)
	{
		if (!CanPurchaseWithCoins(cost))
		{
			return false;
		}

		GiveCoinsPending(-cost);
		instance.gameController.OnVehiclePurchased(id);

		return true;
	}

	/// <summary>
	/// Snapshots the currency the powerup costs (coins for Remove, Skip and Time, hints for Hint),
	/// spends it through BuyItem, and then animates down. Example: with 1000 coins and a cost of
	/// 100, pending becomes 900 - 1000 = -100 and the label counts 1000 to 900.
	/// </summary>
	public static void UsePowerup(PowerupType type)
	{
		if (CanUsePowerup(type))
		{
			if (type == PowerupType.Remove || type == PowerupType.Skip || type == PowerupType.Time)
			{
				_coinsBeforePurchase = GetItemAmount(PurchaseType.Coins);
			}

			if (type == PowerupType.Hint)
			{
				_hintsBeforePurchase = GetItemAmount(PurchaseType.Hints);
			}

			StoreInventory.BuyItem(GetPowerupID(type));

			UpdateLabelsAnimated(0.01f, true);
		}
	}

	/// <summary>
	/// Polls at the end of each frame until Soomla is ready, then routes the grant through the
	/// matching Give method. NoADs, the lives types and None are ignored.
	/// </summary>
	protected IEnumerator GiveItemsOnInit(PurchaseType type, int amount, bool update = true)
	{
		while (!isSoomlaReady)
		{
			yield return new WaitForEndOfFrame();
		}

		Debug.Log("Ready to give reward " + type + " " + amount);

		switch (type)
		{
			case PurchaseType.Coins:
				GiveCoins(amount, update);
				break;

			case PurchaseType.Hints:
				GiveHints(amount, update);
				break;

			case PurchaseType.Donuts:
				GiveDonuts(amount, update);
				break;

			case PurchaseType.NoADs:
				break;

			case PurchaseType.LifeRefill:
				break;

			case PurchaseType.LivesExtend:
				break;

			case PurchaseType.LivesUnlimited:
				break;

			case PurchaseType.None:
				break;

			default:
				throw new ArgumentOutOfRangeException("type");
		}
	}
}
