/*
 * Tracks achievement definitions, unlocks them when gameplay stats change, and shows their rewards
 * one at a time. Stat update events queue field ids without duplicates. Once LoadAchievements has
 * run, each LateUpdate checks the queued ids against every achievement that watches them. It moves
 * newly met ones into the owned and pending lists and saves both to PlayerPrefs and the Parse user
 * data. It then releases the first pending achievement as a popup with a coin reward whenever the
 * popup manager allows. Loading chooses between the local and online saved copies by their
 * timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;

public class AchievementManager : Singleton<AchievementManager>
{
    public const string AchievementResourcesPath = "Achievements/";
    private PopupManager _popupManager;
    public VehiclesHolder AchievementSpritesHolder;
    private List<Achievement> Achievements = new List<Achievement>();
    /// <summary>
    /// Finds the PopupManager on first use and caches it; if none exists the field stays null and
    /// the search repeats on the next access.
    /// </summary>
    protected PopupManager PopupManagerComp
    {
        get
        {
            if (_popupManager == null)
            {
                _popupManager = FindObjectOfType<PopupManager>();
            }
            return _popupManager;
        }
    }
    public List<string> OwnedAchievements = new List<string>();
    public List<string> PendingAchievements = new List<string>();
    /// <summary>
    /// Stat field ids reported since the last processed frame; OnStatsUpdate stores each id once.
    /// </summary>
    public List<string> UnprocessedStatUpdates = new List<string>();
    /// <summary>
    /// Set only by LoadAchievements; until then LateUpdate returns early, so stat ids just
    /// accumulate in the queue.
    /// </summary>
    public bool IsLoaded { get; private set; }

    private void Start()
    {
    }

    void OnEnable()
    {
        Singleton<GameplayStatistics>.Instance.StatsUpdate += OnStatsUpdate;
    }

    void OnDisable()
    {
        Singleton<GameplayStatistics>.Instance.StatsUpdate -= OnStatsUpdate;
    }

    private void LateUpdate()
    {
        if (!IsLoaded)
            return;

        // Stats are processed before release so an achievement unlocked this frame can be shown in
        // the same frame.
        ProcessStatUpdates();
        ReleaseAchievement();
    }

    private void OnStatsUpdate(string statFieldId)
    {
        if (!UnprocessedStatUpdates.Contains(statFieldId))
        {
            UnprocessedStatUpdates.Add(statFieldId);
        }
    }

    /// <summary>
    /// For example, if two achievements list a queued stat, both rules run and each returning 1 or
    /// more is given. The lists are saved whenever any stat was queued, even if nothing unlocked.
    /// </summary>
    private void ProcessStatUpdates()
    {
        if (UnprocessedStatUpdates.Count > 0)
        {
            foreach (var stat in UnprocessedStatUpdates)
            {
                var watchingAchievements =
                    Achievements.Where(a => a.StatsOfInterest.Contains(stat))
                        .ToList();
                watchingAchievements.ForEach(a =>
                {
                    if (a.CheckRule.Invoke(a) >= 1)
                    {
                        GiveAchievement(a);
                    }
                });
            }
            // Cleared only after the loop, since removing items inside the foreach would
            // invalidate the enumerator.
            UnprocessedStatUpdates.Clear();
            SaveOwnedAchievements(OwnedAchievements, PendingAchievements);
        }
    }


    /// <summary>
    /// JSON snapshot stored under the same key locally and online; the second list holds pending
    /// ids, and the timestamp decides which copy is newer.
    /// </summary>
    [Serializable]
    public class AchievementsUnlocked
    {
        [SerializeField]
        private List<string> _achievements;
        [SerializeField]
        private List<string> _achievements2;
        [SerializeField]
        private string _updateTime;


        public AchievementsUnlocked(List<string> achievements, List<string> achievements2)
        {
            _achievements = achievements;
            _achievements2 = achievements2;
            _updateTime = ParseUserData.ToServerTime(DateTime.Now).ToString("G");
        }

        public List<string> Achievements
        {
            get { return _achievements; }
        }

        public List<string> Achievements2
        {
            get { return _achievements2; }
        }

        public DateTime UpdateTime
        {
            get {
                DateTime updateTime;
                // If the stored text does not parse, the value stays DateTime.MinValue, so that
                // copy ranks as the oldest.
                DateTime.TryParse(_updateTime, out updateTime);

                return ParseUserData.FromServerTime(updateTime);
            }
        }
    }

    /// <summary>
    /// Rebuilds the definitions, reloads the saved ids and flags matching definitions as unlocked;
    /// saved ids with no definition are skipped here.
    /// </summary>
    public void LoadAchievements()
    {
        this.Achievements.Clear();
        this.Achievements.AddRange(GenerateAchievementsList());

        LoadOwnedAchievements(out OwnedAchievements, out PendingAchievements);

        foreach (var a in Achievements)
        {
            if (OwnedAchievements.Contains(a.Id))
            {
                a.Unlocked = true;
            }
        }

        this.IsLoaded = true;
    }

    /// <summary>
    /// Uses the local copy unless online data is loaded and the online copy is as new or newer;
    /// equal timestamps favour online. With neither copy, both out lists are new empty lists.
    /// </summary>
    public void LoadOwnedAchievements(out List<string> ownedAchievements, out List<string> pendingAchievements)
    {
        string data_local = PlayerPrefs.GetString("AchievementsUnlocked");
        var achievementsUnlocked = JsonUtility.FromJson<AchievementsUnlocked>(data_local);
        var latest = achievementsUnlocked;

        if (ParseManager.user.isDataLoaded)
        {
            string data_online = ParseManager.user.GetData<string>("AchievementsUnlocked");

            var onlineUnlocked = JsonUtility.FromJson<AchievementsUnlocked>(data_online);
            if (onlineUnlocked != null)
            {
                var online_date = onlineUnlocked.UpdateTime;
                if (achievementsUnlocked == null)
                {   //no local
                    latest = onlineUnlocked;
                }
                else
                {
                    var local_date = achievementsUnlocked.UpdateTime;
                    if (local_date <= online_date)
                    {
                        latest = onlineUnlocked;
                    }
                }
            }
        }

        ownedAchievements = new List<string>();
        pendingAchievements = new List<string>();
        if (latest == null)
            return;
        // A missing pending list falls back to an empty one, so older snapshots still load.
        ownedAchievements = latest.Achievements;
        if (latest.Achievements2 != null)
            pendingAchievements = latest.Achievements2;
    }

    /// <summary>
    /// Reads only the given object's online copy; no local data or timestamp comparison is
    /// involved.
    /// </summary>
    public void LoadFriendOwnedAchievements(ParseObject data, out List<string> ownedAchievements, out List<string> pendingAchievements)
    {
        string data_online = ParseManager.user.GetData<string>(data, "AchievementsUnlocked");
        var achievementsUnlocked = JsonUtility.FromJson<AchievementsUnlocked>(data_online);

        ownedAchievements = new List<string>();
        pendingAchievements = new List<string>();

        if (achievementsUnlocked == null)
            return;

        ownedAchievements = achievementsUnlocked.Achievements;
        if (achievementsUnlocked.Achievements2 != null)
            pendingAchievements = achievementsUnlocked.Achievements2;
    }

    /// <summary>
    /// Writes one JSON string to PlayerPrefs and the Parse user data, stamped with the current
    /// time.
    /// </summary>
    public void SaveOwnedAchievements(List<string> achievements, List<string> pendingAchievements)
    {
        string data_local = JsonUtility.ToJson(new AchievementsUnlocked(achievements, pendingAchievements));
        PlayerPrefs.SetString("AchievementsUnlocked", data_local);

        ParseManager.user.SetData("AchievementsUnlocked", data_local);
        ParseManager.user.SaveUserData(true, null);
    }

    /// <summary>
    /// The Unlocked flag makes repeat calls no-ops, so an id is never added twice; nothing is saved
    /// here, so callers must save.
    /// </summary>
    public void GiveAchievement(Achievement achievement)
    {
        if (achievement.Unlocked)
            return;

        OwnedAchievements.Add(achievement.Id);
        achievement.Unlocked = true;
        PendingAchievements.Add(achievement.Id);
    }

    /// <summary>
    /// Shows at most one achievement per call, and only while the popup manager accepts a popup.
    /// The popup's static state is set before the popup is shown. The reward goes in as pending
    /// coins, and the id is removed and saved.
    /// </summary>
    public void ReleaseAchievement()
    {
        if (PendingAchievements.Count <= 0)
            return;
        if (!PopupManagerComp.CanDisplayPopup())
            return;
        const bool animateReward = true;
        var achievement = Achievements.FirstOrDefault(x => x.Id == PendingAchievements.First());
        // A pending id without a definition is dropped silently so it cannot block the queue.
        if (achievement == null)
        {
            PendingAchievements.Remove(PendingAchievements.First());
            return;
        }
        AchievementPopup.AnimateReward = animateReward;
        AchievementPopup.SetAchievement(achievement);
        PopupManagerComp.PopupShow(PopupType.AchievementsPopup);
        StoreController.GiveCoinsPending(achievement.Reward, false);
        PendingAchievements.Remove(achievement.Id);
        SaveOwnedAchievements(OwnedAchievements, PendingAchievements);
    }

    public List<Achievement> GenerateAchievementsList()
    {
        return AchievementRules.AchievementsDeclaration().ToList();
    }

    public List<Achievement> GetUserAchievementsList()
    {
        return Achievements.ToList();
    }

    public List<Achievement> GetOwnedAchievementsList()
    {
        return Achievements.Where(a => OwnedAchievements.Contains(a.Id)).ToList();
    }

    /// <summary>
    /// Compares by reference with the current user's data; any other object is read as a friend's
    /// saved copy.
    /// </summary>
    public List<Achievement> GetOwnedAchievementsList(ParseObject userData)
    {
        if (userData == ParseManager.user.userData)
        {
            return GetOwnedAchievementsList();
        }
        else
        {
            List <string> ownedAchievements;
            List<string> pendingAchievements;
            LoadFriendOwnedAchievements(userData, out ownedAchievements, out pendingAchievements);
            Debug.Log("Load firend's owned achievements");
            // Ids without a current definition are left out of the result.
            return Achievements.Where(a => ownedAchievements.Contains(a.Id)).ToList();
        }
    }
}
