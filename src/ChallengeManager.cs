/*
 * Polls two Parse cloud functions, one for challenges sent to the player and one for challenges
 * the player created, merges in the challenges held by BotsManager, and routes each by status:
 * StandBy into a queue, OpponentFail or OpponentSuccess into a pending list, and Active restored
 * as the single ActiveChallenge. The active challenge's countdown lives in _challengeTimer; Update
 * checks it each frame and ends the challenge in OnTimerExpired, while the LevelPassed event ends
 * it in OnLevelBeaten. ReleaseNotification, repeated every second, plays out one pending result at
 * a time and blocks the next through _releasingChallenge until FinishRelease runs. DelayedStart
 * must finish first: it waits for friends' vehicles and user data before scheduling Load every
 * seven seconds. The _forMeLoaded and _myLoaded flags mark whether each half of a poll has
 * finished, and IsLoading and the map refresh read them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System.Linq;
using System;
using CustomTools;
using Localization;

/// <summary>
/// Holds at most one ActiveChallenge at a time; every other challenge waits in the queue, the
/// pending list or the created-challenges dictionary until a poll or a release moves it.
/// </summary>
public class ChallengeManager : MonoBehaviour
{
    /// <summary>
    /// Filled by ResetChallenge when a poll restores an Active challenge, or by
    /// SetNextActiveChallenge from the queue, and set back to null when the challenge ends.
    /// </summary>
    public Challenge ActiveChallenge { get; private set; }
    /// <summary>
    /// Released results stay in _pendingChallenges flagged RecentlyReleased, so only unflagged
    /// entries count here.
    /// </summary>
    public bool IsPendingChallenges { get { return this._pendingChallenges.Count( c => !c.RecentlyReleased ) > 0; } }

    /// <summary>
    /// Seconds left on the active challenge; it goes negative after the deadline, and
    /// ChallengeTimer clamps that to zero for display.
    /// </summary>
    private float _challengeTimer;
    /// <summary>
    /// The setter recomputes _challengeTimer at once, so Update's next before-and-after comparison
    /// starts from the new deadline; for example, a deadline 90 seconds after ParseUserData.Now()
    /// gives a timer of 90.
    /// </summary>
    protected DateTime ChallengeEndTime
    {
        get
        {
            return this._challengeEndTime;
        }
        set
        {
            this._challengeEndTime = value;
            this._challengeTimer = (float)( this._challengeEndTime - ParseUserData.Now() ).TotalSeconds;
        }
    }
    public float ChallengeTimer { get { return Mathf.Max( this._challengeTimer, 0.0f ); } }
    /// <summary>
    /// True while a release animation is running or while any unreleased pending result is waiting;
    /// SetNextActiveChallenge and LoadMyChallengesCoroutine both stand down while it is true.
    /// </summary>
    public bool ReleasingChallenge { get { return this._releasingChallenge || this._pendingChallenges.Count( c => !c.RecentlyReleased ) > 0; } }
    public bool IsLoading { get { return !this._myLoaded || !this._forMeLoaded; } }

    DateTime _challengeEndTime;

    /// <summary>
    /// Set false when the matching coroutine starts and true on every exit path, including failed
    /// or empty server replies.
    /// </summary>
    bool _forMeLoaded;
    bool _myLoaded;
    /// <summary>
    /// True while the coroutine waits to scroll the map and start an Everyplay recording; it pauses
    /// ReleaseNotification and the created-challenges poll.
    /// </summary>
    bool _recording;

    /// <summary>
    /// StandBy challenges addressed to the player, sorted by statusUpdateDateTime so that the
    /// oldest becomes active first.
    /// </summary>
    List<Challenge> _challengesQueue = new List<Challenge>();
    /// <summary>
    /// Finished challenges from either side waiting for their result to be shown; entries are
    /// flagged RecentlyReleased once shown.
    /// </summary>
    List<Challenge> _pendingChallenges = new List<Challenge>();
    /// <summary>
    /// Challenges the player created, keyed by ObjectId; a newer copy from a poll replaces the old
    /// one but inherits its map marker.
    /// </summary>
    Dictionary<string, Challenge> _myChallenges = new Dictionary<string, Challenge>();

    /// <summary>
    /// Opponent ids of the unreleased pending challenges, rebuilt by UpdatePendingOpponents.
    /// </summary>
    public List<string> PendingOpponents = new List<string>();
    List<ParseObject> _objectsToWait = new List<ParseObject>();
    bool _releasingChallenge;

    void Start()
    {
        StartCoroutine( DelayedStart() );
    }

    /// <summary>
    /// Checks once per second until both the friends' vehicles and the user data are loaded.
    /// </summary>
    IEnumerator DelayedStart()
    {
        while ( !VehicleDatabase.instance.areFriendsVehiclesLoaded || !ParseManager.user.isDataLoaded )
        {
            yield return new WaitForSeconds( 1.0f );
        }
		// InvokeRepeating looks the method up by its name string, so renaming Load or
		// ReleaseNotification stops these schedules without any compile error.
		InvokeRepeating( "Load", 0.1f, 7.0f );
		SMEvents.Event<SMEvents.LevelPassed>.OnFireEvent += this.OnLevelPassed;
        InvokeRepeating( "ReleaseNotification", 5.0f, 1.0f );
    }

    /// <summary>
    /// Main challenges load routine. Both this one and LoadMyChallenges are called repeatedly to keep our challenges info up to date.
    /// </summary>
    public void Load()
    {
        // Both halves run as separate coroutines at the same time; each clears its own loaded flag
        // and sets it again when done.
        this._objectsToWait.Clear();

        this.LoadNewChallenges();
        this.LoadMyChallenges();
    }

    /// <summary>
    /// Called repeatedly to check on new challenges.
    /// </summary>
    public void LoadNewChallenges()
    {
        this.StartCoroutine( this.LoadNewChallengesCoroutine() );
    }

    /// <summary>
    /// Coroutine performing new challenges load.
    /// </summary>
    public IEnumerator LoadNewChallengesCoroutine()
    {
        this._forMeLoaded = false;
        // Builds a comma-joined list of the ids already held in the queue, the pending list and
        // the active slot, for example "a1,b2", and passes it as existingChallenges.
        var existingChallenges = new List<string>();
        existingChallenges.AddRange( this._challengesQueue.Select( c => c.ObjectId ) );
        existingChallenges.AddRange( this._pendingChallenges.Select( c => c.ObjectId ) );
        if ( this.ActiveChallenge != null )
        {
            existingChallenges.Add( this.ActiveChallenge.ObjectId );
        }
        var existingStr = string.Join( ",", existingChallenges.ToArray() );
        string cloudFunction = "getNewChallenges";
        var getNewChallenges = ParseCloud.CallFunctionAsync<Dictionary<string, object>>( cloudFunction, new Dictionary<string, object>() { { "existingChallenges", existingStr }, { "playerId", ParseManager.user.userData.ObjectId } } );
        // The Parse task cannot be awaited inside a coroutine, so it is polled once per frame
        // until it completes.
        while ( !getNewChallenges.IsCompleted )
        {
            yield return null;
        }

        // A failed call still goes through OnForMeLoaded, so IsLoading does not stay true and a
        // challenge already in the queue can still become active.
        if ( getNewChallenges.IsFaulted || getNewChallenges.IsCanceled )
        {
            Debug.LogError( getNewChallenges.Exception );
            this.OnForMeLoaded();
        }
        else if ( getNewChallenges.Result.Count <= 0 || !getNewChallenges.Result.ContainsKey( "result" ) )
        {
            this.OnForMeLoaded();
        }
        else
        {
            var challenges = ( getNewChallenges.Result["result"] as List<object> ).Select( d => (Challenge)d ).ToList();
            var queryServerTime = (DateTime)getNewChallenges.Result["lastRequestDateTime"];
            // Local clock minus server clock, later added to server timestamps to get local
            // deadlines; a local time of 12:00:05 against a server time of 12:00:00 gives +5
            // seconds.
            var serverLocalTimeDifference = ParseUserData.Now() - queryServerTime;
            // Adds a Duplicate of each BotsManager challenge except one that is StandBy and
            // already queued, or one that is the active challenge. Because && binds tighter than
            // ||, the active-id test applies whatever the status.
            for ( int i = 0; i < Singleton<BotsManager>.Instance.ChallengesByBots.Count; i++ )
            {
                if ( Singleton<BotsManager>.Instance.ChallengesByBots[i].status == Challenge.ChallengeStatus.StandBy
                && _challengesQueue != null && _challengesQueue.Any( ch => ch.ObjectId == Singleton<BotsManager>.Instance.ChallengesByBots[i].ObjectId )
                || ( ActiveChallenge != null && ActiveChallenge.ObjectId == Singleton<BotsManager>.Instance.ChallengesByBots[i].ObjectId ) )
                    continue;
                challenges.Add( Singleton<BotsManager>.Instance.ChallengesByBots[i].Duplicate() );
            }
            if ( challenges.Count <= 0 )
            {
                this.OnForMeLoaded();
            }
            else
            {
                var challengerId = string.Empty;
                var lastFriendsData = Singleton<Ranks>.Instance.GetLastFriendsData();
                var challengersNotFound = 0;
                var debugChallenges = new List<ParseObject>();
                // Every challenge gets the time offset and the current player as opponent; its
                // challenger row is swapped for the matching row from Ranks' last friends data
                // when one exists.
                foreach ( var challenge in challenges )
                {
                    challenge.ServerLocalTimeDifference = serverLocalTimeDifference;
                    challenge.lastRequestDateTime = queryServerTime;
                    challenge.opponent = ParseManager.user.userData;
                    challengerId = challenge.challenger.ObjectId;
                    if ( lastFriendsData.Count( d => d.ObjectId == challengerId ) > 0 )
                    {
                        challenge.challenger = lastFriendsData.First( d => d.ObjectId == challengerId );
                    }
                    else
                    {
                        challengersNotFound++;
                    }
                }

                // The map is refreshed here only when the created-challenges half has already
                // finished and no recording is pending; otherwise that half refreshes it.
                if ( _myLoaded && !_recording )
                {
                    MapLocationManager mlm = FindObjectOfType<MapLocationManager>();
                    if ( mlm != null ) mlm.UpdateFriendsLocations();
                }

                var challengesToReleaseMarker = new List<Challenge>();
                // Routes by status. Statuses not listed here are ignored, and Expired or Canceled
                // challenges are collected so that their queued copies can be cleared.
                foreach ( var challenge in challenges )
                {
                    if ( challenge.status == Challenge.ChallengeStatus.StandBy )
                    {
                        if ( this._challengesQueue.Contains( challenge ) == false )
                        {
                            this._challengesQueue.Add( challenge );
                        }
                    }
                    else if ( challenge.status == Challenge.ChallengeStatus.OpponentFail
                              || challenge.status == Challenge.ChallengeStatus.OpponentSuccess )
                    {
                        // Checked both by Contains and by id, so a fresh copy of a challenge
                        // already pending is not added a second time.
                        if ( this._pendingChallenges.Contains( challenge ) == false
                             && this._pendingChallenges.Count( c => c.HasSameId( challenge ) ) <= 0 )
                             this._pendingChallenges.Add( challenge );
                    }
                    else if ( challenge.status == Challenge.ChallengeStatus.Active )
                    {
                        // Only the first Active challenge found is restored; any other Active one
                        // with a different id is logged and left alone.
                        if ( this.ActiveChallenge == null )
                        {
                            this.ResetChallenge( challenge );
                        }
                        else
                        {
                            if ( this.ActiveChallenge.ObjectId != challenge.ObjectId )
                            {
                                Debug.LogWarning( "ChallengeManager: There is more than 1 active challenge to restore. That shouldn't happen normally." );
                            }
                        }
                    }
                    else if ( challenge.status == Challenge.ChallengeStatus.Expired || challenge.status == Challenge.ChallengeStatus.Canceled )
                    {
                        challengesToReleaseMarker.Add( challenge );
                    }
                }
                // Ascending order, oldest status update first, which is the one
                // SetNextActiveChallenge takes with First().
                this._challengesQueue.Sort( ( a, b ) => a.statusUpdateDateTime.CompareTo( b.statusUpdateDateTime ) );
                this._pendingChallenges.Sort( ( a, b ) => a.statusUpdateDateTime.CompareTo( b.statusUpdateDateTime ) );
                this.ReleaseCancledOrExpired( challengesToReleaseMarker );

                this.OnForMeLoaded();
            }
        }
    }

    ///<summary> Challenges which also need to be deleted</summary>
    void ReleaseCancledOrExpired( List<Challenge> canceledOrExpired )
    {
        var ce = new List<Challenge>();
        foreach ( var c in canceledOrExpired )
        {
            ce.AddRange( _challengesQueue.Where( r => r.HasSameId( c ) ) );
            c.opponentNotified = true;
        }
        for ( var j = 0; j < ce.Count; j++ )
        {
            Destroy( ce[j].AssociatedChallengeMarker.gameObject );
            ce[j].AssociatedChallengeMarker = null;
            this._challengesQueue.Remove( ce[j] );
        }
        ParseObject.SaveAllAsync( canceledOrExpired );
    }

    /// <summary>
    /// Restore the active challenge if needed.
    /// </summary>
    public void OnForMeLoaded()
    {
        this._forMeLoaded = true;
        if ( this.ActiveChallenge == null )
        {
            this.SetNextActiveChallenge();
        }
    }

    /// <summary>
    /// Called repeatedly to check on our challenges (ones we created) status updates.
    /// </summary>
    public void LoadMyChallenges()
    {
        this.StartCoroutine( this.LoadMyChallengesCoroutine() );
    }

    /// <summary>
    /// Coroutine called repeatedly to check on our challenges (ones we created) status updates.
    /// </summary>
    public IEnumerator LoadMyChallengesCoroutine()
    {
        // Skips the whole poll while a result is being released or a recording is pending;
        // _myLoaded keeps the value it already had.
        if ( this.ReleasingChallenge || this._recording )
        {
            yield break;
        }
        this._myLoaded = false;
        var existing = new List<string>();
        foreach ( var kvp in this._myChallenges )
        {
            // Each created challenge is reported as "id:status", and the pairs are joined with
            // commas.
            existing.Add( kvp.Value.ObjectId + ":" + kvp.Value.Get<string>( "status" ) );
        }
        var existingStr = string.Join( ",", existing.ToArray() );
        string cloudFunction = "getMyChallenges";
        var getMyChallenges = ParseCloud.CallFunctionAsync<IDictionary<string, object>>( cloudFunction, new Dictionary<string, object>() { { "playerId", ParseManager.user.userData.ObjectId }, { "existing", existingStr } } );
        while ( !getMyChallenges.IsCompleted )
        {
            yield return null;
        }

        if ( getMyChallenges.IsFaulted || getMyChallenges.IsCanceled )
        {
            Debug.LogError( getMyChallenges.Exception );
            this._myLoaded = true;
            yield break;
        }
        if ( getMyChallenges.Result.Count <= 0 || !getMyChallenges.Result.ContainsKey( "result" ) )
        {
            this._myLoaded = true;
            yield break;
        }

        var challenges = ( getMyChallenges.Result["result"] as List<object> ).Select( d => (Challenge)d ).ToList();
        var queryServerTime = (DateTime)getMyChallenges.Result["lastRequestDateTime"];
        var serverLocalTimeDifference = ParseUserData.Now() - queryServerTime;

        // A BotsManager challenge is added when it is not yet in _myChallenges or when its status
        // differs from the stored copy.
        for ( int i = 0; i < Singleton<BotsManager>.Instance.ChallengesToBots.Count; i++ )
        {
            if ( !_myChallenges.ContainsKey( Singleton<BotsManager>.Instance.ChallengesToBots[i].ObjectId ) )
            {
                Debug.Log( "NEW CHALLENGE STATUS: " + Singleton<BotsManager>.Instance.ChallengesToBots[i].status );
                challenges.Add( Singleton<BotsManager>.Instance.ChallengesToBots[i].Duplicate() );
            }
            else if ( _myChallenges.ContainsKey( Singleton<BotsManager>.Instance.ChallengesToBots[i].ObjectId ) && _myChallenges[Singleton<BotsManager>.Instance.ChallengesToBots[i].ObjectId].status != Singleton<BotsManager>.Instance.ChallengesToBots[i].status )
            {
                Debug.Log( "OLD CHALLENGE NEW STATUS: " + Singleton<BotsManager>.Instance.ChallengesToBots[i].status );
                challenges.Add( Singleton<BotsManager>.Instance.ChallengesToBots[i].Duplicate() );
            }
        }
        if ( challenges.Count <= 0 )
        {
            this._myLoaded = true;
            yield break;
        }

        // Counts opponent rows still being fetched. The continuation decrements from the task
        // side, hence Interlocked, and it runs whether or not the fetch succeeded, so the wait
        // below always ends; opponents still without data are skipped later.
        int counter = 0;
        foreach ( var challenge in challenges )
        {
            if ( challenge.opponent.IsDataAvailable )
            {
                continue;
            }
            System.Threading.Interlocked.Increment( ref counter );
            challenge.opponent.FetchAsync().ContinueWith( t =>
            {
                System.Threading.Interlocked.Decrement( ref counter );
            } );
        }
        while ( counter > 0 )
        {
            yield return null;
        }
        var objectId = string.Empty;
        var friendsData = VehicleDatabase.instance.GetDataForFriends();
        var taskCounter = 0;
        var found = false;
        var objectsToWait = new List<ParseObject>();
        var toFetchAvatar = new List<ParseObject>();
        // Stamps every challenge with the time offset and the player as challenger, then pushes
        // each fetched opponent row into VehicleDatabase under that friend's Facebook id.
        foreach ( var challenge in challenges )
        {
            challenge.ServerLocalTimeDifference = serverLocalTimeDifference;
            challenge.lastRequestDateTime = queryServerTime;
            challenge.challenger = ParseManager.user.userData;

            objectId = challenge.opponent.ObjectId;
            found = false;

            if ( !challenge.opponent.IsDataAvailable )
            {
                continue;
            }

            List<ParseObject> frds = friendsData.Where( d => d.ObjectId == objectId ).ToList();

            for ( var i = 0; i < frds.Count; i++ )
            {
                frds[i] = challenge.opponent;

                var friendFbId = ParseManager.user.GetData<string>( frds[i], "playerFacebookId" );
                VehicleDatabase.instance.UpdateDataForFriend( friendFbId, challenge.opponent );
                found = true;
            }
        }
        // Merges into _myChallenges; a replaced entry passes its AssociatedChallengeMarker to the
        // new copy so that the marker is not lost.
        foreach ( var c in challenges )
        {
            if ( !this._myChallenges.ContainsKey( c.ObjectId ) )
            {
                this._myChallenges.Add( c.ObjectId, c );
            }
            else
            {
                c.AssociatedChallengeMarker = this._myChallenges[c.ObjectId].AssociatedChallengeMarker;
                this._myChallenges[c.ObjectId] = c;
            }
        }
        var myChallenges = this._myChallenges.Values;
        // Pending and active need the opponent's data, StandBy and canceled need the challenge's
        // own data, and expired needs neither.
        var pending = myChallenges.Where( c => ( c.status == Challenge.ChallengeStatus.OpponentFail || c.status == Challenge.ChallengeStatus.OpponentSuccess )
                                               && c.opponent.IsDataAvailable ).ToList();
        var active = myChallenges.Where( c => c.status == Challenge.ChallengeStatus.Active && c.opponent.IsDataAvailable ).ToList();
        var standBy = myChallenges.Where( c => c.status == Challenge.ChallengeStatus.StandBy && c.IsDataAvailable ).ToList();
        var expired = myChallenges.Where( c => c.status == Challenge.ChallengeStatus.Expired ).ToList();
        var canceled = myChallenges.Where( c => c.status == Challenge.ChallengeStatus.Canceled && c.IsDataAvailable ).ToList();
        Debug.Log( "ACTIVE CHALLENGES COUNT: " + active.Count );
        // Seeds the level list with the player's own active challenge: the current gameplayLevel
        // while it is StandBy, otherwise its startLevel. Each Show call returns the list handed to
        // the next, in the order pending, active, StandBy.
        var exceptLevels = new List<int>();
        if ( this.ActiveChallenge != null )
        {
            if ( this.ActiveChallenge.status == Challenge.ChallengeStatus.StandBy )
            {
                exceptLevels.Add( ParseManager.user.GetData<int>( "gameplayLevel" ) );
            }
            else
            {
                exceptLevels.Add( this.ActiveChallenge.startLevel );
            }
        }
        exceptLevels = Singleton<ChallengeController>.Instance.ShowMyPendingChallenges( pending, exceptLevels );
        exceptLevels = Singleton<ChallengeController>.Instance.ShowMyActiveChallenges( active, exceptLevels );
        exceptLevels = Singleton<ChallengeController>.Instance.ShowMyChallenges( standBy, exceptLevels );

        this.ReleaseExpired( expired );
        this.ReleaseCanceled( canceled );

        // Add to pending.
        var existingPending = this._pendingChallenges.Select( c => c.ObjectId ).ToList();
        foreach ( var c in pending )
        {
            if ( existingPending.Contains( c.ObjectId ) )
            {
                continue;
            }
            this._pendingChallenges.Add( c );
        }
        this.UpdatePendingOpponents();
        this._recording = false;
        // When the first unreleased pending result belongs to a challenge this player created, and
        // Everyplay can start recording and popups allow a release, the release waits for a map
        // scroll and a recording start.
        if ( this._pendingChallenges.FirstOrDefault() != null && this.IsPendingChallenges )
        {
            var ch = this._pendingChallenges.FirstOrDefault( c => !c.RecentlyReleased );
            if ( ch != null && ch.challenger.ObjectId == ParseManager.user.userData.ObjectId )
            {
                if ( ( ch.status == Challenge.ChallengeStatus.OpponentSuccess
                       || ch.status == Challenge.ChallengeStatus.OpponentFail )
                     && Everyplay.IsRecordingSupported()
                     && !Everyplay.IsRecording()
                     && Singleton<ChallengeController>.Instance.Popups.CanReleaseChallenge() )
                {
                    // _myLoaded is set here so that the wait below depends only on the
                    // new-challenges half finishing.
                    this._myLoaded = true;
                    this._recording = true;

                    while ( !this._myLoaded || !this._forMeLoaded )
                    {
                        yield return null;
                    }

                    Singleton<MapScroller>.Instance.ScrollToFriend( ch.opponent.ObjectId, () =>
                    {
                        Everyplay.StartRecording();
                        var mlm = GameObject.FindObjectOfType<MapLocationManager>();
                        if ( mlm != null )
                        {
                            mlm.UpdateFriendsLocations();
                        }

                        // Clearing _recording in the scroll callback lets ReleaseNotification go
                        // ahead on its next tick, with the recording already running.
                        this._recording = false;
                    } );
                }
            }
        }

        // Runs on every path that reaches the end, including after the recording branch, and
        // refreshes the map once both halves are done and no recording is pending.
        this._myLoaded = true;
        if ( this._myLoaded && this._forMeLoaded && !this._recording )
        {
            MapLocationManager mlm = GameObject.FindObjectOfType<MapLocationManager>();
            if ( mlm != null ) mlm.UpdateFriendsLocations();
        }
    }

    /// <summary>
    /// Keeps only opponents of results not yet released, in pending-list order.
    /// </summary>
    public void UpdatePendingOpponents()
    {
        this.PendingOpponents = this._pendingChallenges
            .Where( p => !p.RecentlyReleased )
            .Select( p => p.opponent.ObjectId )
            .ToList();
    }

    /// <summary>
    /// Ranks Active above any other status; two non-Active statuses, or two equal ones, compare as
    /// 0.
    /// </summary>
    int CompareStatuses( Challenge.ChallengeStatus status1, Challenge.ChallengeStatus status2 )
    {
        if ( status1 == status2 )
        {
            return 0;
        }
        if ( status1 == Challenge.ChallengeStatus.Active )
        {
            return 1;
        }
        if ( status2 == Challenge.ChallengeStatus.Active )
        {
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// Expired challenges are only marked challengerNotified and saved; they stay in _myChallenges.
    /// </summary>
    void ReleaseExpired( List<Challenge> expired )
    {
        foreach ( var c in expired )
        {
            c.challengerNotified = true;
        }
        ParseObject.SaveAllAsync( expired );
    }

    /// <summary>
    /// Used both for cancellations found by the poll and for a cancellation requested by the
    /// player; all changed challenges are saved in one batch at the end.
    /// </summary>
    void ReleaseCanceled( List<Challenge> canceled )
    {
        var pushId = string.Empty;
        foreach ( var c in canceled )
        {
            // The scheduled push for a new challenge is looked up by a PlayerPrefs key built from
            // the challenge id and cancelled. The coin price is then refunded, once: the challenge
            // is forgotten in _myChallenges, so a later poll does not release it again.
            pushId = PlayerPrefs.GetString( "NewChallenge_" + c.ObjectId, string.Empty );
            SendPushRequest.CancelPush( pushId );
            StoreController.GiveCoinsPending( c.coinsPrice, false );
            if(c.AssociatedChallengeMarker != null)Destroy(c.AssociatedChallengeMarker.gameObject);
            c.challengerNotified = true;
            this._myChallenges.Remove( c.ObjectId );
        }
        ParseObject.SaveAllAsync( canceled );
    }

    /// <summary>
    /// Returns early whenever a challenge is already active, so it only fills an empty slot.
    /// Challenges whose id is shorter than three characters use the device clock; all others use
    /// the server timestamp plus the offset. For example, a server time of 10:00:00, challengeTime
    /// 300 and an offset of +5 s give a local deadline of 10:05:05.
    /// </summary>
    void ResetChallenge( Challenge challenge )
    {
        if ( this.ActiveChallenge != null || ActiveChallenge != null && ( ActiveChallenge.ObjectId == challenge.ObjectId || ActiveChallenge == challenge ) )
        {
            return;
        }
        ActiveChallenge = challenge;
        ActiveChallenge.challengeTime = CalcChallengeTime(ActiveChallenge);
        ActiveChallenge.targetLevel = CalcChallengeLevel( ActiveChallenge );
        bool isOkay;
        if ( this.ActiveChallenge.ObjectId.Length < 3 )
        {
            this.ChallengeEndTime = this.ActiveChallenge.statusUpdateDateTime.AddSeconds( this.ActiveChallenge.challengeTime );
            isOkay = true;
            // A deadline already in the past is moved 0.4 s ahead, so that Update expires the
            // challenge almost at once and the controller is shown isOkay false.
            if ( this.ChallengeEndTime < System.DateTime.Now )
            {
                this.ChallengeEndTime = System.DateTime.Now.AddSeconds( 0.4f );
                isOkay = false;
            }
        }
        else
        {
            this.ChallengeEndTime = this.ActiveChallenge.statusUpdateDateTime.AddSeconds( this.ActiveChallenge.challengeTime ).AddSeconds( this.ActiveChallenge.ServerLocalTimeDifference.TotalSeconds );
            isOkay = true;
            if ( this.ChallengeEndTime < ParseUserData.Now() )
            {
                this.ChallengeEndTime = ParseUserData.Now().AddSeconds( 0.4f );
                isOkay = false;
            }
        }
        Singleton<ChallengeController>.Instance.ShowActiveChallenge(isOkay);
    }

    /// <summary>
    /// Takes a queued challenge only when no StandBy or Active challenge is held, the player's
    /// vehicle is not broken, the queue is not empty and no result is being released.
    /// </summary>
    void SetNextActiveChallenge()
    {
        if ( this.ActiveChallenge != null )
        {
            if (this.ActiveChallenge.status == Challenge.ChallengeStatus.StandBy
            || this.ActiveChallenge.status == Challenge.ChallengeStatus.Active )
            {
                return;
            }
        }
        if ( ParseManager.user.IsBrokenVehicle( ParseManager.user.userData ) )
        {
            return;
        }
        if ( this._challengesQueue.Count <= 0 )
        {
            return;
        }
        if ( this.ReleasingChallenge )
        {
            return;
        }
        // The oldest queued challenge is shown first and only then removed from the queue.
        this.ActiveChallenge = this._challengesQueue.First();
        Singleton<ChallengeController>.Instance.ShowActiveChallenge(true);
        this._challengesQueue.Remove( this.ActiveChallenge );
    }

    /// <summary>
    /// Moves the active challenge to Active, fixes startLevel to the map's current level and
    /// recomputes time and target level from it; calling it a second time does nothing.
    /// </summary>
    public void StartActiveChallenge()
    {
        if ( this.ActiveChallenge.status == Challenge.ChallengeStatus.Active )
        {
            return;
        }
        this.ActiveChallenge.status = Challenge.ChallengeStatus.Active;

        // For a Parse challenge the status time is restamped here and the deadline set after the
        // save completes; for a short-id challenge the deadline is set below from the device
        // clock.
        if ( ActiveChallenge.challenger.ObjectId.Length > 3 ) ActiveChallenge.statusUpdateDateTime = ParseUserData.Now();
        else ChallengeEndTime = System.DateTime.Now;

        ActiveChallenge.startLevel = Singleton<ChallengeController>.Instance.Map.currentLevel;
        ActiveChallenge.challengeTime = CalcChallengeTime(ActiveChallenge);
        ActiveChallenge.targetLevel = CalcChallengeLevel( ActiveChallenge );

        if ( this.ActiveChallenge.challenger.ObjectId.Length > 3 )
        {
            this.ActiveChallenge.SaveAsync().ContinueWith( t =>
            {
                this.ChallengeEndTime = ParseUserData.Now().AddSeconds( this.ActiveChallenge.challengeTime );
            } );
        }
        else
        {
            // The BotsManager copy is updated to match and saved, because the polls re-add
            // challenges from that list.
            var index = Singleton<BotsManager>.Instance.ChallengesByBots.FindIndex(ch => ch.ObjectId == ActiveChallenge.ObjectId);
            Singleton<BotsManager>.Instance.ChallengesByBots[index].status = Challenge.ChallengeStatus.Active;
            Singleton<BotsManager>.Instance.ChallengesByBots[index].statusUpdateDateTime = DateTime.Now;
            this.ChallengeEndTime = System.DateTime.Now.AddSeconds( this.ActiveChallenge.challengeTime );
            Singleton<BotsManager>.Instance.SaveBotChallenges();
        }
        ParseManager.user.SaveUserData( true, null );
    }

    /// <summary>
    /// Sums MaxQuestions over levelsToBeat consecutive levels from startLevel and passes the sum to
    /// the challenge; startLevel 10 with levelsToBeat 2 and 5 and 6 questions gives 11, and
    /// levelsToBeat 0 gives 0.
    /// </summary>
    public static int CalcChallengeTime(Challenge challenge)
    {
        int realChallengeTime = 0;
        for ( int i = 0, l = challenge.levelsToBeat; i < l; i++ )
        {
            realChallengeTime += GameplayManager.instance.GetSetupForLevel(challenge.startLevel+i).MaxQuestions;
        }
        return challenge.CalculateChallengeTime(realChallengeTime);
    }

    public static int CalcChallengeLevel(Challenge challenge)
    {
        return challenge.CalculateChallengeLevel(challenge.startLevel);
    }

    /// <summary>
    /// Each event fires on crossing a threshold by comparing the new value with the previous one; a
    /// previous value of 4.2 and a new value of 3.9 fire OnTimeExpireSoon once.
    /// </summary>
    void Update()
    {
        if ( this.ActiveChallenge != null && this.ActiveChallenge.ObjectId.Length < 3 )
        {
            var newTimer = (float)( this._challengeEndTime - System.DateTime.Now ).TotalSeconds;

            if ( newTimer <= 4.0f && this._challengeTimer > 4.0f )
            {
                this.OnTimeExpireSoon();
            }
            // In this branch expiry is raised on every frame the timer is negative; OnTimerExpired
            // acts only while the challenge is Active, so only the first call changes anything.
            if ( newTimer < 0.0f )
            {
                this.OnTimerExpired();
            }
            this._challengeTimer = newTimer;
        }
        else
        {
            var newTimer = (float)( this._challengeEndTime - ParseUserData.Now() ).TotalSeconds;

            if ( newTimer <= 4.0f && this._challengeTimer > 4.0f )
            {
                this.OnTimeExpireSoon();
            }
            // Here expiry fires only when the timer crosses from positive to negative.
            if ( newTimer < 0.0f && this._challengeTimer > 0.0f )
            {
                this.OnTimerExpired();
            }
            this._challengeTimer = newTimer;
        }
            
    }

    /// <summary>
    /// Counts the challenge as beaten once the passed level reaches targetLevel - 1; with
    /// targetLevel 15, passing level 14 or any higher level triggers it.
    /// </summary>
    void OnLevelPassed(SMEvents.LevelPassed e)
    {
        if ( this.ActiveChallenge == null || e.Level < this.ActiveChallenge.targetLevel - 1 )
        {
            return;
        }
        this.OnLevelBeaten();
    }

    void OnTimeExpireSoon()
    {
        Singleton<ChallengeController>.Instance.TimeExpireSoon();
    }

    /// <summary>
    /// Ends an Active challenge as an opponent loss. Vehicle damage is scaled by 1 minus the
    /// clamped recoveryFactor: 600 s with a factor of 0.25 becomes 450 s, and a negative factor
    /// leaves it unchanged. The vehicle's livesDamage replaces the challenge's value only when it
    /// is non-negative.
    /// </summary>
    void OnTimerExpired()
    {
        Debug.Log( "ON CHALLENGE TIMER EXPIRED!" );
        if ( this.ActiveChallenge == null || this.ActiveChallenge.status != Challenge.ChallengeStatus.Active )
        {
            return;
        }
        var selectedVehicleId = ParseManager.user.GetSelectedVehicle();
        var selectedVehicle = VehicleDatabase.instance.GetVehicleWithId(selectedVehicleId);
        ActiveChallenge.status = Challenge.ChallengeStatus.OpponentFail;
        ActiveChallenge.statusUpdateDateTime = ParseUserData.Now();
        ActiveChallenge.vehicleId = selectedVehicleId;
        ActiveChallenge.vehicleDamageSeconds = selectedVehicle.recoveryFactor >= 0.0
            ? (int) ( ActiveChallenge.vehicleDamageSeconds * Mathf.Clamp01( 1.0f - selectedVehicle.recoveryFactor ) )
            : ActiveChallenge.vehicleDamageSeconds;
        ActiveChallenge.livesDamage = selectedVehicle.livesDamage >= 0
            ? selectedVehicle.livesDamage
            : ActiveChallenge.livesDamage;
        this.AddToBrokenVehicles( this.ActiveChallenge );
        ParseManager.user.SaveUserData( true, null );
        // Only challenges with ids of more than three characters are saved to Parse and trigger a
        // push to the challenger.
        if(ActiveChallenge.challenger.ObjectId.Length > 3)
        {
            ActiveChallenge.SaveAsync();
            var headline = "push_challenger_success";
            var message = "push_challenger_success_2";
            Singleton<ChallengeController>.Instance.SendPushToChallengeChallenger(ActiveChallenge, headline, message, 10);
        }
        // Every loss drops the queued bot challenges, as the bots' challenges are made anew below.
        this._challengesQueue.RemoveAll( ch => ch.challenger.ObjectId.Length < 3 );
        // The lost challenge moves to pending so that ReleaseNotification shows its result, and
        // the active slot is freed.
        this._pendingChallenges.Add( this.ActiveChallenge );
        this.ActiveChallenge = null;
        Singleton<BotsManager>.Instance.ResetFromBotChallenges();
    }

    /// <summary>
    /// Ends an Active challenge as an opponent success, records targetLevel as the player's score
    /// and game data, then saves.
    /// </summary>
    void OnLevelBeaten()
    {
        if ( this.ActiveChallenge == null || this.ActiveChallenge.status != Challenge.ChallengeStatus.Active )
        {
            return;
        }
        if(ActiveChallenge.challenger.ObjectId.Length > 3)
        {
            var headline = "push_challenger_fail";
            var message = "push_challenger_fail_2";
            Singleton<ChallengeController>.Instance.SendPushToChallengeChallenger(ActiveChallenge, headline, message, 10);
        }
        else
        {
            Singleton<BotsManager>.Instance.ChallengesByBots.RemoveAll( c => c.ObjectId == ActiveChallenge.ObjectId );
            Singleton<BotsManager>.Instance.SaveBotChallenges();
        }
        this.ActiveChallenge.status = Challenge.ChallengeStatus.OpponentSuccess;
        this.ActiveChallenge.statusUpdateDateTime = ParseUserData.Now();
        this.ActiveChallenge.vehicleId = ParseManager.user.GetSelectedVehicle();
        FacebookController.SetMyScore( this.ActiveChallenge.targetLevel );
        ParseManager.user.SetGameData( this.ActiveChallenge.targetLevel );
        // The challenge is saved, moved to pending and cleared only when the user-data save calls
        // back, so ActiveChallenge stays set with status OpponentSuccess until then.
        ParseManager.user.SaveUserData( true, t =>
        {
            this.ActiveChallenge.SaveAsync();
            this._pendingChallenges.Add( this.ActiveChallenge );
            this.ActiveChallenge = null;
        } );
        // Written to the field, bypassing the setter, so _challengeTimer is recomputed only by the
        // next Update; OnTimerExpired then returns at once because the status is no longer Active.
        this._challengeEndTime = DateTime.MinValue;
    }

    /// <summary>
    /// Lets the player skip a StandBy or Active challenge: the push and the missile explosion are
    /// played, and the challenge is closed as OpponentSuccess with opponentNotified already set, so
    /// it is not added to pending.
    /// </summary>
    public void OnAvoidPurchase()
    {
        if (this.ActiveChallenge == null || (this.ActiveChallenge.status != Challenge.ChallengeStatus.StandBy && this.ActiveChallenge.status != Challenge.ChallengeStatus.Active))
        {
            return;
        }
        var headline = "push_challenger_fail";
        var message = "push_challenger_fail_2";
        Singleton<ChallengeController>.Instance.SendPushToChallengeChallenger(ActiveChallenge, headline, message, 10);
        Singleton<ChallengeController>.Instance.PlayMissileExplosion(ActiveChallenge, ActiveChallenge.startLevel, 
            (Singleton<MapLocationManager>.Instance.GetCarLogicForLevel(ActiveChallenge.startLevel)),
            false, DateTime.Now, string.Empty, false, false, false, false, () => { }, 1.5f);
        ActiveChallenge.status = Challenge.ChallengeStatus.OpponentSuccess;
        ActiveChallenge.statusUpdateDateTime = ParseUserData.Now();
        ActiveChallenge.opponentNotified = true;
        if (ActiveChallenge.challenger.ObjectId.Length > 3)
        {
            ActiveChallenge.SaveAsync();
        }
        else
        {
            Singleton<BotsManager>.Instance.ChallengesByBots.RemoveAll(c => c.ObjectId == ActiveChallenge.ObjectId);
            Singleton<BotsManager>.Instance.SaveBotChallenges();
        }

        this.ActiveChallenge = null;

        ParseManager.user.SaveUserData(true, null);
        // Through the setter, the timer turns negative at once and ChallengeTimer shows 0.
        this.ChallengeEndTime = System.DateTime.MinValue;
    }

    public void CancelExistingChallenge( Challenge challenge )
    {
        this.StartCoroutine( CancelExistingChallengeCoroutine( challenge ) );
    }

    /// <summary>
    /// Only StandBy challenges can be cancelled; the cloud call has to succeed before the local
    /// release, coin refund and marker removal take place.
    /// </summary>
    IEnumerator CancelExistingChallengeCoroutine( Challenge challenge )
    {
        if ( challenge.status != Challenge.ChallengeStatus.StandBy )
        {
            yield break;
        }
        string cloudFunction = "cancelChallenge";
        var cancelChallenge = ParseCloud.CallFunctionAsync<int>( cloudFunction, new Dictionary<string, object>() { { "challengeId", challenge.ObjectId } } );
        while ( !cancelChallenge.IsCompleted )
        {
            yield return null;
        }
        if ( cancelChallenge.IsFaulted || cancelChallenge.IsCanceled )
        {
            Singleton<ChallengeController>.Instance.ExistingChallengeCancelError();
        }
        else
        {
            var challengeList = new List<Challenge>();
            challengeList.Add( challenge );
            ReleaseCanceled( challengeList );
        }
    }

    /// <summary>
    /// Runs every second and releases at most one pending result per call, the first unreleased one
    /// in the list.
    /// </summary>
    void ReleaseNotification()
    {
        if ( this._pendingChallenges.Count( c => !c.RecentlyReleased ) <= 0 )
        {
            return;
        }
        if ( !Singleton<ChallengeController>.Instance.Popups.CanReleaseChallenge() )
        {
            return;
        }
        if ( this._recording )
        {
            return;
        }

        var challengeToRelease = this._pendingChallenges.FirstOrDefault( c => !c.RecentlyReleased );
        if ( challengeToRelease.status != Challenge.ChallengeStatus.OpponentSuccess
             && challengeToRelease.status != Challenge.ChallengeStatus.OpponentFail )
        {
            Debug.LogWarning( "Trying to release the challenge in wrong state" );
            return;
        }

        var isChallengerSide = false;
        var isWin = false;
        var releasingChallenger = true;
        var isCarBroken = false;
        var challengeExpired = false;

        var gameplayLevel = -1;
        var vehicleId = string.Empty;
        var vehicleRecoveryTime = DateTime.MinValue;

        // Find the used vehicle. An opponent whose row is in none of the database's lists (no longer
        // found among the friends) is read from the challenge's own copy, which the load fetched.
        var opponentData = VehicleDatabase.instance.GetDataForUser( challengeToRelease.opponent.ObjectId ) ?? challengeToRelease.opponent;
        // The player is on the challenger side whenever the opponent row is not the player's own.
        if ( !ParseManager.user.userData.HasSameId( opponentData ) )
        {
            isChallengerSide = true;
        }
        // Uses the vehicle stored on the challenge, falling back to the opponent's selectedVehicle
        // when it is empty or "N/A".
        if ( string.IsNullOrEmpty( challengeToRelease.vehicleId ) || challengeToRelease.vehicleId == "N/A" )
        {
            vehicleId = ParseManager.user.GetData<string>( opponentData, "selectedVehicle" );
        }
        else
        {
            vehicleId = challengeToRelease.vehicleId;
        }

        // Find the vehicle recovery time.
        var brokenVehicles = ParseManager.user.GetBrokenVehicles( opponentData );
        var usedVehicle = brokenVehicles.FirstOrDefault( bv => bv.VehicleId == vehicleId );
        // Prefers the opponent's own broken-vehicle record; otherwise it adds vehicleDamageSeconds
        // and the time offset to the status time, for example 10:00:00 + 600 s + 5 s = 10:10:05.
        if ( usedVehicle == null )
        {
            vehicleRecoveryTime = challengeToRelease.statusUpdateDateTime.AddSeconds( challengeToRelease.vehicleDamageSeconds ).AddSeconds( challengeToRelease.ServerLocalTimeDifference.TotalSeconds );
        }
        else
        {
            vehicleRecoveryTime = usedVehicle.RecoveryTime;
        }

        // Who won? Setting level of the opponent (who actually played the challenge).
        if ( challengeToRelease.status == Challenge.ChallengeStatus.OpponentSuccess )
        {
            isWin = false;
            gameplayLevel = challengeToRelease.startLevel;
        }
        else if (challengeToRelease.status == Challenge.ChallengeStatus.OpponentFail)
        {
            isWin = true;
            if ( opponentData != null )
            {
                gameplayLevel = ParseManager.user.GetData<int>( opponentData, "gameplayLevel" );
            }
        }

        // Get the opponent map car for special handling.
        var standardCarForOpponent = Singleton<MapLocationManager>.Instance.GetCarLogicForLevel( gameplayLevel );
        var mapCarForOpponent = Singleton<MapLocationManager>.Instance.GetCarLogicForUser(opponentData.ObjectId);
        // The car is shown broken only when the opponent failed, the car on the map for that user
        // is the standard car at that level, and that car shows the same vehicle.
        isCarBroken = isWin;

        if ( mapCarForOpponent != standardCarForOpponent )
        {
            isCarBroken = false;
        }
        if ( standardCarForOpponent != null && standardCarForOpponent.selectedCar != vehicleId )
        {
            isCarBroken = false;
        }
        // No car at the opponent's level is passed on as an expired challenge.
        if ( standardCarForOpponent == null )
        {
            challengeExpired = true;
        }
        else
        {
            challengeExpired = false;
        }
        Singleton<ChallengeController>.Instance.PlayMissileExplosion( challengeToRelease, gameplayLevel, standardCarForOpponent, challengeExpired,
            vehicleRecoveryTime, vehicleId, isWin, releasingChallenger, isCarBroken, isChallengerSide, () =>
        {
            ChallengeResult.SetChallenge( challengeToRelease );
            if ( challengeToRelease.status == Challenge.ChallengeStatus.OpponentSuccess )
            {
                if ( isChallengerSide )
                {
                    ChallengeResult.ResultType = ChallengeResult.Type.ChallengerFail;
                    challengeToRelease.challengerNotified = true;
                }
                else
                {
                    ChallengeResult.ResultType = ChallengeResult.Type.OpponentSuccess;
                    challengeToRelease.opponentNotified = true;
                    StoreController.GiveCoinsPending( challengeToRelease.coinsReward, false );
                    StoreController.GiveHintsPending( challengeToRelease.hintsReward );
                    StoreController.GiveDonutsPending( challengeToRelease.donutsReward, false );
                }
            }
            else if ( challengeToRelease.status == Challenge.ChallengeStatus.OpponentFail )
            {
                if ( isChallengerSide )
                {
                    ChallengeResult.ResultType = ChallengeResult.Type.ChallengerSuccess;
                    challengeToRelease.challengerNotified = true;
                    StoreController.GiveCoinsPending( challengeToRelease.coinsReward, false );
                }
                else
                {
                    ChallengeResult.ResultType = ChallengeResult.Type.OpponentFail;
                    challengeToRelease.opponentNotified = true;
                    LivesCounter.Instance.AddLivesPending( -challengeToRelease.livesDamage );
                }
            }
            // FinishRelease opens the result popup a second later; only opponents with ids longer
            // than three characters are saved back to Parse.
            Invoke( "FinishRelease", 1.0f );
            this.UpdatePendingOpponents();
            if ( opponentData.ObjectId.Length > 3 )
            {
                challengeToRelease.SaveAsync();
            }
        }, 0.0f );

        // Releasing a BotsManager challenge also removes it from the matching BotsManager list, so
        // that later polls do not add it again.
        if ( challengeToRelease.opponent.ObjectId.Length < 3 && Singleton<BotsManager>.Instance.ChallengesToBots.Count > 0 )
        {
            Singleton<BotsManager>.Instance.ChallengesToBots.RemoveAll( c => c.ObjectId == challengeToRelease.ObjectId );
            Singleton<BotsManager>.Instance.SaveBotChallenges();
        }
        else if (challengeToRelease.challenger.ObjectId.Length < 3 && Singleton<BotsManager>.Instance.ChallengesByBots.Count > 0)
        {
            Singleton<BotsManager>.Instance.ChallengesByBots.RemoveAll(c => c.ObjectId == challengeToRelease.ObjectId);
            Singleton<BotsManager>.Instance.SaveBotChallenges();
        }

        // Popups are held back, the entry is flagged so every count skips it, and the releasing
        // flag blocks new releases, polls and activations until FinishRelease.
        PopupManager.AllowPopups = false;
        challengeToRelease.RecentlyReleased = true;
        this._releasingChallenge = true;

        this._myChallenges.Remove( challengeToRelease.ObjectId );
    }

    /// <summary>
    /// Ends a release: shows the ChallengeResult popup, lets popups through again and clears the
    /// flag that ReleasingChallenge reads.
    /// </summary>
    void FinishRelease()
    {
        Singleton<ChallengeController>.Instance.Popups.PopupShow( PopupType.ChallengeResult );
        PopupManager.AllowPopups = true;

        this._releasingChallenge = false;
    }

    /// <summary>
    /// Records the challenge's vehicle as broken for vehicleDamageSeconds with its recovery donut
    /// price, saves, then replaces any recovery push already scheduled for that vehicle with a
    /// localized one due after RecoveryDurationSeconds.
    /// </summary>
    void AddToBrokenVehicles( Challenge challenge )
    {
        var brokenVehicleData = new ParseUserData.BrokenVehicle( challenge.vehicleId, challenge.vehicleDamageSeconds, 
                                                                 challenge.recoveryDonutsPrice);
        ParseManager.user.AddBrokenVehicle( brokenVehicleData );
        ParseManager.user.SaveUserData( true, null );

        SendPushRequest.CancelPushBrokenRecovery( brokenVehicleData.VehicleId );
        var headline = Singleton<LocalizationManager>.Instance.GetLocalizedString("vehicle_recovered");
		var message = Singleton<LocalizationManager>.Instance.GetLocalizedString("vehicle_recovered_2");
        SendPushRequest.SendPushBrokenRecovery( brokenVehicleData.VehicleId, headline, message, brokenVehicleData.RecoveryDurationSeconds );
    }
}
