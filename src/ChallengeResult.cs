/*
 * Presents the outcome of a finished challenge in one of four forms, picked by the static
 * ResultType together with the challenge given to SetChallenge before Show. Show resolves the
 * challenger and the opponent ParseObjects, either from the challenge itself or by ObjectId from
 * VehicleDatabase. It then activates the matching layout, builds the message through
 * ChallengeController.BuildMessage from a localized template, sets the title and plays a success
 * or error sound. Once the show animation completes, OnShowComplete counts the reward numbers up
 * from zero for the two success types. Hiding the popup fires the static OnPopupClose callback.
 */
#region using

using System;
using DG.Tweening;
#pragma warning disable 618
using Parse;
using Localization;
using UnityEngine;
using UnityEngine.UI;

#endregion




public class ChallengeResult : Popup
{
    public enum Type
    {
        OpponentSuccess,
        OpponentFail,
        ChallengerSuccess,
        ChallengerFail
    }

    /// <summary>
    /// Starts as an empty lambda, so the Invoke in OnPopupHidden works when nothing has been
    /// assigned. Assigning null would make that call throw.
    /// </summary>
    public static System.Action OnPopupClose = () => { };

    #region Inspector variables

    public LocalizedText Title;

    public GameObject OpponentSuccessLayout;
    public Text CoinsRewardText;
    public Text HintsRewardText;
    public Text DonutsRewardText;
    public LocalizedText OpponentSuccesTextComponent;
    public string OpponentSuccesText = "You avoided missile from {c}";
    public string OpponentSuccesStringId = "opponent_challenge_success_x";

    public GameObject ChallengerSuccessLayout;
    public Text ChallengerCoinsRewardText;
    public LocalizedText ChallengerSuccessTextComponent;
    public string ChallengerSuccessText = "Your missile strike on {o} was successful.";
    public string ChallengerSuccessStringId = "challenger_challenge_success_x";

    public GameObject FailLayout;
    public LocalizedText OpponentFailTextComponent;
    public string OpponentFailText = "You failed to avoid missile from {c}";
    public string OpponentFailStringId = "opponent_challenge_fail_x";

    public LocalizedText ChallengerFailTextComponent;
    public string ChallengerFailText = "Your missile strike on {o} was unsuccessful.";
    public string ChallengerFailStringId = "challenger_challenge_fail_x";

    #endregion

    #region Non inspector variables

    /// <summary>
    /// Set by the caller before Show. It drives both switches in Show and the choice of tweens in
    /// OnShowComplete.
    /// </summary>
    public static Type ResultType;

    /// <summary>
    /// Read by Show and OnShowComplete, so it must stay the same challenge until the reward tweens
    /// have started.
    /// </summary>
    private static Challenge _challenge;

    #endregion

    #region Public interface

    public static void SetChallenge(Challenge challenge)
    {
        _challenge = challenge;
    }

