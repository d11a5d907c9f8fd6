/*
 * Shows one reusable message popup whose content, icon, buttons, sound and confirm action all
 * depend on the static confirmType chosen by the caller. Callers set confirmType, confirmText for
 * UsersInRecovery, and optionally the static OnClose and OnConfirm delegates, before the popup is
 * shown. Show sets every label, the icon and the three buttons for that type, plays an error or
 * success sound, then hands off to the base Show. The confirm button later reads the same
 * confirmType to open a shop, start a login, reload, cancel a challenge or trigger an update, then
 * hides the popup except for updates.
 */
using System;
using Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Changes the popup depending upon the type of message being shown.
/// </summary>
public class ConfirmPopup : Popup
{
	/// <summary>
	/// Each value picks one layout and one sound in Show and one action in OnConfirmButtonPressed;
	/// a new value needs a case in all three switches, or their default branches throw
	/// ArgumentOutOfRangeException.
	/// </summary>
	public enum Type
	{
		NoCoins,
		NoHints,
		PurchaseSuccess,
		RestoreSuccess,
		FacebookSuccess,
		FacebookFailed,
		NetworkFailed,
		LoginWarning,
		LoginToShare,
		LoginToInviteFriends,
		SharingSuccess,
		Reload,
		ReloadNotification,
		OnChallengeCancel,
        NoDonuts,
		UsersInRecovery,
        OnExistingChallengeCancel,
        OnExistingChallengeCancelError,
        NoOpponentsSelected,
        UpdateAvailable,
        NoSnow
	}

	/// <summary>
	/// Sprites placed on the base popup's image: alert for errors and prompts, success for purchase
	/// and restore, and connect for FacebookSuccess.
	/// </summary>
	public Sprite alertIcon;
	public Sprite successIcon;
	public Sprite connectIcon;

	/// <summary>
	/// Most writes to these labels' text property pass keys such as "oops"; writes to
	/// TextComponent.text bypass that and put display text directly on the Unity Text.
	/// </summary>
	public LocalizedText titleLabel;
    public LocalizedText captionLabel;
    /// <summary>
    /// Alternative to captionLabel: each type enables exactly one of the two, with bigCaptionLabel
    /// used for the login, sharing, reload and challenge-cancel prompts.
    /// </summary>
    public LocalizedText bigCaptionLabel;

    /// <summary>
    /// Two labels on the confirm button; Show enables exactly one of them, with getMoreText used
    /// only for the NoCoins, NoDonuts and NoHints shop offers.
    /// </summary>
    public LocalizedText okText;
    public LocalizedText getMoreText;

	/// <summary>
	/// Static so callers can choose the message without a reference to the popup; it must be set
	/// before Show, and it is read again when confirm is pressed, so changing it while the popup is
	/// open also changes the confirm action.
	/// </summary>
	public static Type confirmType;
    /// <summary>
    /// Display text used only by UsersInRecovery, written straight to the caption instead of being
    /// passed as a key.
    /// </summary>
    public static string confirmText;

	/// <summary>
	/// Show activates a per-type combination of these three buttons; for example NoCoins shows
	/// close and confirm, the login prompts show close and login, and ReloadNotification shows
	/// none.
	/// </summary>
	public RectTransform closeButton;
	public RectTransform loginButton;
	public RectTransform confirmButton;

	/// <summary>
	/// Run once by OnCloseButtonPressed and then reset to this no-op, so a handler set by one
	/// caller does not fire on a later close.
	/// </summary>
	public static Action OnClose = () => { return; };

	/// <summary>
	/// Invoked only when confirming OnExistingChallengeCancel; unlike OnClose it is not reset after
	/// running, so the last assigned handler stays in place.
	/// </summary>
	public static Action OnConfirm = () => { return; };

