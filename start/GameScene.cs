using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Direction = CarLogic.CarDirection;
using Object = UnityEngine.Object;
using PopupType = Popup.PopupType;

/// <summary>
/// Scene 1, the game: the camera; the map canvas with its scroll view, the cells "1" to "167", the
/// player's car and avatar, the layers for the other players, the flying vehicle, the citizens and
/// the challenge markers, the top and bottom bars and the tutorial hints; the managers and their
/// references; the question factory, the popups and the clouds above the map.
/// </summary>
public static class GameScene
{
	const int MaxLevel = 167;

	/// <summary>The missiles of the challenge shop: id, name, coins price, coins reward, lives
	/// damage, vehicle damage (s), hints and donuts reward, donuts to avoid and to repair, seconds a
	/// question and a level, levels to beat.</summary>
	static readonly (string id, string name, int[] v)[] Missiles =
	{
		("firecracker", "Firecracker", new[] { 150, 200, 1, 600, 1, 0, 2, 2, 20, 60, 1 }),
		("rocket", "Rocket", new[] { 400, 500, 2, 1800, 2, 1, 4, 4, 15, 45, 2 }),
		("missile", "Missile", new[] { 800, 1000, 3, 3600, 3, 2, 6, 6, 12, 40, 3 }),
		("megabomb", "Mega Bomb", new[] { 1500, 2000, 3, 7200, 5, 3, 10, 10, 10, 30, 4 }),
	};

	public static void Build()
	{
		// What DontDestroyOnLoad carried in from the splash: the reloader drops it before a reload. The
		// SoundManager and the LocalizationManager stay: each keeps the first of its copies, so the
		// splash's new one gives way to it.
		var kept = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.GetComponent<SoundManager>() == null
			&& t.GetComponent<Localization.LocalizationManager>() == null).Select(t => t.gameObject).ToArray();

		var camera = Ui.Add<Camera>((Transform)null, "MainCamera", c => c.tag = "MainCamera");

		// The managers: created first, wired below once the canvases exist.
		var gameplayGo = Ui.Go("GameplayManager", null);
		var gameplay = Ui.Add<GameplayManager>(gameplayGo);
		var layouts = Ui.Add<LayoutManager>(gameplayGo, l => l.mainCamera = camera);
		Gameplay.Setup(gameplay, layouts);
		Ui.Add<QuestionManager>(gameplayGo, q => { q.updateInterval = 0.1f; q.wrongAnswerCount = 3; });
		Ui.Add<TextQuestionUseTracker>(gameplayGo);

		var gameGo = Ui.Go("GameController", null);
		var game = Ui.Add<GameController>(gameGo, g =>
		{
			g.loginImage = Ui.Sprite("facebook_login");
			g.inviteImage = Ui.Sprite("facebook_invite");
			g.AppleReview = false;
			g.ReviewVersion = 0;
		});
		var ads = Ui.Add<AdController>(gameGo);
		var twitter = Ui.Add<TwitterController>(gameGo, t => t.shareImage = new Texture2D(1200, 630) { name = "twitter_share" });
		Ui.Add<FacebookController>(gameGo, f => { f.controller = game; f.birthdaySprite = Ui.Sprite("birthday_gift"); f.fakeFriendImage = Ui.Sprite("friend_placeholder"); });
		var store = Ui.Add<StoreController>(gameGo, s => s.gameController = game);
		var lives = Ui.Add<LivesCounter>(gameGo);
		Ui.Add<PurchaseTracker>(gameGo);
		Ui.Add<InitPush>(gameGo);

		var challengeGo = Ui.Go("ChallengeController", null);
		var challenges = Ui.Add<ChallengeController>(challengeGo, c =>
		{
			c.Challenges = Ui.Add<ChallengesList>(challengeGo, l => l.ChallengePresets = Missiles.Select(Preset).ToList());
			c.Master = Ui.Add<ChallengeMaster>(challengeGo);
			c.Manager = Ui.Add<ChallengeManager>(challengeGo);
		});
		Ui.Add<BotsManager>(null, "BotsManager");
		Ui.Add<AchievementManager>(null, "AchievementManager", a => a.AchievementSpritesHolder = Ui.Add<VehiclesHolder>(a.transform, "AchievementSprites",
			h => h.Sprites = AchievementRules.AchievementsDeclaration().Select(x => Ui.Sprite(x.Id)).ToArray()));
		Ui.Add<GameplayStatistics>(null, "GameplayStatistics");
		Ui.Add<Ranks>(null, "Ranks");
		Ui.Add<FlagsManager>(null, "FlagsManager", f => f.FlagsHolder = Ui.Add<VehiclesHolder>(f.transform, "Flags", h => h.Sprites = Ui.Sprites(SplashScene.Countries)));

