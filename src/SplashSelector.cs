/*
 * Runs the startup sequence in the first scene: it picks a splash sprite for the screen shape and
 * checks for a required update. It then shows either the title with login and guest buttons on
 * first launch, or the title with a loading fade on later launches. The login, guest and returning
 * paths end in LoadGameLevel, whose coroutine waits for user data, the vehicle database, the snow
 * setting fetch and any remembered Facebook login before loading scene 1. The object survives that
 * load: OnLevelWasLoaded starts the game components, and Waiting holds until data and the map are
 * ready before ShowGame plays the cloud transition, starts the game and destroys this object.
 * Shared flags keep the async steps from running twice or out of order.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Soomla.Profile;
using Facebook.Unity;
using Parse;
using UnityEngine.Events;

/// <summary>
/// One splash candidate: aspect is height divided by width and is compared with the screen's in
/// SelectImage, and height is compared with the screen height in pixels.
/// </summary>
[System.Serializable]
public class SplashImage
{
	public string name;
	public Sprite image;
	public float aspect;
	public float height;
}

public partial class SplashSelector : MonoBehaviour 
{
	/// <summary>
	/// Candidates for SelectImage; entries it drops are set to null after their textures are
	/// unloaded, so later loops skip null entries.
	/// </summary>
	public SplashImage[] images;

	public Sprite defaultSplash;
	public Sprite androidSplash;

	public Image splashImage;
	public Image background;

	public Image titleImage;

	public Image[] cloudImages;

	public CanvasGroup title;
	public CanvasGroup login;
	public CanvasGroup loading;

	public Clouds clouds;

	/// <summary>
	/// Durations in seconds; OnSplashHidden and the login and loading tweens add them into delays
	/// so each step starts as the one before ends.
	/// </summary>
	public float cloudShowTime;
	public float titleShowTime;
	public float loginShowTime;

	private bool isHidden;
	/// <summary>
	/// True from the first ShowLoading until the snow setting fetch ends; LoadingGameLevel waits on
	/// it so the map gets the fetched value.
	/// </summary>
	private bool isLoading;
	/// <summary>
	/// Set by ShowLogin; OnLoginFinished shows the success popup only after the login buttons were
	/// shown.
	/// </summary>
	private bool didShowLogin;

	public Transform loginButton;
	public Transform guestButton;

	public Text caption;
	bool isToUseSnow;

	public ConnectionPopup connectionPopup;

	public ConfirmPopup confirmPopup;
	public PlayAsGuestPopup GuestPopup;
	public PlayAsGuestAvatarsPopup AvatarsPopup;
	public PlayAsGuestFlagsPopup FlagsPopup;

	/// <summary>
	/// Guards: isLoadingNextLevel stops a second load coroutine, _fireOnLevelWasLoaded lets
	/// OnLevelWasLoaded act only after this object's own scene load, and _onGuestCoroutineStarted
	/// blocks repeated guest taps while the query runs.
	/// </summary>
	private bool isLoadingNextLevel;
	private bool _fireOnLevelWasLoaded;
	private bool _onGuestCoroutineStarted;

	/// <summary>
	/// Cached by the instance property so the static LoadGameLevel can start coroutines on this
	/// component.
	/// </summary>
	static SplashSelector _instance = null;

	void Start()
	{
		// Keeps this object alive into scene 1, where OnLevelWasLoaded and Waiting carry the
		// startup on.
		DontDestroyOnLoad (gameObject);

		SelectImage (Screen.height, Screen.width);

		EnableEverything (true);

		// Title, buttons, caption, loading group and clouds start invisible; ShowTitle, ShowLogin
		// and ShowLoading tween them in.
		titleImage.transform.localScale = Vector3.zero;
		loading.alpha = 0;
		loginButton.transform.localScale = Vector3.zero;
		guestButton.transform.localScale = Vector3.zero;
		caption.color = new Color (caption.color.r, caption.color.g, caption.color.b, 0);

		foreach (Image image in cloudImages)
		{
			image.color = new Color (1, 1, 1, 0);
		}

		isHidden = false;

		InitFacebook ();

		StartCoroutine( WaitAndHideSplash(2.0f) );

	}

	/// <summary>
	/// Sent with GetPlatform to the updateAvailable cloud function.
	/// </summary>
	public static int GetVersion()
	{
		return 6;
	}

	public static string GetPlatform()
	{
		return "google";
	}

	IEnumerator WaitAndHideSplash(float delay = 2.0f)
	{
		// The check starts at once so it runs during the delay; the splash stays for at least
		// delay seconds, and longer if the call is still pending.
		var task = ParseCloud.CallFunctionAsync<int>("updateAvailable", new Dictionary<string, object>() { {"version", SplashSelector.GetVersion()}, {"platform", SplashSelector.GetPlatform()} });
		yield return new WaitForSeconds(delay);
		
		while (!task.IsCompleted){
				
			yield return null;
		}
		// Only a result of 1 shows the update popup and ends the coroutine, so the splash sequence
		// stops there; a failed or cancelled call, or any other result, carries on as if no update
		// were needed.
		if (!task.IsFaulted && !task.IsCanceled && task.Result == 1)
		{
			splashImage.DOFade(0.0f, 1.0f).OnComplete( delegate()
			{
				splashImage.enabled = false;
				ConfirmPopup.confirmType = ConfirmPopup.Type.UpdateAvailable;
				confirmPopup.Show();
			});
			yield break;
		}

		// With a remembered Facebook token or an active login, the splash waits for the login to
		// complete, with no time limit.
		if ((PlayerPrefs.HasKey("UseFB") && 
			(AccessToken.CurrentAccessToken != null && !string.IsNullOrEmpty(AccessToken.CurrentAccessToken.UserId)))
			|| FB.IsLoggedIn)
		{
			while (!FB.IsLoggedIn)
			{
				yield return null;
			}
			Debug.Log("fb");
		}
			
		HideSplash ();
	}

	void OnLevelWasLoaded()
	{
		// Unity calls this on every load; the flag set just before SceneManager.LoadScene(1) lets
		// the setup run once for that load.
		if (!_fireOnLevelWasLoaded) return;
		_fireOnLevelWasLoaded = false;

		Debug.Log("SplashSelector.OnLevelWasLoaded()" + Application.loadedLevel + ". Will call waiting couroutine in a moment");
		
		// Components in the new scene are started before Waiting polls for the data they download.
		InitComponents ();

		Canvas canvas = GetComponent<Canvas>();

		if (canvas.worldCamera == null)
		{
			canvas.worldCamera = Camera.main;
		}

		if (clouds == null)
		{
			clouds = FindObjectOfType<Clouds>();
		}

		// The splash sprites are no longer shown, so textures still held are unloaded; entries
		// nulled by SelectImage are skipped.
		for(int i=0;i<images.Length;i++)
		{
			if (images[i] == null || images[i].image == null)
			{
				continue;
			}
			Resources.UnloadAsset(images[i].image.texture);
		}

		StartCoroutine(Waiting());
	}

	//can be any size, just has to have the right aspect ratio
	private void SelectImage( float height, float width)
	{
		// Example: a 1080×1920 portrait screen gives 1920 / 1080 ≈ 1.78.
		float aspect = height / width;
		int picksLeft = 0;
		float realAspect = aspect;
		int bestIndex = -1;

		//first pass finds the closest aspect matches
		float bestDist = 1000f;
		// picksLeft counts the images sharing the smallest distance: a smaller distance resets it
		// to 1 and an equal one adds 1. With aspects 1.78, 1.78 and 1.33 on a 1.78 screen it ends
		// at 2. It stays 0 only when images is empty or every distance is 1000 or more.
		for (int i=0; i < images.Length; i++)
		{
			float myDist = Mathf.Abs(aspect - images[i].aspect);
			if (myDist < bestDist)
			{
				realAspect = images[i].aspect;
				bestDist = myDist;
				picksLeft = 1;
			}
			else if( myDist == bestDist)
			{
				bestIndex = i;
				bestDist = myDist;
				picksLeft++;
			}
		}

		//no aspect found, use defaults
		if (picksLeft == 0)
		{
			splashImage.sprite =  defaultSplash;
		}
		else
		{
			// aspectPicks is sized by picksLeft and filled with the images whose aspect equals
			// realAspect; all other textures are unloaded and their entries nulled here.
			SplashImage[] aspectPicks = new SplashImage[ picksLeft ];
			bestIndex = 0;

			// memory management stuff
			for (int i=0; i < images.Length; i++)
			{
				if (images[i].aspect == realAspect)
				{
					aspectPicks[bestIndex++] = images[i];
				}
				else 
				{
					Resources.UnloadAsset( images[i].image.texture );
					images[i] = null;
				}
			}

			//second pass takes file with closest match for height
			bestDist = 10000f;
			bestIndex = -1;
			// Finds the candidate whose height is nearest the screen height.
			for (int i=0; i < aspectPicks.Length; i++)
			{
				float myDist = Mathf.Abs(height - aspectPicks[i].height);
				if (myDist < bestDist)
				{
					//best so far, save it
					bestDist = myDist;
					bestIndex = i;
				}
			}
			
			//assign winners
			splashImage.sprite = androidSplash;

			// unload all other images and nullify their references
			for (int i=0; i < images.Length; i++)
			{
				// Textures of every remaining entry whose sprite is not androidSplash are unloaded
				// and their entries cleared.
				if (images[i] != null && images[i].image != androidSplash)
				{
					Resources.UnloadAsset( images[i].image.texture );
					images[i] = null;
				}
			}
		}


	}

	IEnumerator LoadingGameLevel (float delay = 0.125f)
	{
		// A second call while one is running ends at once.
		if (isLoadingNextLevel) {
			yield break;
		}

		isLoadingNextLevel = true;
		FacebookController.ClearSoomlaEvents ();
		yield return new WaitForSeconds (delay);

		//reset admin state (we could change map after reaching the border)
		ParseManager.user.LoadUserData ();
		//wait to load user isAdmin state
		while (Config.WaitForAdminCheck && !ParseManager.user.isDataLoaded) {
				yield return null;
		}

		// The vehicle database load starts only after the user data step, and the coroutine polls
		// VehicleDatabase.isLoaded before going on.
		FindObjectOfType<VehicleDatabase> ().Load ();

		while (!VehicleDatabase.isLoaded) {
			yield return null;
		}
		// isLoading is cleared once the ParseConfig fetch ends; a failed fetch leaves no snow.
		while(isLoading)
		{
			yield return null;
		}

		// As in WaitAndHideSplash, a remembered token makes the scene load wait for the Facebook
		// login, logging an error each frame.
		if ((PlayerPrefs.HasKey("UseFB") 
			&& (AccessToken.CurrentAccessToken != null && !string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString))) 
			|| FB.IsLoggedIn)
		{
			while(!FB.IsLoggedIn)
			{
				Debug.LogError ("waiting for facebook login");
				yield return null;
			}
		}

		yield return null;

		isLoadingNextLevel = false;
		// Set right before loading so OnLevelWasLoaded in scene 1 runs its setup;
		// isLoadingNextLevel is cleared so a later call can load again.
		_fireOnLevelWasLoaded = true;
		SceneManager.LoadScene (1);
	}

	void HideSplash()
	{
		loading.alpha = 0;
		splashImage.DOFade(0, 1.0f).OnComplete(OnSplashHidden);
	}

	void OnSplashHidden()
	{
		splashImage.gameObject.SetActive(false);

		// A saved wasLaunched key marks an earlier launch: the title shows, and loading begins as
		// it finishes, with no login choice. With cloudShowTime 1 and titleShowTime 0.5, loading
		// starts at 1.625 s.
		if (PlayerPrefs.HasKey("wasLaunched"))
		{
			ShowTitle(0.125f);
			ShowLoading(titleShowTime + cloudShowTime + 0.125f);
			LoadGameLevel(titleShowTime + cloudShowTime + 0.125f);
		}
		else
		{
			// First launch: the key is saved now, and the login and guest buttons appear once the
			// title finishes.
			PlayerPrefs.SetInt("wasLaunched", 1);
			//show title and login
			ShowTitle(1.0f);
			ShowLogin(titleShowTime + cloudShowTime + 1.0f);
			FindObjectOfType<AddSoundToButtons>().AddSoundToAllButtons();
		}
	}
	
	public void InitFacebook()
	{
		// Skips setup when Facebook is already initialized or logged in, so repeated calls do
		// nothing.
		if (FB.IsInitialized || FB.IsLoggedIn)
		{
			return;
		}

		FacebookController.InitSoomlaEvents ();
		SoomlaProfile.Initialize ();
	}

	void ShowLoading(float delay = 0)
	{
		// The first call wins, and isLoading stays true until the snow setting's fetch ends.
		if (isLoading)
		{
			return;
		}
		isLoading = true;
		// The login buttons shrink away at once while the loading group fades in after delay; the
		// config fetch starts only when that fade ends.
		HideLogin (0);
		loading.DOFade (1.0f, loginShowTime)
			.SetDelay(delay)
			.OnComplete(delegate {

				ParseConfig.GetAsync().ContinueWith(t =>
				                                    {
					if (t.IsFaulted)
					{
						Debug.LogError(t.Exception);
					}
					else
					{
						// we use this to decide, if we should use snow.
						ParseConfig config = t.Result;
						isToUseSnow = config.Get<bool>("EnableSnow");
					}
					isLoading =	false;
				});
			});
	}
	
	/// <summary>
	/// The clouds fade in first, then the title grows in over them.
	/// </summary>
	void ShowTitle(float delay)
	{
		foreach (Image image in cloudImages)
		{
			image.DOFade (1.0f, cloudShowTime).SetDelay (delay);
		}
		titleImage.transform.DOScale (1.0f, titleShowTime).SetDelay (delay + cloudShowTime).SetEase (Ease.OutBack);
	}

	/// <summary>
	/// The login group is made live again (a running HideLogin is stopped) and its buttons grow in
	/// with the caption.
	/// </summary>
	void ShowLogin(float delay)
	{
		didShowLogin = true;
		// Killing loginButton's tweens also drops a pending shrink whose OnComplete would switch
		// the login group off.
		loginButton.DOKill ();
		login.gameObject.SetActive (true);
		login.interactable = true;
		login.blocksRaycasts = true;
		loginButton.DOScale (1.0f, loginShowTime).SetDelay (delay).SetEase (Ease.OutBack);
		guestButton.DOScale (1.0f, loginShowTime).SetDelay (delay).SetEase (Ease.OutBack);
		caption.DOFade (1.0f, loginShowTime).SetDelay (delay);
	}

	/// <summary>
	/// The buttons stop taking taps at once and shrink away; the login group closes once they are
	/// gone.
	/// </summary>
	void HideLogin(float delay)
	{
		login.interactable = false;
		caption.DOFade (0, loginShowTime).SetDelay (delay);
		guestButton.DOScale (0, loginShowTime).SetDelay (delay);
		loginButton.DOScale (0, loginShowTime).SetDelay (delay).OnComplete (delegate {
			login.gameObject.SetActive (false);
		});
	}
	
	IEnumerator Waiting()
	{
		// Runs in scene 1 after InitComponents; the user's data must be loaded before anything
		// else.
		while(!ParseManager.user.isDataLoaded)
		{
			yield return null;
		}

		if ((PlayerPrefs.HasKey("UseFB") 
			&& (AccessToken.CurrentAccessToken != null && !string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString))) 
			|| FB.IsLoggedIn)
		{
			// Facebook data loads only for a remembered token or an active login; the loop then
			// waits for messages, friends and the user with no time limit, but not for invitable
			// friends.
			FacebookController.LoadMessages();
			FacebookController.LoadMe();
			FacebookController.LoadFriends();
			FacebookController.LoadInvitableFriends ();

			while(!FacebookController.areMessagesUpdated ||
				!FacebookController.areFriendsLoaded ||
				!FacebookController.isUserLoaded)
			{
				yield return null;
			}
		}



		VehicleDatabase.instance.UpdateFriendsVehicles ();
		float timeCounter = 0.0f;
		AdController adController = FindObjectOfType<AdController>();
		// Friends' vehicles and an interstitial ad get up to about 8 seconds of frame time; after
		// that the game shows anyway.
		while(
			(!Singleton<VehicleDatabase>.Instance.areFriendsVehiclesLoaded 
			|| !adController.IsInterstitialLoaded)
			&& timeCounter < 8.0f
		){
			yield return null;
			timeCounter += Time.deltaTime;
		}

		Debug.Log ("Waiting finished");

		MapLogic map = null;

		while(map == null)
		{
			map = FindObjectOfType<MapLogic>();
			Logger.Warn("Can't fine MapLogic object");
			yield return null;
		}

		// The snow value fetched in ShowLoading is applied before the transition.
		map.SetSnow (isToUseSnow);

		yield return null;
		ShowGame();
	}

	public void OnLoginPressed()
	{
		// Taps before Facebook is initialized are ignored.
		if (!FB.IsInitialized)
		{
			return;
		}

		connectionPopup.Show (true); // set popup here
		// After 0.7 s the login starts and LoginTimeout is scheduled; OnLoginFinished cancels that
		// timeout.
		Invoke ("OnLoginPressedDelay", 0.7f);
	}

	void OnLoginPressedDelay()
	{
		Invoke ("LoginTimeout", GameController.connectionTimeout); // set timeout action here
		FacebookController.Login ();
	}

	static SplashSelector instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<SplashSelector>();
				DontDestroyOnLoad(_instance);
			}
			return _instance;
		}
	}

	public static void LoadGameLevel(float delay = 0f)
	{
		Debug.Log ("LoadGameLevel() - current is: " + Application.loadedLevel);
		// Acts only while scene 0 is loaded, so calls made from scene 1 do nothing.
		if (Application.loadedLevel < 1)
		{
			instance.StartCoroutine(instance.LoadingGameLevel(delay));
		}
	}
	
	void LoginTimeout()
	{
		connectionPopup.Hide();
	}

	public void OnGuestPressed()
	{
		if (_onGuestCoroutineStarted) {
			return;
		}

		StartCoroutine(OnGuestPressedCoroutine());
	}

	IEnumerator OnGuestPressedCoroutine()
	{
		_onGuestCoroutineStarted = true;
		// Counts stored users whose device id matches this device; a count above 0 means a guest
		// profile exists, so the game loads without the sign-up popups.
		var query = ParseObject.GetQuery(ParseManager.USERS_CLASS_NAME).WhereMatches(ParseUserData.deviceId, SystemInfo.deviceUniqueIdentifier, null);

		var task = query.CountAsync();
		while (!task.IsCompleted)
		{
			yield return null;
		}

		// The guard is cleared before branching, so a new tap works once the query has finished.
		_onGuestCoroutineStarted = false;

		// A failed or cancelled query goes to the flags popup, the same as finding no match.
		if (!task.IsFaulted && !task.IsCanceled && task.Result > 0)
		{
			ShowLoading(0.5f);
			LoadGameLevel(0.5f + loginShowTime);
		}
		else
		{
			// The popup calls back through OnFlagConfirmed, which then opens the guest popup.
			PlayAsGuestFlagsPopup.Controller = this;
			FlagsPopup.Show(true);
		}
	}

	internal void UpdateApplication()
	{
		Application.OpenURL("market://details?id=com.valritor.springfieldmania");
	}

	public void OnFlagConfirmed(string country)
	{
		RegionFinder.SetCountry(country, true);
		PlayAsGuestPopup.Controller = this;
		GuestPopup.Show(true);
	}

	public void OnAvatarPressed(int gender)
	{
		// The avatar popup is set to the chosen gender before it shows; OnAvatarConfirmed passes
		// the selection back to the guest popup.
		PlayAsGuestAvatarsPopup.Controller = this;
		AvatarsPopup.SetGender(gender);
		AvatarsPopup.Show(true);
	}

	public void OnAvatarConfirmed()
	{
		int avatarId = AvatarsPopup.GetSelectedAvatar();
		int gender = AvatarsPopup.GetGender();
		GuestPopup.OnAvatarSelect(avatarId, gender);
	}

	public void OnGuestConfirmed(string nickname, int avatarId, int gender)
	{
		// Choices are stored before the server checks the nickname; the coroutine clears the
		// nickname and avatar again if the name is rejected.
		ParseUserData.ChosenNickname = nickname;
		ParseUserData.ChosenAvatarId = avatarId;
		ParseUserData.ChosenGender = gender;

		StartCoroutine(OnGuestConfirmedCoroutine());
	}
	
	public IEnumerator OnGuestConfirmedCoroutine()
	{
		var task = ParseCloud.CallFunctionAsync<int>("validateNickname",
			new Dictionary<string, object>() { { "nickname", ParseUserData.ChosenNickname} });
	
		while (!task.IsCompleted) 
			{
				yield return null;
			}
			
		// On a failed call the error is logged and the popup stays open with the choices kept.
		if (task.IsFaulted || task.IsCanceled)
		{
			Debug.LogError(task.Exception);
			yield break;
		}

		var response = task.Result;

		// 0 accepts the nickname; 1 and 2 show validation errors 3 and 4; any other value shows no
		// error but still clears the nickname and avatar id.
		if (response == 0)
		{
			ShowLoading(0.5f);
			// Loading fades in over loginShowTime after 0.5 s, and the level load is delayed until
			// that fade ends.
			LoadGameLevel(0.5f + loginShowTime);
			GuestPopup.Hide();
		}
		else
		{
			if (response == 1)
			{
				GuestPopup.NicknameValidationError(3);
			}
			else
			{
				if (response == 2)
				{
					GuestPopup.NicknameValidationError(4);
				}
			}

			ParseUserData.ChosenNickname = string.Empty;
			ParseUserData.ChosenAvatarId = 0;
		}
	}

	public void OnLoginFinished()
	{
		// Ends the timeout scheduled in OnLoginPressedDelay.
		CancelInvoke ("LoginTimeout"); // remove timeout action here
		if (connectionPopup != null)
		{
			connectionPopup.Hide();
		}
		GameController gameController = FindObjectOfType<GameController>();
		// The success popup appears only in the splash scene, where no GameController exists yet,
		// after the login buttons were shown and once Facebook reports logged in; its button leads
		// to OnLoginConfirmation.
		if (didShowLogin && FB.IsLoggedIn && confirmPopup != null && gameController == null)
		{
			ConfirmPopup.confirmType = ConfirmPopup.Type.FacebookSuccess;
			confirmPopup.confirmButton.GetComponentInChildren<Button>().onClick.AddListener(OnLoginConfirmation);
			confirmPopup.Show();
			AddSoundToButtons addSoundToButtons = FindObjectOfType<AddSoundToButtons>();
			if (addSoundToButtons != null)
			{
				addSoundToButtons.AddSoundToAllButtons (confirmPopup.gameObject);
			}
		}
	}
	
	void OnLoginConfirmation()
	{
		GameController gameController = FindObjectOfType<GameController>();
		HideLogin(0);
		// Loading fades in after 0.3 s, and the level load is delayed until that fade ends.
		loading.DOFade(1.0f, loginShowTime).SetDelay(0.3f);
		LoadGameLevel (loginShowTime + 0.3f);
	}

	public void ShowGame()
	{
		isHidden = true;
		GameController gameController = FindObjectOfType<GameController>();
		StartCoroutine(DelayedShowGame());
		loading.DOFade(0, loginShowTime).SetDelay(1.5f);
		// With cloudShowTime 2, the clouds show at 1 s and hide at 3 s, the start canvas goes at 3
		// s, and OnShowGameTransitionCompleted runs at 1 + 2·2 − 0 = 5 s.
		clouds.Invoke("Show", 1.0f);
		clouds.Invoke("Hide", clouds.cloudShowTime+1f);
		Invoke ("HideStartCanvas", clouds.cloudShowTime+1f);

		const float halfCloudTime = 0f;
		Invoke("OnShowGameTransitionCompleted", 1f + 2.0f * clouds.cloudShowTime - halfCloudTime);
	} 

	IEnumerator DelayedShowGame()
	{
		yield return new WaitForSeconds(0.1f);
		// InitializationTime is true only from the Prewarm call until 0.3 s after it.
		Singleton<CitizenController>.Instance.InitializationTime = true;
		Singleton<CitizenController>.Instance.Prewarm();
		yield return new WaitForSeconds(0.3f);
		Singleton<CitizenController>.Instance.InitializationTime = false;
	}

	void HideStartCanvas()
	{
		background.gameObject.SetActive(false);
	}

	void OnShowGameTransitionCompleted()
	{
		// Map music starts only if it is not already playing.
		if (!SoundManager.IsSoundPlaying(SoundClip.MapMusic))
		{
			SoundManager.PlaySound(SoundClip.MapMusic,true,true,1.0f);
		}

		GameController gameController = FindObjectOfType<GameController>();
		gameController.OnGameStart ();
		// The object is destroyed 0.1 s after the game starts.
		Invoke("Die", 0.1f);
	}

	public void EnableEverything(bool enabled)
	{
		background.gameObject.SetActive(enabled);
		login.gameObject.SetActive(enabled);
		loading.gameObject.SetActive(enabled);
		title.gameObject.SetActive(enabled);
		splashImage.gameObject.SetActive(enabled);
	}

	public void Die()
	{
		EnableEverything (false);

		// Textures of entries still held are unloaded before the object is destroyed.
		for(int i=0;i<images.Length;i++)
		{
			if (images[i] == null || images[i].image == null)
			{
				continue;
			}
			Resources.UnloadAsset(images[i].image.texture);
		}
		Destroy(gameObject);
	}

	public void InitComponents()
	{
		// Parse starts first, then the store, the quality check, and the question and game
		// downloads; QuestionManager and GameController must exist in the loaded scene.
		ParseManager.Init();
		StoreController.Init();
		QualityChanger.CheckQuality();
		FindObjectOfType<QuestionManager>().StartDownloading();
		FindObjectOfType<GameController>().StartDownloading();
	}

	void LoadSnowSetting()
	{
		// Fetches the same EnableSnow value as ShowLoading and clears isLoading when done, whether
		// or not the fetch failed.
		ParseConfig.GetAsync().ContinueWith(t =>
		                                    {
			if (t.IsFaulted)
			{
				Debug.LogError(t.Exception);
			}
			else
			{
				// we use this to decide, if we should use snow.
				ParseConfig config = t.Result;
				isToUseSnow = config.Get<bool>("EnableSnow");
			}
			isLoading =	false;
		});
	}
}
