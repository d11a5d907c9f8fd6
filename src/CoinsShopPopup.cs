/*
 * A shop list built from parallel inspector arrays (images, parameters, ViewType,
 * descriptionStringIds, costs, actionStringIds), indexed by a rotating counter. Each row's
 * parameter is a "prefix_amount" string: GetItemType maps the prefix to a PurchaseType and
 * GetItemAmount parses the number. Show builds the rows once, then removes rows whose social
 * action is already recorded in the Parse user data or whose ad removal was bought, and marks the
 * coins or donuts tutorial as shown. Pressing a row either buys through StoreController or runs
 * the matching social action, which grants a pending reward, records the action with SetSocailData
 * and drops the row. Every removal reapplies the alternating row backgrounds.
 */
#region Using Directives

using System.Collections.Generic;
using Soomla.Store;
using Soomla.Store.Example;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class CoinsShopPopup : ListPopup
{
    public enum ItemViewType
    {
        BaseItem,
        StaticPrice,
        Description
    }

    /// <summary>
    /// Index into the parallel arrays for the next added row. It advances once per AddItemToList
    /// and wraps to 0 at images.Length, so parameters, ViewType and descriptionStringIds need an
    /// entry for each image.
    /// </summary>
    protected int img;

    public Sprite[] images;
    public string[] descriptions;
    public string[] descriptionStringIds;
    public string[] costs;
    public string[] actions;
    public string[] actionStringIds;
    public string[] parameters;
    public ItemViewType[] ViewType;

    /// <summary>
    /// Rows are built only while this is false. Show clears it when user data is not loaded, so the
    /// next Show rebuilds the full list.
    /// </summary>
    protected bool wasInitiated;

    public bool alterateImages = true;

    public Material GrayscaleMaterial;

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);

        List<GameObject> toBeRemoved = new List<GameObject>();

        if (!wasInitiated)
        {
            // Children are collected first and removed afterwards, which avoids removing while
            // indexing by childCount.
            for (int i = 0; i < list.transform.childCount; ++i)
                toBeRemoved.Add(list.transform.GetChild(i).gameObject);

            foreach (GameObject obj in toBeRemoved)
                RemoveItem(obj);

            toBeRemoved.Clear();

            // One prefab instance is made per image. AddItemToList fills each instance from the
            // arrays at the current img index.
            for (int i = 0; i < images.Length; ++i)
                AddItemToList(Instantiate(listItemPrefab));

            wasInitiated = true;
        } // END if

        // Matching rows are only collected during the scan and removed after it, so the indices
        // stay valid throughout.
        for (int i = 0; i < list.transform.childCount; ++i)
        {
            string param = list.transform.GetChild(i).GetComponent<ListItem>().parameter;

            #region Parse - Interactions

            // The ad removal row stays hidden once the NoADs amount is above zero.
            if (param.Contains("ads") && StoreController.GetItemAmount(PurchaseType.NoADs) > 0)
            {
                toBeRemoved.Add(list.transform.GetChild(i).gameObject);
            }

            // With user data loaded, each social row is hidden when its stored flag is true. The
            // "invite" row stays.
            if (ParseManager.user.isDataLoaded)
            {
                if (ParseManager.user.GetData<bool>("isFacebookSHared") == true && param.Contains("sharefb"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (ParseManager.user.GetData<bool>("isFacebookLiked") == true && param.Contains("likefb"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (ParseManager.user.GetData<bool>("isFacebookASLiked") == true && param.Contains("likeas"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (ParseManager.user.GetData<bool>("isTwitterLiked") == true && param.Contains("followtw"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (ParseManager.user.GetData<bool>("isTwitterASLiked") == true && param.Contains("followas"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (ParseManager.user.GetData<bool>("isTwitterShared") == true && param.Contains("sharetw"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (ParseManager.user.GetData<bool>("isInstaFollowedSM") == true && param.Contains("sminsta"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (ParseManager.user.GetData<bool>("isInstaFollowedAS") == true && param.Contains("asinsta"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }
            }
            else
            {
                // Without user data, every social row and the "invite" row is hidden, and the list
                // is marked for a rebuild on the next Show.
                if (param.Contains("invite"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (param.Contains("sharefb"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (param.Contains("likefb"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (param.Contains("followtw"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (param.Contains("sharetw"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (param.Contains("likeas"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (param.Contains("followas"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (param.Contains("sminsta"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                if (param.Contains("asinsta"))
                {
                    toBeRemoved.Add(list.transform.GetChild(i).gameObject);
                }

                wasInitiated = false;
            }

            #endregion
        }

        foreach (GameObject obj in toBeRemoved)
            RemoveItem(obj);

        // Removals shift row indices, so the backgrounds are reapplied.
        this.AlterateImages();

        // Depending on the popup type, the tutorial is stored as seen in PlayerPrefs and hidden on
        // the map.
        if (type == Popup.PopupType.CoinShop || type == Popup.PopupType.CoinShopFB)
        {
            // SET TUTORIAL SHOWN
            PlayerPrefs.SetInt ("coinsTutorialShown", 1);

            FindObjectOfType<MapLogic>().HideCoinsTutorial();
        }

        if (type == Popup.PopupType.DonutsShop || type == Popup.PopupType.DonutsShopFB)
        {
            // SET TUTORIAL SHOWN
            PlayerPrefs.SetInt ("donutsTutorialShown", 1);

            FindObjectOfType<MapLogic>().HideDonutsTutorial();
        }
    }

    public void AlterateImages()
    {
        for (int i = 0; i < list.transform.childCount; ++i)
        {
            // Even child indices get no background and odd ones do; turning alterateImages off
            // disables them all. With 5 rows, only rows 1 and 3 show it.
            if (i % 2 == 0 || !alterateImages)
            {
                list.transform.GetChild(i).GetComponent<Image>().enabled = false;
            }
            else
            {
                list.transform.GetChild(i).GetComponent<Image>().enabled = true;
            }
        }
    }

    protected override ListItem AddItemToList(GameObject item)
    {
        ListItem listItem = base.AddItemToList(item);

        // Caption and titles depend on the view type. BaseItem and Description take the price from
        // StoreController. StaticPrice shows the costs entry literally, except that "FREE" becomes
        // the localized "free".
        listItem.image.sprite = images[img];
        listItem.parameter = parameters[img];

        if (ViewType[img] == ItemViewType.BaseItem)
        {
            listItem.caption.text = StoreController.GetPriceForPurchase(this.GetItemType(listItem.parameter), this.GetItemAmount(listItem.parameter));
            listItem.title.text = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(descriptionStringIds[img]);
            listItem.titleTop.text = string.Empty;
            listItem.titleBottom.text = string.Empty;
        }
        else if (ViewType[img] == ItemViewType.StaticPrice)
        {
            listItem.caption.text = costs[img] == "FREE" ? Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString("free") : costs[img];
            listItem.title.text = string.Empty;
            listItem.titleTop.text = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(descriptionStringIds[img]);
            listItem.titleBottom.text = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(actionStringIds[img]);
        }
        else if (ViewType[img] == ItemViewType.Description)
        {
            listItem.caption.text = StoreController.GetPriceForPurchase(this.GetItemType(listItem.parameter), this.GetItemAmount(listItem.parameter));
            listItem.title.text = string.Empty;
            listItem.titleTop.text = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(descriptionStringIds[img]);
            listItem.titleBottom.text = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(actionStringIds[img]);
        }

        PurchaseType type = this.GetItemType(listItem.parameter);

        // Lives rows start disabled and grey when they cannot be used: LivesExtend when MaxLives
        // is already 5, and LivesUnlimited when lives are unlimited.
        if (type == PurchaseType.LivesExtend && LivesCounter.MaxLives == 5)
        {
            listItem.button.interactable = false;
            listItem.button.targetGraphic.material = GrayscaleMaterial;
        }

        if (type == PurchaseType.LivesUnlimited && LivesCounter.IsUnlimited)
        {
            listItem.button.interactable = false;
            listItem.button.targetGraphic.material = GrayscaleMaterial;
        }

        // At creation the background follows img parity; AlterateImages later reapplies it by
        // child index.
        if (img % 2 == 1 || !alterateImages)
        {
            listItem.GetComponent<Image>().enabled = false;
        }

        ++img;

        // For example, with 4 images, img goes 0, 1, 2, 3 and then back to 0.
        if (img >= images.Length)
        {
            img = 0;
        }

        return listItem;
    }

    protected override void OnShowComplete()
    {
        // When scrollToTop is set, the list's y position resets to 0 and its x is kept.
        if (scrollToTop)
        {
            (list.transform as RectTransform).anchoredPosition = new Vector2((list.transform as RectTransform).anchoredPosition.x, 0);
        }

        base.OnShowComplete();
    }

    public override void OnListItemPressed(ListItem item)
    {
        PurchaseType type = this.GetItemType(item.parameter);
        int amount = this.GetItemAmount(item.parameter);

        // For "coins_500", this buys 500 Coins. A prefix with no mapping gives None and falls to
        // the social branch, but its parameter still needs a numeric second part for
        // GetItemAmount.
        if (type != PurchaseType.None && amount != 0)
        {
            StoreController.MakePurchase(type, amount);
        }
        else if (type == PurchaseType.None)
        {
            string param = item.parameter;

			// Each social branch runs its controller action, grants a pending reward (60 coins, or
			// 2 donuts for "sminsta" and "asinsta"), sets its positional flag through
			// SetSocailData and removes the row.
			if (param.Contains("likefb"))
			{
				Debug.Log("likefb pressed");
				manager.controller.LikeFB();

				StoreController.GiveCoinsPending(60);

				ParseManager.user.SetSocailData(false, true);//likefb
				RemoveItem(item.gameObject);
			}

			if (param.Contains("sharefb"))
			{
				Debug.Log("share pressed");
				// Here the reward, the flag and the row removal wait for the share callback.
				manager.controller.ShareFB(() =>
					{
						StoreController.GiveCoinsPending(60);

						ParseManager.user.SetSocailData(false, false, true);//sharefb
						RemoveItem(item.gameObject);
					}
				);
			}
			if (param.Contains("followtw"))
			{
				Debug.Log("followtw pressed");
				manager.controller.FollowTW();

				StoreController.GiveCoinsPending(60);

				ParseManager.user.SetSocailData(false, false, false, true);//followtw
				RemoveItem(item.gameObject);
			}

			if (param.Contains("followas"))
			{
				Debug.Log("followas pressed");
				manager.controller.FollowAS();

				StoreController.GiveCoinsPending(60);

				ParseManager.user.SetSocailData(false, false, false, false, false, false, true);//followas
				RemoveItem(item.gameObject);
			}

			if (param.Contains("sharetw"))
			{
				Debug.Log("tweet pressed");
				manager.controller.ShareTW();

				StoreController.GiveCoinsPending(60);

				ParseManager.user.SetSocailData(false, false, false, false, true);//sharetw
				RemoveItem(item.gameObject);
			}

			if (param.Contains("invite"))
			{
				// The callback is empty, so the "invite" row stays and gives no reward.
				manager.controller.InviteFriends(() =>
					{

					});
			}

			if (param.Contains("likeas"))
			{
				Debug.Log("likeAS pressed");
				manager.controller.LikeAS();

				StoreController.GiveCoinsPending(60);

				ParseManager.user.SetSocailData(false, false, false, false, false, true);//likeas
				RemoveItem(item.gameObject);
			}

			if (param.Contains("sminsta"))
			{
				Debug.Log("Insta SM pressed");
				manager.controller.InstaSM();

				StoreController.GiveDonutsPending(2);

				ParseManager.user.SetSocailData(false, false, false, false, false, false, false, true);//sminsta
				RemoveItem(item.gameObject);
			}

			if (param.Contains("asinsta"))
			{
				Debug.Log("Insta AS pressed");
				manager.controller.InstaAS();

				StoreController.GiveDonutsPending(2);

				ParseManager.user.SetSocailData(false, false, false, false, false, false, false, false, true);//asinsta
				RemoveItem(item.gameObject);
			}
        }

        Debug.Log(type + " " + amount);
    }

    protected PurchaseType GetItemType(string parameter)
    {
        // Takes the text before the first '_' and checks it against each known prefix. At most one
        // check can match, and any other prefix stays None.
        string string_type = parameter.Split(new[] { '_' })[0];

        PurchaseType type = PurchaseType.None;

        if (string_type == "coins")
        {
            type = PurchaseType.Coins;
        }
        if (string_type == "hints")
        {
            type = PurchaseType.Hints;
        }
        if (string_type == "donuts")
        {
            type = PurchaseType.Donuts;
        }
        if (string_type == "ads")
        {
            type = PurchaseType.NoADs;
        }
        if (string_type == "livesExt")
        {
            type = PurchaseType.LivesExtend;
        }
        if (string_type == "livesUnlim")
        {
            type = PurchaseType.LivesUnlimited;
        }
        if (string_type == "livesFull")
        {
            type = PurchaseType.LifeRefill;
        }

        return type;
    }

    protected int GetItemAmount(string parameter)
    {
        // Parses the segment after the first '_': "hints_10" gives 10. Without a '_', the index
        // throws IndexOutOfRangeException, and non-numeric text makes int.Parse throw
        // FormatException.
        int amount = int.Parse(parameter.Split(new[] { '_' })[1]);

        return amount;
    }

    public void OnAdsPurchased()
    {
        GameObject adsItem = null;

        // After the scan, adsItem holds the last matching row.
        for (int i = 0; i < list.transform.childCount; ++i)
        {
            string param = list.transform.GetChild(i).GetComponent<ListItem>().parameter;

            if (param.Contains("ads") && StoreController.GetItemAmount(PurchaseType.NoADs) > 0)
            {
                adsItem = list.transform.GetChild(i).gameObject;
            }
        }

        if (adsItem != null)
        {
            RemoveItem(adsItem);
        }

        this.AlterateImages();

        GameplayManager.instance.map.HideAdBanner();
    }

    /// <summary>
    /// Locks the lives rows after a purchase so they cannot be bought again. Other types are left
    /// as they are.
    /// </summary>
    public void OnPurchaseCompleted(PurchaseType type)
    {
        for(int i = 0; i < list.transform.childCount; i++)
        {
            ListItem li = list.transform.GetChild(i).GetComponent<ListItem>();

            if(GetItemType(li.parameter) == type)
            {
                if(type == PurchaseType.LivesExtend)
                {
                    li.button.interactable = false;
                    li.button.targetGraphic.material = GrayscaleMaterial;
                }
                if (type == PurchaseType.LivesUnlimited)
                {
                    li.button.interactable = false;
                    li.button.targetGraphic.material = GrayscaleMaterial;
                }
            }
        }
    }

    protected override void RemoveItem(GameObject item)
    {
        base.RemoveItem(item);

        // Reapplies the backgrounds 0.1 seconds later through Invoke by method name, so renaming
        // AlterateImages silently stops this call.
        Invoke("AlterateImages", 0.1f);
    }
}
