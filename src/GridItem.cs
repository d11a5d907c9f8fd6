/*
 * Grid cell that keeps references to its UI widgets and sends its button and toggle presses to the
 * GridPopup set as owner; with no owner set, presses are dropped.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridItem : MonoBehaviour {

	public Text title;
	public Text caption;
	public Image image;
	public Button button;
	public Toggle toggle;
	public GameObject LeftSeparator;

	public GridPopup owner;
	public string parameter;

	public Text titleTop;
	public Text titleBottom;

	#region event handlers

	public void OnButtonPressed() {

		if (owner) {

			owner.OnListItemPressed(this);

		}

	}

	public void OnTogglePressed() {

		if (owner) {

			owner.OnListItemPressed(this);
		
		}

	}

	#endregion

}
