/*
 * Builds the challenge, missile, profile, achievement and ranking popup prefabs in code and yields
 * them one by one from All, each as the PopupData that Popups.Prefab returns. Each builder
 * receives the new popup component and its root, adds child objects through the Ui helpers, and
 * assigns them to the popup's fields. Small helpers (Row, Stat, Tab, List, Bar, ListRow and the
 * item prefabs) keep the shapes that repeat across popups the same. Recovery's optional second
 * callback runs after the fields are filled and removes the reward parts from the FB variant.
 */
using PopupType = Popup.PopupType;
using System.Collections.Generic;
using Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The challenge, profile, achievement and ranking popups' prefabs. They are saved active, as the
/// inspector saved popup prefabs: MissileOpponent, TopRanksScreen and ProfilePopup look up their
/// lists or start coroutines before base.Show activates them.
/// </summary>
public static class ChallengePopups
{
	/// <summary>
	/// As an iterator, this builds each prefab only when the caller reaches it, and a second
	/// enumeration builds them all again. Recovery appears twice, once per popup type, and both use
	/// the prefab name ChallengeVehicleRecoveryPopup.
	/// </summary>
	public static IEnumerable<PopupData> All()
	{
		yield return MissileShop();
		yield return MissileDetail();
		yield return MissileOpponent();
		yield return ChallengeNew();
		yield return ChallengeResult();
		yield return Recovery(PopupType.ChallengeVehicleRecovery, true);
		yield return Recovery(PopupType.ChallengeVehicleRecoveryFB, false);
		yield return Profile();
		yield return Achievements();
		yield return AchievementPopup();
		yield return WeeklyRank();
		yield return TopRanks();
	}

	/// <summary>
	/// Fixes the popup type as T, so the build and afterFill lambdas can use T's fields directly.
	/// afterFill is optional, and only Recovery passes one.
	/// </summary>
	static PopupData Prefab<T>(string name, PopupType type, System.Action<T, Transform> build, System.Action<T> afterFill = null) where T : Popup
	{
		return Popups.Prefab(name, type, null, build, afterFill);
	}

	/// <summary>
	/// A label named "Title" on the root. ChallengeResult does not use it; it makes its own Title
	/// as a LocalizedText.
	/// </summary>
	static Text Title(Transform root, string text, string stringId) { return Ui.Label(root, "Title", text, stringId); }

	/// <summary>A row with its caption; its values are added after.</summary>
	static Transform Stat(Transform parent, string name, string caption, string stringId)
	{
		// The row is a plain object named by the caller. The caption is added first, so values
		// added later come after it among the row's children.
		var row = Ui.Go(name, parent).transform;
		Ui.Label(row, "Caption", caption, stringId);
		return row;
	}

	/// <summary>A caption and its value; returns the value's label.</summary>
	static Text Row(Transform parent, string name, string caption, string stringId, string value = "")
	{
		// Example: Row(root, "Price", "Price", "price") makes Price/Caption (text "Price", string
		// id "price") and an empty Price/Value, and returns the Value label that the popup fills
		// with the figure.
		return Ui.Label(Stat(parent, name, caption, stringId), "Value", value);
	}

	/// <summary>
	/// Deactivates the component's whole GameObject, not just the component, and returns the same
	/// component so that a field can be assigned and hidden in one expression.
	/// </summary>
	static T Hidden<T>(T c) where T : Component { c.gameObject.SetActive(false); return c; }

	/// <summary>A tab of a ToggleGroup, its switch bound to the layout it shows.</summary>
	static Toggle Tab(ToggleGroup group, string name, string caption, string stringId, bool on, UnityEngine.Events.UnityAction<bool> onSwitch)
	{
		// onSwitch is attached only after Ui.Add has set isOn and the group. Only the tab passed
		// true starts selected.
		var tab = Ui.Add<Toggle>(group.transform, name, t => { t.isOn = on; t.group = group; });
		Ui.Label(tab.transform, "Label", caption, stringId);
		tab.onValueChanged.AddListener(onSwitch);
		return tab;
	}

	/// <summary>A vertical list: a ScrollRect whose Content has the VerticalLayoutGroup.</summary>
	static ScrollRect List(Transform parent, string name)
	{
		// Horizontal scrolling is switched off; the layout group goes on the scroller's Content,
		// so the rows added there scroll.
		var scroll = Ui.Add<ScrollRect>(parent, name, s => s.horizontal = false);
		// Callers reach the list through content.GetComponent<VerticalLayoutGroup>(), so this
		// component must stay on Content.
		scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
		return scroll;
	}

