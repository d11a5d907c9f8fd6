using System;




using UnityEngine;

using UnityEngine.UI;

using DG.Tweening;

using Facebook.Unity;





/*

 * Class that stores all vehicle info. This is used in the "shop" scene to show all available and 

 * bought vehicles.

 * It contains all UiComponents for display and handles click events such as purchase, use and error.

 * 

 * Handles all states of vehicle: locked, open, unlocked, broken, new, not_broken 

 */

public class VehicleItem : MonoBehaviour {



    // id of parent vehicle entry

    public string id;

    // as list items contain some extra graphics - we need to store references to correct elements to change their visibility later

    public Image backgroundImage; // where to find: Component -> Image component in "background"

    public Image foregroundImage; // where to find: Component -> Image component in "lock_icon"

    public Image vehicleImage; // where to find: Component -> Image component in "image"



    public Image newLabel; // where to find: Component -> Image component in "new"

    public Image lockIcon;

    public Button purchaseButton;

    public Text purchaseCoinsCost; // where to find: Component -> Text component in "Text_Price" (to left)

    public Text purchaseInappCost;

    public Toggle background;

    public Text costCaption; // where to find: Component -> Text component in "Text_Price" (to right)

    public Image costIcon;

    public Text nameLabel;

    public VehicleCategory category; // parent category

    public VehicleEntry entry;





    /*

     * SpaceshipShadow and BalloonShadow activated only if vehicle is spaceship or air baloon

     * 

     */

    public Image SpaceshipShadow;

    public Image BalloonShadow;



    public Material LockedMaterial;



    public ProgressBar Progress;



    /*

     * Properties 

     * 

     * Update values on UI based on game state

     * 

     * 

     */

    [SerializeField]

    protected bool _broken;

    /// <summary>
    /// Serialized so the state is visible in the inspector. Edits made there bypass the setters and
    /// their UI changes.
    /// </summary>
    [SerializeField]

    protected bool _locked;

    [SerializeField]

    protected bool _bought;

    [SerializeField]

    protected bool _new;



    public MapLogic Map;



    /*

     * Broken means blocked until recovery time has passed

     */

    public bool isBroken {

        // Only the locked material is applied here. UpdateItems sets this last so that the broken
        // look wins.
        get { return _broken; }

        set {

            _broken = value;

            if(isBroken) {

                purchaseButton.gameObject.SetActive(false);

                nameLabel.enabled = false;

                Progress.gameObject.SetActive(true);

                vehicleImage.material = LockedMaterial;

            } else {

                Progress.gameObject.SetActive(false);

                nameLabel.enabled = true;

            }

        }

    }

    /*

     * Vehicle must be unlocked by user to appear on map as selected vehicle and

     * make score bonus

     */

    public bool isLocked {

        // Reads isBought, so isBought must be set first. The list item never shows its purchase
        // button; only the price text switches, to coins when unlocked and to the store price when
        // locked.
        get { return _locked; }

        set {

            _locked = value;

            vehicleImage.material = isLocked ? LockedMaterial : vehicleImage.defaultMaterial;



            if (!isBought) {

                lockIcon.enabled = isLocked;

                purchaseButton.gameObject.SetActive(false);

                purchaseCoinsCost.gameObject.SetActive(!isLocked);

                purchaseInappCost.gameObject.SetActive(isLocked);

            } else {

                lockIcon.enabled = false;

                purchaseButton.gameObject.SetActive(false);

                vehicleImage.material = vehicleImage.defaultMaterial;

            }

        }

    }



    /*

     * Means vehicle was purchased by player

     */

    public bool isBought {

        // An unbought vehicle cannot stay selected, so its toggle is turned off.
        get { return _bought; }

        set { 

            _bought = value;

            if (!isBought) {

                background.isOn = false;

                nameLabel.enabled = true;

            } else {

                nameLabel.enabled = true;

                lockIcon.enabled = false;

                vehicleImage.material = vehicleImage.defaultMaterial;

            }

        }

    }



