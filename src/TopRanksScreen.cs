/*
 * Builds two leaderboard lists, all-time and weekly, from Ranks.Instance each time Show runs,
 * creating one row per entry in the ScrollRect found under each layout. Show fills both lists
 * through AddItemToList. It then applies the optional alternating or checkerboard backgrounds, and
 * finally recolours the row whose Id matches the player's Facebook id. When either list has fewer
 * than ten entries, both layouts replace their list with an invite panel. Vertical scrolling can
 * be switched off while Show runs and back on in OnShowComplete, driven by the inherited
 * scrollToTop flag.
 */
using UnityEngine;

using UnityEngine.SceneManagement;


using System.Collections.Generic;

using System;

using System.Linq;

using UnityEngine.UI;

using Facebook.Unity;



/*

 * Class displays top list of players with best results for current scene
 * 

 */





public class TopRanksScreen : ListPopup {



    public GameObject WeeklyLayout;

    public GameObject AllTimeLayout;

    /// <summary>
    /// When true, rows get alternating backgrounds by index through AlterateItem.
    /// </summary>
    public bool AlterateItems;

    /// <summary>
    /// When true, rows sit two per grid row: content height grows only on even indices, and
    /// backgrounds follow AlterateGridItem's checkerboard.
    /// </summary>
    public bool AlterateGridItems;

    public Color PlayerItemBackgroundColor;

    public Color PlayerItemTextColor;

    private List<ListItem> _weeklyItems = new List<ListItem>();

    private List<ListItem> _allTimeItems = new List<ListItem>();

    private ScrollRect _allTimeList;

    private ScrollRect _weeklyList;



    /// <summary>
    /// Longest player name shown before Truncate cuts it and appends an ellipsis.
    /// </summary>
    public int NameMaxChars = 20;



    public void SwitchAllTime(bool isOn) {

        if (isOn) {

            AllTimeLayout.SetActive(true);

        } else {

            AllTimeLayout.SetActive(false);

        }

    }



    public void SwitchWeekly(bool isOn) {

        if (isOn) {

            WeeklyLayout.SetActive(true);

        } else {

            WeeklyLayout.SetActive(false);

        }

    }



    /// <summary>
    /// Both layouts must have children named exactly InviteFriends and ListMask. Enabling one hides
    /// the other in each layout, so a layout never shows both.
    /// </summary>
    public void SwitchInvite(bool enabled) {

        if (enabled) {

            AllTimeLayout.transform.FindChild("InviteFriends").gameObject.SetActive(true);

            AllTimeLayout.transform.FindChild("ListMask").gameObject.SetActive(false);



            WeeklyLayout.transform.FindChild("InviteFriends").gameObject.SetActive(true);

            WeeklyLayout.transform.FindChild("ListMask").gameObject.SetActive(false);

        } else {

            AllTimeLayout.transform.FindChild("InviteFriends").gameObject.SetActive(false);

            AllTimeLayout.transform.FindChild("ListMask").gameObject.SetActive(true);



            WeeklyLayout.transform.FindChild("InviteFriends").gameObject.SetActive(false);

            WeeklyLayout.transform.FindChild("ListMask").gameObject.SetActive(true);

        }

    }



    public override void Show(bool showBlackout) {

        // Rows whose rank Id equals this value get the player highlight, using the same comparison
        // in both lists.
        var playerFacebookId = ParseManager.user.GetData<string>(ParseUserData.fbId);



        _allTimeItems.Clear();

        var ranks = Ranks.Instance.AllTimeRanks;

        _allTimeList = AllTimeLayout.GetComponentInChildren<ScrollRect>();

        for (int i = 0; i < ranks.Count; i++) {

            ListItem item = AddItemToList(ranks[i], _allTimeList, i);

            _allTimeItems.Add(item);

            // Rank number is index plus one, so the first entry reads 1.
            item.title.text = (i + 1).ToString();

            if (AlterateItems) {

                AlterateItem(i, item, _allTimeList);

            }

            if (AlterateGridItems) {

                AlterateGridItem(i, item, _allTimeList);

            }

            // The highlight runs after the alternation calls, so its colour and enabled background
            // override whatever they set.
            if (ranks[i].Id == playerFacebookId) {

                SetPlayerItem(item);

            }

        }



        _weeklyItems.Clear();

        var weekly = Ranks.Instance.WeeklyRanks;

        _weeklyList = WeeklyLayout.GetComponentInChildren<ScrollRect>();

        for (int i = 0; i < weekly.Count; i++) {

            ListItem item = AddItemToList(weekly[i], _weeklyList, i);

            _weeklyItems.Add(item);

            item.title.text = (i + 1).ToString();

            // Overwrites the level text that AddItemToList wrote, so weekly rows show the
            // correct-answers caption and count instead of the level.
            item.titleBottom.text = Localization.LocalizationManager.Instance.GetLocalizedString("correct_answers_2") + ": " + weekly[i].WeeklyAnswered;

            if (AlterateItems) {

                AlterateItem(i, item, _weeklyList);

            }

            if (AlterateGridItems) {

                AlterateGridItem(i, item, _weeklyList);

            }

            if (weekly[i].Id == playerFacebookId) {

                SetPlayerItem(item);

            }

        }

        // The invite panel replaces both lists if either has fewer than ten entries; 12 all-time
        // and 7 weekly entries still show the invite on both layouts.
        if (ranks.Count < 10 || weekly.Count < 10) {

            SwitchInvite(true);

        } else {

            SwitchInvite(false);

        }

        // Every Show opens on the weekly tab with the all-time tab hidden.
        SwitchWeekly(true);
        SwitchAllTime(false);



        // When the inherited flag is set, both lists are frozen vertically before base.Show, and
        // the flag is cleared.
        if (scrollToTop) {

            _allTimeList.vertical = false;

            _weeklyList.vertical = false;

            scrollToTop = false;

        }



        base.Show(showBlackout);



        // Set back to true after base.Show, so an OnShowComplete that runs later turns vertical
        // scrolling back on for both lists.
        scrollToTop = true;

    }



