/*
 * Builds scene 0 in two passes: Services creates root objects for sound, buttons, Parse, vehicles,
 * localization, flags and region, then Splash builds the canvas whose SplashSelector drives the
 * popups. Each object is made by Ui.Add, which runs the setup callback before filling still-null
 * fields. Values set in the callbacks are therefore kept, and only what they leave null becomes a
 * child or a placeholder.
 */
using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene 0, "Splash": the splash canvas with its SplashSelector, title, login and guest buttons and
/// the sign-up popups, and the services that DontDestroyOnLoad carries into the game.
/// </summary>
public static class SplashScene
{
	/// <summary>The guest avatars that are female (0); the others are male (1).</summary>
	static readonly int[] FemaleAvatars = { 0, 2, 4, 7, 10, 16, 17, 18, 19, 21, 23, 25, 28, 29, 30, 31, 34, 35, 39, 40 };
	/// <summary>
	/// Avatars run from 0 to 41, so the sprites are "avatar_0" to "avatar_41".
	/// </summary>
	const int GuestAvatarCount = 42;

	/// <summary>The flags, named by country code: the guest chooses among them, and BotsManager gives its
	/// bots these countries.</summary>
	public static readonly string[] Countries =
	{
		"US", "GB", "DE", "FR", "ES", "IT", "BR", "CA", "UK", "AR", "MX", "AE", "AM", "AT", "AU", "BE", "BG", "BY",
		"CH", "CL", "CN", "CZ", "DK", "FI", "GR", "IE", "IL", "ID", "IN", "IR", "IS", "JP", "KP", "KZ", "LT", "LV",
		"MD", "ME", "MY", "NL", "NO", "NZ", "PE", "PL", "PT", "RO", "RU", "SA", "SE", "SG", "TH", "TR", "UA", "ZA",
	};

	public static void Build()
	{
		Services();
		Splash();
	}

