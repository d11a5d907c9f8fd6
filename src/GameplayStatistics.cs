/*
 * Records player statistics in response to game events, writing each value both to PlayerPrefs and
 * to the Parse user data and then telling StatsUpdate listeners which key changed. Start adds this
 * object to EventManager's visitors, and each Visit overload updates counters through the Set, Get
 * and Update helpers, usually ending with SaveData. Reads of the local player come from Parse once
 * its data is loaded and from PlayerPrefs before that, while reads of any other ParseObject go to
 * Parse. Several visits also drive Ranks by rebuilding boards, updating the weekly data and
 * preparing the weekly ranking popup.
 */
using System;
using UnityEngine;
using SMEvents;
using WyrmTale;
using Parse;
using System.Linq;

public class GameplayStatistics : Singleton<GameplayStatistics>, IEventVisitor
{

    #region Stat Keys

    /// <summary>
    /// Each key is the PlayerPrefs key and, unless an overload is given a separate parseId, the
    /// Parse data key as well.
    /// </summary>
    public const string SA_FacebookSignInId = "SA_FacebookSignIn";
    public const string SA_FriendsInvitedCountId = "SA_FriendsInvitedCount";
    public const string SA_GameRatedId = "SA_GameRated";
    public const string SA_FeedbackSentId = "SA_FeedbackSent";
    public const string SA_FriendHelpAskedId = "SA_FriendsHelpAsked";
    public const string SA_AnswerSharedId = "SA_AnswerShared";

    public const string GP_LevelsPassedId = "GP_LevelsPassed";
    public const string GP_LevelsPassedOnRollId = "GP_LevelsPassedOnRoll";
    public const string GP_LevelsFailedId = "GP_LevelsFailed";
    public const string GP_MaxCoinReward = "GP_MaxCoinReward";
    public const string GP_LongSession = "GP_LongSession";
    public const string GP_OvertakesCount = "GP_OvertakesCount";

    public const string Q_AnsweredTotal = "Q_AnsweredTotal";
    public const string Q_AnsweredCorrectImage = "Q_AnsweredCorrectImage";
    public const string Q_AnsweredCorrectText = "Q_AnsweredCorrectText";
    public const string Q_AnsweredCorrect = "Q_AnsweredCorrect";
    public const string Q_AnsweredWrong = "Q_AnsweredWrong";
    public const string Q_AnsweredCorrectOnRoll = "Q_AnsweredCorrectOnRoll";
    public const string Q_AnsweredQuick = "Q_AnsweredQuick";
    public const string Q_AnsweredItchyScratcy = "Q_AnsweredItchyScratchy";

    public const string Q_AverageTime = "Q_AverageTime";
    public const string Q_WeeklyRanksData = "Q_WeeklyRanksData";
    public const string Q_AllTimeRankPosition = "Q_AllTimeRankPosition";

    #endregion

    /// <summary>
    /// Starts as an empty lambda, so it can be invoked without a null check. Listeners receive the
    /// PlayerPrefs id, never the parseId.
    /// </summary>
    public Action<string> StatsUpdate = (s) => { };

    void Start()
    {
        // Joining the visitor list is what routes fired events to the Visit overloads below.
        EventManager.Instance.Visitors.Add(this);
    }

    #region Set Generic Things

    /// <summary>
    /// The Set helpers only write values. Persisting is a separate call, so a Visit can make
    /// several updates and then save once.
    /// </summary>
    public void SaveData()
    {
        ParseManager.user.SaveUserData();
    }

    public void SetIntValue(string id, int value)
    {
        SetIntValue(id, value, id);
    }

    /// <summary>
    /// The two keys can differ. For example, SA_FacebookSignInId is kept in PlayerPrefs under its
    /// own name but in Parse under "isFacebookLoggedIn".
    /// </summary>
    public void SetIntValue(string id, int value, string parseId)
    {
        PlayerPrefs.SetInt(id, value);
        ParseManager.user.SetData<int>(parseId, value);
        StatsUpdate(id);
    }

    public void SetFloatValue(string id, float value)
    {
        SetFloatValue(id, value, id);
    }

    public void SetFloatValue(string id, float value, string parseId)
    {
        PlayerPrefs.SetFloat(id, value);
        ParseManager.user.SetData<float>(parseId, value);
        StatsUpdate(id);
    }

    public void SetBoolValue(string id, bool value)
    {
        SetBoolValue(id, value, id);
    }

