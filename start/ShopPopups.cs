/*
 * Builds the prefab for each popup that All yields, one PopupData per popup, each through
 * Popups.Prefab with a callback that receives the popup component and its root transform. Shop
 * rows are described once as Row values, and Shop spreads them into CoinsShopPopup's parallel
 * arrays, so index i of every array describes the same row. List rows come from ListItemPrefab,
 * which lets each kind of row build the parts it shows and then fills every ListItem field still
 * null with an inactive placeholder. Buttons and toggles are bound to their popup's or item's
 * handlers as they are created.
 */
using PopupType = Popup.PopupType;
using System.Collections.Generic;
using System.Linq;
using Soomla.Store;
using Soomla.Store.Example;
using UnityEngine;
using UnityEngine.UI;
using View = CoinsShopPopup.ItemViewType;

/// <summary>
/// The shop, settings, messages and other map popups' prefabs, as the inspector built them: the
/// shops' rows (CoinsShopPopup's parallel arrays), the list and grid item prefabs with their
/// buttons and toggles bound to the items' handlers, and each popup's buttons.
/// </summary>
public static class ShopPopups
{
	/// <summary>One row of a CoinsShopPopup: its parameter ("type_amount", or a social action
	/// with amount 0), how it shows, its texts' string ids with their English, and a fixed cost.</summary>
	class Row
	{
		/// <summary>
		/// Only descId and desc are set for every row. For Pack rows, actionId, action and cost are
		/// empty strings rather than null, so the arrays built from them hold no nulls. parameter
		/// also names the row's sprite, as "shop_" plus the parameter.
		/// </summary>
		public string parameter, descId, desc, actionId, action, cost;
		public View view;
	}

	/// <summary>
	/// A plain pack shown as View.BaseItem, with no action text and no cost.
	/// </summary>
	static Row Pack(string parameter, string descId, string desc)
	{
		return new Row { parameter = parameter, view = View.BaseItem, descId = descId, desc = desc, actionId = "", action = "", cost = "" };
	}

	/// <summary>
	/// An item shown as View.Description, with an action text under its title and an empty cost.
	/// </summary>
	static Row Item(string parameter, string descId, string desc, string actionId, string action)
	{
		return new Row { parameter = parameter, view = View.Description, descId = descId, desc = desc, actionId = actionId, action = action, cost = "" };
	}

	/// <summary>
	/// A social action shown as View.StaticPrice, with the fixed cost "FREE" instead of a store
	/// price.
	/// </summary>
	static Row Free(string parameter, string descId, string desc, string actionId, string action)
	{
		return new Row { parameter = parameter, view = View.StaticPrice, descId = descId, desc = desc, actionId = actionId, action = action, cost = "FREE" };
	}

	/// <summary>
	/// Seven rows: six coin packs and then the remove-ads item, whose "ads_1" parameter gives it
	/// the sprite "shop_ads_1".
	/// </summary>
	static readonly Row[] CoinPacks =
	{
		Pack("coins_300", "coins_300", "300 Coins"),
		Pack("coins_750", "coins_750", "750 Coins"),
		Pack("coins_2000", "coins_2000", "2,000 Coins"),
		Pack("coins_4500", "coins_4500", "4,500 Coins"),
		Pack("coins_10000", "coins_10000", "10,000 Coins"),
		Pack("coins_50000", "coins_50000", "50,000 Coins"),
		Item("ads_1", "remove_ads", "Remove ads", "remove_ads_desc", "The full game, without ads"),
	};

	/// <summary>
	/// Every parameter here ends in "_0", and each row is built by Free. In both coin shops these
	/// rows are concatenated after CoinPacks, so they come below the packs.
	/// </summary>
	static readonly Row[] CoinSocial =
	{
		Free("likefb_0", "like_facebook_page", "Like our Facebook page", "plus_60_coins", "+60 coins"),
		Free("sharefb_0", "share_facebook", "Share the game on Facebook", "plus_60_coins", "+60 coins"),
		Free("invite_0", "invite_friends", "Invite your friends", "invite_friends_reward", "+60 coins for each friend who joins"),
		Free("followtw_0", "follow_twitter", "Follow us on Twitter", "plus_60_coins", "+60 coins"),
		Free("sharetw_0", "tweet_game", "Tweet about the game", "plus_60_coins", "+60 coins"),
		Free("likeas_0", "like_studio_page", "Like our studio's page", "plus_60_coins", "+60 coins"),
		Free("followas_0", "follow_studio_twitter", "Follow our studio on Twitter", "plus_60_coins", "+60 coins"),
	};

