/*
 * Links the map screen to gameplay, ads, lives and challenges. StartGameWithLevel checks the level
 * cap, the demo limit, Facebook, connectivity, lives and a broken vehicle, then either hands the
 * current level to GameplayManager or shows the matching popup. OnLevelCompleted and OnLevelFailed
 * run after gameplay, updating progress, score and saved data and scheduling pending store or life
 * releases. canStartLevel is cleared when a completed level advances and restored by
 * AcceptStartLevel, which is passed as a delegate to MapLogic.GoToTheNextLevel or called from
 * OnTransitionFinished after a failure. UpdateMessages re-invokes itself every
 * messageUpdateInterval seconds, stopping on pause and restarting on resume.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Facebook.Unity;
using Parse;

public class MapAdapter : MonoBehaviour
{
	public float messageUpdateInterval = 10.0f;
	private MapLogic mapLogic;
	private PopupManager popups;
	private LivesCounter lifeCounter;
	public GraphicRaycaster mapGraphicRaycaster;
	/// <summary>
	/// Blocks starting a level while the map moves on; cleared in OnLevelCompleted, set again by
	/// AcceptStartLevel or whenever a challenge is active.
	/// </summary>
	private bool canStartLevel = true;
	
	public delegate void CarControlDelegate();
	private CarControlDelegate StartLevelDelegate;
	
	protected bool isLevelSuccess;

	[HideInInspector]
	public bool wasLifeLost;

	public AdController adController;
	
	#region Admin Stuff
	protected bool isAdmin;
	protected bool useSnow;
	public void CheckAdminFunctions()
	{
		if(!ParseManager.user.isDataLoaded)
			return;

		string myMail = ParseManager.user.GetData<string>("playerEmail");

		// The check is asynchronous: isAdmin is set later in the continuation, so
		// SetButtonsEnabled reads the result of an earlier call. A failed fetch hides every admin
		// button, and nothing here sets isAdmin back to false.
		ParseConfig.GetAsync().ContinueWith(t =>
		                                    {
			if (t.IsFaulted)
			{
				Debug.Log(t.Exception);
				for(int i = 0; i < buttons.Length; i++)
				{
					buttons[i].gameObject.SetActive(false);
				}
			}
			else
			{
				ParseConfig config = t.Result;
				
				var emails = config.Get<System.Collections.Generic.List<object>>("AdminEmails");

				for (int i = 0; i < emails.Count; i++)
				{
					// The comparison is exact and case-sensitive.
					if (myMail == emails[i].ToString())
					{
						isAdmin = true;
					}
				}
			}
		});
	}
	#endregion

	#region Game Flow
	public void StartGameWithLevel()
	{
		// Level 167 and above is past the end; from level 10 on, play requires the NoADs purchase,
		// otherwise the demo popup is shown.
		if (mapLogic.currentLevel >= 167)
		{
			popups.PopupShow(PopupType.Congratulations);
			return;
		}
		if (mapLogic.currentLevel >= 10 && StoreController.GetItemAmount (PurchaseType.NoADs) == 0)
		{
			popups.PopupShow(PopupType.EndOfDemo);
			return;
		}

		// && binds tighter than ||, so this holds when logged out, or when logged in and the user
		// has loaded.
		bool fbStatus =  FB.IsLoggedIn && FacebookController.isUserLoaded || !FB.IsLoggedIn;
		bool isWiFiReady = WiFiChecker.isReady;
		bool canPlay = LivesCounter.Instance.CanPlay();
		bool isCarBroken = ParseManager.user.IsBrokenVehicle(ParseManager.user.userData);
		
		if (Singleton<ChallengeController>.Instance.IsChallengeActive)
		{
			canStartLevel = true;
		}
		
		// A challenge on standby wins over a normal start and opens the challenge popup instead.
		if (canStartLevel && canPlay && isWiFiReady && fbStatus && !isCarBroken && Singleton<ChallengeController>.Instance.IsChallengeStandBy)
		{
			Singleton<ChallengeController>.Instance.OnChallengeNewPopup();
			adController.HideBanner();
		}
		else if (canStartLevel && canPlay && isWiFiReady && fbStatus && !isCarBroken)
		{
			CancelInvoke("UpdateMessages");
			
			mapGraphicRaycaster.enabled = false;
			
			PlayerPrefs.SetInt("levelWasStarted", 1);
			
			// Passes an action that resets the interstitial for non-paying players and reloads
			// challenge and citizen state, plus a function reporting whether friends' vehicles are
			// still loading.
			GameplayManager.instance.StartGameWithLevel(mapLogic.currentLevel, () => {
				
				if (StoreController.GetItemAmount (PurchaseType.NoADs) == 0)
				{
					adController.ResetInterstitial();
				}
				
				VehicleDatabase.instance.UpdateFriendsVehicles ();

				Singleton<ChallengeController>.Instance.Manager.Load();
				Singleton<CitizenController>.Instance.InitializationTime = true;
				Singleton<CitizenController>.Instance.ReleaseAll();
			}, () => {
				return VehicleDatabase.instance.IsGettingFriendsVehicles;
			});
			SoundManager.StopSound(SoundClip.MapMusic, true);
			Singleton<RandomFly>.Instance.OnGameplayEnter();
			adController.HideBanner();
		}
		else if (isCarBroken)
		{
			ParseUserData.BrokenVehicle brokenVehicle = ParseManager.user.GetBrokenVehicle (ParseManager.user.userData, ParseManager.user.GetData<string> ("selectedVehicle"));
			// Too few donuts for the recovery price opens the plain recovery popup; enough opens
			// the FB variant.
			if (Soomla.Store.StoreInventory.GetItemBalance (Soomla.Store.Example.SoomlaAssets.donuts.ItemId) < brokenVehicle.RecoveryDonutsPrice) {
				popups.PopupShow(PopupType.ChallengeVehicleRecovery);
			} else {
				popups.PopupShow(PopupType.ChallengeVehicleRecoveryFB);
			}
		}
		else if (!canPlay)
		{
			LivesPopup.reason = LivesPopup.ShowReason.OutOfLives;
			FindObjectOfType<PopupManager>().PopupShow(PopupType.LiveShop);
		}
		else if (!isWiFiReady)
		{  
			Debug.Log("---> no wifi, can't StartGameWithLevel()");
			Debug.Log("MAP ADAPTER CHECK CONNECTION");
			WiFiChecker.CheckConnection();	//we don't need popup until game will be started
			adController.HideBanner();
		}
	}
	
	// MAP -> NEXT
	public void OnNextPressed()
	{
		Singleton<CitizenController>.Instance.InitializationTime = true;
		Singleton<CitizenController>.Instance.ReleaseAll();
		
		OnLevelCompleted();
		
		StartCoroutine (CitizensInitialization ());
		
		FindObjectOfType<MapLocationManager>().UpdateLocations();
	}
	
	public void OnLevelCompleted()
	{
		SoundManager.StopSound(SoundClip.MapMusic, true);
		SoundManager.PlaySound(SoundClip.MapMusic, true, true);
		Singleton<RandomFly>.Instance.OnGameplayLeave();

		isLevelSuccess = true;
		
		// Only the first completion per transition advances. At 166 or above the level is fixed at
		// 167, so StartGameWithLevel then shows the congratulations.
		if (canStartLevel)
		{
			mapGraphicRaycaster.enabled = true;
			
			canStartLevel = false;
			
			if (mapLogic.currentLevel >= 166)
			{
				popups.PopupShow(PopupType.Congratulations);
				mapLogic.currentLevel = 167;
			}
			else
			{
				mapLogic.GoToTheNextLevel(StartLevelDelegate);
			}
		}

		if (FB.IsLoggedIn)
		{
			FacebookController.SetMyScore(mapLogic.currentLevel);
		}

		ParseManager.user.SetGameData (mapLogic.currentLevel, -1, -1, -1, LivesCounter.CurrentLife, true);

		new SMEvents.NextLevel (mapLogic.currentLevel).FireEvent ();
		
		FindObjectOfType<MapLocationManager>().UpdatePlayerLocation();
		
		wasLifeLost = false;
		
		UpdateMessages();

		// During a challenge the next level starts at once; otherwise pending store items are
		// released after 1.5 seconds.
		if(Singleton<ChallengeController>.Instance.IsChallengeActive)
		{
			StartGameWithLevel();
		}
		else
		{
			Invoke ("TryReleasePending", 1.5f);
		}
	}
	
	public void TryReleasePending()
	{
		// Skipped, not retried, when a popup is open.
		if (popups.activePopup == null)
		{
			StoreController.ReleasePending ();
		}
	}
	
	public void TryReleaseLives()
	{
		if (popups.activePopup == null)
		{
			LivesCounter.Instance.ReleasePending ();
		}
	}

	public IEnumerator CitizensInitialization()
	{
		// Citizens are prewarmed, then after 0.3 seconds the InitializationTime flag set by
		// OnNextPressed is cleared.
		Singleton<CitizenController>.Instance.Prewarm ();
		yield return new WaitForSeconds(0.3f);
		Singleton<CitizenController>.Instance.InitializationTime = false;
	}

	public void OnLevelFailed()
	{

		Debug.Log("LEVEL FAILED");
		SoundManager.StopSound(SoundClip.MapMusic, true);
		SoundManager.PlaySound(SoundClip.MapMusic, true, true);
		Singleton<RandomFly>.Instance.OnGameplayLeave();
		// Pending lives are released after the same 1.5-second delay, again only with no popup
		// open.
		Invoke("TryReleaseLives", 1.5f);
		
		mapLogic.OnLevelFailed();
		
		if (FB.IsLoggedIn)
		{
			FindObjectOfType<MapLocationManager>().UpdateFriendsLocations();
		}
		
		isLevelSuccess = false;
		
		wasLifeLost = true;
		
		UpdateMessages();
	}
	
	// when user clicked on "BUY"
	public void OpenLivesShop()
	{
		// Reason follows the life count: full gives GetMoreLives, zero or below gives OutOfLives,
		// anything else LostLife.
		if (LivesCounter.CurrentLife >= LivesCounter.MaxLives)
		{
			LivesPopup.reason = LivesPopup.ShowReason.GetMoreLives;
		}
		else if (LivesCounter.CurrentLife <= 0)
		{
			LivesPopup.reason = LivesPopup.ShowReason.OutOfLives;
		}
		else
		{
			LivesPopup.reason = LivesPopup.ShowReason.LostLife;
		}
		
		FindObjectOfType<PopupManager>().PopupShow(PopupType.LiveShop);
	}
	
	public Button[] buttons;
	
	public void OnTransitionFinished()
	{
		if (isLevelSuccess)
		{
			
		}
		else	// we went to next level if we succeed early
		{
			// Map input and level starts are restored here only after a failure, since a success
			// already passed AcceptStartLevel to MapLogic.
			mapGraphicRaycaster.enabled = true;
			
			AcceptStartLevel();
			
			if (LivesCounter.CurrentLife == 0)
			{
				LivesPopup.reason = LivesPopup.ShowReason.OutOfLives;
				FindObjectOfType<PopupManager>().PopupShow(PopupType.LiveShop);
			}
		}
		UpdateMessages ();

		Debug.Log ("ON TRANSITION FINISHED");
		WiFiChecker.CheckConnection ();
	}
	#endregion

	#region Challenge Methods
	public bool CheckDonutsForRecovery()
	{
		ParseUserData.BrokenVehicle brokenVehicle = ParseManager.user.GetBrokenVehicle (ParseManager.user.userData, ParseManager.user.GetData<string> ("selectedVehicle"));
		// Same balance test StartGameWithLevel uses to choose between the two recovery popups.
		if (Soomla.Store.StoreInventory.GetItemBalance (Soomla.Store.Example.SoomlaAssets.donuts.ItemId) >= brokenVehicle.RecoveryDonutsPrice) {
			return true;
		}
		return false;
	}

	public void ShowChallengeVehicleRecoveryFBPopup()
	{
		StartCoroutine(OnShowChallengeVehicleRecoveryFBPopup());
	}

	IEnumerator OnShowChallengeVehicleRecoveryFBPopup()
	{
		yield return new WaitForSeconds(2.0f);
		popups.PopupShow(PopupType.ChallengeVehicleRecoveryFB);
	}
	#endregion	

	#region SM
	
	public void ShowInterstitialAd()
	{
		// Interstitials are shown only to players without NoADs and outside an active challenge.
		if (StoreController.GetItemAmount (PurchaseType.NoADs) == 0 && !Singleton<ChallengeController>.Instance.IsChallengeActive)
		{
			adController.ShowGoogleInterstitial ();
		}
	}
	
	public void ShowAdBanner()
	{
		if (StoreController.GetItemAmount (PurchaseType.NoADs) == 0)
		{
			adController.ShowBanner ();
		}
	}
	
	public void HideAdBanner()
	{
		adController.HideBanner ();
	}

	public void LoadNativeBanner(float heightDelta)
	{
		adController.LoadNativeBanner (heightDelta);
	}
	
	public void ShowNativeBanner()
	{
		if (StoreController.GetItemAmount (PurchaseType.NoADs) == 0)
		{
			StartCoroutine(OnShowNativeBanner());
		}
	}

	IEnumerator OnShowNativeBanner()
	{
		// The native banner appears one second after the request.
		yield return new WaitForSeconds(1.0f);
		adController.ShowNativeBanner ();
	}

	public void HideNativeBanner()
	{
		adController.HideNativeBanner ();
	}

	public void SetRewardAdUnitId(bool isLife)
	{
		adController.SetRewardAdUnitId (isLife);
	}

	public void ShowRewardAd(bool isLife, Action<bool> callback, Action closeCallback)
	{
		adController.ShowRewardAd (isLife, callback, closeCallback);
	}
	#endregion
	
	public void SetButtonsEnabled()
	{
		CheckAdminFunctions();
		
		// Reads the isAdmin value left by an earlier asynchronous check.
		if(isAdmin)
		{
			for(int i = 0; i < buttons.Length; i++)
			{
				buttons[i].gameObject.SetActive(true);
			}
		}
	}
	
	public void MoveToEnd()
	{
		// Sets level 160 so OnLevelCompleted advances from there through GoToTheNextLevel, since
		// 160 is below 166.
		mapLogic.currentLevel = 160;
		OnLevelCompleted();
	}
	
	private void AcceptStartLevel()
	{
		mapLogic.isCarMoving = false;
		// SortObjects is called on MapLogic by name after 0.2 seconds.
		mapLogic.Invoke ("SortObjects", 0.2f);
		canStartLevel = true;
	}
	#region Messages
	
	public void UpdateMessages()
	{
		if (FB.IsLoggedIn)
		{
			FacebookController.LoadMessages();
		}
		
		// Cancelling first keeps a single pending invoke however many callers run this, so the
		// loop repeats every messageUpdateInterval seconds (10 by default).
		CancelInvoke("UpdateMessages");
		Invoke ("UpdateMessages", messageUpdateInterval);
	}
	#endregion
	
	#region Unity
	private void Awake()
	{
		if(GameplayManager.instance != null)
		{
			GameplayManager.instance.map = this;
		}
		
		mapLogic = FindObjectOfType<MapLogic>();
		popups = FindObjectOfType<PopupManager>();
		lifeCounter = FindObjectOfType<LivesCounter>();
		mapGraphicRaycaster = GetComponentInChildren<GraphicRaycaster>();
		
		StartLevelDelegate = AcceptStartLevel;
	}
	
	private void Start()
	{
	}
	#endregion
	
	#region Accessor
	private void OnApplicationPause(bool pause)
	{
		if (!pause)
		{
				// On resume, waiting Facebook messages open their popup, but only while a level
				// may be started.
				if (canStartLevel && FacebookController.displayMessagesCount > 0)
				{
					popups.PopupShow(PopupType.Messages);
				}
		}
		
		if (pause)
		{
			CancelInvoke("UpdateMessages");
		}
		else
		{
			CancelInvoke("UpdateMessages");
			UpdateMessages();
		}
	}
	#endregion
}