		// The map canvas and the map's managers (MapLogic after the cells, whose Start it needs).
		var map = MapCanvas(camera, game, store, challenges, out var mapLogic, out var mapLocations, out var adapter);
		adapter.adController = ads;

		// The question factory, the popups and the clouds over the map.
		var qf = Gameplay.QuestionFactory(Ui.Canvas("QuestionFactoryCanvas", 15).transform);
		gameplay._questionFactory = qf;
		if (qf != null) Ui.Bind(map.Find("Bars/BottomBar6Plus/LeftPanel/QuestionFactoryButton").GetComponent<Button>(), qf.Show);
		var popups = Ui.Add<PopupManager>(Ui.Canvas("PopupsCanvas", 20).gameObject, p =>
		{
			p.popupsData = Popups.Game();
			p.controller = game;
			p.map = mapLogic;
			p.adController = ads;
		});
		var cloudsCanvas = Ui.Canvas("CloudsCanvas", 50);
		Ui.Add<Clouds>(cloudsCanvas.transform, "Clouds", c =>
		{
			c.cloudImages = new[] { Ui.Add<Image>(c.transform, "CloudLeft"), Ui.Add<Image>(c.transform, "CloudRight") };
			c.cloudShowTime = 1f;
		});

		game.popups = popups;
		game.map = mapLogic;
		game.locations = mapLocations;
		game.adController = ads;
		game.twitterController = twitter;
		challenges.Popups = popups;
		challenges.Map = mapLogic;
		lives.CMapScaler = map.GetComponent<MapScaler>();

		// The booth where share cards are photographed, away from the map.
		var booth = Ui.Go("SnapshotBooth", null);
		booth.transform.position = new Vector3(10000f, 0f, 0f);
		Ui.Add<SnapshotBooth.SnapshotBooth>(booth, b =>
		{
			b.BoothCamera = Ui.Add<Camera>(booth.transform, "BoothCamera", c => { c.orthographic = true; c.enabled = false; });
			b.SnapshotObjectPosition = Ui.Go("SnapshotPosition", booth.transform).transform;
			b.PixelsPerUnit = 100;
		});

