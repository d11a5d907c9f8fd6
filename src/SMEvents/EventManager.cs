using System;
using System.Collections.Generic;

namespace SMEvents
{
	/// <summary>
	/// A game event. Accept hands it to the visitor's Visit overload for its own class.
	/// </summary>
	public interface IEvent
	{
		void Accept(IEventVisitor visitor);
	}

	/// <summary>
	/// Reacts to game events, one Visit overload per event class.
	/// </summary>
	public interface IEventVisitor
	{
		void Visit(IEvent e);
		void Visit(LongSession e);
		void Visit(FacebookSignIn e);
		void Visit(FriendInvited e);
		void Visit(FriendHelpAsked e);
		void Visit(AnswerShared e);
		void Visit(GameRated e);
		void Visit(FeedbackSent e);
		void Visit(QuestionAnswered e);
		void Visit(QuestionFailed e);
		void Visit(LevelPassed e);
		void Visit(LevelFailed e);
		void Visit(NextLevel e);
		void Visit(Overtake e);
		void Visit(WeeklyRankBuilt e);
		void Visit(AlltimeRankBuilt e);
		void Visit(FriendVehiclesUpdate e);
		void Visit(Purchase e);
	}

	/// <summary>
	/// Holds the visitors that every fired event visits.
	/// </summary>
	public class EventManager
	{
		static EventManager _instance;

		public static EventManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new EventManager();
				}
				return _instance;
			}
		}

		readonly List<IEventVisitor> _visitors = new List<IEventVisitor>();

		public List<IEventVisitor> Visitors { get { return _visitors; } }
	}

	/// <summary>
	/// Base of the event classes: T is the event's own class. FireEvent visits every registered
	/// visitor, then raises OnFireEvent, which listeners of that one event class subscribe to.
	/// </summary>
	public abstract class Event<T> : IEvent where T : Event<T>
	{
		public static event Action<T> OnFireEvent;

		public abstract void Accept(IEventVisitor visitor);

		/// <summary>
		/// Visitors and listeners on components that were destroyed (for example with their scene)
		/// are dropped rather than called.
		/// </summary>
		public void FireEvent()
		{
			List<IEventVisitor> visitors = EventManager.Instance.Visitors;
			visitors.RemoveAll(IsDestroyed);
			foreach (IEventVisitor visitor in visitors.ToArray())
			{
				Accept(visitor);
			}

			Action<T> listeners = OnFireEvent;
			if (listeners == null)
			{
				return;
			}
			foreach (Action<T> listener in listeners.GetInvocationList())
			{
				if (IsDestroyed(listener.Target))
				{
					OnFireEvent -= listener;
					continue;
				}
				listener((T)this);
			}
		}

		static bool IsDestroyed(object target)
		{
			UnityEngine.Object unityObject = target as UnityEngine.Object;
			return !ReferenceEquals(unityObject, null) && unityObject == null;
		}
	}
}
