/*
 * Runs the game's Google Mobile Ads: an interstitial requested at Start and replaced through
 * ResetInterstitial, a bottom smart banner, a native express ad placed by a screen-height
 * fraction, and a rewarded video. Banner events report visibility to the GameController through
 * SetDisplayAds, and interstitial open and close events mute or unmute sound and switch RandomFly
 * between gameplay and map. The rewarded video is the shared RewardBasedVideoAd instance, and its
 * events drive the _rewardAdIsLoaded, _isRewardAdLoading and _isRewarded flags. ShowRewardAd
 * stores the callbacks that OnRewardAdClosed later invokes; a failed load requests again at once,
 * and a close triggers a reload two seconds later.
 */
using UnityEngine;
using System;
using System.Collections;
using GoogleMobileAds.Api;

public class AdController : MonoBehaviour
{
	/// <summary>
	/// Filled lazily by the Controller property, so read it through that property rather than
	/// directly.
	/// </summary>
	private GameController _controller;
	private NativeExpressAdView _nativeExpressAdView;

	private string _nativeAdUnitId;
	/// <summary>
	/// Fraction of screen height used as the native ad's vertical centre; stored by
	/// LoadNativeBanner and read only when ShowNativeBanner first builds the view.
	/// </summary>
	private float _heightDelta; 

	private string _rewardAdUnitId = string.Empty;
	private string _lifeRewardAdUnitIdAndroid = "YOUR_LIFE_REWARD_AD_UNIT_ID_ANDROID";
	private string _lifeRewardAdUnitIdiOS = "YOUR_LIFE_REWARD_AD_UNIT_ID_IOS";
	private string _donutRewardAdUnitIdAndroid = "YOUR_DONUT_REWARD_AD_UNIT_ID_ANDROID";
	private string _donutRewardAdUnitIdiOS = "YOUR_DONUT_REWARD_AD_UNIT_ID_IOS";

	private RewardBasedVideoAd _rewardAd;
	/// <summary>
	/// Both callbacks are replaced on every ShowRewardAd call and invoked once each time a showing
	/// closes.
	/// </summary>
	private Action<bool> _rewardCallback;
	private Action _closeCallback;
	/// <summary>
	/// _rewardAdIsLoaded is true only between OnAdLoaded and the next ResetRewardAd;
	/// _isRewardAdLoading stops a second request from starting while one is in flight.
	/// </summary>
	private bool _rewardAdIsLoaded;
	private bool _isRewarded;
	private bool _isRewardAdLoading;
	/// <summary>
	/// Chooses which unit ResetRewardAd loads; the first load in LoadRewardAd always uses the life
	/// unit.
	/// </summary>
	private bool _isLifeReward = true;

	private void Start()
	{
		RequestAdMobInterstitial();
		LoadRewardAd();
	}

	public GameController Controller
	{
		get 
		{
			if (_controller == null)
			{
				_controller = FindObjectOfType<GameController>();
			}
			
			return _controller;
		}
	}

	public bool IsInterstitialLoaded
	{
		get
		{
			// Returns false instead of throwing when no interstitial has been created yet.
			return interstitial == null ? false : interstitial.IsLoaded();
		}
	}

	public bool IsInterstitialShown
	{
		get; private set;
	}
	
	/// <summary>
	/// Undoes OnIterstitialShown: unmutes sound, returns RandomFly to map state and clears
	/// IsInterstitialShown.
	/// </summary>
	protected void OnInterstitialClosed()
	{
		SoundManager.muteAll = false;
		
		Singleton<RandomFly>.Instance.OnGameplayLeave();
		IsInterstitialShown = false;
		
		if (Everyplay.IsRecording())
		{
			Everyplay.PauseRecording();
		}
	}
	