    /*

     * Meant for highlighting, because user might not be interested in new one until he noticed it

     * 

     * 

     */

    public bool isNew {

        get { return _new; }

        set {

            _new = value;

            newLabel.enabled = isNew;

        }

    }





    /*

     * Purchases the vehicle with coins or in-app purchase,

     * or shows the unlock popup for bought but locked vehicle

     */

    public void OnPurchasePressed() {



        // Same three outcomes as VehicleDetailPopup.OnPurchasePressed, but without the snow check.
        if (isLocked) {

            if (isBought) {

                VehiclePopup.captionText = nameLabel.text;

                VehiclePopup.vehicleImage = vehicleImage.sprite;

                VehiclePopup.vehicleEntry = entry;

                VehiclePopup.showType = VehiclePopup.ShowType.Locked;

                FindObjectOfType<PopupManager>().PopupShow(PopupType.VehicleUnlock);

            } else {

                StoreController.MakePurchase(PurchaseType.Vehicle, 0, id);

            }

        } else {

            // use coins to purchase vehicle

            var purchaseSuccess = StoreController.PurchaseVehicle(id, entry.cost);

            if (purchaseSuccess) {

                OnPurchaseCompleted();

            } else {

                ConfirmPopup.confirmType = ConfirmPopup.Type.NoCoins;

                FindObjectOfType<PopupManager>().PopupShow(PopupType.Oops);

            }

            

        }

    }



    public void OnPurchaseCompleted() {

        isBought = true;

        entry.isPurchased = true;

        isNew = false;

        // Turning the toggle on selects this item within its group.
        background.isOn = true;



        if (!FB.IsLoggedIn) {

            ConfirmPopup.confirmType = ConfirmPopup.Type.LoginWarning;

            FindObjectOfType<PopupManager>().PopupShow(PopupType.Oops);

        }

    }



    /// <summary>
    /// Turns the one-shot unlock flag into an unlockDate of now and saves it, so isNew stays true
    /// for a day.
    /// </summary>
    public void OnShowStarted() {

        if (entry.isRecentlyUnlocked) {

            entry.isRecentlyUnlocked = false;

            entry.unlockDate = DateTime.Now;

            entry.Save(false);

        }



        // Turns on the toggle of the saved selection; the toggle group turns the others off.
        if (entry.id == ParseManager.user.GetSelectedVehicle()) {
            background.isOn = true;
        }
    }



    public void OnItemPressed() {

        // The popup is shown before the lookup because FindObjectOfType skips inactive objects.
        FindObjectOfType<PopupManager>().PopupShow(PopupType.VehicleDetailPopup);

        var popup = FindObjectOfType<VehicleDetailPopup>();

        // Passes this item's cached states so that the dialog matches the list.
        popup.Init(entry, this, isBought, isLocked, isNew, isBroken);

    }



    public void Selected()
    {
        // Fades over the toggle's own fade duration so that the background change matches the
        // toggle transition.
        backgroundImage.DOFade(1, background.colors.fadeDuration);
        background.isOn = true;
    }



    public void Unselect()
    {
        backgroundImage.DOFade(0, background.colors.fadeDuration);
        background.isOn = false;
    }



    /// <summary>
    /// Same rules as VehicleDetailPopup.ShowHardcodedShadows, reading this item's entry.
    /// </summary>
    public void ShowHardcodedShadows(string vehicleId) {

        if (entry.imageShadowDown == null) {

            return;

        }



        if(vehicleId == "a_hotairballoon") {

            if (BalloonShadow == null) {

                return;

            }

            BalloonShadow.sprite = entry.imageShadowDown;

            BalloonShadow.gameObject.SetActive(true);

        }



        if (vehicleId == "a_spaceship") {

            if (SpaceshipShadow == null) {

                return;

            }

            SpaceshipShadow.sprite = entry.imageShadowDown;

            SpaceshipShadow.gameObject.SetActive(true);

        }

    }

}