	static void Services()
	{
		// One Sound per SoundClip value, each with a blank clip named after it; every value except
		// MapMusic is flagged as an effect.
		Ui.Add<SoundManager>(null, "SoundManager", s => s.sounds = System.Enum.GetValues(typeof(SoundClip)).Cast<SoundClip>()
			.Select(c => new Sound { name = c.ToString(), type = c, clip = new AudioClip { name = c.ToString() }, effect = c != SoundClip.MapMusic }).ToArray());
		Ui.Add<AddSoundToButtons>(null, "AddSoundToButtons", a => a.pressSound = SoundClip.ItemPress);
		Ui.Add<ParseInitializer>(null, "ParseInitializer");
		// The private _parseUser field is set by reflection to a ParseUserData on the same object.
		// If the field is ever renamed, GetField returns null and the SetValue call throws.
		Ui.Add<ParseManager>(null, "ParseManager", m => typeof(ParseManager)
			.GetField("_parseUser", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
			.SetValue(m, m.gameObject.AddComponent<ParseUserData>()));
		Ui.Add<VehicleDatabase>(null, "VehicleDatabase", db =>
		{
			db.VehicleSpritesHolder = Ui.Add<VehiclesHolder>(db.transform, "VehicleSprites", h => h.Sprites = Vehicles.SpriteNames().Select(Ui.Sprite).ToArray());
			db.GuestAvatarsHolder = Ui.Add<SpriteIntHolder>(db.transform, "GuestAvatars", h =>
			{
				h.Sprites = Enumerable.Range(0, GuestAvatarCount).Select(i => Ui.Sprite("avatar_" + i)).ToArray();
				// Ints lines up with Sprites by index: avatar 2 is in FemaleAvatars and gets 0,
				// while avatar 3 is not and gets 1.
				h.Ints = Enumerable.Range(0, GuestAvatarCount).Select(i => FemaleAvatars.Contains(i) ? 0 : 1).ToArray();
			});
		});
		Ui.Add<LocalizationManager>(null, "LocalizationManager");
		// Flag sprites follow the order of Countries, so a flag's index is its country's index
		// there.
		Ui.Add<FlagsManager>(null, "FlagsManager", f => f.FlagsHolder = Ui.Add<VehiclesHolder>(f.transform, "Flags", h => h.Sprites = Ui.Sprites(Countries)));
		Ui.Add<RegionFinder>(null, "RegionFinder");
	}

	static void Splash()
	{
		// Sorting order 10 places this canvas above canvases of a lower order.
		var canvas = Ui.Canvas("SplashCanvas", 10);
		var t = canvas.transform;
		var splash = canvas.gameObject.AddComponent<SplashSelector>();
		splash.images = new[]
		{
			new SplashImage { name = "splash_tall", image = Ui.Sprite("splash_tall"), aspect = 1.777f, height = 1920 },
			new SplashImage { name = "splash_short", image = Ui.Sprite("splash_short"), aspect = 1.5f, height = 960 },
		};
		// The Android splash reuses the tall image rather than a sprite of its own.
		splash.androidSplash = splash.images[0].image;
		splash.cloudShowTime = 0.5f;
		splash.titleShowTime = 0.5f;
		splash.loginShowTime = 0.5f;
		splash.background = Ui.Add<Image>(t, "Background");
		splash.splashImage = Ui.Add<Image>(t, "SplashImage");
		splash.title = Ui.Add<CanvasGroup>(t, "Title");
		splash.titleImage = Ui.Add<Image>(splash.title.transform, "TitleImage");
		splash.cloudImages = new[] { Ui.Add<Image>(splash.title.transform, "TitleCloudLeft"), Ui.Add<Image>(splash.title.transform, "TitleCloudRight") };
		splash.login = Ui.Add<CanvasGroup>(t, "Login");
		splash.loginButton = Ui.Button(splash.login.transform, "LoginButton", "Connect with Facebook", splash.OnLoginPressed, "connect_facebook").transform;
		splash.guestButton = Ui.Button(splash.login.transform, "GuestButton", "Play as guest", splash.OnGuestPressed, "play_as_guest").transform;
		splash.caption = Ui.Label(splash.login.transform, "Caption", "Connect to play with your friends", "connect_caption");
		splash.loading = Ui.Add<CanvasGroup>(t, "Loading");
		Ui.Label(splash.loading.transform, "LoadingLabel", "Loading...", "loading");
		splash.clouds = Ui.Add<Clouds>(t, "Clouds", c => c.cloudImages = new[] { Ui.Add<Image>(c.transform, "CloudLeft"), Ui.Add<Image>(c.transform, "CloudRight") });
		// The popups are parented to the canvas and start inactive, as Popups.Create leaves them.
		splash.connectionPopup = Popups.Connection(t);
		splash.confirmPopup = Popups.ConfirmPopup(t);
		// Left active in the scene with its root at zero scale: OnLoginFinished looks up its confirm
		// Button (GetComponentInChildren finds active objects only) before showing it.
		splash.confirmPopup.root.localScale = Vector3.zero;
		splash.confirmPopup.gameObject.SetActive(true);
		splash.FlagsPopup = Popups.GuestFlags(t);
		splash.GuestPopup = Popups.Guest(t, splash);
		splash.AvatarsPopup = Popups.GuestAvatars(t);
		// Fill runs after every assignment above, so only fields still null get placeholder
		// children.
		Ui.Fill(splash);

		// The splash for Facebook builds, which LoadScreenSelector removes on this device.
		var fb = Ui.Go("SplashFB", null);
		// The Facebook splash object stays inactive, so the SplashSelector handed to
		// LoadScreenSelector as fb sits on an inactive object.
		fb.SetActive(false);
		Ui.Add<LoadScreenSelector>(null, "LoadScreenSelector", l =>
		{
			l.mobile = splash;
			l.fb = fb.AddComponent<SplashSelector>();
		});
	}
}
