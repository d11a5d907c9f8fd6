/*
 * Base popup for vertical lists. AddItemToList grows the layout's height by the item's height,
 * parents the item last and sets this popup as its owner; RemoveItem destroys the item and shrinks
 * the height again. Subclasses override the press handlers.
 */
using UnityEngine;
using DG.Tweening;

public class ListPopup : Popup {

    public UnityEngine.UI.VerticalLayoutGroup list;
    public GameObject listItemPrefab;
    public bool scrollToTop = true;

	#region abstract methods

	protected virtual ListItem AddItemToList(GameObject item) {

		(list.transform as RectTransform).sizeDelta = new Vector2 ((list.transform as RectTransform).sizeDelta.x,(list.transform as RectTransform).sizeDelta.y + (item.transform as RectTransform).sizeDelta.y);

		item.transform.SetParent (list.transform);
		item.transform.SetAsLastSibling ();
		item.transform.localScale = Vector3.one;

		ListItem i = item.GetComponent<ListItem> ();

		i.owner = this;

		return i;
	}

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);
        // Tweens the list back to the top over the popup show time read from
        // GameplayManager.instance, which is used here without a null check.
        if (scrollToTop)
        {
            (list.transform as RectTransform).DOAnchorPos(new Vector2(0f, 0f), GameplayManager.instance.layoutManger.popupShowTime).SetEase(Ease.OutBack);
        }
    }

    public virtual void OnListItemPressed(ListItem item) {

		//abstract
	}

    public virtual void OnListItemImagePressed(ListItem item)
    { 
        //virtual
    }

	protected virtual void RemoveItem(GameObject item) {
      
        // Destroy takes effect at the end of the frame, so the item's RectTransform can still be
        // read on the next line to shrink the list.
        Destroy(item);

        (list.transform as RectTransform).sizeDelta = new Vector2((list.transform as RectTransform).sizeDelta.x, (list.transform as RectTransform).sizeDelta.y - (item.transform as RectTransform).sizeDelta.y);
	}

	#endregion

    protected override void OnShowComplete()
    {
        base.OnShowComplete();
    }
}
