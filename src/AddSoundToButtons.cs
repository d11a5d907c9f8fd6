/*
 * At Start, gives every active Button and Toggle in the scene, or with the overload those under a
 * given root, a PressReleaseCatcher that plays the press and release clips, and tags interactable
 * ones "Button". Objects that already carry a catcher are skipped, so both overloads can run
 * repeatedly without stacking sounds.
 */
using UnityEngine;
using UnityEngine.UI;

public class AddSoundToButtons : MonoBehaviour
{
	public bool shouldChange;
	public SoundClip pressSound;

	private void Start()
	{
		AddSoundToAllButtons();
	}

	public void AddSoundToAllButtons()
	{
		Button[] buttons = FindObjectsOfType<Button>();
		
		foreach (Button button in buttons)
		{
			AddSoundToButton(button);
		}
		Toggle[] toggles = FindObjectsOfType<Toggle>();
		
		foreach (Toggle t in toggles)
		{
			AddSoundToButton(t);
		}
	}

	public void AddSoundToAllButtons(GameObject rootObject)
	{
		Button[] buttons = rootObject.GetComponentsInChildren<Button>();
		
		foreach (Button button in buttons)
		{
			AddSoundToButton(button);
		}
		Toggle[] toggles = rootObject.GetComponentsInChildren<Toggle>();
		
		foreach (Toggle t in toggles)
		{
			AddSoundToButton(t);
		}
	}

	protected void AddSoundToButton(Selectable button)
	{
		if (button.gameObject.GetComponent<PressReleaseCatcher>() != null)
		{
			return;
		}

		PressReleaseCatcher catcher = button.gameObject.AddComponent<PressReleaseCatcher>();
		catcher.OnPointerUpCallback = () => SoundManager.PlaySound(SoundClip.ItemRelease);
		catcher.OnPointerDownCallback = () => SoundManager.PlaySound(SoundClip.ItemPress);
		catcher.Button = button;
		// Objects tagged "Map" keep their tag, as do controls that are not interactable.
		if (button.gameObject.tag != "Map" && button.IsInteractable())
        {
            button.gameObject.tag = "Button";
        }
	}

	public void OnButtonPressed(Button button)
	{
		// Plays the configured pressSound, separate from the press and release clips set by the
		// catchers.
		SoundManager.PlaySound(pressSound);
	}
}
