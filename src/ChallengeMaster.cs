/*
 * Builds one challenge at a time in _newChallenge and sends copies of it to players and bots.
 * InitChallenge must run first, as the setters dereference _newChallenge. SetChallengeParams fills
 * it from a preset, and CreateChallenges resolves the opponents, then for each one sets it, starts
 * the matching save and replaces _newChallenge with a duplicate. Challenges to players are saved
 * with Parse and followed by a push, while challenges to bots go into BotsManager's list with a
 * precomputed delay and result. GetFromBotChallenge instead fills the current challenge for one
 * sent by a bot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class ChallengeMaster : MonoBehaviour
{
    private Challenge _newChallenge;
    public Challenge NewChallenge
    {
        get { return _newChallenge; }
    }

    /// <summary>
    /// Levels and time start at zero and are set later by SaveBotChallenge or GetFromBotChallenge;
    /// the challenger is the logged-in user's data.
    /// </summary>
    public void InitChallenge()
    {
        if (_newChallenge != null)
        {
            Debug.LogWarning(name + ": Overriding object which was not saved before");
        }

        CancelChallenge();

        _newChallenge = new Challenge();

		_newChallenge.challenger = ParseManager.user.userData;
        _newChallenge.status = Challenge.ChallengeStatus.None;
        _newChallenge.opponentNotified = false;
        _newChallenge.challengerNotified = false;

	    _newChallenge.targetLevel = 0;
	    _newChallenge.startLevel = 0;

	    _newChallenge.challengeTime = 0;
    }

    /// <summary>
    /// Only drops the reference; nothing already saved is touched.
    /// </summary>
    public void CancelChallenge()
    {
        if (_newChallenge == null) return;
        
        _newChallenge = null;
    }

    /// <summary>
    /// Sends the new challenge to the players found by objectId and to the bots; onComplete receives
    /// those challenged (friends, then bots) and the friends left out as their vehicle is in recovery.
    /// </summary>
    public void CreateChallenges(List<string> opponents, List<string> botOpponents, Action<List<ParseObject>, List<ParseObject>> onComplete)
    {
        StartCoroutine(CreateChallengesCoroutine(opponents, botOpponents, onComplete));
    }

    IEnumerator CreateChallengesCoroutine(List<string> opponents, List<string> botOpponents, Action<List<ParseObject>, List<ParseObject>> onComplete)
    {
		List<ParseObject> parseOpponents = new List<ParseObject>();
        List<ParseObject> parseBotOpponents = new List<ParseObject>();
        if (opponents != null && opponents.Count>0)
        {
            var query = ParseObject.GetQuery(ParseManager.USERS_CLASS_NAME).WhereContainedIn("objectId", opponents).CountAsync();
            while (!query.IsCompleted) yield return null;

            // A failed request (offline) finds no players: the bots are still challenged.
            int playersCount = query.IsFaulted || query.IsCanceled ? 0 : query.Result;

            // Players are counted first, then fetched in pages of at most 1000: 2500 players give
            // Skip 0/Limit 1000, Skip 1000/Limit 1000, Skip 2000/Limit 500. A failed page ends the
            // paging and keeps the players already fetched.
            for (int i = 0; i < playersCount; i += 1000)
            {
                int curPlayersCount = playersCount - i > 1000 ? 1000 : playersCount - i;
                var newOpponentsTask = ParseObject.GetQuery(ParseManager.USERS_CLASS_NAME).WhereContainedIn("objectId", opponents).Skip(i).Limit(curPlayersCount).FindAsync();
                while (!newOpponentsTask.IsCompleted) yield return null;
                if (newOpponentsTask.IsFaulted || newOpponentsTask.IsCanceled) break;

                var newOpponents = newOpponentsTask.Result;

                foreach (var newOpponent in newOpponents)
                {
                    parseOpponents.Add(newOpponent);
                }
            }
        }

        if (botOpponents != null && botOpponents.Count > 0)
        {
			foreach (var curId in botOpponents)
			{
				// Each bot is loaded in turn by running LoadBot's iterator as a nested coroutine,
				// then taken from its Current.
				var loadBot = Singleton<BotsManager>.Instance.LoadBot(curId);
				yield return loadBot;
				parseBotOpponents.Add(loadBot.Current as Parse.ParseObject);
			}
        }
        // Each opponent gets the new challenge, stored (friend) or kept on the device (bot), and the
        // next one a copy of it. A friend whose selected vehicle is broken gets none.
        List<ParseObject> usersInRecovery = parseOpponents.FindAll(o => ParseManager.user.IsBrokenVehicle(o));
        parseOpponents.RemoveAll(usersInRecovery.Contains);
        parseOpponents.AddRange(parseBotOpponents);
        foreach (var opponent in parseOpponents)
        {
            SetOpponentParam(opponent, !parseBotOpponents.Contains(opponent));
            // Unity runs a started coroutine up to its first yield at once: SaveChallenge takes
            // its own reference to _newChallenge before yielding and SaveBotChallenge never
            // yields, so the duplicate made next does not change what is being saved.
            StartCoroutine(_newChallenge.friends ? SaveChallenge() : SaveBotChallenge());
            CopyCurrentChallenge();
        }
        onComplete(parseOpponents, usersInRecovery);
    }

    public IEnumerator SaveChallenge()
    {
        if (_newChallenge == null)
        {
            Debug.LogWarning(name + ": Trying to save null object to parse");
            yield break;
        }

        // Status and server time are set before the async save; the push goes out only after a
        // successful save, tagged with the ObjectId that save assigned.
        _newChallenge.status = Challenge.ChallengeStatus.StandBy;
        _newChallenge.statusUpdateDateTime = ParseUserData.Now();

		var challenege = _newChallenge;
		var t = challenege.SaveAsync();

		while (!t.IsCompleted)
		    yield return null;

		if (t.IsFaulted || t.IsCanceled)
		{
            Debug.LogError("Error saving new challenge");
            yield break;
		}

		OnSaveComplete(t);

        string pushTitle = "push_new_challenge";
        string pushMessage = "push_new_challenge_opponent";
        Singleton<ChallengeController>.Instance.SendPushToChallengeOpponent(challenege, pushTitle, pushMessage, 10, "NewChallenge_" + challenege.ObjectId);
    }

    public IEnumerator SaveBotChallenge()
    {
        if (_newChallenge == null)
		{
			Debug.LogWarning(name + ": Trying to save null object to parse");
			yield break;
		}

        // Bot challenges take a local counter as ObjectId, raised after the challenge is listed:
        // with the counter at 7 this one is "7" and the next is 8. Levels start at the bot's
        // gameplayLevel, e.g. 12 with levelsToBeat 3 gives target 15, and the time is calculated
        // once they are set.
        _newChallenge.ObjectId = Singleton<BotsManager>.Instance.CurChallengeToBotsId.ToString();
        _newChallenge.startLevel = (int)_newChallenge.opponent["gameplayLevel"];
	    _newChallenge.targetLevel = (int)_newChallenge.opponent["gameplayLevel"] + _newChallenge.levelsToBeat;
	    _newChallenge.challengeTime = ChallengeManager.CalcChallengeTime(_newChallenge);
	    Debug.Log("CALCULATED CHALLENGE TIME: " + _newChallenge.challengeTime);
        _newChallenge.status = Challenge.ChallengeStatus.StandBy;
        _newChallenge.statusUpdateDateTime = DateTime.Now;

        // The bot's answer is simulated: it comes dt seconds from now, stored as Delay, and its
        // outcome is drawn here; the push is scheduled dt plus challengeTime seconds ahead.
        float dt = Singleton<BotsManager>.Instance.GetDelayTime();
        _newChallenge.Delay = _newChallenge.statusUpdateDateTime.AddSeconds(dt);

        bool result = Singleton<BotsManager>.Instance.GetBotChallengeResult();
		_newChallenge.Result = result ? BotsManager.ResultWin : BotsManager.ResultLose;

        Singleton<BotsManager>.Instance.ChallengesToBots.Add(_newChallenge);
        Singleton<BotsManager>.Instance.CurChallengeToBotsId++;

		// Only when the pushSettings preference is 1; {o} in the message becomes the bot's
		// playerName.
		if (PlayerPrefs.GetInt("pushSettings") == 1)
		{
			string title;
			string message;
			// A win is the bot's failure (the marker makes it so): the missile hit.
			if (!result)
			{
				title = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(BotsManager.PushFailTitle);
				message = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(BotsManager.PushFailMessage);
			}
			else
			{
				title = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(BotsManager.PushSuccessTitle);
				message = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(BotsManager.PushSuccessMessage);
			}
			message = message.Replace("{o}", (string)_newChallenge.opponent["playerName"]);
           
			SendPushRequest.SendBotPush(title, message, (int)dt + _newChallenge.challengeTime);
		}

	    // A revenge challenge is only queued while the player's selected vehicle is not broken.
	    // It is built in this master, after which the challenge being sent is the current one again.
	    if (!ParseManager.user.IsBrokenVehicle((string)ParseManager.user.userData["selectedVehicle"]))
	    {
	        var challenge = _newChallenge;
	        Singleton<BotsManager>.Instance.CreateRevengeChallenge(_newChallenge.opponent, (int)dt+ _newChallenge.challengeTime);
	        _newChallenge = challenge;
	    }

        // Saves BotsManager's challenge list once this challenge has been added to it.
        Singleton<BotsManager>.Instance.SaveBotChallenges();
    }

    /// <summary>
    /// Expects _newChallenge set up by InitChallenge and the setters. Unlike SaveBotChallenge, it
    /// uses CurChallengeByBotsId without raising it, takes the player's own gameplayLevel as the
    /// start, and computes the time before the levels are set.
    /// </summary>
    public Challenge GetFromBotChallenge()
    {
        _newChallenge.ObjectId = Singleton<BotsManager>.Instance.CurChallengeByBotsId.ToString();
        _newChallenge.challengeTime = ChallengeManager.CalcChallengeTime(_newChallenge);
	    Debug.Log("CALCULATED CHALLENGE TIME: " + _newChallenge.challengeTime);
        _newChallenge.startLevel = ParseManager.user.GetData<int>("gameplayLevel");
        _newChallenge.targetLevel = _newChallenge.startLevel+_newChallenge.levelsToBeat;
        _newChallenge.status = Challenge.ChallengeStatus.StandBy;
        _newChallenge.statusUpdateDateTime = DateTime.Now;
        return _newChallenge;
    }

    private void OnSaveComplete(System.Threading.Tasks.Task arg)
    {
        
    }

    public void SetChallengeParams(ChallengePreset challenge)
    {
        _newChallenge.challengePresetId = challenge.Id;

        _newChallenge.coinsPrice = challenge.CoinsPrice;
        _newChallenge.coinsReward = challenge.CoinsReward;
        _newChallenge.livesDamage = challenge.LivesDamage;
        _newChallenge.vehicleDamageSeconds = challenge.VehicleDamageSeconds;
        _newChallenge.hintsReward = challenge.HintsReward;
        _newChallenge.donutsReward = challenge.DonutsReward;
        _newChallenge.avoidDonutsPrice = challenge.AvoidDonutsPrice;
        _newChallenge.recoveryDonutsPrice = challenge.RecoveryDonutsPrice;
        _newChallenge.secondsPerQuestion = challenge.SecondsPerQuestion;
        _newChallenge.secondsPerLevel = challenge.SecondsPerLevel;
        _newChallenge.levelsToBeat = challenge.LevelsToBeat;
    }

    public void SetOpponentParam(ParseObject targetPlayer, bool friendsChallnge)
    {
        _newChallenge.friends = friendsChallnge;
        _newChallenge.opponent = targetPlayer;
    }

    /// <summary>
    /// Gives later changes a separate object, so a challenge already handed to a save keeps its
    /// opponent and fields.
    /// </summary>
    public void CopyCurrentChallenge()
    {
        _newChallenge = _newChallenge.Duplicate();
    }

}