	static ProgressBar Bar(Transform parent, string name)
	{
		// The bar starts empty: a Filled image at fillAmount 0 and the text "0%", with Duration
		// set to half a second.
		return Ui.Add<ProgressBar>(parent, name, b =>
		{
			b.Duration = 0.5f;
			b.ProgressImage = Ui.Add<Image>(b.transform, "Fill", i => { i.type = Image.Type.Filled; i.fillAmount = 0f; });
			b.ProgressText = Ui.Label(b.transform, "Percent", "0%");
		});
	}

	/// <summary>
	/// Adds three separate icons, one per platform, under the share button. None of them is hidden
	/// here; the popups hold all three.
	/// </summary>
	static void ShareIcons(Transform button, out Image ios, out Image android, out Image web)
	{
		ios = Ui.Add<Image>(button, "ShareIconIos");
		android = Ui.Add<Image>(button, "ShareIconAndroid");
		web = Ui.Add<Image>(button, "ShareIconWeb");
	}

	// ---- missile challenges ----

	static PopupData MissileShop()
	{
		return Prefab<MissileShop>("MissileShop", PopupType.MissileShop, (p, root) =>
		{
			Title(root, "Send a missile", "send_missile");
			// The missiles scroll sideways only. ItemsList is the scroller's own Content, so the
			// items placed there scroll.
			p.Scroller = Ui.Add<ScrollRect>(root, "Missiles", s => s.vertical = false);
			p.ItemsList = p.Scroller.content;
			p.Group = Ui.Add<ToggleGroup>(root, "MissileGroup");
			p.ItemPrefab = Ui.Prefab("MissileItem", go => Ui.Add<MissileItem>(go, item =>
			{
				item.Background = go.AddComponent<Image>();
				item.ItemToggle = Ui.Add<Toggle>(go);
				// The listener ignores the new value, so OnItemPressed runs both when an item is
				// switched on and when it is switched off. The item's Toggle is not put in the
				// MissileGroup here.
				item.ItemToggle.onValueChanged.AddListener(_ => item.OnItemPressed());
				item.Picture = Ui.Add<Image>(go.transform, "Picture");
				item.NameLabel = Ui.Label(go.transform, "NameLabel", "");
				item.CostLabel = Ui.Label(go.transform, "CostLabel", "");
			}));
			Popups.Close(p);
		});
	}

	static PopupData MissileDetail()
	{
		return Prefab<MissileDetailPopup>("MissileDetailPopup", PopupType.MissileDetailPopup, (p, root) =>
		{
			Title(root, "Missile", "missile");
			p.MissilePicture = Ui.Add<Image>(root, "MissilePicture");
			p.MissileName = Ui.Label(root, "MissileName", "");
			p.ChallengeCoinsPrice = Row(root, "Price", "Price", "price");
			p.ChallengeLivesDamage = Row(root, "LivesDamage", "Lives damage", "lives_damage");
			p.ChallengeVehicleDamage = Row(root, "VehicleDamage", "Vehicle damage", "vehicle_damage");
			p.ChallengeCoinsReward = Row(root, "Reward", "Reward", "reward");
			Popups.Confirm(p, "Choose opponents", "choose_opponents");
			Popups.Close(p);
		});
	}

	/// <summary>A row of a ListPopup: the ListItem on an Image (its shading), 100 high as the list
	/// grows by the row's height, with a photo, a name and a line below it; the caption (only
	/// recoloured for the player's own row) and the separator of two-column grids are hidden.</summary>
	static GameObject ListRow(string name, System.Action<ListItem> build)
	{
		return Ui.Prefab(name, go =>
		{
			((RectTransform)go.transform).sizeDelta = new Vector2(600f, 100f);
			go.AddComponent<Image>();
			Ui.Add<ListItem>(go, i =>
			{
				i.image = Ui.Add<Image>(go.transform, "Photo");
				i.titleTop = Ui.Label(go.transform, "Name", "");
				i.titleBottom = Ui.Label(go.transform, "Details", "");
				i.caption = Hidden(Ui.Label(go.transform, "Caption", ""));
				i.LeftSeparator = Ui.Go("LeftSeparator", go.transform);
				i.LeftSeparator.SetActive(false);
				// build runs after the shared parts exist, so it can use i.image and i.transform
				// and add further children after them.
				build(i);
			});
		});
	}

