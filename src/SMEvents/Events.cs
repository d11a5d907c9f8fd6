// Ranks.cs fires the two rank events without importing SMEvents.
global using WeeklyRankBuilt = SMEvents.WeeklyRankBuilt;
global using AlltimeRankBuilt = SMEvents.AlltimeRankBuilt;

using System.Collections.Generic;
using System.Linq;
using Parse;

namespace SMEvents
{
	/// <summary>The player has stayed in the game for a long session.</summary>
	public class LongSession : Event<LongSession>
	{
		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The player signed in with Facebook.</summary>
	public class FacebookSignIn : Event<FacebookSignIn>
	{
		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The player invited a friend.</summary>
	public class FriendInvited : Event<FriendInvited>
	{
		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The player asked a friend for help.</summary>
	public class FriendHelpAsked : Event<FriendHelpAsked>
	{
		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The player shared an answer.</summary>
	public class AnswerShared : Event<AnswerShared>
	{
		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The player rated the game.</summary>
	public class GameRated : Event<GameRated>
	{
		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The player sent feedback.</summary>
	public class FeedbackSent : Event<FeedbackSent>
	{
		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>A question was answered right: its index, its type and the seconds taken.</summary>
	public class QuestionAnswered : Event<QuestionAnswered>
	{
		public int QuestionId { get; private set; }
		public Question.QuestionType QuestionType { get; private set; }
		public float Time { get; private set; }

		public QuestionAnswered(int questionId, Question.QuestionType questionType, float time)
		{
			QuestionId = questionId;
			QuestionType = questionType;
			Time = time;
		}

		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>A question was failed: its index.</summary>
	public class QuestionFailed : Event<QuestionFailed>
	{
		public int QuestionId { get; private set; }

		public QuestionFailed(int questionId)
		{
			QuestionId = questionId;
		}

		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>A level was passed, with the coins and hints it gave.</summary>
	public class LevelPassed : Event<LevelPassed>
	{
		public int Level { get; private set; }
		public int CoinReward { get; private set; }
		public int HintReward { get; private set; }

		public LevelPassed(int level, int coinReward, int hintReward)
		{
			Level = level;
			CoinReward = coinReward;
			HintReward = hintReward;
		}

		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>A level was failed.</summary>
	public class LevelFailed : Event<LevelFailed>
	{
		public int Level { get; private set; }

		public LevelFailed(int level)
		{
			Level = level;
		}

		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The map moved on to the next level.</summary>
	public class NextLevel : Event<NextLevel>
	{
		public int Level { get; private set; }

		public NextLevel(int level)
		{
			Level = level;
		}

		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The player overtook someone on the map.</summary>
	public class Overtake : Event<Overtake>
	{
		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The weekly ranking was built: the player's place, 0 for first.</summary>
	public class WeeklyRankBuilt : Event<WeeklyRankBuilt>
	{
		public int RankPosition { get; private set; }

		public WeeklyRankBuilt(int rankPosition)
		{
			RankPosition = rankPosition;
		}

		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The all-time ranking was built: the player's place, 0 for first.</summary>
	public class AlltimeRankBuilt : Event<AlltimeRankBuilt>
	{
		public int RankPosition { get; private set; }

		public AlltimeRankBuilt(int rankPosition)
		{
			RankPosition = rankPosition;
		}

		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>The friends' player data was loaded again.</summary>
	public class FriendVehiclesUpdate : Event<FriendVehiclesUpdate>
	{
		public ParseObject[] FriendsData { get; private set; }

		public FriendVehiclesUpdate(IEnumerable<ParseObject> friendsData)
		{
			FriendsData = friendsData == null ? new ParseObject[0] : friendsData.ToArray();
		}

		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}

	/// <summary>A purchase with money was completed: its price, currency code and title.</summary>
	public class Purchase : Event<Purchase>
	{
		public double Price { get; private set; }
		public string Currency { get; private set; }
		public string Title { get; private set; }

		public Purchase(double price, string currency, string title)
		{
			Price = price;
			Currency = currency;
			Title = title;
		}

		public override void Accept(IEventVisitor visitor) { visitor.Visit(this); }
	}
}
