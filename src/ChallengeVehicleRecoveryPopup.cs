/*
 * Handles a broken selected vehicle: it shows the donut price for a full recovery, and confirm
 * asks ChallengeController to restore the vehicle. The reward button plays a rewarded ad. On
 * success it grants one donut, then either closes the popup when the donuts now suffice for
 * recovery, or greys out the button and counts down before it can be used again. Two flags link
 * the ad callbacks to later events: one starts the countdown when the ad closes, the other opens a
 * follow-up popup after hiding completes. Show resets both flags and the button state.
 */
#region using

using System.Collections;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ChallengeVehicleRecoveryPopup : Popup
{
    /// <summary>
    /// Set by OnRewardShown when the button is locked. OnRewardClosed reads it to start the
    /// countdown, and the countdown's end or the next Show clears it.
    /// </summary>
    private bool _isResettingReward = false;
    /// <summary>
    /// Set when a reward made the donuts sufficient. OnHideComplete then opens
    /// ShowChallengeVehicleRecoveryFBPopup.
    /// </summary>
    private bool _showFBPopupFlag = false;
    /// <summary>
    /// The reward content is shifted left by 50 while the timer is visible and returned to zero
    /// afterwards.
    /// </summary>
    private Vector2 _rewardTextPosWithTimer = new Vector2(-50f, 0f);

    private const float _showRewardTime = 0f;
    private const float _rewardResetTime = 5;

    public Localization.LocalizedText DonutsText;

    public Button RewardButton;

    public RectTransform RewardContainer;

    public Graphic[] RewardButtonGraphics;

    public Material GrayscaleMaterial;

    public GameObject RewardTimerContainer;

    public Text RewardTimer;

    public override void Show(bool showBlackout)
    {
        _showFBPopupFlag = false;
        _isResettingReward = false;

        // The label is first set with an empty value, so it still has text when no broken vehicle
        // is found for "selectedVehicle". Otherwise it is overwritten with the recovery price.
        DonutsText.ReplaceAndLocalize("full_recovery", string.Empty);

        ParseUserData.BrokenVehicle recoveredVehicle = ParseManager.user.GetBrokenVehicle(ParseManager.user.userData, ParseManager.user.GetData<string>("selectedVehicle"));

        if (recoveredVehicle != null)
        {
            DonutsText.ReplaceAndLocalize("full_recovery", recoveredVehicle.RecoveryDonutsPrice.ToString());
        }

        SoundManager.PlaySound(SoundClip.Error);

        // FREE DONUTS
        if (RewardButton != null)
        {
            // Restores the button to usable in case the previous showing left it locked. Inside
            // this block, RewardButtonGraphics, RewardTimerContainer and RewardContainer are
            // assumed to be assigned.
            RewardButton.interactable = true;

            //restore regular material
            foreach (Graphic g in RewardButtonGraphics)
            {
                g.material = g.defaultMaterial;
            }

            RewardTimerContainer.SetActive(false);
            RewardContainer.anchoredPosition = Vector2.zero;
        }

        base.Show(showBlackout);
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();

        if (_showFBPopupFlag)
        {
            GameplayManager.instance.map.ShowChallengeVehicleRecoveryFBPopup();
        }
    }

    public override void OnConfirmButtonPressed()
    {
		Singleton<ChallengeController>.Instance.RestoreVehicle();
        Hide();
    }

    public override void OnCloseButtonPressed()
    {
        base.OnCloseButtonPressed();
    }

	public void OnRewardButtonPressed()
	{
		// The countdown starts only if OnRewardShown has already set _isResettingReward when the
		// close callback runs.
		GameplayManager.instance.map.ShowRewardAd(false, OnRewardShown, OnRewardClosed);
	}

    private void OnRewardClosed()
    {
        if (_isResettingReward)
        {
            StartCoroutine(OnRewardTimerCount(_rewardResetTime));
        }
    }

    private void OnRewardShown(bool result)
    {
        if (result)
        {
            Debug.Log ("GIVE DONUT");
            // Grants the donut and refreshes the local inventory before CheckDonutsForRecovery, so
            // the check sees the new balance.
            StoreController.GiveDonuts(1);
            StoreInventory.RefreshLocalInventory();

            if (GameplayManager.instance.map.CheckDonutsForRecovery())
            {
                Debug.Log ("CLOSE RECOVERY WINDOW");

				// The flag is set after the close call and is read only in OnHideComplete.
				OnCloseButtonPressed();

                _showFBPopupFlag = true;
            }
            else
            {
                Debug.Log ("ACTIVATE REWARD RELOAD TIMER");

                RewardButton.interactable = false;

                //grayscale material
                foreach (Graphic g in RewardButtonGraphics)
                {
                    g.material = GrayscaleMaterial;
                }

                RewardTimerContainer.SetActive(true);
                // Initial countdown text, shown until the coroutine's first frame overwrites it.
                RewardTimer.text = "4";
                RewardContainer.anchoredPosition = _rewardTextPosWithTimer;

                _isResettingReward = true;
            }
        }
    }

    /// <summary>
    /// Adds Time.deltaTime each frame and clamps t to time, then shows the whole seconds left. With
    /// time 5 and t 1.3, it shows (int)3.7 = "3", and it reaches "0" on the last frame. After the
    /// loop it undoes every change OnRewardShown made to the button.
    /// </summary>
    private IEnumerator OnRewardTimerCount(float time)
    {
        float t = 0;

        while (t < time)
        {
            yield return null;
            t += Time.deltaTime;

            if (t > time)
            {
                t = time;
            }

            RewardTimer.text = ((int)(time - t)).ToString();
        }

        RewardButton.interactable = true;

        //restore regular material
        foreach (Graphic g in RewardButtonGraphics)
        {
            g.material = g.defaultMaterial;
        }

        RewardTimerContainer.SetActive(false);
        RewardContainer.anchoredPosition = Vector2.zero;

        _isResettingReward = false;
    }
}