	/// <summary>Friends and bots to pick: tapping the row picks it, tapping the photo opens the
	/// profile; the search reads the hidden SearchName.</summary>
	static GameObject OpponentItem()
	{
		return ListRow("OpponentItem", i =>
		{
			i.toggle = Ui.Add<Toggle>(i.gameObject);
			i.toggle.onValueChanged.AddListener(_ => i.OnTogglePressed());
			i.button = Ui.Add<Button>(i.image.gameObject);
			Ui.Bind(i.button, i.OnImagePressed);
			i.title = Hidden(Ui.Label(i.transform, "SearchName", ""));
			i.flag = Hidden(Ui.Add<Image>(i.transform, "Flag"));
		});
	}

	static PopupData MissileOpponent()
	{
		return Prefab<MissileOpponent>("MissileOpponent", PopupType.MissileOpponent, (p, root) =>
		{
			Title(root, "Choose opponents", "choose_opponents");
			var tabs = Ui.Add<ToggleGroup>(root, "Tabs");
			Tab(tabs, "FriendsTab", "Friends", "friends", true, p.SwitchFriends);
			Tab(tabs, "RandomTab", "Random players", "random_players", false, p.SwitchRandom);

			// The friends tab: the invite to connect for guests, else the friends with a search.
			p.FriendsLayout = Ui.Go("FriendsLayout", root);
			// InviteLayout and GuestLayout refer to the same object, as do FriendsListLayout and
			// LoggedInLayout, so whichever of the two fields the popup switches acts on that one
			// layout.
			p.InviteLayout = p.GuestLayout = Ui.Go("InviteLayout", p.FriendsLayout.transform);
			Ui.Label(p.InviteLayout.transform, "InviteCaption", "Connect with Facebook to challenge your friends", "connect_to_challenge");
			Ui.Button(p.InviteLayout.transform, "FacebookButton", "Connect", p.OnFacebookPressed, "connect");
			p.FriendsListLayout = p.LoggedInLayout = Ui.Go("FriendsListLayout", p.FriendsLayout.transform);
			// The placeholder's Text is reached through InputField.placeholder and set directly to
			// "Search", with no string id.
			p.SearchInput = Ui.Add<InputField>(p.FriendsListLayout.transform, "SearchInput", i => i.placeholder.GetComponent<Text>().text = "Search");
			p.SearchInput.onValueChanged.AddListener(p.OnSearchValueChanged);
			p.SearchClearButton = Hidden(Ui.Button(p.FriendsListLayout.transform, "SearchClearButton", "X", p.OnCleanPressed));
			// Only the friends list is stored in p.list; the randoms list made below is kept in no
			// field here.
			p.list = List(p.FriendsListLayout.transform, "FriendsList").content.GetComponent<VerticalLayoutGroup>();

			p.RandomsLayout = Ui.Go("RandomsLayout", root);
			List(p.RandomsLayout.transform, "RandomsList");
			p.listItemPrefab = OpponentItem();
			p.AlterateItems = true;

			p.ChallengePrice = Row(root, "ChallengePrice", "Cost", "cost", "0");
			var confirm = Popups.Confirm(p, "Send a missile", "send_missile");
			p.ConfirmButton = confirm;
			// The label is the first Text found under the confirm button with
			// GetComponentInChildren; it is grouped with the button's Image.
			p.ButtonGraphics = new Graphic[] { confirm.GetComponent<Image>(), confirm.GetComponentInChildren<Text>() };
			Popups.Close(p);
		});
	}

	static PopupData ChallengeNew()
	{
		return Prefab<ChallengeNewPopup>("ChallengeNewPopup", PopupType.ChallengeNew, (p, root) =>
		{
			Title(root, "Missile attack!", "missile_attack");
			p.ChallengerPicture = Ui.Add<Image>(root, "ChallengerPicture");
			p.ChallengerName = Ui.Label(root, "ChallengerName", "");
			p.Timer = Ui.Label(root, "Timer", "00:00");
			p.Description = Popups.Localized(root, "Description", "");
			var rewards = Ui.Go("Rewards", root).transform;
			Ui.Label(rewards, "Caption", "Rewards", "rewards");
			p.CoinsReward = Row(rewards, "CoinsReward", "Coins", "coins");
			p.HintsReward = Row(rewards, "HintsReward", "Hints", "hints");
			p.DonutsReward = Row(rewards, "DonutsReward", "Donuts", "donuts");
			// The button is made with a null caption. Its Label is the LocalizedText added next
			// and stored as DonutsPriceToAvoid.
			var avoid = Ui.Button(root, "AvoidButton", null, p.OnPurchaseButtonPressed);
			p.DonutsPriceToAvoid = Popups.Localized(avoid.transform, "Label", "");
			Popups.Confirm(p, "Start", "start");
			Popups.Close(p);
		});
	}

