using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's achievements. Each rule reads the GameplayStatistics values of the achievement's
/// player; the ids of the statistics are the ones GameplayStatistics reports through StatsUpdate.
/// </summary>
public static class AchievementRules
{
	/// <summary>Correct answers in a row for qconsequtive1 to qconsequtive10.</summary>
	private static readonly int[] ConsecutiveAnswers = { 5, 10, 15, 20, 25, 30, 40, 50, 75, 100 };
	private static readonly int[] ConsecutiveRewards = { 25, 50, 75, 100, 125, 150, 200, 250, 375, 500 };

	public static IEnumerable<Achievement> AchievementsDeclaration()
	{
		// Levels and coins
		yield return Count("levelsonroll1", GameplayStatistics.GP_LevelsPassedOnRollId, 5, 100);
		yield return Count("levels25", GameplayStatistics.GP_LevelsPassedId, 25, 150);
		yield return Count("earncoins", GameplayStatistics.GP_MaxCoinReward, 50, 100);
		yield return Count("overtakes", GameplayStatistics.GP_OvertakesCount, 10, 100);
		yield return Flag("longsession", GameplayStatistics.GP_LongSession, GameplayStatistics.GP_LongSession, 50);

		// Answers
		yield return Count("answers100", GameplayStatistics.Q_AnsweredCorrect, 100, 100);
		yield return Count("quickanswers", GameplayStatistics.Q_AnsweredQuick, 10, 100);
		Achievement itchyScratchy = Count("itchyscratchy", GameplayStatistics.Q_AnsweredItchyScratcy, 1, 50);
		itchyScratchy.HasProgress = false;
		yield return itchyScratchy;
		for (int i = 0; i < ConsecutiveAnswers.Length; i++)
		{
			yield return Count("qconsequtive" + (i + 1), GameplayStatistics.Q_AnsweredCorrectOnRoll, ConsecutiveAnswers[i], ConsecutiveRewards[i]);
		}

		// Social
		yield return Flag("facebooksignin", GameplayStatistics.SA_FacebookSignInId, "isFacebookLoggedIn", 100);
		yield return Count("invitefriends", GameplayStatistics.SA_FriendsInvitedCountId, 5, 150);
		yield return Flag("askhelp", GameplayStatistics.SA_FriendHelpAskedId, GameplayStatistics.SA_FriendHelpAskedId, 50);
		yield return Flag("shareanswer", GameplayStatistics.SA_AnswerSharedId, GameplayStatistics.SA_AnswerSharedId, 50);
		yield return Flag("rategame", GameplayStatistics.SA_GameRatedId, "isGameRated", 50);
		yield return Flag("feedback", GameplayStatistics.SA_FeedbackSentId, GameplayStatistics.SA_FeedbackSentId, 50);
	}

	/// <summary>
	/// Earned when the count statId reaches target; the progress is the share of the target.
	/// </summary>
	private static Achievement Count(string id, string statId, int target, int reward)
	{
		Achievement achievement = New(id, statId, reward);
		achievement.HasProgress = true;
		achievement.CheckRule = a => Mathf.Clamp01((float)Stats.GetIntValue(statId, statId, PlayerData(a)) / target);
		return achievement;
	}

	/// <summary>
	/// Earned once the yes/no statistic is set; parseId is its name in the player data.
	/// </summary>
	private static Achievement Flag(string id, string statId, string parseId, int reward)
	{
		Achievement achievement = New(id, statId, reward);
		achievement.CheckRule = a => Stats.GetBoolValue(statId, parseId, PlayerData(a)) ? 1f : 0f;
		return achievement;
	}

	private static Achievement New(string id, string statId, int reward)
	{
		Achievement achievement = new Achievement();
		achievement.Id = id;
		achievement.NameStringId = "achievement_" + id + "_name";
		achievement.DescriptionStringId = "achievement_" + id + "_desc";
		achievement.Reward = reward;
		achievement.StatsOfInterest.Add(statId);
		return achievement;
	}

	private static GameplayStatistics Stats
	{
		get { return Singleton<GameplayStatistics>.Instance; }
	}

	private static Parse.ParseObject PlayerData(Achievement a)
	{
		return a.UserData ?? ParseManager.user.userData;
	}
}