	/// <summary>
	/// Six donut packs, all plain BaseItem rows.
	/// </summary>
	static readonly Row[] DonutPacks =
	{
		Pack("donuts_12", "donuts_12", "12 Donuts"),
		Pack("donuts_60", "donuts_60", "60 Donuts"),
		Pack("donuts_135", "donuts_135", "135 Donuts"),
		Pack("donuts_300", "donuts_300", "300 Donuts"),
		Pack("donuts_900", "donuts_900", "900 Donuts"),
		Pack("donuts_2500", "donuts_2500", "2,500 Donuts"),
	};

	/// <summary>
	/// Two free actions, placed after DonutPacks in both donut shops.
	/// </summary>
	static readonly Row[] DonutSocial =
	{
		Free("sminsta_0", "follow_game_photos", "Follow the game's photo page", "plus_2_donuts", "+2 donuts"),
		Free("asinsta_0", "follow_studio_photos", "Follow our studio's photo page", "plus_2_donuts", "+2 donuts"),
	};

	/// <summary>
	/// The hint shop has packs only, with no social rows.
	/// </summary>
	static readonly Row[] HintPacks =
	{
		Pack("hints_3", "hints_3", "3 Hints"),
		Pack("hints_9", "hints_9", "9 Hints"),
		Pack("hints_27", "hints_27", "27 Hints"),
	};

	/// <summary>The lives items of the store: refill, the extension to five and the unlimited hour.</summary>
	static readonly Row[] LivesRows =
	{
		Item("livesFull_1", "refill_lives", "Refill lives", "refill_lives_desc", "Fill up all your lives now"),
		Item("livesExt_1", "extend_lives", "5 lives", "extend_lives_desc", "Hold up to 5 lives"),
		Item("livesUnlim_1", "unlimited_lives", "Unlimited lives", "unlimited_lives_desc", "Play for an hour without losing lives"),
	};

	/// <summary>The daily bonus coins, day 1 to day 7.</summary>
	static readonly int[] DailyRewards = { 25, 50, 75, 100, 150, 200, 300 };

	/// <summary>The vehicle shop's categories from top to bottom, by their names' string ids.</summary>
	static readonly string[] CategoryOrder = { "category_bikes", "category_cars", "category_air", "category_snow" };

	/// <summary>
	/// An iterator: each builder method is called only when the enumeration reaches it, and again
	/// on every new enumeration. The order is fixed: the six stores first, then the other popups.
	/// </summary>
	public static IEnumerable<PopupData> All()
	{
		// The FB variant below uses the same rows and differs only in its PopupType and prefab
		// name.
		yield return Shop(PopupType.CoinShop, "CoinShopPopup", "Coins", "coins_shop", CoinPacks.Concat(CoinSocial));
		yield return Shop(PopupType.CoinShopFB, "CoinShopPopupFB", "Coins", "coins_shop", CoinPacks.Concat(CoinSocial));
		// Like the coin shops, the donut shop has a plain variant and an FB variant built from
		// identical rows.
		yield return Shop(PopupType.DonutsShop, "DonutsShopPopup", "Donuts", "donuts_shop", DonutPacks.Concat(DonutSocial));
		yield return Shop(PopupType.DonutsShopFB, "DonutsShopPopupFB", "Donuts", "donuts_shop", DonutPacks.Concat(DonutSocial));
		// LivesShop is the store of lives items, not the LiveShop popup that Lives builds.
		yield return Shop(PopupType.LivesShop, "LivesShopPopup", "Lives", "lives_shop", LivesRows);
		yield return Shop(PopupType.HintShop, "HintShopPopup", "Hints", "hints_shop", HintPacks);
		yield return Lives();
		yield return VehicleShop();
		yield return VehicleUnlock();
		yield return VehicleDetail();
		yield return EndOfDemo();
		yield return Congratulations();
		yield return Settings();
		yield return RateUs();
		// Built twice, like the shops, once for each PopupType, under different prefab names.
		yield return Daily(PopupType.DailyBonus, "DailyPopup");
		yield return Daily(PopupType.DailyBonusFB, "DailyPopupFB");
		yield return Languages();
		yield return Everyplay();
		yield return Messages();
	}

	/// <summary>
	/// A label named "Title" under root, with its English text and its string id.
	/// </summary>
	static Text Title(Transform root, string text, string stringId) { return Ui.Label(root, "Title", text, stringId); }

