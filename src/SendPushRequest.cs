using System;
using System.Collections.Generic;
using UnityEngine;
using Parse;

/// <summary>
/// The game's push notifications, sent through OneSignal. A local push is a notification addressed
/// to this device's own OneSignal player and shown after the given number of seconds; it is only
/// sent while the player's push setting ("pushSettings") is on. The id of a push that may be
/// cancelled later is kept in PlayerPrefs under its key. The id arrives a few frames after the
/// call; until then the key holds a pending mark, and cancelling that mark cancels the push as
/// soon as its id arrives.
/// </summary>
public static class SendPushRequest
{
    const string PushSettingsKey = "pushSettings";
    const string LivesPushKey = "PushID";
    const string BirthdayPushKey = "BirthdayPushID";
    const string BrokenRecoveryPushKey = "BrokenRecoveryPushID_";
    const string FromBotPushKey = "PushFromBot_";
    const string PendingMark = "pending:";
    const float AnswerTimeout = 10f;

    static int _pendingCount;
    static readonly HashSet<string> _cancelledPending = new HashSet<string>();
    static bool _waitingLivesPush;
    static float _livesPushSentTime;

    /// <summary>
    /// True from SendPush until its id is stored under "PushID"; LivesCounter neither cancels nor
    /// schedules a lives push meanwhile. An answer that has not come within AnswerTimeout seconds
    /// (or a clock that restarted) no longer blocks the next lives push.
    /// </summary>
    public static bool SendingLivesPush
    {
        get
        {
            float waited = Time.realtimeSinceStartup - _livesPushSentTime;
            return _waitingLivesPush && waited >= 0f && waited < AnswerTimeout;
        }
    }

    /// <summary>The lives-recovered push; its id is kept under "PushID".</summary>
    public static void SendPush(string title, string message, int seconds)
    {
        if (SendLocal(title, message, seconds, LivesPushKey, () => _waitingLivesPush = false))
        {
            _waitingLivesPush = true;
            _livesPushSentTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>The birthday greeting; its id is kept under "BirthdayPushID".</summary>
    public static void SendPushBirthday(string title, string message, int seconds)
    {
        SendLocal(title, message, seconds, BirthdayPushKey, null);
    }

    /// <summary>Tells that the broken vehicle is recovered; its id is kept per vehicle.</summary>
    public static void SendPushBrokenRecovery(string vehicleId, string title, string message, int seconds)
    {
        SendLocal(title, message, seconds, BrokenRecoveryPushKey + vehicleId, null);
    }

    public static void CancelPushBrokenRecovery(string vehicleId)
    {
        string key = BrokenRecoveryPushKey + vehicleId;
        if (PlayerPrefs.HasKey(key))
        {
            CancelPush(PlayerPrefs.GetString(key));
            PlayerPrefs.DeleteKey(key);
        }
    }

    /// <summary>Tells the result of a challenge sent to a bot; it is never cancelled, so no id is kept.</summary>
    public static void SendBotPush(string title, string message, int seconds)
    {
        SendLocal(title, message, seconds, null, null);
    }

    /// <summary>Tells of a challenge from a bot; its id is kept under "PushFromBot_" + the challenge id.</summary>
    public static void SendFromBotPush(string challengeId, string title, string message, int seconds)
    {
        SendLocal(title, message, seconds, FromBotPushKey + challengeId, null);
    }

    /// <summary>
    /// A push to another player, sent to the OneSignal id stored in their PlayerData to be shown
    /// after the given seconds; its id is kept under prefsKey when one is given. Title and message
    /// are string ids: they are localized, then {o} becomes the opponent's name and {c} the
    /// challenger's. Nothing is sent to a player without a OneSignal id.
    /// </summary>
    public static void SendPushToUserBackend(ParseObject user, string title, string message, string opponentName, string challengerName, int seconds = 0, string prefsKey = "")
    {
        string playerId;
        if (user == null || !user.TryGetValue(ParseUserData.pushUserId, out playerId) || string.IsNullOrEmpty(playerId))
        {
            Debug.Log("No push id for user " + (user != null ? user.ObjectId : "null") + ", push not sent");
            return;
        }

        string heading = Localize(title).Replace("{o}", opponentName).Replace("{c}", challengerName);
        string content = Localize(message).Replace("{o}", opponentName).Replace("{c}", challengerName);
        string mark = string.IsNullOrEmpty(prefsKey) ? null : Mark(prefsKey);
        Post(playerId, heading, content, DateTime.UtcNow.AddSeconds(Math.Max(0, seconds)), mark == null ? null : prefsKey, mark, null);
    }

    /// <summary>Cancels a scheduled push by the id kept for it; an empty id is ignored.</summary>
    public static void CancelPush(string pushId)
    {
        if (string.IsNullOrEmpty(pushId))
        {
            return;
        }

        if (pushId.StartsWith(PendingMark))
        {
            _cancelledPending.Add(pushId);
        }
        else
        {
            OneSignal.CancelNotification(pushId);
        }
    }

    static bool SendLocal(string title, string message, int seconds, string prefsKey, Action onDone)
    {
        if (PlayerPrefs.GetInt(PushSettingsKey, 1) != 1)
        {
            return false;
        }

        string mark = prefsKey == null ? null : Mark(prefsKey);

        DateTime sendAfter = DateTime.UtcNow.AddSeconds(Math.Max(0, seconds));
        OneSignal.GetIdsAvailable((playerId, pushToken) => Post(playerId, title, message, sendAfter, prefsKey, mark, onDone));
        return true;
    }

    /// <summary>Keeps a pending mark under the key until the push's id arrives.</summary>
    static string Mark(string prefsKey)
    {
        string mark = PendingMark + (++_pendingCount);
        PlayerPrefs.SetString(prefsKey, mark);
        return mark;
    }

    static void Post(string playerId, string title, string message, DateTime sendAfter, string prefsKey, string mark, Action onDone)
    {
        var data = new Dictionary<string, object>
        {
            { "headings", new Dictionary<string, object> { { "en", title } } },
            { "contents", new Dictionary<string, object> { { "en", message } } },
            { "include_player_ids", new List<object> { playerId } },
            { "send_after", sendAfter.ToString("o") }
        };

        OneSignal.PostNotification(data, response =>
        {
            string id = Convert.ToString(response["id"]);
            if (mark != null && _cancelledPending.Remove(mark))
            {
                OneSignal.CancelNotification(id);
            }
            else if (prefsKey != null && PlayerPrefs.GetString(prefsKey) == mark)
            {
                PlayerPrefs.SetString(prefsKey, id);
            }

            if (onDone != null)
            {
                onDone();
            }
        }, response =>
        {
            Debug.LogWarning("Push not sent: " + Convert.ToString(response["errors"] is List<object> errors && errors.Count > 0 ? errors[0] : null));
            if (mark != null)
            {
                _cancelledPending.Remove(mark);
            }
            if (prefsKey != null && PlayerPrefs.GetString(prefsKey) == mark)
            {
                PlayerPrefs.DeleteKey(prefsKey);
            }

            if (onDone != null)
            {
                onDone();
            }
        });
    }

    static string Localize(string stringId)
    {
        string text = Singleton<Localization.LocalizationManager>.IsInstantiated
            ? Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(stringId)
            : null;
        return string.IsNullOrEmpty(text) ? stringId : text;
    }
}
