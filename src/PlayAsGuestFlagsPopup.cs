/*
 * Builds a grid with one toggle per sprite in the flags holder, with no filter, after clearing the
 * previous grid items. Each item's parameter is its sprite's name, and that name becomes the
 * selection when the item is pressed. Confirm passes the name to the shared SplashSelector and
 * hides the popup, but only when a name was chosen. With nothing chosen, the popup stays open.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PlayAsGuestFlagsPopup : GridPopup
{
    public ScrollRect ListScroll;
    public ToggleGroup Group;
    public static SplashSelector Controller;

    /// <summary>
    /// An empty string means no flag has been pressed yet, and Confirm does nothing in that state.
    /// </summary>
    private string _selectedItem = string.Empty;

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);

        var childLayouts = list.GetComponentsInChildren<GridItem>().ToArray();
        Debug.Log("Destroy " + childLayouts.Length);
        for (int i = 0, count = childLayouts.Length; i < count; i++)
        {
            DestroyImmediate(childLayouts[i].gameObject);
        }

        UpdateListSize(0);

        int totalSprites = FlagsManager.Instance.FlagsHolder.Sprites.Length;
        for (int i = 0; i < totalSprites; i++)
        {
            AddItemToList(i);
        }
        
        SetSelectedFlag(_selectedItem);

        // Scrolling stays off and the view is pinned to the top until OnShowComplete enables it
        // again after the tween.
        if (scrollToTop)
        {
            ListScroll.vertical = false;
            ListScroll.normalizedPosition = new Vector2(0, 1);
        }
    }

    private void AddItemToList(int index)
    {
        GameObject obj = Instantiate(listItemPrefab);
        RectTransform objTr = obj.transform as RectTransform;
        GridItem gridItem = obj.GetComponent<GridItem>();

        objTr.SetParent(ListScroll.content);
        objTr.localScale = Vector3.one;
        gridItem.image.sprite = FlagsManager.Instance.FlagsHolder.GetSpriteByIndex(index);
        gridItem.owner = this;
        // The sprite name, not the index, identifies the flag, so the name is what OnFlagConfirmed
        // receives.
        gridItem.parameter = gridItem.image.sprite.name;

        obj.GetComponent<Toggle>().group = Group;

        UpdateListSize(list.transform.childCount);
    }

    public override void OnListItemPressed(GridItem item)
    {
        base.OnListItemPressed(item);
        _selectedItem = item.parameter;
        SetSelectedFlag(item);
    }

    public override void OnConfirmButtonPressed()
    {
        base.OnConfirmButtonPressed();
        
        if (!string.IsNullOrEmpty(_selectedItem))
        {
            Controller.OnFlagConfirmed(_selectedItem);
            Hide();
        }
    }

    protected override void OnShowComplete()
    {
        if (scrollToTop)
        {
            ListScroll.vertical = true;
        }

        FindObjectOfType<AddSoundToButtons>().AddSoundToAllButtons(list.gameObject);
    }

    /// <summary>
    /// Returns the selected flag's sprite name, or an empty string before any item has been
    /// pressed.
    /// </summary>
    public string GetSelectedAvatar()
    {
        return _selectedItem;
    }

    public void SetSelectedFlag(string flagName)
    {
    }

    public void SetSelectedFlag(GridItem item)
    {
    }
}