    public void SetBoolValue(string id, bool value, string parseId)
    {
        // PlayerPrefs has no bool type, so the flag is stored as 1 or 0.
        PlayerPrefs.SetInt(id, Convert.ToInt32(value));
        ParseManager.user.SetData<bool>(parseId, value);
        StatsUpdate(id);
    }

    public void SetStringValue(string id, string value)
    {
        SetStringValue(id, value, id);
    }

    public void SetStringValue(string id, string value, string parseId)
    {
        PlayerPrefs.SetString(id, value);
        ParseManager.user.SetData<string>(parseId, value);
        StatsUpdate(id);
    }

    public int GetIntValue(string id)
    {
        return GetIntValue(id, id);
    }

    public int GetIntValue(string id, string parseId)
    {
        return GetIntValue(id, parseId, ParseManager.user.userData);
    }

    public int GetIntValue(string parseId, ParseObject data)
    {
        return GetIntValue(parseId, parseId, data);
    }

    /// <summary>
    /// Chooses the source. Parse is used when the user data has loaded or when data is some other
    /// object, such as a friend's record, because PlayerPrefs only holds the local player's values.
    /// Before loading finishes, a read of the local player falls back to PlayerPrefs.
    /// </summary>
    public int GetIntValue(string id, string parseId, ParseObject data)
    {
        if (ParseManager.user.isDataLoaded || data != ParseManager.user.userData)
        {
            return ParseManager.user.GetData<int>(data, parseId);
        }
        else
        {
            return PlayerPrefs.GetInt(id);
        }
    }

    public float GetFloatValue(string id)
    {
        return GetFloatValue(id, id);
    }

    public float GetFloatValue(string id, string parseId)
    {
        return GetFloatValue(id, parseId, ParseManager.user.userData);
    }

    public float GetFloatValue(string parseId, ParseObject data)
    {
        return GetFloatValue(parseId, parseId, data);
    }

    public float GetFloatValue(string id, string parseId, ParseObject data)
    {
        if (ParseManager.user.isDataLoaded || data != ParseManager.user.userData)
        {
            return ParseManager.user.GetData<float>(data, parseId);
        }
        else
        {
            return PlayerPrefs.GetFloat(id);
        }
    }

    public bool GetBoolValue(string id)
    {
        return GetBoolValue(id, id);
    }

    public bool GetBoolValue(string id, string parseId)
    {
        return GetBoolValue(id, parseId, ParseManager.user.userData);
    }

    public bool GetBoolValue(string parseId, ParseObject data)
    {
        return GetBoolValue(parseId, parseId, data);
    }

    public bool GetBoolValue(string id, string parseId, ParseObject data)
    {
        if (ParseManager.user.isDataLoaded || data != ParseManager.user.userData)
        {
            return ParseManager.user.GetData<bool>(data, parseId);
        }
        else
        {
            // Any nonzero int reads as true, and a missing key gives 0, which reads as false.
            return Convert.ToBoolean(PlayerPrefs.GetInt(id));
        }
    }

    public string GetStringValue(string id)
    {
        return GetStringValue(id, id);
    }

    public string GetStringValue(string id, string parseId)
    {
        return GetStringValue(id, parseId, ParseManager.user.userData);
    }

    public string GetStringValue(string parseId, ParseObject data)
    {
        return GetStringValue(parseId, parseId, data);
    }

    public string GetStringValue(string id, string parseId, ParseObject data)
    {
        if (ParseManager.user.isDataLoaded || data != ParseManager.user.userData)
        {
            return ParseManager.user.GetData<string>(data, parseId);
        }
        else
        {
            return PlayerPrefs.GetString(id);
        }
    }

    public void UpdateIntValue(string id, int delta)
    {
        UpdateIntValue(id, delta, id);
    }

    /// <summary>
    /// This is a read-modify-write. Before user data loads, the delta is added to the PlayerPrefs
    /// value and the sum overwrites the Parse value too.
    /// </summary>
    public void UpdateIntValue(string id, int delta, string parseId)
    {
        int value = GetIntValue(id, parseId);
        value += delta;
        SetIntValue(id, value, parseId);
    }

    public void UpdateFloatValue(string id, float delta)
    {
        UpdateFloatValue(id, delta, id);
    }

    public void UpdateFloatValue(string id, float delta, string parseId)
    {
        // Same read-modify-write as the int version, with the same source choice for the read.
        float value = GetFloatValue(id, parseId);
        value += delta;
        SetFloatValue(id, value, parseId);
    }

    #endregion

    #region Visit Events

    /// <summary>
    /// Overload for the base event type; it only logs.
    /// </summary>
    public void Visit(IEvent e)
    {
        Debug.Log("Visit Base Event");
    }