    protected override void OnShowComplete() {

        base.OnShowComplete();

        if (scrollToTop) {

            _allTimeList.vertical = true;

            _weeklyList.vertical = true;

        }

    }



    /// <summary>
    /// This single-argument form cannot tell which of the two lists to fill, so it only logs and
    /// returns null; callers must use the overload that takes a ScrollRect.
    /// </summary>
    protected override ListItem AddItemToList(GameObject item) {

        Debug.LogError("Specify the exact list to add item. Look for method overload.");

        return null;

    }



    /// <summary>
    /// Creates listItemPrefab under the list's content, grows the content height and fills in name,
    /// level and picture; the caller sets the rank number and highlighting. In grid mode only even
    /// indices add height because two items share a row: five items (indices 0, 2 and 4) add three
    /// item heights.
    /// </summary>
    protected ListItem AddItemToList(RankItemData data, ScrollRect list, int index) {

        GameObject go = Instantiate(listItemPrefab);



        // set new item as child to scrollRect content

        go.transform.SetParent(list.content.transform);

        go.transform.SetAsLastSibling();

        go.transform.localScale = Vector3.one;



        // increase scroll size by added item height if necessary (in grid layout some x2 items are overlapped)

        if (!AlterateGridItems || index % 2 == 0) {

            (list.content.transform as RectTransform).sizeDelta = new Vector2((list.content.transform as RectTransform).sizeDelta.x, (list.content.transform as RectTransform).sizeDelta.y + (go.transform as RectTransform).sizeDelta.y);

        }



        // get ListItem component and update its fields

        ListItem item = go.GetComponent<ListItem>();

        item.owner = this;

        // Keeps the rank Id so OnListItemPressed can open that user's profile.
        item.parameter = data.Id;



        item.titleTop.text = Truncate(data.Name, NameMaxChars);

        // Shows Level plus one, so a stored 0 reads as level 1.
        item.titleBottom.text = Localization.LocalizationManager.Instance.GetLocalizedString("level") + " " + (data.Level + 1).ToString();

        item.image.sprite = FacebookController.GetFriendImage(data.Id);

        // When no friend image is returned, the picture object is hidden rather than left as an
        // empty Image.
        if (item.image.sprite == null) {

            item.image.gameObject.SetActive(false);

        } else {

            item.image.gameObject.SetActive(true);

        }

        return item;

    }



    /// <summary>
    /// Hides the background on even indices and shows it on odd ones, so the first row is plain.
    /// </summary>
    public void AlterateItem(int index, ListItem item, ScrollRect list) {

        if (index % 2 == 0) {

            item.GetComponent<Image>().enabled = false;

        } else {

            item.GetComponent<Image>().enabled = true;

        }

    }



    /// <summary>
    /// Checkerboard for a two-column grid: y is the row, and the background is hidden when index
    /// plus row is odd. Index 0 (row 0) shows, 1 (row 0) hides, 2 (row 1) hides, 3 (row 1) shows.
    /// </summary>
    public void AlterateGridItem(int index, ListItem item, ScrollRect list) {

        int y = index / 2;

        if ((index + y) % 2 == 1) {

            item.GetComponent<Image>().enabled = false;

        } else {

            item.GetComponent<Image>().enabled = true;

        }

    }



    public void OnFacebookPressed() {

        var game = FindObjectOfType<GameController>();

        game.OnLoginButtonPressed();

    }



    /// <summary>
    /// Returns value unchanged when it fits, otherwise its first maxChars characters plus "..."; a
    /// 25-character name with a limit of 20 becomes 23 characters.
    /// </summary>
    public static string Truncate(string value, int maxChars) {

        return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";

    }



    /// <summary>
    /// Clears the sprite so the background is a plain fill of PlayerItemBackgroundColor, and
    /// enables it even if alternation had turned it off.
    /// </summary>
    public void SetPlayerItem(ListItem item) {

        var image = item.GetComponent<Image>();

        image.sprite = null;

        image.color = PlayerItemBackgroundColor;

        image.enabled = true;

        item.caption.color = PlayerItemTextColor;

        item.titleTop.color = PlayerItemTextColor;

        item.titleBottom.color = PlayerItemTextColor;

        item.title.color = PlayerItemTextColor;

    }



    public override void OnListItemPressed(ListItem item) {

        ProfilePopup.ShowForUser(item.parameter);

    }



}    
