/*
 * Lists challenge presets as toggle items in a horizontal scroll view. Show adds one prefab copy
 * per preset to ItemsList, and OnShowComplete runs once the grow tween ends to reset the scroll to
 * its left edge and enable horizontal scrolling. Closing the popup also cancels the challenge
 * through the challenge controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissileShop : Popup
{
    public ToggleGroup Group;
    public GameObject ItemPrefab;
    public RectTransform ItemsList;
    public ScrollRect Scroller;

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);
        
        // Presets are added in order, but each one goes to the front, so presets A, B, C end up
        // listed as C, B, A.
        var challenges = ChallengeController.Instance.Challenges.ChallengePresets;
        foreach (var challenge in challenges)
        {
            AddItem(challenge);
        }
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();
        
        Scroller.horizontalNormalizedPosition = 0;
        Scroller.horizontal = true;
    }

    public override void Hide()
    {
        base.Hide();
    }

    public void AddItem(ChallengePreset challenge)
    {
        var missile = Instantiate(ItemPrefab);
        var missileTrans = missile.transform as RectTransform;
        var itemMissile = missile.GetComponent<MissileItem>();
        if (missile == null || itemMissile == null)
        {
            return;
        }

        missileTrans.SetParent(ItemsList);
        missileTrans.SetAsFirstSibling();
        missileTrans.localScale = Vector3.one;
        missileTrans.localPosition = Vector3.zero;

        itemMissile.ItemToggle.group = Group;
        itemMissile.NameLabel.text = challenge.Name;
        itemMissile.Picture.sprite = challenge.Picture3;
        // N0 adds group separators and drops decimals, so in an English culture a price of 12500
        // shows as 12,500.
        itemMissile.CostLabel.text = challenge.CoinsPrice.ToString("N0");
        itemMissile.ItemChallenge = challenge;
    }

    public void OnItemPressed(MissileItem item)
    {
    }

    public override void OnCloseButtonPressed()
    {
        base.OnCloseButtonPressed();
        
        ChallengeController.Instance.OnChallengeCancel();
    }
}
