/*
 * Shows a pending challenge and counts down its time. The static setters store the challenge, the
 * challenger user, the time and the level, so they must be called before Show reads them. Show
 * fills in the picture, the name, the timer, the localized description, the rewards and the price
 * to avoid the challenge. While the manager's active challenge is running, Update keeps refreshing
 * the timer from ChallengeController. The confirm button starts the challenge through the
 * controller and the purchase button asks it to avoid the challenge for donuts.
 */
#region using

using System;
using DG.Tweening;
using Localization;
using Parse;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class ChallengeNewPopup : Popup
{
    #region Inspector variables

    public Image ChallengerPicture;
    public Text ChallengerName;
    public Text Timer;

    public LocalizedText Description;
    public string DescriptionText = "Get to level {x} before time expired to avoid missile.";
    public string DescriptionStringId = "new_challenge_desc";


    public Text HintsReward;
    public Text DonutsReward;
    public Text CoinsReward;

    public LocalizedText DonutsPriceToAvoid;
    public string DonutsAvoidText = "{x} To Avoid Missile";
    public string DonutsAvoidStringId = "price_to_avoid";

    #endregion

    #region Non inspector variables

    /// <summary>
    /// Static, so the values set before the popup opens are shared with whichever instance shows.
    /// Show dereferences _challenger and _challenge, so both must be set first.
    /// </summary>
    private static ParseObject _challenger;
    private static Challenge _challenge;
    private static int _challengeTime;
    private static int _challengeLevel;

    #endregion

    #region Public interface

    public static void SetChallenge(Challenge c)
    {
        _challenge = c;
    }

    public static void SetChallenger(ParseObject user)
    {
        _challenger = user;
    }

    public static void SetChallengeTime(int time)
    {
        _challengeTime = time;
    }

    public static void SetChallengeLevel(int level)
    {
        _challengeLevel = level;
    }

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);

        var username = _challenger.Get<string>("playerFacebookId");

        if (string.IsNullOrEmpty(username) || username == "N/A")
        {
            username = _challenge.ObjectId;
        }

        ChallengerPicture.sprite = _challenge.GetChallengerPicture();

        ChallengerName.text = Singleton<VehicleDatabase>.Instance.GetNameForUser(_challenger);

        {
            int time;

            // Shows the live countdown when the manager's challenge is running and the stored
            // _challengeTime otherwise. ActiveChallenge must be non-null at this point, because
            // this reads its status directly.
            if (Singleton<ChallengeController>.Instance.Manager.ActiveChallenge.status == Challenge.ChallengeStatus.Active)
            {
                time = (int) Singleton<ChallengeController>.Instance.Manager.ChallengeTimer;
            }
            else
            {
                time = _challengeTime;
            }

            // The whole seconds become a TimeSpan and only Minutes and Seconds are printed, so
            // hours are dropped. For example, 3725 seconds is 1h 2m 5s and shows as "02:05".
            var ts = new TimeSpan(0, 0, time);

            Timer.text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
        }

        // The level is shown 1-based: a stored _challengeLevel of 4 gives "5". The raw default
        // text is written first, then ReplaceAndLocalize fills the same placeholder by string id.
        Description.TextComponent.text = DescriptionText.Replace("{x}", (_challengeLevel + 1).ToString());

        Description.ReplaceAndLocalize(DescriptionStringId, (_challengeLevel + 1).ToString());

        HintsReward.text = _challenge.hintsReward.ToString();
        DonutsReward.text = _challenge.donutsReward.ToString();
        CoinsReward.text = _challenge.coinsReward.ToString();


        // Same two-step pattern as the description, with the challenge's avoidDonutsPrice as the
        // value.
        DonutsPriceToAvoid.TextComponent.text = DonutsAvoidText.Replace("{x}", _challenge.avoidDonutsPrice.ToString());
        DonutsPriceToAvoid.ReplaceAndLocalize(DonutsAvoidStringId, _challenge.avoidDonutsPrice.ToString());

        // With no sprite, the whole picture object is hidden instead of showing an empty Image.
        if (ChallengerPicture.sprite == null)
        {
            ChallengerPicture.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Notifies the controller before hiding, so the challenge starts even if hiding is animated.
    /// </summary>
    public override void OnConfirmButtonPressed()
    {
        Singleton<ChallengeController>.Instance.OnChallengeStart();
        Hide();
    }

    public void OnPurchaseButtonPressed()
    {
        Singleton<ChallengeController>.Instance.OnChallengeAvoidForDonuts();
    }

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Runs every frame, but the text changes only while an active challenge exists and its status
    /// is Active. Otherwise the timer keeps whatever Show wrote.
    /// </summary>
    private void Update()
    {
        if (Singleton<ChallengeController>.Instance.Manager.ActiveChallenge != null && Singleton<ChallengeController>.Instance.Manager.ActiveChallenge.status == Challenge.ChallengeStatus.Active)
        {
            {
                var time = (int) Singleton<ChallengeController>.Instance.Manager.ChallengeTimer;
                var ts = new TimeSpan(0, 0, time);
                Timer.text = ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
            }
        }
    }

    #endregion
}