	/// <summary>A vertical list in a scroll view, as ListPopup.list.</summary>
	static VerticalLayoutGroup List(Transform root, string name)
	{
		// Returns the VerticalLayoutGroup on the ScrollRect's content, not the ScrollRect, because
		// that group is what the popups keep as list.
		return Ui.Add<ScrollRect>(root, name).content.gameObject.AddComponent<VerticalLayoutGroup>();
	}

	/// <summary>
	/// Returns the component it is given, so a placeholder can be deactivated and assigned in one
	/// expression.
	/// </summary>
	static T Hidden<T>(T component) where T : Component
	{
		component.gameObject.SetActive(false);
		return component;
	}

	/// <summary>A list row: a background Image, a ListItem and its icon and texts; the parts a
	/// kind of row doesn't use are there, inactive.</summary>
	static GameObject ListItemPrefab(string name, float height, System.Action<ListItem> build)
	{
		// Each row is 900 wide, with a height set per kind. build runs first, and each ?? keeps
		// what it set. For example, LanguageItem sets toggle, flag and titleTop, so image, title,
		// titleBottom, caption, button and LeftSeparator get inactive placeholders.
		return Ui.Prefab(name, go =>
		{
			((RectTransform)go.transform).sizeDelta = new Vector2(900, height);
			go.AddComponent<Image>();
			var item = go.AddComponent<ListItem>();
			build(item);
			var t = go.transform;
			item.image = item.image ?? Hidden(Ui.Add<Image>(t, "Icon"));
			item.title = item.title ?? Hidden(Ui.Label(t, "Title", ""));
			item.titleTop = item.titleTop ?? Hidden(Ui.Label(t, "TitleTop", ""));
			item.titleBottom = item.titleBottom ?? Hidden(Ui.Label(t, "TitleBottom", ""));
			item.caption = item.caption ?? Hidden(Ui.Label(t, "Caption", ""));
			item.button = item.button ?? Hidden(Ui.Add<Button>(t, "Button"));
			item.toggle = item.toggle ?? Hidden(Ui.Add<Toggle>(t, "Toggle"));
			item.flag = item.flag ?? Hidden(Ui.Add<Image>(t, "Flag"));
			// LeftSeparator holds a GameObject rather than an Image, hence the .gameObject after
			// Hidden.
			item.LeftSeparator = item.LeftSeparator ?? Hidden(Ui.Add<Image>(t, "LeftSeparator")).gameObject;
		});
	}

	/// <summary>A shop row: icon, title (or top and bottom titles) and the buy button with the price.</summary>
	static GameObject ShopItemPrefab()
	{
		// Sets every ListItem part except toggle, flag and LeftSeparator, which ListItemPrefab
		// then adds as hidden placeholders.
		return ListItemPrefab("ShopItem", 140, item =>
		{
			var t = item.transform;
			item.image = Ui.Add<Image>(t, "Icon");
			item.title = Ui.Label(t, "Title", "");
			item.titleTop = Ui.Label(t, "TitleTop", "");
			item.titleBottom = Ui.Label(t, "TitleBottom", "");
			// The price label is a child of the buy button, so it moves and hides with the button.
			item.button = Ui.Button(t, "BuyButton", null, item.OnButtonPressed);
			// caption is this Price label, so on a shop row a caption text shows as the price.
			item.caption = Ui.Label(item.button.transform, "Price", "");
		});
	}

	/// <summary>A coin, donut or lives shop: CoinsShopPopup with its rows in the parallel arrays.</summary>
	static PopupData Shop(PopupType type, string name, string title, string titleId, IEnumerable<Row> rows)
	{
		// The rows are materialised once, so each Select below reads the same sequence in the same
		// order, even when rows is a Concat. That keeps the parallel arrays aligned.
		var r = rows.ToArray();
		return Popups.Prefab<CoinsShopPopup>(name, type, null, (p, root) =>
		{
			Title(root, title, titleId);
			p.list = List(root, "Items");
			p.listItemPrefab = ShopItemPrefab();
			// For example, the row "likefb_0" gets the sprite "shop_likefb_0".
			p.images = r.Select(x => Ui.Sprite("shop_" + x.parameter)).ToArray();
			p.parameters = r.Select(x => x.parameter).ToArray();
			p.ViewType = r.Select(x => x.view).ToArray();
			p.descriptions = r.Select(x => x.desc).ToArray();
			p.descriptionStringIds = r.Select(x => x.descId).ToArray();
			p.actions = r.Select(x => x.action).ToArray();
			p.actionStringIds = r.Select(x => x.actionId).ToArray();
			p.costs = r.Select(x => x.cost).ToArray();
			Popups.Close(p);
		});
	}