	/// <summary>
	/// Sets all content first and calls base.Show last, so the popup appears already configured for
	/// confirmType.
	/// </summary>
	public override void Show(bool showBlackout)
	{
		// The confirm label is "ok" unless the case below sets another.
		okText.text = "ok";
		// update text
		switch (confirmType)
		{
			// Shop offers (NoCoins, NoDonuts, NoHints) share one layout: alert icon, close plus
			// confirm, and the confirm button relabelled with a get-more key; confirming opens the
			// matching shop.
			case Type.NoCoins:
				titleLabel.text = "oops";
				captionLabel.text = "no_coins";
				captionLabel.TextComponent.enabled = true;
				bigCaptionLabel.TextComponent.enabled = false;

				image.enabled = true;
				image.sprite = alertIcon;

				closeButton.gameObject.SetActive(true);
				loginButton.gameObject.SetActive(false);
				confirmButton.gameObject.SetActive(true);

				okText.TextComponent.enabled = false;
				// okText was disabled on the line above, so this enables getMoreText; the same
				// negation in the other cases, where okText is enabled, hides it.
				getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				getMoreText.text = "more_coins";
				break;
			case Type.NoDonuts:
				titleLabel.text = "oops";
				captionLabel.text = "no_donuts";
                captionLabel.TextComponent.enabled = true;
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = true;
                image.sprite = alertIcon;

				closeButton.gameObject.SetActive(true);
				loginButton.gameObject.SetActive(false);
				confirmButton.gameObject.SetActive(true);

				okText.TextComponent.enabled = false;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				getMoreText.text = "more_donuts";
				break;
			case Type.NoHints:
				titleLabel.text = "oops";
				captionLabel.text = "no_hints";
                captionLabel.TextComponent.enabled = true;
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = true;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(true);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = false;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				getMoreText.text = "more_hints";
				break;
			// These result messages hide the close button, leaving confirm as the only button, and
			// confirming them does nothing beyond hiding the popup.
			case Type.PurchaseSuccess:
				titleLabel.text = "thanks";
				captionLabel.text = "purchase_successful_2";
                captionLabel.TextComponent.enabled = true;
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = true;
                image.sprite = successIcon;

                closeButton.gameObject.SetActive(false);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				break;
			case Type.RestoreSuccess:
				titleLabel.text = "thanks";
				captionLabel.text = "purchases_restored";
                captionLabel.TextComponent.enabled = true;
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = true;
                image.sprite = successIcon;

                closeButton.gameObject.SetActive(false);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				break;
			case Type.FacebookSuccess:
                // Keys are used only once ParseManager.user.isDataLoaded; before that, fixed
                // English text goes straight to the Text components, as in the update prompt
                // below.
                if (ParseManager.user.isDataLoaded)
                {
                    titleLabel.text = "success";
                    captionLabel.text = "success_fb";
                }
                else
                {
                    titleLabel.TextComponent.text = "Success!";
                    captionLabel.TextComponent.text = "Successfully connected to Facebook";
                }
                captionLabel.TextComponent.enabled = true;
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = true;
                image.sprite = connectIcon;

				closeButton.gameObject.SetActive(false);
				loginButton.gameObject.SetActive(false);
				confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				break;
			case Type.FacebookFailed:
                // Same key-or-literal choice as FacebookSuccess, with the alert icon instead of
                // the connect icon.
                if (ParseManager.user.isDataLoaded)
                {
                    titleLabel.text = "oops";
                    captionLabel.text = "cannot_login_fb";
                }
                else
                {
                    titleLabel.TextComponent.text = "Oops!";
                    captionLabel.TextComponent.text = "Unable to connect to Facebook";
                }
                captionLabel.TextComponent.enabled = true;
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = true;
                image.sprite = alertIcon;

				closeButton.gameObject.SetActive(false);
				loginButton.gameObject.SetActive(false);
				confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
                break;
			case Type.NetworkFailed:
				titleLabel.text = "oops";
				captionLabel.text = "no_connection";
                captionLabel.TextComponent.enabled = true;
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = true;
                image.sprite = alertIcon;

				closeButton.gameObject.SetActive(false);
				loginButton.gameObject.SetActive(false);
				confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				break;
			// Login prompts put their message in bigCaptionLabel with no icon and swap the confirm
			// button for the login button; confirm handling for these three types calls
			// GameController.OnLoginButtonPressed.
			case Type.LoginWarning:
				titleLabel.text = "save_your_progress";
				bigCaptionLabel.text = "login_to_save";
                captionLabel.TextComponent.enabled = false;
                bigCaptionLabel.TextComponent.enabled = true;

                image.enabled = false;
                image.sprite = alertIcon;

				closeButton.gameObject.SetActive(true);
				loginButton.gameObject.SetActive(true);
				confirmButton.gameObject.SetActive(false);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				break;
			case Type.LoginToShare:
				titleLabel.text = "oops";
				bigCaptionLabel.text = "login_to_share";
                captionLabel.TextComponent.enabled = false;
                bigCaptionLabel.TextComponent.enabled = true;

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(true);
                loginButton.gameObject.SetActive(true);
                confirmButton.gameObject.SetActive(false);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				break;
			case Type.LoginToInviteFriends:
				titleLabel.text = "oops";
				bigCaptionLabel.text = "login_to_invite";
                captionLabel.TextComponent.enabled = false;
                bigCaptionLabel.TextComponent.enabled = true;

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(true);
                loginButton.gameObject.SetActive(true);
                confirmButton.gameObject.SetActive(false);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				break;
			// Uses the big caption but otherwise matches the other result layouts: confirm only,
			// no close.
			case Type.SharingSuccess:
				titleLabel.text = "success";
				bigCaptionLabel.text = "share_success";
                captionLabel.TextComponent.enabled = false;
                bigCaptionLabel.TextComponent.enabled = true;

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(false);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				break;
			// Offers close or confirm; confirming reloads the game only after the popup has
			// finished hiding.
			case Type.Reload:
				titleLabel.text = "oops";
				bigCaptionLabel.text = "other_device";
                captionLabel.TextComponent.enabled = false;
                bigCaptionLabel.TextComponent.enabled = true;

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(true);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				break;
			case Type.ReloadNotification:
				titleLabel.text = "success";
				captionLabel.text = "level_progress_update";
                captionLabel.TextComponent.enabled = true;
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(false);
                loginButton.gameObject.SetActive(false);
                // No button of this popup is active for ReloadNotification.
                confirmButton.gameObject.SetActive(false);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
				break;
            // Both cancel prompts relabel confirm with the "yes" key; OnChallengeCancel then calls
            // ChallengeController, while OnExistingChallengeCancel runs the caller-supplied
            // OnConfirm.
            case Type.OnChallengeCancel:
                titleLabel.text = "cancel_challenge";
                captionLabel.TextComponent.enabled = false;
                bigCaptionLabel.TextComponent.enabled = true;
                bigCaptionLabel.text = "sure_cancel_challenge";

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(true);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
                okText.text = "yes";
                break;
            case Type.OnExistingChallengeCancel:
                titleLabel.text = "cancel_challenge";
                captionLabel.TextComponent.enabled = false;
                bigCaptionLabel.TextComponent.enabled = true;
                bigCaptionLabel.text = "sure_cancel_challenge_2";

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(true);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
                okText.text = "yes";
                break;
            // Shows the error message with only the close button active.
            case Type.OnExistingChallengeCancelError:
                titleLabel.text = "oops";
                bigCaptionLabel.TextComponent.enabled = false;
                captionLabel.TextComponent.enabled = true;
                captionLabel.text = "cannot_cancel_challenge";

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(true);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(false);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
                break;
            case Type.UsersInRecovery:
                titleLabel.text = "oops";
                captionLabel.TextComponent.enabled = true;
                // confirmText is shown as given, with no key lookup, so the caller supplies
                // readable text.
                captionLabel.TextComponent.text = confirmText;
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(true);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(false);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
                okText.text = "yes";
                break;
            // NoOpponentsSelected and NoSnow show a plain message with only the close button
            // active.
            case Type.NoOpponentsSelected:
                titleLabel.text = "oops";
                captionLabel.TextComponent.enabled = true;
                captionLabel.text = "please_select_opponent";
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(true);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(false);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
                break;
            case Type.UpdateAvailable:
                // Requires both loaded user data and loaded localization data, as this prompt can
                // appear at startup before either is ready; otherwise English literals are written
                // straight to the Text components.
                if (ParseManager.user.isDataLoaded && LocalizationManager.Instance.CurrentData != null)
                {
                    titleLabel.text = "update_available";
                    captionLabel.text = "want_to_update";
                    okText.text = "yes";
                }
                else
                {
                    titleLabel.TextComponent.text = "Update Available";
                    captionLabel.TextComponent.text = "There is a new version for Springfield Mania do you want to update?";
                    okText.TextComponent.text = "Yes";
                }
                captionLabel.TextComponent.enabled = true;
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = true;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(false);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(true);

                okText.TextComponent.enabled = true;
                // Set false directly rather than by negation; the result is the same, since okText
                // is enabled just above.
                getMoreText.TextComponent.enabled = false;
                break;
            case Type.NoSnow:
                titleLabel.text = "oops";
                captionLabel.TextComponent.enabled = true;
                captionLabel.text = "no_snow";
                bigCaptionLabel.TextComponent.enabled = false;

                image.enabled = false;
                image.sprite = alertIcon;

                closeButton.gameObject.SetActive(true);
                loginButton.gameObject.SetActive(false);
                confirmButton.gameObject.SetActive(false);

                okText.TextComponent.enabled = true;
                getMoreText.TextComponent.enabled = !okText.TextComponent.enabled;
                break;
			// Values outside the enum, such as an integer cast to Type, throw before any sound
			// plays or the popup appears.
			default:
				throw new ArgumentOutOfRangeException();
		}

		// play sound
		switch (confirmType)
		{
			// Every type except the five success results and LoginWarning plays the error clip,
			// including the update and cancel prompts.
			case Type.NoCoins:
			case Type.NoHints:
            case Type.FacebookFailed:
            case Type.NetworkFailed:
            case Type.LoginToShare:
            case Type.LoginToInviteFriends:
            case Type.Reload:
            case Type.OnChallengeCancel:
            case Type.NoDonuts:
			case Type.UsersInRecovery:
	        case Type.OnExistingChallengeCancel:
            case Type.OnExistingChallengeCancelError:
	        case Type.NoOpponentsSelected:
	        case Type.UpdateAvailable:
            case Type.NoSnow:
				SoundManager.PlaySound(SoundClip.Error);
				break;
			case Type.PurchaseSuccess:
			case Type.RestoreSuccess:
			case Type.FacebookSuccess:
			case Type.SharingSuccess:
            case Type.ReloadNotification:
				// Success results reuse the HintUsed clip.
				SoundManager.PlaySound(SoundClip.HintUsed);
				break;
			// LoginWarning is the only type shown without a sound.
			case Type.LoginWarning:
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		// display
		base.Show(showBlackout);
	}

	/// <summary>
	/// Runs the confirm action for confirmType, then hides the popup unless the type is
	/// UpdateAvailable.
	/// </summary>
	public override void OnConfirmButtonPressed()
	{
		switch (confirmType)
		{
			case Type.NoCoins:
				// Opens the shop first; this popup is still hidden afterwards by the Hide call
				// below.
				manager.PopupShow(PopupType.CoinShop);
				break;
			case Type.NoDonuts:
				manager.PopupShow(PopupType.DonutsShop);
				break;
			case Type.NoHints:
				manager.PopupShow(PopupType.HintShop);
				break;
			case Type.PurchaseSuccess:
				break;
			case Type.RestoreSuccess:
				break;
			case Type.FacebookSuccess:
				break;
			case Type.FacebookFailed:
				break;
			case Type.NetworkFailed:
				break;
			case Type.LoginWarning:
				// All three login prompts route to the same GameController login handler, looked
				// up in the scene on each press.
				FindObjectOfType<GameController>().OnLoginButtonPressed();
				break;
			case Type.LoginToShare:
				FindObjectOfType<GameController>().OnLoginButtonPressed();
				break;
			case Type.LoginToInviteFriends:
				FindObjectOfType<GameController>().OnLoginButtonPressed();
				break;
			case Type.SharingSuccess:
				break;
			case Type.Reload:
                // Stored rather than run now: Hide below starts hiding, and the reload waits in
                // OnHideCompleteCallback for the base popup's hide to complete.
                OnHideCompleteCallback = () =>
                {
                    FindObjectOfType<GameController>().ReloadGame();
                };
				break;
            case Type.OnChallengeCancel:
                ChallengeController.Instance.OnChallengeCancel();
                break;
            case Type.OnExistingChallengeCancel:
                // Runs the handler the caller placed in OnConfirm, or the default no-op if none
                // was assigned.
                OnConfirm();
                break;
            case Type.OnExistingChallengeCancelError:
                break;
            case Type.NoOpponentsSelected:
                break;
            case Type.UpdateAvailable:
                // If no SplashSelector is in the scene, confirming does nothing and the popup
                // stays open.
                SplashSelector splashSelector = FindObjectOfType<SplashSelector>();
                if (splashSelector != null)
                {
                    splashSelector.UpdateApplication();
                }
                break;
            case Type.NoSnow:
                break;
			default:
				throw new ArgumentOutOfRangeException();
		}

        // UpdateAvailable stays on screen after confirm, and Show hides its close button; every
        // other type hides here.
        if (confirmType != Type.UpdateAvailable)
        {
            Hide();
        }
	}

    /// <summary>
    /// Runs and clears the one-shot OnClose handler, then performs the base close.
    /// </summary>
    public override void OnCloseButtonPressed()
    {
        // If a caller set OnClose to null, nothing runs and it stays null.
        if (OnClose != null)
        {
            OnClose();
            // Reset before the base close so a handler fires only for the close it was set for.
            OnClose = () => { return; };
        }
        base.OnCloseButtonPressed();
    }
}