	protected void OnIterstitialShown()
	{
		SoundManager.muteAll = true;
		
		Singleton<RandomFly>.Instance.OnGameplayEnter();
		IsInterstitialShown = true;
		
		if (Everyplay.IsPaused())
		{
			Everyplay.ResumeRecording();
		}
	}
	private int showNumber;

	// AdMob Integration
	private InterstitialAd interstitial;
	private AdRequest request;
	private BannerView bannerView;


	// Public Methods	
	public void ShowGoogleInterstitial() {

			// Show is attempted only once the current request has finished loading; otherwise the
			// call does nothing and nothing is queued.
			if (interstitial.IsLoaded()) {
				interstitial.Show ();
			}
	}

	public void ResetInterstitial()
	{
		// The old ad is destroyed first because RequestAdMobInterstitial builds a new
		// InterstitialAd and subscribes fresh handlers to it.
		DestroyAdmobInterstitial ();
		RequestAdMobInterstitial ();
	}

	private void InitChartboost()
	{
		
	}

	private void CacheChartboostInterstitial()
	{
		
	}

	private void ShowChartboostInterstitial()
	{
		
	}

	#region Banner
	private string adBannerId
	{
		get
		{
			return "YOUR_BANNER_AD_UNIT_ID";
		}
	}

	public void ShowBanner()
	{
		// Any positive NoADs amount suppresses the banner entirely.
		if (StoreController.GetItemAmount (PurchaseType.NoADs) > 0) {
			Debug.LogWarning ("No ads purchased");
			return;
		}

		Debug.Log("SHOWING BANNER");

		ShowAdMobBanner();
	}

	public void HideBanner()
	{
		HideAdMobBanner();
	}

	void OnNativeAdLoaded(object sender, System.EventArgs args)
	{
		_nativeExpressAdView.Hide();
	}

	/// <summary>
	/// Only records the unit id and height fraction; no request is made until ShowNativeBanner.
	/// </summary>
	public void LoadNativeBanner(float heightDelta)
	{
		_nativeAdUnitId = "YOUR_NATIVE_AD_UNIT_ID";
		_heightDelta = heightDelta;
	}

	public void ShowNativeBanner()
	{
		// The first call builds and loads the view; later calls only show it again, so a later
		// change to _heightDelta has no effect.
		if (_nativeExpressAdView == null)
		{
			float dpi = 160.0f;
			string model = SystemInfo.deviceModel;

			// The model string must hold a comma followed by an integer, or the indexing or
			// int.Parse throws. Example: "iPad4,5" gives modelParts[0] "iPad4" and minor 5, inside
			// 4 to 9, so dpi stays 160; "iPad3,4" falls through to 132.
			if (model.Contains("iPad"))
			{
				string[] modelParts = model.Split(',');
				int minor = int.Parse(modelParts[1]);

				if (modelParts[0] == "iPad2" && minor >= 5 && minor <= 7)
				{
					dpi = 160.0f;
				}
				else if (modelParts[0] == "iPad4" && minor >= 4 && minor <= 9)
				{
					dpi = 160.0f;
				}
				else if (modelParts[0] == "iPad5" && minor >= 1  && minor <= 2)
				{
					dpi = 160.0f;
				}
				else 
				{
					dpi = 132.0f;
				}
			}
			else if (model.Contains("iPhone"))
			{
				string[] modelParts = model.Split(',');
				int minor = int.Parse(modelParts[1]);

				if (modelParts[0] == "iPhone7" && minor == 1)
				{
					dpi = 200.0f;
				}
				else if (modelParts[0] == "iPhone8" && minor == 2)
				{
					dpi = 200.0f;
				}
				else if (modelParts[0] == "iPhone9")
				{
					if (minor == 2 || minor == 4)
					{
						dpi = 200.0f;
					}
				}
			}

			// Scales pixel size to the chosen density: width 1536, Screen.dpi 264 and dpi 132 give
			// 1536 / 2 = 768.
			int adWidth = (int)(Screen.width / (Screen.dpi / dpi));
			int adHeight = (int)(Screen.height / (Screen.dpi / dpi));

			// The 280 by 132 ad is centred: x is half the width minus half the ad width (768 →
			// 244), and y is the height fraction minus half the ad height, so _heightDelta marks
			// the ad's centre.
			_nativeExpressAdView = new NativeExpressAdView(_nativeAdUnitId, new AdSize(280, 132), (int)((adWidth * 0.5f) - 140.0f), (int)((adHeight * _heightDelta) - 66));
			AdRequest requestNative = new AdRequest.Builder().Build();
			_nativeExpressAdView.LoadAd(requestNative);
		}
		else
		{
			_nativeExpressAdView.Show();
		}
	}

