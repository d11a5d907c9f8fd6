/*
 * Rate button fires the rated event, then after a short delay opens the store page and hides the
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Gleed2D.InGame;

public class RateUsPopup : Popup
{
    /// <summary>
    /// Level numbers in a static list; this class does not read it.
    /// </summary>
    public static int[] LevelsToShow = new int[] { 1, 3, 9, 19, 34, 49, 69, 89, 114, 139, 164 };

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);
    }

    public void OnRatePressed()
    {
        new SMEvents.GameRated().FireEvent();

        Invoke("OpenRateUrl", 0.01f);
    }

    private void OpenRateUrl()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_APP_ID");
        Hide();
    }
}
