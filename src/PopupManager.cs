/*
 * Creates, shows, tracks and destroys popups by PopupType. The first time a type is requested,
 * ShowPopup instantiates it from the popupsData prefab table and caches it in spawnedPopups.
 * DisplayPopup then makes it the activePopup and links the previous one through previousPopup.
 * When a popup finishes hiding, it calls OnPopupHidden, which destroys the popup and drops it from
 * the cache. That call may also unload unused textures or bring the banner back, and it schedules
 * release of pending store and lives items once nothing is active. CanDisplayPopup and
 * CanReleaseChallenge gate popups and challenges on game state, ads and open popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupManager : MonoBehaviour
{
	/// <summary>
	/// This field is static, so switching it off makes both gate checks fail for every manager
	/// instance.
	/// </summary>
	public static	bool		AllowPopups = true;

	public PopupData[] popupsData;

	public Popup activePopup;

	public GameController controller;
	public MapLogic map;
	public AdController adController;

	public VehicleDatabase vehicles;

	protected Dictionary<PopupType, Popup> spawnedPopups = new Dictionary<PopupType, Popup>();

	/// <summary>
	/// The search is linear and the first matching entry wins. Null means the type has no prefab,
	/// and ShowPopup then does nothing.
	/// </summary>
	protected GameObject GetPrefabForType(PopupType type)
	{
		for (int i = 0; i < popupsData.Length; i++)
		{
			if (popupsData[i].type == type)
			{
				return popupsData[i].prefab;
			}
		}

		return null;
	}

	private void Awake()
	{		
		vehicles = FindObjectOfType<VehicleDatabase>();
	}

	/// <summary>
	/// Every check must pass. It also refuses while challenges are pending, while an Everyplay
	/// popup is cached, or while Everyplay is recording.
	/// </summary>
	public bool CanDisplayPopup()
	{
		if (AllowPopups == false)
		{
			return false;
		}

		if (GameplayManager.instance.layoutManger.currentLayout != null)
		{
			return false;
		}
		
		if (activePopup != null)
		{
			return false;
		}
		
		if (adController.IsInterstitialShown)
		{
			return false;
		}

		if (!controller.isGameStarted)
		{
			return false;
		}

		if (ChallengeController.Instance.Manager.IsPendingChallenges)
		{
			return false;
		}
		
		if (IsPopupOpen(PopupType.EveryplayPopup))
		{
			return false;
		}

		if (Everyplay.IsRecording())
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// This differs from CanDisplayPopup in two ways. Any cached popup that hasn't been destroyed
	/// blocks it, not only the active one. Pending challenges and Everyplay are not checked here.
	/// </summary>
	public bool CanReleaseChallenge()
	{
		if (AllowPopups == false)
		{
			return false;
		}
		
		if (GameplayManager.instance.layoutManger.currentLayout != null)
		{
			return false;
		}

		if (activePopup != null)
		{
			return false;
		}
		
		if (adController.IsInterstitialShown)
		{
			return false;
		}

		if (!controller.isGameStarted)
		{
			return false;
		}
		
		if (IsAnyPopupOpen())
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The int is cast to PopupType with no range check before being shown.
	/// </summary>
	public void PopupDisplay(int type)
	{
		ShowPopup((PopupType) type);
	}
	
	public void PopupShow(PopupType type, float delay)
	{
		StartCoroutine(PopupShowCoroutine(type, delay));
	}

	/// <summary>
	/// WaitForSeconds uses scaled time, so a time scale of zero postpones the show for as long as
	/// it lasts.
	/// </summary>
	public IEnumerator PopupShowCoroutine(PopupType type, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		PopupShow(type);
	}

	//=== PUBLIC API
	public void PopupShow(PopupType type)
	{		
		// For the Everyplay popup with ads not removed, an interstitial that isn't loaded is reset
		// before the popup opens.
		if (type == PopupType.EveryplayPopup && StoreController.GetItemAmount(PurchaseType.NoADs) == 0 && !adController.IsInterstitialLoaded)
		{
			adController.ResetInterstitial();
		}

		ShowPopup(type);
	}

	protected void ShowPopup(PopupType type, float scale = 1f, bool showBlackout = true)
	{
		if (!controller.isGameStarted)
		{
			return;
		}
		
		if (type == PopupType.VehicleShop || type == PopupType.VehicleUnlock)
		{
			if (!VehicleDatabase.isLoaded)
			{
				Logger.Error("PopupManager.ShowPopup() - can't show Vehicle shop as VehicleDatabase is not loaded yet");
				return;
			}
		}
		
		// A cached entry whose object was destroyed compares equal to null under Unity's
		// overloaded ==, so it is removed and the type is instantiated again.
		if (spawnedPopups.ContainsKey(type) && spawnedPopups[type] == null)
			spawnedPopups.Remove(type);

		if (!spawnedPopups.ContainsKey(type))
		{
			GameObject prefab = GetPrefabForType(type);
			if (prefab == null)
			{
				return;
			}

			Popup thePopup = Instantiate(prefab).GetComponent<Popup>();
			spawnedPopups.Add(type, thePopup);

			thePopup.transform.SetParent(this.transform);
			thePopup.transform.localScale = Vector3.one;
			
			// root starts at zero scale, and the RectTransform offsets are zeroed so the popup
			// fills its anchors under this manager before Show tweens root up.
			thePopup.root.transform.localScale = Vector3.zero;
			(thePopup.transform as RectTransform).offsetMin = Vector2.zero;
			(thePopup.transform as RectTransform).offsetMax = Vector2.zero;
		}

		if (StoreController.GetItemAmount(PurchaseType.NoADs) == 0)
		{
		}

		if (type == PopupType.VehicleShop)
		{
			(spawnedPopups[type] as VehicleShopScreen).vehiclesData = vehicles;
		}

		DisplayPopup(spawnedPopups[type], scale, showBlackout);
	}

	protected void DisplayPopup(Popup popup, float scale, bool showBlackout = true, string title = "", string caption = "", float parameter = 0, Sprite image = null)
	{
		popup.manager = this;
		popup.transform.SetAsLastSibling();

		popup.scale = scale;
		popup.title = title;
		popup.caption = caption;
		popup.parameter = parameter;
		// previousPopup forms a chain. Opening A and then B sets B.previousPopup to A, and hiding
		// B through HidePopup makes A active again.
		popup.previousPopup = activePopup;

		// This replaces any earlier callback. Popup runs it once after the show tween and then
		// resets it to an empty action.
		popup.OnShowCompleteCallback = () =>
		{
			FindObjectOfType<AddSoundToButtons>().AddSoundToAllButtons(popup.gameObject);
		};

		activePopup = popup;
		popup.Show(showBlackout);
	}

	public void ShowInterstitialAds()
	{
		if (StoreController.GetItemAmount(PurchaseType.NoADs) == 0)
		{
			Debug.Log("ON EVERYPLAY INTERSTITIAL PLAY");
			adController.ShowGoogleInterstitial();
		}
	}

	public void OnPopupHidden(Popup popup)
	{
		PopupType type = popup.type;

		if (activePopup == popup)
		{
			activePopup = null;
		}

		// Pending releases are scheduled 0.2 s later, only when no popup is active, and never
		// after an Oops popup.
		if (activePopup == null && type != PopupType.Oops)
		{
			Invoke("TryReleasePending", 0.2f);
		}

		// unloadOnHide is read before Destroy. Removing the type from the cache means the next
		// request instantiates a fresh copy.
		bool shouldUnloadOnHide = popup.unloadOnHide;
		spawnedPopups.Remove(type);
		Destroy(popup.gameObject);

		if (shouldUnloadOnHide)
		{
			UnloadPopupTextures();
		}

		if (type == PopupType.CoinShop
			|| type == PopupType.HintShop
			|| type == PopupType.LiveShop
			|| type == PopupType.Messages
			|| type == PopupType.Settings
			|| type == PopupType.VehicleShop
			|| type == PopupType.AchievementsPopup
			|| type == PopupType.RateUs
			|| type == PopupType.WeeklyRank
			|| type == PopupType.DonutsShop
			|| type == PopupType.LivesShop
			|| type == PopupType.Achievements
			|| type == PopupType.Profile
			|| type == PopupType.TopRanks
			|| type == PopupType.DailyBonus
			|| type == PopupType.VehicleUnlock

			|| type == PopupType.MissileOpponent
			|| type == PopupType.MissileShop
			|| type == PopupType.MissileDetailPopup
		)
		{
			// The banner returns only when no popups remain cached, ads haven't been removed, the
			// current level is above 1, and there is no gameplay layout.
			if (spawnedPopups.Count == 0 && StoreController.GetItemAmount(PurchaseType.NoADs) == 0 && map.currentLevel > 1 && GameplayManager.instance.gameplayLayout == null)
			{
				adController.ShowBanner();
			}
		}
	}

	public void TryReleasePending()
	{
		// This is checked again because another popup may have opened during the 0.2 s delay.
		if (activePopup == null)
		{
			StoreController.ReleasePending(0.01f);
			LivesCounter.Instance.ReleasePending();
		}
	}

	public void HideActivePopup()
	{
		if (activePopup != null)
		{
			HidePopup(activePopup);
		}
	}

	public void HideAllPopups()
	{
		// activePopup is cleared at once, but each live popup leaves spawnedPopups only through
		// its own OnPopupHidden after its hide tween. Destroyed entries are collected first and
		// removed afterwards, because the dictionary can't change during the foreach.
		activePopup = null;
		List<PopupType> garbageItems = new List<PopupType>();

		foreach (KeyValuePair<PopupType, Popup> entry in spawnedPopups)
		{
			if (entry.Value != null)
			{
				entry.Value.Hide();
			}
			else
			{
				garbageItems.Add(entry.Key);
			}
		}

		for (int i = 0; i < garbageItems.Count; i++)
		{
			if (spawnedPopups.ContainsKey(garbageItems[i]))
			{
				spawnedPopups.Remove(garbageItems[i]);
			}
		}
	}

	public void HidePopupByType(PopupType type)
	{
		if (!spawnedPopups.ContainsKey(type) || spawnedPopups[type] == null)
			return;

		if (spawnedPopups[type] == activePopup)
		{
			HideActivePopup();
		}
		else
		{
			spawnedPopups[type].Hide();
		}
	}

	protected void HidePopup(Popup popup)
	{
		// Stepping back to previousPopup makes the popup below active again, and a popup that
		// points to itself is treated as having none.
		activePopup = popup.previousPopup;
		if (activePopup == popup)
		{
			activePopup = null;
		}

		popup.previousPopup = null;
		if (popup != null)
		{
			popup.Hide();
		}
	}

	public void MessagesButtonPressed()
	{
		MessagesPopup.OpenedByPlayer = true;
		PopupDisplay((int) PopupType.Messages);
	}

	public bool IsPopupOpen(PopupType type)
	{
		// Open means cached and not destroyed, so a popup still playing its hide tween counts as
		// open.
		if (spawnedPopups.ContainsKey(type) && spawnedPopups[type] != null)
			return true;

		return false;
	}

	public bool IsAnyPopupOpen()
	{
		foreach (KeyValuePair<PopupType, Popup> entry in spawnedPopups)
		{
			if (entry.Value != null)
			{
				return true;
			}
		}

		return false;
	}

	public void UnloadPopupTextures()
	{
		List<Texture> texturesToUnload = new List<Texture>();

		for (int i = 0; i < popupsData.Length; i++)
		{
			GameObject thePopup = popupsData[i].prefab;
			// Only prefabs whose type isn't cached are scanned. Sprites whose name contains
			// "button" are skipped, so their textures stay loaded.
			if (!spawnedPopups.ContainsKey(popupsData[i].type))
			{
				Image[] images = thePopup.GetComponentsInChildren<Image>(true);
				for (int j = 0; j < images.Length; j++)
				{
					if (images[j].sprite != null)
					{
						if (!images[j].sprite.name.Contains("button"))
						{
							texturesToUnload.Add(images[j].sprite.texture);
						}
					}
				}
			}
		}

		for (int i = 0; i < texturesToUnload.Count; i++)
		{
			Resources.UnloadAsset(texturesToUnload[i]);
		}
	}

	public void ShowRateUsPopup(int level)
	{
		if (Singleton<GameplayStatistics>.Instance.GetBoolValue(GameplayStatistics.SA_GameRatedId, "isGameRated"))
		{
			return;
		}

		// The prompt shows only at levels listed in RateUsPopup.LevelsToShow, and never once the
		// game is marked as rated.
		int index = Array.IndexOf(RateUsPopup.LevelsToShow, level);
		if (index < 0)
		{
			return;
		}

		if (CanDisplayPopup())
		{
			PopupDisplay((int)PopupType.RateUs);
		}
		else
		{
			// When blocked, DelayedRateUsShow retries every 0.5 s, with no limit, until
			// CanDisplayPopup passes.
			Invoke("DelayedRateUsShow", 0.5f);
		}
	}

	private void DelayedRateUsShow()
	{
		if (CanDisplayPopup())
		{
			PopupDisplay((int)PopupType.RateUs);
		}
		else
		{
			Invoke("DelayedRateUsShow", 0.5f);
		}
	}

	public Popup TryGetSpawnedPopup(PopupType ofType)
	{
		// The returned popup may already be destroyed, in which case it tests equal to null.
		if (spawnedPopups.ContainsKey(ofType))
			return spawnedPopups[ofType];
		else
			return null;
	}

	public void PendingShowPopup(PopupType type, Func<bool> condition)
	{
		StartCoroutine(PendingShowPopupCoroutine(type, condition));
	}

	private IEnumerator PendingShowPopupCoroutine(PopupType type, Func<bool> condition)
	{
		// The first check runs immediately, so a condition that is already true shows the popup in
		// the same frame the coroutine starts. After that the condition is polled once per second.
		while (!condition())
		{
			yield return new WaitForSeconds(1f);
		}
		
		PopupShow(type);
	}
}

[Serializable]
public class PopupData
{
	public string name;
	public PopupType type;
	public GameObject prefab;
}
