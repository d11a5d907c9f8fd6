using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MissileItem : MonoBehaviour
{

    /// <summary>
    /// The image for the missile background.
    /// </summary>
    public Image Background;

    /// <summary>
    /// The image for the missile picture.
    /// </summary>
    public Image Picture;

    /// <summary>
    /// The missile toggle.
    /// </summary>
    public Toggle ItemToggle;

    /// <summary>
    /// The missile price text.
    /// </summary>
    public Text CostLabel;

    /// <summary>
    /// The missile name text.
    /// </summary>
    public Text NameLabel;

    /// <summary>
    /// The material used when the missile is not unlocked.
    /// </summary>
    public Material LockedMaterial;

    /// <summary>
    /// Set from code, not in the Inspector; it is passed to the challenge controller on every
    /// press.
    /// </summary>
    [HideInInspector]
    public ChallengePreset ItemChallenge;

    public MissileShop Parent;

    /// <summary>
    /// Change the ButtonBackground color when toggle is chosen.
    /// </summary>
    public void OnItemPressed()
    {
        // Fades the background out while selected and back in when cleared, at the toggle's own
        // fade speed.
        if (ItemToggle.isOn)
        {
            Background.DOFade(0f, ItemToggle.colors.fadeDuration);
        }
        else
        {
            Background.DOFade(1f, ItemToggle.colors.fadeDuration);
        }
        // The shop is told only if one is linked, but the challenge controller is told on every
        // press.
        if(Parent != null)
        {
            Parent.OnItemPressed(this);
        }
        ChallengeController.Instance.OnchallengeItemSelected(ItemChallenge);
    }
}
