/*
 * Builds a grid of guest avatar choices filtered by gender. Show clears the old grid items, then
 * adds one toggle for each sprite in the guest avatar holder whose matching entry in its Ints
 * array equals the stored gender. Each item's parameter is its sprite index. Pressing an item
 * stores that index. Confirm notifies the shared SplashSelector only when an index was chosen,
 * then hides the popup in either case. SetGender must be called before Show for the filter to
 * change.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PlayAsGuestAvatarsPopup : GridPopup
{
    public ScrollRect ListScroll;
    public ToggleGroup Group;

    public static SplashSelector	Controller;
    
    /// <summary>
    /// This value is compared with the holder's Ints entries, and 0 is used until SetGender is
    /// called.
    /// </summary>
    private int _gender = 0;
    /// <summary>
    /// -1 means no avatar has been pressed, and Confirm skips the controller call while the value
    /// is negative.
    /// </summary>
    private int _selectedItem = -1;
    
    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);
        
        // DestroyImmediate removes the old items within this frame, before the new ones are added
        // below.
        var childLayouts = list.GetComponentsInChildren<GridItem>().ToArray();
        for (int i = 0, count = childLayouts.Length; i < count; i++)
        {
            DestroyImmediate(childLayouts[i].gameObject);
        }
        
        UpdateListSize(0);

        int totalSprites = VehicleDatabase.Instance.GuestAvatarsHolder.Sprites.Length;
        for (int i = 0; i < totalSprites; i++)
        {
            if (VehicleDatabase.Instance.GuestAvatarsHolder.Ints[i] == _gender)
            {
                AddItemToList(i);
            }
        }

        SetSelectedAvatar(_selectedItem);

        // During the show tween, vertical scrolling is off and the view is pinned to the top
        // (normalized y = 1). OnShowComplete turns scrolling back on.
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
        gridItem.image.sprite = VehicleDatabase.Instance.GuestAvatarsHolder.GetSpriteByIndex(index);
        gridItem.owner = this;
        gridItem.parameter = index.ToString();

        obj.GetComponent<Toggle>().group = Group;

        UpdateListSize(list.transform.childCount);
    }

    public override void OnListItemPressed(GridItem item)
    {
        base.OnListItemPressed(item);
        // The parameter holds the sprite index written by AddItemToList, so it parses straight
        // back to that index, for example "4" becomes 4.
        _selectedItem = int.Parse(item.parameter);
        SetSelectedAvatar(item);
    }

    public override void OnConfirmButtonPressed()
    {
        base.OnConfirmButtonPressed();

        if (_selectedItem >= 0)
        {
            Controller.OnAvatarConfirmed();
        }

        this.Hide();
    }

    protected override void OnShowComplete()
    {
        if (scrollToTop)
        {
            ListScroll.vertical = true;
        }

        FindObjectOfType<AddSoundToButtons>().AddSoundToAllButtons(list.gameObject);
    }

    public void SetGender(int gender)
    {
        _gender = gender;
    }

    public int GetGender()
    {
        return _gender;
    }
    
    public int GetSelectedAvatar()
    {
        return _selectedItem;
    }

    public void SetSelectedAvatar(int avatarId)
    {

    }

    public void SetSelectedAvatar(GridItem item)
    {
    }
}
