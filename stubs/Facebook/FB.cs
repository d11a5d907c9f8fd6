// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): FB, AccessToken, HttpMethod, the
// result interfaces and delegates that the game calls. No sign-in service is reached: FB.Init
// succeeds, a login succeeds as the test user of data/facebook.json and grants what it asks for (or,
// with FACEBOOK_LOGIN=cancel, the player cancels it), and the token is cached in the GAME_DATA folder
// like the SDK's, so after FB.Init a returning player is still logged in. FB.API and FB.AppRequest
// are answered by the graph stand-in (Graph.cs). Every answer comes in a later frame, as the SDK's
// callbacks do.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result);

	public enum HttpMethod { GET, POST, DELETE }

	public interface ILoginResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface IGraphResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface IAppRequestResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface IPayResult
	{
		string RawResult { get; }
	}

	/// <summary>One result type for every call: Error is null on success.</summary>
	class Result : ILoginResult, IGraphResult, IAppRequestResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
	}

	public class AccessToken
	{
		/// <summary>Null until FB.Init has found a cached token or a login has made one.</summary>
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }

		internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			Permissions = permissions.ToList();
		}
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		/// <summary>For tests only: the player closes the login dialog, so every login answers
		/// cancelled. Set by the environment variable FACEBOOK_LOGIN=cancel.</summary>
		public static bool LoginCancelled = System.Environment.GetEnvironmentVariable("FACEBOOK_LOGIN") == "cancel";

		static FB()
		{
			Engine.OnReset += () => { IsInitialized = false; AccessToken.CurrentAccessToken = null; };
		}

		/// <summary>Completes in the next frame: the cached token, if any, becomes the current one.</summary>
		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			Engine.Later(() =>
			{
				if (!IsInitialized)
				{
					IsInitialized = true;
					AccessToken.CurrentAccessToken = Graph.CachedToken();
				}
				if (onInitComplete != null) onInitComplete();
			});
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var asked = permissions == null ? new List<string>() : permissions.ToList();
			Engine.Later(() =>
			{
				var result = new Result();
				if (!IsInitialized)
					result = Graph.Fail("FB.Init() has not been called");
				else if (LoginCancelled)
					result = new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
				else
				{
					AccessToken.CurrentAccessToken = Graph.LogIn(asked);
					result.RawResult = Graph.LoginJson(AccessToken.CurrentAccessToken);
				}
				if (callback != null) callback(result);
			});
		}

		/// <summary>Forgets the token here and in the cache.</summary>
		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			Graph.LogOut();
		}

		/// <summary>Answers the graph path in the next frame; the callback may be null.</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			var form = formData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(formData);
			Engine.Later(() =>
			{
				Result result = Graph.Answer(query, method, form);
				if (callback != null) callback(result);
			});
		}

		/// <summary>The request dialog: with no recipients given, the player picks everyone it offers
		/// (friends, then invitable friends, up to maxRecipients). The request is recorded.</summary>
		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
			int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			var recipients = to == null ? null : to.ToList();
			var excluded = excludeIds == null ? new List<string>() : excludeIds.ToList();
			Engine.Later(() =>
			{
				Result result = Graph.AppRequest(message, recipients, excluded, maxRecipients, data, title);
				if (callback != null) callback(result);
			});
		}
	}
}
