/*
 * Toggles are filled from PlayerPrefs on Show and written back on Hide, while toggle handlers
 * change sound flags at once. The push handler also stores its choice and updates the OneSignal
 * subscription. Buttons restore purchases, open a feedback mail and show the language list.
 */
using UnityEngine;
using UnityEngine.UI;
using Gleed2D.InGame;

public class SettingsPopup : Popup
{
    public Toggle music;
    public Toggle effects;
    public Toggle notifications;

    public override void Show(bool showBlackout)
    {
        LoadSettings();
        base.Show(showBlackout);
    }

    public override void Hide()
    {
        base.Hide();
        SaveSettings();
    }

    public void OnMusicToggled()
    {
        SoundManager.playMusic = music.isOn;
        RandomFly.Instance.SoundEnabled = effects.isOn;
    }

    public void OnEffectsoggled()
    {
        SoundManager.playEffects = effects.isOn;
        RandomFly.Instance.SoundEnabled = effects.isOn;
    }

    public void OnPushToggled(bool value)
    {
        if (value)
        {
            PlayerPrefs.SetInt("pushSettings", 1);
        }
        else
        {
            PlayerPrefs.SetInt("pushSettings", 0);
        }

        OneSignal.SetSubscription(value);
    }

    protected void LoadSettings()
    {
        // Stored as ints, where any value over 0 means on; a missing key defaults to on.
        if (PlayerPrefs.HasKey("musicSettings"))
        {
            music.isOn = PlayerPrefs.GetInt("musicSettings") > 0 ? true : false;
        }
        else
        {
            music.isOn = true;
        }

        if (PlayerPrefs.HasKey("effectSettings"))
        {
            effects.isOn = PlayerPrefs.GetInt("effectSettings") > 0 ? true : false;
        }
        else
        {
            effects.isOn = true;
        }
        
        // The notifications toggle is optional; when it exists and no choice is stored, push
        // defaults to on and that choice is saved right away.
        if (PlayerPrefs.HasKey("pushSettings") && notifications != null)
        {
            notifications.isOn = PlayerPrefs.GetInt("pushSettings") > 0 ? true : false;
        }
        else if(!PlayerPrefs.HasKey("pushSettings") && notifications != null)
        {
            notifications.isOn = true;
            PlayerPrefs.SetInt("pushSettings", 1);
        }
    }

    /// <summary>
    /// Runs after base.Hide, writing all three toggle states as 1 or 0 under the keys LoadSettings
    /// reads.
    /// </summary>
    protected void SaveSettings()
    {
        PlayerPrefs.SetInt("musicSettings", music.isOn ? 1 : 0);
        PlayerPrefs.SetInt("effectSettings", effects.isOn ? 1 : 0);

        if (notifications != null)
        {
            PlayerPrefs.SetInt("pushSettings", notifications.isOn ? 1 : 0);
        }
    }

    #region Restore

    public void OnRestorePressed()
    {
        StoreController.RestorePurchases();
    }

    #endregion

    public void OnFeedbackPressed()
    {
        new SMEvents.FeedbackSent().FireEvent();

        // Invoke calls the method by its name string, so renaming OpenFeedbackUrl breaks this call
        // without any compile error.
        Invoke("OpenFeedbackUrl", 0.1f);
    }

    private void OpenFeedbackUrl()
    {
        Application.OpenURL("mailto:support@game-feedback.example?subject=Springfield%20Mania%20feedback&body=%20");
    }

	public void OnLanguagePressed()
	{
        FindObjectOfType<PopupManager>().PopupShow(PopupType.LocalizationListPopup);
	}
}