	static PopupData ChallengeResult()
	{
		return Prefab<ChallengeResult>("ChallengeResult", PopupType.ChallengeResult, (p, root) =>
		{
			p.Title = Popups.Localized(root, "Title", "");
			// One popup holds three layouts: the opponent's success with three reward rows, the
			// challenger's success with a coins row only, and the failure with a message for each
			// side. t is reused for each layout's transform.
			var t = (p.OpponentSuccessLayout = Ui.Go("OpponentSuccessLayout", root)).transform;
			p.OpponentSuccesTextComponent = Popups.Localized(t, "Message", "");
			p.CoinsRewardText = Row(t, "CoinsReward", "Coins", "coins", "0");
			p.HintsRewardText = Row(t, "HintsReward", "Hints", "hints", "0");
			p.DonutsRewardText = Row(t, "DonutsReward", "Donuts", "donuts", "0");
			t = (p.ChallengerSuccessLayout = Ui.Go("ChallengerSuccessLayout", root)).transform;
			p.ChallengerSuccessTextComponent = Popups.Localized(t, "Message", "");
			p.ChallengerCoinsRewardText = Row(t, "CoinsReward", "Coins", "coins", "0");
			t = (p.FailLayout = Ui.Go("FailLayout", root)).transform;
			p.OpponentFailTextComponent = Popups.Localized(t, "OpponentFailMessage", "");
			p.ChallengerFailTextComponent = Popups.Localized(t, "ChallengerFailMessage", "");
			// The only button is an OK that calls OnCloseButtonPressed; Popups.Close is not used
			// for this popup.
			Ui.Button(root, "CloseButton", "OK", p.OnCloseButtonPressed, "ok");
		});
	}

	/// <summary>The broken vehicle: repair for donuts, and where the player has too few, a rewarded
	/// video for a donut. The FB prefab, shown once the donuts suffice, has no reward button.</summary>
	static PopupData Recovery(PopupType type, bool rewardVideo)
	{
		// Both popup types build the same prefab name; rewardVideo, chosen per type, decides
		// whether the reward parts are made.
		return Prefab<ChallengeVehicleRecoveryPopup>("ChallengeVehicleRecoveryPopup", type, (p, root) =>
		{
			Title(root, "Your vehicle is broken", "vehicle_broken");
			Ui.Label(root, "Caption", "Repair it with donuts to play again", "repair_with_donuts");
			// The confirm button's label is a LocalizedText that starts as "Full recovery" and is
			// kept as DonutsText.
			p.DonutsText = Popups.Localized(Ui.Button(root, "ConfirmButton", null, p.OnConfirmButtonPressed).transform, "Label", "Full recovery");
			if (rewardVideo)
			{
				p.RewardButton = Ui.Button(root, "RewardButton", null, p.OnRewardButtonPressed);
				p.RewardContainer = (RectTransform)Ui.Go("RewardContainer", p.RewardButton.transform).transform;
				var label = Ui.Label(p.RewardContainer, "Label", "Watch a video: 1 free donut", "free_donut_video");
				var icon = Ui.Add<Image>(p.RewardContainer, "DonutIcon");
				p.RewardTimerContainer = Ui.Go("RewardTimerContainer", p.RewardButton.transform);
				p.RewardTimer = Ui.Label(p.RewardTimerContainer.transform, "RewardTimer", "");
				// RewardButtonGraphics collects the button's Image, its label and the donut icon,
				// but not the timer label.
				p.RewardButtonGraphics = new Graphic[] { p.RewardButton.GetComponent<Image>(), label, icon };
			}
			Popups.Close(p);
		}, p =>
		{
			if (rewardVideo) return;
			// DestroyImmediate removes the parts at once, where Destroy would wait for the end of
			// the frame. The fields are then set to null so that the popup keeps no references to
			// destroyed objects.
			foreach (var part in new Object[] { p.RewardButton.gameObject, p.RewardContainer.gameObject, p.RewardTimerContainer, p.RewardTimer.gameObject })
				Object.DestroyImmediate(part);
			p.RewardButton = null;
			p.RewardContainer = null;
			p.RewardTimerContainer = null;
			p.RewardTimer = null;
		});
	}

