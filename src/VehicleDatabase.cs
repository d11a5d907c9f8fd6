/*
 * Keeps the game's vehicle catalog and the social data shown next to it: friends' chosen vehicles,
 * guest avatars, bots and randomly matched players. Load starts a worker thread that queries Parse
 * for VehicleData rows, builds one VehicleEntry per row and queues an image request for each
 * picture it needs. A main-thread coroutine waits for that thread to end, then takes the sprites
 * from VehicleSpritesHolder and sets isLoaded. A separate coroutine fetches friends' PlayerData
 * rows, fills the friend dictionaries and bot avatars, then fires an update event and refreshes
 * map locations. The lookup, cost-ranking and name-formatting helpers read the catalog and friend
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Unity;
using Parse;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
///     VehicleDatabase is a singleton that keeps track of all of the vehicles in game.
///     It also does some handling of the vehicles, such as comparing
///     costs.
/// </summary>
public class VehicleDatabase : Singleton<VehicleDatabase> {
    /// <summary>
    /// Filled by DoDownloadImagesData on the worker thread, and grown one entry at a time by
    /// UpdatingVehicles. Each entry's position is the index stored in its queued image requests.
    /// Most methods here use it without a null check, so Load must have finished first;
    /// GetVehiclesForCategory is the only one that checks for null.
    /// </summary>
    public VehicleEntry[] vehicles;

    /// <summary>
    /// Creates the image queues and avatar collections when the object is constructed.
    /// FinishLoadingResources therefore finds the queues present, and the random-player methods can
    /// add to the avatar dictionaries before any load has run.
    /// </summary>
    public VehicleDatabase() {
        queueBasic = new List<VehicleImageParams>();
        queueAdditional = new List<VehicleImageParams>();
        BotAvatars = new Dictionary<string, Sprite>();
        RandomPlayers = new List<ParseObject>();
        RandomPlayerAvatars = new Dictionary<string, Sprite>();
        RandomPlayerGuestAvatars = new Dictionary<string, Sprite>();
    }
    /// <summary>
    /// The fallback id: GetVehicleWithId returns its entry for unknown ids, and the friend and
    /// ranking helpers return it when they have no data.
    /// </summary>
    public static string DefaultVehicleId = "r_bicycle";
    
    /// <summary>
    /// Static, so it is shared by every instance. Start and Load set it to false, and
    /// FinishLoadingResources sets it to true. SetPurchasedCoroutine polls it before touching any
    /// entry.
    /// </summary>
    public static bool isLoaded { get; private set; }
    public bool areFriendsVehiclesLoaded { get; protected set; }
    /// <summary>
    /// Set once in Start: 1 when the screen is taller than 1136 pixels, otherwise 0.5.
    /// </summary>
    public float textureRatio { get; private set; }

    private int currentVersion;
    private bool _randomPlayersLoaded = false;
    private bool _randomPlayersUpdated = false;
    private bool _botsLoaded = false;
    public Dictionary<string, Sprite> BotAvatars;

    /// <summary>
    /// Keyed by friend Facebook id. GettingFriendsVehicles creates all three dictionaries fresh on
    /// each run. Start creates only friendsVehicles, so friendsData stays null until a friends run
    /// has begun.
    /// </summary>
    private Dictionary<string,string> friendsVehicles;
    private Dictionary<string, int> friendsGuestAvatars;
    private Dictionary<string, ParseObject> friendsData;
    /// <summary>
    /// Replaced wholesale by the GetRandomUsers callback. ValidateRandomsWithFriends removes
    /// entries from it, UpdateRandomUsers edits entries in place, and UpdateDataForRandom replaces
    /// entries.
    /// </summary>
    public List<ParseObject> RandomPlayers;
    /// <summary>
    /// RandomPlayerAvatars is keyed by Facebook id and holds profile pictures.
    /// RandomPlayerGuestAvatars is keyed by Parse object id and holds guest sprites.
    /// </summary>
    public Dictionary<string,Sprite> RandomPlayerAvatars;
    public Dictionary<string, Sprite> RandomPlayerGuestAvatars;
    private bool _randomsPicturesLoaded = false;

    public bool useSnow = false;

    private bool isGettingFriendsVehicles = false;

    private bool isConfigReceived;
    private bool isVersionCurrent;
    private int pendingVersion;

    public VehiclesHolder VehicleSpritesHolder;
    public SpriteIntHolder GuestAvatarsHolder;

    /// <summary>
    /// Any number of calls is allowed. The coroutine exits at once while an earlier run is still in
    /// progress.
    /// </summary>
    public void UpdateFriendsVehicles() {
        UnityEngine.Debug.Log("Update Friends Vehicles");
        StartCoroutine(GettingFriendsVehicles());
    }

    public bool IsGettingFriendsVehicles {
        get { return isGettingFriendsVehicles; }
    }

    /// <summary>
    /// Runs in this order: set the guard flag, then, if logged in, wait for the friend list, query
    /// PlayerData and merge each row into the three friend dictionaries. Next it loads bots once,
    /// then publishes the results. Each wait yields one frame at a time and has no timeout.
    /// </summary>
    IEnumerator GettingFriendsVehicles() {
        if(isGettingFriendsVehicles)
            yield break;

        // Set before the first yield so that a second call in the same frame already sees the
        // guard.
        isGettingFriendsVehicles = true;

        // areFriendsVehiclesLoaded is not reset here. After the first run, getters gated on it
        // read these new dictionaries while they are still being filled.
        friendsVehicles = new Dictionary<string, string>();
        friendsGuestAvatars = new Dictionary<string, int>();
        friendsData = new Dictionary<string, ParseObject>();

        List<string> friends = new List<string>();
        IEnumerable<ParseObject> queryResult = new List<ParseObject>();


        if (FB.IsLoggedIn) {
            // Stores the logged-in player's own guest avatar under their own Facebook id, so
            // GetGuestAvatarForFriend also answers for the player.
            friendsGuestAvatars.Add( ParseManager.user.GetData<string>("playerFacebookId"), ParseManager.user.GetData<int>("guestAvatar"));
        }

        if(FB.IsLoggedIn) {
            Logger.Log(">>---> VehicleDatabase.GettingFriendsVehicles() launched");
            while(!FacebookController.areFriendsLoaded)
                yield return null;
            friends = new List<string>(FacebookController.GetFriendsIds());

            // Asks for PlayerData rows whose playerFacebookId is one of the friend ids, capped at
            // 999 rows.
            ParseQuery<ParseObject> query = ParseObject.GetQuery("PlayerData").WhereContainedIn ("playerFacebookId", friends).Limit(999);
            Task<IEnumerable<ParseObject>> queryComplete = query.FindAsync ();
            while (!queryComplete.IsCompleted && queryComplete.Exception == null)
                yield return null;

            if (queryComplete.Exception == null)
            {
                string selectedId = string.Empty;
                string friendId  = string.Empty;
                int guestAvatar = 0;
                foreach (ParseObject data in queryComplete.Result)
                {
                    if (data == null)
                    {
                        Debug.LogWarning("VehicleDatabase.GettingFriensVehicles() null value in query for PlayerData");
                        continue;
                    }
                    friendId = data.Get<string>("playerFacebookId");
                    selectedId = data.Get<string>("selectedVehicle");
                    guestAvatar = ParseManager.user.GetData<int>(data, "guestAvatar");

                    // Each dictionary is written as an upsert, so when two rows share a Facebook
                    // id, the later row wins in all three dictionaries.
                    if (friendsVehicles.ContainsKey(friendId))
                    {
                        friendsVehicles[friendId] = selectedId;
                    }
                    else
                    {
                        friendsVehicles.Add(friendId, selectedId);
                    }
                    if (friendsGuestAvatars.ContainsKey(friendId))
                        friendsGuestAvatars[friendId] = guestAvatar;
                    else
                        friendsGuestAvatars.Add(friendId, guestAvatar);

                    if (friendsData.ContainsKey(friendId))
                        friendsData[friendId] = data;
                    else
                        friendsData.Add(friendId, data);

                    // Only ever raises a friend's level. For example, a stored score of 5 and a
                    // row level of 7 sets 7, while a stored score of 9 is left alone.
                    if (FacebookController.GetFriendScore(friendId) < data.Get<int>("gameplayLevel"))
                        FacebookController.SetFriendLevel(friendId, data.Get<int>("gameplayLevel"));
                }

                // Remains the empty list when the player is not logged in or the query faulted.
                // The event below sends whichever one it holds.
                queryResult = queryComplete.Result;
            }
        }

        // Bots are fetched once per instance; later refreshes skip this block. The flag also
        // protects GetBotAvatars, whose Dictionary.Add calls would throw on a second pass over the
        // same bot ids.
        if (!_botsLoaded)
        {
            BotsManager.Instance.GetBots();
            while (!BotsManager.Instance.BotsAreLoaded)
            {
                yield return null;
            }
            GetBotAvatars();
            _botsLoaded = true;
        }



        UnityEngine.Debug.Log("Friends are loaded");
        if (FB.IsLoggedIn) {
            (new SMEvents.FriendVehiclesUpdate(queryResult)).FireEvent();
        }

        // Set even when the player is not logged in or the query failed. The getters then answer
        // from empty dictionaries with their defaults.
        areFriendsVehiclesLoaded = true;

        // The map refresh is optional: it is skipped when no MapLocationManager exists in the
        // scene.
        var mlm = FindObjectOfType<MapLocationManager>();
        if (mlm != null) {
            mlm.UpdateFriendsLocations ();
        }
        isGettingFriendsVehicles = false;
    }

    private void GetBots()
    {

    }

    /// <summary>
    /// Each bot's guestAvatar field is an index into GuestAvatarsHolder. The resulting sprite is
    /// stored under the bot's Parse object id.
    /// </summary>
    private void GetBotAvatars()
    {
        Sprite botAvatar;

        for (int i = 0; i < BotsManager.Instance.Bots.Count; i++)
        {
            botAvatar = GuestAvatarsHolder.GetSpriteByIndex(ParseManager.user.GetData<int>(BotsManager.Instance.Bots[i], "guestAvatar"));
            BotAvatars.Add(BotsManager.Instance.Bots[i].ObjectId, botAvatar);
        }
    }

    /// <summary>
    /// Here id is a guest-avatar index into GuestAvatarsHolder, not a user id.
    /// </summary>
    public Sprite GetAvatarForId(int id)
    {
        return GuestAvatarsHolder.GetSpriteByIndex(id);
    }

    /// <summary>
    /// Removes every random player who is also a friend, together with both of that player's avatar
    /// entries. Matches are collected in a first pass and removed in a second, so that removals do
    /// not shift RandomPlayers while it is being walked by index.
    /// </summary>
    private void ValidateRandomsWithFriends(List<string> friendsFbIds)
    {
        List<ParseObject> friendsRandoms = new List<ParseObject>();

        for (int i = 0, length = RandomPlayers.Count; i < length; i++)
        {
            ParseObject random = RandomPlayers[i];
            string randomFbId = random.Get<string>("playerFacebookId");
            if (friendsFbIds.Contains(randomFbId))
            {
                friendsRandoms.Add(random);
            }
        }

        for (int i = 0; i < friendsRandoms.Count; i++)
        {
            string randomId = friendsRandoms[i].ObjectId;
            string randomFbId = friendsRandoms[i].Get<string>("playerFacebookId");
            if (RandomPlayers.Contains(friendsRandoms[i]))
            {
                RandomPlayers.Remove(friendsRandoms[i]);
            }
            // Guest avatars are keyed by object id and profile avatars by Facebook id, so each
            // dictionary is cleaned with its own key.
            if (RandomPlayerGuestAvatars.ContainsKey(randomId))
                RandomPlayerGuestAvatars.Remove(randomId);

            if (RandomPlayerAvatars.ContainsKey(randomFbId))
                RandomPlayerAvatars.Remove(randomFbId);
        }

    }

    /// <summary>
    /// Mutates both caller lists: it appends the player's own selected vehicle and, when logged in,
    /// the player's own Facebook id. Both lists are then sent comma-joined to the getRandomPlayers
    /// cloud function; for example, ["a","b"] plus own "c" becomes "a,b,c". The continuation runs
    /// when the task finishes, not inside this call, so callers must watch _randomPlayersLoaded.
    /// </summary>
    private void GetRandomUsers(List<string> friendVehiclesList, List<string> friendIds)
    {
        friendVehiclesList.Add(ParseManager.user.GetData<string>("selectedVehicle"));

        if (FB.IsLoggedIn)
            friendIds.Add(ParseManager.user.GetData<string>("playerFacebookId"));

        string vehicles = string.Join(",",friendVehiclesList.ToArray());
        string friends = string.Join(",", friendIds.ToArray());

        string functionName = "getRandomPlayers";

        var dictionary = new Dictionary<string, object>();
        dictionary.Add("vehicles", vehicles);
        dictionary.Add("friends", friends);
        dictionary.Add("userObjectId", ParseManager.user.userData.ObjectId);

        ParseCloud.CallFunctionAsync<IList<ParseObject>>(functionName, dictionary).
        ContinueWith(t =>
                     {
            RandomPlayers = t.Result.ToList();
            _randomPlayersLoaded = true;
        });
    }

    private void UpdateRandomUsers()
    {
        // A deferred LINQ query over RandomPlayers. It is enumerated again for the Count in the
        // callback, so that count reflects RandomPlayers at callback time.
        IEnumerable<string> playersToUpdate = RandomPlayers.Select(r => r.ObjectId);
        ParseQuery<ParseObject> query = ParseObject.GetQuery("PlayerData");
        query.WhereContainedIn("objectId", playersToUpdate ).Select("gameplayLevel").Select("ObjectId");

        query.FindAsync().ContinueWith(t =>
                                       {
            // A count mismatch only logs a warning; the levels that did arrive are still applied.
            if (t.Result.Count() != playersToUpdate.Count())
            {
                Debug.LogWarning("VehicleDatabase:UpdateRandomUsers () Query result contians wrong count of players");
            }
            Dictionary<string, int> data = new Dictionary<string, int>();
            foreach (ParseObject r in t.Result)
            {
                data.Add(r.ObjectId, r.Get<int>("gameplayLevel"));
            }

            // Copies levels into the existing objects in place. Players absent from the result
            // keep their previous gameplayLevel.
            for (int i = 0; i < RandomPlayers.Count;i++)
            {
                ParseObject random = RandomPlayers[i];
                if (data.ContainsKey(random.ObjectId))
                    random["gameplayLevel"] = data[random.ObjectId];
            }
            _randomPlayersUpdated = true;
        });
    }

    /// <summary>
    /// Gathers the usable Facebook ids, meaning non-empty and not "N/A". It requests a profile
    /// image for each id into a fresh RandomPlayerAvatars, then waits frame by frame until every id
    /// has a key. After that it rebuilds RandomPlayerGuestAvatars for all random players, and for
    /// the player when logged out.
    /// </summary>
    private IEnumerator GetRandomAvatars()
    {
        string[] fbIds = RandomPlayers.Select(p => ParseManager.user.GetData<string>(p, "playerFacebookId")).Where( fbId => !string.IsNullOrEmpty(fbId) && fbId != "N/A").ToArray();
        RandomPlayerAvatars = new Dictionary<string, Sprite>();

        foreach (string fbId in fbIds)
        {
            FacebookController.GetFbProfileImage(RandomPlayerAvatars, fbId);
        }

        // Yields before checking, so requests made this frame have a frame to arrive. The flag is
        // never set back to false, so once it is true, later runs skip this wait.
        while (!_randomsPicturesLoaded)
        {
            yield return null;
            _randomsPicturesLoaded = true;
            foreach (string fbId in fbIds)
            {
                if (!RandomPlayerAvatars.ContainsKey(fbId))
                {
                    _randomsPicturesLoaded = false;
                }
            }
        }

        RandomPlayerGuestAvatars = new Dictionary<string, Sprite>();

        if (!FB.IsLoggedIn)
        {
            // When logged out, the player's own guest avatar is stored under their Parse object
            // id, alongside the random players.
            RandomPlayerGuestAvatars.Add(ParseManager.user.userData.ObjectId, GuestAvatarsHolder.GetSpriteByIndex(ParseManager.user.GetData<int>("guestAvatar")));
        }

        for (int i = 0; i < RandomPlayers.Count;i++)
        {
            Sprite avatar = GuestAvatarsHolder.GetSpriteByIndex(ParseManager.user.GetData<int>(RandomPlayers[i],"guestAvatar"));
            // Dictionary.Add needs each object id to appear only once across RandomPlayers and the
            // player's own entry, because the dictionary was just recreated.
            RandomPlayerGuestAvatars.Add(RandomPlayers[i].ObjectId, avatar);
        }
    }

    /// <summary>
    /// Handles one user. A usable Facebook id triggers a profile-image request and a frame-by-frame
    /// wait until the picture is stored; otherwise the guest sprite is added at once. onComplete
    /// runs after either path.
    /// </summary>
    public IEnumerator GetRandomUserAvatar(ParseObject user, Action onComplete = null)
    {
        string fbId = ParseManager.user.GetData<string>(user, "playerFacebookId");
        string objectId = user.ObjectId;

        if (!string.IsNullOrEmpty(fbId) && fbId != "N/A")
        {
            FacebookController.GetFbProfileImage(RandomPlayerAvatars, fbId);
            while (!RandomPlayerAvatars.ContainsKey(fbId))
                yield return null;
        }
        else
        {
            // Add throws if this object id already has a guest avatar, for example when the method
            // is called twice for the same user.
            RandomPlayerGuestAvatars.Add(objectId, GuestAvatarsHolder.GetSpriteByIndex(ParseManager.user.GetData<int>(user, "guestAvatar")));
        }

        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// Friends with no known vehicle count as DefaultVehicleId in the ranking.
    /// </summary>
    public string GetMostExpensiveVehicleOfFriends(string[] friendIds) {
        return GetMostExpensiveVehicle(GetVehiclesForFriends(friendIds));
    }

    public string[] GetVehiclesForFriends(string[] friendIds) {
        // The result lines up with friendIds: slot i holds friend i's vehicle or the default.
        var result = new string[friendIds.Length];
        for (int i = 0; i < friendIds.Length; ++i)
            if (areFriendsVehiclesLoaded && friendsVehicles.ContainsKey(friendIds[i]))
                result[i] = friendsVehicles[friendIds[i]];
            else
                result[i] = DefaultVehicleId;
        return result;
    }

    public string GetVehicleForFriend(string friendFbId) {
        if (areFriendsVehiclesLoaded && friendsVehicles.ContainsKey(friendFbId))
            return friendsVehicles[friendFbId];
        return DefaultVehicleId;
    }

    /// <summary>
    /// Returns null before the first friends load completes and for unknown Facebook ids.
    /// </summary>
    public ParseObject GetDataForFriend(string friendFbId)
    {
        if (areFriendsVehiclesLoaded && friendsData.ContainsKey(friendFbId))
        {
            return friendsData[friendFbId];
        }
        return null;
    }

    /// <summary>
    /// Searches the player, then friends, then bots, and returns null when none matches. Reading
    /// friendsData.Values requires a friends run to have created that dictionary.
    /// </summary>
    public ParseObject GetDataForUser(string objectId)
    {
        ParseObject data = null;
        if (ParseManager.user.userData.ObjectId == objectId)
        {
            return ParseManager.user.userData;
        }

        data = friendsData.Values.FirstOrDefault( d => d.ObjectId == objectId);
        if (data != null)
            return data;

        data = BotsManager.Instance.Bots.FirstOrDefault(d => d.ObjectId == objectId);

        return data;
    }

    /// <summary>
    /// Also returns true for the player's own object id, so the player's name is never trimmed.
    /// Like GetDataForUser, it needs friendsData to exist.
    /// </summary>
    public bool IsFriend(string userId)
    {
        if (ParseManager.user.userData.ObjectId == userId || friendsData.Values.Count( d => d.ObjectId == userId) > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Vehicles not marked snow-only are always allowed. Snow-only vehicles need a MapLogic in the
    /// scene whose useSnow is true, and no MapLogic means false.
    /// </summary>
    public bool CanUseSnowVehicle(VehicleEntry entry)
    {
        if (!entry.snowOnly)
            return true;

        var map = FindObjectOfType<MapLogic>();

        if (map == null)
            return false;

        return map.useSnow;
    }

    public bool IsFriend(ParseObject userData)
    {
        if (ParseManager.user.userData.HasSameId(userData) || friendsData.Values.Count(d => d.HasSameId(userData)) > 0)
            return true;
        return false;
    }

    /// <summary>
    /// Friends and the player get their full name; everyone else gets the shortened form.
    /// </summary>
    public string GetNameForUser(ParseObject userData)
    {
        bool trim = !IsFriend(userData);
        return GetNameForUser(userData, trim);
    }

    public string GetNameForUser(ParseObject userData, bool trim)
    {
        string userName = ParseManager.user.GetData<string>(userData, "playerName");
        string userFbId = ParseManager.user.GetData<string>(userData, "playerFacebookId");

        return GetNameForUser(userFbId, userName, trim);
    }

    public string GetNameForUser(string userId, string userFbId, string userName)
    {
        bool trim = !IsFriend(userId);

        return GetNameForUser(userFbId, userName, trim);
    }

    /// <summary>
    /// Shortens to the first word plus the second word's initial, so "First Second Third" becomes
    /// "First S.". A one-word name is left as is. Users without a real Facebook id, meaning empty
    /// or "N/A", are never shortened. A null or empty name becomes "Guest".
    /// </summary>
    public string GetNameForUser(string userFbId, string userName, bool trim)
    {
        if(string.IsNullOrEmpty(userFbId) || userFbId == "N/A")
        {
            trim = false;
        }

        if (trim && !string.IsNullOrEmpty(userName))
        {
            string[] nameParts = userName.Split(' ');
            string trimedName = string.Empty;
            if (nameParts.Length > 1 && nameParts[1].Length >= 1)
            {
                trimedName = nameParts[1].Substring(0, 1) + ".";
                userName = nameParts[0] + " " + trimedName;
            }
        }

        if(string.IsNullOrEmpty(userName))
            userName = "Guest";
        return userName;
    }

    /// <summary>
    /// Ignores friends that were not in the last load. It replaces the stored row and the selected
    /// vehicle, and raises the friend's level only when the current score is zero or more and lower
    /// than the new level; a negative score leaves it untouched.
    /// </summary>
    public void UpdateDataForFriend(string friendFbId, ParseObject newData) {
        if (!areFriendsVehiclesLoaded || !friendsData.ContainsKey(friendFbId))
            return;

        friendsData[friendFbId] = newData;
        if (friendsVehicles.ContainsKey(friendFbId))
        {
            friendsVehicles[friendFbId] = ParseManager.user.GetData<string>(newData, "selectedVehicle");
        }
        else
        {
            friendsVehicles.Add(friendFbId, ParseManager.user.GetData<string>(newData, "selectedVehicle"));
        }

        int score = FacebookController.GetFriendScore(friendFbId);
        int level = ParseManager.user.GetData<int>(newData, "gameplayLevel");
        if (score >= 0 && score < level)
            FacebookController.SetFriendLevel(friendFbId, level);
    }

    /// <summary>
    /// Does not stop at the first match, so every slot holding this object id is replaced with
    /// newData.
    /// </summary>
    public void UpdateDataForRandom(string objectId, ParseObject newData)
    {
        for (int i = 0; i < RandomPlayers.Count; i++)
        {
            ParseObject random = RandomPlayers[i];
            if (random.ObjectId != objectId)
                continue;
            RandomPlayers[i] = newData;
        }
    }

    /// <summary>
    /// Returns null before the first friends load and a new array copy after it.
    /// </summary>
    public ParseObject[] GetDataForFriends() {
        if (areFriendsVehiclesLoaded)
            return friendsData.Values.ToArray();
        return null;
    }

    /// <summary>
    /// Unknown friends get a random index in [0, sprite count), because the int overload of
    /// Random.Range excludes its upper bound. Repeated calls can therefore return different
    /// avatars.
    /// </summary>
    public int GetGuestAvatarForFriend(string friendFbId) {
        if (areFriendsVehiclesLoaded && friendsGuestAvatars.ContainsKey(friendFbId))
            return friendsGuestAvatars[friendFbId];
        return UnityEngine.Random.Range(0, GuestAvatarsHolder.Sprites.Count());
    }

    /// <summary>
    /// Gated on the friends-loaded flag, though it searches RandomPlayers by Facebook id. Without a
    /// match it falls back to a random index, as above.
    /// </summary>
    public int GetGuestAvatarForRandomFbUser(string userFbId)
    {
        if (areFriendsVehiclesLoaded )
        {
            ParseObject user = RandomPlayers.FirstOrDefault(p => p.Get<string>("playerFacebookId") == userFbId);
            if (user != null)
            {
                return user.Get<int>("guestAvatar");
            }
        }

        return UnityEngine.Random.Range(0, GuestAvatarsHolder.Sprites.Count());
    }

    /// <summary>
    /// Uses a strict greater-than, so among equal costs the first one wins. GetVehicleWithId
    /// returns the default entry for unknown ids, so those ids are ranked at the default vehicle's
    /// cost, and the original string from the list is returned. For example, costs [100, 250] give
    /// the second id. An empty list gives DefaultVehicleId.
    /// </summary>
    public string GetMostExpensiveVehicle(string[] vehiclesList) {
        int maxCost = -1;
        int maxIndex = -1;

        for (int i = 0; i < vehiclesList.Length; i++) {
            // Check if I know about the vehicle
            if (GetVehicleWithId(vehiclesList[i]) != null) {
                int cost = GetVehicleWithId(vehiclesList[i]).cost;
                if (cost > maxCost) {
                    maxCost = cost;
                    maxIndex = i;
                }
            }
        }

        if (maxIndex >= 0)
            return vehiclesList[maxIndex];
        return DefaultVehicleId;
    }

    /// <summary>
    /// Keeps the top count costs in descending order by carrying each candidate down the slots. At
    /// the first slot whose cost it meets or exceeds, the candidate swaps in and the displaced
    /// value keeps moving down. Because the test is &gt;=, later ties land ahead of earlier ones.
    /// Slots left unfilled return DefaultVehicleId.
    /// </summary>
    public string[] GetMostExpensiveVehicles(string[] vehiclesList, int count)
    {
        int tmpCost;
        int tmpIndex;
        int swapCost;
        int swapIndex;

        int[] maxCost = new int[count];
        int[] maxIndex = new int[count];
        string[] result = new string[count];

        for (int i = 0; i < count; i++)
        {
            maxCost[i] = -1;
            maxIndex[i] = -1;
        }

        for (int i = 0; i < vehiclesList.Length; i++)
        {
            // Check if I know about the vehicle
            if (GetVehicleWithId(vehiclesList[i]) != null)
            {
                tmpCost = GetVehicleWithId(vehiclesList[i]).cost;
                tmpIndex = i;
                // Trace with count 2 and costs [100, 300, 200]. 100 fills slot 0. 300 takes slot 0
                // and pushes 100 to slot 1. 200 fails slot 0 but takes slot 1, and the carried 100
                // is dropped. The result indices are [1, 2].
                for (int index = 0; index < count; index++)
                {
                    if (tmpCost >= maxCost[index])
                    {
                        swapCost = maxCost[index];
                        maxCost[index] = tmpCost;
                        tmpCost = swapCost;

                        swapIndex = maxIndex[index];
                        maxIndex[index] = tmpIndex;
                        tmpIndex = swapIndex;

                    }
                }
            }
        }
        for (int index = 0; index < count; index++)
        {
            result[index] = maxIndex[index] >= 0 ? vehiclesList[maxIndex[index]] : DefaultVehicleId;
        }
        return result;
    }

    /// <summary>
    /// Marks the vehicle with the given id as recently unlocked.
    /// </summary>
    /// <param name="id">Id.</param>
    public void UnlockVehicle(string id) {
        // Because of the fallback in GetVehicleWithId, an unknown id marks and saves the default
        // vehicle.
        VehicleEntry vehicle = GetVehicleWithId(id); 
        if (vehicle != null) 
        {
            vehicle.isRecentlyUnlocked = true;
            vehicle.Save(false);
        }
    }

    /// <summary>
    /// Has the same fallback: an unknown id sets the default vehicle's unlock date.
    /// </summary>
    public void SetUnlockDate (string id, DateTime date) {
        VehicleEntry vehicle = GetVehicleWithId(id); 
        if (vehicle != null) 
        {
            vehicle.unlockDate = date;
            vehicle.Save(false);
        }
    }

    public void SetPurchasedVehicles(string[] vehicles, string selectedVehicle) {
        StartCoroutine(SetPurchasedCoroutine(vehicles, selectedVehicle));
    }

    /// <summary>
    /// Waits a frame at a time until the catalog is loaded, then marks the listed vehicles as
    /// purchased. It then selects the car through the scene's MapLogic, which must exist at that
    /// point because the result is used without a check.
    /// </summary>
    private IEnumerator SetPurchasedCoroutine(string[] vehicles, string selectedVehicle) {
        while (!isLoaded)
            yield return new WaitForEndOfFrame();

        for (int i = 0; i < vehicles.Length; ++i) {
            var vehicle = GetVehicleWithId(vehicles[i]);
            if (vehicle != null)
            {
                vehicle.isPurchased = true;
            }
        }

        var mapLogic = FindObjectOfType<MapLogic>();

        mapLogic.carLogic.SelectCar(selectedVehicle, mapLogic.useSnow, true, false, true, true);
    }

    /// <summary>
    /// Requires an exact level match. Entries with unlockLevel 0 or below are never returned.
    /// </summary>
    public List<VehicleEntry> GetVehiclesUnlockedByLevel(int level) {
        var list = new List<VehicleEntry>();
        for (int i = 0; i < vehicles.Length; i++)
            if (vehicles[i].unlockLevel == level && vehicles[i].unlockLevel > 0)
                list.Add(vehicles[i]);

        return list;
    }

    /// <summary>
    /// Returns every entry whose unlockLevel is between 1 and level inclusive. For example, with
    /// level 3, entries with unlock levels 1, 2 and 3 are included and 0 is not.
    /// </summary>
    public List<VehicleEntry> GetAllUnlockedVehicles(int level)
    {
        var list = new List<VehicleEntry>();
        for (int i = 0; i < vehicles.Length; i++)
            if (vehicles[i].unlockLevel <= level && vehicles[i].unlockLevel > 0)
                list.Add(vehicles[i]);

        return list;
    }

    public VehicleEntry[] GetVehiclesForCategory(string category) {
        if (vehicles == null) {
            Logger.Error("VehicleDatabase.GetVehiclesForCategory() called when there are no vehicles at all");
            return new VehicleEntry[0];
        }

        // The first pass counts matches so that the result array can be allocated at its exact
        // size; the second pass fills it.
        int count = 0;
        for (int i = 0; i < vehicles.Length; i++) {
            if (vehicles[i].category == category) {
                count ++;
            }
        }

        VehicleEntry[] result = new VehicleEntry[count];
        count = 0;
        for (int i = 0; i < vehicles.Length; i++) {
            if (vehicles[i].category == category) {
                result[count] = vehicles[i];
                count ++;
            }
        }

        return result;
    }

    /// <summary>
    /// A linear search by id. A miss logs the catalog size and retries with DefaultVehicleId. The
    /// recursion stops because the retry with the default id returns null when that id is also
    /// missing. vehicles must already be set.
    /// </summary>
    public VehicleEntry GetVehicleWithId(string id) {
        for (int i = 0; i < vehicles.Length; i++) {
            if (vehicles[i].id == id) {
                return vehicles[i];
            }
        }

        Logger.Error("VehicleDatabase (size is " + vehicles.Length + ") does not contain: " + id);

        if (id != DefaultVehicleId) {
            return GetVehicleWithId (DefaultVehicleId);
        }
        return null;
    }

    /// <summary>
    /// Distinct categories in the order they first appear in vehicles.
    /// </summary>
    public string[] GetCategories() {
        var cats = new List<string>();
        for (int i = 0; i < vehicles.Length; i++) {
            if (!cats.Contains(vehicles[i].category)) {
                cats.Add(vehicles[i].category);
            }
        }

        return cats.ToArray();
    }



    public string[] GetCategoryStringIds() {
        var cats = new List<string>();
        for (int i = 0; i < vehicles.Length; i++) {
            if (!cats.Contains(vehicles[i].categoryStringId)) {
                cats.Add(vehicles[i].categoryStringId);
            }
        }
        
        return cats.ToArray();
    }

    private void OnAllVehiclesLoaded()
    {
        isLoaded = true;
    }

    public void UnloadVehicleImages()
    {
    }

    /// <summary>
    /// Counts entries still flagged as recently unlocked, after FinishLoadingResources has cleared
    /// those recorded in PlayerPrefs.
    /// </summary>
    public int NewItemsCount()
    {
        int count = 0;
        for (int i = 0; i < vehicles.Length; i++)
        {
            if (vehicles[i].isRecentlyUnlocked)
                count += 1;
        }
        return count;
    }


    //==============================================
    // Storing on file systems
    //==============================================

    public static string dataPath { get; private set; }

    /// <summary>
    /// Always false, so textureRatio depends only on screen height.
    /// </summary>
    private bool isWebPlayer { get { return false; } }

    #region -Internal-Singleton-

    private static bool isFirstTime;
    private static VehicleDatabase _instance = null;
    /// <summary>
    /// Finds the scene instance lazily on first access, keeps it across scene loads and sets
    /// dataPath to the persistent data folder with a trailing slash.
    /// </summary>
    public static VehicleDatabase instance
    {
        get
        {
            EnsureInstance();
            return _instance;
        }
    }

    static void EnsureInstance()
    {
        if (_instance == null)
        {
            _instance = GameObject.FindObjectOfType(typeof(VehicleDatabase)) as VehicleDatabase;
            DontDestroyOnLoad(_instance);

            dataPath = Application.persistentDataPath + "/";
        }
    }

    #endregion

    /// <summary>
    /// If another object is registered, the reference is cleared so that the scene lookup runs
    /// again. For example, a screen height of 1334 gives a ratio of 1 and 1136 gives 0.5, because
    /// the test is strictly greater.
    /// </summary>
    private void Start() {
        if (_instance != this)
            _instance = null;
        
        EnsureInstance();
        isLoaded = false;
        areFriendsVehiclesLoaded = false;
        friendsVehicles = new Dictionary<string, string>();
        var isBigDevice = (Screen.height > 1136) || isWebPlayer;
        textureRatio = (isBigDevice) ? 1f : 0.5f;
    }

    /// <summary>
    /// The order is wait for the queues, then wait for the worker thread to end, then load images.
    /// Reading the queues only after the thread is dead keeps the main thread off lists the thread
    /// is still appending to. Setting sprites also happens here on the main thread.
    /// </summary>
    private IEnumerator FinishLoadingResources() {
        while (queueBasic == null || queueAdditional == null)
            yield return null;

        while (downloadTask != null && downloadTask.IsAlive) {
            yield return null;
        }

        DoLoadImagesFromHolder(queueBasic);
        DoLoadImagesFromHolder(queueAdditional);

        foreach (var veh in vehicles) {
            if (veh == null)
                continue;
            // Keeps the flag only if it was already true and PlayerPrefs has no key named after
            // the vehicle id.
            veh.isRecentlyUnlocked &= !PlayerPrefs.HasKey(veh.id);
        }

        isLoaded = true;
    }

    /// <summary>
    /// Turns each request into a holder sprite name by dropping ".png" from the generated filename.
    /// It applies that sprite as both the still and the animation image of the vehicle at the
    /// stored index. Requests with no matching sprite are skipped.
    /// </summary>
    private void DoLoadImagesFromHolder(List<VehicleImageParams> toBeLoaded) {
        foreach (var queueItem in toBeLoaded) {
            string filename = VehicleImageParams.Filename(queueItem.vehicleId, queueItem.type);
            filename = filename.Replace(".png", string.Empty);
            var img = VehicleSpritesHolder.GetSpriteByName(filename);
            if (img != null) {
                vehicles[queueItem.index].SetImage(img, queueItem.type);
                vehicles[queueItem.index].SetAnimationImage(img, queueItem.index, queueItem.type);
            }
        }
    }

    /// <summary>
    /// downloadTask is not cleared after the thread ends, so any later call only logs the warning.
    /// </summary>
    public void Load() {
        if (downloadTask != null) {
            Logger.Warn("VehicleDatabase is already downloading");
            return;
        }

        isLoaded = false;
        downloadTask = new Thread(DoLoad);
        downloadTask.Priority = System.Threading.ThreadPriority.Highest;
        // The thread starts before the coroutine, which polls IsAlive to know when the catalog is
        // ready.
        downloadTask.Start();

        StartCoroutine(FinishLoadingResources());
    }

    private void DoLoad() {
        DoDownloadImagesData();
    }

    /// <summary>
    /// Runs on the worker thread and blocks it by sleeping 120 ms between checks of the query task.
    /// Admins get every row. Everyone else gets only published rows minus a fixed list of excluded
    /// vehicle ids. On failure it returns early and leaves vehicles unchanged.
    /// </summary>
    private void DoDownloadImagesData() {
        ParseQuery<ParseObject> query;
        if (Config.IsAdmin()) {
            query = ParseObject.GetQuery("VehicleData").Limit(999); // all, admin can see all models
        } else {
            query = ParseObject.GetQuery("VehicleData")
                .WhereEqualTo ("published", true)
                .WhereNotContainedIn("vehicleId", new []{"c_pinksedan", "c_luxlimo", "t_orange", "r_skateboard", "a_spaceship"})
                .Limit(999);
        }

        var queryComplete = query.FindAsync();
        while (!queryComplete.IsCompleted && queryComplete.Exception == null )
            Thread.Sleep (120); // Wait until we're done

        if (queryComplete.Exception != null) {
            Logger.Error ("DownloadingVehicles failed and query for find VehicleData: " + queryComplete.Exception.Message);
            return;
        }

        // Counts non-null rows first, so the array has no gaps and each entry's index equals its
        // position. MakeEntry and DoExtractAnimations rely on that index when queuing images.
        int vehicleCount = 0;
        foreach (ParseObject po in queryComplete.Result)
            if (po != null)
                vehicleCount ++;
        vehicles = new VehicleEntry[vehicleCount];

        int imageIndex = 0; // used as unique(!) index, used for downloading images for specific vehicle.
        foreach (ParseObject pObj in queryComplete.Result) {
            if (pObj == null)
                continue;
            vehicles[imageIndex] = MakeEntry(pObj, imageIndex);
            DoExtractAnimations(pObj, imageIndex, vehicles[imageIndex]);

            imageIndex ++;
        }
    }

    /// <summary>
    /// Downloads to filepath first when a URL is given, then reads whatever file exists at that
    /// path. An existing file is therefore used even without a URL. Returns true only when bytes
    /// were read. The WebClient is created once and reused.
    /// </summary>
    private bool TryGetTexture(out byte[] rawTexture, string filepath, string fromWebSource = null) {
        rawTexture = null;
        if (string.IsNullOrEmpty(filepath))
            return false;
        if (webClient == null) {
            webClient = new System.Net.WebClient();
        }
        if (!string.IsNullOrEmpty(fromWebSource))
            webClient.DownloadFile(fromWebSource, filepath);
        if (System.IO.File.Exists(filepath))
            rawTexture = System.IO.File.ReadAllBytes(filepath);
        else if (!string.IsNullOrEmpty(fromWebSource))
            Logger.Error("VehicleDatabase.TryGetTexture() filed to download: " + fromWebSource);
        return !(rawTexture == null);
    }



    /// <summary>
    /// Builds one image request from the vehicle's array index, id, image type and address, and
    /// routes it through AddToQueue.
    /// </summary>
    private void AddPendingDownload(int vehicleIndex, string vehicleId, int imgType, string onlineAddress) {
        VehicleImageParams item = new VehicleImageParams(onlineAddress);
        item.vehicleId = vehicleId;
        item.type = imgType;
        item.index = vehicleIndex;
        AddToQueue(item);
    }

    /// <summary>
    /// Queues a request for an entry already in vehicles, so index must be in range.
    /// </summary>
    public void AddImageToQueue(int index, int type) {
        VehicleImageParams item = new VehicleImageParams(index, vehicles[index].id, null);
        item.type = type;
        AddToQueue(item);
    }

    private void AddToQueue(VehicleImageParams imgData) {
        // Types 0 and 1 are the down and up images, and they go to the basic queue. Every other
        // type, including the snow images, the shadow images and the animation frames of type 10
        // or more, goes to the additional queue.
        if (imgData.type <= 1) {
            queueBasic.Add(imgData);
        } else {
            queueAdditional.Add(imgData);
        }
    }

    /// <summary>
    /// Only refreshes the friend data; the catalog itself is not reloaded.
    /// </summary>
    public void UpdateVehicles() {
        UpdateFriendsVehicles ();
    }

    /// <summary>
    /// Reads layout values from the VehicleDataTest class and writes them onto matching entries.
    /// When no entry comes back for a row, a new entry is built at index vehicles.Length and the
    /// array is copied into one that is one element longer. Afterwards both MapLogic and
    /// MapLocationManager must exist in the scene.
    /// </summary>
    private IEnumerator UpdatingVehicles() {
        if (isUpdatingVehicles)
            yield break;

        isUpdatingVehicles = true;
        ParseQuery<ParseObject> query = ParseObject.GetQuery("VehicleDataTest").Limit(999);
        Task<IEnumerable<ParseObject>> queryComplete = query.FindAsync ();

        while (!queryComplete.IsCompleted && queryComplete.Exception == null)
            yield return null;

        if (queryComplete.Exception != null) {
            Debug.LogError("UpdatingVehicles() VehicleDataTest query has errors: " + queryComplete.Exception);
            isUpdatingVehicles = false;
            yield break;
        }

        foreach (ParseObject data in queryComplete .Result)
        {
            if (data == null)
                continue;

            VehicleEntry entry = GetVehicleWithId(data.Get<string>("vehicleId"));
            if (entry != null)
            {
                entry.scaleFactor = data.Get<float>("carScaleFactor");
                entry.texSizeCompensation = data.Get<float>("texSizeCompensation");
                List<object> offsetCar = data.Get<List<object>>("carOffset");
                // Offset lists arrive as boxed numbers and are parsed through their text form.
                // carOffset and carMarkerOffset need at least two elements, and each flame offset
                // needs three.
                entry.carOffset = new Vector2(float.Parse(offsetCar[0].ToString()), float.Parse(offsetCar[1].ToString()));
                List<object> offsetMarker = data.Get<List<object>>("carMarkerOffset");
                entry.markerOffset = new Vector2(float.Parse(offsetMarker[0].ToString()), float.Parse(offsetMarker[1].ToString()));

                List<object> flameOffsetUp = data.Get<List<object>>("flameOffsetUp");
                entry.flameOffsetUp = new Vector3(float.Parse(flameOffsetUp[0].ToString()), float.Parse(flameOffsetUp[1].ToString()), float.Parse(flameOffsetUp[2].ToString()));
                List<object> flameOffsetDown = data.Get<List<object>>("flameOffsetDown");
                entry.flameOffsetDown = new Vector3(float.Parse(flameOffsetDown[0].ToString()), float.Parse(flameOffsetDown[1].ToString()), float.Parse(flameOffsetDown[2].ToString()));

                entry.shadowScale = data.Get<float>("carShadowScale");
                entry.hoverDistance = data.Get<float>("carHoverDistance");

                // Collider data is applied only when all three keys exist and the lists are long
                // enough. Otherwise the entry keeps its current collider settings.
                if (data.ContainsKey("colliderPosition") && data.ContainsKey("colliderSize") && data.ContainsKey("colliderAngle"))
                {
                    List<object> cPosition = data.Get<List<object>>("colliderPosition");
                    List<object> cSize = data.Get<List<object>>("colliderSize");
                    List<object> cAngle = data.Get<List<object>>("colliderAngle");

                    if (cPosition.Count >= 2 && cSize.Count >= 2 && cAngle.Count >= 1)
                    {
                        entry.colliderPosition = new Vector2(float.Parse(cPosition[0].ToString()), float.Parse(cPosition[1].ToString()));
                        entry.colliderSize = new Vector2(float.Parse(cSize[0].ToString()), float.Parse(cSize[1].ToString()));
                        entry.colliderAngle = float.Parse(cAngle[0].ToString());
                        entry.customCollider = true;
                    }
                }
            }
            else
            {
                int iNewVehicle = vehicles.Length;
                VehicleEntry newVehicle = MakeEntry(data, iNewVehicle);

                VehicleEntry[] updatedVehicles = new VehicleEntry[vehicles.Length + 1];
                for (int i = 0; i < vehicles.Length; i++)
                {
                    updatedVehicles[i] = vehicles[i];
                }
                updatedVehicles[iNewVehicle] = newVehicle;
                vehicles = updatedVehicles;
            }
        }

        FindObjectOfType<MapLogic>().carLogic.UpdateCar();
        FindObjectOfType<MapLocationManager>().UpdateFriendsLocations();
        isUpdatingVehicles = false;
    }

    /// <summary>
    /// Fields read with Get are expected on every row. The optional flags and factors fall back to
    /// false or -1 when absent. Image requests for this entry are queued under withIndex, which
    /// must match its final position in vehicles.
    /// </summary>
    private VehicleEntry MakeEntry(ParseObject pObj, int withIndex) {
        VehicleEntry entry = new VehicleEntry();
        entry.name = pObj.Get<string>("vehicleName");
        entry.id = pObj.Get<string>("vehicleId");
        entry.category = pObj.Get<string>("vehicleCategory");
        entry.categoryStringId = pObj.Get<string>("vehicleCategoryStringId");
        entry.cost = pObj.Get<int>("vehicleCost");
        if (!pObj.TryGetValue<bool>("published", out entry.published))
            entry.published = false;
        if (!pObj.TryGetValue<bool>("snowOnly", out entry.snowOnly))
            entry.snowOnly = false;
        if (!pObj.TryGetValue<float>("recoveryFactor", out entry.recoveryFactor))
            entry.recoveryFactor = -1f;
        if (!pObj.TryGetValue<int>("livesDamage", out entry.livesDamage))
            entry.livesDamage = -1;
        entry.unlockLevel = pObj.Get<int>("unlockLevel");
        // Level-0 vehicles other than the default start flagged as new. FinishLoadingResources
        // later clears the flag for ids that PlayerPrefs already holds.
        entry.isRecentlyUnlocked = (entry.unlockLevel == 0 && entry.id != DefaultVehicleId) ;

        entry.scaleFactor = pObj.Get<float>("carScaleFactor");
        entry.texSizeCompensation = pObj.Get<float>("texSizeCompensation");
        List<object> offsetCar = pObj.Get<List<object>>("carOffset");
        entry.carOffset = new Vector2(float.Parse(offsetCar[0].ToString()), float.Parse(offsetCar[1].ToString()));
        List<object> offsetMarker = pObj.Get<List<object>>("carMarkerOffset");
        entry.markerOffset = new Vector2(float.Parse(offsetMarker[0].ToString()), float.Parse(offsetMarker[1].ToString()));

        List<object> flameOffsetUp = pObj.Get<List<object>>("flameOffsetUp");
        entry.flameOffsetUp = new Vector3(float.Parse(flameOffsetUp[0].ToString()), float.Parse(flameOffsetUp[1].ToString()), float.Parse(flameOffsetUp[2].ToString()));
        List<object> flameOffsetDown = pObj.Get<List<object>>("flameOffsetDown");
        entry.flameOffsetDown = new Vector3(float.Parse(flameOffsetDown[0].ToString()), float.Parse(flameOffsetDown[1].ToString()), float.Parse(flameOffsetDown[2].ToString()));

        entry.markerShadow = pObj.Get<bool>("MarkerShadow");

        // When either key is absent, shadowScale or hoverDistance keeps the value VehicleEntry
        // starts with.
        if (pObj.ContainsKey("carShadowScale"))
        {
             entry.shadowScale = pObj.Get<float>("carShadowScale");
        }

        if (pObj.ContainsKey("carHoverDistance"))
        {
            entry.hoverDistance = pObj.Get<float>("carHoverDistance");
        }

        if (pObj.ContainsKey("colliderPosition") && pObj.ContainsKey("colliderSize") && pObj.ContainsKey("colliderAngle"))
        {
            List<object> cPosition = pObj.Get<List<object>>("colliderPosition");
            List<object> cSize = pObj.Get<List<object>>("colliderSize");
            List<object> cAngle = pObj.Get<List<object>>("colliderAngle");

            if (cPosition.Count >= 2 && cSize.Count >= 2 && cAngle.Count >= 1)
            {
                entry.colliderPosition = new Vector2(float.Parse(cPosition[0].ToString()), float.Parse(cPosition[1].ToString()));
                entry.colliderSize = new Vector2(float.Parse(cSize[0].ToString()), float.Parse(cSize[1].ToString()));
                entry.colliderAngle = float.Parse(cAngle[0].ToString());
                entry.customCollider = true;
            }
        }

        // Every vehicle queues down and up images. Snow and shadow pairs are queued only when the
        // row has the matching down-image key. Addresses are empty because these sprites come from
        // VehicleSpritesHolder.
        AddPendingDownload(withIndex, entry.id, VehicleOrientation.Down, string.Empty);

        AddPendingDownload(withIndex, entry.id, VehicleOrientation.Up, string.Empty);

        if (pObj.ContainsKey("ImageSnowDown")) {
            AddPendingDownload(withIndex, entry.id, VehicleOrientation.SnowDown, string.Empty);

            AddPendingDownload(withIndex, entry.id, VehicleOrientation.SnowUp, string.Empty);
        }

        if (pObj.ContainsKey("ImageShadowDown")){
        AddPendingDownload(withIndex, entry.id, VehicleOrientation.ShadowDown, string.Empty);

        AddPendingDownload(withIndex, entry.id, VehicleOrientation.ShadowUp, string.Empty);
        }

        return entry;
    }

    /// <summary>
    /// Runs on the worker thread and blocks while querying the class named in carAnimationClass.
    /// The four animation arrays are sized to the count of non-null rows. Each frame is queued with
    /// type = orientation + 10 × the row's Index, which places every frame in the additional queue.
    /// </summary>
    private void DoExtractAnimations(ParseObject pObj, int withIndex, VehicleEntry forVehicle) {
        if(pObj.ContainsKey("carAnimationClass")) {
            ParseQuery<ParseObject> query = ParseObject.GetQuery(pObj.Get<string>("carAnimationClass")).Limit(999);
            var queryComplete = query.FindAsync ();
            while (!queryComplete.IsCompleted && queryComplete.Exception == null) // Wait until we're done
                System.Threading.Thread.Sleep(100);
            
            if (queryComplete.Exception != null || queryComplete.Result == null) {
                Debug.LogWarning("AddAniamtionImagesToQueue got null argument");
                return;
            }

            int animationsCount = 0;
            foreach (ParseObject parsedAnim in queryComplete.Result)
                if (parsedAnim != null)
                    animationsCount ++;

            if (animationsCount == 0) {
                Debug.LogWarning("VehicleDatabase.AddAniamtionsToQueue - didn't found non null parsed animations");
                return; // interrupt the method
            }

            forVehicle.imageDownAnimations = new Sprite[animationsCount];
            forVehicle.shadowDownAnimations = new Sprite[animationsCount];
            forVehicle.imageUpAnimations = new Sprite[animationsCount];
            forVehicle.shadowUpAnimations = new Sprite[animationsCount];

            foreach (ParseObject parsedAnimation in queryComplete.Result) {
                if (parsedAnimation == null) {
                    Debug.LogWarning("VehicleDatabase.AddAniamtionsToQueue - Null pObject in parsedAnimations");
                    continue;
                }

                if(parsedAnimation.ContainsKey("VehicleDownImage")) {
                    string path = (parsedAnimation.Get<ParseFile>("VehicleDownImage")).Url.AbsoluteUri;
                    // For example, taking Up as 1 per the note in AddToQueue, an Index of 3 gives
                    // type 31. The up image is read only when the down image key exists, and
                    // likewise for shadows.
                    int imgType = VehicleOrientation.Down + 10 * parsedAnimation.Get<int>("Index");
                    AddPendingDownload(withIndex, forVehicle.id, imgType, path );

                    path = (parsedAnimation.Get<ParseFile>("VehicleUpImage")).Url.AbsoluteUri;
                    imgType = VehicleOrientation.Up + 10 * parsedAnimation.Get<int>("Index");
                    AddPendingDownload(withIndex, forVehicle.id, imgType, path );
                }

                if(parsedAnimation.ContainsKey("ShadowDownImage")) {
                    string path = (parsedAnimation.Get<ParseFile>("ShadowDownImage")).Url.AbsoluteUri;
                    int imgType = VehicleOrientation.ShadowDown + 10 * parsedAnimation.Get<int>("Index");
                    AddPendingDownload(withIndex, forVehicle.id, imgType, path );

                    path = (parsedAnimation.Get<ParseFile>("ShadowUpImage")).Url.AbsoluteUri;
                    imgType = VehicleOrientation.ShadowUp + 10 * parsedAnimation.Get<int>("Index");
                    AddPendingDownload(withIndex, forVehicle.id, imgType, path );
                }
            } // @end foreach anim
        } // @end if anims exists in pobj
    }



    //==============================================
    // Data storage
    //==============================================
    System.Threading.Thread downloadTask = null;

    /// <summary>
    /// Appended to by MakeEntry and DoExtractAnimations on the worker thread. They are read on the
    /// main thread only after that thread has ended.
    /// </summary>
    List<VehicleImageParams> queueBasic;
    List<VehicleImageParams> queueAdditional;
    /// <summary>
    /// Created on first use by TryGetTexture and reused for later downloads.
    /// </summary>
    System.Net.WebClient webClient = null;

    /// <summary>
    /// Guards UpdatingVehicles against running twice at once. It is cleared on the error path and
    /// at the end.
    /// </summary>
    bool isUpdatingVehicles = false;
}
