/*
 * Maps a challenge record stored through Parse onto typed properties, each reading and writing the
 * Parse field of the same name, and adds client-side fields that carry no Parse field name. The
 * status is stored as a string and translated through ChallengeStatusDict, which the constructor
 * fills. Helpers derive the time limit and the target level from the preset values, pick the
 * challenger's picture, lazily build a map marker through ChallengeController, and make a partial
 * copy.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;
using System;
using System.Linq;

[ParseClassName("Challenge")]
public class Challenge : ParseObject
{
	public enum ChallengeStatus
	{
		None             = 0,
		StandBy          = 1,
		Active           = 2,
		Expired          = 3,
		OpponentSuccess  = 4,
		OpponentFail     = 5,
		Canceled         = 6,
		ReadyToDelete    = 7,
		// A bot that reaches the target level before the time runs out: it succeeded.
		Timeout          = OpponentSuccess
	}

	/// <summary>
	/// Keys are the stored status strings; the getter looks them up by key, and the setter searches
	/// them by value. Timeout shares OpponentSuccess's value, so it is written as "opponentSuccess"
	/// and reads back as OpponentSuccess.
	/// </summary>
	protected Dictionary<string, ChallengeStatus> ChallengeStatusDict;

	[ParseFieldName("challengePresetId")]
	public string          challengePresetId
	{
		get { return GetProperty<string>("challengePresetId"); }
		set { SetProperty<string>(value, "challengePresetId"); }
	}

	/// <summary>
	/// Result and Delay have no Parse field name; the constructor sets them to an empty string and
	/// DateTime.MaxValue.
	/// </summary>
	public string Result;
	public DateTime Delay;

	[ParseFieldName("challenger")]
	public ParseObject     challenger
	{
		get { return GetProperty<ParseObject>("challenger"); }
		set { SetProperty<ParseObject>(value, "challenger"); }
	}

	[ParseFieldName("opponent")]
	public ParseObject     opponent
	{
		get { return GetProperty<ParseObject>("opponent"); }
		set { SetProperty<ParseObject>(value, "opponent"); }
	}

	[ParseFieldName("coinsPrice")]
	public int             coinsPrice
	{
		get { return GetProperty<int>("coinsPrice"); }
		set { SetProperty<int>(value, "coinsPrice"); }
	}

	[ParseFieldName("livesDamage")]
	public int             livesDamage
	{
		get { return GetProperty<int>("livesDamage"); }
		set { SetProperty<int>(value, "livesDamage"); }
	}

	[ParseFieldName("vehicleDamageSeconds")]
	public int             vehicleDamageSeconds
	{
		get { return GetProperty<int>("vehicleDamageSeconds"); }
		set { SetProperty<int>(value, "vehicleDamageSeconds"); }
	}

	[ParseFieldName("coinsReward")]
	public int             coinsReward
	{
		get { return GetProperty<int>("coinsReward"); }
		set { SetProperty<int>(value, "coinsReward"); }
	}

	[ParseFieldName("hintsReward")]
	public int             hintsReward
	{
		get { return GetProperty<int>("hintsReward"); }
		set { SetProperty<int>(value, "hintsReward"); }
	}

	[ParseFieldName("donutsReward")]
	public int             donutsReward
	{
		get { return GetProperty<int>("donutsReward"); }
		set { SetProperty<int>(value, "donutsReward"); }
	}

	[ParseFieldName("avoidDonutsPrice")]
	public int             avoidDonutsPrice
	{
		get { return GetProperty<int>("avoidDonutsPrice"); }
		set { SetProperty<int>(value, "avoidDonutsPrice"); }
	}

	[ParseFieldName("recoveryDonutsPrice")]
	public int             recoveryDonutsPrice
	{
		get { return GetProperty<int>("recoveryDonutsPrice"); }
		set { SetProperty<int>(value, "recoveryDonutsPrice"); }
	}

	[ParseFieldName("secondsPerQuestion")]
	public int             secondsPerQuestion
	{
		get { return GetProperty<int>("secondsPerQuestion"); }
		set { SetProperty<int>(value, "secondsPerQuestion"); }
	}

	[ParseFieldName("secondsPerLevel")]
	public int             secondsPerLevel
	{
		get { return GetProperty<int>("secondsPerLevel"); }
		set { SetProperty<int>(value, "secondsPerLevel"); }
	}

	[ParseFieldName("levelsToBeat")]
	public int             levelsToBeat
	{
		get { return GetProperty<int>("levelsToBeat"); }
		set { SetProperty<int>(value, "levelsToBeat"); }
	}
	
	[ParseFieldName("vehicleId")]
	public string          vehicleId
	{
		get { return GetProperty<string>("vehicleId"); }
		set { SetProperty<string>(value, "vehicleId"); }
	}
	
	[ParseFieldName("statusUpdateDateTime")]
	public DateTime        statusUpdateDateTime
	{
		get { return GetProperty<DateTime>("statusUpdateDateTime"); }
		set { SetProperty<DateTime>(value, "statusUpdateDateTime"); }
	}

	[ParseFieldName("lastRequestDateTime")]
	public DateTime        lastRequestDateTime
	{
		get { return GetProperty<DateTime>("lastRequestDateTime"); }
		set { SetProperty<DateTime>(value, "lastRequestDateTime"); }
	}

	[ParseFieldName("startLevel")]
	public int             startLevel
	{
		get { return GetProperty<int>("startLevel"); }
		set { SetProperty<int>(value, "startLevel"); }
	}

	[ParseFieldName("targetLevel")]
	public int             targetLevel
	{
		get { return GetProperty<int>("targetLevel"); }
		set { SetProperty<int>(value, "targetLevel"); }
	}

	[ParseFieldName("challengeTime")]
	public int             challengeTime
	{
		get { return GetProperty<int>("challengeTime"); }
		set { SetProperty<int>(value, "challengeTime"); }
	}

	[ParseFieldName("challengerNotified")]
	public bool            challengerNotified
	{
		get { return GetProperty<bool>("challengerNotified"); }
		set { SetProperty<bool>(value, "challengerNotified"); }
	}

	[ParseFieldName("opponentNotified")]
	public bool            opponentNotified
	{
		get { return GetProperty<bool>("opponentNotified"); }
		set { SetProperty<bool>(value, "opponentNotified"); }
	}

	[ParseFieldName("friends")]
	public bool            friends
	{
		get { return GetProperty<bool>("friends"); }
		set { SetProperty<bool>(value, "friends"); }
	}
	
	[ParseFieldName("status")]
	public ChallengeStatus status
	{
		get
		{
			var status     = ChallengeStatus.None;

			// A stored string with no entry in the dictionary, or none stored yet, leaves the result
			// at None.
			ChallengeStatusDict.TryGetValue(GetProperty<string>("status") ?? "none", out status);

			return status;
		}
		set
		{
			// A value with no entry gives the default pair, whose Key is null and is replaced by
			// "none". Example: Timeout matches only the opponentSuccess entry, since it has the
			// same underlying value.
			var statusKey  = ChallengeStatusDict.FirstOrDefault(kvp => kvp.Value == value).Key;

			if (String.IsNullOrEmpty(statusKey))
				statusKey = "none";

			SetProperty<string>(statusKey, "status");
		}
	}

	/////////////////
	// Challenge Client-only proporties and methods
	////////////////

	public bool WasShown;
	public bool RecentlyReleased;

	ChallengeMarker _associatedChallengeMarker = null;

	public ChallengeMarker AssociatedChallengeMarker
	{
		get
		{
			// Built on first read: the map creates a new marker, which is then given the preset's
			// picture (looked up by preset id and coin reward), the challenger's picture, and a
			// flag that is true when this is not the manager's active challenge. Setting null
			// through the setter makes the next read build a fresh marker.
			if (_associatedChallengeMarker == null)
			{
				_associatedChallengeMarker = Singleton<ChallengeController>.Instance.Map.InitPlayerChallengeMarker();

				_associatedChallengeMarker.Init(this,
				                                Singleton<ChallengeController>.Instance.Challenges.TryGetById(challengePresetId, coinsReward).Picture2,
				                                GetChallengerPicture(),
				                                Singleton<ChallengeController>.Instance.Manager.ActiveChallenge != this);
			}

			return _associatedChallengeMarker;
		}
		set
		{
			_associatedChallengeMarker = value;
		}
	}

	public TimeSpan ServerLocalTimeDifference;

    /// <summary>
    /// Duplicate's object initializer runs after this body, so its status assignment can already
    /// use the filled dictionary.
    /// </summary>
    public Challenge()
    {
        Result = string.Empty;
        Delay = DateTime.MaxValue;

        var statusDict = new Dictionary<string, ChallengeStatus>();

        statusDict.Add("none",             ChallengeStatus.None);
        statusDict.Add("standBy",          ChallengeStatus.StandBy);
        statusDict.Add("active",           ChallengeStatus.Active);
        statusDict.Add("expired",          ChallengeStatus.Expired);
        statusDict.Add("opponentSuccess",  ChallengeStatus.OpponentSuccess);
        statusDict.Add("opponentFail",     ChallengeStatus.OpponentFail);
        statusDict.Add("canceled",         ChallengeStatus.Canceled);
        statusDict.Add("readyToDelete",    ChallengeStatus.ReadyToDelete);

        ChallengeStatusDict = statusDict;
    }

	public int CalculateChallengeTime(int questionsCount)
	{
		// Example: 10 questions at 5 seconds plus 3 levels at 20 seconds gives 50 + 60 = 110
		// seconds.
		return questionsCount * secondsPerQuestion + levelsToBeat * secondsPerLevel;
	}

	public int CalculateChallengeLevel(int startLevel)
	{
		// The parameter hides the startLevel property; example: 4 + levelsToBeat 3 = 7.
		return startLevel + levelsToBeat;
	}

	public Sprite GetChallengerPicture()
	{
		Sprite image;

		// When the challenger reference has no fetched data, the record that VehicleDatabase holds
		// for that id replaces it; if that lookup returns null, the unfetched reference stays.
		if (!challenger.IsDataAvailable)
		{
			var data = Singleton<VehicleDatabase>.Instance.GetDataForUser(challenger.ObjectId);

			if (data != null)
				challenger = data;
		}

		string facebookId = ParseManager.user.GetData<string>(challenger, "playerFacebookId");
		string userId = challenger.ObjectId;

		// A Facebook id that is neither empty nor "N/A" is used as the image key; otherwise the
		// challenger's object id is passed to the same lookup.
		if (!String.IsNullOrEmpty(facebookId) && facebookId != "N/A")
		{
			image = FacebookController.GetImageForId(facebookId);
		}
		else
		{
			image = FacebookController.GetImageForId(userId);
		}

		return image;
	}

	public Challenge Duplicate()
	{
		// Copies only the fields listed here. Result, Delay, WasShown, RecentlyReleased and the
		// marker get fresh defaults, and status is copied through its string mapping. friends and
		// lastRequestDateTime are not copied either: the callers set them on the copy.
		return new Challenge
		{
			ObjectId             = this.ObjectId,
			challenger           = this.challenger,
			opponent             = this.opponent,
			avoidDonutsPrice     = this.avoidDonutsPrice,
			recoveryDonutsPrice  = this.recoveryDonutsPrice,
			challengePresetId    = this.challengePresetId,
			coinsPrice           = this.coinsPrice,
			coinsReward          = this.coinsReward,
			hintsReward          = this.hintsReward,
			donutsReward         = this.donutsReward,
			levelsToBeat         = this.levelsToBeat,
			secondsPerQuestion   = this.secondsPerQuestion,
			secondsPerLevel      = this.secondsPerLevel,
			vehicleDamageSeconds = this.vehicleDamageSeconds,
			livesDamage          = this.livesDamage,
			status               = this.status,
			statusUpdateDateTime = this.statusUpdateDateTime,
			startLevel           = this.startLevel,
			targetLevel          = this.targetLevel,
			challengeTime        = this.challengeTime,
			vehicleId            = this.vehicleId,
			challengerNotified   = this.challengerNotified,
			opponentNotified     = this.opponentNotified
		};
	}
}
