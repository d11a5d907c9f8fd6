/*
 * Shows one vehicle's details and handles buying and selecting it. Init either works out the
 * bought, locked, new and broken flags from the entry, the map level and the broken-vehicle
 * records, or takes them from the calling list item. The property setters then switch the purchase
 * button, its coin, in-app or use caption, the recovery bar and the locked material, and later
 * setters override earlier ones. A coin purchase ends in OnPurchaseCompleted and then
 * OnUsePressed, which stores the selection and updates the car on the map.
 */
using System;


using System.Linq;

using UnityEngine;

using UnityEngine.UI;

using Facebook.Unity;





public class VehicleDetailPopup : Popup {



    public Image VehiclePicture;

    public Text VehicleName;

    public Text VehicleLivesDamage;

    public Text VehicleRecoverySpeed;

    public Image LockIcon;

    public ProgressBar RecoveryProgress;



    public GameObject PurchaseButton;

    public Text PurchaseCoinsText;

    public Text PurchaseIAPText;

    public Text PurchaseUseText;



    public Material LockedMaterial;



    public Image SpaceshipShadow;

    public Image BalloonShadow;



    // keeps clicked vehicle

    private VehicleEntry _entry;



    /// <summary>
    /// Set only by Init and read by every purchase and use path, so Init must run before any button
    /// handler.
    /// </summary>
    public VehicleEntry Entry {

        get { return _entry; }

        private set { _entry = value; }

    }



    // reference to map logic

    private MapLogic _map;



    /*

     * Properties 

     * 

     * Update values on UI based on game state

     * 

     * 

     */

    protected bool _broken;

    /// <summary>
    /// Backing fields for the properties below; writing them directly skips the UI updates the
    /// setters perform.
    /// </summary>
    protected bool _locked;

    protected bool _bought;

    protected bool _new;

    /// <summary>
    /// The list row that opened the popup. OnPurchaseCompleted and OnUsePressed use it without a
    /// check, so it must be non-null before either runs.
    /// </summary>
    private VehicleItem _parentVehicleItem;

    

    /// <summary>
    /// Locked applies the locked material. When not bought, the button shows the coin caption if
    /// unlocked or the in-app price if locked; when bought, it shows the use caption with the
    /// normal material. Reads IsBought, so IsBought has to be assigned first.
    /// </summary>
    public bool IsLocked {

        get { return _locked; }

        set { 

            _locked = value;

            VehiclePicture.material = IsLocked ? LockedMaterial : VehiclePicture.defaultMaterial;



            if (!IsBought) {

                PurchaseButton.SetActive(true);

                PurchaseCoinsText.gameObject.SetActive(!IsLocked);

                PurchaseIAPText.gameObject.SetActive(IsLocked);

                PurchaseUseText.gameObject.SetActive(false);

            } else {

                PurchaseButton.SetActive(true);

                PurchaseUseText.gameObject.SetActive(true);

                PurchaseCoinsText.gameObject.SetActive(false);

                PurchaseIAPText.gameObject.SetActive(false);

                VehiclePicture.material = VehiclePicture.defaultMaterial;

            }

        }

    }



    /// <summary>
    /// Broken hides the purchase button, shows the recovery bar and applies the locked material.
    /// Clearing it shows the button and hides the bar but leaves the material as it is.
    /// </summary>
    public bool IsBroken {

        get { return _broken; }

        set {

            _broken = value;

            if (IsBroken) {

                PurchaseButton.SetActive(false);

                RecoveryProgress.gameObject.SetActive(true);

                VehiclePicture.material = LockedMaterial;

            } else {

                RecoveryProgress.gameObject.SetActive(false);

                PurchaseButton.SetActive(true);

            }

        }

    }



    /// <summary>
    /// Not bought shows the button; bought hides it and restores the default material, though a
    /// later IsLocked or IsBroken assignment can change both again.
    /// </summary>
    public bool IsBought {

        get { return _bought; }

        set { 

            _bought = value;

            if (!IsBought) {

                PurchaseButton.SetActive(true);

            } else {

                PurchaseButton.SetActive(false);

                VehiclePicture.material = VehiclePicture.defaultMaterial;

            }

        }

    }



    public bool IsNew {

        get { return _new; }

        set {

            _new = value;

        }

    }



