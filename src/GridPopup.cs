/*
 * Base popup that lays items out in a GridLayoutGroup. Subclasses instantiate item prefabs and
 * pass them to AddItemToList, which resizes the grid, parents the item at the end and sets this
 * popup as the GridItem's owner so its presses reach OnListItemPressed.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class GridPopup : Popup {
    public GridLayoutGroup list;
    public GameObject listItemPrefab;
    public bool scrollToTop = true;

    #region abstract methods

    protected virtual GridItem AddItemToList(GameObject item) {

        // Sizes the grid for the rows already present and the one parented below.
        UpdateListSize(list.transform.childCount + 1);

        item.transform.SetParent(list.transform);
        item.transform.SetAsLastSibling();
        item.transform.localScale = Vector3.one;

        GridItem i = item.GetComponent<GridItem>();

        i.owner = this;

        return i;
    }

    public override void Show(bool showBlackout) {
        base.Show(showBlackout);

        // The scroll-to-top tween runs only while a GameplayManager instance exists, because its
        // popupShowTime sets the tween's duration.
        if (scrollToTop && GameplayManager.instance != null) {
            (list.transform as RectTransform).DOAnchorPos(new Vector2(0f, 0f), GameplayManager.instance.layoutManger.popupShowTime).SetEase(Ease.OutBack);
        }
    }

    public virtual void OnListItemPressed(GridItem item) {

        //abstract
    }

    protected virtual void RemoveItem(GameObject item) {
        Destroy(item);
    }

    #endregion
    /// <summary>
    /// Height is whole rows times cell height, with constraintCount taken as items per row: 7 items
    /// at 3 per row give ceil(7/3) = 3 rows, so 3 × cellSize.y; spacing and padding are not added.
    /// </summary>
    protected virtual void UpdateListSize(int itemsCount) {

        (list.transform as RectTransform).sizeDelta = new Vector2((list.transform as RectTransform).sizeDelta.x, Mathf.Ceil((float)itemsCount/(float)list.constraintCount) * (list.cellSize.y));

    }

    protected override void OnShowComplete() {
        base.OnShowComplete();
    }
}
