/*
 * Shows a popup for the last Everyplay recording, with buttons to replay it or open Everyplay's
 * sharing modal; only the Android share icon is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Plays and shares the last gameplay recording.
/// </summary>
public class EveryplayPopup : Popup
{
	public GameObject ShareButton;
	public Image PreviewImage;
	public Image shareIconIos;
	public Image shareIconAndroid;
	public Image shareIconWeb;
	
	public override void Show(bool showBlackout)
	{
		base.Show(showBlackout);

        // show correct image
        shareIconIos.enabled = false;
        shareIconAndroid.enabled = true;
        shareIconWeb.enabled = false;
	}
	
	public void OnPlayPressed()
	{
		Everyplay.PlayLastRecording();
	}
	
	public void OnSharePressed()
	{
		Everyplay.ShowSharingModal();
	}

	/// <summary>
	/// After the base close, pending lives are released and the manager is asked to show
	/// interstitial ads.
	/// </summary>
	public override void OnCloseButtonPressed()
	{
		base.OnCloseButtonPressed();
        Debug.Log("ON EVERYPLAY WINDOW CLOSE");
        LivesCounter.Instance.ReleasePending();
        manager.ShowInterstitialAds();
    }
}