    /// <summary>
    /// The single-entry Init and OnUsePressed both need _map, so neither may run before Start.
    /// </summary>
    void Start() {

        _map = FindObjectOfType<MapLogic>();

    }



    /*

     * Initializes dialog with data of selected vehicle

     */



    public void Init(VehicleEntry entry, VehicleItem parentItem = null) {

        // Free vehicles with no unlock level count as bought, for example cost 0 and unlockLevel
        // 0.
        var isBought = entry.isPurchased || (entry.cost == 0 && entry.unlockLevel <= 0);

        // Locked while the map's current level is below unlockLevel: level 3 with unlockLevel 5 is
        // locked.
        var isLocked = _map.currentLevel < entry.unlockLevel;

        // New for one day after unlockDate unless already bought; a vehicle unlocked 10 hours ago
        // gives about 0.42 days, so it is new.
        var isNew = !isBought && (DateTime.Now - entry.unlockDate).TotalDays < 1;



        var isBroken = false;

        var brokenVehicles = ParseManager.user.GetBrokenVehicles();

        var broken = brokenVehicles.FirstOrDefault(v => v.VehicleId == entry.id);

        if (broken != null) {

            // A broken record whose recovery time has passed counts as recovered; with no record
            // the vehicle is not broken.
            var recovered = broken.RecoveryTime < ParseUserData.Now();

            if(recovered) { 

                isBroken = false;

            } else {

                isBroken = true;

            }

        } else {

            isBroken = false;

        }



        Init(entry, parentItem, isBought, isLocked, isNew, isBroken);

    }



    public void Init(VehicleEntry entry, VehicleItem parentItem, bool isBought, bool isLocked, bool isNew, bool isBroken) {

        Entry = entry;

        _parentVehicleItem = parentItem;



        // Order matters. IsLocked reads IsBought, and IsBroken goes last so a broken vehicle ends
        // with a hidden button and the locked material. For a bought, broken vehicle, IsBought
        // hides the button, IsLocked shows it with the use caption, and IsBroken hides it again.
        IsBought = isBought;

        IsLocked = isLocked;

        IsNew = isNew;

        IsBroken = isBroken;



        if (IsLocked && !IsBought) {

            PurchaseIAPText.text = StoreController.GetPriceForPurchase(PurchaseType.Vehicle, 0, Entry.id);

        }



        if (isBroken) {

            var broken = ParseManager.user.GetBrokenVehicle(ParseManager.user.userData, Entry.id);

            // totalSeconds is the recovery time still left, and progress is the share already
            // elapsed: 900 s left of 3600 gives 0.75.
            var totalSeconds = (float)(broken.RecoveryTime - ParseUserData.Now()).TotalSeconds;

            var progress = 1.0f - totalSeconds / broken.RecoveryDurationSeconds;

            RecoveryProgress.ShowProgress(progress, progress);

        }



        VehicleName.text = Entry.name;

        VehiclePicture.sprite = Entry.imageDown;

        PurchaseCoinsText.text = Entry.cost.ToString();

        PurchaseIAPText.text = StoreController.GetPriceForPurchase(PurchaseType.Vehicle, 0, Entry.id);

        // Negative stat values leave the text empty; a recovery factor of 0.25 shows "25%".
        VehicleLivesDamage.text = Entry.livesDamage < 0 ? string.Empty : Entry.livesDamage.ToString();

        VehicleRecoverySpeed.text = Entry.recoveryFactor < 0 ? string.Empty : (Entry.recoveryFactor*100.0f).ToString() + "%";



        ShowHardcodedShadows(Entry.id);

    }



    // called from button

    public void OnPurchasePressed() {

        // A snow vehicle that cannot be used is refused before any purchase, with the Oops popup
        // showing the NoSnow message.
        if(!VehicleDatabase.Instance.CanUseSnowVehicle(Entry)) {

            ConfirmPopup.confirmType = ConfirmPopup.Type.NoSnow;

            FindObjectOfType<PopupManager>().PopupShow(PopupType.Oops);

            return;

        }



        // Locked and bought opens the unlock popup, passing data through VehiclePopup's static
        // fields. Locked and not bought starts an in-app purchase for the entry id. Unlocked
        // vehicles are bought with coins.
        if (IsLocked) {

            if (IsBought) {

                VehiclePopup.captionText = VehicleName.text;

                VehiclePopup.vehicleImage = VehiclePicture.sprite;

                VehiclePopup.vehicleEntry = Entry;

                VehiclePopup.showType = VehiclePopup.ShowType.Locked;

                FindObjectOfType<PopupManager>().PopupShow(PopupType.VehicleUnlock);

            } else {

                StoreController.MakePurchase(PurchaseType.Vehicle, 0, Entry.id);

            }

        } else {

            var purchaseSuccess = StoreController.PurchaseVehicle(Entry.id, Entry.cost);

            if (purchaseSuccess) {

                OnPurchaseCompleted();

            } else {

                ConfirmPopup.confirmType = ConfirmPopup.Type.NoCoins;

                FindObjectOfType<PopupManager>().PopupShow(PopupType.Oops);

            }

        }

    }