	// ---- profile and achievements ----

	static GameObject VehicleItem()
	{
		return Ui.Prefab("VehicleItem", go => Ui.Add<VehicleItem>(go, v =>
		{
			v.backgroundImage = go.AddComponent<Image>();
			// The item's own Toggle serves as its background; no listener is added to it here.
			v.background = Ui.Add<Toggle>(go);
			v.vehicleImage = Ui.Add<Image>(go.transform, "VehicleImage");
			v.nameLabel = Ui.Label(go.transform, "NameLabel", "");
			v.Progress = Hidden(Bar(go.transform, "Progress"));
			v.SpaceshipShadow = Hidden(Ui.Add<Image>(go.transform, "SpaceshipShadow"));
			v.BalloonShadow = Hidden(Ui.Add<Image>(go.transform, "BalloonShadow"));
			// The shop's price parts, not shown in a profile.
			var price = Ui.Go("Price", go.transform);
			// The Price object is hidden as a whole, so its four parts need no hiding of their
			// own.
			price.SetActive(false);
			v.purchaseCoinsCost = Ui.Label(price.transform, "CoinsCost", "");
			v.purchaseInappCost = Ui.Label(price.transform, "InappCost", "");
			v.costCaption = Ui.Label(price.transform, "CostCaption", "");
			v.costIcon = Ui.Add<Image>(price.transform, "CostIcon");
		}));
	}

	/// <summary>An achievement cell: tapping it opens the achievement; a silhouette until unlocked,
	/// the smaller icon and the progress bar while in progress.</summary>
	static GameObject AchievementItem()
	{
		return Ui.Prefab("AchievementItem", go => Ui.Add<AchievementScreenItem>(go, a =>
		{
			a.AchievementButton = Ui.Add<Button>(go);
			Ui.Bind(a.AchievementButton, a.OnItemPressed);
			a.Icon = Ui.Add<Image>(go.transform, "Icon");
			a.IconSmaller = Hidden(Ui.Add<Image>(go.transform, "IconSmaller"));
			a.ProgressBar = Hidden(Bar(go.transform, "ProgressBar"));
			a.Title = Popups.Localized(go.transform, "Title", "");
		}));
	}

	/// <summary>A grid of achievements, three a row, with the separator line under the first row.</summary>
	static GridLayoutGroup AchievementGrid(GameObject go, out RectTransform separator)
	{
		separator = Ui.Add<Image>(go.transform, "Separator").rectTransform;
		return Ui.Add<GridLayoutGroup>(go, g =>
		{
			// Cells are 200 by 240 in three fixed columns, so the grid is 600 wide before spacing
			// and padding, and its height follows the row count: seven cells fill three rows, 720
			// high before spacing.
			g.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			g.constraintCount = 3;
			g.cellSize = new Vector2(200f, 240f);
		});
	}

