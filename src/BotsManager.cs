/*
 * Builds a pool of computer-controlled opponents stored as "PlayerData" ParseObjects, and keeps
 * two challenge lists: challenges the player sends to bots and challenges bots send to the player.
 * GetBots starts a coroutine that waits for remote config limits, restores saved bots and
 * challenges from PlayerPrefs when they belong to the current user, and then generates the
 * remaining bots. Each generated bot gets a spread-out level, a rotated name, an avatar, vehicles
 * and achievements. The coroutine then schedules the day's bot challenges and finally raises the
 * flag that LoadBot waits on. Update polls both lists every frame and activates challenges whose
 * delay has passed. SaveBotChallenges writes both lists, plus the bots they reference, as
 * ';'-joined JSON strings. Bots must exist before challenges are restored, because challenges find
 * their participants in Bots by ObjectId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Localization;
using Parse;
using UnityEngine;
using WyrmTale;
using Random = UnityEngine.Random;

/// <summary>
/// Singleton whose state lives in the fields below and is persisted to PlayerPrefs under the keys
/// in the constants region.
/// </summary>
public class BotsManager : Singleton<BotsManager>
{
	#region Constants
	
	private const string _playerDataId  			= "PlayerData";
	/// <summary>
	/// PlayerPrefs key holding the user ObjectId that the saved bots and challenges belong to.
	/// </summary>
	private const string _playerId                  = "playerIdForBots";
	
	/// <summary>
	/// Remote config keys for the daily bot-challenge count range and the minute spacing between
	/// those challenges.
	/// </summary>
	private const string _configMinBotChCountKey    = "MinBotChallengeCount";
	private const string _configMaxBotChCountKey    = "MaxBotChallengeCount";
	private const string _configMinBotChMinKey      = "MinBotChallengeTime";
	private const string _configMaxBotChMinKey      = "MaxBotChallengeTime";
	
	/// <summary>
	/// Field names used both in the saved bot JSON and as keys on the bot ParseObjects.
	/// </summary>
	private const string _jsonBotId                 = "botId";
	private const string _jsonBotCountry            = "country";
	private const string _jsonBotName               = "playerName";
	private const string _jsonBotGender             = "gender";
	private const string _jsonBotSVehicle           = "selectedVehicle";
	private const string _jsonBotAvatarId           = "guestAvatar";
	private const string _jsonBotLevel              = "gameplayLevel";
	private const string _jsonBotVehicles           = "purchasedVehicles";
	private const string _jsonBotAchievements       = "AchievementsUnlocked";
	
	/// <summary>
	/// Field names of one saved challenge entry.
	/// </summary>
	private const string _jsonChId                  = "chId";
	private const string _jsonChPresetId            = "chPresetId";
	private const string _jsonChChallengerId        = "chChallengerId";
	private const string _jsonChOpponentId          = "chOpponentId";
	private const string _jsonChTimeId              = "chTime";
    private const string _jsonChStartLevelId        = "chStartLevel";
    private const string _jsonChTargetLevelId       = "chTargetLevel";
	private const string _jsonChStatusId            = "chStatus";
	private const string _jsonChStatusUpdateTime    = "chStatusUpdateTime";
	private const string _jsonChResult              = "chResult";
	private const string _jsonChDelay               = "chDelay";

	private const string _savedBotsKey              = "SavedBots";
	
	private const string _challengesToBotsKey       = "ChallengesToBots";
	private const string _challengesByBotsKey       = "ChallengesByBots";
	private const string _chToBotsIdKey             = "ChallengeToBotsId";
	private const string _chByBotsIdKey             = "ChallengeByBotsId";

	/// <summary>
	/// Also reused in SetAchievements as a scaling factor.
	/// </summary>
	private const float _botChallengeWinProb        = 0.7f;
	/// <summary>
	/// Ranges used with the float Random.Range, whose ends are both inclusive.
	/// CreateRevengeChallenge adds the revenge range as seconds.
	/// </summary>
	private const float _minChallengeDelayTime      = 3;
	private const float _maxChallengeDelayTime      = 30;
	private const float _minRevengeDelayTime        = 1;
	private const float _maxRevengeDelayTime        = 30;
	private const float _minChangeBotStateTime      = 10;
	private const float _maxChangeBotStateTime      = 30;

	private const string _fromBotChTimeKey          = "FromBotChallengeTime";
	private const string _fromBotChCountKey         = "FromBotChallengeCount";
	private const string _fromBotChMaxCountKey      = "FromBotChallengeMaxCount";

	/// <summary>
	/// Passed to the int Random.Range, whose upper end is exclusive, so a run targets 30 to 44 bots
	/// and adds 3 to 9 levels per bot.
	/// </summary>
	private const int _minBotsCount     			= 30;
	private const int _maxBotsCount     			= 45;
	private const int _minLevelSpread   			= 3;
	private const int _maxLevelSpread   			= 10;
	/// <summary>
	/// Levels past this value wrap back to the start of the range.
	/// </summary>
	private const int _maxLevel         			= 166;
	/// <summary>
	/// 80% of bots get a country from the main list. The value is also reused as a factor in
	/// SetAchievements.
	/// </summary>
	private const float _mainCountryProb		    = 0.8f;
	/// <summary>
	/// Chance that a generated bot is female.
	/// </summary>
	private const float _genderProb     		    = 0.6f;
	/// <summary>
	/// The wrong-answer count varies by up to ±50% of the correct-answer count.
	/// </summary>
	private const float _failedQuestionDelta        = 0.5f;
	private const float _maxQuestionTime            = 20;
	
	/// <summary>
	/// Prefix of the PlayerPrefs key that holds a scheduled push id per challenge ObjectId.
	/// </summary>
	private const string _pushFromBotId             = "PushFromBot_";
	
	private const string _achievements1Id           = "_achievements";
	private const string _achievements2Id           = "_achievements2";
	private const string _updateTimeId              = "_updateTime";
	
	/// <summary>
	/// Fixed value written into every generated bot's achievement JSON.
	/// </summary>
	private const string _updateTime          	    = "01/01/2017 10:00:10";
	
	/// <summary>
	/// Only bots above level 6 receive achievements.
	/// </summary>
	private const int _minAchievementLevel          = 6;
	private const float _minAchievementProb         = 0.3f;
	private const float _maxAchievementProb         = 1;
	
	private static string[] _achievementIds       = { "levelsonroll1", "earncoins", "longsession", "quickanswers", "itchyscratchy" };
	
	private const string _qConsAchievementId        = "qconsequtive";
	private const float  _minConsProb               = 0.2f;
	/// <summary>
	/// Number of "qconsequtive" tiers that can be rolled, numbered 1 to 10.
	/// </summary>
	private const int _consLevelsCount              = 10;
	
	/// <summary>
	/// Text resource with one name per line. The PlayerPrefs key stores where the next run starts
	/// reading.
	/// </summary>
	private const string _namesPath                 = "Bots/names";
	private const string _nameStartIdKey            = "BotNameStartId";

	private const int _avatarCount                  = 42;
	/// <summary>
	/// Avatars are numbered 0 to 41. The male set is every number not in this list, which gives 22
	/// ids.
	/// </summary>
	private static List<int> _femaleAvatarIds   = new List<int>{0, 2, 4, 7, 10, 16, 17, 18, 19, 21, 23, 25, 28, 29, 30, 31, 34, 35, 39, 40};

	private const string _maleGender                = "male";
	private const string _femaleGender              = "female";

	private static string[] _mainCountries  = new string[]{ "US", "UK", "FR", "CA", "AR", "ES", "MX", "BR" };
	private static string[] _altCountries   = new string[]{ "AE", "AM", "AT", "AU", "BE", "BG", "BY", "CH", "CL", "CN", "CZ", "DE", "DK", "ES", "FI", "GR", "IE", "IL", "ID", "IN", "IR", "IS", "IT", "JP", "KP", "KZ", "LT", "LV", "MD", "ME", "MY", "NL", "NO", "NZ", "PE", "PL", "PT", "RO", "RU", "SA", "SE", "SG", "TH", "TR", "UA", "ZA" };

	private const string _vehicleField              = "vehicles";
	/// <summary>
	/// These vehicles are removed from the general pool and handed out separately, only to bots
	/// above level 16.
	/// </summary>
	private static string[] _airVehicleIds  = new string[]{ "a_hotairballoon", "a_helicopter", "a_airplane" };

	private const string _defaultVehicle            = "r_bicycle";
	
	public const string ResultWin                   = "win";
	public const string ResultLose                  = "lose";
	
	public const string PushFailTitle               = "push_challenger_fail";
	public const string PushFailMessage             = "push_challenger_fail_2";
	
	public const string PushSuccessTitle            = "push_challenger_success";
	public const string PushSuccessMessage          = "push_challenger_success_2";
	
	private const string _savedForChallengeBotIdKey = "savedForChallengeBotId";
	
	#endregion
	
	#region Fields
	
	/// <summary>
	/// Filled by OnGetBots. SaveBotChallenges and _botsToSave refer to bots by their index here,
	/// and each ObjectId is a numeric string parsed with int.Parse.
	/// </summary>
	public List<ParseObject> Bots;
	
	private bool _botsAreLoaded;
	
	/// <summary>
	/// Copied from remote config. They stay zero if the config request fails, and then no daily bot
	/// challenges are scheduled.
	/// </summary>
	private int _minFromBotChMin;
	private int _maxFromBotChMin;
	
	private int _minFromBotChCount;
	private int _maxFromBotChCount;
	
	/// <summary>
	/// Index of the next unused name. It wraps around the name list and is persisted after every
	/// generation.
	/// </summary>
	private int _nameStartId;

	private List<Challenge> _challengesToBots;
	private List<Challenge> _challengesByBots;
	
	private int _curChallengeToBotsId;
	private int _curChallengeByBotsId;
	
	private List<int> _maleAvatarIds;
	
	private DateTime _fromBotChallengeTime;
	/// <summary>
	/// Calendar-day state for bot challenges. The max is drawn once per new day and persisted.
	/// </summary>
	private int _fromBotChallengeDayCount;
	private int _fromBotChallengeMaxDayCount;
	
	private List<GameplaySetup> _gameplaySets;
	
	private float _changeBotStateTime;
	private float _changeBotStateTimer;
	
	/// <summary>
	/// Bot indices that SaveBotChallenges writes even if no challenge refers to them.
	/// </summary>
	private List<int> _botsToSave;

	#endregion
	
	#region Properties
	
	public bool BotsAreLoaded
	{
		get { return _botsAreLoaded; }
	}

	/// <summary>
	/// Challenge counter persisted in PlayerPrefs. The getter reloads it lazily while the field is
	/// still zero.
	/// </summary>
	public int CurChallengeToBotsId
	{
		get 
		{ 
			if (_curChallengeToBotsId == 0 && PlayerPrefs.HasKey(_chToBotsIdKey))
			{
				_curChallengeToBotsId = PlayerPrefs.GetInt(_chToBotsIdKey);
			}
			return _curChallengeToBotsId; 
		}
		
		// The assigned value is ignored: every set adds one and saves immediately, so
		// "CurChallengeByBotsId++" advances the stored counter exactly once.
		set
		{
			_curChallengeToBotsId++;
			PlayerPrefs.SetInt(_chToBotsIdKey, _curChallengeToBotsId);
			PlayerPrefs.Save();
		}
	}
	
	public int CurChallengeByBotsId
	{
		get 
		{ 
			if (_curChallengeByBotsId == 0 && PlayerPrefs.HasKey(_chByBotsIdKey))
			{
				_curChallengeByBotsId = PlayerPrefs.GetInt(_chByBotsIdKey);
			}
			return _curChallengeByBotsId; 
		}
		
		set
		{
			_curChallengeByBotsId++;
			PlayerPrefs.SetInt(_chByBotsIdKey, _curChallengeByBotsId);
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// Created lazily, so reads before loading return an empty list rather than null.
	/// </summary>
	public List<Challenge> ChallengesToBots
	{
		get
		{
			if (_challengesToBots == null)
			{
				_challengesToBots = new List<Challenge>();
			}
			return _challengesToBots;
		}
	}
	
	public List<Challenge> ChallengesByBots
	{
		get
		{
			if (_challengesByBots == null)
			{
				_challengesByBots = new List<Challenge>();
			}
			return _challengesByBots;
		}
	}
	
	#endregion
	
	#region Public methods
	
	/// <summary>
	/// Generation runs as a coroutine, so BotsAreLoaded becomes true only after OnGetBots finishes,
	/// several frames later.
	/// </summary>
	public void GetBots()
	{
		StartCoroutine(OnGetBots());
	}
	
	/// <summary>
	/// Waits for the bot pool, then ends with the bot's ParseObject as its last Current (null for an
	/// unknown id), so a caller that yields on it reads the bot from Current.
	/// </summary>
	public IEnumerator LoadBot(string botId)
	{
		while (!BotsAreLoaded)
		{
			yield return null;
		}
		
		yield return Bots.Find(b => b.ObjectId == botId);
	}
	
	/// <summary>
	/// Runs the whole load: config, then restoring saved data, then generating new bots, then
	/// scheduling, then the loaded flag. Later steps rely on earlier ones.
	/// </summary>
	private IEnumerator OnGetBots()
	{
		var configLoaded = false;
		
		// The continuation only sets fields and a flag. The loop below polls that flag once per
		// frame, so everything after it runs inside the coroutine. A failed request (offline)
		// raises the flag too and leaves the limits at zero.
		ParseConfig.GetAsync().ContinueWith(t =>
		{
			if (t.IsFaulted || t.IsCanceled)
			{
				configLoaded = true;
				return;
			}
			
			var config = t.Result;
			
			_minFromBotChCount  = config.Get<int>(_configMinBotChCountKey);
			_maxFromBotChCount  = config.Get<int>(_configMaxBotChCountKey);
			_minFromBotChMin    = config.Get<int>(_configMinBotChMinKey);
			_maxFromBotChMin    = config.Get<int>(_configMaxBotChMinKey);
			
			configLoaded = true;
		});
		
		while (!configLoaded)
		{
			yield return null;
		}
		
		Debug.Log("MinFromBotChCount: " + _minFromBotChCount);
		Debug.Log("MinFromBotChMin: " + _minFromBotChMin);
		
		// The default is written only when no value exists. The PlayerPrefs.Save further down
		// persists it.
		if (!PlayerPrefs.HasKey("pushSettings"))
		{
			PlayerPrefs.SetInt("pushSettings", 1);
		}
		
		Bots = new List<ParseObject>();
		
		_botsToSave = new List<int>();
		
		// Saved data is reused only when it belongs to the signed-in user. Otherwise the key is
		// claimed, and SaveBotChallenges runs while Bots and both lists are empty, so it
		// overwrites all three saved strings with empty ones.
		if (PlayerPrefs.HasKey(_playerId) && PlayerPrefs.GetString(_playerId) == ParseManager.user.userData.ObjectId)
		{
			LoadBotChallenges();    
		}
		else
		{
			PlayerPrefs.SetString(_playerId, ParseManager.user.userData.ObjectId);
			SaveBotChallenges();
		}
		
		// Candidate ids 0..n-1, minus the ids of restored bots, so new bots never reuse a restored
		// id. For example, drawing 40 with 12 restored bots leaves 28 bots to create.
		var botIds      = new List<int>();
		var botsToAdd   = Random.Range(_minBotsCount, _maxBotsCount);
		
		for (int i = 0; i < botsToAdd; i++)
		{
			botIds.Add(i);
		}
		
		for (int i = 0; i < Bots.Count; i++)
		{
			botIds.Remove(int.Parse(Bots[i].ObjectId));
		}
		
		botsToAdd -= Bots.Count;
		
		botsToAdd = botsToAdd < 0 ? 0 : botsToAdd;
		
		// Names are taken in sequence from the stored start and wrap with modulo. With 500 names,
		// a start of 490 and 28 bots, the indices are 490–499 and 0–17, and the new start is 518 −
		// 500 = 18.
		if (PlayerPrefs.HasKey(_nameStartIdKey))
		{
			_nameStartId = PlayerPrefs.GetInt(_nameStartIdKey);
		}
		
		var names       = Resources.Load<TextAsset>(_namesPath);
		var allNames    = names.text.Split('\n');
		var nameIds     = new List<int>();
		
		for (int i = 0; i < botsToAdd; i++)
		{
			nameIds.Add((_nameStartId + i) % allNames.Length);
		}
		
		_nameStartId += botsToAdd;
		
		if (_nameStartId >= allNames.Length)
		{
			_nameStartId -= allNames.Length;
		}
		
		PlayerPrefs.SetInt(_nameStartIdKey, _nameStartId);
		PlayerPrefs.Save();
		
		// The male ids are derived as the complement of the female list. The local copies below
		// are consumed, so each avatar is used once before any repeat.
		_maleAvatarIds = new List<int>();
		
		for (int i = 0; i < _avatarCount; i++)
		{
			_maleAvatarIds.Add(i);
		}
		
		_maleAvatarIds = _maleAvatarIds.Except(_femaleAvatarIds).ToList();
		
		var maleAvatarIds       = new List<int>();
		
		for (int i = 0; i < _maleAvatarIds.Count; i++)
		{
			maleAvatarIds.Add(_maleAvatarIds[i]);
		}
		
		var femaleAvatarIds     = new List<int>();
		
		for (int i = 0; i < _femaleAvatarIds.Count; i++)
		{
			femaleAvatarIds.Add(_femaleAvatarIds[i]);
		}
		
		// The first generated bot is level 0. Each later bot is a few levels higher, wrapping at
		// the max level.
		var level       = 0;
		
		_gameplaySets = GameplayManager.instance.GameplaySets;
		
		// The general vehicle pool: everything unlocked at the max level except the air vehicles.
		var vehicles    = Singleton<VehicleDatabase>.Instance.GetAllUnlockedVehicles(_maxLevel);
		
		for (int i = 0; i < _airVehicleIds.Length; i++)
		{
			var ind = vehicles.FindIndex(v => v.id == _airVehicleIds[i]);
			vehicles.RemoveAt(ind);
		}
		
		// Vehicles already selected by restored bots are taken out, so new bots pick different
		// ones while any remain.
		for (int i = 0; i < Bots.Count; i++)
		{
			var ind = vehicles.FindIndex(v => v.id == (string)Bots[i][_jsonBotSVehicle]);
			if (ind >= 0)
			{
				vehicles.RemoveAt(ind);
			}
		}
		
		// Air vehicles that no restored bot has selected yet.
		var remAirVeh = new List<string>();
		
		for (int i = 0; i < _airVehicleIds.Length; i++)
		{
			if (!Bots.Exists(v => (string)v[_jsonBotSVehicle] == _airVehicleIds[i]))
			{
				remAirVeh.Add(_airVehicleIds[i]);
			}
		}
		
		// The index advances only when an entry is kept, because RemoveAt shifts the next entry
		// into slot i.
		for (int i = 0; i < vehicles.Count;)
		{
			if (!Singleton<VehicleDatabase>.Instance.CanUseSnowVehicle(vehicles[i]))
			{
				vehicles.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
		
		// Indices into vehicles that have not been assigned yet in this run.
		var remVeh = new List<int>();
		
		for (int i = 0; i < vehicles.Count; i++)
		{
			remVeh.Add(i);
		}
		
		Debug.Log("ALL VEHICLES COUNT: " + vehicles.Count);
		Debug.Log("AIR VEHICLES COUNT: " + remAirVeh.Count);
		Debug.Log("BOTS COUNT: " + botsToAdd);
		
		for (int i = 0; i < botsToAdd; i++)
		{
			var country       = Random.Range(0f, 1f) < _mainCountryProb ? _mainCountries[Random.Range(0, _mainCountries.Length)] : _altCountries[Random.Range(0, _altCountries.Length)];
			
			// true means female.
			var gender      = Random.Range(0f, 1f) < _genderProb;
			var sGender     = gender ? _femaleGender : _maleGender;
			
			var ind = 0;
			var correctAnswersCurLevel = 0;
			
			// Correct answers equal the sum of MaxQuestions × level span over every gameplay set
			// fully passed, plus the partial span in the current set. With sets {0–10, 5 per
			// level} and {10–30, 8 per level}, level 14 gives 5×10 + 8×4 = 82.
			while (level > _gameplaySets[ind].ToLevel)
			{
				if (level > _gameplaySets[ind].ToLevel)
				{
					correctAnswersCurLevel += _gameplaySets[ind].MaxQuestions * (_gameplaySets[ind].ToLevel - _gameplaySets[ind].FromLevel);
					ind++;
				}
			}
			
			correctAnswersCurLevel += _gameplaySets[ind].MaxQuestions * (level - _gameplaySets[ind].FromLevel);
			
			// The factor is drawn in [−0.5, 0.5] and the product is truncated. For 82 with −0.3,
			// the result is 82 + (int)(−24.6) = 58 wrong answers.
			var failedAnswers       = correctAnswersCurLevel + (int)(correctAnswersCurLevel * Random.Range(-_failedQuestionDelta, _failedQuestionDelta));
			
			var totalTime   = 0f;
			var totalCount  = correctAnswersCurLevel + failedAnswers;
			
			// Adds one random time of 0–20 per answered question, right or wrong.
			for (int j = 0; j < totalCount; j++)
			{
				totalTime += Random.Range(0, _maxQuestionTime);
			}
			
			// A random reserved name is removed after use, so names do not repeat within a run.
			// "ANNA" becomes "Anna".
			ind = Random.Range(0, nameIds.Count);
			
			var userName    = allNames[nameIds[ind]].ToLower();
			var firstLet    = userName.First();
			var upLet       = firstLet.ToString();
			
			upLet       = upLet.ToUpper();
			userName    = userName.Substring(1);
			
			userName        = upLet + userName;
			
			nameIds.RemoveAt(ind);
				
			var aVehicles   = Singleton<VehicleDatabase>.Instance.GetAllUnlockedVehicles(level);
			
			var arrayTemp   = new List<VehicleEntry>();
			
			for (int j = 0; j < aVehicles.Count; j++)
			{
				arrayTemp.Add(aVehicles[j]);
			}
			
			for (int j = 0; j < arrayTemp.Count;)
			{
				if (!Singleton<VehicleDatabase>.Instance.CanUseSnowVehicle(arrayTemp[j]))
				{
					arrayTemp.RemoveAt(j);
				}
				else
				{
					j++;
				}
			}
			
			string sVehicleId;
			
			// && binds tighter than ||. An air vehicle is chosen on a coin flip when one remains
			// and the level is above 16, and also whenever the general pool is empty.
			if (Random.Range(0, 2) == 1 && remAirVeh.Count > 0 && level > 16 || remVeh.Count == 0)
			{
				ind = Random.Range(0, remAirVeh.Count);
				sVehicleId = remAirVeh[ind];
				remAirVeh.RemoveAt(ind);
			}
			else
			{
				ind = Random.Range(0, remVeh.Count);
				sVehicleId = vehicles[remVeh[ind]].id;
				remVeh.RemoveAt(ind);
			}
			
			
			// Once both pools are used up, only the general pool is refilled, so later bots repeat
			// ground vehicles and receive no more air ones.
			if (remAirVeh.Count == 0 && remVeh.Count == 0)
			{
				for (int j = 0; j < vehicles.Count; j++)
				{
					remVeh.Add(j);
				}
			}
			
			// The selected vehicle is added to the owned list if the bot's level would not unlock
			// it.
			if (!aVehicles.Any(v => v.id == sVehicleId))
			{
				aVehicles.Add(Singleton<VehicleDatabase>.Instance.GetVehicleWithId(sVehicleId));
			}
			
			// The owned ids are shuffled and then stored as JSON of the form {"vehicles": [...]}.
			var ids         = new string[aVehicles.Count];
			
			for (int j = 0; j < aVehicles.Count; j++)
			{
				ids[j] = aVehicles[j].id;
			}
			
			RandomizeArray(ids);
			
			var json        = new JSON();
			json.fields     = new Dictionary<string, object> { { _vehicleField, ids } };
			var sVehicles   = json.serialized;
			
			int avatarId;
			
			// An avatar is drawn without replacement from the working copy. Once that copy is
			// empty, the draw falls back to the full set and allows repeats.
			if (gender)
			{
				if (femaleAvatarIds.Count > 0)
				{
					avatarId = femaleAvatarIds[Random.Range(0, femaleAvatarIds.Count)];
					femaleAvatarIds.Remove(avatarId);
				}
				else
				{
					avatarId = _femaleAvatarIds[Random.Range(0, _femaleAvatarIds.Count)];
				}
			}
			else
			{
				if (maleAvatarIds.Count > 0)
				{
					avatarId = maleAvatarIds[Random.Range(0, maleAvatarIds.Count)];
					maleAvatarIds.Remove(avatarId);
				}
				else
				{
					avatarId = _maleAvatarIds[Random.Range(0, _maleAvatarIds.Count)];
				}
			}
			
			var achievements = new List<string>();
			
			SetAchievements(achievements, level);
			
			// The achievement JSON holds the rolled list, an empty second list and the fixed
			// update time.
			json = new JSON();
			json.fields = new Dictionary<string, object> 
			{
				{ _achievements1Id, achievements },
				{ _achievements2Id, new List<string>() },
				{ _updateTimeId, _updateTime }
			};
			
			var savedAchievements = json.serialized;
			
			var user        = new ParseObject(_playerDataId);
			
			// botIds[i] is the i-th free id, so restored and new bots keep distinct ids.
			ParseManager.user.CreateBotData(user, botIds[i], userName, sGender, sVehicleId, avatarId, country, level, 
			                                sVehicles, correctAnswersCurLevel, failedAnswers, totalCount, totalTime, savedAchievements);
			
			Bots.Add(user);
			
			// The level rises by 3–9 and wraps past 166 by subtracting it: 163 + 7 = 170 becomes
			// 4.
			level += Random.Range(_minLevelSpread, _maxLevelSpread);
			if (level > _maxLevel)
			{
				level -= _maxLevel;
			}
		}
		
		// Runs after generation because the scheduled challenges pick their challengers from Bots.
		InitFromBotChallenge();
		
		botIds = null;
		_gameplaySets = null;
		
		allNames = null;
		nameIds = null;
		
		maleAvatarIds = null;
		femaleAvatarIds = null;
		
		vehicles = null;
		
		remAirVeh = null;
		
		Resources.UnloadUnusedAssets();
		GC.Collect();
		
		// Set last, so LoadBot callers never see a partially built list.
		_botsAreLoaded = true;
	}
	
	public bool GetBotChallengeResult()
	{
		// A challenge to a bot is won (the bot fails) about 70% of the time. The float Range
		// includes both ends.
		return Random.Range(0f, 1f) <= _botChallengeWinProb;
	}
	
	/// <summary>
	/// The result lies in the inclusive float range 3–30. The unit is up to the caller.
	/// </summary>
	public float GetDelayTime()
	{
		return Random.Range(_minChallengeDelayTime, _maxChallengeDelayTime);
	}
	
	/// <summary>
	/// Each frame, pending delays in both lists are checked against the clock.
	/// </summary>
	private void Update()
	{
		CheckBotChallengeDelays();
		CheckBotRevengeDelays();
	}
	
	/// <summary>
	/// Randomly levels up, breaks or repairs a few bots that are not currently the opponent in any
	/// challenge to bots.
	/// </summary>
	public void MakeBotStateChange()
	{
		var bots = new List<int>();
		
		for (int i = 0; i < Bots.Count; i++)
		{
			if (!ChallengesToBots.Exists(ch => ch.opponent.ObjectId == Bots[i].ObjectId))
			{
				bots.Add(i);
			}
		}
		
		// The int Range excludes its upper end, so 0–9 bots change, or fewer when fewer are free.
		var count = Random.Range(0, bots.Count > 10 ? 10 : bots.Count);
		
		for (int i = 0; i < count; i++)
		{
			// ind is a Bots index drawn from the free list. Removing it by value at the end keeps
			// a bot from changing twice in one call.
			var ind = bots[Random.Range(0, bots.Count)];
			
			// Both branches repair a bot that has broken vehicles. Only an intact bot gains a
			// level or gets its selected vehicle broken.
			if (Random.Range(0, 2) == 1)
			{
				if (ParseManager.user.GetBrokenVehicles(Bots[ind]).Count > 0)
				{
					Bots[ind]["brokenVehicles"] = string.Empty;
				}
				else
				{
					// The int Range(1, 2) excludes 2, so the level rises by exactly one.
					Bots[ind][_jsonBotLevel] = (int)Bots[ind][_jsonBotLevel] + Random.Range(1, 2);
					Debug.Log("BOT WIN ID: " + Bots[ind].ObjectId);
				}
			}
			else
			{
				if (ParseManager.user.GetBrokenVehicles(Bots[ind]).Count > 0)
				{
					Bots[ind]["brokenVehicles"] = string.Empty;
				}
				else
				{
					Bots[ind] = ParseManager.user.AddBrokenVehicle(Bots[ind], new ParseUserData.BrokenVehicle((string)Bots[ind][_jsonBotSVehicle], 100, 100));
					Debug.Log("BOT LOSE ID: " + Bots[ind]["brokenVehicles"]);
				}
			}
			bots.Remove(ind);
		}
		
		bots = null;
	}
	
	/// <summary>
	/// DateTime.MaxValue marks "no pending delay". When a delay passes, the challenge becomes
	/// Active, stamped with the delay moment rather than now, and its delay is reset so it fires
	/// only once.
	/// </summary>
	private void CheckBotChallengeDelays()
	{
		var secondsLeft = 0f;
		var dif = new TimeSpan();
		var activated = false;
		
		for (int i = 0; i < ChallengesToBots.Count; i++)
		{
			if (ChallengesToBots[i].Delay == DateTime.MaxValue)
			{
				continue;
			}
			
			dif = ChallengesToBots[i].Delay - DateTime.Now;
			
			secondsLeft = (float)dif.TotalSeconds;
			
			if (secondsLeft <= 0)
			{
				ChallengesToBots[i].status = Challenge.ChallengeStatus.Active;
				ChallengesToBots[i].statusUpdateDateTime = ChallengesToBots[i].Delay;
				ChallengesToBots[i].Delay = DateTime.MaxValue;
				activated = true;
			}
		}
		
		// One save per frame covers every challenge activated in that pass.
		if (activated)
		{
			SaveBotChallenges();
		}
	}
	
	/// <summary>
	/// Only challenges still in status None with a pending delay are considered. Due ones move to
	/// StandBy, stamped with the current time.
	/// </summary>
	private void CheckBotRevengeDelays()
	{
		var secondsLeft = 0f;
		var dif = new TimeSpan();
		var activated = false;
		
		for (int i = 0; i < ChallengesByBots.Count; i++)
		{
			if (ChallengesByBots[i].status != Challenge.ChallengeStatus.None)
			{
				continue;
			}
			
			if (ChallengesByBots[i].Delay == DateTime.MaxValue)
			{
				continue;
			}
			
			dif = ChallengesByBots[i].Delay - DateTime.Now;
			
			secondsLeft = (float)dif.TotalSeconds;
			
			if (secondsLeft <= 0)
			{
				Debug.Log("ACTIVATE REVENGE CHALLENGE");
				ChallengesByBots[i].status = Challenge.ChallengeStatus.StandBy;
				ChallengesByBots[i].statusUpdateDateTime = DateTime.Now;
				ChallengesByBots[i].Delay = DateTime.MaxValue;
				activated = true;
			}
		}
		
		if (activated)
		{
			SaveBotChallenges();
		}
	}

	/// <summary>
	/// The index refers to Bots and is included in the next SaveBotChallenges.
	/// </summary>
	private void AddBotToSave(int botInd)
	{
		_botsToSave.Add(botInd);
	}

	/// <summary>
	/// Rebuilds bots first, because both challenge lists look up their challenger and opponent
	/// among Bots by ObjectId. An entry whose id is not the player's and is not in Bots makes First
	/// throw; such an entry, or one with an unknown preset index or a date that does not parse, is
	/// skipped.
	/// </summary>
	private void LoadBotChallenges()
	{
		string[] serBots = null;
		string serialized;
		
		if (PlayerPrefs.HasKey(_savedBotsKey))
		{
			// An empty saved string, as written when nothing needed saving, means there is nothing
			// to restore.
			if (PlayerPrefs.GetString(_savedBotsKey).Length == 0)
			{
				serBots = null;
			}
			else
			{
				serialized  = PlayerPrefs.GetString(_savedBotsKey);
				serBots     = serialized.Split(new char[] {';'});
				
				Debug.Log("SAVED BOTS COUNT: " + serBots.Length);
			}
			
			if (serBots != null && serBots.Length > 0)
			{  
				for (int i = 0; i < serBots.Length; i++)
				{
					// Each entry is parsed on its own, so one bad entry is logged and the rest
					// still load.
					try
					{
						var json        = new JSON();
						json.serialized = serBots[i];
						
						var bot         = new ParseObject(_playerDataId);
						
						ParseManager.user.CreateBotData(bot, json.ToInt(_jsonBotId), json.ToString(_jsonBotName), json.ToString(_jsonBotGender),
						                                json.ToString(_jsonBotSVehicle), json.ToInt(_jsonBotAvatarId), json.ToString(_jsonBotCountry),
						                                json.ToInt(_jsonBotLevel), json.ToString(_jsonBotVehicles), json.ToInt("Q_AnsweredCorrect"),
						                                json.ToInt("Q_AnsweredWrong"), json.ToInt("Q_AnsweredTotal"), json.ToFloat("Q_AverageTime"),
						                                json.ToString(_jsonBotAchievements));
						
						Bots.Add(bot);
						Debug.Log("NEW BOT IS LOADED: " + (string)bot[_jsonBotName]);
					}
					catch (Exception e)
					{
						Debug.Log(e.Message);
					}
				}
			}
		}
		
		if (PlayerPrefs.HasKey(_challengesToBotsKey))
		{
			if (PlayerPrefs.GetString(_challengesToBotsKey).Length == 0)
			{
				serBots = null;
			}
			else
			{
				serBots = PlayerPrefs.GetString(_challengesToBotsKey).Split(new char[] {';'});
				
				Debug.Log("CHALLENGES TO BOTS COUNT: " + serBots.Length);
			}
			
			if (serBots != null && serBots.Length > 0)
			{  
				for (int i = 0; i < serBots.Length; i++)
				{
					try
					{
						var json        = new JSON();
						json.serialized = serBots[i];
						
						// The preset is stored as an index into ChallengePresets, as produced by
						// SaveBotChallenges.
						var challenge   = CreateChallengeByPreset(Singleton<ChallengeController>.Instance.Challenges.ChallengePresets[(json.ToInt(_jsonChPresetId))]);
						
						challenge.ObjectId              = json.ToString(_jsonChId);
						challenge.startLevel            = json.ToInt(_jsonChStartLevelId);
                        challenge.targetLevel           = json.ToInt(_jsonChTargetLevelId);
						challenge.challengeTime         = json.ToInt(_jsonChTimeId);
						challenge.status                = (Challenge.ChallengeStatus)json.ToInt(_jsonChStatusId);
						// Dates are read back from the DateTime.ToString form written in
						// SaveBotChallenges, so both rely on the current culture's format.
						challenge.statusUpdateDateTime  = DateTime.Parse(json.ToString(_jsonChStatusUpdateTime));
						
						serialized  = json.ToString(_jsonChOpponentId);
						
						if (serialized == ParseManager.user.userData.ObjectId)
						{
							challenge.opponent = ParseManager.user.userData;
						}
						else
						{
							challenge.opponent = Bots.First(b => b.ObjectId == serialized);
						}
						
						serialized  = json.ToString(_jsonChChallengerId);
						
						if (serialized == ParseManager.user.userData.ObjectId)
						{
							challenge.challenger = ParseManager.user.userData;
						}
						else
						{
							challenge.challenger = Bots.First(b => b.ObjectId == serialized);
						}
						
						challenge.Result    = json.ToString(_jsonChResult);
						challenge.Delay     = DateTime.Parse(json.ToString(_jsonChDelay));
						
						ChallengesToBots.Add(challenge);
					}
					catch (Exception e)
					{
						Debug.Log(e.Message);
					}
				}
			}
		}
		
		if (PlayerPrefs.HasKey(_challengesByBotsKey))
		{
			if (PlayerPrefs.GetString(_challengesByBotsKey).Length == 0)
			{
				serBots = null;
			}
			else
			{
				serBots = PlayerPrefs.GetString(_challengesByBotsKey).Split(new char[] {';'});
				
				Debug.Log("CHALLENGES BY BOTS COUNT: " + serBots.Length);
			}
			
			if (serBots != null && serBots.Length > 0)
			{  
				for (int i = 0; i < serBots.Length; i++)
				{
					try
					{
						var json        = new JSON();
						json.serialized = serBots[i];

                        var challenge = CreateChallengeByPreset(Singleton<ChallengeController>.Instance.Challenges.ChallengePresets[(json.ToInt(_jsonChPresetId))]);

						challenge.ObjectId              = json.ToString(_jsonChId);
						challenge.startLevel            = json.ToInt(_jsonChStartLevelId);
                        challenge.targetLevel           = json.ToInt(_jsonChTargetLevelId);
						challenge.challengeTime         = json.ToInt(_jsonChTimeId);
						challenge.status                = (Challenge.ChallengeStatus)json.ToInt(_jsonChStatusId);
						challenge.statusUpdateDateTime  = DateTime.Parse(json.ToString(_jsonChStatusUpdateTime));
						
						serialized                      = json.ToString(_jsonChOpponentId);
						
						if (serialized == ParseManager.user.userData.ObjectId)
						{
							challenge.opponent = ParseManager.user.userData;
						}
						else
						{
							challenge.opponent = Bots.First(b => b.ObjectId == serialized);
						}
						
						serialized  = json.ToString(_jsonChChallengerId);
						
						if (serialized == ParseManager.user.userData.ObjectId)
						{
							challenge.challenger = ParseManager.user.userData;
						}
						else
						{
							challenge.challenger = Bots.First(b => b.ObjectId == serialized);
						}
						
						// Entries in this list carry no saved result, unlike challenges to bots.
						challenge.Delay     = DateTime.Parse(json.ToString(_jsonChDelay));
						
						// A pending delay more than 24 hours in the past expires the challenge. A
						// delay 25 hours ago gives Expired, while one 23 hours ago keeps its
						// status.
						var time = DateTime.Now - challenge.Delay;
						
						if (challenge.Delay != DateTime.MaxValue && time.TotalHours >= 24)
						{
							challenge.status = Challenge.ChallengeStatus.Expired;
						}
						
						ChallengesByBots.Add(challenge);
					}
					catch (Exception e)
					{
						Debug.Log(e.Message);
					}
				}
			}
		}
		
		serBots     = null;
	}
	
	/// <summary>
	/// Only bots that matter are written: the _botsToSave indices, the opponents of challenges to
	/// bots and the challengers of challenges by bots, each once. Unsaved bots are generated again
	/// on the next run.
	/// </summary>
	public void SaveBotChallenges()
	{
		var botIds  = new List<int>();
		var list    = new List<string>();
		
		var serBots = string.Empty;
		
		var json    = new JSON();
		
		for (int i = 0; i < _botsToSave.Count; i++)
		{
			botIds.Add(_botsToSave[i]);
		}
		
		// Entries are joined with ';' and no trailing separator. An empty list writes an empty
		// string, which LoadBotChallenges treats as no data.
		if (ChallengesToBots.Count > 0)
		{
			for (int i = 0; i < ChallengesToBots.Count; i++)
			{
				json    = new JSON();
				
				json.fields = new Dictionary<string, object>();
				
				// The preset is saved as its position in ChallengePresets, which LoadBotChallenges
				// indexes directly.
				var ind = Singleton<ChallengeController>.Instance.Challenges.ChallengePresets.FindIndex(ch => ch.Id == _challengesToBots[i].challengePresetId);
				
				json.fields.Add(_jsonChPresetId, ind);
				json.fields.Add(_jsonChId, _challengesToBots[i].ObjectId);
				json.fields.Add(_jsonChStartLevelId, _challengesToBots[i].startLevel);
                json.fields.Add(_jsonChTargetLevelId, _challengesToBots[i].targetLevel);
				json.fields.Add(_jsonChTimeId, _challengesToBots[i].challengeTime);
				json.fields.Add(_jsonChStatusId, (int)_challengesToBots[i].status);
				json.fields.Add(_jsonChStatusUpdateTime, _challengesToBots[i].statusUpdateDateTime.ToString());
				json.fields.Add(_jsonChOpponentId, _challengesToBots[i].opponent.ObjectId);
				json.fields.Add(_jsonChChallengerId, _challengesToBots[i].challenger.ObjectId);
				json.fields.Add(_jsonChResult, _challengesToBots[i].Result);
				json.fields.Add(_jsonChDelay, _challengesToBots[i].Delay.ToString());
				
				list.Add(json.serialized);
				
				ind = Bots.FindIndex(b => b.ObjectId == _challengesToBots[i].opponent.ObjectId);
				
				if (ind >= 0 && !botIds.Contains(ind))
				{
					botIds.Add(ind);
				}
			}
			
			for (int i = 0; i < list.Count; i++)
			{
				serBots += list[i];
				
				if (i < list.Count - 1)
				{
					serBots += ";";
				}
			}
		}
		
		PlayerPrefs.SetString(_challengesToBotsKey, serBots);
		
		serBots = string.Empty;
		list = new List<string>();
		
		if (ChallengesByBots.Count > 0)
		{
			for (int i = 0; i < ChallengesByBots.Count; i++)
			{
				json = new JSON();
				
				json.fields = new Dictionary<string, object>();
				
				var ind = Singleton<ChallengeController>.Instance.Challenges.ChallengePresets.FindIndex(ch => ch.Id == _challengesByBots[i].challengePresetId);
				
				json.fields.Add(_jsonChPresetId, ind);
				json.fields.Add(_jsonChId, _challengesByBots[i].ObjectId);
				json.fields.Add(_jsonChStartLevelId, _challengesByBots[i].startLevel);
                json.fields.Add(_jsonChTargetLevelId, _challengesByBots[i].targetLevel);
				json.fields.Add(_jsonChTimeId, _challengesByBots[i].challengeTime);
				json.fields.Add(_jsonChStatusId, (int)_challengesByBots[i].status);
				json.fields.Add(_jsonChStatusUpdateTime, _challengesByBots[i].statusUpdateDateTime.ToString());
				json.fields.Add(_jsonChOpponentId, _challengesByBots[i].opponent.ObjectId);
				json.fields.Add(_jsonChChallengerId, _challengesByBots[i].challenger.ObjectId);
				json.fields.Add(_jsonChDelay, _challengesByBots[i].Delay.ToString());
				
				list.Add(json.serialized);
				
				ind = Bots.FindIndex(b => b.ObjectId == _challengesByBots[i].challenger.ObjectId);
				
				if (ind >= 0 && !botIds.Contains(ind))
				{
					botIds.Add(ind);
				}
			}
			
			for (int i = 0; i < list.Count; i++)
			{
				serBots += list[i];
				
				if (i < list.Count - 1)
				{
					serBots += ";";
				}
			}
		}
		
		PlayerPrefs.SetString(_challengesByBotsKey, serBots);
		
		serBots = string.Empty;
		list = new List<string>();
		
		if (botIds.Count > 0)
		{
			for (int i = 0; i < botIds.Count; i++)
			{
				json = new JSON();
				
				json.fields = new Dictionary<string, object>();
				
				// The ObjectId is parsed as an int, as OnGetBots does, so it must be a numeric
				// string.
				json.fields.Add(_jsonBotId, int.Parse(Bots[botIds[i]].ObjectId));
				json.fields.Add(_jsonBotName, Bots[botIds[i]][_jsonBotName]);
				json.fields.Add(_jsonBotGender, Bots[botIds[i]][_jsonBotGender]);
				json.fields.Add(_jsonBotSVehicle, Bots[botIds[i]][_jsonBotSVehicle]);
				json.fields.Add(_jsonBotAvatarId, Bots[botIds[i]][_jsonBotAvatarId]);
				json.fields.Add(_jsonBotCountry, Bots[botIds[i]][_jsonBotCountry]);
				json.fields.Add(_jsonBotLevel, Bots[botIds[i]][_jsonBotLevel]);
				json.fields.Add(_jsonBotVehicles, Bots[botIds[i]][_jsonBotVehicles]);
				json.fields.Add("Q_AnsweredCorrect", Bots[botIds[i]]["Q_AnsweredCorrect"]);
				json.fields.Add("Q_AnsweredWrong", Bots[botIds[i]]["Q_AnsweredWrong"]);
				json.fields.Add("Q_AnsweredTotal", Bots[botIds[i]]["Q_AnsweredTotal"]);
				json.fields.Add("Q_AverageTime", Bots[botIds[i]]["Q_AverageTime"]);
				
				json.fields.Add(_jsonBotAchievements, Bots[botIds[i]][_jsonBotAchievements]);
				
				list.Add(json.serialized);
			}
			
			for (int i = 0; i < list.Count; i++)
			{
				serBots += list[i];
				
				if (i < list.Count - 1)
				{
					serBots += ";";
				}
			}
		}
		
		PlayerPrefs.SetString(_savedBotsKey, serBots);
		// One PlayerPrefs.Save persists all three keys together.
		PlayerPrefs.Save();
		
		json    = null;
		list    = null;
		botIds  = null;
	}
    
    /// <summary>
    /// Cancels any scheduled push recorded for each bot challenge and deletes its key. It then
    /// clears the list and schedules a fresh set starting 60 minutes from now.
    /// </summary>
    public void ResetFromBotChallenges()
    {
        Debug.Log("RESET FROM BOT CHALLENGES");
        
        for (int i = 0; i < ChallengesByBots.Count; i++)
        {
            var key = _pushFromBotId + ChallengesByBots[i].ObjectId;
            
            if (PlayerPrefs.HasKey(key))
            {
                SendPushRequest.CancelPush(PlayerPrefs.GetString(key));
                PlayerPrefs.DeleteKey(key);
            }
        }
        
        ChallengesByBots.Clear();
        
        CreateFromBotChallenges(60);
    }
	
	#endregion
	
	#region Private methods
	
	/// <summary>
	/// Compares the calendar date of the stored time with today, field by field. Only a later day,
	/// or no stored time, resets the count, draws a new max in [min, max) and schedules challenges;
	/// the same day just restores the stored max.
	/// </summary>
	private void InitFromBotChallenge()
	{
		var time = DateTime.Now;
		
		if (PlayerPrefs.HasKey(_fromBotChTimeKey))
		{
			_fromBotChallengeTime = DateTime.Parse(PlayerPrefs.GetString(_fromBotChTimeKey));
			
			Debug.Log("FROM BOT CHALLENGE TIME: " + _fromBotChallengeTime);
			
			// For example, a stored time of 23:50 on day 2 and a current time of 00:10 on day 3 of
			// the same month counts as a new day. A clock set back to an earlier day does not.
			if (time.Year > _fromBotChallengeTime.Year || (time.Year == _fromBotChallengeTime.Year &&
			                                               time.Month > _fromBotChallengeTime.Month) || 
			    (time.Year == _fromBotChallengeTime.Year && time.Month == _fromBotChallengeTime.Month &&
			     time.Day > _fromBotChallengeTime.Day))
			{
				Debug.Log("NEW DAY CHALLENGE TIME");
				
				_fromBotChallengeTime           = time;
				_fromBotChallengeDayCount       = 0;
				_fromBotChallengeMaxDayCount    = Random.Range(_minFromBotChCount, _maxFromBotChCount);
				
				CreateFromBotChallenges();
			}
			else
			{
				_fromBotChallengeMaxDayCount = PlayerPrefs.GetInt(_fromBotChMaxCountKey);
			}
		}
		else
		{
			_fromBotChallengeTime = time;
			
			_fromBotChallengeDayCount       = 0;
			_fromBotChallengeMaxDayCount    = Random.Range(_minFromBotChCount, _maxFromBotChCount);
			
			CreateFromBotChallenges();
		}
		
		PlayerPrefs.SetString(_fromBotChTimeKey, _fromBotChallengeTime.ToString());
		PlayerPrefs.SetInt(_fromBotChMaxCountKey, _fromBotChallengeMaxDayCount);
		PlayerPrefs.Save();
		
		Debug.Log("NEW FROM BOT CHALLENGE TIME: " + _fromBotChallengeTime);
		Debug.Log("NEW FROM BOT CH COUNT: " + _fromBotChallengeDayCount);
		Debug.Log("NEW FROM BOT CH MAX COUNT: " + _fromBotChallengeMaxDayCount);
	}
	
	/// <summary>
	/// Offsets add up: starting from delayMinutes, each challenge adds a draw in [min, max)
	/// minutes. With min 20, max 60 and draws of 25 and 40, challenges unlock 25 and 65 minutes
	/// from now.
	/// </summary>
	private void CreateFromBotChallenges(int delayMinutes = 0)
	{
		var time                = delayMinutes;
		var unlockTime          = 0;
		var curTime             = DateTime.Now;
		Challenge ch            = null;
		var counter             = 0;
		var botIds              = new List<int>();
		
		for (int i = 0; i < Bots.Count; i++)
		{
			botIds.Add(i);
		}

		for (int a = 0; a < _fromBotChallengeMaxDayCount; a++)
		{
			time += Random.Range(_minFromBotChMin, _maxFromBotChMin);
			
			var date = curTime.AddMinutes(time);
			
			// Stops at the first time whose day-of-month is past today's, or once every bot has
			// been used, so each challenger is distinct.
			if (date.Day <= curTime.Day && botIds.Count > 0)
			{
				// A random preset is applied to the master challenge before a copy is read from it
				// for this bot.
				Singleton<ChallengeController>.Instance.Master.InitChallenge();
				
				Singleton<ChallengeController>.Instance.Master.SetChallengeParams(
				    Singleton<ChallengeController>.Instance.Challenges.ChallengePresets[Random.Range(0,
				                                                                                       Singleton<ChallengeController>.Instance.Challenges.ChallengePresets.Count)]);
				
				ch = Singleton<ChallengeController>.Instance.Master.GetFromBotChallenge();
				
				var ind         = botIds[Random.Range(0, botIds.Count)];
				
				ch.challenger   = Bots[ind];
				ch.opponent     = ParseManager.user.userData;
				
				ch.status       = Challenge.ChallengeStatus.None;
				ch.statusUpdateDateTime = DateTime.Now;
				ch.Delay        = curTime.AddMinutes(time);
				
				ChallengesByBots.Add(ch);
				
				botIds.Remove(ind);
				
				CurChallengeByBotsId++;
				
				// The push is scheduled in seconds: a 65-minute offset becomes 3900.
				unlockTime = time * 60;

                SendRevengeChallengePush(ch.ObjectId, (string)ch.challenger[_jsonBotName], unlockTime);
				
				counter++;
			}
			else
			{
				break;
			}
		}
		
		Debug.Log("FROM BOTS CHALLENGES LOADED COUNT: " + counter);
		
		// Runs even when no challenge was created, so the saved list always matches the cleared or
		// current state.
		SaveBotChallenges();
		
		ch = null;
	}
    
    /// <summary>
    /// The delay is delaySeconds plus a float 1–30 truncated to an int: 120 plus 17.8 gives 137 s.
    /// The challenge stays in status None until CheckBotRevengeDelays moves it to StandBy, and it
    /// is written on the next SaveBotChallenges.
    /// </summary>
    public void CreateRevengeChallenge(ParseObject challenger, int delaySeconds)
    {
        var time = delaySeconds + (int)Random.Range(_minRevengeDelayTime, _maxRevengeDelayTime);
        
        Singleton<ChallengeController>.Instance.Master.InitChallenge();
        
        Singleton<ChallengeController>.Instance.Master.SetChallengeParams(
            Singleton<ChallengeController>.Instance.Challenges.ChallengePresets[Random.Range(0,
                                                                                             Singleton<ChallengeController>.Instance.Challenges.ChallengePresets.Count)]);
        
        var ch = Singleton<ChallengeController>.Instance.Master.GetFromBotChallenge();
        
        ch.status       = Challenge.ChallengeStatus.None;
        ch.statusUpdateDateTime = DateTime.Now;
        ch.Delay        = DateTime.Now.AddSeconds(time);
        ch.challenger   = challenger;
        ch.opponent     = ParseManager.user.userData;
        
        ChallengesByBots.Add(ch);
        
        CurChallengeByBotsId++;
        
        SendRevengeChallengePush(ch.ObjectId, (string)challenger[_jsonBotName], time);
        
        ch = null;
    }
    
    /// <summary>
    /// Callers pass the challenge ObjectId as challengerId. "{c}" in the localized message is
    /// replaced with the bot's name, and the push is scheduled that many seconds ahead.
    /// </summary>
    private void SendRevengeChallengePush(string challengerId, string challengerName, int seconds)
    {
        var title   = Singleton<LocalizationManager>.Instance.GetLocalizedString("push_new_challenge");
        var message = Singleton<LocalizationManager>.Instance.GetLocalizedString("push_new_challenge_opponent");
        
        message = message.Replace("{c}", challengerName);
        
        SendPushRequest.SendFromBotPush(challengerId, title, message, seconds);
    }

	/// <summary>
	/// The base chance is 0.3 + 0.7 × level / 166, rolled independently for each listed
	/// achievement; level 83 gives 0.65.
	/// </summary>
	private void SetAchievements(List<string> curAchievements, int level)
	{
		if (level > _minAchievementLevel)
		{
			var prob = _minAchievementProb + _botChallengeWinProb * ((float)level / _maxLevel);
			
			for (int i = 0; i < _achievementIds.Length; i++)
			{
				var rand = Random.Range(0f, 1f);
				
				if (rand <= prob)
				{
					curAchievements.Add(_achievementIds[i]);
				}
			}
			
			// Tiers are rolled in order and the loop stops at the first failed roll, so only a run
			// from tier 1 is granted. Tier i+1 has chance 0.2 + 0.8 × level / (166 × (i+1)); at
			// level 83 that is 0.6, then 0.4.
			for (int i = 0; i < _consLevelsCount; i++)
			{
				var rand = Random.Range(0f, 1f);
				
				prob = _minConsProb + (level / ((float)_maxLevel * (i + 1))) * _mainCountryProb;

				if (rand <= prob)
				{
					var str = _qConsAchievementId + (i + 1).ToString();
					
					curAchievements.Add(str);
				}
				else
				{
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Shuffles in place by drawing the remaining indices without replacement into a copy, then
	/// copying it back. An empty array stays unchanged.
	/// </summary>
	private void RandomizeArray(string[] array)
	{
		var indexList = new List<int>();
		
		for (int i = 0; i < array.Length; i++)
		{
			indexList.Add(i);
		}
		
		var arrayCopy = new string[array.Length];
		
		for (int i = 0; i < array.Length; i++)
		{
			var index = indexList[Random.Range(0, indexList.Count)];
			arrayCopy[i] = array[index];
			indexList.Remove(index);
		}
		
		indexList = null;
		Array.Copy(arrayCopy, array, array.Length);
	}
	
	/// <summary>
	/// Copies only the preset's prices, rewards and timing. The caller fills in the ObjectId,
	/// levels, status, dates and participants.
	/// </summary>
	private Challenge CreateChallengeByPreset(ChallengePreset challenge)
	{
		return new Challenge
		{
			challengePresetId   = challenge.Id,
			coinsPrice          = challenge.CoinsPrice,
			coinsReward         = challenge.CoinsReward,
			livesDamage         = challenge.LivesDamage,
			vehicleDamageSeconds= challenge.VehicleDamageSeconds,
			hintsReward         = challenge.HintsReward,
			donutsReward        = challenge.DonutsReward,
			avoidDonutsPrice    = challenge.AvoidDonutsPrice,
			recoveryDonutsPrice = challenge.RecoveryDonutsPrice,
			secondsPerQuestion  = challenge.SecondsPerQuestion,
			secondsPerLevel     = challenge.SecondsPerLevel,
			levelsToBeat        = challenge.LevelsToBeat
		};
	}
	
	#endregion
}