	/// <summary>
	/// Makes a parent object named name under root, and under it count toggles named Heart1 to
	/// HeartN. They are not interactable, so they only display state. For a count of 3, the result
	/// is Heart1, Heart2 and Heart3.
	/// </summary>
	static Toggle[] Hearts(Transform root, string name, int count)
	{
		var row = Ui.Go(name, root).transform;
		return Enumerable.Range(1, count).Select(i => Ui.Add<Toggle>(row, "Heart" + i, h => h.interactable = false)).ToArray();
	}

	/// <summary>The lives popup (LiveShop): the hearts, the time to the next life, the refill (confirm),
	/// asking friends, and a rewarded video for one life.</summary>
	static PopupData Lives()
	{
		return Popups.Prefab<LivesPopup>("LivesPopup", PopupType.LiveShop, null, (p, root) =>
		{
			p.titleLabel = Popups.Localized(root, "Title", "Get more lives");
			// Two rows of hearts exist side by side: three hearts and five hearts.
			p.hearts = Hearts(root, "Hearts", 3);
			p.fiveHearts = Hearts(root, "FiveHearts", 5);
			// The single and double panels each get their own full, until-full and remaining-time
			// labels, so the popup can fill whichever panel it shows.
			var single = Ui.Go("SinglePanel", root).transform;
			p.singleButtonPanel = (RectTransform)single;
			p.singleFullText = Ui.Label(single, "FullText", "Full", "lives_full");
			p.singleUntilFullText = Ui.Label(single, "UntilFullText", "Next life in", "lives_next_in");
			p.singleRemainingTime = Ui.Label(single, "RemainingTime", "");
			var dbl = Ui.Go("DoublePanel", root).transform;
			p.doubleButtonPanel = (RectTransform)dbl;
			p.doubleFullText = Ui.Label(dbl, "FullText", "Full", "lives_full");
			p.doubleUntilFullText = Ui.Label(dbl, "UntilFullText", "Next life in", "lives_next_in");
			p.doubleRemainingTime = Ui.Label(dbl, "RemainingTime", "");
			// Only the double panel has the ask-friends button.
			Ui.Button(dbl, "AskFriendsButton", "Ask friends", p.OnRequestButtonPressed, "ask_friends");
			// The lives store (refill, five lives, unlimited): no code opens it, an inspector button does.
			Ui.Button(root, "LivesShopButton", "Lives", () => Object.FindObjectOfType<PopupManager>().PopupDisplay((int)PopupType.LivesShop), "lives_shop");
			// The refill and continue texts are both children of this one button, so the button's
			// action and wording come from the same control.
			var confirm = Ui.Button(root, "ConfirmButton", null, p.OnConfirmButtonPressed);
			p.rechargeText = Ui.Label(confirm.transform, "RechargeText", "Refill lives", "refill_lives");
			p.continueText = Ui.Label(confirm.transform, "ContinueText", "Continue", "continue");
			p.RewardButton = Ui.Button(root, "RewardButton", null, p.OnRewardButtonPressed);
			p.RewardContainer = (RectTransform)Ui.Go("RewardContainer", p.RewardButton.transform).transform;
			var rewardLabel = Ui.Label(p.RewardContainer, "Label", "Watch a video for a life", "watch_video_life");
			// The timer container sits beside RewardContainer inside the reward button and starts
			// inactive.
			p.RewardTimerContainer = Ui.Go("RewardTimerContainer", p.RewardButton.transform);
			p.RewardTimer = Ui.Label(p.RewardTimerContainer.transform, "RewardTimer", "");
			p.RewardTimerContainer.SetActive(false);
			// The reward button's Image and its label are grouped here so they can be handled
			// together.
			p.RewardButtonGraphics = new Graphic[] { p.RewardButton.GetComponent<Image>(), rewardLabel };
			Popups.Close(p);
		});
	}

	/// <summary>
	/// A ProgressBar whose Duration is set to 0.5.
	/// </summary>
	static ProgressBar Progress(Transform parent, string name)
	{
		return Ui.Add<ProgressBar>(parent, name, b => b.Duration = 0.5f);
	}

