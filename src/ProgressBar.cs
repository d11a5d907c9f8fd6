/*
 * Animates an Image's fill amount, and an optional percentage text, from a previous value to a new
 * value over Duration seconds using two DOTween tweens that share the same delay. The shorter
 * overloads pass an empty callback and zero delay.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public Image ProgressImage;
    public Text ProgressText;
    public float Duration;

    public void ShowProgress(float newValue, float previousValue)
    {
        ShowProgress(newValue, previousValue, () => { }, 0f);
    }

    public void ShowProgress(float newValue, float previousValue, System.Action onComplete)
    {
        ShowProgress(newValue, previousValue, onComplete, 0f);
    }

    public void ShowProgress(float newValue, float previousValue, System.Action onComplete, float delay)
    {
        // Both values are clamped to 0..1, so 1.4 animates to a full bar.
        newValue = Mathf.Clamp01(newValue);
        previousValue = Mathf.Clamp01(previousValue);
        DOTween.To(x =>
        {
            ProgressImage.fillAmount = x;
        }, previousValue, newValue, Duration).SetDelay(delay).OnComplete(() =>
        {
            onComplete();
        });

        if (ProgressText == null)
        {
            return;
        }
        DOTween.To(x =>
        {
            // The percentage truncates rather than rounds, so 0.456 shows "45%".
            ProgressText.text = ((int) (x*100)).ToString() + "%";
        }, previousValue, newValue, Duration).SetDelay(delay);
    }
}
