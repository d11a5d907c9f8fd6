/*
 * Keeps the player's record as one Parse object (userData) and reads and writes its fields through
 * the string keys declared below. LoadUserData requests the server clock and starts a coroutine
 * that finds the record by device id, or creates and saves a default one, then refreshes device,
 * push and country fields. When the record carries a Facebook id, or the SDK reports a login,
 * UpdateDataWithFacebook picks one record among those saved under that id. It deletes the rest and
 * then notifies the GameController once GameControllerLoaded becomes true. Set* methods change the
 * in-memory object, and most then call SaveUserData, which saves asynchronously. Static helpers
 * keep an hour offset and a clock reading from the server so Now() and the date conversions follow
 * server time, and broken vehicles are kept as one JSON string field.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine.SocialPlatforms;
using System.Threading.Tasks;

public class ParseUserData : MonoBehaviour
{
	#region	Userdata fields
	/// <summary>
	/// Null until LoadUserDataCoroutine finds or creates a record; while null, GetData returns
	/// defaults and SetData and SaveUserData do nothing.
	/// </summary>
	public ParseObject userData;
	/// <summary>
	/// Cleared at the start of LoadUserData, OnUserLogin and UpdateDataWithFacebook, and set once
	/// the record in use is settled; GetSelectedVehicle falls back to the default vehicle while it
	/// is false.
	/// </summary>
	public bool isDataLoaded { get; protected set; }
	/// <summary>
	/// Polled every frame by the WaitForGameControllerInit coroutines; each resets it to false
	/// after notifying, so it must be set true again before a later notification can go out.
	/// </summary>
	public bool GameControllerLoaded = false;

	/// <summary>
	/// Serialized to and from JSON with JsonUtility and stored as a string under
	/// friendsPositionsId.
	/// </summary>
	public class RelativeFriendsPositions
	{
		public string[] FriendsBehind;
		public string[] FriendsAhead;

		public RelativeFriendsPositions(string[] friendsBehind, string[] friendsAhead)
		{
			FriendsBehind = friendsBehind;
			FriendsAhead = friendsAhead;
		}
	}

	/// <summary>
	/// Each constant is a field name in the Parse record; changing a value makes reads and writes
	/// use a different server field, so data already saved under the old name is no longer seen.
	/// </summary>
	public const string deviceId = "deviceId";
	public const string deviceTypeId = "deviceType";
	public const string deviceNameId = "deviceName";
	public const string pushUserId = "oneSignalId";
	public const string fbId = "playerFacebookId";
	public const string emailId = "playerEmail";
	public const string birthdayId = "playerBirthdate";
	public const string nameId = "playerName";
	public const string nameLowercaseId = "playerNameLowercase";
	public const string guestAvatarId = "guestAvatar";
	public const string countryId = "country";
	public const string genderId = "gender";
	public const string languageId = "language";
	public const string languageSelectedId = "languageSelected";
	public const string purchasesId = "purchases";
	public const string levelId = "gameplayLevel";
	public const string coinsId = "gameplayCoins";
	public const string hintsId = "gameplayHints";
	public const string donutsId = "gameplayDonuts";
	public const string livesId = "gameplayLives";
	public const string skippedQuestionsId = "skippedAndWrongQuestions";
	public const string answeredQuestionsId = "answeredQuestions";
	public const string didLoginId = "isFacebookLoggedIn";
	public const string didFeedId = "isFacebookSHared";
	public const string didLikeId = "isFacebookLiked";
	public const string didFollowId = "isTwitterLiked";
	public const string didTweetId = "isTwitterShared";
	public const string didLikeASId = "isFacebookASLiked";
	public const string didFollowASId = "isTwitterASLiked";
	public const string didInstaSMId = "isInstaFollowedSM";
	public const string didInstaASId = "isInstaFollowedAS";
	public const string didRate = "isGameRated";
	public const string invitedId = "InvitedFbFriendsID";
	public const string pendingId = "PendingFbFriendsID";
	public const string lastLoginId = "lastlogin";
	public const string lastBirthdayId = "lastBirthday";
	public const string daysId = "consecutiveDaysLogin";
	public const string vehiclesID = "purchasedVehicles";
	public const string selectedVehicleId = "selectedVehicle";
	public const string brokenVehiclesId = "brokenVehicles";
	public const string livesUpdatedId = "lastLivesUpdated";
	public const string livesResoreStartId = "livesRestoreStart";
	public const string unlimitedLivesId = "lastUnlimitedLivesPurchase";
	public const string maxLivesId = "maxLives";
	public const string achievementsId = "AchievementsUnlocked";
	public const string friendsPositionsId = "RelativeFriendsPositions";

	/// <summary>
	/// Placeholder written for fields with no real value; the birthday and Facebook id checks treat
	/// it like an empty string.
	/// </summary>
	public const string nonGivenId = "N/A";	

	#endregion

	/// <summary>
	/// Read only by CreateData when a new record is built: an empty nickname becomes "Guest" plus a
	/// random number, and gender 1 maps to "male", any other value to "female".
	/// </summary>
	public static string ChosenNickname = string.Empty;
	public static int ChosenAvatarId = 0;
	public static int ChosenGender = 1;
	public int UserMaxLives 
	{
		get { return GetData<int>(maxLivesId); }
	}
	public int UserLives 
	{
		get { return GetData<int>(livesId); }
	}
	public T GetData<T>(string key)
	{
		return GetData<T>(userData, key);
	}
	/// <summary>
	/// Returns default(T) when the record is null, the key is absent or TryGetValue fails, so a
	/// missing int reads as 0, a bool as false, a string as null and a DateTime as
	/// DateTime.MinValue.
	/// </summary>
	public T GetData<T>(ParseObject data, string key)
	{
		if (data == null)
		{
			return default(T);
		}
		if (data.TryGetValue(key, out T result))
		{
			return result;
		}
		return default(T);
	}

/// <summary>
///  Sets data on this component's user.
/// 
/// <para> <br/> Use this method only
/// if you are sure that you need this userdata to be set on the logged in player.</para>
/// </summary>
	public void SetData<T>(string key, T value)
	{
		SetData(userData, key, value);
	}
	/// <summary>
	/// Only changes the in-memory object; nothing reaches the server until SaveUserData runs.
	/// </summary>
	public void SetData<T>(ParseObject data, string key, T value)
	{
		if (data == null)
		{
			return;
		}
		data[key] = value;
	}

	#region Let's be safe all data setting goes through this
	public void SetPersonalData(
		string facebookid, string email, string birthday, string name, 
		string deviceType, string deviceName, string gender)
	{              
		SetData(fbId, facebookid);
		SetData(emailId, email);
		// A stored birth date is kept: the new one is written only when the stored value is null,
		// empty or the N/A placeholder.
		if (birthday != string.Empty)
		{
			if (GetData<string>(birthdayId) == null || 
				GetData<string>(birthdayId) == string.Empty ||
				GetData<string>(birthdayId) == nonGivenId)
			{
				Debug.LogWarning("No birthday data");
				SetData(birthdayId, birthday);
			}
		}
		SetData(genderId, gender);
		SetData(nameId,	name);
		SetData(deviceTypeId, deviceType);
		SetData(deviceNameId, deviceName);
		SaveUserData();
	}
	/// <summary>
	/// A value of -1 (the default) leaves that field unchanged, and level only ever rises; for
	/// example with stored level 5, SetGameData(3, 100) keeps level 5 and sets coins to 100.
	/// </summary>
	public void SetGameData(int level, int coins = -1, int hints = -1, int donuts = -1, int lives = -1, bool saveImmediately = true)
	{
		//Level is the player's highest level. When he goes back a level, he goes back the same amount in coins and hints, but the level stays the same
		if (GetData<int>(levelId) < level)
		{
			SetData(levelId, level);
		}
		if (coins >= 0)
		{
			SetData(coinsId, coins);
		}
		if (hints >= 0)
		{
			SetData(hintsId, hints);
		}			
		if (donuts >= 0)
		{
			SetData(donutsId, donuts);
		}			
		if (lives >= 0)
		{
			// The lives timestamp moves, in server time via Now(), only when the count actually
			// changes, so rewriting the same value keeps the old timestamp.
			if (lives != GetData<int>(livesId))
			{
				SetData(livesUpdatedId, Now());
			}
			SetData(livesId, lives);
		}
		if (saveImmediately)
		{
			SaveUserData();			
		}
	}
	public void SetSkippedQuestions(string skipped)
	{
		SetData(skippedQuestionsId, skipped);
		SaveUserData();			
	}	
	public void SetAnsweredQuestions(string answered)
	{
		SetData(answeredQuestionsId, answered);
		SaveUserData();			
	}
	/// <summary>
	/// Each flag goes through SetSocialAction, so passing false never clears a flag that is already
	/// true on the record.
	/// </summary>
	public void SetSocailData(bool didLogin, bool didLike, bool didFeed = false, bool didFollow = false, bool didTweet = false, bool didLikeAS = false, bool didFollowAS = false, bool didInstaSM = false, bool didInstaAS = false)
	{
		SetSocialAction(didLoginId, didLogin);
		SetSocialAction(didLikeId, didLike);
		SetSocialAction(didFeedId, didFeed);
		SetSocialAction(didFollowId, didFollow);
		SetSocialAction(didTweetId, didTweet);
		SetSocialAction(didLikeASId, didLikeAS);
		SetSocialAction(didFollowASId, didFollowAS);
		SetSocialAction(didInstaSMId, didInstaSM);
		SetSocialAction(didInstaASId, didInstaAS);
		SaveUserData();
	}
	public void SetInvites(string invites)
	{
		SetData(invitedId, invites);
		SaveUserData();
	}
	public void SetPendingInvites(string invites)
	{
		SetData(pendingId, invites);
		SaveUserData();
	}
	public void SetDayStreak(int days, DateTime lastLogin)
	{
		SetData(daysId, days);
		SetData(lastLoginId, lastLogin);
		SaveUserData();
	}
	/// <summary>
	/// Writes only true values, which makes every social flag one-way.
	/// </summary>
	public void SetSocialAction(string key, bool effect)
	{
		if (effect)
		{
			SetData(key, effect);
		}
	}
	/// <summary>
	/// Passing saveImmediately false lets a caller group several writes and save once afterwards.
	/// </summary>
	public void SetMaxLives(int maxLives, bool saveImmediately = true)
	{
		SetData(maxLivesId, maxLives);
		if (saveImmediately)
		{
			SaveUserData();					
		}
	}
	public void SetLastUnlimitedPurchase(DateTime purchaseTime, bool saveImmediately = true)
	{
		SetData(unlimitedLivesId, purchaseTime);
		if (saveImmediately)
		{
			SaveUserData();					
		}
	}
	public void SetLivesRestoreStart(DateTime livesRestoreStart, bool saveImmediately = true)
	{
		SetData(livesResoreStartId, livesRestoreStart);
		if (saveImmediately)
		{
			SaveUserData();					
		}
	}
	/// <summary>
	/// Shifts the value into server time before storing; GetDateTimeData with its default
	/// toLocalTime shifts it back, while the other DateTime setters here store values unchanged.
	/// </summary>
	public void SetDateTimeData(string id, DateTime dateTime)
	{
		SetData(id, ToServerTime(dateTime));
		SaveUserData();		
	}
	public void SetLastBirthdayRewardDate(DateTime birthdayRewardDate)
	{
		SetData(lastBirthdayId, birthdayRewardDate);
		SaveUserData();
	}
	/// <summary>
	/// True when serverToday has the month and day of playerBirthdate (Facebook's "MM/DD/YYYY" or
	/// "MM/DD") and lastBirthday shows no reward in serverToday's year. birthday is this year's
	/// birthday, or next year's once it has passed; MinValue when no birth date is known.
	/// </summary>
	public bool IsBirthdayToday(DateTime serverToday, out DateTime birthday)
	{
		// Assigned first so every false return, including a failed parse, leaves birthday as
		// MinValue.
		birthday = DateTime.MinValue;
		DateTime birthDate;
		// A null, empty or N/A birth date fails this parse and the method returns false.
		if (!DateTime.TryParseExact(GetData<string>(birthdayId), new string[] { "M/d/yyyy", "M/d" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out birthDate))
		{
			return false;
		}
		// A 29 February birthday falls on 1 March in other years.
		birthday = new DateTime(serverToday.Year, 1, 1).AddMonths(birthDate.Month - 1).AddDays(birthDate.Day - 1);
		// A birthday already past this year moves to next year; with server date 10 June 2024 and
		// birth date 3/15 the result is 15 March 2025 and the method returns false.
		if (birthday < serverToday.Date)
		{
			birthday = new DateTime(serverToday.Year + 1, 1, 1).AddMonths(birthDate.Month - 1).AddDays(birthDate.Day - 1);
		}
		// A missing reward date reads as MinValue, year 1, so it never blocks; a reward recorded
		// in the server's current year does.
		return birthday == serverToday.Date && GetData<DateTime>(lastBirthdayId).Year != serverToday.Year;
	}
	public void SetVehicles(string vehicles)
	{
		SetData(vehiclesID, vehicles);
		SaveUserData();
	}
	public void SetSelectedVehicle(string vehicle)
	{
		// Skips the save when the vehicle is already selected.
		if (vehicle == GetData<string>(selectedVehicleId))
		{
			return;
		}
		SetData(selectedVehicleId, vehicle);
		SaveUserData();
	}
	public string GetSelectedVehicle()
	{
		// Before loading finishes the stored value may not exist yet, so the database default is
		// returned.
		if (!isDataLoaded)
		{
			return VehicleDatabase.DefaultVehicleId;
		}
		return GetData<string>(selectedVehicleId);
	}
	#endregion
	/// <summary>
	/// Fills the given object with the same fields as CreateData, but uses the supplied name,
	/// level, vehicles, achievements and question statistics, and uses the numeric id as the object
	/// id in string form. It does not save.
	/// </summary>
	public void CreateBotData(
	ParseObject data,
	int id,
	string name, 
	string gender,
	string selectedVehicle,
	int gAvatarId, string country, int gameplayLevel, 
	string vehicleIds, int answeredQuestionsCount, int failedQuestionsCount, int totalQuestionsCount, float qAverageTime,
	string achievements)
	{
		data.ObjectId = id + string.Empty;
		data[deviceId] = nonGivenId;
		data[deviceTypeId] = nonGivenId;
		data[deviceNameId] = nonGivenId;
		data[pushUserId] = nonGivenId;
		data[fbId] = nonGivenId;
		data[emailId] = nonGivenId;
		data[birthdayId] = nonGivenId;
		data[countryId] = country;
		data[languageId] = nonGivenId;
		data[languageSelectedId] = false;
		data[levelId] = gameplayLevel;
		data[coinsId] = 0;
		data[hintsId] = 0;
		data[livesId] = 3;
		data[skippedQuestionsId] = string.Empty;
		data[GameplayStatistics.Q_AnsweredTotal] = totalQuestionsCount;
		data[GameplayStatistics.Q_AnsweredCorrect] = answeredQuestionsCount;
		data[GameplayStatistics.Q_AnsweredWrong] = failedQuestionsCount;
		data[GameplayStatistics.Q_AverageTime] = qAverageTime;
		data[didLoginId] = false;
		data[didLikeId] = false;
		data[didFeedId] = false;
		data[didFollowId] = false;
		data[didTweetId] = false;
		data[didLikeASId] = false;
		data[didFollowASId] = false;
		data[didInstaSMId] = false;
		data[didInstaASId] = false;
		data[didRate] = false;
		data[invitedId] = "{}";
		data[pendingId] = "{}";
		data[lastLoginId] = DateTime.MinValue;
		data[lastBirthdayId] = DateTime.MinValue;
		data[daysId] = 0;
		data[vehiclesID] = vehicleIds;
		data[selectedVehicleId] = selectedVehicle;
		data[livesUpdatedId] = DateTime.MinValue;
		data[unlimitedLivesId] = DateTime.MinValue;
		data[maxLivesId] = 3;
		data[livesResoreStartId] = DateTime.MinValue;
		data[GameplayStatistics.Q_AllTimeRankPosition] = -1;
		data[guestAvatarId] = gAvatarId;
		data[nameId] = name;
		data[genderId] = gender;
		data[achievementsId] = achievements;
	}
	/// <summary>
	/// Builds a new record from device info, the found region (N/A if none), the current locale and
	/// the static Chosen* choices. It does not save; LoadUserDataCoroutine saves it right after
	/// with validate false.
	/// </summary>
	protected void CreateData()
	{
		userData = new ParseObject(ParseManager.USERS_CLASS_NAME);
		userData[deviceId] = SystemInfo.deviceUniqueIdentifier;
		userData[deviceTypeId] = SystemInfo.deviceModel;
		userData[deviceNameId] = SystemInfo.deviceName;
		userData[pushUserId] = nonGivenId;
		userData[fbId] = nonGivenId;
		userData[emailId] = nonGivenId;
		userData[birthdayId] = nonGivenId;
		userData[countryId] = RegionFinder.RegionFound? RegionFinder.Region: nonGivenId;
		userData[languageId] = Localization.LocalizationManager.Instance.Locale;
		userData[languageSelectedId] = false;
		userData[levelId] = 0;
		userData[coinsId] = 0;
		userData[hintsId] = 0;
		userData[livesId] = 3;
		userData[skippedQuestionsId] = string.Empty;
		userData[didLoginId] = false;
		userData[didLikeId] = false;
		userData[didFeedId] = false;
		userData[didFollowId] = false;
		userData[didTweetId] = false;
		userData[didLikeASId] = false;
		userData[didFollowASId] = false;
		userData[didInstaSMId] = false;
		userData[didInstaASId] = false;
		userData[didRate] = false;
		userData[invitedId] = "{}";
		userData[pendingId] = "{}";
		userData[lastLoginId] = DateTime.MinValue;
		userData[lastBirthdayId] = DateTime.MinValue;
		userData[daysId] = 0;
		userData[vehiclesID] = nonGivenId;
		userData[selectedVehicleId] = VehicleDatabase.DefaultVehicleId;
		userData[livesUpdatedId] = DateTime.MinValue;
		userData[unlimitedLivesId] = DateTime.MinValue;
		userData[maxLivesId] = 3;
		userData[livesResoreStartId] = DateTime.MinValue;
		userData[GameplayStatistics.Q_AllTimeRankPosition] = -1;
		userData[guestAvatarId] = ChosenAvatarId;
		userData[nameId] = string.IsNullOrEmpty(ChosenNickname) ? "Guest" + UnityEngine.Random.Range(0, 65535)
																: ChosenNickname; 
		userData[genderId] = ChosenGender == 1? "male" : "female";
	}
	/// <summary>
	/// Does nothing when userData is null, and then continueWith is never invoked. With validate
	/// true the current device id is written under deviceIdToValidate before saving. The callback
	/// receives the finished save task whether or not it faulted.
	/// </summary>
	public void SaveUserData(bool validate = true, Action<Task> continueWith = null)
	{
		if (userData != null)
		{
			if (validate)
			{
				if (userData.ContainsKey("deviceIdToValidate"))
				{
					userData["deviceIdToValidate"] = SystemInfo.deviceUniqueIdentifier;
				}
				else
				{
					userData.Add("deviceIdToValidate", SystemInfo.deviceUniqueIdentifier);
				}
			}
			userData.SaveAsync().ContinueWith(t => {
				continueWith?.Invoke(t);
			});			
		}
	}
	/// <summary>
	/// Requests the server clock without waiting for it, then loads the record for this device's
	/// unique identifier.
	/// </summary>
	public void LoadUserData()
	{
		isDataLoaded = false;
		GetCurrentDayTimeOnServer();
		StartCoroutine(LoadUserDataCoroutine(SystemInfo.deviceUniqueIdentifier));
	}
	public void OnUserLogin(string facebookid)
	{
		isDataLoaded = false;
		StartCoroutine(UpdateDataWithFacebook(facebookid));
	}

	/// <summary>
	/// Polls the query task once per frame instead of blocking the main thread.
	/// </summary>
	protected IEnumerator LoadUserDataCoroutine(string id)
	{
		var query = ParseObject.GetQuery(ParseManager.USERS_CLASS_NAME).WhereMatches(deviceId, id);
		var queryComplete = query.FindAsync();
		while (!queryComplete.IsCompleted)
		{
			yield return null;
		}
		if (queryComplete.Exception != null)
		{
			Debug.LogError(queryComplete.Exception);
		}
		if (queryComplete.Exception == null)
		{
			// If several records match the device id, the last one returned is used.
			foreach (ParseObject x in queryComplete.Result)
			{ //there should be just only one
				userData = x;
			}
		}
		// A record is created only when the query succeeded and found nothing; after a failed
		// query with no record in memory, the method ends and isDataLoaded stays false.
		if (queryComplete.Exception == null && userData == null)
		{
			CreateData();
			SaveUserData(validate: false);
		}
			if (userData != null)
			{
				#region Get a ton data to .User in case it changed
				// These refreshes change only the in-memory record; on the guest path nothing here
				// saves them.
				SetData(deviceId, SystemInfo.deviceUniqueIdentifier);
				SetData(pushUserId, PlayerPrefs.GetString("PlayerID"));
				if (RegionFinder.RegionFound)
				{
					SetData(countryId, RegionFinder.Region);
				}
				#endregion

				string fb = GetData<string>(fbId);
				// Records tied to a Facebook id, or a session the SDK already reports as logged
				// in, go through the merge coroutine; only the guest branch marks loading done
				// here.
				if (fb != string.Empty && fb != nonGivenId)
				{
					StartCoroutine(UpdateDataWithFacebook(fb));
				}
				else if (Facebook.Unity.FB.IsLoggedIn)
				{	// User did login, but did nothing until login completed
					StartCoroutine(UpdateDataWithFacebook(Facebook.Unity.AccessToken.CurrentAccessToken.UserId));
				}
				else 
				{	// Guest user
					isDataLoaded = true;
					StartCoroutine(WaitForGameControllerInit());
				}
			}
	}
	/// <summary>
	/// Waits for GameControllerLoaded, then finds the GameController in the scene and calls
	/// OnUserDataUpdated; the flag is reset so the next wait needs a new signal.
	/// </summary>
	private IEnumerator WaitForGameControllerInit()
	{
		while (!GameControllerLoaded)
		{
			yield return null;
		}
		GameController gameController = FindObjectOfType<GameController>();
		gameController.OnUserDataUpdated();
		GameControllerLoaded = false;
	}
	/// <summary>
	/// Same wait as above, but calls OnFirstLogin instead.
	/// </summary>
	private IEnumerator WaitForGameControllerInitFirstLogin()
	{
		while (!GameControllerLoaded)
		{
			yield return null;
		}
		GameController gameController = FindObjectOfType<GameController>();
		gameController.OnFirstLogin();
		GameControllerLoaded = false;
	}

	#region Let's just update all when the user logs in, because we need to
	/// <summary>
	/// Waits until some record is in memory. For the N/A placeholder id nothing else happens and
	/// isDataLoaded stays false. Otherwise it finds every record saved under the id and starts from
	/// the current userData. It keeps whichever record has the higher level, and on equal levels
	/// the one updated later. For example, with current level 4 and found records A and B at level
	/// 6, B updated later, B is kept.
	/// </summary>
	protected IEnumerator UpdateDataWithFacebook(string facebookid)
	{
		isDataLoaded = false;
		while (userData == null)
		{
			yield return new WaitForEndOfFrame();
		}
		if (facebookid != nonGivenId)
		{
			var query = ParseObject.GetQuery(ParseManager.USERS_CLASS_NAME).WhereEqualTo(fbId, facebookid);
			var queryComplete = query.FindAsync();
			while (!queryComplete.IsCompleted)
			{
				yield return null;
			}
			// Starting from the in-memory record makes it a candidate, so the record being played
			// can win the comparison.
			ParseObject actualData = userData; // theoretically working with id mismatch
			if (queryComplete.Exception == null)
			{
				foreach (ParseObject x in queryComplete.Result)
				{ //there should be just only one	
					if (actualData == null)
					{
						actualData = x; // doesn't matter what do we attach here, it will be checked for id-mismatch later
					}
					else	//Leave the one with higher level
					{
						if (x.Get<int>(levelId) > actualData.Get<int>(levelId))
						{
							actualData = x;
						}
						else	//If level is the same, leave the one changed last
						{							
							if (x.Get<int>(levelId) == actualData.Get<int>(levelId))
							{
								if (x.UpdatedAt > actualData.UpdatedAt)
								{
									actualData = x;
								}
							}
						}
					}
				}
			}
			else
			{
				Debug.LogError(queryComplete.Exception);
			}
			if (actualData != null)
			{
				while (userData == null)
				{
					yield return new WaitForEndOfFrame();
				}
				// Each found record that is neither the chosen one nor the current one is deleted;
				// on a failed query the empty array skips this loop.
				foreach (ParseObject x in queryComplete.Exception == null ? queryComplete.Result : new ParseObject[0])
				{ //there should be just only one	
					//Delete duplicates
					if (x.ObjectId != actualData.ObjectId && x.ObjectId != userData.ObjectId)
					{
						x.DeleteAsync();	// who cares about whoever stored data before?
					}
				}
				// The current record is deleted too when another record was chosen; these
				// deletions run without being awaited.
				if (actualData.ObjectId != userData.ObjectId)
				{
					userData.DeleteAsync();	// who cares about whoever stored data before?
				}
				// Device, push and country fields are refreshed on the chosen record before it is
				// saved below.
				userData = actualData;
				SetData(deviceId, SystemInfo.deviceUniqueIdentifier);
				SetData(pushUserId, PlayerPrefs.GetString("PlayerID"));
				if (RegionFinder.RegionFound)
				{
					SetData(countryId, RegionFinder.Region);
				}
				isDataLoaded = true;
				string fb = GetData<string>(fbId);
				// A chosen record with a Facebook id triggers OnUserDataUpdated; otherwise the
				// chosen record is the local one with no id stored, and OnFirstLogin runs instead.
				if (fb != string.Empty && fb != nonGivenId)
				{
					StartCoroutine(WaitForGameControllerInit());
				}
				else
				{
					Debug.LogWarning("ParseUserData.UpdateUserDataWithFacebook() Local data seem to be more actual");
					isDataLoaded = true;
					StartCoroutine(WaitForGameControllerInitFirstLogin());
				}
			}
			// There is no data for this facebook id, it's most likely a guest
			else if (queryComplete.Exception == null)
			{
				Debug.LogWarning("ParseUserData.UpdateUserDataWithFacebook() No data for this facebook");
				isDataLoaded = true;
				StartCoroutine(WaitForGameControllerInitFirstLogin());
			}				
			// Saved without writing deviceIdToValidate.
			SaveUserData(validate: false);
			isDataLoaded = true;
		}
	}
	#endregion
	public bool didLogin
	{
		get { return GetData<bool>(didLoginId); }
	}
	/// <summary>
	/// Returns the last login stored by SetDayStreak, or MinValue when userData is null or nothing
	/// was stored.
	/// </summary>
	public DateTime lastUpdate 
	{
		get
		{
			if (userData == null)
			{
				Debug.LogWarning("ParseUserData.lastUpdate -> No user data, returing min date");
				return DateTime.MinValue;
			}
			if (GetData<DateTime>(lastLoginId) != DateTime.MinValue)
			{
				return GetData<DateTime>(lastLoginId);
			}
			else
			{
				return DateTime.MinValue;
			}
		}
	}

	public DateTime GetDateTimeData(string key, bool toLocalTime = true)
	{
		// With toLocalTime true the stored server time is shifted back by the hour offset, which
		// suits values written through SetDateTimeData.
		DateTime result = GetData<DateTime>(key);
		if (toLocalTime)
		{
			return FromServerTime(result);
		}
		return result;
	}

	public void SetRelativeFriendsPositions(string[] friendsBehind, string[] friendsAhead)
	{
		// The arrays are stored as one JSON string and saved right away.
		string relativeFriendsPositionsJson = JsonUtility.ToJson(new RelativeFriendsPositions(friendsBehind, friendsAhead));
		SetData(friendsPositionsId, relativeFriendsPositionsJson);
		SaveUserData();
	}
	public void GetRelativeFriendsPositions(out string[] friendsBehind, out string[] friendsAhead)
	{
		// Empty arrays are the result whenever the stored JSON yields no object.
		friendsBehind = new string[0];
		friendsAhead = new string[0];
		string relativeFriendsPositionsJson = GetData<string>(friendsPositionsId);
		RelativeFriendsPositions relativeFriendsPositions = JsonUtility.FromJson<RelativeFriendsPositions>(relativeFriendsPositionsJson);
		if (relativeFriendsPositions == null)
		{
			return;
		}
		friendsBehind = relativeFriendsPositions.FriendsBehind;
		friendsAhead = relativeFriendsPositions.FriendsAhead;
	}

	// Broken cars

	[Serializable]
	public class BrokenVehicle
	{
		public string VehicleId;
		public int RecoveryDurationSeconds;
		public int RecoveryDonutsPrice;
		[SerializeField]
		private string _recoveryTime;
		/// <summary>
		/// The string uses the current culture's "G" format in both directions, and a failed parse
		/// yields DateTime.MinValue, which counts as already recovered.
		/// </summary>
		public DateTime RecoveryTime
		{
			get
			{
				DateTime result;
				DateTime.TryParse(_recoveryTime, out result);
				return result;
			}
			set { _recoveryTime = value.ToString("G"); }
		}
		/// <summary>
		/// With this constructor the recovery time is the current Now(), so such an entry is
		/// dropped the next time SetBrokenVehicles prunes the list.
		/// </summary>
		public BrokenVehicle()
		{
			VehicleId = string.Empty;
			RecoveryDurationSeconds = 0;
			RecoveryTime = Now();
			RecoveryDonutsPrice = 0;
		}

		public BrokenVehicle(string vehicleId, int recoveryDurationSeconds, int donutsRecoveryPrice)
		{
			VehicleId = vehicleId;
			RecoveryDurationSeconds = recoveryDurationSeconds;
			// Recovery time is Now() plus the duration; for example 600 seconds gives ten minutes
			// from now on the server-adjusted clock.
			RecoveryTime = Now().AddSeconds(recoveryDurationSeconds);
			RecoveryDonutsPrice = donutsRecoveryPrice;
		}
	}
	/// <summary>
	/// Wrapper class, because JsonUtility cannot serialize a bare list as the top-level value.
	/// </summary>
	[Serializable]
	public class BrokenVehicles
	{
		public List<BrokenVehicle> BrokenVehiclesList = new List<BrokenVehicle>();
	}
	public List<BrokenVehicle> GetBrokenVehicles()
	{
		return GetBrokenVehicles(userData);
	}
	/// <summary>
	/// Returns a new list on each call, so changing it alters nothing on the record until the list
	/// is written back.
	/// </summary>
	public List<BrokenVehicle> GetBrokenVehicles(ParseObject playerData)
	{
		if (playerData == null)
		{
			return new BrokenVehicles().BrokenVehiclesList;
		}
		string jsonBrokenVehicles = GetData<string>(playerData, brokenVehiclesId);
		BrokenVehicles brokenVehiclesCollection = JsonUtility.FromJson<BrokenVehicles>(jsonBrokenVehicles);
		if (brokenVehiclesCollection == null)
		{
			return new List<BrokenVehicle>();
		}
		return brokenVehiclesCollection.BrokenVehiclesList;
	}
	/// <summary>
	/// Replaces any entry with the same vehicle id and writes the list to the given record. It does
	/// not drop recovered entries and does not save.
	/// </summary>
	public ParseObject AddBrokenVehicle(ParseObject playerData, BrokenVehicle bVehicle)
	{
		List<BrokenVehicle> brokenVehicles = GetBrokenVehicles(playerData);
		brokenVehicles.RemoveAll(v => v.VehicleId == bVehicle.VehicleId);
		brokenVehicles.Add(bVehicle);
		BrokenVehicles collection = new BrokenVehicles();
		collection.BrokenVehiclesList = brokenVehicles;
		string jsonBrokenVehicles = JsonUtility.ToJson(collection);
		SetData(playerData, brokenVehiclesId, jsonBrokenVehicles);
		return playerData;
	}
	/// <summary>
	/// Goes through SetBrokenVehicles, so entries whose recovery time has passed are dropped as
	/// well; no save is made.
	/// </summary>
	public void AddBrokenVehicle(BrokenVehicle brokenVehicle)
	{
		List<BrokenVehicle> brokenVehicles = GetBrokenVehicles();
		brokenVehicles.RemoveAll(v => v.VehicleId == brokenVehicle.VehicleId);
		brokenVehicles.Add(brokenVehicle);
		SetBrokenVehicles(brokenVehicles);
	}
	public void RemoveBrokenVehicle(string vehicleId)
	{
		List<BrokenVehicle> brokenVehicles = GetBrokenVehicles();
		brokenVehicles.RemoveAll(v => v.VehicleId == vehicleId);
		SetBrokenVehicles(brokenVehicles);
	}
	private void SetBrokenVehicles(List<BrokenVehicle> vehicles)
	{
		SetBrokenVehicles(userData, vehicles);
	}
	private void SetBrokenVehicles(ParseObject playerData, List<BrokenVehicle> vehicles)
	{
		// Remove vehicles that are already recovered
		vehicles.RemoveAll(v => v.RecoveryTime <= Now());
		BrokenVehicles collection = new BrokenVehicles();
		collection.BrokenVehiclesList = vehicles;
		string jsonBrokenVehicles = JsonUtility.ToJson(collection);
		SetData(playerData, brokenVehiclesId, jsonBrokenVehicles);
	}
	public bool IsBrokenVehicle(string vehicleId)
	{
		return IsBrokenVehicle(userData, vehicleId);
	}
	/// <summary>
	/// The vehicle checked is the record's own selected vehicle, read through ParseManager.user.
	/// </summary>
	public bool IsBrokenVehicle(ParseObject playerData)
	{
		//! Now uses current selected on main avoiding mistakes
		return IsBrokenVehicle(playerData, ParseManager.user.GetData<string>(playerData, selectedVehicleId));
	}
	public bool IsBrokenVehicle(ParseObject playerData, string vehicleId)
	{
		BrokenVehicle bVehicle = GetBrokenVehicle(playerData, vehicleId);
		// A vehicle counts as broken only while it has an entry whose recovery time is still after
		// Now().
		return bVehicle != null && bVehicle.RecoveryTime > Now();
	}
	public BrokenVehicle GetBrokenVehicle(ParseObject playerData, string vehicleId)
	{
		return GetBrokenVehicles(playerData).FirstOrDefault(bv => bv.VehicleId == vehicleId);
	}
	/// <summary>
	/// Copies the personal, gameplay, social, invite and vehicle fields, but not device, country or
	/// timer fields, and does not save the target.
	/// </summary>
	protected void Copy(ParseObject from, ParseObject to)
	{
		if (from == null || to == null)
		{
			Debug.LogWarning("ParseUserData.Copy() Null data, can't copy " + from + " " + to);
			return;
		}
		to[fbId] = from.Get<string>(fbId);
		to[emailId] = from.Get<string>(emailId);
		to[birthdayId] = from.Get<string>(birthdayId);
		to[nameId] = from.Get<string>(nameId);
		to[genderId] = from.Get<string>(genderId);
		to[languageId] = from.Get<string>(languageId);
		to[languageSelectedId] = from.Get<bool>(languageSelectedId);
		to[levelId] = from.Get<int>(levelId);
		to[coinsId] = from.Get<int>(coinsId);
		to[hintsId] = from.Get<int>(hintsId);
		to[livesId] = from.Get<int>(livesId);
		string skippedQuestions = string.Empty;
		// The skipped questions field is copied only when the source has it.
		if (from.TryGetValue<string>(skippedQuestionsId, out skippedQuestions))
		{
			to[skippedQuestionsId] = from.Get<string>(skippedQuestionsId);
		}
		to[didLoginId] = from.Get<bool>(didLoginId);
		to[didFeedId] = from.Get<bool>(didFeedId);
		to[didLikeId] = from.Get<bool>(didLikeId);
		to[didFollowId] = from.Get<bool>(didFollowId);
		to[didTweetId] = from.Get<bool>(didTweetId);
		to[invitedId] = from.Get<string>(invitedId);
		to[pendingId] = from.Get<string>(pendingId);
		to[daysId] = from.Get<int>(daysId);
		DateTime lastLogin = DateTime.MinValue;
		// A missing last login leaves the MinValue default.
		from.TryGetValue<DateTime>(lastLoginId, out lastLogin);
		to[lastLoginId] = lastLogin;
		to[lastBirthdayId] = from.Get<DateTime>(lastBirthdayId);
		to[vehiclesID] = from.Get<string>(vehiclesID);
		to[selectedVehicleId] = from.Get<string>(selectedVehicleId);
	}
	/// <summary>
	/// Clamps to the int range before converting; Convert.ToInt32 rounds halves to even, so 2.5
	/// gives 2 and 3.5 gives 4.
	/// </summary>
	public static int DoubleToInt(double d)
	{
		if (d < int.MinValue)
		{
			return int.MinValue;
		}
		else if (d > int.MaxValue)
		{
			return int.MaxValue;
		}
		else
		{
			return Convert.ToInt32(d);
		}
	}
	public static DateTime ToServerTime(DateTime localTime)
	{
		// The shift applies only when the value lies more than |offset| hours after
		// DateTime.MinValue, so MinValue placeholders stay unchanged rather than moving before the
		// earliest date; with offset -3 a normal date moves back three hours.
		if (localTime.Subtract(DateTime.MinValue).TotalHours > Mathf.Abs(HoursDifferenceWithServer))
		{
			localTime = localTime.AddHours(HoursDifferenceWithServer);
		}
		return localTime;
	}
	public static DateTime FromServerTime(DateTime serverTime)
	{
		// Subtracts the offset under a similar guard, which keeps stored MinValue dates as
		// MinValue.
		if (serverTime.Subtract(DateTime.MinValue).TotalHours > HoursDifferenceWithServer)
		{
			serverTime = serverTime.AddHours(-1 * HoursDifferenceWithServer);
		}
		return serverTime;
	}
	public static int HoursDifferenceWithServer
	{
		get { return _hoursDifference; }
	}
	/// <summary>
	/// Static state shared by every instance and written only by GetCurrentDayTimeOnServer.
	/// </summary>
	public static bool IsServerTimeRecieved { get; private set; }
	private static DateTime _currentDateTimeOnServer = DateTime.MinValue;
	private static DateTime _unbiasedTimeOnServerRequest = DateTime.MinValue;
	private static int _hoursDifference = 0;

	/// <summary>
	/// Calls a cloud function for the server's date string. It stores the offset from the device
	/// clock, rounded to whole hours, along with the server time and the unbiased clock reading at
	/// that moment. The flag becomes true only after the parse succeeds.
	/// </summary>
	private static void GetCurrentDayTimeOnServer()
	{
		ParseCloud
		.CallFunctionAsync<string>("serverdatetime", new Dictionary<string, object>())
		.ContinueWith(t => {
			string serverTimeString = t.Result;
			DateTime serverDateTime = DateTime.Parse(serverTimeString);
			_hoursDifference = DoubleToInt((serverDateTime.Subtract(DateTime.Now)).TotalHours);
			_currentDateTimeOnServer = serverDateTime;
			_unbiasedTimeOnServerRequest = UnbiasedTime.Instance.Now();
			IsServerTimeRecieved = true;
			Debug.Log("Finished querying for date and time on server " + _currentDateTimeOnServer);
		});
	}
	/// <summary>
	/// Once a server time is known (later than MinValue plus seven days), Now() is that time plus
	/// the unbiased time elapsed since it was read: server 12:00 read when the unbiased clock
	/// showed 08:00, and now 08:30, gives 12:30. Before that it returns the unbiased clock in UTC.
	/// </summary>
	public static DateTime Now()
	{
		return _currentDateTimeOnServer > DateTime.MinValue.AddDays(7) ?
			_currentDateTimeOnServer.AddSeconds((UnbiasedTime.Instance.Now() - _unbiasedTimeOnServerRequest).TotalSeconds) :
			UnbiasedTime.Instance.Now().ToUniversalTime();
	}

	/// <summary>
	/// Unity calls Start once, before the first frame update in which this component is enabled.
	/// </summary>
	private void Start()
	{
		PurchaseTracker.Test();
	}
}
