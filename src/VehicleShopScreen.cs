/*
 * A shop popup that rebuilds its category rows from a VehicleDatabase on every show. It creates
 * one VehicleCategory prefab instance per category and orders them by categoryOrder, with
 * categories holding new items moved to the front. While the show transition plays, scrolling is
 * disabled and StayInPlace coroutines keep the lists pinned; OnShowComplete stops them and turns
 * scrolling back on. Hiding reports the new-item count to MapLogic.
 */
using System.Collections;
using System.Collections.Generic;
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class VehicleShopScreen : Popup
{
    public GameObject categoryPrefab;
    public GridLayoutGroup list;
    public ToggleGroup group;
    public List<VehicleCategory> categories;

    public VehicleDatabase vehiclesData;

    public ScrollRect scroller;

    public string[] categoryOrder;

    private void Update()
    {
    }
    
    public void AddCategory(string nameStringId, VehicleEntry[] entries)
	{
        GameObject category = Instantiate(categoryPrefab);
        VehicleCategory categoryScript = category.GetComponent<VehicleCategory>();

        if (category == null || categoryScript == null)
        {
            return;
        }

        // Grows the grid to fit one more row but never shrinks it. With 2 categories, cell height
        // 100 and spacing 10, the height needed is 3 × 100 + 6 × 10 = 360.
        float contentSizeNeeded = (categories.Count + 1) * list.cellSize.y + (categories.Count + 4) * list.spacing.y;
        if (list.transform.rectTransform().rect.height < contentSizeNeeded)
        {
            list.transform.rectTransform().sizeDelta = new Vector2(list.transform.rectTransform().sizeDelta.x, contentSizeNeeded);
        }

        category.transform.rectTransform().SetParent(list.transform);
        category.transform.rectTransform().SetAsLastSibling();
        // Reparenting keeps world scale, so local scale is reset to one afterwards.
        category.transform.localScale = Vector3.one;
        categoryScript.popup = this;
        categoryScript.group = group;
        // The category's inner scroll view is handed the screen's outer scroller as its parent.
        categoryScript.GetComponentInChildren<ScrollRectEx>().parent = scroller.transform.rectTransform();
        categories.Add(categoryScript);
        // The label is given the string id, which the categoryOrder match in Show compares
        // against.
        categoryScript.nameLabel.text = nameStringId;

        for (int j = 0; j < entries.Length; j++)
        {
            categoryScript.AddItem(entries[j]);
        }
    }

    public override void Show(bool showBlackout)
    {
        scroller.enabled = false;

        if (vehiclesData == null)
        {
            vehiclesData = FindObjectOfType<VehicleDatabase>();
        }

        string[] categoryIds = vehiclesData.GetCategories();
        string[] categoryStringIds = vehiclesData.GetCategoryStringIds();

        // A popup shown again before it was hidden drops the rows of its earlier show first.
        for (int i = 0; i < categories.Count; i++)
        {
            Destroy(categories[i].gameObject);
        }
        categories.Clear();

        // categoryIds and categoryStringIds are paired by index, and the loop runs over the string
        // ids.
        for (int i = 0; i < categoryStringIds.Length; i++)
        {
            AddCategory(categoryStringIds[i], vehiclesData.GetVehiclesForCategory(categoryIds[i]));
        }

        // Each match is moved to the end in turn, so listed categories end up in categoryOrder's
        // sequence after the unlisted ones. For example, order B, A over rows A, B, C gives C, B,
        // A.
        for (int i = 0; i < categoryOrder.Length; i++)
        {
            for (int j = 0; j < categories.Count; j++)
            {
                if (categories[j].nameLabel.text == categoryOrder[i])
                {
                    categories[j].transform.SetAsLastSibling();
                }
            }
        }

        for (int i = 0; i < categories.Count; i++)
        {
            // Categories with new items go to the front, and a later one in the list lands ahead
            // of an earlier one.
            if (categories[i].HasNewItems())
            {
                categories[i].transform.SetAsFirstSibling();
            }
            categories[i].UpdateItems();
        }

        base.Show(showBlackout);


        // Started by name so that the matching StopCoroutine calls in OnShowComplete can stop it.
        StartCoroutine("StayInPlace");
        for (int i = 0; i < categories.Count; i++)
        {
            categories[i].scroller.enabled = false;
            categories[i].StartCoroutine("StayInPlace");
        }
    }

    protected override void OnShowComplete()
    {
        scroller.enabled = true;
        base.OnShowComplete();
        StopCoroutine("StayInPlace");
        for (int i = 0; i < categories.Count; i++)
        {
            categories[i].StopCoroutine("StayInPlace");
            categories[i].scroller.enabled = true;
        }
    }

    protected IEnumerator StayInPlace()
    {
        while (true)
        {
            // Resets the list's y to 0 at the end of every frame until it is stopped.
            list.transform.rectTransform().anchoredPosition = new Vector2(list.transform.rectTransform().anchoredPosition.x, 0.0f);
            yield return new WaitForEndOfFrame();
        }
    }

	public override void Hide()
	{
        FindObjectOfType<MapLogic>().ShowShopNewItems(vehiclesData.NewItemsCount());
		base.Hide();
	}

    /// <summary>
    /// Only the first active child VehicleItem with the id is notified.
    /// </summary>
    public void OnPurchaseComplete(string vehicleId)
    {
        VehicleItem[] items = GetComponentsInChildren<VehicleItem>();
        foreach (VehicleItem item in items)
        {
            if (item.id == vehicleId)
            {
                item.OnPurchaseCompleted();
                break;
            }
        }
    }
}
