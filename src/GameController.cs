/*
 * Runs the game's startup and social flow, joining Facebook login, Parse user data, daily and
 * birthday rewards, friend invites and vehicle unlocks. StartDownloading starts Facebook, asks the
 * server for today's date and launches coroutines that wait on flags such as
 * ParseManager.user.isDataLoaded, StoreController.isSoomlaReady and the active popup. The daily
 * and birthday checks re-Invoke themselves after two seconds until the date and data are ready.
 * Invite lists and purchased vehicles are stored as JSON strings holding one string array; null,
 * empty or "N/A" is read as "{}". Static popup fields such as ConfirmPopup.confirmType are set
 * before each PopupShow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Facebook.Unity;
using Parse;

public class GameController : MonoBehaviour
{
    public PopupManager popups;
    public MapLogic map;
    public MapLocationManager locations;
    public Sprite loginImage;
    public Sprite inviteImage;
    public UnityEngine.UI.Text deep;
    public AdController adController;
    /// <summary>
    /// Lets OnRequestsLoaded run its startup message handling once; CheckBirthday clears it so a
    /// birthday message gets that handling again.
    /// </summary>
    protected bool didShowMessagesAtStartup;
    public TwitterController twitterController;

    /// <summary>
    /// Day of the last saved user-data update, the baseline for the daily streak; MinValue means
    /// not yet read, and OnUserDataUpdated fills it only in that state.
    /// </summary>
    protected DateTime updateTime;
    public bool isGameStarted;

    /// <summary>
    /// Lets OnFbLoadingComplete act only on its first call; nothing here sets it back to true.
    /// </summary>
    protected bool isWaitingForLogin = true;
    /// <summary>
    /// Seconds the connecting popup may stay up before OnFBConnectionTimeout replaces it with the
    /// failure notice.
    /// </summary>
    public static float connectionTimeout = 24;

    // When is today ?
    DateTime currentDateOnServer = DateTime.MinValue;

	/// <summary>
	/// AppleReview and ReviewVersion come from the Parse config once OnGameStart's request
	/// finishes; they stay false and 0 until then or when it fails.
	/// </summary>
	public bool AppleReview;
    public int ReviewVersion;

    public VehicleDatabase vehicles { get { return VehicleDatabase.instance; } }

    /// <summary>
    /// Called once with true after a successful login has loaded its data, then cleared; it is
    /// started only if set before OnLoginResult.
    /// </summary>
    public Action<bool> OnLoginFinished;


    /// <summary>
    /// The server date request starts before the daily and birthday checks, which retry until it
    /// arrives. Resetting updateTime lets the next OnUserDataUpdated take the stored last-update
    /// time.
    /// </summary>
    public void StartDownloading()
    {
		FacebookController.Init(this);
		GetCurrentDayOnServer();

        updateTime = DateTime.MinValue;

        StartCoroutine(WaitForUserDataLoad());
        StartCoroutine(WaitForDailyCoroutine());

        // Start timer for new session event
        SessionTimer();
    }

    /// <summary>
    /// Polls each frame and loads achievements once Parse user data is ready.
    /// </summary>
    IEnumerator WaitForUserDataLoad()
    {
        while (!ParseManager.user.isDataLoaded)
        {
            yield return null;
        }

        Singleton<AchievementManager>.Instance.LoadAchievements();
    }

    /// <summary>
    /// Unlocked vehicles still waiting for their popup because another popup blocked it;
    /// TryReleasePopups takes from its front, and OnLevelReached merges it into the next level's
    /// unlocks.
    /// </summary>
    List<VehicleEntry> _recentlyUnlockedVehicles = new List<VehicleEntry>();

    /// <summary>
    /// First waits for data, where the friends condition passes once either friends are loaded or
    /// messages are updated. Then waits while the connecting popup or a Facebook success or failure
    /// notice is up, so the callback fires only after it has closed.
    /// </summary>
    IEnumerator WaitAndFireLoginCallback()
    {
        // We have to wait for parse, vehicles and friends to load in order to show correct LEADERS

        while (
            !ParseManager.user.isDataLoaded ||
            Singleton<VehicleDatabase>.Instance.IsGettingFriendsVehicles ||
            !Singleton<VehicleDatabase>.Instance.areFriendsVehiclesLoaded ||
            (!FacebookController.areFriendsLoaded && !FacebookController.areMessagesUpdated))
        {
            yield return null;
        }

        while ((popups.activePopup != null) &&
            (popups.activePopup.type == PopupType.Connecting ||
             (popups.activePopup.type == PopupType.Oops && (ConfirmPopup.confirmType == ConfirmPopup.Type.FacebookFailed || ConfirmPopup.confirmType == ConfirmPopup.Type.FacebookSuccess))))
        {
            yield return null;
        }

        if (OnLoginFinished != null)
        {
            OnLoginFinished(true);
            // Cleared so a later login does not fire the same callback again.
            OnLoginFinished = null;
        }
    }

    public void OnGameStart()
    {
        Resources.UnloadUnusedAssets();

        // A banner needs no NoADs purchase and map level 1 or more; level 0 or one NoADs item
        // means no banner.
        if ((StoreController.GetItemAmount(PurchaseType.NoADs) == 0) && (map.currentLevel >= 1))
        {
            adController.ShowBanner();
        }

        isGameStarted = true;
        WiFiChecker.CheckConnection();
        FindObjectOfType<AddSoundToButtons>().AddSoundToAllButtons();

        //Apple review
        Parse.ParseConfig.GetAsync().ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                Debug.LogError(t.Exception);
            }
            else
            {
                Parse.ParseConfig config = t.Result;
                var appleReview = false;
                var reviewVer = 0;
                // A missing key leaves its value at false or 0.
                config.TryGetValue("AppleReview", out appleReview);
                config.TryGetValue("ReviewVersion", out reviewVer);
                AppleReview = appleReview;
                ReviewVersion = reviewVer;
            }
        });
    }

    public void SetDisplayAds(bool needAds)
    {
        map.scaler.currentBottomBar.GetComponent<BottomBarPositioner>().SetAds(needAds);
    }

    public void SessionTimer()
    {
        // 4 HOURS
        float timeLimit = 4f * 60f * 60f;

        // Time.time counts seconds since startup, so the timer waits out the rest of four hours:
        // called at 600 s it re-invokes itself after 13800 s, then fires LongSession and stops
        // rescheduling.
        float delayTime = timeLimit - Time.time;

        if (delayTime <= 0)
        {
            new SMEvents.LongSession().FireEvent();
            return;
        }

        Invoke("SessionTimer", delayTime);
    }

    #region Facebook

    public void OnLoginButtonPressed()
    {
        // When already logged in, the button opens the invite dialog instead of logging in.
        if(Facebook.Unity.FB.IsLoggedIn == true)
		{
			FacebookController.InviteFriends(null);
		}
		else
		{
	        // The timeout is armed before login starts, and a successful OnLoginResult cancels it.
	        // Login waits 1 s so the connecting popup appears first.
	        popups.PopupShow(PopupType.Connecting);
            Invoke("OnFBConnectionTimeout", connectionTimeout);
	        Invoke("LoginFacebook", 1f);
		}
    }

    public void OnProfileButtonPressed()
    {
        UnityEngine.Object.FindObjectOfType<PopupManager>().PopupDisplay((int)PopupType.Profile);
    }

    public void LoginFacebook()
    {
        FacebookController.Login();
    }

    void OnFBConnectionTimeout()
    {
        Debug.Log("GameController.OnFBConnectionTimeout");

        // Acts only if the connecting popup is still up, so a load that already hid it shows no
        // failure notice.
        if ((popups.activePopup != null) && popups.activePopup.type == PopupType.Connecting)
        {
            if ((popups.activePopup != null) && popups.activePopup.type == PopupType.Connecting)
            {
                popups.HideActivePopup();
            }

            ConfirmPopup.confirmType = ConfirmPopup.Type.FacebookFailed;
            popups.PopupShow(PopupType.Oops);
        }
    }

    /// <summary>
    /// On success, starts the data-dependent steps, each of which waits for Parse user data itself.
    /// On either outcome the splash screen, when present, is told to proceed.
    /// </summary>
    public void OnLoginResult(bool success)
    {
        if (success)
        {
            Debug.Log("OnLoginResult() with success: Notifying parse user");
            // A failed or cancelled login keeps the timeout, which shows FacebookFailed.
            CancelInvoke("OnFBConnectionTimeout");
            ParseManager.user.GameControllerLoaded = true;
            // Logs the Parse user in with the Facebook user id from the current access token.
            ParseManager.user.OnUserLogin(AccessToken.CurrentAccessToken.UserId);
            StartCoroutine(WaitForUserDataLoad());

			StartCoroutine(CheckLoginReward());
            StartCoroutine(SetParsePersonalData());
            CheckBirthday();
            vehicles.UpdateFriendsVehicles();

            // The callback coroutine starts only if a listener is already set at this point.
            if (OnLoginFinished != null)
            {
                StartCoroutine(WaitAndFireLoginCallback());
            }
        }
        else
        {
            Debug.Log("OnLoginResult() without success");
        }

        SplashSelector splashSelector = FindObjectOfType<SplashSelector>();
        if (splashSelector != null)
        {
            Debug.LogError("I have no bloody idea what I should wait for, but I'm calling damn splash to proceed");
            splashSelector.OnLoginFinished();
        }
        else if (Application.loadedLevel == 0)
        {
            Debug.LogError("Ej - there is no splash, can't ask to proceed, current level is: " + Application.loadedLevel);
        }
    }

    /// <summary>
    /// Replaces the connecting popup with the Oops popup showing success or failure; the flag
    /// limits this to the first call.
    /// </summary>
    public void OnFbLoadingComplete(bool success)
    {
        if (isWaitingForLogin)
        {
            isWaitingForLogin = false;
            if ((popups.activePopup != null) && popups.activePopup.type == PopupType.Connecting)
            {
                popups.HideActivePopup();
            }

            if (success)
            {
                ConfirmPopup.confirmType = ConfirmPopup.Type.FacebookSuccess;
            }
            else
            {
                ConfirmPopup.confirmType = ConfirmPopup.Type.FacebookFailed;
            }
            popups.PopupShow(PopupType.Oops);
        }

    }

    /// <summary>
    /// Waits for Parse data and the store, then, while didLogin is false, fires the sign-in event
    /// and stores social data with only its first flag true. It is started from OnLoginResult,
    /// WaitForDailyCoroutine and OnFirstLogin.
    /// </summary>
    IEnumerator CheckLoginReward()
    {
        while (!ParseManager.user.isDataLoaded || !StoreController.isSoomlaReady)
        {
            yield return new WaitForEndOfFrame();
        }

        if (ParseManager.user.didLogin == false)
        {
            new SMEvents.FacebookSignIn().FireEvent();
            ParseManager.user.SetSocailData(true, false, false, false, false, false, false, false, false);
        }
    }

    /// <summary>
    /// Finds the Facebook button under the bottom bar's RightPanel and puts the login sprite back
    /// on it.
    /// </summary>
    public void OnLogout()
    {
		GameObject button = map.scaler.currentBottomBar.transform.FindChild("RightPanel/Facebook").gameObject;
        if (button != null)
        {
            button.GetComponent<UnityEngine.UI.Image>().sprite = loginImage;
        }
    }

    public void OnLivesRequestPressed()
    {
        FacebookController.RequestLives();
    }

    public void OnLifeRequestResult(bool success)
    {
        Debug.Log("OnLifeRequestSent()");
    }

    /// <summary>
    /// Each call reports a successful load and refreshes the map's message count; the block below
    /// runs only while didShowMessagesAtStartup is false.
    /// </summary>
    public void OnRequestsLoaded()
    {
        OnFbLoadingComplete(true);
        map.ShowMessagesCount(FacebookController.displayMessagesCount);

        if (!didShowMessagesAtStartup)
        {
            didShowMessagesAtStartup = true;
            // The connecting popup is closed first because WaitForMessages shows the messages
            // popup only when no popup is active.
            if (FacebookController.displayMessagesCount > 0)
            {
                if ((popups.activePopup != null) && popups.activePopup.type == PopupType.Connecting)
                {
                    popups.HideActivePopup();
                }

                StartCoroutine(WaitForMessages());
            }
            FindObjectOfType<MapAdapter>().UpdateMessages();
        }
    }

    /// <summary>
    /// Checks twice a second until the game has started, messages are updated and no popup is open.
    /// </summary>
    IEnumerator WaitForMessages()
    {
        while (!isGameStarted || (!FacebookController.areMessagesUpdated) || (popups.activePopup != null))
        {
            yield return new WaitForSeconds(0.5f);
        }

        popups.PopupShow(PopupType.Messages);
    }


    /// <summary>
    /// When locations is unset it is found in the scene first, as in OnFriendsLoaded. Both
    /// coroutines wait for user data before writing Facebook profile data into it.
    /// </summary>
    public void OnUserLoaded()
    {
        if (locations == null)
        {
            locations = FindObjectOfType<MapLocationManager>();
        }
        locations.SetPlayerImage(FacebookController.GetMyAvatar());
        StartCoroutine(SetParsePersonalData());
        StartCoroutine(SetParseBirthday());
    }

    public void OnFriendsLoaded()
    {
        if (locations == null)
        {
            locations = FindObjectOfType<MapLocationManager>();
        }
        locations.UpdateFriendsLocations();
        // Friend locations update at once, while accepted invites are checked only after user data
        // loads.
        StartCoroutine(WaitToCheckFriends());
    }

    /// <summary>
    /// The cloud function "hello" returns a date string, which becomes "today" for the birthday and
    /// daily checks. Both of those retry until this value leaves MinValue. When the call fails or
    /// its answer can't be read, today is taken from ParseUserData.Now(), as the server time is.
    /// </summary>
    void GetCurrentDayOnServer()
    {
        ParseCloud.CallFunctionAsync<string>("hello", new Dictionary<string, object>()).ContinueWith(t =>
        {
            DateTime receivedDateTime;
            if (t.IsFaulted || !DateTime.TryParse(t.Result, out receivedDateTime))
            {
                Debug.LogError("GameController.GetCurrentDayOnServer() " + t.Exception);
                receivedDateTime = ParseUserData.Now().Date;
            }

            currentDateOnServer = receivedDateTime;
            Debug.Log("Finished querying for date on server " + currentDateOnServer);
        });
    }

    /// <summary>
    /// Waits until the game has started, user data is loaded and no popup is open, then asks for a
    /// language if none is selected and waits for the choice before the daily bonus. Birthday and
    /// login-reward checks follow only for a Facebook-logged-in user.
    /// </summary>
    IEnumerator WaitForDailyCoroutine()
    {
        while (!isGameStarted || !ParseManager.user.isDataLoaded || (popups.activePopup != null))
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (!Localization.LocalizationManager.IsLanguageSelected)
        {
            Localization.LocalizationManager.LanguagePrompt();
        }
        while (!Localization.LocalizationManager.IsLanguageSelected)
        {
            yield return null;
        }

        CheckDailyBonus();

        if (FB.IsLoggedIn)
        {
            CheckBirthday();
            StartCoroutine(CheckLoginReward());
        }
    }

    /// <summary>
    /// On the birthday it queues a fake 300-coin message and clears didShowMessagesAtStartup so the
    /// next OnRequestsLoaded handles messages again. Otherwise it cancels any stored birthday push
    /// and schedules one for the coming birthday.
    /// </summary>
    void CheckBirthday()
    {
        // waiting for currentDateOnServer
        if ((currentDateOnServer == DateTime.MinValue) || !ParseManager.user.isDataLoaded)
        {
            Invoke("CheckBirthday", 2f);
            return;
        }

        DateTime birthDateTime;
        bool isBirthday = ParseManager.user.IsBirthdayToday(currentDateOnServer, out birthDateTime);

        if (isBirthday)
        {
            didShowMessagesAtStartup = false;
            FacebookController.SendFakeMessage("Example Games",
                                                FacebookController.birthdaySenderID,
                                                RequestType.Send,
                                                RequestItem.Coin,
                                                300);

        }
        else
        {
            string pushID = PlayerPrefs.GetString("BirthdayPushID", string.Empty);
            if (!string.IsNullOrEmpty(pushID))
            {
                //remove previous birthday
                SendPushRequest.CancelPush(pushID);
                PlayerPrefs.SetString("BirthdayPushID", string.Empty);
            }

            // A birthday already past gives no push.
            if (birthDateTime < DateTime.Now)
                return;

            TimeSpan timeToBirth = birthDateTime - DateTime.Now;
            // The delay goes to SendPushBirthday as whole seconds in an int: 10 days is 864000 s,
            // in range, while more than int.MaxValue seconds is skipped.
            if ((timeToBirth.TotalSeconds < 0) || timeToBirth.TotalSeconds > int.MaxValue)
            {
                return;
            }

            string message = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString("push_happy_birthday");
            string message2 = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString("push_happy_birthday_2");
            SendPushRequest.SendPushBirthday(message, message2, (int)timeToBirth.TotalSeconds);
        }
    }

    /// <summary>
    /// Stores the server's date as the day the birthday reward was taken.
    /// </summary>
    public void OnBirthdayRewardAccepted()
    {
        ParseManager.user.SetLastBirthdayRewardDate(currentDateOnServer);
    }

    /// <summary>
    /// Retries every two seconds while a popup can't be shown or the date or data are missing.
    /// </summary>
    void CheckDailyBonus()
    {
        if (!popups.CanDisplayPopup() || currentDateOnServer == DateTime.MinValue || !ParseManager.user.isDataLoaded)
        {
            Invoke("CheckDailyBonus", 2f);
            return;
        }

        // If updateTime is still MinValue, diff is hundreds of thousands of days and the streak
        // resets.
        DateTime lastUpdateTime = updateTime;
        int dayStreak = ParseManager.user.GetData<int>(ParseUserData.daysId);

        // diff is the whole number of days between server today and the day of the last update. 0
        // means the same day, 1 the next day, more than 1 means days were missed, and a negative
        // value means the date went backwards.
        int diff = (int)currentDateOnServer.Subtract(lastUpdateTime.Date).TotalDays;
        bool increaseCount = false;
        bool resetStreak = false;

        if (diff == 0)
        {
            increaseCount = false;
            resetStreak = false;
        }
        else if (diff == 1)
        {
            increaseCount = true;
            resetStreak = false;
        }
        else if (diff > 1)
        {
            increaseCount = true;
            resetStreak = true;
        }
        else if (diff < 0)
        {
            increaseCount = false;
            resetStreak = true;
        }

        // Worked cases: streak 3 with diff 1 becomes 4 and shows the popup; streak 6 with diff 1
        // becomes 7 and wraps to 0; diff 3 resets to 0 and still shows the popup; diff 0 keeps the
        // streak and shows nothing.
        if (resetStreak)
        {
            dayStreak = 0;
        }
        else if (diff > 0)
        {
            dayStreak++;
            if (dayStreak >= 7)
            {
                dayStreak = dayStreak - 7;
            }
        }

        // Portrait screens (height over width) get DailyBonus and landscape screens DailyBonusFB;
        // DailyPopup.day carries the streak to the popup.
        if (increaseCount)
        {
            DailyPopup.day = dayStreak;
            float ratio = 1f * Screen.height / Screen.width;
            if (ratio > 1f)
            {
                popups.PopupShow(PopupType.DailyBonus);
            }
            else if (ratio < 1f)
            {
                popups.PopupShow(PopupType.DailyBonusFB);
            }
        }

        // The streak and server date are saved on every completed check, including diff 0.
        ParseManager.user.SetDayStreak(dayStreak, currentDateOnServer);
    }

    IEnumerator WaitToCheckFriends()
    {
        while (!ParseManager.user.isDataLoaded)
        {
            yield return new WaitForEndOfFrame();
        }

        CheckNewFriends();
    }

    /// <summary>
    /// Pending invites are stored as {"invites":[ids]}. An invited id now among Facebook friends
    /// counts as accepted: it leaves the pending list and a reward message is sent for it. Example:
    /// pending a and b with b now a friend leaves pending a and rewards b.
    /// </summary>
    public void CheckNewFriends()
    {
        string pendingInvitesData = ParseManager.user.GetData<string>(ParseUserData.pendingId);
        if (pendingInvitesData == null || pendingInvitesData == string.Empty || pendingInvitesData == "N/A")
        {
            pendingInvitesData = "{}";
        }

        WyrmTale.JSON jsInvites = new WyrmTale.JSON();
        jsInvites.serialized = pendingInvitesData;

        List<string> acceptedInvites = new List<string>();
        string[] invited = jsInvites.ToArray<string>("invites");
        for (int i = 0; i < invited.Length; i++)
        {
            if (FacebookController.DoesFriendExist(invited[i]))
            {
                acceptedInvites.Add(invited[i]);
            }
        }

        // Accepted ids are collected first, then removed one string rewrite at a time.
        for (int i = 0; i < acceptedInvites.Count; i++)
        {
            pendingInvitesData = RemoveInvitedUser(pendingInvitesData, acceptedInvites[i]);
            SendInviteRewardMessage(acceptedInvites[i]);
        }

        // Saved even when no invite was accepted.
        ParseManager.user.SetPendingInvites(pendingInvitesData);

        MapLocationManager locations = FindObjectOfType<MapLocationManager>();
        if (locations != null)
        {
            locations.UpdateFriendsLocations();
        }
    }

    public void OnInvitesSent(string[] sentInvites)
    {
        StartCoroutine(SetPendingInvitesCoroutine(sentInvites));
    }

    /// <summary>
    /// Only ids that are not already friends are added, and AddInvitedUser skips ids already
    /// pending.
    /// </summary>
    protected IEnumerator SetPendingInvitesCoroutine(string[] sentInvites)
    {
        while (!ParseManager.user.isDataLoaded)
        {
            yield return new WaitForEndOfFrame();
        }

        string parseData = ParseManager.user.GetData<string>(ParseUserData.pendingId);
        if (parseData == string.Empty || parseData == null || parseData == "N/A")
        {
            parseData = "{}";
        }

        for (int i = 0; i < sentInvites.Length; i++)
        {
            if (!FacebookController.DoesFriendExist(sentInvites[i]))
            {
                parseData = AddInvitedUser(parseData, sentInvites[i]);
            }
        }

        ParseManager.user.SetPendingInvites(parseData);
    }

    /// <summary>
    /// After messages are updated, deletes each message that FacebookController reports as an
    /// invite.
    /// </summary>
    IEnumerator GetInvitesCoroutine()
    {
        while (!FacebookController.areMessagesUpdated)
        {
            yield return new WaitForEndOfFrame();
        }

        var invites = FacebookController.GetInviteIds();
        foreach (var invite in invites)
        {
            FacebookController.DeleteMessage(invite);
        }
    }

    /// <summary>
    /// Appends the id to the invites array and returns the new JSON; {"invites":["a"]} plus b gives
    /// a then b. A duplicate returns the input string unchanged.
    /// </summary>
    public string AddInvitedUser(string initialData, string newInvitation)
    {
        WyrmTale.JSON jsInvites = new WyrmTale.JSON();
        jsInvites.serialized = initialData;

        string[] invitations = jsInvites.ToArray<string>("invites");
        foreach (string invite in invitations)
        {
            if (invite == newInvitation)
            {
                Debug.Log("AddInvitedUser() Duplicate " + newInvitation);
                return initialData;
            }
        }

        string[] newInvites = new string[invitations.Length + 1];
        for (int i = 0; i < invitations.Length; i++)
        {
            newInvites[i] = invitations[i];
        }
        newInvites[invitations.Length] = newInvitation;

        jsInvites["invites"] = newInvites;
        return jsInvites.serialized;
    }

    /// <summary>
    /// Rebuilds the invites array without the id when present; when absent, returns the input
    /// reserialized with the same list.
    /// </summary>
    public string RemoveInvitedUser(string initialData, string invitationToRemove)
    {
        WyrmTale.JSON jsInvites = new WyrmTale.JSON();
        jsInvites.serialized = initialData;

        string[] invitations = jsInvites.ToArray<string>("invites");
        bool contains = false;
        foreach (string invite in invitations)
        {
            if (invite == invitationToRemove)
            {
                Debug.Log("RemoveInvitedUser() Found " + invitationToRemove);
                contains = true;
                break;
            }
        }

        if (contains)
        {
            string[] newInvites = new string[invitations.Length - 1];
            int newInvitesIndex = 0;
            for (int i = 0; i < invitations.Length; i++)
            {
                if (invitations[i] != invitationToRemove)
                {
                    newInvites[newInvitesIndex++] = invitations[i];
                }
            }

            jsInvites["invites"] = newInvites;
        }
        return jsInvites.serialized;
    }

    /// <summary>
    /// The invited list holds senders already rewarded. Returns false when user data isn't loaded
    /// or the sender is in that list, true otherwise, including for an empty list.
    /// </summary>
    public bool ShouldReceiveInviteReward(string senderId)
    {
        if (!ParseManager.user.isDataLoaded)
        {
            Debug.LogWarning("ShouldReceiveInviteReward() Parse not ready, sorry");
            return false;
        }

        string parseData = ParseManager.user.GetData<string>(ParseUserData.invitedId);
        if (parseData == string.Empty || parseData == null || parseData == "N/A")
        {
            parseData = "{}";
        }

        WyrmTale.JSON jsInvites = new WyrmTale.JSON();
        jsInvites.serialized = parseData;

        if (jsInvites.ToArray<string>("invites").Length > 0)
        {
            foreach (string invite in jsInvites.ToArray<string>("invites"))
            {
                if (invite == senderId)
                {
                    Debug.Log("ShouldReceiveInviteReward() Found id " + invite);
                    return false;
                }
            }
        }

        Debug.Log("ShouldReceiveInviteReward() No matches found");
        return true;
    }

    /// <summary>
    /// Queues a fake Invite message, amount 1, from the sender unless that sender was already
    /// rewarded; ReceiveInviteReward grants the coins and records the sender.
    /// </summary>
    public void SendInviteRewardMessage(string senderId)
    {
        Debug.Log("GameController.SendInviteRewardMessage");
        if (!ShouldReceiveInviteReward(senderId))
        {
            return;
        }
        Debug.Log("GameController.SendInviteRewardMessage() Sending fake message");
        FacebookController.SendFakeMessage(string.Empty,
                                            senderId,
                                            RequestType.Send,
                                            RequestItem.Invite,
                                            1);
    }

    /// <summary>
    /// The check repeats here, so a sender already recorded gets nothing even if a second reward
    /// message exists. Otherwise grants 60 pending coins and adds the sender to the invited list.
    /// </summary>
    public void ReceiveInviteReward(string senderId)
    {
        if (!ShouldReceiveInviteReward(senderId))
        {
            return;
        }

        StoreController.GiveCoinsPending(60, false);

        string parseData = ParseManager.user.GetData<string>(ParseUserData.invitedId);

        if (parseData == string.Empty || parseData == null || parseData == "N/A")
        {
            parseData = "{}";
        }

        WyrmTale.JSON jsInvites = new WyrmTale.JSON();
        jsInvites.serialized = parseData;

        // AddInvitedUser works on any JSON with an invites array, here the rewarded-senders list
        // rather than the pending one.
        jsInvites.serialized = AddInvitedUser(jsInvites.serialized, senderId);

        ParseManager.user.SetInvites(jsInvites.serialized);

        new SMEvents.FriendInvited().FireEvent();
    }

    /// <summary>
    /// Merges this level's unlocks with vehicles still queued from earlier calls, skipping ones
    /// already in the list.
    /// </summary>
    public void OnLevelReached(int level)
    {
        var unlockedVehicles = vehicles.GetVehiclesUnlockedByLevel(level);

        foreach (var v in _recentlyUnlockedVehicles)
        {
            if (unlockedVehicles.Contains(v))
            {
                continue;
            }

            unlockedVehicles.Add(v);
        }

        // Picks the first vehicle not marked recently unlocked, without an unlock date and not
        // purchased. When none qualifies the method returns, so the marking, shop badge and rate
        // popup below are skipped for this call.
        if (unlockedVehicles.Count > 0)
        {
			int i = 0;
			for (; i < unlockedVehicles.Count; ++i)
			{
				if(unlockedVehicles[i].isRecentlyUnlocked)
					continue;
				if(unlockedVehicles[i].unlockDate != System.DateTime.MinValue)
					continue;
				if(unlockedVehicles[i].isPurchased)
					continue;

				// Goot it !
				break;
			}
			if(i >= unlockedVehicles.Count)
			{
				return;
			}
			
            // If a popup can show now, that vehicle's popup appears and the queue is dropped;
            // otherwise the whole merged list is queued for TryReleasePopups, which shows from its
            // front.
            if (popups.CanDisplayPopup())
            {
                VehiclePopup.captionText = unlockedVehicles[i].name;
                VehiclePopup.vehicleImage = unlockedVehicles[i].imageDown;
                VehiclePopup.vehicleEntry = unlockedVehicles[i];
                VehiclePopup.showType = VehiclePopup.ShowType.Unlocked;
                popups.PopupShow(PopupType.VehicleUnlock);
                _recentlyUnlockedVehicles.Clear();
            }
            else
            {
                _recentlyUnlockedVehicles = unlockedVehicles;
                TryReleasePopups();
            }
        }

        // Vehicles unlocked exactly at this level are marked so later calls skip them when picking
        // a vehicle above.
        for (int i = 0; i < unlockedVehicles.Count; i++)
        {
            if (unlockedVehicles[i].unlockLevel == level)
            {
                unlockedVehicles[i].isRecentlyUnlocked = true;
            }
        }

        map.ShowShopNewItems(vehicles.NewItemsCount());

        popups.ShowRateUsPopup(level);
    }

    /// <summary>
    /// Shows at most one queued vehicle per call and retries every second while popups are blocked.
    /// After a popup is shown it does not schedule itself again, so the rest of the queue waits for
    /// a later call.
    /// </summary>
    private void TryReleasePopups()
    {
        if (_recentlyUnlockedVehicles.Count <= 0)
        {
            CancelInvoke("TryReleasePopups");
            return;
        }

        if (popups.CanDisplayPopup())
        {
            var firstVehicle = _recentlyUnlockedVehicles.First();
            VehiclePopup.captionText = firstVehicle.name;
            VehiclePopup.vehicleImage = firstVehicle.imageDown;
            VehiclePopup.vehicleEntry = firstVehicle;
            VehiclePopup.showType = VehiclePopup.ShowType.Unlocked;
            popups.PopupShow(PopupType.VehicleUnlock);
            _recentlyUnlockedVehicles.Remove(firstVehicle);
        }
        else
        {
            Invoke("TryReleasePopups", 1f);
        }
    }

    /// <summary>
    /// Marks each matching vehicle entry as purchased, then appends the id to the stored
    /// purchasedVehicles JSON and saves it; an id already stored returns before saving.
    /// </summary>
    public void OnVehiclePurchased(string id)
    {
        VehicleDatabase db = Singleton<VehicleDatabase>.Instance;
        for (int i = 0, cnt = db.vehicles.Length; i < cnt; ++i)
        {
            VehicleEntry vehicle = db.vehicles[i];
            if (vehicle.id == id)
            {
                vehicle.isPurchased = true;
            }
        }

        string parseData = ParseManager.user.GetData<string>("purchasedVehicles");
        if (parseData == string.Empty || parseData == null || parseData == "N/A")
        {
            parseData = "{}";
        }

        WyrmTale.JSON jsVehicles = new WyrmTale.JSON();
        jsVehicles.serialized = parseData;

        // This local array hides the vehicles property for the rest of the method.
        string[] vehicles = jsVehicles.ToArray<string>("vehicles");
        foreach (string vehicle in vehicles)
        {
            if (vehicle == id)
            {
                Debug.Log("OnVehiclePurchased() Duplicate " + id);
                return;
            }
        }

        string[] newVehicles = new string[vehicles.Length + 1];
        for (int i = 0; i < vehicles.Length; i++)
        {
            newVehicles[i] = vehicles[i];
        }
        newVehicles[vehicles.Length] = id;

        jsVehicles["vehicles"] = newVehicles;
        ParseManager.user.SetVehicles(jsVehicles.serialized);
    }

    void Update()
    {
    }

    /// <summary>
    /// Shows the reload notice, then asks the scene's Reloader to reload after 4 s.
    /// </summary>
    public void ReloadGame()
    {
        ConfirmPopup.confirmType = ConfirmPopup.Type.ReloadNotification;
        popups.PopupShow(PopupType.Oops);
        FindObjectOfType<Reloader>().DelayedReload(4f);
    }
    #endregion

    #region Social Buttons

    public void LikeFB()
    {
        FacebookController.LikePage();
    }

    public void LikeAS()
    {
        FacebookController.LikeASPage();
    }

    public void InstaSM()
    {
        InstaController.InstaSM();
    }

    public void InstaAS()
    {
        InstaController.InstaAS();
    }

    public void ShareFB()
    {
        FacebookController.PostFeed();
    }

    /// <summary>
    /// success runs right after PostFeed returns, and only for a logged-in user; otherwise the
    /// login-to-share notice appears.
    /// </summary>
    public void ShareFB(System.Action success)
    {
        if(FB.IsLoggedIn == false)
        {
            ConfirmPopup.confirmType = ConfirmPopup.Type.LoginToShare;
            popups.PopupShow(PopupType.Oops);
            return;
        }

        ShareFB();
        success();
    }

    public void InviteFriends()
    {
        FacebookController.InviteFriends(null);
    }

    /// <summary>
    /// As with ShareFB, success runs right after InviteFriends returns, and only when logged in.
    /// </summary>
    public void InviteFriends(System.Action success)
    {
        if(FB.IsLoggedIn == false)
        {
            ConfirmPopup.confirmType = ConfirmPopup.Type.LoginToInviteFriends;
            popups.PopupShow(PopupType.Oops);
            return;
        }

       InviteFriends();
       success();
    }

    /// <summary>
    /// Each Twitter action does nothing when no TwitterController is assigned.
    /// </summary>
    public void FollowTW()
    {
        if (twitterController != null)
        {
            twitterController.FollowPage();
        }
    }
    public void FollowAS()
    {
        if (twitterController != null)
        {
            twitterController.FollowASPage();
        }
    }

    public void ShareTW()
    {
        if (twitterController != null)
        {
            twitterController.Tweet();
        }
    }

    #endregion

    /// <summary>
    /// Starts the personal-data, invite-cleanup and login-reward coroutines, then applies the user
    /// data to the map, vehicles and store at once.
    /// </summary>
    public void OnFirstLogin()
    {
        Debug.LogWarning("GameController.OnFirstLogin() called");

        StartCoroutine(SetParsePersonalData());
        StartCoroutine(GetInvitesCoroutine());
        StartCoroutine(CheckLoginReward());

        OnUserDataUpdated();
    }

    /// <summary>
    /// Sets the same ParseManager flag that OnLoginResult sets on success.
    /// </summary>
    void Start()
    {
        ParseManager.user.GameControllerLoaded = true;
    }

    /// <summary>
    /// Applies stored user data to the game: level and car position, purchased and selected
    /// vehicles, shop badge, and coins, hints and donuts once the store is ready.
    /// </summary>
    public void OnUserDataUpdated()
    {
        // Taken only while still MinValue, so later updates in the same session don't move the
        // daily-bonus baseline.
        if (updateTime == DateTime.MinValue)
        {
            updateTime = ParseManager.user.lastUpdate;
        }

        map.currentLevel = ParseManager.user.GetData<int>(ParseUserData.levelId);
        map.SetCarOnCurrentLevel();

        string parseData = ParseManager.user.GetData<string>("purchasedVehicles");
        if (parseData == null || parseData == string.Empty || parseData == "N/A")
        {
            parseData = "{}";
        }

        WyrmTale.JSON jsVehicles = new WyrmTale.JSON();
        jsVehicles.serialized = parseData;

        string selected = ParseManager.user.GetData<string>(ParseUserData.selectedVehicleId);
        // An empty or "N/A" selection falls back to the default vehicle id.
        if (selected == null || selected == string.Empty || selected == "N/A")
        {
            selected = VehicleDatabase.DefaultVehicleId;
        }
        vehicles.SetPurchasedVehicles(jsVehicles.ToArray<string>("vehicles"), selected);

        map.ShowShopNewItems(vehicles.NewItemsCount());

        StartCoroutine(SetLoadedCoinsHints());

        int ansCorrectByImg = Singleton<GameplayStatistics>.Instance.GetIntValue(GameplayStatistics.Q_AnsweredCorrectImage);
        int ansCorrectByTxt = Singleton<GameplayStatistics>.Instance.GetIntValue(GameplayStatistics.Q_AnsweredCorrectText);
        int ansCorrect = Singleton<GameplayStatistics>.Instance.GetIntValue(GameplayStatistics.Q_AnsweredCorrect);
        // Fills the image-answer count from the total when both split counts are zero; image 0,
        // text 0, total 15 sets image to 15.
        if(ansCorrectByImg == 0 && ansCorrectByTxt == 0 && ansCorrect > 0)
            Singleton<GameplayStatistics>.Instance.SetIntValue(GameplayStatistics.Q_AnsweredCorrectImage, ansCorrect);

        ImageQuestionUseTracker.VerifyWithPrefs();
    }

    /// <summary>
    /// Waits for the store before copying the stored coins, hints and donuts into it.
    /// </summary>
    protected IEnumerator SetLoadedCoinsHints()
    {
        while (!StoreController.isSoomlaReady)
        {
            yield return new WaitForEndOfFrame();
        }
        StoreController.SetCoins(ParseManager.user.GetData<int>(ParseUserData.coinsId));
        StoreController.SetHints(ParseManager.user.GetData<int>(ParseUserData.hintsId));
        StoreController.SetDonuts(ParseManager.user.GetData<int>(ParseUserData.donutsId));
    }

    /// <summary>
    /// Waits for user data, writes the Facebook id, email, birthday, name, gender and device model
    /// and name, then has MapAdapter run its admin check.
    /// </summary>
    protected IEnumerator SetParsePersonalData()
    {
        Logger.Log("GameController.SetParsePersonalData() - Waiting for Parse to load pers");
        while(!ParseManager.user.isDataLoaded)
        {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log("GameController.SetParsePersonalData() Setting personal data");
        ParseManager.user.SetPersonalData(AccessToken.CurrentAccessToken.UserId,
                                          FacebookController.GetMyEmail(),
                          FacebookController.GetMyBirthday(),
                          FacebookController.GetMyName(),
                                          SystemInfo.deviceModel,
                                          SystemInfo.deviceName,
                                          FacebookController.GetMyGender());

        FindObjectOfType<MapAdapter>().CheckAdminFunctions();
    }

    protected IEnumerator SetParseBirthday()
    {
        Logger.Log("GameController.SetParseBirthday() Waiting for Parse to load bday");
        while(!ParseManager.user.isDataLoaded)
        {
            yield return new WaitForEndOfFrame();
        }

        string oldBirthday = ParseManager.user.GetData<string>(ParseUserData.birthdayId);
        // Only a missing, empty or "N/A" birthday is replaced with the Facebook one and saved at
        // once; a stored birthday is kept.
        if (oldBirthday == null || oldBirthday == string.Empty || oldBirthday == "N/A")
        {
            //Launching inits new date of birthday
            Debug.LogWarning("New birthday added " + FacebookController.GetMyBirthday());
            ParseManager.user.SetData<string>(ParseUserData.birthdayId, FacebookController.GetMyBirthday());
            ParseManager.user.SaveUserData(true, null);
        }
    }
}