	static PopupData Profile()
	{
		return Prefab<ProfilePopup>("ProfilePopup", PopupType.Profile, (p, root) =>
		{
			Title(root, "Profile", "profile");
			// The whole profile scrolls vertically in BaseScrollRect, and every section below is a
			// child of its Content.
			p.BaseScrollRect = Ui.Add<ScrollRect>(root, "ProfileScroll", s => s.horizontal = false);
			var content = p.BaseScrollRect.content;

			var info = Ui.Go("Info", content).transform;
			p.InfoPhoto = Ui.Add<Image>(info, "InfoPhoto");
			p.InfoFlag = Ui.Add<Image>(info, "InfoFlag");
			p.InfoName = Ui.Label(info, "InfoName", "");
			p.InfoLevel = Popups.Localized(info, "InfoLevel", "");
			p.InfoRank = Popups.Localized(info, "InfoRank", "");

			var performance = Ui.Go("Performance", content).transform;
			Ui.Label(performance, "Caption", "Performance", "performance");
			var correct = Stat(performance, "Correct", "Correct answers", "correct_answers_2");
			p.PerformanceCorrect1 = Ui.Label(correct, "Percent", "0%");
			p.PerformanceCorrect2 = Ui.Label(correct, "Count", "(0)");
			// Each diagram is a Filled image at fillAmount 0, so it starts empty, as the labels
			// start at "0%" and "(0)".
			p.PerformanceCorrectDiagram = Ui.Add<Image>(correct, "Diagram", i => { i.type = Image.Type.Filled; i.fillAmount = 0f; });
			var wrong = Stat(performance, "Wrong", "Wrong answers", "wrong_answers");
			p.PerformanceWrong1 = Ui.Label(wrong, "Percent", "0%");
			p.PerformanceWrong2 = Ui.Label(wrong, "Count", "(0)");
			p.PerformanceWrongDiagram = Ui.Add<Image>(wrong, "Diagram", i => { i.type = Image.Type.Filled; i.fillAmount = 0f; });
			var time = Stat(performance, "Time", "Average time", "average_time");
			p.PerformanceTime1 = Ui.Label(time, "Seconds", "0.0");
			p.PerformanceTime2 = Ui.Label(time, "Unit", "sec", "sec");
			p.PerformanceTimeDiagram = Ui.Add<Image>(time, "Diagram", i => { i.type = Image.Type.Filled; i.fillAmount = 0f; });
			p.ValuesAnimationDuration = 2f;

			// The weekly podium: medals and their frames stay grey until the player has that place.
			var ranks = Ui.Go("WeeklyRanks", content).transform;
			Ui.Label(ranks, "Caption", "Weekly ranking", "weekly_ranking");
			p.RanksInviteLayout = Ui.Go("RanksInviteLayout", ranks);
			Ui.Label(p.RanksInviteLayout.transform, "InviteCaption", "Invite friends to compete in the weekly ranking", "invite_to_compete");
			Ui.Button(p.RanksInviteLayout.transform, "FacebookButton", "Invite your friends", p.OnFacebookPressed, "invite_friends");
			// The invite panel starts hidden and the ranks content starts shown.
			p.RanksInviteLayout.SetActive(false);
			p.RanksContentLayout = Ui.Go("RanksContentLayout", ranks);
			// One Material instance is shared by all six frame and medal images, so any change to
			// it shows on all of them.
			var grey = new Material((Shader)null) { name = "Grayscale" };
			Place(p.RanksContentLayout.transform, 1, grey, out p.Place1Image, out p.Place1Text);
			Place(p.RanksContentLayout.transform, 2, grey, out p.Place2Image, out p.Place2Text);
			Place(p.RanksContentLayout.transform, 3, grey, out p.Place3Image, out p.Place3Text);

			var vehicles = Ui.Go("Vehicles", content).transform;
			Ui.Label(vehicles, "Caption", "Vehicles", "vehicles");
			// The horizontal vehicle list sits inside the vertical profile scroll. Its parent
			// field points at BaseScrollRect's RectTransform, which already exists because
			// BaseScrollRect is made first.
			p.VehicleList = Ui.Add<ScrollRectEx>(vehicles, "VehicleList", s => { s.vertical = false; s.parent = (RectTransform)p.BaseScrollRect.transform; });
			p.VehicleToggleGroup = Ui.Add<ToggleGroup>(vehicles, "VehicleToggleGroup");
			p.VehicleItemPrefab = VehicleItem();

			var achievements = Ui.Go("Achievements", content).transform;
			Ui.Label(achievements, "Caption", "Achievements", "achievements");
			p.AchievementsProgress = Bar(achievements, "AchievementsProgress");
			var list = Ui.Go("AchievementList", achievements);
			p.AchievementList = (RectTransform)list.transform;
			// The grid goes on AchievementList, and its separator is written straight into
			// p.Separator through out; the grid component itself is not stored.
			AchievementGrid(list, out p.Separator);
			p.AchievementItemPrefab = AchievementItem();
			Popups.Close(p);
		});
	}

	/// <summary>A place of the podium: the medal and the count on their frame, grey until won.</summary>
	static void Place(Transform parent, int n, Material grey, out Image medal, out Text count)
	{
		// Example: for place 1 this makes Place1 with Place1/Medal (sprite medal_1) and
		// Place1/Count reading "0". The frame and the medal take the grey material; the count does
		// not.
		var frame = Ui.Add<Image>(parent, "Place" + n, i => i.material = grey);
		medal = Ui.Add<Image>(frame.transform, "Medal", i => { i.sprite = Ui.Sprite("medal_" + n); i.material = grey; });
		count = Ui.Label(frame.transform, "Count", "0");
	}

