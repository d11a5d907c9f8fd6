using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MissileDetailPopup : Popup {

    /// <summary>
    /// The missile sprite.
    /// </summary>
    public Image MissilePicture;

    /// <summary>
    /// The missile name text.
    /// </summary>
    public Text MissileName;

    /// <summary>
    /// The challenge coins price text.
    /// </summary>
    public Text ChallengeCoinsPrice;

    /// <summary>
    /// The missile lives damage text.
    /// </summary>
    public Text ChallengeLivesDamage;

    /// <summary>
    /// The missile vehicle damage text.
    /// </summary>
    public Text ChallengeVehicleDamage;

    /// <summary>
    /// The challenge coins reward text.
    /// </summary>
    public Text ChallengeCoinsReward;

    /// <summary>
    /// Static so SetChallenge can be called before the pop-up exists; Show reads it, so it must be
    /// set first.
    /// </summary>
    private static ChallengePreset _challenge;

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);

        MissilePicture.sprite = _challenge.Picture;
        MissileName.text = _challenge.Name;
        ChallengeCoinsPrice.text = _challenge.CoinsPrice.ToString();
        ChallengeLivesDamage.text = _challenge.LivesDamage.ToString();
        // Whole minutes through integer division: 150 seconds shows as "2 mins".
        ChallengeVehicleDamage.text = (_challenge.VehicleDamageSeconds / 60).ToString() + " mins";
        ChallengeCoinsReward.text = _challenge.CoinsReward.ToString();
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();
    }

    public static void SetChallenge(ChallengePreset c)
    {
        _challenge = c;
    }

    public override void OnConfirmButtonPressed()
    {
        // Confirms whatever challenge was last set through SetChallenge.
        ChallengeController.Instance.OnChallengeSelectionConfirm(_challenge);
    }
}