    public void Visit(FacebookSignIn e)
    {
        SetBoolValue(SA_FacebookSignInId, true, "isFacebookLoggedIn");
        SaveData();
    }

    public void Visit(FriendInvited e)
    {
        UpdateIntValue(SA_FriendsInvitedCountId, 1);
        SaveData();
    }

    public void Visit(LevelPassed e)
    {
        UpdateIntValue(GP_LevelsPassedId, 1);
        // The on-roll streak grows with each pass and is reset to 0 by LevelFailed.
        UpdateIntValue(GP_LevelsPassedOnRollId, 1);
        int currentMax = GetIntValue(GP_MaxCoinReward);
        // The maximum only rises. With a stored 40, a reward of 55 stores 55, while a reward of 30
        // leaves 40.
        if (e.CoinReward > currentMax)
        {
            SetIntValue(GP_MaxCoinReward, e.CoinReward);
        }
        // Ranks are rebuilt so the boards reflect the updated statistics.
        Ranks.Instance.BuildRanks();
        SaveData();
    }

    public void Visit(LevelFailed e)
    {
        UpdateIntValue(GP_LevelsFailedId, 1);
        SetIntValue(GP_LevelsPassedOnRollId, 0);
        Ranks.Instance.BuildRanks();
        SaveData();
    }

    /// <summary>
    /// Only rebuilds ranks; no stat changes and no save.
    /// </summary>
    public void Visit(SMEvents.NextLevel e)
    {
        Ranks.Instance.BuildRanks();
    }

    public void Visit(GameRated e)
    {
        SetBoolValue(SA_GameRatedId, true, "isGameRated");
        SaveData();
    }

    public void Visit(FeedbackSent e)
    {
        SetBoolValue(SA_FeedbackSentId, true);
        SaveData();
    }

    public void Visit(FriendHelpAsked e)
    {
        SetBoolValue(SA_FriendHelpAskedId, true);
        SaveData();
    }

    public void Visit(WeeklyRankBuilt e)
    {
        Ranks.WeeklyData data = Ranks.Instance.GetWeeklyData();
        // No stored weekly JSON means no week to record against, so the event is dropped.
        if (data == null)
        {
            return;
        }
        // RankPosition is zero-based. Only places 0 to 2 are tallied, but every position is kept
        // in LastWeeklyPlace.
        if (e.RankPosition == 0)
        {
            data.WeeklyPlace1++;
        }
        else if (e.RankPosition == 1)
        {
            data.WeeklyPlace2++;
        }
        else if (e.RankPosition == 2)
        {
            data.WeeklyPlace3++;
        }
        data.LastWeeklyPlace = e.RankPosition;
        Ranks.Instance.SetWeeklyData(data);
        // For the top three, the popup reward is 300, 150 or 50 and the popup position is
        // one-based. For example, RankPosition 1 gives Reward 150 and Position 2. ReleaseRank then
        // shows the popup, retrying until popups can be displayed.
        if (e.RankPosition >= 0 && e.RankPosition <= 2)
        {
            WeeklyRankingPopup.Reward = 0;
            if (e.RankPosition == 0)
            {
                WeeklyRankingPopup.Reward = 300;
            }
            if (e.RankPosition == 1)
            {
                WeeklyRankingPopup.Reward = 150;
            }
            if (e.RankPosition == 2)
            {
                WeeklyRankingPopup.Reward = 50;
            }
            WeeklyRankingPopup.Position = e.RankPosition + 1;
            Ranks.Instance.ReleaseRank();
        }
    }

    public void Visit(AlltimeRankBuilt e)
    {
        SetIntValue(Q_AllTimeRankPosition, e.RankPosition);
        SaveData();
    }

    public void Visit(Overtake e)
    {
        UpdateIntValue(GP_OvertakesCount, 1);
        SaveData();
    }