	static PopupData Achievements()
	{
		return Prefab<AchievementsScreen>("AchievementsScreen", PopupType.Achievements, (p, root) =>
		{
			Title(root, "Achievements", "achievements");
			p.Scroller = Ui.Add<ScrollRect>(root, "AchievementList", s => s.horizontal = false);
			// Here the grid goes on the scroller's Content, so the cells scroll. Content holds the
			// GridLayoutGroup that AchievementGrid returns.
			p.Content = AchievementGrid(p.Scroller.content.gameObject, out p.Separator);
			p.AchievementPrefab = AchievementItem();
			Popups.Close(p);
		});
	}

	/// <summary>
	/// Each of AchievementPopup's three layouts gets its own Picture, AchievementTitle and
	/// AchievementDescription, passed back through out parameters so that each layout has separate
	/// fields.
	/// </summary>
	static GameObject Layout(Transform root, string name, out Image picture, out LocalizedText title, out LocalizedText description)
	{
		var layout = Ui.Go(name, root);
		picture = Ui.Add<Image>(layout.transform, "Picture");
		title = Popups.Localized(layout.transform, "AchievementTitle", "");
		description = Popups.Localized(layout.transform, "AchievementDescription", "");
		return layout;
	}

	/// <summary>A share card photographed by the SnapshotBooth: SpriteRenderers and TextMeshes made
	/// for its fields, the background's picture giving the card's size (600×315).</summary>
	static GameObject Card<T>(string name) where T : Component
	{
		return Ui.Prefab(name, go =>
		{
			Ui.Add<T>(go);
			// The picture is a blank 600 by 315 texture named after the card, and the sprite
			// covers all of it with its pivot at the centre. Find relies on Ui.Add<T> having made
			// the _backgroundSprite child; without that child, Find returns null and GetComponent
			// throws.
			var picture = new Texture2D(600, 315) { name = name };
			go.transform.Find("_backgroundSprite").GetComponent<SpriteRenderer>().sprite = Sprite.Create(picture, new Rect(0f, 0f, 600f, 315f), new Vector2(0.5f, 0.5f));
		});
	}

	static PopupData AchievementPopup()
	{
		return Prefab<AchievementPopup>("AchievementPopup", PopupType.AchievementsPopup, (p, root) =>
		{
			// Caption starts as "Achievement". The locked and unlocked layouts each get a reward
			// row, the friend's layout gets none, and only the unlocked layout has a share button.
			p.Caption = Popups.Localized(root, "Caption", "Achievement");
			p.LayoutUnlocked = Layout(root, "LayoutUnlocked", out p.PictureUnlocked, out p.AchievementTitleUnlocked, out p.AchievementDescriptionUnlocked);
			p.AchievementRewardUnlocked = Row(p.LayoutUnlocked.transform, "Reward", "Reward", "reward", "0");
			var share = Ui.Button(p.LayoutUnlocked.transform, "ShareButton", "Share", p.OnSharePressed, "share");
			// ShareButton holds the button's GameObject rather than the Button component.
			p.ShareButton = share.gameObject;
			ShareIcons(share.transform, out p.shareIconIos, out p.shareIconAndroid, out p.shareIconWeb);
			p.LayoutLocked = Layout(root, "LayoutLocked", out p.PictureLocked, out p.AchievementTitleLocked, out p.AchievementDescriptionLocked);
			p.AchievementRewardLocked = Row(p.LayoutLocked.transform, "Reward", "Reward", "reward", "0");
			p.LayoutFriendUnlocked = Layout(root, "LayoutFriendUnlocked", out p.PictureFriendUnlocked, out p.AchievementTitleFriendUnlocked, out p.AchievementDescriptionFriendUnlocked);
			p.SnapshotPrefab = Card<AchievementSnapshot>("AchievementSnapshot");
			Popups.Close(p);
		});
	}

	// ---- rankings ----

