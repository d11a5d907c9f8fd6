/*
 * Shows a connecting indicator: once shown, the image pulses in alpha and the dots label cycles
 * through one, two, three and no dots. Both animations are stopped and reset when the popup
 * finishes hiding.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Shows an animated connecting indicator.
/// </summary>
public class ConnectionPopup : Popup
{
    public Image connectionImage;
    public Text connectionLabel;
    public Text dotsLabel;
    public float fadeTime = 1.0f;
    public float dotTime = 0.25f;

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);
        connectionImage.color = new Color(1, 1, 1, 1);
        dotsLabel.text = ".";
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        // Fades to 0.35 alpha and back, yoyoing for up to 10000 loops.
        connectionImage.DOFade(0.35f, fadeTime).SetLoops(10000, LoopType.Yoyo).SetEase(Ease.Linear);
        dotsLabel.DOText("..", 0.05f).SetDelay(dotTime).OnComplete(ChangeText);
    }

    protected void ChangeText()
    {
        string newString = dotsLabel.text;
        // "..." gives 4, which wraps to 0 and empties the label; an empty label then gives "."
        // again.
        int length = newString.Length + 1;
        if (length > 3)
        {
            length = 0;
        }
        newString = string.Empty;
        for (int i = 0; i < length; ++i)
        {
            newString += '.';
        }
        dotsLabel.DOText(newString, 0.05f).SetDelay(dotTime).OnComplete(ChangeText);
    }

    protected override void OnHideComplete()
    {
        base.OnHideComplete();

        // DOKill(false) stops the tweens without completing them, which ends the self-rescheduling
        // ChangeText chain.
        dotsLabel.DOKill(false);
        connectionImage.DOKill(false);

        dotsLabel.text = ".";
        connectionImage.color = new Color(1, 1, 1, 1);
    }
}