	/// <summary>A vehicle of the shop: tapping it opens its detail; the toggle marks the one in use.</summary>
	static GameObject VehicleItemPrefab()
	{
		// A Button on the item calls OnItemPressed, while the purchase button has its own handler,
		// OnPurchasePressed. The "Selected" toggle is kept as background, and its Image as
		// backgroundImage.
		return Ui.Prefab("VehicleItem", go =>
		{
			var t = go.transform;
			go.AddComponent<Image>();
			var item = go.AddComponent<VehicleItem>();
			Ui.Add<Button>(go, b => b.onClick.AddListener(item.OnItemPressed));
			item.background = Ui.Add<Toggle>(t, "Selected");
			item.backgroundImage = item.background.GetComponent<Image>();
			item.vehicleImage = Ui.Add<Image>(t, "VehicleImage");
			item.foregroundImage = Ui.Add<Image>(t, "Foreground");
			// Both shadows and the recovery progress start hidden.
			item.SpaceshipShadow = Hidden(Ui.Add<Image>(t, "SpaceshipShadow"));
			item.BalloonShadow = Hidden(Ui.Add<Image>(t, "BalloonShadow"));
			item.newLabel = Ui.Add<Image>(t, "NewLabel", i => i.sprite = Ui.Sprite("vehicle_new"));
			item.lockIcon = Ui.Add<Image>(t, "LockIcon", i => i.sprite = Ui.Sprite("vehicle_lock"));
			item.nameLabel = Ui.Label(t, "Name", "");
			item.costIcon = Ui.Add<Image>(t, "CoinIcon");
			item.costCaption = Ui.Label(t, "Cost", "");
			item.purchaseButton = Ui.Button(t, "PurchaseButton", null, item.OnPurchasePressed);
			item.purchaseCoinsCost = Ui.Label(item.purchaseButton.transform, "CoinsCost", "");
			item.purchaseInappCost = Ui.Label(item.purchaseButton.transform, "StorePrice", "");
			item.Progress = Hidden(Progress(t, "RecoveryProgress"));
		});
	}

	/// <summary>
	/// A category row: its localized name and a scroller that moves only horizontally over a grid
	/// of 260x300 cells, 20 apart. The scroller's parent is set to the category's own
	/// RectTransform.
	/// </summary>
	static GameObject VehicleCategoryPrefab()
	{
		return Ui.Prefab("VehicleCategory", go =>
		{
			var t = (RectTransform)go.transform;
			var c = go.AddComponent<VehicleCategory>();
			c.root = t;
			c.nameLabel = Popups.Localized(t, "CategoryName", "");
			c.scroller = Ui.Add<ScrollRectEx>(t, "Vehicles", s => { s.parent = t; s.horizontal = true; s.vertical = false; });
			c.list = c.scroller.content.gameObject.AddComponent<GridLayoutGroup>();
			c.list.cellSize = new Vector2(260, 300);
			c.list.spacing = new Vector2(20, 0);
			c.itemPrefab = VehicleItemPrefab();
			// Starts empty, with no VehicleItem in it.
			c.items = new List<VehicleItem>();
		});
	}

	static PopupData VehicleShop()
	{
		// A one-column grid of 1000x380 category cells, 20 apart, so the categories stack from top
		// to bottom.
		return Popups.Prefab<VehicleShopScreen>("VehicleShopScreen", PopupType.VehicleShop, null, (p, root) =>
		{
			Title(root, "Vehicles", "vehicles");
			p.scroller = Ui.Add<ScrollRect>(root, "Categories", s => s.horizontal = false);
			p.list = p.scroller.content.gameObject.AddComponent<GridLayoutGroup>();
			p.list.cellSize = new Vector2(1000, 380);
			p.list.spacing = new Vector2(0, 20);
			p.list.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			p.list.constraintCount = 1;
			// allowSwitchOff lets every vehicle toggle in the group be off at once.
			p.group = Ui.Add<ToggleGroup>(root, "VehicleToggles", g => g.allowSwitchOff = true);
			p.categories = new List<VehicleCategory>();
			p.categoryPrefab = VehicleCategoryPrefab();
			// The static array itself is assigned, not a copy.
			p.categoryOrder = CategoryOrder;
			Popups.Close(p);
		});
	}

	/// <summary>The share card of a vehicle, rendered by SnapshotBooth: a 1200x630 background, the
	/// vehicle and its name.</summary>
	static GameObject VehicleSnapshotPrefab()
	{
		// The card is a blank 1200x630 texture shown as one sprite with its pivot at the centre,
		// and it has no image data of its own.
		return Ui.Prefab("VehicleSnapshot", go =>
		{
			var card = new Texture2D(1200, 630) { name = "vehicle_share_card" };
			var background = Ui.Add<SpriteRenderer>(go.transform, "Background", s => s.sprite = Sprite.Create(card, new Rect(0, 0, 1200, 630), new Vector2(0.5f, 0.5f)));
			var icon = Ui.Add<SpriteRenderer>(go.transform, "Icon");
			var text = Ui.Add<TextMesh>(go.transform, "Title");
			var snapshot = go.AddComponent<VehicleSnapshot>();
			// VehicleSnapshot's fields are non-public, so they are set by name through Set.
			Set(snapshot, "_backgroundSprite", background);
			Set(snapshot, "_iconSprite", icon);
			Set(snapshot, "_text", text);
		});
	}

