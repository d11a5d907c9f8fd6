// Stand-in for the Soomla profile module (namespace Soomla.Profile): SoomlaProfile, ProfileEvents,
// Provider, SocialActionType and UserProfile as the game calls them. Facebook is its only provider:
// Initialize starts the Facebook stand-in, Login hands on to its login and then reads the user's
// profile, and UpdateStory and UploadImage post through its graph, which records the post in the
// GAME_DATA folder. No Twitter account exists here: a Twitter login fails. Events come in a later frame.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Facebook.Unity;
using UnityEngine;

namespace Soomla.Profile
{
	public enum Provider { FACEBOOK, TWITTER }

	public enum SocialActionType { UPDATE_STORY, UPLOAD_IMAGE }

	/// <summary>The signed-in user as the provider describes them.</summary>
	public class UserProfile
	{
		internal readonly Provider Provider;
		internal readonly string ProfileId, FirstName, LastName;

		internal UserProfile(Provider provider, string profileId, string firstName, string lastName)
		{
			Provider = provider;
			ProfileId = profileId;
			FirstName = firstName;
			LastName = lastName;
		}

		public override string ToString() { return Provider + " " + ProfileId + " " + FirstName + " " + LastName; }
	}

	public static class ProfileEvents
	{
		public static Action OnSoomlaProfileInitialized = delegate { };
		public static Action<UserProfile, string> OnLoginFinished = delegate { };
		public static Action<Provider, string, string> OnLoginFailed = delegate { };
		public static Action<Provider, string> OnLoginCancelled = delegate { };

		static ProfileEvents()
		{
			Engine.OnReset += () =>
			{
				OnSoomlaProfileInitialized = delegate { };
				OnLoginFinished = delegate { };
				OnLoginFailed = delegate { };
				OnLoginCancelled = delegate { };
			};
		}
	}

	public static class SoomlaProfile
	{
		static readonly string[] readPermissions = { "public_profile", "email", "user_birthday", "user_location", "user_friends" };

		/// <summary>Starts the Facebook stand-in; OnSoomlaProfileInitialized follows once it is up.</summary>
		public static void Initialize()
		{
			FB.Init(() => ProfileEvents.OnSoomlaProfileInitialized?.Invoke(), null);
		}

		public static bool IsLoggedIn(Provider provider)
		{
			return provider == Provider.FACEBOOK && FB.IsLoggedIn;
		}

		/// <summary>Facebook: its login, then the user's profile, then OnLoginFinished (or
		/// OnLoginFailed / OnLoginCancelled). Any other provider fails.</summary>
		public static void Login(Provider provider, string payload)
		{
			if (provider != Provider.FACEBOOK)
			{
				Engine.Later(() => ProfileEvents.OnLoginFailed?.Invoke(provider, provider + " is not available", payload));
				return;
			}

			FB.LogInWithReadPermissions(readPermissions, login =>
			{
				if (!string.IsNullOrEmpty(login.Error))
				{
					ProfileEvents.OnLoginFailed?.Invoke(provider, login.Error, payload);
					return;
				}
				if (login.Cancelled)
				{
					ProfileEvents.OnLoginCancelled?.Invoke(provider, payload);
					return;
				}
				FB.API("me?fields=id,first_name,last_name", HttpMethod.GET, me =>
				{
					if (me.Error != null)
					{
						ProfileEvents.OnLoginFailed?.Invoke(provider, me.Error, payload);
						return;
					}
					var user = JsonNode.Parse(me.RawResult);
					var profile = new UserProfile(provider, (string)user["id"], (string)user["first_name"], (string)user["last_name"]);
					ProfileEvents.OnLoginFinished?.Invoke(profile, payload);
				});
			});
		}

		/// <summary>Posts a story to the user's feed.</summary>
		public static void UpdateStory(Provider provider, string message, string name, string caption, string description,
			string link, string pictureUrl, string payload)
		{
			Post(provider, "me/feed", new Dictionary<string, string>
			{
				{ "message", message }, { "name", name }, { "caption", caption }, { "description", description },
				{ "link", link }, { "picture", pictureUrl },
			});
		}

		/// <summary>Posts the picture (its size is recorded, not its pixels) to the user's photos.</summary>
		public static void UploadImage(Provider provider, string message, string fileName, Texture2D texture, string payload)
		{
			Post(provider, "me/photos", new Dictionary<string, string>
			{
				{ "message", message }, { "name", fileName },
				{ "image", texture == null ? "none" : texture.width + "x" + texture.height + " png" },
			});
		}

		static void Post(Provider provider, string edge, Dictionary<string, string> form)
		{
			if (provider != Provider.FACEBOOK)
			{
				Debug.LogWarning("SoomlaProfile: " + provider + " is not available");
				return;
			}
			FB.API(edge, HttpMethod.POST, result =>
			{
				if (result.Error != null) Debug.LogWarning("SoomlaProfile: posting to " + edge + " failed: " + result.Error);
				else Debug.Log("SoomlaProfile: posted to " + edge + ": " + result.RawResult);
			}, form);
		}
	}
}
