/*
 * Builds a profile popup for the current player, a friend or a bot, all read from one ParseObject
 * held in the static UserData along with Mode. ShowForUser resolves an id, sets both statics and
 * opens the popup. Show falls back to the current player when nothing was set, then runs
 * InitProfile, which fills info, performance and weekly ranks one frame apart and then waits for
 * the vehicle and achievement coroutines through their flags. UserData is cleared when that
 * sequence ends and again when the popup finishes hiding, so a later Show without ShowForUser
 * shows the player's own profile.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Parse;
using Gleed2D.InGame;
using DG.Tweening;
using Localization;
using WyrmTale;

public class ProfilePopup : Popup
{
	public enum ProfileMode
	{
		User,
		Friend,
		Random
	}

	public ScrollRect BaseScrollRect;

    [Header("Info")]
    public Image InfoPhoto;
    public Image InfoFlag;
    public Text InfoName;
    public LocalizedText InfoLevel;
    public LocalizedText InfoRank;

    [Header("Performance")]
    public Text PerformanceCorrect1;
    public Text PerformanceCorrect2;
    public Image PerformanceCorrectDiagram;
    public Text PerformanceWrong1;
    public Text PerformanceWrong2;
    public Image PerformanceWrongDiagram;
    public Text PerformanceTime1;
    public Text PerformanceTime2;
    public Image PerformanceTimeDiagram;
    public float ValuesAnimationDuration = 5.0f;

    [Header("Ranks")]
    public GameObject RanksInviteLayout;
    public GameObject RanksContentLayout;
    public Image Place1Image;
    public Image Place2Image;
    public Image Place3Image;
    public Text Place1Text;
    public Text Place2Text;
    public Text Place3Text;

    [Header("Vehicles")]
    public GameObject VehicleItemPrefab;
    public ScrollRect VehicleList;
    public ToggleGroup VehicleToggleGroup;

    [Header("Achievements")]
    public ProgressBar AchievementsProgress;
    public GameObject AchievementItemPrefab;
    public RectTransform AchievementList;
    public RectTransform Separator;

    /// <summary>
    /// Shared with the static ShowForUser, which fills it before the popup is opened; null means
    /// "show the current player".
    /// </summary>
    public static ParseObject UserData;
    private static List<ParseUserData.BrokenVehicle> _brokenVehicles;
	public static ProfileMode Mode = ProfileMode.User;

	/// <summary>
	/// Set by the vehicle and achievement coroutines when they finish; InitProfile polls them to
	/// run the two lists one after the other.
	/// </summary>
	private bool _vehiclesInit = false;
	private bool _achievementsInit = false;

	private VehicleDatabase _vehicleDB;

	public override void Show(bool showBlackout)
    {
		if (UserData == null)
		{
			UserData = ParseManager.user.userData;
			Mode = ProfileMode.User;
		}

		// Scrolling stays off while the show animation plays and is turned back on in
		// OnShowComplete.
		BaseScrollRect.vertical = false;
		VehicleList.horizontal = false;

		StartCoroutine(InitProfile());

        base.Show(showBlackout);
    }

	/// <summary>
	/// Each yield moves the next section to a later frame, so the setup cost is spread out instead
	/// of landing in one frame.
	/// </summary>
	IEnumerator InitProfile()
	{
		InitProfileInfo();

		yield return null;

		InitProfilePerformance();

		yield return null;

		InitProfileRanks();

		yield return null;

		StartCoroutine(InitProfileVehicles());

		while (!_vehiclesInit)
		{
			yield return null;
		}

		StartCoroutine(InitProfileAchievements());

		while (!_achievementsInit)
		{
			yield return null;
		}

		// Cleared here so the next Show starts from the current player unless ShowForUser sets a
		// profile again.
		UserData = null;
	}

	protected override void OnShowComplete()
	{
		base.OnShowComplete();

		BaseScrollRect.vertical = true;
		VehicleList.horizontal = true;
	}

    void InitProfileInfo()
    {
        // The stored level is zero-based, so 0 is shown as level 1.
        int level = ParseManager.user.GetData<int>(UserData, "gameplayLevel") + 1;
        string userFbId = ParseManager.user.GetData<string>(UserData, "playerFacebookId");
        string userName = VehicleDatabase.Instance.GetNameForUser(UserData, Mode == ProfileMode.Random);
        
		// Stays -1 when no rule below applies, which hides the rank line; a found rank is
		// zero-based and shown as rank + 1.
		int rank = -1;

		if (Mode == ProfileMode.User && Ranks.Instance.AllTimeRanks.Count >= 10)
		{
			rank = Ranks.Instance.GetUserPlace(Ranks.Instance.AllTimeRanks);
        }
		else if (Mode == ProfileMode.Random)
		{
			rank = Ranks.Instance.GetUserPlace(UserData);
        }
		else if (Mode == ProfileMode.Friend && Ranks.Instance.AllTimeRanks.Count >= 10)
		{
			// A friend missing from the list gives the default entry, whose index is -1.
			var userRank = Ranks.Instance.AllTimeRanks.FirstOrDefault((RankItemData i) => { return i.Id == userFbId; });
			rank = Ranks.Instance.AllTimeRanks.IndexOf(userRank);
        }

		Sprite photo;
		
		// Photos are looked up by the Parse object id when the own player is not logged in to
		// Facebook or the stored Facebook id is missing or "N/A", and by the Facebook id
		// otherwise.
		if ((!Facebook.Unity.FB.IsLoggedIn && Mode == ProfileMode.User) || string.IsNullOrEmpty(userFbId) || userFbId == "N/A")
		{
			photo = FacebookController.GetImageForId(UserData.ObjectId);
        }
		else
		{
			photo = FacebookController.GetImageForId(userFbId);
        }

		Sprite flag = FlagsManager.Instance.GetFlagForUser(UserData);

        InfoName.text = userName;
        InfoLevel.TextComponent.text = LocalizationManager.Instance.GetLocalizedString("level") + ": " + level;

		if (rank >= 0)
		{
            InfoRank.TextComponent.text = LocalizationManager.Instance.GetLocalizedString("all_time_ranking") + ": " + (rank + 1);
		}
		else
		{
            InfoRank.gameObject.SetActive(false);
        }
		
		if (photo != null)
		{
            InfoPhoto.sprite = photo;
            InfoPhoto.gameObject.SetActive(true);
        }
		else
		{
            InfoPhoto.gameObject.SetActive(false);
        }

		if (flag != null)
		{
            InfoFlag.sprite = flag;
            InfoFlag.gameObject.SetActive(true);
        }
		else
		{
            InfoFlag.gameObject.SetActive(false);
        }
    }

    void InitProfilePerformance()
    {
		int totalquestions = GameplayStatistics.Instance.GetIntValue("Q_AnsweredTotal", UserData);

		// With no answers the divisor becomes int.MaxValue, so every ratio below comes out as
		// about 0 instead of a division by zero.
		if (totalquestions <= 0)
		{
			totalquestions = int.MaxValue;
        }

		int numcorrectquestions = GameplayStatistics.Instance.GetIntValue("Q_AnsweredCorrect", UserData);
		int numwrongquestions = GameplayStatistics.Instance.GetIntValue("Q_AnsweredWrong", UserData);
		// The stored time value is divided by the answer count; with int.MaxValue as divisor it is
		// about 0.
		float averagetime = GameplayStatistics.Instance.GetFloatValue("Q_AverageTime", UserData) / totalquestions;

        float percentCorrectQuestions = Mathf.Clamp01(numcorrectquestions / (float)totalquestions);
        float percentWrongQuestions = Mathf.Clamp01(numwrongquestions / (float)totalquestions);
        // 30 seconds fills the time diagram; e.g. 15 s gives 0.5, and anything over 30 is clamped
        // to 1.
        float percentAverageTime = Mathf.Clamp01(averagetime / 30.0f);

        // All counters tween from 0 over ValuesAnimationDuration after a 0.5 s delay; e.g. 40
        // correct of 50 gives 0.8, shown as "80%" and "(40)".
        DOTween.To(x => { PerformanceCorrect1.text = (int)(x * 100.0f) + "%"; }, 0.0f, percentCorrectQuestions, ValuesAnimationDuration).SetDelay(0.5f);
        DOTween.To(x => { PerformanceCorrect2.text = "(" + ((int)x) + ")"; }, 0.0f, numcorrectquestions, ValuesAnimationDuration).SetDelay(0.5f);
        DOTween.To(x => { PerformanceCorrectDiagram.fillAmount = x; }, 0.0f, percentCorrectQuestions, ValuesAnimationDuration).SetDelay(0.5f);

        DOTween.To(x => { PerformanceWrong1.text = (int)(x * 100.0f) + "%"; }, 0.0f, percentWrongQuestions, ValuesAnimationDuration).SetDelay(0.5f);
        DOTween.To(x => { PerformanceWrong2.text = "(" + ((int)x) + ")"; }, 0.0f, numwrongquestions, ValuesAnimationDuration).SetDelay(0.5f);
        DOTween.To(x => { PerformanceWrongDiagram.fillAmount = x; }, 0.0f, percentWrongQuestions, ValuesAnimationDuration).SetDelay(0.5f);

        DOTween.To(x => { PerformanceTime1.text = x.ToString("F1"); }, 0.0f, averagetime, ValuesAnimationDuration).SetDelay(0.5f);
        DOTween.To(x => { PerformanceTimeDiagram.fillAmount = x; }, 0.0f, percentAverageTime, ValuesAnimationDuration).SetDelay(0.5f);
    }

    void InitProfileRanks()
    {
		Debug.Log("PROFILE MODE: " + Mode);

		// The own player with fewer than 10 weekly rank entries gets the invite layout instead of
		// the places.
		if (Mode == ProfileMode.User && Ranks.Instance.WeeklyRanks.Count < 10)
		{
            RanksInviteLayout.SetActive(true);
            RanksContentLayout.SetActive(false);
            return;
        }

		Ranks.WeeklyData weekData;

		if (Mode == ProfileMode.Random)
		{
			// A bot has no weekly data, so all three places are 0 and none of them is shown as
			// earned.
			weekData = new Ranks.WeeklyData();
			weekData.WeeklyPlace1 = 0;
            weekData.WeeklyPlace2 = 0;
            weekData.WeeklyPlace3 = 0;
		}
		else
		{
			weekData = Ranks.Instance.GetWeeklyData(UserData);
		}

		if (weekData == null)
		{
            RanksInviteLayout.SetActive(true);
            RanksContentLayout.SetActive(false);
            return;
        }

		// Each place over zero swaps its image and the frame around its text back to their default
		// material and shows the count; places at 0 keep the material set on them.
		if (weekData.WeeklyPlace1 > 0)
		{
			Place1Image.material = Place1Image.defaultMaterial;
			Place1Text.text = weekData.WeeklyPlace1.ToString();
			var frameImage = Place1Text.transform.parent.gameObject.GetComponent<Image>();
			frameImage.material = frameImage.defaultMaterial;
		}

		if (weekData.WeeklyPlace2 > 0)
		{
			Place2Image.material = Place2Image.defaultMaterial;
			Place2Text.text = weekData.WeeklyPlace2.ToString();
			var frameImage = Place2Text.transform.parent.gameObject.GetComponent<Image>();
			frameImage.material = frameImage.defaultMaterial;
        }

		if (weekData.WeeklyPlace3 > 0)
		{
			Place3Image.material = Place3Image.defaultMaterial;
			Place3Text.text = weekData.WeeklyPlace3.ToString();
			var frameImage = Place3Text.transform.parent.gameObject.GetComponent<Image>();
			frameImage.material = frameImage.defaultMaterial;
        }
    }

	protected override void OnHideComplete()
	{
		base.OnHideComplete();

		UserData = null;
	}

    IEnumerator InitProfileVehicles()
    {
		_vehiclesInit = false;
        // Hands the outer scroll rect to the inner ScrollRectEx, so the nested vehicle list can
        // work with the page's vertical scroll.
        VehicleList.GetComponentInChildren<ScrollRectEx>().parent = BaseScrollRect.transform as RectTransform;
		VehicleList.horizontal = false;
		
        var map = UnityEngine.Object.FindObjectOfType<MapLogic>();
        var purchasedVehicles = GetPurchasedVehicles();

		// The broken-vehicle list is only loaded for the player's own profile; InitVehicleItem
		// reads it only in that same case.
		if (UserData == ParseManager.user.userData)
		{
            _brokenVehicles = ParseManager.user.GetBrokenVehicles();
        }

		for (int i = 0, n = purchasedVehicles.Length; i < n; i++)
		{
            // Ids with no entry in the vehicle database are skipped.
            var v = VehicleDB.GetVehicleWithId(purchasedVehicles[i]);

			if (v == null)
			{
				continue;
			}

            var item = InitVehicleItem(v);
            item.Map = map;

            // One vehicle item is created per frame.
            yield return null;
        }

		_vehiclesInit = true;
    }

	/// <summary>
	/// Creates one vehicle tile under the list content and joins it to the shared toggle group. On
	/// the own profile the selected vehicle is switched on and broken vehicles show recovery
	/// progress. On other profiles the tile cannot be toggled.
	/// </summary>
	VehicleItem InitVehicleItem(VehicleEntry v)
	{
		var go = Instantiate(VehicleItemPrefab);
		var rt = go.transform as RectTransform;
		var vScript = go.GetComponent<VehicleItem>();
		rt.SetParent(VehicleList.content);
		rt.localScale = Vector3.one;
		go.GetComponentInChildren<Toggle>().group = VehicleToggleGroup;
		
		vScript.id = v.id;
		vScript.entry = v;
		
		vScript.vehicleImage.sprite = v.imageDown;
		vScript.nameLabel.text = v.name;

		vScript.purchaseButton.gameObject.SetActive(false);
		vScript.newLabel.gameObject.SetActive(false);
		vScript.lockIcon.gameObject.SetActive(false);

		if (UserData == ParseManager.user.userData)
		{
			if (v.id == ParseManager.user.GetSelectedVehicle())
			{
                vScript.background.isOn = true;
            }
		}
		else
		{
			vScript.background.interactable = false;
		}
		
		vScript.isBroken = false;
		if (UserData == ParseManager.user.userData)
		{
			var item = _brokenVehicles.FirstOrDefault((ParseUserData.BrokenVehicle vc) => { return vc.VehicleId == vScript.entry.id; });

			if (item != null)
			{
				// Remaining recovery time; a negative value means recovery is over and the vehicle
				// counts as not broken.
				float seconds = (float)(item.RecoveryTime - ParseUserData.Now()).TotalSeconds;

				if (seconds < 0)
				{
					vScript.isBroken = false;
					seconds = 0.0f;
				}
				else
				{
					// Fraction of recovery done; e.g. 150 s left of a 600 s recovery gives 1 −
					// 150/600 = 0.75.
					float progressValue = 1.0f - (seconds / item.RecoveryDurationSeconds);
					vScript.Progress.ShowProgress(progressValue, progressValue);
					vScript.isBroken = true;
				}
			}
		}

		ShowHardcodedShadows(vScript, v);
		return vScript;
	}

	/// <summary>
	/// Only the two vehicle ids below have a shadow slot on the item; it is left alone when the
	/// entry has no shadow sprite or the item has no matching image.
	/// </summary>
	public void ShowHardcodedShadows(VehicleItem item, VehicleEntry v)
	{
		if (v.imageShadowDown == null)
		{
			return;
		}

		if (v.id == "a_hotairballoon")
		{
			if (item.BalloonShadow == null)
			{
				return;
			}

			item.BalloonShadow.sprite = v.imageShadowDown;
			item.BalloonShadow.gameObject.SetActive(true);
		}

		if (v.id == "a_spaceship")
		{
			if (item.SpaceshipShadow == null)
			{
				return;
			}

			item.SpaceshipShadow.sprite = v.imageShadowDown;
			item.SpaceshipShadow.gameObject.SetActive(true);
		}
	}

    IEnumerator InitProfileAchievements()
    {
		_achievementsInit = false;

		List<Achievement> achievements;

		// The own player uses its user achievements list; friends and bots get a freshly generated
		// list.
		if (Mode == ProfileMode.User)
		{
			achievements = AchievementManager.Instance.GetUserAchievementsList();
        }
		else
		{
			achievements = AchievementManager.Instance.GenerateAchievementsList();
        }

        var ownedAchievements = AchievementManager.Instance.GetOwnedAchievementsList(UserData);

		// For a bot, each rule is evaluated against its data and any result of 1 or more counts as
		// owned, on top of the owned list. Ownership is then matched by Id rather than by object.
		if (Mode == ProfileMode.Random)
		{
			for (int i = 0, n = achievements.Count; i < n; i++)
		    {
                var achievement = achievements[i];
				achievement.UserData = UserData;
			    
				if (achievement.CheckRule(achievement) >= 1.0f)
				{
				    ownedAchievements.Add(achievement);
			    }
			}

			for (int i = 0, n = achievements.Count; i < n; i++)
			{
                var achievement = achievements[i];
				achievement.UserData = UserData;

				if (ownedAchievements.Any((Achievement x) => { return x.Id == achievement.Id; }))
				{
	                achievement.Unlocked = true;
                }
				else
				{
                    achievement.Unlocked = false;
                }

                InitAchievementItem(achievement);

			    yield return null;
			}
		}
		else
		{
			for (int i = 0, n = achievements.Count; i < n; i++)
			{
                var achievement = achievements[i];
                achievement.UserData = UserData;

                // Friends and the own player use List.Contains, which compares with the
                // Achievement type's equality.
                if (ownedAchievements.Contains(achievement))
				{
                    Debug.Log(achievement.Id);
					achievement.Unlocked = true;
				}
				else
				{
					achievement.Unlocked = false;
				}

			    InitAchievementItem(achievement);

                yield return null;
			}
	    }

		InitSeparators(achievements.Count);

        // Share of owned achievements; e.g. 12 owned of 48 gives 0.25.
        var achievementProgress = ownedAchievements.Count / (float)achievements.Count;

        AchievementsProgress.ShowProgress(achievementProgress, 0.0f, () => {}, 0.1f);

		_achievementsInit = true;
    }

	AchievementScreenItem InitAchievementItem(Achievement a)
	{
		var go = Instantiate(AchievementItemPrefab);
		var rt = go.transform as RectTransform;
		var item = go.GetComponent<AchievementScreenItem>();
		rt.SetParent(AchievementList);
		rt.localScale = Vector3.one;
		
        if (UserData != ParseManager.user.userData)
		{
            item.FriendAchievement = true;
        }

        item.OpenUnlockedOnly = true;
        item.Init(a);

		return item;
	}

    /// <summary>
    /// Places one separator between each pair of grid rows. Rows = ceil(count / columns), e.g. 10
    /// achievements in 4 columns give 3 rows. The template stays under the first row, and the loop
    /// adds copies for i = 1 to rows − 3, each one cell height lower. With 3 rows that gives the
    /// template plus one copy, two separators in all.
    /// </summary>
    protected void InitSeparators(int achievementsCount)
    {
        var grid = AchievementList.GetComponent<GridLayoutGroup>();
        var linesCount = Mathf.CeilToInt((float)achievementsCount / grid.constraintCount);

        // The template sits one cell height below the top, raised by 10 units.
        Separator.anchoredPosition = new Vector2(Separator.anchoredPosition.x, - grid.cellSize.y + 10.0f);

		var rtOffsetMax = Separator.offsetMax;
		var rtOffsetMin = Separator.offsetMin;

		for (int i = 1, n = linesCount - 1; i < n; i++)
		{
			var instance = Instantiate(Separator.gameObject);
			var rt = instance.GetComponent<RectTransform>();
			rt.SetParent(AchievementList);
			rt.localScale = Vector3.one;

			// Copies take the template's offsets before their anchored position is set, so they
			// keep its size.
			rt.offsetMax = rtOffsetMax;
		    rt.offsetMin = rtOffsetMin;
			rt.anchoredPosition = new Vector2(Separator.anchoredPosition.x, Separator.anchoredPosition.y - grid.cellSize.y * i);
		}
    }

    /// <summary>
    /// Found in the scene on first use and cached in _vehicleDB.
    /// </summary>
    private VehicleDatabase VehicleDB
    {
        get
        {
            if (_vehicleDB == null)
            {
				_vehicleDB = UnityEngine.Object.FindObjectOfType<VehicleDatabase>();
            }

            return _vehicleDB;
        }
    }

    private string[] GetPurchasedVehicles()
    {
        var p = ParseManager.user.GetData<string>(UserData, "purchasedVehicles");

		// An empty value, or one equal to the key name itself, is treated as an empty JSON object
		// before the "vehicles" array is read.
		if (string.IsNullOrEmpty(p) || p == "purchasedVehicles")
		{
			p = "{}";
		}

        var json = new JSON();
        json.serialized = p;

        return json.ToArray<string>("vehicles");
    }

	public void OnFacebookPressed()
    {
        GameController gc = FindObjectOfType<GameController>();
        gc.OnLoginButtonPressed();
    }

    /// <summary>
    /// Resolves an id in this order: the own Facebook id, a friend's Facebook id with rank data, a
    /// friend object id, then a bot by Facebook id or object id. If a lookup finds no data the
    /// method returns without opening anything. Otherwise it sets Mode and UserData and opens the
    /// popup, whose Show reads them.
    /// </summary>
    public static void ShowForUser(string fbId)
    {
		if(fbId == ParseManager.user.GetData<string>("playerFacebookId"))
		{
			UserData = ParseManager.user.userData;
			Mode = ProfileMode.User;
		}
		else if(FacebookController.GetFriendsIds().Contains(fbId))
		{
			var friendObj = Ranks.Instance.GetFriendData(fbId);

			if (friendObj == null)
			{
				return;
			}

			Mode = ProfileMode.Friend;
			UserData = friendObj;
		}
		else if(VehicleDatabase.Instance.GetDataForFriends().Count(p => p.ObjectId == fbId) > 0)
		{
			var friendObj = VehicleDatabase.Instance.GetDataForFriends().FirstOrDefault(p => p.ObjectId == fbId);
            
			if (friendObj == null)
			{
				return;
			}
			
			Mode = ProfileMode.Friend;
			UserData = friendObj;
		}
		else
		{
			var randomObj = 
				BotsManager.Instance.Bots.FirstOrDefault(p => 
			                                         (ParseManager.user.GetData<string>(p, "playerFacebookId") == fbId) || 
			                                         (p.ObjectId == fbId));
            
			if (randomObj == null)
			{
				return;
			}
			
			Mode = ProfileMode.Random;
			UserData = randomObj;
		}

        UnityEngine.Object.FindObjectOfType<PopupManager>().PopupShow(PopupType.Profile);
	}
}