    /// <summary>
    /// Ignores completions for other vehicle ids, so only the vehicle currently shown is updated.
    /// </summary>
    public void OnPurchaseCompleted(string vehicleId) {

        if (vehicleId == Entry.id) {

            OnPurchaseCompleted();

        }

    }



    /// <summary>
    /// Updates both this popup and the parent list row, warns when the player is not logged in to
    /// Facebook, then selects the vehicle at once through OnUsePressed.
    /// </summary>
    public void OnPurchaseCompleted() {

        IsBought = true;

        Entry.isPurchased = true;

        IsNew = false;



        _parentVehicleItem.isBought = true;

        _parentVehicleItem.isNew = false;



        if (!FB.IsLoggedIn) {

            ConfirmPopup.confirmType = ConfirmPopup.Type.LoginWarning;

            FindObjectOfType<PopupManager>().PopupShow(PopupType.Oops);

        }



        OnUsePressed();

    }



    public override void OnConfirmButtonPressed() {

        base.OnConfirmButtonPressed();

        // Unbought vehicles go through the purchase path, which also ends in OnUsePressed after a
        // coin purchase succeeds.
        if (!IsBought) { // need to buy item in first place

            OnPurchasePressed();

        } else {

            // execute just a standart action

            OnUsePressed();

        }

    }



    public void OnUsePressed() {

        // A broken vehicle cannot be selected while a challenge is active or on stand-by, and the
        // popup stays open.
        if (IsBroken) {

            if (ChallengeController.Instance.IsChallengeActive || ChallengeController.Instance.IsChallengeStandBy) {

                return;

            }

        }



        // Hidden both directly and through the PopupManager.
        Hide();

        FindObjectOfType<PopupManager>().HidePopupByType(PopupType.VehicleDetailPopup);



        _parentVehicleItem.Selected();



        // Starts from the default vehicle, and only a published entry that passes the snow check
        // is stored and selected. A published snow vehicle that fails the check shows NoSnow, and
        // the map gets the default car with no stored change. An unpublished entry stores and
        // selects the default.
        string useVehicleToSelectId = VehicleDatabase.DefaultVehicleId;

        if (Entry.published) {

            if (!VehicleDatabase.Instance.CanUseSnowVehicle(Entry)) {

                ConfirmPopup.confirmType = ConfirmPopup.Type.NoSnow;

                FindObjectOfType<PopupManager>().PopupShow(PopupType.Oops);

            } else {

                ParseManager.user.SetSelectedVehicle(Entry.id);

                useVehicleToSelectId = Entry.id;

            }

        } else {

            ParseManager.user.SetSelectedVehicle(VehicleDatabase.DefaultVehicleId);

        }

        // Uses the map's own snow flag.
        _map.carLogic.SelectCar(useVehicleToSelectId, _map.useSnow, true, false, true, true);

    }



    /// <summary>
    /// Only the hot-air balloon and spaceship ids get a shadow, and only when the entry has a
    /// shadow sprite and the matching Image is assigned.
    /// </summary>
    public void ShowHardcodedShadows(string vehicleId) {

        if (Entry.imageShadowDown == null) {

            return;

        }



        if(vehicleId == "a_hotairballoon") {

            if (BalloonShadow == null) {

                return;

            }

            BalloonShadow.sprite = Entry.imageShadowDown;

            BalloonShadow.gameObject.SetActive(true);

        }



        if (vehicleId == "a_spaceship") {

            if (SpaceshipShadow == null) {

                return;

            }

            SpaceshipShadow.sprite = Entry.imageShadowDown;

            SpaceshipShadow.gameObject.SetActive(true);

        }

    }



}
