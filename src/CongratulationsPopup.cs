/*
 * Shows the completion popup with only the Android share image visible, and on confirm shares a
 * fixed completion message with shareImage through SPShareUtility.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Shows the completion message and shares it.
/// </summary>
public class CongratulationsPopup : Popup
{
    public Image iosImage;
    public Image androidImage;
    public Image webImage;
	public Texture2D shareImage;

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);
        // show correct image
        iosImage.enabled = false;
        androidImage.enabled = true;
        webImage.enabled = false;
    }

	public override void OnConfirmButtonPressed()
	{
		// Confirming shares but does not hide the popup.
		SPShareUtility.ShareMedia("SpringfieldMania Completed", "I just completed all the levels of Springfield Mania! #springfieldmania", shareImage);
	}
}