    public override void Show(bool showBlackout)
    {
        ParseObject challenger = null;
        ParseObject opponent = null;

        // When the pointer's data is not available, the user is looked up by ObjectId in
        // VehicleDatabase instead.
        if (_challenge.challenger.IsDataAvailable)
        {
            challenger = _challenge.challenger;
        }
        else
        {
            challenger = Singleton<VehicleDatabase>.Instance.GetDataForUser(_challenge.challenger.ObjectId);
        }

        if (_challenge.opponent.IsDataAvailable)
        {
            opponent = _challenge.opponent;
        }
        else
        {
            opponent = Singleton<VehicleDatabase>.Instance.GetDataForUser(_challenge.opponent.ObjectId);
        }

        // If either user cannot be resolved, the method returns before base.Show, so the popup is
        // not shown at all and no sound plays.
        if (opponent == null || challenger == null)
        {
            return;
        }

        bool isFriend = false;

        // isFriend is true only when both the opponent and the challenger pass IsFriend. It is
        // handed to BuildMessage for each result type.
        if (Singleton<VehicleDatabase>.Instance.IsFriend(opponent) && Singleton<VehicleDatabase>.Instance.IsFriend(challenger))
        {
            isFriend = true;
        }

        switch (ResultType)
        {
            case Type.OpponentSuccess:
                OpponentSuccessLayout.SetActive(true);
                ChallengerSuccessLayout.SetActive(false);
                OpponentSuccesTextComponent.TextComponent.text = Singleton<ChallengeController>.Instance.BuildMessage(challenger, opponent, Singleton<LocalizationManager>.Instance.GetLocalizedString(OpponentSuccesStringId), isFriend);
                FailLayout.SetActive(false);

                Title.text = "congratulations_e";

                // The counters are reset to "0" here so each showing starts from zero.
                // OnShowComplete then animates them up to the challenge rewards.
                CoinsRewardText.text = "0";
                HintsRewardText.text = "0";
                DonutsRewardText.text = "0";
                break;
            case Type.ChallengerSuccess:
                OpponentSuccessLayout.SetActive(false);
                ChallengerSuccessLayout.SetActive(true);
                ChallengerSuccessTextComponent.TextComponent.text = Singleton<ChallengeController>.Instance.BuildMessage(challenger, opponent, Singleton<LocalizationManager>.Instance.GetLocalizedString(ChallengerSuccessStringId), isFriend);
                FailLayout.SetActive(false);

                Title.text = "congratulations_e";

                // Only the coin counter exists in the challenger success layout.
                ChallengerCoinsRewardText.text = "0";
                break;
            case Type.OpponentFail:
                OpponentSuccessLayout.SetActive(false);
                ChallengerSuccessLayout.SetActive(false);
                OpponentFailTextComponent.TextComponent.text = Singleton<ChallengeController>.Instance.BuildMessage(challenger, opponent, Singleton<LocalizationManager>.Instance.GetLocalizedString(OpponentFailStringId), isFriend);
                FailLayout.SetActive(true);

                Title.text = "oops";
                break;
            case Type.ChallengerFail:
                OpponentSuccessLayout.SetActive(false);
                ChallengerSuccessLayout.SetActive(false);
                ChallengerFailTextComponent.TextComponent.text = Singleton<ChallengeController>.Instance.BuildMessage(challenger, opponent, Singleton<LocalizationManager>.Instance.GetLocalizedString(ChallengerFailStringId), isFriend);
                FailLayout.SetActive(true);

                Title.text = "oops";
                break;
            default:
                // Unreachable for the four declared values. It is thrown only if ResultType holds
                // a value cast from outside the enum.
                throw new ArgumentOutOfRangeException();
        }

        // A separate switch picks the sound. Both switches run before base.Show, so content and
        // sound are ready as the popup appears.
        switch (ResultType)
        {
            case Type.OpponentFail:
            case Type.ChallengerFail:
                SoundManager.PlaySound(SoundClip.Error, false, false, 1);
                break;
            case Type.OpponentSuccess:
            case Type.ChallengerSuccess:
                SoundManager.PlaySound(SoundClip.HintUsed, false, false, 1);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        base.Show(showBlackout);
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        if (ResultType == Type.OpponentSuccess)
        {
            // Tweens a float from 0 to the reward over one second with OutSine, truncating it to
            // int on each update. For a reward of 50, a midway value of 37.6 shows "37". The
            // CollectCoins sound is attached only to this coin tween's OnStart.
            DOTween.To(x => { CoinsRewardText.text = ((int) x).ToString(); }, 0f, _challenge.coinsReward, 1f).SetEase(Ease.OutSine).OnStart(() =>
            {
                SoundManager.PlaySound(SoundClip.CollectCoins, false, false, 1);
            });
            DOTween.To(x => { HintsRewardText.text = ((int) x).ToString(); }, 0f, _challenge.hintsReward, 1f).SetEase(Ease.OutSine);
            DOTween.To(x => { DonutsRewardText.text = ((int) x).ToString(); }, 0f, _challenge.donutsReward, 1f).SetEase(Ease.OutSine);
        }
        else if (ResultType == Type.ChallengerSuccess)
        {
            // The challenger success case animates coins only. The two fail types get no tweens
            // and keep the text Show left.
            DOTween.To(x => { ChallengerCoinsRewardText.text = ((int) x).ToString(); }, 0f, _challenge.coinsReward, 1f).SetEase(Ease.OutSine).OnStart(() =>
            {
                SoundManager.PlaySound(SoundClip.CollectCoins, false, false, 1);
            });
        }
    }

    protected override void OnPopupHidden()
    {
        // The callback runs before the base hidden handling.
        OnPopupClose.Invoke();

        base.OnPopupHidden();
    }

    #endregion
}