		Ui.Add<ActivityTracker>(null, "ActivityTracker", a => a.MinutesToReload = 20f);
		Ui.Add<Reloader>(null, "Reloader", r => r.DontDestroyObjects = kept);
		Ui.Add<AddSoundToButtons>(null, "AddSoundToButtons", a => a.pressSound = SoundClip.ItemPress);
		Ui.Add<LoadingDummy>(null, "LoadingDummy");
	}

	static ChallengePreset Preset((string id, string name, int[] v) m)
	{
		var v = m.v;
		return new ChallengePreset
		{
			Id = m.id, Name = m.name,
			Picture = Ui.Sprite(m.id), Picture2 = Ui.Sprite(m.id + "_marker"), Picture3 = Ui.Sprite(m.id + "_shop"),
			CoinsPrice = v[0], CoinsReward = v[1], LivesDamage = v[2], VehicleDamageSeconds = v[3], HintsReward = v[4], DonutsReward = v[5],
			AvoidDonutsPrice = v[6], RecoveryDonutsPrice = v[7], SecondsPerQuestion = v[8], SecondsPerLevel = v[9], LevelsToBeat = v[10],
		};
	}

	/// <summary>The map canvas (MapAdapter, MapScaler) and the "Map" object with MapLogic,
	/// MapLocationManager, RandomFly and CitizenController.</summary>
	static Transform MapCanvas(Camera camera, GameController game, StoreController store, ChallengeController challenges,
		out MapLogic mapLogic, out MapLocationManager mapLocations, out MapAdapter adapter)
	{
		var canvas = Ui.Canvas("MapCanvas", 0);
		canvas.worldCamera = camera;
		var t = canvas.transform;
		((RectTransform)t).sizeDelta = new Vector2(Screen.width, Screen.height);
		var canvasScaler = Ui.Add<CanvasScaler>(canvas.gameObject, s =>
		{
			s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			s.referenceResolution = new Vector2(1080, 1920);
			s.matchWidthOrHeight = 1f;
		});

		// The scroll view and the map's content: the background and the mask go in as its first
		// children at run time; the cells, the layers and the limits follow.
		var scroll = Ui.Add<ScrollRect>(t, "MapScroll", s => { s.horizontal = false; s.vertical = true; });
		Stretch((RectTransform)scroll.transform);
		var content = scroll.content;
		content.name = "MapContent";
		content.sizeDelta = new Vector2(1080, 20400);
		var backgroundTarget = Rect(content, "BackgroundTarget", 0, 0);
		var maskTarget = Rect(content, "MaskTarget", 0, 0);
		var cells = Cells(Ui.Go("Cells", content).transform);
		var points = Rect(content, "Points", 0, 0);
		var citizens = Rect(content, "Citizens", 0, 0);
		var flyLayer = Rect(content, "FlyingVehicles", 0, 0);
		var randomFlyLayer = Rect(content, "RandomFly", 0, 0);
		var markers = Rect(content, "ChallengeMarkers", 0, 0);
		var mapTop = Rect(content, "MapTop", 0, 10200);
		var mapBot = Rect(content, "MapBot", 0, -10200);
		var topLimiter = Rect(content, "TopLimiter", 0, 10000);
		var snow = Ui.Add<ParticleSystem>(content, "SnowParticles");
		snow.gameObject.SetActive(false);
		var vertical = Ui.Add<Scrollbar>(scroll.transform, "VerticalScrollbar", b => b.direction = Scrollbar.Direction.BottomToTop);
		var handle = Ui.Add<Image>(vertical.transform, "Handle");
		var horizontal = Ui.Add<Scrollbar>(scroll.transform, "HorizontalScrollbar");
		scroll.verticalScrollbar = vertical;
		scroll.horizontalScrollbar = horizontal;

		// The player's car and avatar start in the points layer; MapLogic moves them under the mask.
		var playerCar = Car(points, "PlayerCar", flyLayer);
		var extraAvatar = ExtraAvatarPrefab();
		var playerAvatar = Avatar(playerCar.markerPosition, "PlayerAvatar", true, extraAvatar);
		playerCar.avatar = playerAvatar;

		var bars = Rect(t, "Bars", 0, 0);
		Stretch(bars);
		var outside = Ui.Add<Image>(bars, "OutsideArea", i => i.color = new Color(0, 0, 0, 0));
		Stretch(outside.rectTransform);
		var tutorials = Ui.Go("Tutorials", t).transform;
		var admin = Ui.Go("AdminPanel", t).transform;

		var go = new GameObject("Map");
		var logic = mapLogic = go.AddComponent<MapLogic>();
		var locations = mapLocations = go.AddComponent<MapLocationManager>();
		adapter = Ui.Add<MapAdapter>(canvas.gameObject, a =>
		{
			a.messageUpdateInterval = 10f;
			a.mapGraphicRaycaster = canvas.GetComponent<GraphicRaycaster>();
		});
		var mapAdapter = adapter;
		var popupsOf = (Func<PopupManager>)(() => game.popups);

		var top = TopBar(bars, game, store, mapAdapter, popupsOf);
		var bottom = BottomBar(bars, outside.gameObject, game, challenges, popupsOf);
		var scaler = canvas.gameObject.AddComponent<MapScaler>();
		scaler.canvasScaler = canvasScaler;
		scaler.scrollRect = scroll;
		scaler.scaleObject = content;
		scaler.vert = vertical;
		scaler.horizontal = horizontal;
		scaler.orthoZoomSpeed = 0.0005f;
		// The bars of the other screen sizes: this device (1080 wide) uses the 6 Plus ones.
		scaler.topBarIpad = Bare(bars, "TopBarIpad");
		scaler.topBar4 = Bare(bars, "TopBar4");
		scaler.topBar5 = Bare(bars, "TopBar5");
		scaler.topBar6 = Bare(bars, "TopBar6");
		scaler.topBar6Plus = top;
		scaler.topBarFB = Bare(bars, "TopBarFB");
		scaler.bottomBarIpad = Bare(bars, "BottomBarIpad");
		scaler.bottomBar4 = Bare(bars, "BottomBar4");
		scaler.bottomBar5 = Bare(bars, "BottomBar5");
		scaler.bottomBar6 = Bare(bars, "BottomBar6");
		scaler.bottomBar6Plus = bottom;
		scaler.bottomBarFB = Bare(bars, "BottomBarFB");
		scaler.currentTopBar = top;
		scaler.currentBottomBar = bottom;
		scaler.Resolution = MapScaler.DeviceResolution.iPhone6Plus;
		Ui.Add<MapScroller>(scroll.gameObject, s => { s.Scroller = scroll; s.LocationManager = locations; s.MaxAutoscrollSpeed = 1f; });
		scroll.onValueChanged.AddListener(_ => logic.OnValueChanged());

		// The tutorial hints MapLogic shows one at a time.
		GameObject Hint(string name, Func<Transform, Text> label)
		{
			var hint = Ui.Add<Image>(tutorials, name, i => i.sprite = Ui.Sprite("tutorial_cloud")).gameObject;
			label(hint.transform);
			hint.SetActive(false);
			return hint;
		}
		logic.canvas = canvas;
		logic.visibleCloud = Hint("StartHint", h => Ui.Label(h, "Text", "Tap your avatar to play!", "tutorial_start_level"));
		logic.visibleCloud2 = Hint("ChallengeHint", h => Ui.Label(h, "Text", "Send a missile to a friend!", "tutorial_challenge"));
		logic.tutorialQuestions = Hint("QuestionFactoryHint", h => Ui.Label(h, "Text", "No lives? Write your own question!", "tutorial_question_factory"));
		logic.tutorialCoins = Hint("CoinsHint", h => Ui.Label(h, "Text", "Get more coins here", "tutorial_coins"));
		logic.tutorialDonuts = Hint("DonutsHint", h => Ui.Label(h, "Text", "Get donuts here", "tutorial_donuts"));
		logic.maxLevel = MaxLevel;
		logic.mapOffset = 0.05f;
		logic.flyingOffset = 0.01f;
		logic.scrollbarVertical = vertical;
		logic.scrollbarHorizontal = horizontal;
		logic.handler = handle.gameObject;
		logic.scaler = scaler;
		logic.backgroundParent = content;
		logic.backgroundTarget = backgroundTarget;
		logic.maskParent = content;
		logic.maskTarget = maskTarget;
		logic.pointsLayer = points;
		logic.snowParticles = snow;
		logic.mapLocations = locations;
		logic.mapTop = mapTop;
		logic.mapBot = mapBot;
		logic.ChallengeMarkerPrefab = ChallengeMarkerPrefab();
		logic.ChallengeMarkerLayer = markers;

		var avatarPrefab = Engine.BuildPrefab(() =>
		{
			var a = Avatar(null, "MapAvatar", false, extraAvatar).gameObject;
			a.AddComponent<TargetFollower>();
			return a;
		});
		locations.markerPrefab = avatarPrefab;
		locations.imagePrefab = avatarPrefab.transform;
		locations.carPrefab = CarPrefab("MapCar");
		locations.policePrefab = CarPrefab("PoliceCar");
		locations.firetruckPrefab = CarPrefab("FireTruck");
		locations.ambulancePrefab = CarPrefab("Ambulance");
		locations.pointsLayer = points.gameObject;
		locations.playerLocation = playerAvatar.gameObject;
		locations.target = playerCar.transform;
		locations.map = logic;
		locations.carParent = points;
		locations.imageParent = points;
		locations.flyVehiclesTarget = flyLayer;
		locations.playerCar = playerCar;
		locations.playerAvatar = playerAvatar;
		locations.pointMarkerOffset = new Vector3(0f, 60f, 0f);
		locations.TopLimiter = topLimiter;

		// The aircraft that crosses the map now and then, and the people walking on it.
		Ui.Add<RandomFly>(go, r =>
		{
			r.Vehicles = new[] { Fly("a_hotairballoon", 40f), Fly("a_helicopter", 120f), Fly("a_airplane", 200f) };
			r.VehiclePrefab = CarPrefab("FlyingVehicle").gameObject;
			r.Layer = randomFlyLayer;
			r.Cells = new[] { 10, 30, 55, 80, 110, 140 }.Select(i => cells[i]).ToArray();
			r.MinInterval = 5;
			r.MaxInterval = 15;
			r.Map = logic;
			r.Game = game;
			r.MaxVerticalOffset = 100f;
			r.FlySound = Ui.Add<AudioSource>(r.transform, "FlySound", s => s.playOnAwake = false);
		});
		Ui.Add<CitizenController>(go, c =>
		{
			c.CitizenPrefab = Ui.Prefab("Citizen", p => Ui.Add<Image>(p, i => i.sprite = Ui.Sprite("citizen")));
			c.CitizensLayer = citizens;
			c.CitizensCount = 8;
			c.AreaExtents = new Vector2(400f, 9000f);
		});

		// The admin tools: the admin button shows them when the config names the player's email.
		Ui.Button(admin, "AdminButton", null, mapAdapter.SetButtonsEnabled);
		mapAdapter.buttons = new[]
		{
			Ui.Button(admin, "AdminNextLevelButton", "Next level", mapAdapter.OnNextPressed),
			Ui.Button(admin, "AdminMoveToEndButton", "Move to the end", mapAdapter.MoveToEnd),
			Ui.Button(admin, "AdminResetButton", "Reset", logic.Reset),
			Ui.Button(admin, "AdminExplosionButton", "Test explosion", challenges.TestExplosion),
		};
		foreach (var b in mapAdapter.buttons) b.gameObject.SetActive(false);
		return t;
	}

	static RandomFly.FlyingVehicle Fly(string id, float velocity)
	{
		return new RandomFly.FlyingVehicle { VehicleID = id, Velocity = velocity, SoundClip = new AudioClip { name = id + "_sound" } };
	}

	/// <summary>The cells "1" to "167" along the winding road, each chained to the next.</summary>
	static Cell[] Cells(Transform parent)
	{
		var open = Ui.Sprite("cell");
		var done = Ui.Sprite("cell_done");
		var cells = new Cell[MaxLevel];
		for (int i = 0; i < MaxLevel; i++)
		{
			var image = Ui.Add<Image>(parent, (i + 1).ToString(), img => img.sprite = open);
			image.transform.localPosition = CellPosition(i);
			Ui.Label(image.transform, "Number", (i + 1).ToString());
			cells[i] = Ui.Add<Cell>(image.gameObject, c => { c.done = done; c.Offset = new Vector3(0f, 50f, 0f); });
		}
		for (int i = 0; i < MaxLevel; i++)
		{
			cells[i].nextCell = i + 1 < MaxLevel ? cells[i + 1] : null;
			cells[i].carDirection = CellPosition(i + 1).x >= CellPosition(i).x ? Direction.TopRight : Direction.TopLeft;
		}
		return cells;
	}

	/// <summary>The road climbs 120 a level and swings right and left every four levels.</summary>
	static Vector3 CellPosition(int i)
	{
		int k = i % 8;
		return new Vector3(-300f + 150f * (k <= 4 ? k : 8 - k), -10020f + 120f * i, 0f);
	}

	/// <summary>The top bar: the profile, the lives with their timer, the coins, hints and donuts with
	/// their shops.</summary>
	static GameObject TopBar(Transform bars, GameController game, StoreController store, MapAdapter adapter, Func<PopupManager> popups)
	{
		var top = Rect(bars, "TopBar6Plus", 0, 880);
		Ui.Button(top, "ProfileButton", null, game.OnProfileButtonPressed);
		Ui.Add<LivesBarController>(top, "Lives", l =>
		{
			l.RegularFrame = Ui.Add<Image>(l.transform, "RegularFrame").gameObject;
			l.ExtendedFrame = Ui.Add<Image>(l.transform, "ExtendedFrame").gameObject;
			l.UnlimitedFrame = Ui.Add<Image>(l.transform, "UnlimitedFrame").gameObject;
			l.Hearts = Enumerable.Range(1, 5).Select(i => Ui.Add<Image>(l.transform, "Heart" + i, h => h.sprite = Ui.Sprite("heart")).gameObject).ToArray();
			l.LivesCountText = Ui.Label(l.transform, "LivesCount", "3");
		});
		Ui.Button(top, "LivesButton", "+", adapter.OpenLivesShop);
		var anchor = Ui.Go("TimerAnchor", top).transform;
		Ui.Label(Ui.Go("TimerPanel", anchor).transform, "TimerValue", "00:00");
		Ui.Label(Ui.Go("UnlimitedTimerPanel", anchor).transform, "TimerValue", "00:00");
		TextDuplicator Counter(string name, string shop, int type)
		{
			var counter = Ui.Add<TextDuplicator>(top, name);
			Ui.Label(counter.transform, "Shadow", "0");
			Ui.Label(counter.transform, "Value", "0");
			Ui.Button(top, shop, "+", () => popups().PopupDisplay(type));
			return counter;
		}
		store.coinLabels = new[] { Counter("Coins", "CoinShopButton", (int)PopupType.CoinShop) };
		store.hintLabels = new[] { Counter("Hints", "HintShopButton", (int)PopupType.HintShop) };
		store.donutLabels = new[] { Counter("Donuts", "DonutShopButton", (int)PopupType.DonutsShop) };
		top.gameObject.SetActive(false);
		return top.gameObject;
	}

	/// <summary>The bottom bar: the button that opens and closes the bar of shops and screens with
	/// their badges, the challenge and question factory buttons, Facebook and the connection sign.</summary>
	static GameObject BottomBar(Transform bars, GameObject outside, GameController game, ChallengeController challenges, Func<PopupManager> popups)
	{
		var bottom = Rect(bars, "BottomBar6Plus", 0, -860);
		var nav = bottom.gameObject.AddComponent<BottomNavigationController>();
		nav.BottomBarAnimator = bottom.GetComponent<Animator>() ?? bottom.gameObject.AddComponent<Animator>();
		bottom.GetComponent<ClickCatcher>().OutsideArea = outside;
		var barButton = Ui.Button(bottom, "BarButton", null, nav.OnBarButtonClick);
		nav.BarButtonIcon = Ui.Add<Image>(barButton.transform, "BarButtonIcon").rectTransform;
		Text Badge(Transform parent, string name, out RectTransform badge)
		{
			badge = Ui.Add<Image>(parent, name + "Badge", i => i.sprite = Ui.Sprite("badge")).rectTransform;
			return Ui.Label(badge, name, "0");
		}
		nav.BarCounter = Badge(barButton.transform, "BarCounter", out nav.BarCounterTransform);
		var bar = Ui.Go("Bar", bottom).transform;
		Button Show(string name, PopupType type) { return Ui.Button(bar, name, null, () => popups().PopupDisplay((int)type)); }
		nav.VehiclesCounter = Badge(Show("VehicleShopButton", PopupType.VehicleShop).transform, "VehiclesCounter", out nav.VehiclesCounterTransform);
		var messages = Ui.Button(bar, "MessagesButton", null, () => popups().MessagesButtonPressed());
		nav.MessagesCounter = Badge(messages.transform, "MessagesCounter", out nav.MessagesCounterTransform);
		Show("AchievementsButton", PopupType.Achievements);
		Show("TopRanksButton", PopupType.TopRanks);
		Show("SettingsButton", PopupType.Settings);

		var left = Ui.Go("LeftPanel", bottom).transform;
		Ui.Button(left, "ChallengeButton", null, challenges.OnChallengeButton);
		Ui.Button(left, "QuestionFactoryButton", null, null);
		var right = Ui.Go("RightPanel", bottom).transform;
		Ui.Button(right, "Facebook", null, game.OnLoginButtonPressed).image.sprite = game.loginImage;
		var wifiHide = Rect(right, "WiFiHide", 0, -200);
		var wifi = Ui.Add<Image>(right, "WiFi");
		wifi.gameObject.AddComponent<Animator>();
		Ui.Add<WiFiChecker>(wifi.gameObject, w =>
		{
			w.wifiCheck = Ui.Sprite("wifi_check");
			w.wifiOn = Ui.Sprite("wifi_on");
			w.wifiOff = Ui.Sprite("wifi_off");
			w.wifiHide = wifiHide.gameObject;
		});

		// With a banner the bar stands higher, over it.
		var positioner = bottom.gameObject.AddComponent<BottomBarPositioner>();
		positioner.target = bottom;
		positioner.noadsPosition = Rect(bars, "BottomBarNoAdsPosition", 0, -860);
		positioner.adsPosition = Rect(bars, "BottomBarAdsPosition", 0, -710);
		bottom.gameObject.SetActive(false);
		return bottom.gameObject;
	}

	/// <summary>A vehicle on the map: CarLogic over a root that flips with the direction, the car with
	/// its picture (tapped to play or to see the owner), shadow, bumper and marker point, the flames
	/// and the explosion. The map moves objects tagged VehicleObject under its mask.</summary>
	static CarLogic Car(Transform parent, string name, RectTransform flyTarget)
	{
		var go = Ui.Go(name, parent);
		go.tag = "VehicleObject";
		var c = go.AddComponent<CarLogic>();
		c.root = Rect(go.transform, "Root", 0, 0);
		c.car = Ui.Go("Car", c.root);
		c.CarImage = Ui.Add<Image>(c.car.transform, "CarImage");
		c.CarImage.gameObject.AddComponent<Animator>();
		Ui.Bind(Ui.Add<Button>(c.CarImage.gameObject), c.OnItemPressed);
		c.shadowImage = Ui.Add<Image>(c.car.transform, "Shadow");
		c.markerPosition = Rect(c.car.transform, "MarkerPosition", 40, 90);
		Ui.Add<CarCollideCitizen>(c.car.transform, "Bumper", b => b.ColliderComponent = b.gameObject.AddComponent<Collider>());
		c.FlamesSetter = Ui.Add<CarFlamesSetter>(c.root, "Flames", f =>
		{
			f.Targets = Enumerable.Range(1, 3).Select(i => Rect(f.transform, "FlameTarget" + i, 0, 0)).ToArray();
			f.Flames = Enumerable.Range(1, 3).Select(i => Ui.Add<Image>(f.transform, "Flame" + i, img => img.sprite = Ui.Sprite("flame")).rectTransform).ToArray();
		});
		c.ExplosionAnimator = Ui.Add<Animator>(c.root, "Explosion");
		c.DebrisAnimator = Ui.Add<Animator>(c.root, "Debris");
		c.flyTarget = flyTarget;
		c.carSprites = Ui.Sprites("car_down", "car_up");
		c.snowCarSprites = Ui.Sprites("car_snow_down", "car_snow_up");
		c.shadowSprites = new Sprite[0];
		c.imageDownAnimation = new Sprite[0];
		c.imageDownSnowAnimation = new Sprite[0];
		c.shadowDownAnimation = new Sprite[0];
		c.imageUpAnimation = new Sprite[0];
		c.imageUpSnowAnimation = new Sprite[0];
		c.shadowUpAnimation = new Sprite[0];
		c.animationInterval = 0.1f;
		c.shadowScale = 0.8f;
		return c;
	}

	static Transform CarPrefab(string name) { return Engine.BuildPrefab(() => Car(null, name, null).transform); }

	/// <summary>A player's marker on the map: the picture in its frame (tapped to play, or to open the
	/// profile), the shadow, the extra avatars of the players on the same level and the timer of a
	/// broken vehicle.</summary>
	static MapLocationAvatar Avatar(Transform parent, string name, bool isUser, GameObject extraAvatarPrefab)
	{
		var avatar = Ui.Add<MapLocationAvatar>(parent, name, a =>
		{
			a.shadow = Ui.Add<Image>(a.transform, "Shadow", i => i.sprite = Ui.Sprite("marker_shadow"));
			var root = Ui.Go("MarkerRoot", a.transform).transform;
			a.mainAvatarFrame = Ui.Add<Image>(root, "Frame", i => i.sprite = Ui.Sprite("marker_frame"));
			var mask = Ui.Add<Image>(root, "Mask", i => i.sprite = Ui.Sprite("marker_mask"));
			a.mainAvatar = Ui.Add<Image>(mask.transform, "UserImage");
			a.markerLayout = Ui.Add<MarkerGroupLayout>(a.transform, "ExtraMarkers", l => { l.Duration = 1f; l.CheckElementOverflow = true; });
			a.Timer = Ui.Add<TextDuplicator>(a.transform, "Timer");
			Ui.Label(a.Timer.transform, "TimerText", "00:00");
			a.extraAvatarPrefab = extraAvatarPrefab;
			a.minSpacing = 0f;
			a.maxSpacing = 70f;
			a.placeholder = Ui.Sprite("avatar_placeholder");
			a.IsUserAvatar = isUser;
		});
		Ui.Bind(Ui.Add<Button>(avatar.gameObject), avatar.OnItemPressed);
		return avatar;
	}

	/// <summary>One more player on a level: a picture under "Mask/UserImage" that opens the profile.</summary>
	static GameObject ExtraAvatarPrefab()
	{
		return Ui.Prefab("ExtraAvatar", go =>
		{
			var mask = Ui.Add<Image>(go.transform, "Mask", i => i.sprite = Ui.Sprite("marker_mask"));
			Ui.Add<Image>(mask.transform, "UserImage");
			var extra = go.AddComponent<MapExtraAvatar>();
			extra.ButtonComponent = Ui.Add<Button>(go);
			Ui.Bind(extra.ButtonComponent, extra.OnItemPressed);
		});
	}

	/// <summary>The missile over a level: its clip calls OnExplosion when it lands and OnExplosionEnd
	/// when it is over (MissileFall with the blast and its sound, MissileFallNoExplosion without).</summary>
	static GameObject ChallengeMarkerPrefab()
	{
		return Ui.Prefab("ChallengeMarker", go =>
		{
			var animator = go.AddComponent<Animator>();
			animator.AddEvent("MissileFall", "ExplosionSound", 0.8f);
			animator.AddEvent("MissileFall", "OnExplosion", 0.8f);
			animator.AddEvent("MissileFall", "OnExplosionEnd", 1.8f);
			animator.AddEvent("MissileFallNoExplosion", "OnExplosion", 0.8f);
			animator.AddEvent("MissileFallNoExplosion", "OnExplosionEnd", 1.8f);
			Ui.Add<ChallengeMarker>(go, m =>
			{
				m.MissileAnimator = animator;
				m.Root = Ui.Go("Root", go.transform);
				var root = m.Root.transform;
				m.MissilePicture = Ui.Add<Image>(root, "MissilePicture");
				m.ChallengerPicture = Ui.Add<Image>(root, "ChallengerPicture");
				m.StatusBackground = Ui.Add<Image>(root, "Status", i => i.sprite = Ui.Sprite("marker_status"));
				m.Status = Ui.Add<TextDuplicator>(m.StatusBackground.gameObject);
				m.StatusText = Ui.Label(m.StatusBackground.transform, "StatusText", "");
				m.StatusNormalBackgroundColor = new Color32(255, 255, 255, 255);
				m.StatusEndingBackgroundColor = new Color32(220, 40, 40, 255);
				m.StatusNormalTextColor = new Color32(40, 40, 40, 255);
				m.StatusEndingTextColor = new Color32(255, 255, 255, 255);
				Ui.Button(root, "ChallengeMarkerButton", null, m.OnPressed);
			});
			// The marker itself is tapped too: a challenge of the player's, whose buttons Init turns
			// off, to be cancelled.
			var press = new EventTrigger.Entry();
			press.callback.AddListener(_ => go.GetComponent<ChallengeMarker>().OnPressed());
			go.AddComponent<EventTrigger>().triggers.Add(press);
		});
	}

	static RectTransform Rect(Transform parent, string name, float x, float y)
	{
		var rt = (RectTransform)Ui.Go(name, parent).transform;
		rt.anchoredPosition = new Vector2(x, y);
		return rt;
	}

	static void Stretch(RectTransform rt)
	{
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
	}

	/// <summary>A bar of another screen size, which this device never shows.</summary>
	static GameObject Bare(Transform parent, string name)
	{
		var go = Ui.Go(name, parent);
		go.SetActive(false);
		return go;
	}
}
