/*
 * Wraps the Facebook SDK, optionally driven through Soomla Profile, behind static calls that all
 * go through one lazily found or created scene component. After login, the success path loads the
 * player's own profile, the friend list, the invitable friends and the pending app requests. Each
 * load finishes in a Graph callback that parses the raw JSON and then downloads avatars in
 * coroutines. Completion flags (isUserLoaded, areFriendsLoaded, areMessagesUpdated) gate the
 * static getters, and message parsing waits until friends are loaded. Gifts, invites and life
 * requests go out as app requests carrying a small JSON payload, and gift sends are serialized
 * through a queue.
 */
using System.Collections;
using System.Collections.Generic;
using Soomla.Profile;
using System.Linq;
using UnityEngine;
using Facebook.Unity;
using WyrmTale;

/// <summary>
/// Static members reach instance state through the instance property, so the first static call can
/// create the component if none exists in the scene.
/// </summary>
public class FacebookController : MonoBehaviour
{
    /// <summary>
    /// Backing field for the instance property; it is filled either by a scene lookup or by
    /// creating a new object.
    /// </summary>
    protected static FacebookController _instance;
    public GameController controller;
    /// <summary>
    /// Holds the profile from the last Soomla login whose payload was "facebook"; it is never
    /// cleared here.
    /// </summary>
    public static UserProfile soomlaUserData;

    /// <summary>
    /// Returned by GetFriendImage for the birthday sender ID when that ID is not in the friend
    /// dictionary.
    /// </summary>
    public Sprite birthdaySprite;
    /// <summary>
    /// Preset as the image of every fake friend, so no download is started for them.
    /// </summary>
    public Sprite fakeFriendImage;
    /// <summary>
    /// JSON text with a "friends" array whose entries use camelCase keys; LoadFakeFriends is only
    /// called when this is assigned.
    /// </summary>
    public TextAsset fakeFriendsList;

    /// <summary>
    /// Chooses between Soomla Profile and direct FB calls for init and login; PostPicture does
    /// nothing when this is false.
    /// </summary>
    protected static bool useSoomla = true;
    protected static bool useParse = true;
    /// <summary>
    /// True while a gift app request is open; SendObjects queues new gifts instead of sending them
    /// while it is set.
    /// </summary>
    protected bool isRequestSending;

    /// <summary>
    /// Messages from this sender count as displayable and get birthdaySprite even though the sender
    /// is not a friend.
    /// </summary>
    public static string birthdaySenderID = "9876543210";
    public static string birthdayMessageID = "9999999999";

    /// <summary>
    /// Keyed by Facebook ID. Entries are only added, never replaced, so a reload keeps the data
    /// first seen for an ID.
    /// </summary>
    Dictionary<string, FacebookInvitableFriend> invitableFriends;
    /// <summary>
    /// Keyed by ID and holding real friends plus fake friends; it stays null until the first friend
    /// response arrives.
    /// </summary>
    Dictionary<string, FacebookFriend> friends;
    FacebookFriend me;
    /// <summary>
    /// Real requests from the server plus locally created fake ones; a refresh removes only the
    /// real ones.
    /// </summary>
    List<FacebookMessage> messages;

