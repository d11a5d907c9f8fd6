using UnityEngine;

/// <summary>
/// Offers the full game purchase at the end of the demo.
/// </summary>
public class EndOfDemoPopup : Popup
{
    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);
    }

    public void OnBuyPressed()
    {
        // Starts the purchase and closes at once without waiting for the store result.
        StoreController.MakePurchase(PurchaseType.NoADs, 1, string.Empty);
        OnCloseButtonPressed();
    }
}