	static PopupData WeeklyRank()
	{
		return Prefab<WeeklyRankingPopup>("WeeklyRankingPopup", PopupType.WeeklyRank, (p, root) =>
		{
			Title(root, "Weekly ranking", "weekly_ranking");
			p.TrophyImage = Ui.Add<Image>(root, "TrophyImage");
			p.TrophyDesc = Ui.Label(root, "TrophyDesc", "");
			p.RewardSign = Row(root, "Reward", "Reward", "reward", "0");
			// The three trophies and their texts follow place order. The texts are plain English
			// with no string id.
			p.Trophy1 = Ui.Sprite("trophy_1");
			p.Trophy2 = Ui.Sprite("trophy_2");
			p.Trophy3 = Ui.Sprite("trophy_3");
			p.TrophyText1 = "You were first of the week!";
			p.TrophyText2 = "You were second of the week!";
			p.TrophyText3 = "You were third of the week!";
			var share = Ui.Button(root, "ShareButton", "Share", p.OnSharePressed, "share");
			ShareIcons(share.transform, out p.shareIconIos, out p.shareIconAndroid, out p.shareIconWeb);
			p.SnapshotPrefab = Card<WeeklyRankingSnapshot>("WeeklyRankingSnapshot");
			Popups.Close(p);
		});
	}

	/// <summary>A player of the boards: tapping the row opens the profile.</summary>
	static GameObject RankItem()
	{
		return ListRow("RankItem", i =>
		{
			// Place is added after ListRow's parts, then moved first among the row's children so
			// that the place number comes before the photo.
			i.title = Ui.Label(i.transform, "Place", "");
			i.title.transform.SetAsFirstSibling();
			i.button = Ui.Add<Button>(i.gameObject);
			Ui.Bind(i.button, i.OnButtonPressed);
			// The toggle and the flag exist but are hidden; a tap on the row goes to the Button on
			// the row itself.
			i.toggle = Hidden(Ui.Add<Toggle>(i.transform, "Toggle"));
			i.flag = Hidden(Ui.Add<Image>(i.transform, "Flag"));
		});
	}

	/// <summary>A board: its invite panel ("InviteFriends") and its list ("ListMask"), the paths
	/// TopRanksScreen finds.</summary>
	static GameObject Board(TopRanksScreen p, string name, string inviteButton)
	{
		var board = Ui.Go(name, p.root);
		var invite = Ui.Go("InviteFriends", board.transform);
		Ui.Label(invite.transform, "InviteCaption", "Invite friends to compete with them", "invite_to_rank");
		Ui.Button(invite.transform, inviteButton, "Invite your friends", p.OnFacebookPressed, "invite_friends");
		invite.SetActive(false);
		var list = List(Ui.Go("ListMask", board.transform).transform, "List");
		// p.list takes the first board's list only. WeeklyLayout is built first, so p.list is the
		// weekly list.
		if (p.list == null) p.list = list.content.GetComponent<VerticalLayoutGroup>();
		return board;
	}

	static PopupData TopRanks()
	{
		return Prefab<TopRanksScreen>("TopRanksScreen", PopupType.TopRanks, (p, root) =>
		{
			Title(root, "Top players", "top_players");
			var tabs = Ui.Add<ToggleGroup>(root, "Tabs");
			Tab(tabs, "WeeklyTab", "Weekly", "weekly", true, p.SwitchWeekly);
			Tab(tabs, "AllTimeTab", "All time", "all_time", false, p.SwitchAllTime);
			p.WeeklyLayout = Board(p, "WeeklyLayout", "WeeklyInviteButton");
			// The timer is added after the weekly board's parts and then moved first in
			// WeeklyLayout, so it comes ahead of the invite panel and the list.
			Ui.Add<RanksTimer>(p.WeeklyLayout.transform, "RanksTimer", t =>
			{
				Ui.Label(t.transform, "Caption", "Next ranking in", "next_ranking_in");
				t.Days = Ui.Label(t.transform, "Days", "0");
				t.DaysLabel = Ui.Label(t.transform, "DaysLabel", "DAYS");
				t.Time = Ui.Label(t.transform, "Time", "00:00:00");
			}).transform.SetAsFirstSibling();
			// Active in the prefab: Show finds its list before a tab hides it.
			p.AllTimeLayout = Board(p, "AllTimeLayout", "AllTimeInviteButton");
			p.listItemPrefab = RankItem();
			p.AlterateItems = true;
			// The player's own row uses the colour (1, 0.8, 0.2) as its background, with white
			// text.
			p.PlayerItemBackgroundColor = new Color(1f, 0.8f, 0.2f, 1f);
			p.PlayerItemTextColor = Color.white;
			Popups.Close(p);
		});
	}
}
