/*
 * Drives the look of one avatar choice: a white outline and checkbox when selected, a red outline
 * on a validation error, and the avatar sprite taken by index from the guest avatars holder.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarToggle : MonoBehaviour {

	public Toggle ToggleComponent;
	public Image Outline;
	public Image Checkbox;
	public Image AvatarImage;
	public int Gender;

	public void Select ()
	{		
		Outline.enabled = true;
		Outline.color = Color.white;
		Checkbox.enabled = true;
		ToggleComponent.isOn = true;
	}

	public void Unselect ()
	{
		Outline.enabled = false;
		ToggleComponent.isOn = false;
	}

	public void ValidationError ()
	{
		Outline.enabled = true;
		Outline.color = Color.red;
	}

	public void OnAvatarSelected (int avatarId)
	{
		this.Select ();
		AvatarImage.sprite = VehicleDatabase.Instance.GuestAvatarsHolder.GetSpriteByIndex (avatarId);
	}
}
