using System.Collections;

using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;

using System;

using System.Linq;





/*

 * This class stores and updates all vehicles for current category.

 * It also sorts the vehicles for displaying them in the list.

 * 

 */



public class VehicleCategory : MonoBehaviour {

    // Localization components

    public Localization.LocalizedText nameLabel;

    public GridLayoutGroup list;

    public RectTransform root;

    public ToggleGroup group;



    public GameObject itemPrefab;

    public List<VehicleItem> items;



    public VehicleShopScreen popup;

    public ScrollRect scroller;



    /// <summary>
    /// Replaces any serialized list contents with an empty list.
    /// </summary>
    void Start() {

        items = new List<VehicleItem>();

    }



    /*

     * Creates list item for given vehicle entry and adds it to this category

    */

    public void AddItem(VehicleEntry entry) {

        GameObject go = Instantiate(itemPrefab);

        VehicleItem vehicleItem = go.GetComponent<VehicleItem>();



        if (go == null || vehicleItem == null) {

            return;

        }



        // to make new element actually a child to vehicleCategory "content" in shop scene

        go.transform.SetParent(list.transform);

        // Each new item goes first; SortItems sets the final order.
        go.transform.SetAsFirstSibling();

        go.transform.localScale = Vector3.one;

        go.transform.localPosition = Vector3.zero;



        // this is to correctly set the group for all Toggles in vehicleCategory

        vehicleItem.background.group = group;

        vehicleItem.category = this;

        vehicleItem.nameLabel.text = entry.name;

        vehicleItem.id = entry.id;

        vehicleItem.vehicleImage.sprite = entry.imageDown;

        // "N0" formats with group separators and no decimals in the current culture, for example
        // 12500 as "12,500".
        vehicleItem.costCaption.text = entry.cost.ToString("N0");

        vehicleItem.entry = entry;

        if (entry.id == "a_spaceship" || entry.id == "a_hotairballoon") {

            vehicleItem.ShowHardcodedShadows(entry.id);

        }

        items.Add(vehicleItem);

    }



    /*

     * Keeps the list horizontally anchored at zero every frame

     */

    public IEnumerator StayInPlace() {

        // Never ends on its own and runs until the coroutine is stopped or its host is disabled.
        // Only x is reset, so the vertical scroll position is kept.
        while (true) {

            (list.transform as RectTransform).anchoredPosition = new Vector2(0, (list.transform as RectTransform).anchoredPosition.y);

            yield return new WaitForEndOfFrame();

        }

    }



    public void UpdateItems() {

        // OnShowStarted must run first. It turns a recent unlock into an unlockDate of now, which
        // isNew reads below, so such an item counts as new for one day.
        for (int i = 0; i < items.Count; i++) {

            items[i].OnShowStarted();

        }



        var brokenVehicles = ParseManager.user.GetBrokenVehicles();

        for (int i = 0; i < items.Count; i++) {

            items[i].isBought = items[i].entry.isPurchased || (items[i].entry.cost == 0 && items[i].entry.unlockLevel <= 0);

            items[i].isLocked = popup.manager.map.currentLevel < items[i].entry.unlockLevel;

            items[i].isNew = !items[i].isBought && (DateTime.Now - items[i].entry.unlockDate).TotalDays < 1;



            // The real-money price is only fetched for locked vehicles that are not yet bought.
            if (items[i].isLocked && !items[i].isBought) {

                items[i].purchaseInappCost.text = StoreController.GetPriceForPurchase(PurchaseType.Vehicle, 0, items[i].id);

            }



            var broken = brokenVehicles.FirstOrDefault(v => v.VehicleId == items[i].entry.id);

            if (broken != null) {

                // Compares the remaining seconds against the full duration: 150 left of 600 gives
                // progress 0.75. A RecoveryTime in the past clears the broken state.
                var totalSeconds = (float)(broken.RecoveryTime - ParseUserData.Now()).TotalSeconds;

                if (totalSeconds < 0) {

                    items[i].isBroken = false;

                    totalSeconds = 0;

                } else {

                    var progress = 1.0f - totalSeconds / broken.RecoveryDurationSeconds;

                    items[i].Progress.ShowProgress(progress, progress);

                    items[i].isBroken = true;

                }

            } else {

                items[i].isBroken = false;

            }

        }



        SortItems();

    }



    /*

     * Sorting for proper position of vehicles

    */

    public void SortItems() {

        // List.Sort is unstable, so items with equal costs may swap places.
        items.Sort(delegate (VehicleItem i1, VehicleItem i2) {

            return i1.entry.cost.CompareTo(i2.entry.cost);

        });



        // first we order items by cost, the most expensive one ends up as the first sibling

        for (int i = 0; i < items.Count; i++) {

            items[i].transform.SetAsFirstSibling();

        }



        // then we move recently unlocked items to the end but save original order between these

        for (int i = 0; i < items.Count; i++) {

            // New items end up last, in ascending cost. Costs 100 (new), 500 and 1000 (new) end as
            // 500, 100, 1000.
            if (items[i].isNew) {

                items[i].transform.SetAsLastSibling();

            }

        }

    }



    /// <summary>
    /// Reads the one-shot flag, which OnShowStarted clears, so this returns false once UpdateItems
    /// has run for these items.
    /// </summary>
    public bool HasNewItems() {

        for (int i = 0; i < items.Count; i++) {

            if (items[i].entry.isRecentlyUnlocked) {

                return true;

            }

        }

        return false;

    }



}