	public void HideNativeBanner()
	{
		if (_nativeExpressAdView != null)
		{
			_nativeExpressAdView.Hide();
		}
	}

	/// <summary>
	/// Handlers are subscribed only here; later reloads go through ResetRewardAd, which reuses them
	/// on the same shared instance.
	/// </summary>
	private void LoadRewardAd()
	{
		_isRewardAdLoading = true;
		_rewardAdUnitId = _lifeRewardAdUnitIdAndroid;

		AdRequest request = new AdRequest.Builder().Build();
		_rewardAd = RewardBasedVideoAd.Instance;
		_rewardAd.OnAdRewarded += this.OnRewarded;
		_rewardAd.OnAdFailedToLoad+= this.OnAdFailedToLoad;
		_rewardAd.OnAdLoaded+= this.OnAdLoaded;
		_rewardAd.OnAdOpening+= this.OnAdOpening;
		_rewardAd.OnAdClosed += this.OnRewardAdClosed;
		_rewardAd.LoadAd(request, _rewardAdUnitId);
	}

	private void ResetRewardAd()
	{
		_isRewardAdLoading = true;
		// Clearing the flag first keeps ShowRewardAd from showing until OnAdLoaded fires for the
		// new request.
		_rewardAdIsLoaded = false;

		Debug.Log("RESET REWARD AD");

		if (_isLifeReward)
		{
			_rewardAdUnitId = _lifeRewardAdUnitIdAndroid;
		}
		else
		{
			_rewardAdUnitId = _donutRewardAdUnitIdAndroid;
		}

		AdRequest request = new AdRequest.Builder().Build();
		_rewardAd.LoadAd(request, _rewardAdUnitId);
	}

	private void OnAdOpening(object sender, System.EventArgs args)
	{
		Debug.Log("ON AD OPENING!");
	}

	private void OnAdFailedToLoad(object sender, System.EventArgs args)
	{
		_isRewardAdLoading = false;

		Debug.Log("AD FAILED TO LOAD!");
		// ResetRewardAd sets the loading flag back to true right after it was cleared, starting a
		// new request at once.
		ResetRewardAd();
	}

	private void OnAdLoaded(object sender, System.EventArgs args)
	{
		_isRewardAdLoading = false;

		Debug.Log("AD IS LOADED!");
		_rewardAdIsLoaded = true;
	}

	private void OnRewarded(object sender, System.EventArgs args)
	{
		Debug.Log("ON REWARD AD SHOWN");

		// ShowRewardAd clears this before each showing, so it reports only the current one.
		_isRewarded = true;
	}

	private void OnRewardAdClosed(object sender, System.EventArgs args)
	{
		// The reward callback gets whether the reward event fired during this showing; closing
		// early gives false.
		if(_isRewarded)
		{
			Debug.Log("ON REWARD AD CLOSED");
		}
		_rewardCallback(_isRewarded);
		_closeCallback();

		// The reload is deferred to a coroutine rather than run inside the close event.
		StartCoroutine(OnRewardAdReload());
	}

	IEnumerator OnRewardAdReload()
	{
		// After two seconds, sound muted by ShowRewardAd is restored, and a new ad is requested
		// unless a request is already running.
		yield return new WaitForSeconds(2.0f);
		SoundManager.muteAll = false;

		if (!_isRewardAdLoading)
		{
			ResetRewardAd();
		}
	}

