using Localization;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Shows the daily reward for each day.
/// </summary>
public partial class DailyPopup : Popup
{
    /// <summary>
    /// Static and read in OnShowComplete, so it must be set before the popup is shown.
    /// </summary>
    public static int day;
    public Text rewardCaption;
    public DailyItem[] items;
    public int[] rewards;

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);

        SoundManager.PlaySound(SoundClip.Notification);
        // If rewards has fewer entries than items, the remaining items keep their previous text
        // and an error is logged.
        for (int i = 0; i < items.Length; ++i)
        {
            if (i >= rewards.Length)
            {
                Debug.LogError("Not all the daily rewards are set");
                break;
            }
            items[i].title.text = rewards[i].ToString() + " " + LocalizationManager.Instance.GetLocalizedString("coins");
            // Day numbers are 1-based: items[0] shows day 1.
            items[i].caption.text = LocalizationManager.Instance.GetLocalizedString("day") + " " + (i + 1).ToString();
        }
    }

    protected override void OnShowComplete()
    {
        // Does not call base.OnShowComplete, so any base show-complete behaviour is skipped here.
        UpdateDay(day);
        FindObjectOfType<AddSoundToButtons>().AddSoundToAllButtons(this.gameObject);
    }

    /// <summary>
    /// Items before day (0-based) are dimmed as collected and today's item pulses. Today's reward
    /// is shown in rewardCaption and given as pending coins, which the manager releases once the
    /// last popup has closed.
    /// </summary>
    public void UpdateDay(int day)
    {
        for (int i = 0; i < items.Length; ++i)
        {
            float alpha = i < day ? 0.5f : 1f;
            items[i].title.color = new Color(items[i].title.color.r, items[i].title.color.g, items[i].title.color.b, alpha);
            items[i].caption.color = new Color(items[i].caption.color.r, items[i].caption.color.g, items[i].caption.color.b, alpha);
        }

        if (day < items.Length)
        {
            items[day].title.transform.DOScale(1.2f, 0.3f).SetLoops(2, LoopType.Yoyo);
        }

        if (day < rewards.Length)
        {
            rewardCaption.text = rewards[day].ToString() + " " + LocalizationManager.Instance.GetLocalizedString("coins");
            StoreController.GiveCoinsPending(rewards[day]);
        }
    }

}