	/// <summary>
	/// Finds a non-public instance field by name. If no field matches, GetField returns null and
	/// the SetValue call throws.
	/// </summary>
	static void Set(Component c, string field, object value)
	{
		c.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(c, value);
	}

	/// <summary>A vehicle added, locked or unlocked (VehiclePopup): the big layout, or the small one
	/// with the share button.</summary>
	static PopupData VehicleUnlock()
	{
		// The popup has two layouts, big and small, and only the small one has the share button.
		// The small description is made with Popups.Localized, while the big one is a plain Label.
		return Popups.Prefab<VehiclePopup>("VehiclePopup", PopupType.VehicleUnlock, null, (p, root) =>
		{
			p.titleLabel = Popups.Localized(root, "Title", "New vehicle");
			var big = Ui.Go("BigLayout", root).transform;
			p.bigRoot = (RectTransform)big;
			p.bigImage = Ui.Add<Image>(big, "VehicleImage");
			p.bigCaption = Ui.Label(big, "Caption", "");
			p.bigText = Ui.Label(big, "Description", "");
			var small = Ui.Go("SmallLayout", root).transform;
			p.smallRoot = (RectTransform)small;
			p.smallImage = Ui.Add<Image>(small, "VehicleImage");
			p.smallCaption = Ui.Label(small, "Caption", "");
			p.smallText = Popups.Localized(small, "Description", "");
			var share = Ui.Button(small, "ShareButton", "Share", p.OnSharePressed, "share");
			p.shareButton = (RectTransform)share.transform;
			// One share icon per platform sits inside the share button.
			p.shareIconIos = Ui.Add<Image>(share.transform, "IconIos");
			p.shareIconAndroid = Ui.Add<Image>(share.transform, "IconAndroid");
			p.shareIconWeb = Ui.Add<Image>(share.transform, "IconWeb");
			p.BalloonShadow = Hidden(Ui.Add<Image>(root, "BalloonShadow"));
			p.SpaceshipShadow = Hidden(Ui.Add<Image>(root, "SpaceshipShadow"));
			p.SnapshotPrefab = VehicleSnapshotPrefab();
			Popups.Close(p);
		});
	}

	/// <summary>A vehicle's detail: its picture, damage and recovery, and one button that buys it
	/// (coins, or the store when locked) or uses it when bought.</summary>
	static PopupData VehicleDetail()
	{
		// The two captions, lives damage and recovery speed, are static labels. Only the values
		// beside them are kept on the popup.
		return Popups.Prefab<VehicleDetailPopup>("VehicleDetailPopup", PopupType.VehicleDetailPopup, null, (p, root) =>
		{
			p.VehicleName = Ui.Label(root, "VehicleName", "");
			p.VehiclePicture = Ui.Add<Image>(root, "VehiclePicture");
			p.SpaceshipShadow = Hidden(Ui.Add<Image>(root, "SpaceshipShadow"));
			p.BalloonShadow = Hidden(Ui.Add<Image>(root, "BalloonShadow"));
			p.LockIcon = Ui.Add<Image>(root, "LockIcon");
			Ui.Label(root, "LivesDamageLabel", "Lives damage", "lives_damage");
			p.VehicleLivesDamage = Ui.Label(root, "LivesDamage", "");
			Ui.Label(root, "RecoverySpeedLabel", "Recovery speed", "recovery_speed");
			p.VehicleRecoverySpeed = Ui.Label(root, "RecoverySpeed", "");
			p.RecoveryProgress = Hidden(Progress(root, "RecoveryProgress"));
			// One button carries three texts: the coin price, the store price and "Use".
			var buy = Ui.Button(root, "PurchaseButton", null, p.OnConfirmButtonPressed);
			p.PurchaseButton = buy.gameObject;
			p.PurchaseCoinsText = Ui.Label(buy.transform, "CoinsPrice", "");
			p.PurchaseIAPText = Ui.Label(buy.transform, "StorePrice", "");
			p.PurchaseUseText = Ui.Label(buy.transform, "UseText", "Use", "use");
			Popups.Close(p);
		});
	}