	/// <summary>
	/// Switches between life and donut units and reloads at once, discarding any loaded ad.
	/// </summary>
	public void SetRewardAdUnitId(bool isLife)
	{
		_isLifeReward = isLife;
		ResetRewardAd();
	}

	public void ShowRewardAd(bool isLife, Action<bool> callback, Action closeCallback)
	{
		// isLife only affects the next reload; the ad shown now is whichever one is already
		// loaded.
		_isLifeReward = isLife;

		// set is reward player get reward or not
		_isRewarded = false;

		// setup callback
		_rewardCallback = callback;
		_closeCallback = closeCallback;

		// Both the SDK check and the own flag must agree, so an ad loaded before a ResetRewardAd
		// is not shown.
		if (_rewardAd.IsLoaded() && _rewardAdIsLoaded)
		{
			SoundManager.muteAll = true;
			_rewardAd.Show();
		}
		else
		{
			Debug.Log("ON REWARD AD NOT LOADED");

			// When nothing is shown, the stored callbacks stay unused until a later showing
			// closes.
			if (!_isRewardAdLoading)
			{
				ResetRewardAd();
			}
		}
	}

	private void ShowAdMobBanner()
	{
		if (bannerView == null)
		{
			// Create a smart banner at the bottom of the screen.
			bannerView = new BannerView(adBannerId, AdSize.SmartBanner, AdPosition.Bottom);

			// Load a banner ad.
			AdRequest request = new AdRequest.Builder().Build();
			bannerView.LoadAd(request);

			// Loaded and opening mark ads displayed; closed and failed mark them hidden.
			// SetDisplayAds(true) is also called right away, before the load result arrives.
			bannerView.OnAdLoaded += HandleBannerViewShown;
			bannerView.OnAdOpening += HandleBannerViewShown;
			
			bannerView.OnAdClosed += HandleBannerViewClosed;
			bannerView.OnAdFailedToLoad += HandleBannerViewClosed;

			Controller.SetDisplayAds(true);
		}
		else
		{
			bannerView.Show();

			Controller.SetDisplayAds(true);
		}
	}
	
	private void HideAdMobBanner()
	{
		// With no banner created yet, the GameController's display flag is left unchanged.
		if (bannerView != null)
		{
			bannerView.Hide();
			Controller.SetDisplayAds(false);
		}
	}
	#endregion

	#region Interstitial
	private string adUnitId
	{
		get
		{
			return "YOUR_INTERSTITIAL_AD_UNIT_ID";
		}
	}
	
	private void RequestAdMobInterstitial()
	{
		// Each call creates a new ad and request stored in the fields, then subscribes the open
		// and close handlers to that ad.
		interstitial = new InterstitialAd (adUnitId);
		request = new AdRequest.Builder ().Build ();
		interstitial.LoadAd (request);
		interstitial.OnAdClosed += HandleAdClosed;
		interstitial.OnAdOpening += HandleAdOpened;
	}

	void HandleAdOpened (object sender, EventArgs e)
	{
		OnIterstitialShown ();
	}
	
	void HandleAdClosed (object sender, EventArgs e)
	{
		OnInterstitialClosed ();
	}

	void HandleBannerViewShown (object sender, EventArgs e)
	{
		Controller.SetDisplayAds (true);
	}
	
	void HandleBannerViewClosed (object sender, EventArgs e)
	{
		Controller.SetDisplayAds (false);
	}

	
	private void DestroyAdmobInterstitial()
	{
		if (interstitial != null) 
		{
			interstitial.Destroy();
		}

		CacheChartboostInterstitial();
	}
	
	private void ShowAdMobInterstitial()
	{
		if (interstitial.IsLoaded())
		{
			interstitial.Show();
		}
	}
	#endregion
}