    /// <summary>
    /// Returns the cached component, or one found in the scene, or a new GameObject with the
    /// component added; the result is never null.
    /// </summary>
    protected static FacebookController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<FacebookController>();
            }

            if (_instance == null)
            {
                GameObject fc=new GameObject("FacebookConroller");
                _instance = fc.AddComponent<FacebookController>();
            }
            return _instance;
        }
    }
    public static bool areMessagesUpdated { get; protected set; }

    public static bool areFriendsLoaded { get; protected set; }

    public static bool isUserLoaded { get; protected set; }

    /// <summary>
    /// Reads the list without a null check, so it needs messages to exist already, whether from a
    /// message load, SendFakeMessage or SendTestMessage.
    /// </summary>
    public static int messagesCount
    {
        get { return instance.messages.Count; }
    }

    /// <summary>
    /// Counts messages a player would see: sent invites (invite confirmations), lives and coins,
    /// but only if the sender is a loaded friend or the birthday sender.
    /// </summary>
    public static int displayMessagesCount
    {
        get
        {
            int count = 0;
            if (instance.messages != null)
            {
                foreach (FacebookMessage message in instance.messages)
                {
                    // && binds tighter than ||, so this reads as (Invite and Send) or Life or
                    // Coin. For example, an Ask Invite is not counted, while an Ask Life from a
                    // friend is.
                    if (message.item == RequestItem.Invite && message.type == RequestType.Send ||
                        message.item == RequestItem.Life || message.item == RequestItem.Coin)
                        if (instance.friends != null && instance.friends.ContainsKey(message.senderId) || (message.senderId==birthdaySenderID))
                            count++;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Pending gifts sent in FIFO order, one per completed request; each entry stores the receiver
    /// in senderId.
    /// </summary>
    protected List<FacebookMessage> messageQueue = new List<FacebookMessage>();

    #region Main

    /// <summary>
    /// Stores the controller and subscribes to the Soomla events before initializing, so the
    /// initialized and login events find their handlers.
    /// </summary>
    public static void Init(GameController control)
    {
        instance.controller = control;
        InitSoomlaEvents();

        // When the SDK is already initialized or logged in, nothing is re-initialized;
        // OnGameLoaded drives the login flow in that case.
        if (!FB.IsInitialized && !FB.IsLoggedIn)
        {
            if (useSoomla)
            {
                Debug.Log("******Fb not init");
                // OnInitComplete runs when Soomla raises its initialized event, which was
                // subscribed just above.
                SoomlaProfile.Initialize();
            }
            else
                FB.Init(instance.OnInitComplete, instance.OnHideUnity);
        }
    }

    /// <summary>
    /// Each call adds another copy of the handlers, so repeated Init calls without
    /// ClearSoomlaEvents make each event fire its handler several times.
    /// </summary>
    public static void InitSoomlaEvents()
    {
        ProfileEvents.OnSoomlaProfileInitialized += instance.OnInitComplete;
        ProfileEvents.OnLoginFinished += instance.OnSoomlaFacebookLoginFinished;
        ProfileEvents.OnLoginFailed += instance.OnSoomlaFacebookLoginFailed;
        ProfileEvents.OnLoginCancelled += instance.OnSoomlaFacebookLoginCanceled;
    }

    public static void ClearSoomlaEvents()
    {
        ProfileEvents.OnSoomlaProfileInitialized -= instance.OnInitComplete;
        ProfileEvents.OnLoginFinished -= instance.OnSoomlaFacebookLoginFinished;
        ProfileEvents.OnLoginFailed -= instance.OnSoomlaFacebookLoginFailed;
        ProfileEvents.OnLoginCancelled -= instance.OnSoomlaFacebookLoginCanceled;
    }

    /// <summary>
    /// Resetting areMessagesUpdated makes the next GetMessages call start a fresh request load.
    /// </summary>
    void OnInitComplete()
    {
        if (FB.IsLoggedIn)
            OnLoginSuccess();

        areMessagesUpdated = false;
    }

    public static bool isLoginLaunched { get; private set; }

    /// <summary>
    /// The "facebook" payload is what the Soomla login handlers check, so results from other logins
    /// are ignored.
    /// </summary>
    public static void Login()
    {
        isLoginLaunched = true;
        if (useSoomla)
            SoomlaProfile.Login(Provider.FACEBOOK, "facebook");
        else
            FB.LogInWithReadPermissions("user_birthday,public_profile,email,user_location,user_friends".Split(','), instance.OnFacebookLogin);
    }

    public static void Logout()
    {
        FB.LogOut();
    }

    void OnHideUnity(bool isGameShown)
    {
        Debug.Log("Is game showing? " + isGameShown);
    }

    /// <summary>
    /// Direct-SDK login callback. An error reports failure to the controller; no error with no
    /// login counts as a cancel and reports nothing.
    /// </summary>
    void OnFacebookLogin(ILoginResult result)
    {
        string debug;
        if (result.Error != null)
        {
            debug = "Error Response:\n" + result.Error;
            if (controller != null)
                controller.OnLoginResult(false);
        }
        else if (!FB.IsLoggedIn)
        {
            debug = "Login cancelled by Player";
        }
        else
        {
            debug = "Login was successful!";

            OnLoginSuccess();
        }
    }

    /// <summary>
    /// Only payload "facebook" counts; it keeps the profile and then runs the shared success path.
    /// </summary>
    void OnSoomlaFacebookLoginFinished(UserProfile userProfile, string payload)
    {
        if (payload == "facebook")
        {
            soomlaUserData = userProfile;
            OnLoginSuccess();
        }
    }
    void OnSoomlaFacebookLoginFailed(Provider provider, string message, string payload)
    {
        if (payload != "facebook") return;

        Debug.Log("Soomlogin failed");
        Debug.Log(message);
        if (controller != null)
        {
            controller.OnLoginResult(false);
        }
    }

    void OnSoomlaFacebookLoginCanceled(Provider provider, string payload)
    {
        if (payload != "facebook") return;

        Debug.Log("Soomlogin canceled");

        // On the splash there is no game controller yet.
        if (controller != null)
            controller.OnLoginResult(false);
    }

    /// <summary>
    /// Image uploads and story updates set the confirm popup to its sharing-success type before
    /// showing a popup through the controller; other actions are ignored.
    /// </summary>
    void OnSoomlaFacebookSocialAction(Provider provider, SocialActionType actionType, string payload)
    {
        if (actionType == SocialActionType.UPLOAD_IMAGE || actionType == SocialActionType.UPDATE_STORY)
        {
            ConfirmPopup.confirmType = ConfirmPopup.Type.SharingSuccess;
            if (controller != null)
                controller.popups.PopupShow(PopupType.Oops);
        }
    }

    /// <summary>
    /// The shared post-login path for both SDK and Soomla logins. It logs the granted permissions
    /// and remembers Facebook use in PlayerPrefs.
    /// </summary>
    void OnLoginSuccess()
    {
        FB.API("/me/permissions", HttpMethod.GET, response => {
            Debug.Log("FacebookController.OnLoginSuccess() response is: " + response.RawResult);
        });

        PlayerPrefs.SetInt("UseFB", 1);
        // While the splash is up, only the splash is told; data loads are left for OnGameLoaded
        // once the game scene has a controller.
        SplashSelector splashHandler = FindObjectOfType<SplashSelector>();
        if (splashHandler != null)
        {
            splashHandler.OnLoginFinished();
        }

        if (controller != null)
        {
            if (splashHandler == null)
            {
                // Messages are requested first, but MessageRetrieveCoroutine waits until
                // areFriendsLoaded is true before parsing, so sender lookups work.
                LoadMessages();
                LoadMe();
                LoadFriends();
                LoadInvitableFriends();
            }

            controller.OnLoginResult(true);
        }
    }

    /// <summary>
    /// Runs the success path again after a scene load when a session already exists, so data loads
    /// once no splash is present.
    /// </summary>
    public static void OnGameLoaded()
    {
        if (FB.IsLoggedIn)
            instance.OnLoginSuccess();
    }

    #endregion

    #region Me

    /// <summary>
    /// The field list also asks for scores and the nested country code used for region detection.
    /// The flag is cleared so the getters return defaults until the avatar has loaded.
    /// </summary>
    public static void LoadMe()
    {
        FB.API("/me?fields=first_name,last_name,id,scores,birthday,email,gender,location.fields(location.fields(country_code,latitude,longitude))", HttpMethod.GET, instance.OnMeLoaded);
        isUserLoaded = false;
    }

    /// <summary>
    /// An error response leaves me unchanged and isUserLoaded false, so the "me" getters keep
    /// returning their defaults.
    /// </summary>
    void OnMeLoaded(IGraphResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        me = new FacebookFriend();
        // Overwritten by the "id" field below; it only holds the token's ID until then.
        me.id = AccessToken.CurrentAccessToken.UserId;

        WyrmTale.JSON data = new WyrmTale.JSON();
        data.serialized = result.RawResult;

        me.id = data.ToString("id");
        me.firstName = data.ToString("first_name");
        me.lastName = data.ToString("last_name");
        me.birthDate = data.ToString("birthday");
        me.email = data.ToString("email");
        me.gender = data.ToString("gender");

        // The first score entry becomes the player's level; with no scores, level stays at its
        // default.
        if (data.ToJSON("scores").ToArray<JSON>("data").Length > 0)
            me.level = data.ToJSON("scores").ToArray<JSON>("data")[0].ToInt("score");

        JSON location = data.ToJSON("location");
        // The country code sits at location.location.country_code, and each level is checked
        // before it is read.
        if (location != null && location.fields.ContainsKey("location"))
        {
            JSON coords = location.ToJSON("location");
            if (coords != null && coords.fields.ContainsKey("country_code"))
            {
                string countryCode = coords.ToString("country_code");
                RegionFinder.SetCountry(countryCode, true);
            }
        }

        StartCoroutine(LoadMyImage());
    }

    /// <summary>
    /// Polls each frame until the avatar download sets me.image. GetFriendPicture retries on
    /// failure, so this waits until a download succeeds.
    /// </summary>
    IEnumerator LoadMyImage()
    {
        string url = GetFriendPictureUrl(me);
        StartCoroutine(GetFriendPicture(me, url));
        while (me.image == null)
            yield return new WaitForEndOfFrame();

        // isUserLoaded turns true only here, after the picture, so a profile without an avatar
        // still reads as not loaded.
        isUserLoaded = true;

        if (controller != null)
            controller.OnUserLoaded();
    }

    public static string GetMyBirthday()
    {
        if (isUserLoaded)
            return instance.me.birthDate;
        else
            return string.Empty;
    }

    public static string GetMyName()
    {
        if (isUserLoaded)
            return instance.me.firstName + " " + instance.me.lastName;
        else
            return string.Empty;
    }

    public static string GetMyEmail()
    {
        if (isUserLoaded)
            return instance.me.email;
        else
            return string.Empty;
    }

    public static Sprite GetMyAvatar()
    {
        if (isUserLoaded)
            return instance.me.image;
        else
            return null;
    }

    /// <summary>
    /// Unlike the other getters, it returns "N/A" rather than an empty string before loading.
    /// </summary>
    public static string GetMyGender()
    {
        if (isUserLoaded)
            return instance.me.gender;
        else
            return "N/A";
    }
    #endregion

    #region Invitable Friends

    public static void LoadInvitableFriends()
    {
        // Requests up to 50 entries with 96x96 picture URLs taken from the response, unlike real
        // friends, whose URL is built from their ID.
        FB.API("me/invitable_friends?limit=50&fields=first_name,last_name,id,picture.width(96).height(96)", HttpMethod.GET, instance.OnInvitableFriendListReceived);
    }

    void OnInvitableFriendListReceived(IGraphResult result)
    {
        if (result == null)
        {
            Debug.LogError("Invitable friends result is null");
            return;
        }
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        if (invitableFriends == null)
            invitableFriends = new Dictionary<string, FacebookInvitableFriend>();

        WyrmTale.JSON data = new WyrmTale.JSON();
        data.serialized = result.RawResult;

        JSON[] invitableArray = data.ToArray<JSON>("data");
        foreach (JSON friend in invitableArray)
        {
            // IDs already stored are skipped, so names and picture URLs from a later response do
            // not replace earlier ones.
            if (!invitableFriends.ContainsKey(friend.ToString("id")))
            {
                FacebookInvitableFriend frnd = new FacebookInvitableFriend();
                frnd.id = friend.ToString("id");

                frnd.firstName = friend.ToString("first_name");
                frnd.lastName = friend.ToString("last_name");
                frnd.pictureUrl = friend.ToJSON("picture").ToJSON("data").ToString("url");

                invitableFriends.Add(frnd.id, frnd);
            }
        }

        // The converted dictionary holds the same friend objects, so images set by the downloads
        // land on the stored entries. All entries, old ones included, are downloaded again.
        StartCoroutine(LoadFriendsPicturesCoroutine(invitableFriends.ToDictionary(kvp => kvp.Key, kvp => kvp.Value as Friend)));
    }

    /// <summary>
    /// Starts one download per entry, then checks every 0.2 s until every entry has an image. An
    /// empty dictionary finishes after one wait.
    /// </summary>
    IEnumerator LoadFriendsPicturesCoroutine(Dictionary<string, Friend> friendsList, System.Action onComplete = null)
    {
        foreach (KeyValuePair<string, Friend> f in friendsList)
        {
            StartCoroutine(GetFriendPicture(f.Value, f.Value.pictureUrl));
        }

        bool picturesLoaded = false;
        while (!picturesLoaded)
        {
            picturesLoaded = true;
            foreach (KeyValuePair<string, Friend> f in friendsList)
            {
                if (f.Value.image == null)
                    picturesLoaded = false;
            }
            // The wait comes after each check, so even a fully loaded list takes one 0.2 s pause
            // before onComplete runs.
            yield return new WaitForSeconds(0.2f);
        }
        Debug.Log(">>---> FacebookController Finished loading invitable friend pictures");
        if (onComplete != null)
            onComplete();
    }

    #endregion

    #region Friend

    public static void LoadFriends()
    {
        // Asks for up to 50 friends with their scores; the list sits under the "friends" object of
        // the response.
        FB.API("me?fields=id,first_name,friends.limit(50).fields(first_name,last_name,id,scores)", HttpMethod.GET, instance.OnFriendListReceived);
        areFriendsLoaded = false;
    }

    /// <summary>
    /// Adds new friends, requests each one's score, and downloads pictures. Only after all pictures
    /// are in does it add fake friends, set areFriendsLoaded and notify the controller.
    /// </summary>
    void OnFriendListReceived(IGraphResult result)
    {
        if (result == null)
        {
            Debug.LogError("Friend result is null");
            return;
        }
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        if (friends == null)
            friends = new Dictionary<string, FacebookFriend>();

        WyrmTale.JSON data = new WyrmTale.JSON();
        data.serialized = result.RawResult;
        data = data.ToJSON("friends");

        JSON[] friendsArray = data.ToArray<JSON>("data");
        foreach (JSON friend in friendsArray)
        {
            if (!friends.ContainsKey(friend.ToString("id")))
            {
                FacebookFriend frnd = new FacebookFriend();
                frnd.id = friend.ToString("id");

                frnd.firstName = friend.ToString("first_name");
                frnd.lastName = friend.ToString("last_name");

                // -1 means no score; GetFriendScore returns the same value for unknown friends.
                frnd.level = -1;
                if (friend.ToJSON("scores").ToArray<JSON>("data").Length > 0)
                    frnd.level = friend.ToJSON("scores").ToArray<JSON>("data")[0].ToInt("score");

                frnd.pictureUrl = GetFriendPictureUrl(frnd);

                friends.Add(frnd.id, frnd);
                LoadFriendScore(frnd.id);
            }
        }
        Debug.Log(">>---> FacebookController.OnFriendListRecieved() -> " + friends.Count + " friends on list");

        // Everything that depends on a complete friend list happens in this completion callback,
        // which runs only after every real friend's picture has loaded.
        StartCoroutine(LoadFriendsPicturesCoroutine(friends.ToDictionary(kvp => kvp.Key, kvp => kvp.Value as Friend), () =>
        {
            if (fakeFriendsList != null)
                LoadFakeFriends();

            areFriendsLoaded = true;
            Debug.Log(">>---> FacebookController Finished loading friend pictures");

            if (controller != null)
                controller.OnFriendsLoaded();

            StartCoroutine(WaitAndUpdateMap());
        }));
    }

    /// <summary>
    /// Waits frame by frame until the vehicle database is loaded, then refreshes the map locations
    /// if a MapLocationManager is present.
    /// </summary>
    IEnumerator WaitAndUpdateMap()
    {
        while (!VehicleDatabase.isLoaded)
        {
            yield return null;
        }
        MapLocationManager locationManager = FindObjectOfType<MapLocationManager>();
        if (locationManager != null)
        {
            locationManager.UpdateLocations();
        }
    }

    /// <summary>
    /// Needs friends to be non-null; real friends with the same ID take precedence over fake
    /// entries.
    /// </summary>
    public void LoadFakeFriends()
    {
        WyrmTale.JSON data = new WyrmTale.JSON();
        data.serialized = fakeFriendsList.text;
        JSON[] friendList = data.ToArray<JSON>("friends");
        foreach (JSON friend in friendList)
        {
            if (!friends.ContainsKey(friend.ToString("id")))
            {
                FacebookFriend frnd = new FacebookFriend();
                frnd.id = friend.ToString("id");
                frnd.image = instance.fakeFriendImage;
                frnd.firstName = friend.ToString("firstName");
                frnd.lastName = friend.ToString("lastName");
                frnd.birthDate = friend.ToString("birthDate");
                frnd.email = friend.ToString("email");
                frnd.level = friend.ToInt("level");

                friends.Add(frnd.id, frnd);
            }
        }
    }

    /// <summary>
    /// Ignored before friends load or for unknown IDs, so a level update can be lost if it comes
    /// too early.
    /// </summary>
    public static void SetFriendLevel(string id, int level)
    {
        if (!areFriendsLoaded)
            return;

        if (!instance.friends.ContainsKey(id))
            return;

        instance.friends[id].level = level;
    }

    /// <summary>
    /// On error it starts a fresh attempt with the same URL and keeps doing so, which leaves the
    /// image null until a download succeeds.
    /// </summary>
    protected IEnumerator GetFriendPicture(Friend friend, string url)
    {
        WWW www = new WWW(url);
        yield return www;

        if (www.error == null)
        {
            // The 1x1 texture is resized by LoadImageIntoTexture to the downloaded size; the
            // sprite covers the whole texture with its pivot at the center.
            Texture2D t = new Texture2D(1, 1, TextureFormat.RGB24, false);
            www.LoadImageIntoTexture(t);
            friend.image = Sprite.Create(t, new Rect(0, 0, t.width, t.height), (Vector2.one * 0.5f));
            www.Dispose();
            www = null;
        }
        else
        {
            StartCoroutine(GetFriendPicture(friend, url));
        }
    }

    string GetFriendPictureUrl(Friend friend)
    {
        return "https://graph.facebook.com/" + friend.id + "/picture?g&width=96&height=96";
    }

    /// <summary>
    /// Writes into the caller's dictionary under id. On failure the entry is set to null while a
    /// retry runs, and a later success replaces it.
    /// </summary>
    protected IEnumerator GetFbProfilePicture(Dictionary<string, Sprite> destination, string id)
    {
        string url = "https://graph.facebook.com/" + id + "/picture?g&width=96&height=96";
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.Log(www.error);
        }

        if (www.error == null)
        {
            Texture2D t = new Texture2D(1, 1, TextureFormat.RGB24, false);
            www.LoadImageIntoTexture(t);

            if (destination.ContainsKey(id))
                destination[id] = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f);
            else
                destination.Add(id, Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.one * 0.5f));
            www.Dispose();
            www = null;

            // Falls back to a guest avatar chosen from the ID if no sprite ended up in the entry.
            if (destination[id] == null)
            {
                destination[id] = VehicleDatabase.instance.GuestAvatarsHolder.GetSpriteByIndex(VehicleDatabase.instance.GetGuestAvatarForRandomFbUser(id));
            }
        }
        else
        {
            Debug.Log(www.error);
            // The retry's coroutine first yields on its download, so the null assignment below
            // always happens before that retry can write a sprite.
            StartCoroutine(GetFbProfilePicture(destination, id));
            if (destination.ContainsKey(id))
                destination[id] = null;
            else
                destination.Add(id, null);
        }
    }

    public static void GetFbProfileImage(Dictionary<string, Sprite> destination, string id)
    {
        instance.StartCoroutine(instance.GetFbProfilePicture(destination, id));
    }

    /// <summary>
    /// Lookup order: random player avatars, random guest avatars, bot avatars, the current Parse
    /// user's guest avatar, then Facebook friends. The first non-null sprite wins; null or "test"
    /// gives null.
    /// </summary>
    public static Sprite GetImageForId(string id)
    {
        if (string.IsNullOrEmpty(id) || id == "test")
            return null;

        if (VehicleDatabase.instance.RandomPlayerAvatars.ContainsKey(id) && VehicleDatabase.instance.RandomPlayerAvatars[id] != null)
            return VehicleDatabase.instance.RandomPlayerAvatars[id];

        if (VehicleDatabase.instance.RandomPlayerGuestAvatars.ContainsKey(id) && VehicleDatabase.instance.RandomPlayerGuestAvatars[id] != null)
            return VehicleDatabase.instance.RandomPlayerGuestAvatars[id];

        if (VehicleDatabase.instance.BotAvatars.ContainsKey(id) && VehicleDatabase.instance.BotAvatars[id] != null)
            return VehicleDatabase.instance.BotAvatars[id];

        if (id == ParseManager.user.userData.ObjectId)
        {
            return VehicleDatabase.instance.GetAvatarForId(ParseManager.user.GetData<int>(ParseUserData.guestAvatarId));
        }

        return GetFriendImage(id);
    }

    /// <summary>
    /// Returns null until friends are loaded, even for the player's own ID. The birthday sender
    /// gets birthdaySprite only if it is not in the friend dictionary.
    /// </summary>
    public static Sprite GetFriendImage(string friendId)
    {
        if (!areFriendsLoaded)
            return null;

        if (friendId == AccessToken.CurrentAccessToken.UserId)
            return instance.me.image;

        if (instance.friends.ContainsKey(friendId))
        {
            if (instance.friends[friendId].image != null)
                return instance.friends[friendId].image;
            else
            {
                // A friend without an image gets the guest avatar of their player data (or a
                // random one).
                return VehicleDatabase.instance.GuestAvatarsHolder.GetSpriteByIndex(VehicleDatabase.instance.GetGuestAvatarForFriend(friendId));
            }
        }
        else
        if (friendId == birthdaySenderID)
            return instance.birthdaySprite;

        return null;
    }

    /// <summary>
    /// Empty until friends are loaded; afterwards it includes fake friends, in dictionary order.
    /// </summary>
    public static string[] GetFriendsIds()
    {
        if (!areFriendsLoaded)
            return new string[0];

        string[] ids = new string[instance.friends.Count];
        int c = 0;
        foreach (KeyValuePair<string, FacebookFriend> kvp in instance.friends)
            ids[c++] = kvp.Key;

        return ids;
    }

    /// <summary>
    /// For example, level 5 with friends A and B on level 5 and the map showing level 5 gives
    /// [myId, A, B]. A MapLogic must be in the scene.
    /// </summary>
    public static string[] GetFriendsOnLevel(int level)
    {
        if (!areFriendsLoaded)
            return new string[0];

        List<string> ids = new List<string>();
        foreach (KeyValuePair<string, FacebookFriend> kvp in instance.friends)
        {
            if (kvp.Value.level == level)
                ids.Add(kvp.Value.id);
        }

        if (FindObjectOfType<MapLogic>().currentLevel == level)
            ids.Insert(0, instance.me.id);

        return ids.ToArray();
    }

    /// <summary>
    /// Has no loaded check, so it needs the friend dictionary to have been created by a friend
    /// load.
    /// </summary>
    public static bool DoesFriendExist(string id)
    {
        return instance.friends.ContainsKey(id);
    }

    /// <summary>
    /// Returns a new list each call, so callers can change it without touching the cache.
    /// </summary>
    public static List<FacebookInvitableFriend> GetInvitableFriends()
    {
        if (!FB.IsLoggedIn || instance.invitableFriends == null)
            return new List<FacebookInvitableFriend>();

        return instance.invitableFriends.Values.ToList<FacebookInvitableFriend>();
    }

    public static void SetScore(int score)
    {
    }

    /// <summary>
    /// Requests a score for every friend ID, fake ones included.
    /// </summary>
    public static void UpdateFriendsScores()
    {
        if (!areFriendsLoaded)
            return;

        foreach (KeyValuePair<string, FacebookFriend> kvp in instance.friends)
        {
            LoadFriendScore(kvp.Value.id);
        }
    }

    static void LoadFriendScore(string id)
    {
        // The method group binds to the IGraphResult overload, which is the one matching the SDK
        // callback type.
        FB.API(id + "/scores", HttpMethod.GET, instance.OnFriendScoreLoaded);
    }

    /// <summary>
    /// Posts the score as a string form field; it does nothing when logged out.
    /// </summary>
    public static void SetMyScore(int score)
    {
        if (!FB.IsLoggedIn)
            return;

        var scoreData = new Dictionary<string, string>();
        scoreData["score"] = score.ToString();

        FB.API("/me/scores", HttpMethod.POST, instance.OnMyScorePosted, scoreData);
    }

    void OnMyScorePosted(IGraphResult result)
    {

    }

    void OnFriendScoreLoaded(string friendId, int level)
    {
    }

    void OnFriendScoreLoaded(IGraphResult result)
    {

    }

    /// <summary>
    /// -1 covers three cases: friends not loaded, unknown ID, or a friend with no score.
    /// </summary>
    public static int GetFriendScore(string friendId)
    {
        int level = -1;
        if (areFriendsLoaded && instance.friends.ContainsKey(friendId))
        {
            level = instance.friends[friendId].level;
        }

        return level;
    }
    #endregion
    /// <summary>
    /// Passing null recipients lets the player pick friends in the dialog, up to 100; the payload
    /// marks it as an Ask for one life.
    /// </summary>
    public static void RequestLives()
    {
        FB.AppRequest("I'm out of lives, can you send me some?",
          null,
          null,
          null,
          100,
          GetRequestData(RequestType.Ask, RequestItem.Life, 1).serialized,
          "Select friends",
          instance.OnLifeRequestsSent);
    }

    void OnLifeRequestsSent(IAppRequestResult result)
    {
    }

    #region Messages
    /// <summary>
    /// Clears the flag at once, so GetMessages returns null until the new response has been parsed.
    /// </summary>
    public static void LoadMessages()
    {
        FB.API("me/apprequests", HttpMethod.GET, instance.OnMessagesRetrieved);
        areMessagesUpdated = false;
    }

    void OnMessagesRetrieved(IGraphResult result)
    {
        if (result.Error != null)
            return;

        // Unity's overloaded equality makes a destroyed component compare equal to null, so no
        // coroutine is started on it.
        if (this != null)
            StartCoroutine(MessageRetrieveCoroutine(result));
    }

    IEnumerator MessageRetrieveCoroutine(IGraphResult result)
    {
        string serialized = result.RawResult;

        // Message senders are looked up in friends, so parsing waits until the friend list and its
        // pictures are done.
        while (!areFriendsLoaded)
            yield return new WaitForEndOfFrame();

        // Fake messages survive the refresh; real ones are rebuilt from the response.
        if (messages != null)
        {
            ClearMessages();
        }
        else
            messages = new List<FacebookMessage>();

        JSON response = new JSON();
        response.serialized = serialized;
        JSON[] dataArray = response.ToArray<JSON>("data");

        foreach (JSON message in dataArray)
        {
            JSON sender = message.ToJSON("from");
            string senderId = sender.ToString("id");

            // Requests from senders who are not loaded friends are skipped and kept on the server.
            if (!friends.ContainsKey(senderId) && (senderId!=birthdayMessageID))
            {
                Debug.Log("No such friend, trying to update " + senderId + ". " + message.ToString("data"));
                continue;
            }
            else
            {
                string senderName = friends[sender.ToString("id")].firstName;
                string id = message.ToString("id");
                string msgData = message.ToString("data");

                // Requests without a data payload are deleted both locally and on the server as
                // they are found.
                if (msgData != string.Empty)
                {
                    FacebookMessage msg = new FacebookMessage(message.ToString("data"), senderName, senderId, id);
                    messages.Add(msg);
                }
                else
                    DeleteMessage(id);    //we delete the wrong ones as they appear
            }
        }

        areMessagesUpdated = true;
        // Requires a controller; the flag is already set before it is notified.
        controller.OnRequestsLoaded();
    }

    /// <summary>
    /// Adds a local one-life gift; marking it fake keeps it through later refreshes. Needs messages
    /// to exist.
    /// </summary>
    public void SendTestMessage()
    {
        FacebookMessage message = new FacebookMessage();
        message.amount = 1;
        message.type = RequestType.Send;
        message.item = RequestItem.Life;
        message.id = "100000000000003";
        message.senderId = "100000000000003";
        message.sender = "Tester";
        message.fake = true;
        messages.Add(message);
    }
    /// <summary>
    /// Removal happens in a second pass because removing from a List during foreach throws.
    /// </summary>
    void ClearMessages()
    {
        List<FacebookMessage> toDelete = new List<FacebookMessage>();
        foreach (FacebookMessage message in messages)
        {
            if (!message.fake)
                toDelete.Add(message);
            else
                Debug.LogWarning("Retaining fake message " + message.id);
        }

        foreach (FacebookMessage message in toDelete)
        {
            messages.Remove(message);
        }
        toDelete.Clear();
    }

    /// <summary>
    /// Returns null and starts a load when the list is stale, so callers have to ask again later.
    /// </summary>
    public static List<FacebookMessage> GetMessages()
    {
        if (!areMessagesUpdated)
        {
            LoadMessages();
            return null;
        }

        return instance.messages;
    }

    /// <summary>
    /// IDs are copied first because DeleteMessage removes entries from the list being read.
    /// </summary>
    public static void DeleteAllMessages()
    {
        string[] ids = new string[instance.messages.Count];
        for (int i = 0; i < instance.messages.Count; i++)
            ids[i] = instance.messages[i].id;

        for (int i = 0; i < ids.Length; i++)
            DeleteMessage(ids[i]);
    }

    /// <summary>
    /// Removes the last local match, if there is one, and always sends a Graph DELETE for the ID,
    /// fake IDs included, without a callback.
    /// </summary>
    public static void DeleteMessage(string id)
    {
        FacebookMessage message = null;
        foreach (FacebookMessage msg in instance.messages)
        {
            if (msg.id == id)
                message = msg;
        }
        if(message!=null)
            instance.messages.Remove(message);

        FB.API("/" + id, HttpMethod.DELETE, null);
    }

    public static FacebookMessage GetMessage(string messageId)
    {
        FacebookMessage message = null;
        foreach (FacebookMessage msg in instance.messages)
        {
            if (msg.id == messageId)
            {
                message = msg;
                break;
            }
        }
        return message;
    }
    #endregion

    /// <summary>
    /// Sends right away when idle; otherwise queues the gift, and OnObjectsSent sends it after the
    /// current request completes.
    /// </summary>
    public static void SendObjects(string receiverId, RequestItem item, int amount)
    {
        if (!instance.isRequestSending)
        {
            SendObjectRequest(receiverId, item, amount);
        }
        else
        {
            FacebookMessage data = new FacebookMessage();
            data.item = item;
            data.amount = amount;
            data.senderId = receiverId;

            instance.messageQueue.Add(data);
        }
    }

    /// <summary>
    /// Sets the busy flag before opening the dialog, addressed to the single receiver, with a Send
    /// payload for the item and amount.
    /// </summary>
    static void SendObjectRequest(string receiverId, RequestItem item, int amount)
    {
        instance.isRequestSending = true;

        Debug.Log(receiverId + " " + item + " " + amount);

        FB.AppRequest(
        "Hey, I sent you a gift!",
        new string[] { receiverId },
        null,
        null,
        100,
        GetRequestData(RequestType.Send, item, amount).serialized,
        "Select friends",
        instance.OnObjectsSent);
    }

    protected void OnObjectsSent(IAppRequestResult result)
    {
        // The sending flag is cleared on every result, so a failed request does not hold back
        // later gifts.
        isRequestSending = false;

        // After an error the queue is not drained; queued gifts wait until a later send completes
        // without error.
        if (result.Error != null)
            return;

        //we resend if anything has been left
        if (instance.messageQueue.Count > 0)
        {
            // The next request sets isRequestSending again, so queued gifts go out one per
            // completion, oldest first.
            SendObjectRequest(instance.messageQueue[0].senderId, instance.messageQueue[0].item, instance.messageQueue[0].amount);
            instance.messageQueue.RemoveAt(0);
        }
    }


    /// <summary>
    /// Creates a local message without a server request. The sender's friend name is preferred over
    /// the given name, and fake marks it to survive refreshes.
    /// </summary>
    public static void SendFakeMessage(string sender, string senderId, RequestType type, RequestItem item, int amount)
    {
        if (instance.messages == null)
            instance.messages = new List<FacebookMessage>();

        FacebookMessage message = new FacebookMessage();

        if (instance.friends != null && instance.friends.ContainsKey(senderId))
        {
            message.sender = instance.friends[senderId].firstName;
        }
        else
            message.sender = sender;

        message.senderId = senderId;
        // A random float from 1e9 to 1e10 turned into a string; birthday messages get the fixed
        // birthdayMessageID instead.
        message.id = Random.Range(1e+09f, 1e+10f).ToString();

        if(senderId==FacebookController.birthdaySenderID)
            message.id = FacebookController.birthdayMessageID;

        message.type = type;
        message.item = item;
        message.amount = amount;
        message.fake = true;

        instance.messages.Add(message);
        Debug.LogWarning("Added fake message " + message.id);

        // The controller hears about it only when logged in; otherwise the message waits in the
        // list.
        if (FB.IsLoggedIn)
            instance.controller.OnRequestsLoaded();
    }

    /// <summary>
    /// A null ids list lets the player pick recipients in the dialog; the payload marks it as an
    /// Ask Invite.
    /// </summary>
    public static void InviteFriends(List<string> ids = null)
    {
        FB.AppRequest(
        "Come play this awesome game!",
        ids,
        null,
        null,
        100,
        GetRequestData(RequestType.Ask, RequestItem.Invite, 1).serialized,
        "Select friends",
        instance.OnInvitesCompleted);
    }

    void OnInvitesCompleted(IAppRequestResult result)
    {
        if (result.Error != null)
            return;

        WyrmTale.JSON res = new WyrmTale.JSON();
        res.serialized = result.RawResult;
        // The result's "to" array holds the recipients' IDs, which are passed to the controller.
        string[] sendIds = res.ToArray<string>("to");
        controller.OnInvitesSent(sendIds);
    }

    /// <summary>
    /// Distinct senders of Ask Invite requests, in first-seen order; empty until messages are
    /// updated.
    /// </summary>
    public static List<string> GetInviteIds()
    {
        List<string> ids = new List<string>();
        if (!areMessagesUpdated)
            return ids;

        foreach (FacebookMessage msg in instance.messages)
        {
            if (msg.item == RequestItem.Invite && msg.type == RequestType.Ask && !ids.Contains(msg.senderId))
                ids.Add(msg.senderId);
        }
        return ids;
    }

    /// <summary>
    /// Capped at one recipient and with no callback; its Send Invite payload is the kind
    /// displayMessagesCount counts for the receiver.
    /// </summary>
    public static void SendInviteConfirmation(string id)
    {
        FB.AppRequest(
        "Invitation accepted!",
        new string[] { id },
        null,
        null,
        1,
        GetRequestData(RequestType.Send, RequestItem.Invite, 1).serialized,
        "Select friends",
        null);
    }
    /// <summary>
    /// share media via facebook application and url sharing dialog
    /// </summary>
    public static void ShareMedia(string caption, string message, Texture2D texture)
    {
        SPShareUtility.ShareMedia(caption, message, texture);
    }

    /// <summary>
    /// When logged out it starts a login and returns, so the caller must post again afterwards. It
    /// uploads only on the Soomla path.
    /// </summary>
    public static void PostPicture(Texture2D tex, string title, string message)
    {
        if (!FB.IsLoggedIn)
        {
            Login();
            return;
        }

        if (!useSoomla)
            return;

        // Uploads at once if publish_actions is already granted; otherwise it asks for it and
        // uploads only if that login neither fails nor is cancelled.
        if (AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions"))
        {
            Debug.Log("Trying to post here");
            SoomlaProfile.UploadImage(Provider.FACEBOOK, message, title, tex, string.Empty);
        }
        else
        {
            List<string> permissions = new List<string>();
            permissions.Add("publish_actions");
            FB.LogInWithPublishPermissions(permissions, delegate (ILoginResult loginResult)
            {
                Debug.Log("sucessfully login with publish permissions" + loginResult.RawResult);
                if (!string.IsNullOrEmpty(loginResult.Error) || loginResult.Cancelled)
                    return;

                Debug.Log("sucessfully login with publish permissions" + AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions"));

                Debug.Log("Trying to post here");
                SoomlaProfile.UploadImage(Provider.FACEBOOK, message, title, tex, string.Empty);
            });
        }

    }

    public static void LikePage()
    {
        OpenFacebookPage();
    }

    public static void LikeASPage()
    {
        OpenASFacebookPage();
    }

    /// <summary>
    /// Tries the app link first; if OpenURL returned within 2 s of real time, the browser address
    /// is opened as well.
    /// </summary>
    static void OpenASFacebookPage()
    {
        float t1 = Time.realtimeSinceStartup;
        Application.OpenURL("fb://page/100000000000001");
        if ((Time.realtimeSinceStartup - t1) <= 2.0f)
        {
            Debug.Log("Failed opening fb app... opening in browser");
            Application.OpenURL("https://www.facebook.com/100000000000001");//facebook url
        }
    }

    static void OpenFacebookPage()
    {
        float t1 = Time.realtimeSinceStartup;
        Application.OpenURL("fb://page/100000000000002");
        if ((Time.realtimeSinceStartup - t1) <= 2.0f)
        {
            Debug.Log("Failed opening fb app... opening in browser");
            Application.OpenURL("https://www.facebook.com/100000000000002");//facebook url
        }
    }

    /// <summary>
    /// Posts a fixed story through Soomla with an empty payload; PostFeedCompleted differs only in
    /// its message text.
    /// </summary>
    public static void PostFeed()
    {
        SoomlaProfile.UpdateStory(Provider.FACEBOOK,
                "Check out this awesome new app! Springfield Mania! #springfieldmania",
                "Springfield Mania!",
                "Check it out!",
                "Great game!",
                "http://share.example/game",
                "https://cdn.example/shareIconNew.jpg",
                string.Empty);
    }

    public static void PostFeedCompleted()
    {
        SoomlaProfile.UpdateStory(Provider.FACEBOOK,
                "I just completed all the levels of Springfield Mania! #springfieldmania",
                "Springfield Mania!",
                "Check it out!",
                "Great game!",
                "http://share.example/game",
                "https://cdn.example/shareIconNew.jpg",
                string.Empty);
    }

    /// <summary>
    /// Builds the request payload with type and item as their integer enum values plus the amount;
    /// callers send its serialized string as the app request data.
    /// </summary>
    public static JSON GetRequestData(RequestType type, RequestItem item, int amount)
    {
        JSON data = new JSON();
        data["type"] = (int)type;
        data["item"] = (int)item;
        data["amount"] = amount;

        return data;
    }
}