    public void Visit(QuestionAnswered e)
    {
        UpdateIntValue(Q_AnsweredTotal, 1);
        // Each QuestionAnswered counts as a correct answer, and wrong answers arrive as
        // QuestionFailed.
        UpdateIntValue(Q_AnsweredCorrect, 1);
        UpdateIntValue(Q_AnsweredCorrectOnRoll, 1);
        // The answer time is added to a running sum, so Q_AverageTime holds the total of all
        // answer times.
        UpdateFloatValue(Q_AverageTime, e.Time);
        if (e.QuestionType == Question.QuestionType.BinaryImage)
        {
            UpdateIntValue(Q_AnsweredCorrectImage, 1);
            ImageQuestionUseTracker.UpdatePrefs();
        }
        else if (e.QuestionType == Question.QuestionType.TextQuestion)
        {
            UpdateIntValue(Q_AnsweredCorrectText, 1);
        }
        // Both values are read after the increments above, so they include this answer.
        int onRoll = GetIntValue(Q_AnsweredCorrectOnRoll);
        int answersCount = GetIntValue(Q_AnsweredCorrect);
        // Every 25th consecutive correct answer queues 2 donuts, and every 25th correct answer
        // overall queues 1. Both can happen on the same answer: a streak of 25 at a total of 50
        // queues 3.
        if (onRoll % 25 == 0)
        {
            StoreController.GiveDonutsPending(2, false);
        }
        if (answersCount % 25 == 0)
        {
            StoreController.GiveDonutsPending(1, false);
        }
        // CheckWeekData creates the weekly data when none is stored, and false means it was just
        // created, so it is saved before use.
        Ranks.WeeklyData weekData = Ranks.Instance.GetWeeklyData();
        if (!Ranks.Instance.CheckWeekData(ref weekData))
        {
            Ranks.Instance.SetWeeklyData(weekData);
        }
        // If the active week has ended, the finished week's ranks are reported before the
        // rollover, so this answer counts toward the new week.
        if (Ranks.Instance.CheckWeekEnd(ref weekData))
        {
            Ranks.Instance.CheckWeeklyRanks();
            weekData = Ranks.Instance.GetWeeklyData();
            Ranks.Instance.ResetWeek(ref weekData);
            Ranks.Instance.SetWeeklyData(weekData);
        }
        weekData.ActiveWeekAnswered++;
        // Like Q_AverageTime, the weekly time is a running sum of answer times.
        weekData.ActiveWeekAverageTime += e.Time;
        Ranks.Instance.SetWeeklyData(weekData);
        // An answer time under 3 counts as a quick answer.
        if (e.Time < 3)
        {
            UpdateIntValue(Q_AnsweredQuick, 1);
        }
        if (e.QuestionId == 47 || e.QuestionId == 48)
        {
            UpdateIntValue(Q_AnsweredItchyScratcy, 1);
        }
        SaveData();
    }

    public void Visit(QuestionFailed e)
    {
        UpdateIntValue(Q_AnsweredTotal, 1);
        UpdateIntValue(Q_AnsweredWrong, 1);
        // A wrong answer restarts the streak that earns the 25-in-a-row bonus.
        SetIntValue(Q_AnsweredCorrectOnRoll, 0);
        SaveData();
    }

    public void Visit(LongSession e)
    {
        SetBoolValue(GP_LongSession, true);
        SaveData();
    }

    public void Visit(AnswerShared e)
    {
        SetBoolValue(SA_AnswerSharedId, true);
        SaveData();
    }

    public void Visit(FriendVehiclesUpdate e)
    {
        // Ranks keeps this friend list and reuses it for later parameterless rebuilds.
        Ranks.Instance.BuildRanks(e.FriendsData);
    }

    public void Visit(Purchase e)
    {
        PurchaseTracker.AddPurchase(e.Price, e.Currency, e.Title);
    }

    #endregion

    public int GetInvitesCount()
    {
        return GetInvitesCount(ParseManager.user.userData);
    }

    /// <summary>
    /// The count is the length of the "invites" array in the JSON string stored under
    /// InvitedFbFriendsID. For the local user only, a larger PlayerPrefs counter wins: JSON with 3
    /// entries and a counter of 5 gives 5. A friend's record uses the JSON count alone.
    /// </summary>
    public int GetInvitesCount(ParseObject userData)
    {
        JSON invitesJson = new JSON();
        invitesJson.serialized = ParseManager.user.GetData<string>(userData, "InvitedFbFriendsID");
        string[] invitesArray = invitesJson.ToArray<string>("invites");
        int invitesCount = invitesArray.Length;
        if (userData == ParseManager.user.userData)
        {
            int currentInvites = PlayerPrefs.GetInt(SA_FriendsInvitedCountId);
            if (currentInvites > invitesCount)
            {
                return currentInvites;
            }
        }
        return invitesCount;
    }

    public int GetCurrentLevel()
    {
        return GetCurrentLevel(ParseManager.user.userData);
    }

    public int GetCurrentLevel(ParseObject data)
    {
        return ParseManager.user.GetData<int>(data, "gameplayLevel");
    }

    public int GetMaxLevel()
    {
        // Uses the first MapLogic found, so one has to be loaded.
        return FindObjectOfType<MapLogic>().maxLevel;
    }


}
