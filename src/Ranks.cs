/*
 * Builds weekly and all-time leaderboards from the friends', the player's and the bots' Parse
 * records, and keeps the player's weekly period as JSON in the Q_WeeklyRanksData stat. BuildRanks
 * turns the records into RankItemData, sorts two copies, fires rank events when a board has at
 * least ten entries, and rolls the week over when the stored active week started before the
 * current one. Start also schedules a 30-second timer that performs the same rollover once the
 * scheduled boundary passes. Weeks begin on Monday at 04:00 in server time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Parse;
using System.Linq;
using System.Globalization;

public class Ranks : Singleton<Ranks>
{

    PopupManager _popupManager;

    protected PopupManager PopupManagerComp
    {
        get
        {
            // The lookup runs on first use and again whenever the cached component has been
            // destroyed, since a destroyed Unity object compares equal to null.
            if (_popupManager == null)
            {
                _popupManager = FindObjectOfType<PopupManager>();
            }
            return _popupManager;
        }
    }

    public void ReleaseRank()
    {
        // When no popup can be shown yet, the method reschedules itself by name one second later
        // and keeps retrying until the popup is shown.
        if (!PopupManagerComp.CanDisplayPopup())
        {
            Invoke("ReleaseRank", 1);
            return;
        }
        PopupManagerComp.PopupShow(PopupType.WeeklyRank);
    }

    /// <summary>
    /// Starts as an empty array so a parameterless BuildRanks works before any friend data arrives.
    /// It is replaced on each BuildRanks(ParseObject[]) call.
    /// </summary>
    protected ParseObject[] LastFriendsData = new ParseObject[0];
    public ParseObject[] GetLastFriendsData()
    {
        return LastFriendsData;
    }
    public ParseObject GetFriendData(string fbId)
    {
        // Returns the first friend record with a matching Facebook id, or null when none matches.
        return LastFriendsData.FirstOrDefault(d => ParseManager.user.GetData<string>(d, ParseUserData.fbId) == fbId);
    }

    /// <summary>
    /// Holds the next weekly boundary plus 5 seconds. MonitorWeeklyRanksTime compares it with the
    /// local clock.
    /// </summary>
    DateTime _scheduledWeeklyRanking = DateTime.MinValue;

    List<RankItemData> _testData = new List<RankItemData>
    {
        new RankItemData("100000000000000", "Steve Vay", 5, 20, 70, 5, 15),
        new RankItemData("100000000000000", "Bill Gates", 5, 25, 80, 5, 20),
        new RankItemData("100000000000000", "Marylin Manson", 10, 30, 90, 7, 25),
        new RankItemData("100000000000000", "Steve Jobs", 10, 35, 100, 7, 30),
        new RankItemData("100000000000000", "Albert Einstein", 15, 40, 110, 9, 35),
        new RankItemData("100000000000000", "Donald Tramp", 15, 45, 120, 9, 40),
        new RankItemData("100000000000000", "Steven Spilberg", 20, 50, 130, 11, 45),
        new RankItemData("100000000000000", "Harry Potter", 20, 55, 140, 11, 50),
        new RankItemData("100000000000000", "Tom Cruze", 25, 60, 150, 13, 55),
        new RankItemData("100000000000000", "Jhonny Depp", 25, 65, 160, 13, 60)
    };

    List<RankItemData> _allTimeRanks = new List<RankItemData>();
    /// <summary>
    /// Each rebuild assigns a new list, so a wrapper obtained earlier keeps showing the previous
    /// board.
    /// </summary>
    public IList<RankItemData> AllTimeRanks { get { return _allTimeRanks.AsReadOnly(); } }
    List<RankItemData> _weeklyRanks = new List<RankItemData>();
    public IList<RankItemData> WeeklyRanks { get { return _weeklyRanks.AsReadOnly(); } }

    /// <summary>
    /// Stored through JsonUtility, which does not serialize DateTime. The week starts are therefore
    /// kept as invariant "G" strings in server time and converted back to local time in the
    /// getters.
    /// </summary>
    [Serializable]
    public class WeeklyData
    {
        [SerializeField]
        string _activeWeekStart;
        public DateTime ActiveWeekStart
        {
            get
            {
                DateTime date;
                // A null or unparsable string leaves date at DateTime.MinValue before the
                // conversion.
                DateTime.TryParse(_activeWeekStart, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                return ParseUserData.FromServerTime(date);
            }
            set
            {
                _activeWeekStart = ParseUserData.ToServerTime(value).ToString("G", CultureInfo.InvariantCulture);
            }
        }

        [SerializeField]
        string _previousWeekStart;
        public DateTime PreviousWeekStart
        {
            get
            {
                DateTime date;
                DateTime.TryParse(_previousWeekStart, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                return ParseUserData.FromServerTime(date);
            }
            set
            {
                _previousWeekStart = ParseUserData.ToServerTime(value).ToString("G", CultureInfo.InvariantCulture);
            }
        }

        public int ActiveWeekAnswered;
        public int PreviousWeekAnswered;
        public float ActiveWeekAverageTime;
        public float PreviousWeekAverageTime;

        public int WeeklyPlace1;
        public int WeeklyPlace2;
        public int WeeklyPlace3;

        /// <summary>
        /// -1 means no weekly place has been recorded.
        /// </summary>
        public int LastWeeklyPlace = -1;
    }

    public void BuildRanks()
    {
        if (LastFriendsData == null)
        {
            return;
        }
        BuildRanks(LastFriendsData);
    }

    public void BuildRanks(ParseObject[] friendsData)
    {
        LastFriendsData = friendsData;
        WeeklyData weekData = GetWeeklyData();
        if (!CheckWeekData(ref weekData))
        {
            // Must run before ParseDataToRankData, which reads the local weekly data for every
            // record.
            SetWeeklyData(weekData);
        }
        List<RankItemData> selfData = ParseDataToRankData(new []{ ParseManager.user.userData });
        List<RankItemData> ranksData = ParseDataToRankData(friendsData);
        // The player's own entry is appended after the friends.
        ranksData.AddRange(selfData);
        // The bots come last; they share the "N/A" Facebook id of guests, so their rows go by ObjectId.
        List<ParseObject> bots = BotsManager.Instance.Bots ?? new List<ParseObject>();
        ranksData.AddRange(ParseDataToRankData(bots.ToArray()).Select((item, i) => { item.Id = bots[i].ObjectId; return item; }));
        // Both boards are sorted copies of the same list, so the build order does not affect
        // either result.
        BuildWeeklyRanks(ranksData);
        BuildAllTimeRanks(ranksData);
        CheckAllTimeRanks();
        // The rollover happens after the boards are built, so the reported weekly place reflects
        // the week that just ended.
        if (CheckWeekEnd(ref weekData))
        {
            CheckWeeklyRanks();
            weekData = GetWeeklyData();
            ResetWeek(ref weekData);
            SetWeeklyData(weekData);
        }
    }

    public void CheckWeeklyRanks()
    {
        if (WeeklyRanks.Count < 10)
        {
            return;
        }
        int place = GetUserPlace(WeeklyRanks);
        if (place >= 0)
        {
            new WeeklyRankBuilt(place).FireEvent();
        }
    }

    public int GetUserPlace(IList<RankItemData> list)
    {
        if (list == null || list.Count < 10)
        {
            return -1;
        }
        // RankItemData is a struct, so a missing match yields the default value with a null Id,
        // which the following check treats as "not found". IndexOf then returns the first entry
        // whose fields are all equal.
        RankItemData userData = list.FirstOrDefault(u => u.Id == ParseManager.user.GetData<string>(ParseUserData.fbId));
        if (!userData.Equals(default(RankItemData)))
        {
            return list.IndexOf(userData);
        }
        return -1;
    }

    public int GetUserPlace(ParseObject data)
    {
        // For another player's record, the stored all-time position is returned instead of being
        // computed.
        return GameplayStatistics.Instance.GetIntValue(GameplayStatistics.Q_AllTimeRankPosition, data);
    }

    public void CheckAllTimeRanks()
    {
        if (AllTimeRanks.Count < 10)
        {
            return;
        }
        int place = GetUserPlace(AllTimeRanks);
        if (place >= 0)
        {
            new AlltimeRankBuilt(place).FireEvent();
        }
    }

    public void BuildAllTimeRanks(List<RankItemData> ranksData)
    {
        List<RankItemData> clonedList = new List<RankItemData>(ranksData);
        // Orders by answered count, highest first, and on a tie by lower average time first. For x
        // and y that both have 30 answers with averages 5 and 8, the inner compare gives -1,
        // negated to 1, and the outer negation gives -1, so x comes first.
        clonedList.Sort((x, y) =>
        {
            int comparison = x.QuestionsAnswered.CompareTo(y.QuestionsAnswered);
            if (comparison == 0)
            {
                comparison = -1 * x.AverageTime.CompareTo(y.AverageTime);
            }
            return -1 * comparison;
        });
        _allTimeRanks = clonedList;
    }

    public void BuildWeeklyRanks(List<RankItemData> ranksData)
    {
        List<RankItemData> clonedList = new List<RankItemData>(ranksData);
        // Same ordering as the all-time board, using the weekly fields.
        clonedList.Sort((x, y) =>
        {
            int comparison = x.WeeklyAnswered.CompareTo(y.WeeklyAnswered);
            if (comparison == 0)
            {
                comparison = -1 * x.WeeklyAverageTime.CompareTo(y.WeeklyAverageTime);
            }
            return -1 * comparison;
        });
        _weeklyRanks = clonedList;
    }

    public List<RankItemData> ParseDataToRankData(ParseObject[] data)
    {
        List<RankItemData> list = new List<RankItemData>();
        for (int i = 0, t = data.Length; i < t; i++)
        {
            ParseObject obj = data[i];
            RankItemData item = new RankItemData();
            item.Id = ParseManager.user.GetData<string>(obj, ParseUserData.fbId);
            item.Name = ParseManager.user.GetData<string>(obj, ParseUserData.nameId);
            item.Level = ParseManager.user.GetData<int>(obj, ParseUserData.levelId);
            item.QuestionsAnswered = ParseManager.user.GetData<int>(obj, GameplayStatistics.Q_AnsweredCorrect);
            item.AverageTime = ParseManager.user.GetData<int>(obj, GameplayStatistics.Q_AverageTime);
            string weeklyJson = ParseManager.user.GetData<string>(obj, GameplayStatistics.Q_WeeklyRanksData);
            WeeklyData weekData = JsonUtility.FromJson<WeeklyData>(weeklyJson);
            // When no weekly JSON is stored, a default WeeklyData is used. Its unparsable dates
            // read as MinValue, so its weekly values normally stay 0.
            if(weekData == null)
            {
                weekData = new WeeklyData();
            }
            WeeklyData thisWeek = GetWeeklyData();
            // A record that matches the local active week contributes its active numbers. If its
            // owner has already rolled past the local week, that week's numbers now sit in the
            // Previous fields. Any other record keeps weekly values of 0.
            if (weekData.ActiveWeekStart == thisWeek.ActiveWeekStart)
            {
                item.WeeklyAnswered = weekData.ActiveWeekAnswered;
                item.WeeklyAverageTime = weekData.ActiveWeekAverageTime;
            }
            else if (weekData.PreviousWeekStart == thisWeek.ActiveWeekStart)
            {
                item.WeeklyAnswered = weekData.PreviousWeekAnswered;
                item.WeeklyAverageTime = weekData.PreviousWeekAverageTime;
            }
            list.Add(item);
        }
        return list;
    }

    List<RankItemData> GetRandomTestData(int count)
    {
        List<RankItemData> list = new List<RankItemData>();
        List<RankItemData> clonedList = new List<RankItemData>(this._testData);
        for (int i = 0; i < count; i++)
        {
            int index = UnityEngine.Random.Range(0, clonedList.Count);
            list.Add(clonedList[index]);
            clonedList.RemoveAt(index);
        }
        return list;
    }

    public DateTime NextWeeklyRanking()
    {
        // Shifting the clock back 4 hours makes the 04:00 boundary fall at midnight. From
        // Wednesday 10:00 server time, the shifted day is Wednesday (delta 2), deltaTo is 5, and
        // the result is Monday 04:00. At Monday 03:00 the shifted day is Sunday (delta -1),
        // deltaTo goes from 8 to 1, and the result is Monday 04:00 the same day. The result is
        // always in the future and at most 7 days away.
        DateTime date = ParseUserData.ToServerTime(DateTime.Now.AddHours(-4));
        DayOfWeek dayOfWeek = date.DayOfWeek;
        DayOfWeek monday = DayOfWeek.Monday;
        int delta = dayOfWeek - monday;
        int deltaTo = 7 - delta;
        if (deltaTo > 7)
        {
            deltaTo -= 7;
        }
        return ParseUserData.FromServerTime(date.Date.AddDays(deltaTo).AddHours(4));
    }

    public WeeklyData GetWeeklyData()
    {
        return GetWeeklyData(ParseManager.user.userData);
    }

    public WeeklyData GetWeeklyData(ParseObject data)
    {
        string weeklyJson = GameplayStatistics.Instance.GetStringValue(GameplayStatistics.Q_WeeklyRanksData, data);
        // The result can be null when nothing is stored, which is why callers pass it through
        // CheckWeekData.
        return JsonUtility.FromJson<WeeklyData>(weeklyJson);
    }

    public void SetWeeklyData(WeeklyData data)
    {
        // Every call writes the stat and saves the user data immediately.
        string json = JsonUtility.ToJson(data);
        GameplayStatistics.Instance.SetStringValue(GameplayStatistics.Q_WeeklyRanksData, json);
        GameplayStatistics.Instance.SaveData();
    }

    /// <summary>
    /// Returns false only when it had to create the data, whose active week starts at the current
    /// Monday 04:00. The caller must save it to persist it.
    /// </summary>
    public bool CheckWeekData(ref WeeklyData data)
    {
        if (data == null)
        {
            data = new WeeklyData();
            data.ActiveWeekStart = NextWeeklyRanking().AddDays(-7);
            data.PreviousWeekStart = DateTime.MinValue;
            return false;
        }
        return true;
    }

    public bool CheckWeekEnd(ref WeeklyData data)
    {
        // The week has ended when the stored start is earlier than the start of the current week.
        // This also reschedules the timer for the next boundary plus 5 seconds.
        if (data.ActiveWeekStart < NextWeeklyRanking().AddDays(-7))
        {
            _scheduledWeeklyRanking = NextWeeklyRanking().AddSeconds(5);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only one previous week is kept. When several weeks have passed, the Previous fields hold the
    /// stale active week, and the new active week starts at the current Monday.
    /// </summary>
    public void ResetWeek(ref WeeklyData data)
    {
        data.PreviousWeekStart = data.ActiveWeekStart;
        data.PreviousWeekAnswered = data.ActiveWeekAnswered;
        data.PreviousWeekAverageTime = data.ActiveWeekAverageTime;
        data.ActiveWeekStart = NextWeeklyRanking().AddDays(-7);
        data.ActiveWeekAnswered = 0;
        data.ActiveWeekAverageTime = 0;
    }

    void Start()
    {
        _scheduledWeeklyRanking = NextWeeklyRanking().AddSeconds(5);
        // The first check runs after 30 seconds and then every 30 seconds.
        InvokeRepeating("MonitorWeeklyRanksTime", 30, 30);
    }

    void MonitorWeeklyRanksTime()
    {
        if(_scheduledWeeklyRanking < DateTime.Now)
        {
            CheckWeeklyRanksOnTime();
        }
    }

    void CheckWeeklyRanksOnTime()
    {
        WeeklyData weekData = GetWeeklyData();
        // The timer never creates weekly data. It also leaves the schedule in the past, so the
        // check repeats every 30 seconds until CheckWeekEnd reschedules it.
        if (!CheckWeekData(ref weekData))
        {
            return;
        }
        if(WeeklyRanks == null)
        {
            return;
        }
        if (CheckWeekEnd(ref weekData))
        {
            CheckWeeklyRanks();
            weekData = GetWeeklyData();
            ResetWeek(ref weekData);
            SetWeeklyData(weekData);
        }
    }
}

[Serializable]
public class RanksData
{
    public int WeeklyPlace1;
    public int WeeklyPlace2;
    public int WeeklyPlace3;

    public int LastAllTimePlace = -1;
    public int LastWeeklyPlace = -1;
}

/// <summary>
/// A value type: GetUserPlace relies on comparing against default(RankItemData) and on IndexOf
/// matching by field values.
/// </summary>
public struct RankItemData
{
    public string Id;
    public string Name;
    public int Level;
    public int QuestionsAnswered;
    public float AverageTime;
    public int WeeklyAnswered;
    public float WeeklyAverageTime;

    public RankItemData(string id, string name, int level, int questionsAnswered, float averageTime, int weeklyAnswered, float weeklyAverageTime)
    {
        Id = id;
        Name = name;
        Level = level;
        QuestionsAnswered = questionsAnswered;
        AverageTime = averageTime;
        WeeklyAnswered = weeklyAnswered;
        WeeklyAverageTime = weeklyAverageTime;
    }
}