	static PopupData EndOfDemo()
	{
		return Popups.Prefab<EndOfDemoPopup>("EndOfDemoPopup", PopupType.EndOfDemo, null, (p, root) =>
		{
			Title(root, "End of the demo", "end_of_demo");
			Ui.Label(root, "Caption", "Buy the full game to play on, without ads", "end_of_demo_caption");
			Ui.Button(root, "BuyButton", "Buy the full game", p.OnBuyPressed, "buy_full_game");
			Popups.Close(p);
		});
	}

	/// <summary>
	/// The share texture is 1200x630, the same size as the vehicle share card, and is blank.
	/// </summary>
	static PopupData Congratulations()
	{
		return Popups.Prefab<CongratulationsPopup>("CongratulationsPopup", PopupType.Congratulations, null, (p, root) =>
		{
			Title(root, "Congratulations!", "congratulations");
			Ui.Label(root, "Caption", "You completed all the levels!", "congratulations_caption");
			var share = Ui.Button(root, "ShareButton", "Share", p.OnConfirmButtonPressed, "share");
			p.iosImage = Ui.Add<Image>(share.transform, "IconIos");
			p.androidImage = Ui.Add<Image>(share.transform, "IconAndroid");
			p.webImage = Ui.Add<Image>(share.transform, "IconWeb");
			p.shareImage = new Texture2D(1200, 630) { name = "congratulations_share" };
			Popups.Close(p);
		});
	}

	/// <summary>
	/// A toggle that starts on, with its label as a child.
	/// </summary>
	static Toggle Switch(Transform root, string name, string caption, string stringId)
	{
		var toggle = Ui.Add<Toggle>(root, name, t => t.isOn = true);
		Ui.Label(toggle.transform, "Label", caption, stringId);
		return toggle;
	}

	static PopupData Settings()
	{
		return Popups.Prefab<SettingsPopup>("SettingsPopup", PopupType.Settings, null, (p, root) =>
		{
			Title(root, "Settings", "settings");
			p.music = Switch(root, "MusicToggle", "Music", "music");
			// The music and effects handlers ignore the new value. The notifications handler gets
			// it as a bool.
			p.music.onValueChanged.AddListener(_ => p.OnMusicToggled());
			p.effects = Switch(root, "EffectsToggle", "Sound effects", "sound_effects");
			p.effects.onValueChanged.AddListener(_ => p.OnEffectsoggled());
			p.notifications = Switch(root, "NotificationsToggle", "Notifications", "notifications");
			p.notifications.onValueChanged.AddListener(p.OnPushToggled);
			Ui.Button(root, "LanguageButton", "Language", p.OnLanguagePressed, "language");
			Ui.Button(root, "RestoreButton", "Restore purchases", p.OnRestorePressed, "restore_purchases");
			Ui.Button(root, "FeedbackButton", "Send feedback", p.OnFeedbackPressed, "send_feedback");
			Popups.Close(p);
		});
	}

	static PopupData RateUs()
	{
		return Popups.Prefab<RateUsPopup>("RateUsPopup", PopupType.RateUs, null, (p, root) =>
		{
			Title(root, "Rate us", "rate_us");
			Ui.Label(root, "Caption", "Enjoying the game? Give it five stars!", "rate_us_caption");
			Ui.Button(root, "RateButton", "Rate", p.OnRatePressed, "rate");
			Popups.Close(p);
		});
	}

	/// <summary>The daily bonus: seven days with their coins; today's is given as pending coins.</summary>
	static PopupData Daily(PopupType type, string name)
	{
		// This builder makes no Popups.Close call. The collect button is bound to
		// OnCloseButtonPressed instead.
		return Popups.Prefab<DailyPopup>(name, type, null, (p, root) =>
		{
			Title(root, "Daily bonus", "daily_bonus");
			var days = Ui.Go("Days", root).transform;
			// Enumerable.Range(1, 7) yields the items Day1 to Day7, each with a reward label and a
			// day-number label.
			p.items = Enumerable.Range(1, 7).Select(i => Ui.Add<DailyItem>(days, "Day" + i, d =>
			{
				d.title = Ui.Label(d.transform, "Reward", "");
				d.caption = Ui.Label(d.transform, "DayNumber", "");
			})).ToArray();
			p.rewardCaption = Ui.Label(root, "RewardCaption", "");
			// The shared static array is assigned, with index i giving day i+1's coins. For
			// example, Day3 gets rewards[2], which is 75.
			p.rewards = DailyRewards;
			Ui.Button(root, "CollectButton", "Collect", p.OnCloseButtonPressed, "collect");
		});
	}

