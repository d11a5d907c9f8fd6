/*
 * Opens the profile popup for UserFbId when the avatar is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapExtraAvatar : MonoBehaviour 
{
	public string UserFbId;

	public Button ButtonComponent;

	public	void OnItemPressed()
	{
		ProfilePopup.ShowForUser (UserFbId);
	}
}
