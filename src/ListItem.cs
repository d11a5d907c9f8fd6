/*
 * List row that keeps references to its UI widgets and sends button and toggle presses to its
 * owning ListPopup's OnListItemPressed and image presses to OnListItemImagePressed; without an
 * owner, presses are dropped.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItem : MonoBehaviour {

	public Text title;
	public Text caption;
	public Image image;
	public Button button;
	public Toggle toggle;

	public ListPopup owner;
	public string parameter;

	public Text titleTop;
	public Text titleBottom;

    public Image flag;
    public GameObject LeftSeparator;

    #region event handlers

    public void OnButtonPressed() {

		if (owner) {

			owner.OnListItemPressed(this);

		}

	}

	public void OnTogglePressed() {

		if (owner ) {

			owner.OnListItemPressed(this);
		
		}

	}

    public void OnImagePressed()
    {
        if (owner)
        {
            owner.OnListItemImagePressed(this);
        }
    }

    #endregion

}
