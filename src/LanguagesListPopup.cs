/*
 * Language picker that rebuilds one toggle row per language from LocalizationManager on every
 * show, growing the scroll content by each row's height. Choosing a row after the show completes
 * locks the toggles and close button and asks LocalizationManager to switch locale; its callback
 * hides all popups and saves the choice on the user record. The static InitialShow flag marks the
 * first-choice flow, in which the settings popup is not reopened afterwards.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Localization;
using UnityEngine.UI;

public class LanguagesListPopup : ListPopup
{
    string _selectedLocale;
    public bool AlterateItems;
    public bool AlterateGridItems;
    public ScrollRect ListComponent;
    public GridLayoutGroup GridComponent;
    public ToggleGroup ToggleGroupComponent;
    public Material GrayscaleMaterial;
    public Button CloseButton;

    public static bool InitialShow = false;

    #region overrides

    public override void Show(bool showBlackout)
    {
        string languageTitle;
        Sprite languageFlag;
        string languageLocale;
        // Toggle events stay ignored until this show completes, and the close button is unlocked.
        _isShown = false;
        CloseButton.interactable = true;
        CloseButton.targetGraphic.material = CloseButton.targetGraphic.defaultMaterial;
        // Rows of an earlier show are destroyed, and the content gives back the height each one
        // added.
        for (int i = 0; i < _listItems.Count; i++)
        {
            // With AlterateGridItems only even indices added height (two items share a row), so
            // only those are subtracted; this must match the rule in AddItemToList.
            if (!AlterateGridItems || i % 2 == 0)
            {
                ListComponent.content.sizeDelta -= new Vector2(0f, _listItems[i].GetComponent<RectTransform>().sizeDelta.y);
            }
            Destroy(_listItems[i].gameObject);
        }
        _listItems.Clear();

        List<LocalizationLanguage> languagesList = LocalizationManager.Instance.LanguagesList;

        for (int i = 0, ilen = languagesList.Count; i < ilen; i++)
        {
            languageTitle = languagesList[i].Title;
            languageFlag = FlagsManager.Instance.GetFlagForCountry(languagesList[i].FlagCode.ToUpper());

            languageLocale = languagesList[i].Code;

            ListItem item = AddItemToList(ListComponent, i, languageTitle, languageLocale, languageFlag);
            _listItems.Add(item);

            if (AlterateItems)
            {
                AlterateItem(i, item, ListComponent);
            }

            if (AlterateGridItems)
            {
                AlterateGridItem(i, item, ListComponent);
            }
        }

        // When scrollToTop is set, vertical scrolling is turned off and the flag is cleared only
        // for base.Show, which then skips its tween; the flag is then set true in every case, so
        // OnShowComplete turns scrolling back on.
        if (scrollToTop)
        {
            ListComponent.vertical = false;
            scrollToTop = false;
        }

        base.Show(showBlackout);

        scrollToTop = true;
    }

    /// <summary>
    /// Gates OnListItemPressed so that toggle changes made while rows are built and the popup
    /// animates, such as switching on the current locale's toggle, start no locale change.
    /// </summary>
    private bool _isShown = false;
    private List<ListItem> _listItems = new List<ListItem>();
    [SerializeField] public int NameMaxChars = 20;

    protected override void OnShowComplete()
    {
        _isShown = true;
        base.OnShowComplete();

        if (scrollToTop)
        {
            ListComponent.vertical = true;
        }
    }

    protected override ListItem AddItemToList(GameObject item)
    {
        Debug.LogError("Specify the exact list to add item. Look for method overload.");
        return null;
    }

    protected ListItem AddItemToList(ScrollRect list, int index, string langTitle, string langCode, Sprite langFlag)
    {
        GameObject listingItem = Instantiate(listItemPrefab);
        listingItem.transform.SetParent(list.content.transform);
        listingItem.transform.SetAsLastSibling();
        listingItem.transform.localScale = Vector3.one;

        // In grid-alternating mode two items share a row, so only even indices grow the content: 5
        // languages add heights for indices 0, 2 and 4, three rows.
        if (!AlterateGridItems || index % 2 == 0)
        {
            list.content.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(list.content.transform.GetComponent<RectTransform>().sizeDelta.x, list.content.transform.GetComponent<RectTransform>().sizeDelta.y + listingItem.transform.GetComponent<RectTransform>().sizeDelta.y);
        }
        ListItem li = listingItem.GetComponent<ListItem>();
        li.owner = this;
        li.parameter = langCode;
        li.titleTop.text = Truncate(langTitle, NameMaxChars);
        li.flag.sprite = langFlag;

        //Check if this item is the selected one
        li.toggle.isOn = false;
        // Only the row whose code matches the current Locale starts switched on.
        if (langCode == LocalizationManager.Instance.Locale) li.toggle.isOn = true;

        li.toggle.group = ToggleGroupComponent;

        if ((li.flag.sprite == null)) li.flag.gameObject.SetActive(false);
        else li.flag.gameObject.SetActive(true);
        return li;
    }

    public void AlterateItem(int index, ListItem item, ScrollRect list)
    {
        if (index % 2 == 0)
        {
            item.GetComponent<Image>().enabled = false;
        }
        else
        {
            item.GetComponent<Image>().enabled = true;
        }
    }

    public void AlterateGridItem(int index, ListItem item, ScrollRect list)
    {

        // i is the row number when two items share a row, and adding it flips the pattern on each
        // row: indices 0 and 1 show background on, off; indices 2 and 3 show off, on.
        int i = index / 2;

        if ((index + i) % 2 == 1)
        {
            item.GetComponent<Image>().enabled = false;
        }
        else
        {
            item.GetComponent<Image>().enabled = true;
        }
    }

    public static string Truncate(string value, int maxChars)
    {
        // Longer strings are cut to maxChars characters and given "...": Truncate("Deutsch", 5)
        // returns "Deuts...". A null value throws when Length is read.
        return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
    }

    #endregion

    #region event handlers

    public override void OnListItemPressed(ListItem item)
    {
        if (!_isShown) return;
        // Pressing the locale already chosen does nothing, and only a toggle that turned on starts
        // a change, so the toggle the group switches off is ignored.
        if (_selectedLocale == item.parameter) return;

        if (item.toggle.isOn)
        {
            _selectedLocale = item.parameter;
            OnConfirmButtonPressed();
        }
    }

    public override void OnConfirmButtonPressed()
    {
        base.OnConfirmButtonPressed();

        // ActiveToggles yields only the toggles that are on, so just the chosen row is made
        // non-interactable.
        IEnumerable<Toggle> toggles = ToggleGroupComponent.ActiveToggles();
        foreach (Toggle tog in toggles)
        {
            tog.interactable = false;
        }

        CloseButton.interactable = false;
        CloseButton.targetGraphic.material = GrayscaleMaterial;

        // Runs once the locale has been set: outside the first-choice flow it queues the settings
        // popup to reopen when this popup hides, then hides every popup and saves the locale as
        // the user's "language" data.
        LocalizationManager.Instance.SetLocale(_selectedLocale, () =>
        {

            var popups = FindObjectOfType<PopupManager>();
            if (!InitialShow)
            {
                OnHideCompleteCallback = () =>
                {
                    popups.PopupShow(PopupType.Settings, 0.1f);
                };
            }
            else
            {
                InitialShow = false;
                LocalizationManager.IsLanguageSelected = true;
            }

            popups.HideAllPopups();
            ParseManager.user.SetData("language", _selectedLocale);
            ParseManager.user.SaveUserData();

        });
    }

    public override void OnCloseButtonPressed()
    {
        // Closing during the first-choice flow still marks a language as selected and ends that
        // flow.
        if (InitialShow)
        {
            LocalizationManager.IsLanguageSelected = true;
            InitialShow = false;
        }

        Hide();
    }
    #endregion
}
