/*
 * Handles Twitter actions for UI buttons. It follows one of two accounts through the app or the
 * browser, tweets a fixed message with shareImage through SPShareUtility, and logs Soomla
 * social-action callbacks. It also starts a Soomla Twitter login; LoginWaitCoroutine polls the
 * login state each frame and then tweets or follows.
 */
using UnityEngine;
using System.Collections;
using Soomla.Profile;

public class TwitterController : MonoBehaviour {

    private const string TWITTER_ADDRESS = "http://twitter.com/intent/tweet";
    private const string TWEET_LANGUAGE = "en";

    public Texture2D shareImage;

    public void FollowPage() {
        OpenTwitter();
    }

    /// <summary>
    /// Tries the Twitter app URI first. It opens the web profile when no more than 2 seconds of
    /// real time passed across that call.
    /// </summary>
    private static void OpenTwitter() {
        // If the call returns within two seconds, both the app URI and the web page are opened.
        var realtimeSinceStartup = Time.realtimeSinceStartup;
        Application.OpenURL("twitter:///user?screen_name=exampleapp");

        if (Time.realtimeSinceStartup - realtimeSinceStartup <= 2f) {
            Debug.Log("Failed opening twitter app... opening in browser");
            Application.OpenURL("https://twitter.com/exampleapp");
        }
    }

    public void FollowASPage() {
        OpenASTwitter();
    }

	/// <summary>
	/// Uses the same app-then-browser approach and the same two-second threshold as OpenTwitter,
	/// for a second account.
	/// </summary>
	private static void OpenASTwitter() {
		var realtimeSinceStartup = Time.realtimeSinceStartup;
		Application.OpenURL("twitter:///user?screen_name=examplenewsroom");
		
		if (Time.realtimeSinceStartup - realtimeSinceStartup <= 2f) {
			Debug.Log("Failed opening twitter app... opening in browser");
			Application.OpenURL("https://twitter.com/examplenewsroom");
		}
	}

    public void Tweet() {
        SPShareUtility.TwitterShare("Check out this awesome new app! Springfield Mania! #springfieldmania app.example/download", shareImage);
    }
	
    private void ShareToTwitter(string textToDisplay)
    {
        // Each value is escaped, so spaces or an ampersand in the text do not split the query, for
        // example "a&b" becomes "a%26b".
        Application.OpenURL(TWITTER_ADDRESS +
                    "?text=" + WWW.EscapeURL(textToDisplay) +
                    "&lang=" + WWW.EscapeURL(TWEET_LANGUAGE));
    }

    /// <summary>
    /// These handlers only log the provider, action and payload.
    /// </summary>
    public void onSocialActionFinished(Provider provider, SocialActionType action, string payload) {
        Debug.Log("Social action Success" + provider.ToString() + " " + action.ToString() + " " + payload);
    }

    public void onSocialActionCancelled(Provider provider, SocialActionType action, string payload) {
        Debug.Log("Social action Cancel" + provider.ToString() + " " + action.ToString() + " " + payload);
    }

    public void onSocialActionFailed(Provider provider, SocialActionType action, string message, string payload) {
        Debug.Log("Socail action Fail" + provider.ToString() + " " + action.ToString() + " " + message + " " + payload);
    }

    /// <summary>
    /// Checks at the end of every frame with no timeout. A true argument tweets, and false follows
    /// only the first account.
    /// </summary>
    protected IEnumerator LoginWaitCoroutine(bool tweet) {
        while (!SoomlaProfile.IsLoggedIn(Provider.TWITTER)) {
            yield return new WaitForEndOfFrame();
        }

        if (tweet) {
            Tweet();
        }
        else {
            FollowPage();
        }
    }

    public void Login() {
        Debug.Log("Logging into twitter");
        // The "twitter" payload passed to Login is what OnTwitterLoginComplete matches to
        // recognise this login.
        ProfileEvents.OnLoginFinished += OnTwitterLoginComplete;
        SoomlaProfile.Login(Provider.TWITTER, "twitter");
    }

    protected void OnTwitterLoginComplete(UserProfile userProfile, string payload) {
        // Other logins also raise OnLoginFinished, so only a matching payload is logged.
        if (payload == "twitter") {
            Debug.Log("Twitter login finished");
        }
    }

}
