// Stand-in for the OneSignal push-notification service and its client: this device's player id is
// made once and kept, with the subscription setting and every notification posted (title, text,
// fire time, id, the players it is addressed to), in onesignal.json in the game's data folder
// (GAME_DATA). Posting answers in a later frame with the new notification's id; cancelling removes
// it. No notification is delivered: there is no device and no server. Tests read Scheduled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
	public delegate void IdsAvailable(string playerID, string pushToken);
	public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);
	public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

	/// <summary>A posted notification that is still scheduled.</summary>
	public class Notification
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		/// <summary>When it is to be shown, in UTC.</summary>
		public DateTime FireTime { get; set; }
		public string[] PlayerIds { get; set; }
	}

	class State
	{
		public string PlayerId { get; set; }
		public bool Subscribed { get; set; } = true;
		public List<Notification> Notifications { get; set; } = new List<Notification>();
	}

	static string FilePath { get { return Path.Combine(Application.persistentDataPath, "onesignal.json"); } }

	static State Load()
	{
		return File.Exists(FilePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(FilePath)) : new State();
	}

	static void Save(State state)
	{
		File.WriteAllText(FilePath, JsonSerializer.Serialize(state, new JsonSerializerOptions { WriteIndented = true }));
	}

	/// <summary>The notifications posted and not cancelled, oldest first.</summary>
	public static List<Notification> Scheduled { get { return Load().Notifications; } }

	/// <summary>Notifications are never delivered here, so the handler is never called.</summary>
	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate)
	{
		Debug.Log("OneSignal: started for app " + appId);
	}

	/// <summary>Answers, in the next frame, this device's player id (made on first use and kept); there is no push token.</summary>
	public static void GetIdsAvailable(IdsAvailable inIdsAvailableDelegate)
	{
		Engine.Later(() =>
		{
			var state = Load();
			if (string.IsNullOrEmpty(state.PlayerId))
			{
				state.PlayerId = Guid.NewGuid().ToString();
				Save(state);
			}
			inIdsAvailableDelegate(state.PlayerId, null);
		});
	}

	public static void SetSubscription(bool enable)
	{
		var state = Load();
		state.Subscribed = enable;
		Save(state);
	}

	/// <summary>
	/// Schedules a notification from data: "contents" and "headings" (text by language code, "en"
	/// first), "include_player_ids" (the players it goes to) and optionally "send_after" (a date
	/// text, or a DateTime; at once when absent). Answers in the next frame: success with {"id",
	/// "recipients"}, or failure with {"errors"} when the text or the players are missing.
	/// </summary>
	public static void PostNotification(Dictionary<string, object> data, OnPostNotificationSuccess onSuccess, OnPostNotificationFailure onFailure)
	{
		Engine.Later(() =>
		{
			string text = Localized(data, "contents");
			string[] players = data.TryGetValue("include_player_ids", out object ids) && ids is IEnumerable list && !(ids is string)
				? list.Cast<object>().Select(p => Convert.ToString(p, CultureInfo.InvariantCulture)).Where(p => !string.IsNullOrEmpty(p)).ToArray()
				: new string[0];
			string error = text == null ? "Notification contents must not be null" : players.Length == 0 ? "No players to send to" : null;
			if (error != null)
			{
				if (onFailure != null) onFailure(new Dictionary<string, object> { { "errors", new List<object> { error } } });
				return;
			}
			var notification = new Notification
			{
				Id = Guid.NewGuid().ToString(),
				Title = Localized(data, "headings") ?? "",
				Text = text,
				FireTime = FireTime(data),
				PlayerIds = players
			};
			var state = Load();
			state.Notifications.Add(notification);
			Save(state);
			if (onSuccess != null) onSuccess(new Dictionary<string, object> { { "id", notification.Id }, { "recipients", players.Length } });
		});
	}

	/// <summary>Removes a scheduled notification; an unknown id changes nothing.</summary>
	public static void CancelNotification(string notificationId)
	{
		var state = Load();
		if (state.Notifications.RemoveAll(n => n.Id == notificationId) > 0) Save(state);
	}

	static string Localized(Dictionary<string, object> data, string key)
	{
		if (!data.TryGetValue(key, out object value) || value == null) return null;
		if (value is string text) return text;
		if (value is IDictionary<string, object> byLanguage)
			return byLanguage.TryGetValue("en", out object english) && english != null ? english.ToString() : byLanguage.Values.FirstOrDefault(v => v != null)?.ToString();
		return null;
	}

	static DateTime FireTime(Dictionary<string, object> data)
	{
		if (data.TryGetValue("send_after", out object value))
		{
			if (value is DateTime time) return time.ToUniversalTime();
			DateTime parsed;
			if (value is string text && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed))
				return parsed;
		}
		return DateTime.UtcNow;
	}
}