	/// <summary>The language list: a toggle per language with its name and flag.</summary>
	static PopupData Languages()
	{
		// A vertical-only ScrollRect whose content gets the VerticalLayoutGroup, plus a
		// ToggleGroup for the language toggles.
		return Popups.Prefab<LanguagesListPopup>("LanguagesListPopup", PopupType.LocalizationListPopup, null, (p, root) =>
		{
			Title(root, "Language", "language");
			p.ListComponent = Ui.Add<ScrollRect>(root, "Languages", s => s.horizontal = false);
			p.list = p.ListComponent.content.gameObject.AddComponent<VerticalLayoutGroup>();
			p.ToggleGroupComponent = Ui.Add<ToggleGroup>(root, "LanguageToggles");
			p.AlterateItems = true;
			// Unlike the other builders, this one keeps what Popups.Close returns.
			p.CloseButton = Popups.Close(p);
			// Each language row is 120 high. Pressing its toggle calls the item's OnTogglePressed,
			// and the bool the toggle passes is ignored.
			p.listItemPrefab = ListItemPrefab("LanguageItem", 120, item =>
			{
				item.toggle = Ui.Add<Toggle>(item.transform, "LanguageToggle");
				item.toggle.onValueChanged.AddListener(_ => item.OnTogglePressed());
				item.flag = Ui.Add<Image>(item.transform, "Flag");
				item.titleTop = Ui.Label(item.transform, "LanguageName", "");
			});
		});
	}

	static PopupData Everyplay()
	{
		return Popups.Prefab<EveryplayPopup>("EveryplayPopup", PopupType.EveryplayPopup, null, (p, root) =>
		{
			Title(root, "Your missile strike", "everyplay_title");
			p.PreviewImage = Ui.Add<Image>(root, "PreviewImage");
			Ui.Button(root, "PlayButton", "Play", p.OnPlayPressed, "play_video");
			var share = Ui.Button(root, "ShareButton", "Share", p.OnSharePressed, "share");
			p.ShareButton = share.gameObject;
			p.shareIconIos = Ui.Add<Image>(share.transform, "IconIos");
			p.shareIconAndroid = Ui.Add<Image>(share.transform, "IconAndroid");
			p.shareIconWeb = Ui.Add<Image>(share.transform, "IconWeb");
			Popups.Close(p);
		});
	}

	/// <summary>The Facebook messages: a row per message with a toggle (checked rows are accepted),
	/// the accept button, or the connect button before friends are loaded.</summary>
	static PopupData Messages()
	{
		// Popups.Close is called before listItemPrefab is set here. The accept button holds both
		// an "Accept" and an "Accept all" text.
		return Popups.Prefab<MessagesPopup>("MessagesPopup", PopupType.Messages, null, (p, root) =>
		{
			Title(root, "Messages", "messages");
			p.list = List(root, "Messages");
			p.noMessages = Ui.Label(root, "NoMessages", "No new messages", "no_messages");
			var accept = Ui.Button(root, "AcceptButton", null, p.OnConfirmButtonPressed);
			p.button = accept.gameObject;
			p.acceptText = Ui.Label(accept.transform, "AcceptText", "Accept", "accept");
			p.acceptAllText = Ui.Label(accept.transform, "AcceptAllText", "Accept all", "accept_all");
			var connect = Ui.Button(root, "ConnectButton", null, p.OnConnectButtonPresed);
			p.buttonFB = connect.gameObject;
			p.connect = Ui.Label(connect.transform, "Label", "Connect with Facebook", "connect_facebook");
			p.balloons = Ui.Add<Image>(root, "Balloons");
			p.balloonsTop = (RectTransform)Ui.Go("BalloonsTop", root).transform;
			p.balloonsBot = (RectTransform)Ui.Go("BalloonsBottom", root).transform;
			p.AlterateItems = true;
			// An empty array, with no avatar sprites.
			p.avatars = new Sprite[0];
			Popups.Close(p);
			p.listItemPrefab = ListItemPrefab("MessageItem", 140, item =>
			{
				item.image = Ui.Add<Image>(item.transform, "Avatar");
				item.title = Ui.Label(item.transform, "Title", "");
				item.caption = Ui.Label(item.transform, "Caption", "");
				// Each message row's toggle starts on.
				item.toggle = Ui.Add<Toggle>(item.transform, "AcceptToggle", t => t.isOn = true);
				item.toggle.onValueChanged.AddListener(_ => item.OnTogglePressed());
			});
		});
	}
}
