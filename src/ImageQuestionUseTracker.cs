using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Keeps, per player, how many image questions the player has used up (answered correctly) in
/// PlayerPrefs, so the count survives a failed save of the player data: VerifyWithPrefs puts a
/// higher local count back into the statistics once the player data has loaded. Twin of
/// TextQuestionUseTracker.
/// </summary>
public static class ImageQuestionUseTracker
{
	public struct ImageQuestionStatus
	{
		public string PlayerId;
		public int UsedCount;

		public ImageQuestionStatus(string playerId, int usedCount)
		{
			PlayerId = playerId;
			UsedCount = usedCount;
		}
	}

	private static string _imageQuestionToUpdateKey = "UsedImageQuestions";

	/// <summary>
	/// Records the player's current count of correct image answers; a record never goes down.
	/// </summary>
	public static void UpdatePrefs()
	{
		string playerId = CurrentPlayerId();
		if (playerId == null)
		{
			return;
		}

		int used = Singleton<GameplayStatistics>.Instance.GetIntValue(GameplayStatistics.Q_AnsweredCorrectImage);
		SetUsedCount(playerId, used);
	}

	/// <summary>
	/// After the player data has loaded: a local record higher than the statistic (its save was
	/// lost) is written back to the statistic, and a lower one is raised to it.
	/// </summary>
	public static void VerifyWithPrefs()
	{
		string playerId = CurrentPlayerId();
		if (playerId == null)
		{
			return;
		}

		GameplayStatistics statistics = Singleton<GameplayStatistics>.Instance;
		int used = statistics.GetIntValue(GameplayStatistics.Q_AnsweredCorrectImage);
		int recorded = GetUsedCount(playerId);

		if (recorded > used)
		{
			statistics.SetIntValue(GameplayStatistics.Q_AnsweredCorrectImage, recorded);
			statistics.SaveData();
		}
		else if (recorded < used)
		{
			SetUsedCount(playerId, used);
		}
	}

	/// <summary>
	/// Forgets every record, as a restart of the game progress needs.
	/// </summary>
	public static void Reset()
	{
		PlayerPrefs.DeleteKey(_imageQuestionToUpdateKey);
	}

	private static string CurrentPlayerId()
	{
		ParseUserData user = ParseManager.user;
		if (user == null || user.userData == null || string.IsNullOrEmpty(user.userData.ObjectId))
		{
			return null;
		}
		return user.userData.ObjectId;
	}

	private static int GetUsedCount(string playerId)
	{
		foreach (var item in ReadFromPrefs())
		{
			if (item.PlayerId == playerId)
			{
				return item.UsedCount;
			}
		}
		return 0;
	}

	private static void SetUsedCount(string playerId, int usedCount)
	{
		List<ImageQuestionStatus> records = ReadFromPrefs();
		int index = records.FindIndex(i => i.PlayerId == playerId);
		if (index < 0)
		{
			records.Add(new ImageQuestionStatus(playerId, usedCount));
		}
		else if (records[index].UsedCount < usedCount)
		{
			records[index] = new ImageQuestionStatus(playerId, usedCount);
		}
		else
		{
			return;
		}
		SaveToPrefs(records);
	}

	/// <summary>
	/// Records are "player:count" joined by commas, e.g. "p1:12,p2:3". Malformed records are logged
	/// and skipped.
	/// </summary>
	private static List<ImageQuestionStatus> ReadFromPrefs()
	{
		List<ImageQuestionStatus> list = new List<ImageQuestionStatus>();
		string savedProps = PlayerPrefs.GetString(_imageQuestionToUpdateKey, string.Empty);
		foreach (var item in savedProps.Split(','))
		{
			if (string.IsNullOrEmpty(item))
			{
				continue;
			}
			string[] parts = item.Split(':');
			int usedCount;
			if (parts.Length != 2 || !int.TryParse(parts[1], out usedCount))
			{
				Debug.LogError("ReadFromPrefs: Error parsing image question use data from PlayerPrefs");
				continue;
			}
			list.Add(new ImageQuestionStatus(parts[0], usedCount));
		}
		return list;
	}

	private static void SaveToPrefs(List<ImageQuestionStatus> records)
	{
		StringBuilder sb = new StringBuilder();
		foreach (var item in records)
		{
			if (sb.Length > 0)
			{
				sb.Append(',');
			}
			sb.Append(item.PlayerId);
			sb.Append(':');
			sb.Append(item.UsedCount);
		}
		PlayerPrefs.SetString(_imageQuestionToUpdateKey, sb.ToString());
	}
}
