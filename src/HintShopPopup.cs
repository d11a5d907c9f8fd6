/*
 * Shop list popup that builds one row per sprite in images on its first show and keeps those rows
 * for later shows. Each row is filled from the parallel arrays at a running index img, which wraps
 * back to zero after the last sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class HintShopPopup : ListPopup
{
    protected int img = 0;
    public Sprite[] images;
    public string[] descriptions;
    public string[] costs;
    public string[] actions;
    public string[] parameters;
    protected bool wasInitiated = false;

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);
        if (!wasInitiated)
        {
            for (int i = 0; i < images.Length; i++)
            {
                AddItemToList(Instantiate(listItemPrefab));
            }
            wasInitiated = true;
        }
    }

    #region abstract methods

    protected override ListItem AddItemToList(GameObject item)
    {
        ListItem listItem = base.AddItemToList(item);
        listItem.image.sprite = images[img];
        // Rows below index 6 show the description as the main title; later rows split description
        // and action into the top and bottom titles. So costs and descriptions need an entry for
        // every sprite, and actions for each index from 6 up.
        if (img < 6)
        {
            listItem.caption.text = costs[img];
            listItem.title.text = descriptions[img];
            listItem.titleTop.text = string.Empty;
            listItem.titleBottom.text = string.Empty;
        }
        else
        {
            listItem.caption.text = costs[img];
            listItem.title.text = string.Empty;
            listItem.titleTop.text = descriptions[img];
            listItem.titleBottom.text = actions[img];
        }

        // Odd rows get a fully transparent background, so the rows alternate in shading.
        if (img % 2 == 1)
        {
            listItem.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        }

        img++;
        if (img >= images.Length)
        {
            img = 0;
        }

        return listItem;
    }

    protected override void OnShowComplete()
    {
        (list.transform as RectTransform).anchoredPosition = new Vector2((list.transform as RectTransform).anchoredPosition.x, 0f);
        base.OnShowComplete();
    }
    #endregion
}
