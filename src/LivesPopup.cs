/*
 * Lives popup that shows current lives as heart toggles, the countdown to the next life, and a
 * title and button panel chosen by the static reason. Show applies the reason and resets the
 * reward-ad button, then Update refreshes the timer and hearts every frame. Confirm buys a refill
 * when the refill text is shown and otherwise closes; a watched reward ad grants one life and
 * locks its button for a short countdown. Hiding resets reason to GetMoreLives and releases
 * pending lives on LivesCounter.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Localization;

public class LivesPopup : Popup
{
    //TIMINGS
    private const float _showRewardTime = 0.0f;
    /// <summary>
    /// Seconds the reward button stays locked once a paid-out ad is closed.
    /// </summary>
    private const float _rewardResetTime = 5.0f;

    public RectTransform singleButtonPanel;

    public RectTransform doubleButtonPanel;

    public Button RewardButton;

    public RectTransform RewardContainer;
    public Graphic[] RewardButtonGraphics;
    public Material GrayscaleMaterial;
    public GameObject RewardTimerContainer;
    public Text RewardTimer;

    public Toggle[] hearts;
    public Toggle[] fiveHearts;

    private int _maxLivesPrevious;

    private bool _refillPurchased;

    public LocalizedText titleLabel;

    public Text singleFullText;
    public Text singleUntilFullText;
    public Text singleRemainingTime;
    public Text doubleFullText;
    public Text doubleUntilFullText;
    public Text doubleRemainingTime;

    public Text rechargeText;
    public Text continueText;

    /// <summary>
    /// Position of the reward label while the countdown is shown beside it.
    /// </summary>
    private Vector2 _rewardTextPosWithTimer = new Vector2(-50, 0);

    public enum ShowReason
    {
        GetMoreLives,
        LostLife,
        OutOfLives
    };

    /// <summary>
    /// Set by callers before Show; OnHideComplete resets it to GetMoreLives.
    /// </summary>
    public static ShowReason reason;

    public static bool lostLife = false;

    /// <summary>
    /// Last countdown value seen by UpdateTimer, reset to 9000 on each Show; a reading above it
    /// means the countdown started over.
    /// </summary>
    protected int prevTime = 9000;
    private bool _isResettingReward = false;

    public Toggle[] Hearts
    {
        // With five max lives the five-heart row is used, otherwise the hearts array.
        get { return (LivesCounter.MaxLives == 5) ? fiveHearts : hearts; }
    }

    #region Abstract methods

    #region Overrides
    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);
        CheckLives();

        prevTime = 9000;
        _refillPurchased = false;
        if (RewardButton != null)
        {
            RewardButton.interactable = true;
            foreach (var graphic in RewardButtonGraphics)
            {
                graphic.material = graphic.defaultMaterial;
            }
            RewardTimerContainer.SetActive(false);
            RewardContainer.anchoredPosition = Vector2.zero;
        }
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();
    }

    public override void Hide()
    {
        base.Hide();
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();

        reason = ShowReason.GetMoreLives;

        LivesCounter.Instance.ReleasePending();
    }

    #endregion

    protected void UpdateHearts()
    {

        for (int i = 0; i < Hearts.Length; i++)
        {
            // Hearts below CurrentLife are lit, or all of them once a refill is bought: with 2
            // lives, hearts 0 and 1 are on.
            Hearts[i].isOn = (i < LivesCounter.CurrentLife || _refillPurchased);
        }

        // Rows are swapped only when MaxLives changes; _maxLivesPrevious starts at 0, so the first
        // call with a positive MaxLives sets them. Each row is reached through its first toggle's
        // parent, so neither array may be empty.
        if (_maxLivesPrevious != LivesCounter.MaxLives)
        {
            _maxLivesPrevious = LivesCounter.MaxLives;
            if (_maxLivesPrevious == 5)
            {
                fiveHearts[0].transform.parent.gameObject.SetActive(true);
                hearts[0].transform.parent.gameObject.SetActive(false);

            }
            else
            {
                fiveHearts[0].transform.parent.gameObject.SetActive(false);
                hearts[0].transform.parent.gameObject.SetActive(true);
            }
        }
    }

    protected void UpdateTimer()
    {
        singleRemainingTime.text = LivesCounter.SecToMinutes(LivesCounter.CurrentTime);
        doubleRemainingTime.text = LivesCounter.SecToMinutes(LivesCounter.CurrentTime);

        // A countdown that rises, such as 3 then 1800 seconds, or one that reaches 0 means the
        // life count may have changed, so the title, panels and texts are checked again.
        if (LivesCounter.CurrentTime > prevTime || LivesCounter.CurrentTime == 0) CheckLives();
        prevTime = LivesCounter.CurrentTime;
    }

    protected void CheckTimer()
    {
        // At full lives, both panels show the "full" label in place of the countdown and the
        // "until full" text.
        if (LivesCounter.CurrentLife >= LivesCounter.MaxLives)
        {
            singleFullText.enabled = true;
            singleRemainingTime.enabled = false;
            singleUntilFullText.enabled = false;
            doubleFullText.enabled = true;
            doubleRemainingTime.enabled = false;
            doubleUntilFullText.enabled = false;
        }
        else
        {
            singleFullText.enabled = false;
            singleRemainingTime.enabled = true;
            singleUntilFullText.enabled = true;
            doubleFullText.enabled = false;
            doubleRemainingTime.enabled = true;
            doubleUntilFullText.enabled = true;
        }
    }

    protected void CheckLives()
    {

        // GetMoreLives uses the single-button panel and the other two reasons use the double
        // panel.
        switch (reason)
        {
            case ShowReason.GetMoreLives:
                titleLabel.text = "out_of_lives_more";
                singleButtonPanel.gameObject.SetActive(true);
                doubleButtonPanel.gameObject.SetActive(false);
                rechargeText.enabled = false;
                continueText.enabled = true;
                break;
            case ShowReason.LostLife:
                titleLabel.text = "out_of_lives_you_lost";
                singleButtonPanel.gameObject.SetActive(false);
                doubleButtonPanel.gameObject.SetActive(true);
                rechargeText.enabled = false;
                continueText.enabled = true;
                break;
            case ShowReason.OutOfLives:
                titleLabel.text = "out_of_lives_title";
                singleButtonPanel.gameObject.SetActive(false);
                doubleButtonPanel.gameObject.SetActive(true);
                rechargeText.enabled = true;
                continueText.enabled = false;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // The life count then overrides the texts the reason set: with lives left the refill text
        // is hidden and OutOfLives gets the "more" title; with none, LostLife gets the
        // out-of-lives title and the refill text is shown.
        if (LivesCounter.CurrentLife > 0)
        {
            if (reason == ShowReason.OutOfLives)
            {
                titleLabel.text = "out_of_lives_more";
            }
            rechargeText.enabled = false;
            continueText.enabled = true;
        }
        else
        {
            if (reason == ShowReason.LostLife)
            {
                titleLabel.text = "out_of_lives_title";
            }
            rechargeText.enabled = true;
            continueText.enabled = false;
        }

        UpdateHearts();
        CheckTimer();

    }

    public virtual void OnRequestButtonPressed()
    {
        manager.controller.OnLivesRequestPressed();
    }

    public override void OnConfirmButtonPressed()
    {
        // The refill text doubles as the mode: CheckLives enables it only when CurrentLife is 0,
        // so confirm then buys one LifeRefill and otherwise just closes.
        if (rechargeText.enabled)
        {
            StoreController.MakePurchase(PurchaseType.LifeRefill, 1);
        }
        else
        {
            OnCloseButtonPressed();
        }
    }

    public void OnRewardButtonPressed()
    {
        GameplayManager.instance.map.ShowRewardAd(true, OnRewardShown, OnRewardClosed);
    }

    private void OnRewardClosed()
    {
        // Only a paid-out ad sets _isResettingReward, so only then does closing it start the lock
        // countdown.
        if (_isResettingReward)
        {
            StartCoroutine(OnRewardTimerCount(_rewardResetTime));
        }
    }

    private void OnRewardShown(bool result)
    {
        // A paid-out ad adds one life, plays the coin sound a second later, greys out and locks
        // the reward button and shows the timer; the countdown itself starts in OnRewardClosed.
        if (result)
        {
            LivesCounter.AddLives(1, true, true);
            StartCoroutine(OnPlayRewardSound());
            RewardButton.interactable = false;
            foreach (var graphic in RewardButtonGraphics)
            {
                graphic.material = GrayscaleMaterial;
            }
            RewardTimerContainer.SetActive(true);
            RewardTimer.text = "4";
            RewardContainer.anchoredPosition = _rewardTextPosWithTimer;
            _isResettingReward = true;
        }

        // Reaching max lives closes the popup, whether or not this ad paid out.
        if (LivesCounter.CurrentLife >= LivesCounter.MaxLives)
        {
            OnCloseButtonPressed();
        }
    }


    private IEnumerator OnPlayRewardSound()
    {
        yield return new WaitForSeconds(1);
        SoundManager.PlaySound(SoundClip.CollectCoins);
    }

    private IEnumerator OnRewardTimerCount(float time)
    {
        float t = 0.0f;
        // Counts up by frame time, clamped at time, and shows the whole seconds left, truncated:
        // at t = 1.3 of 5 it shows 3. When t reaches time the loop ends and the button is
        // restored.
        while (t < time)
        {
            yield return null;
            t += Time.deltaTime;
            if (t > time) t = time;
            RewardTimer.text = ((int)(time - t)).ToString();
        }
        RewardButton.interactable = true;
        foreach (var g in RewardButtonGraphics)
        {
            g.material = g.defaultMaterial;
        }
        RewardTimerContainer.SetActive(false);
        RewardContainer.anchoredPosition = Vector2.zero;
        _isResettingReward = false;
    }

    public void OnRefillPurchase()
    {
        // UpdateHearts lights every heart until the next Show clears this flag.
        _refillPurchased = true;
    }

    #region Event handlers
    private void Update()
    {
        UpdateTimer();
        UpdateHearts();
    }
    #endregion

    #endregion
}
