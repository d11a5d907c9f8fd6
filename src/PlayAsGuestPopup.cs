/*
 * Collects a guest nickname and an avatar, validates both locally, and hands them to the shared
 * SplashSelector. Show resets the form. Confirm collapses whitespace runs in the nickname, checks
 * its length, and checks that OnAvatarSelect has supplied a gender and avatar. On success, Confirm
 * locks the confirm button and the avatar toggles, then calls OnGuestConfirmed.
 * NicknameValidationError and AvatarValidationError turn numeric codes into messages and
 * highlighting, and a code of 0 or below clears the error. A nickname error also unlocks the form,
 * so an error reported after a locked submit lets the player try again.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class PlayAsGuestPopup : Popup
{
    public Button ConfirmButton;

    public ToggleGroup AvatarToggles;
    public Text AvatarValidationText;

    public InputField NicknameInput;
    public Text NicknameValidationText;

    public Sprite InputNormalSprite;
    public Sprite InputErrorSprite;
    
    /// <summary>
    /// -1 in either field means no avatar has been chosen, and ValidateAvatar fails until
    /// OnAvatarSelect sets both fields.
    /// </summary>
    private int _gender = -1;
    private int _avatarId = -1;

    public static SplashSelector Controller;

	public Material GrayscaleMaterial;

    public override void Show(bool showBlackout)
    {
        base.Show(showBlackout);
        
        // Each show starts from a blank, unlocked form with normal button materials and no error
        // text.
        AvatarToggles.SetAllTogglesOff();
        NicknameInput.text = string.Empty;


		SetPopupInteractable(true);
        
        AvatarValidationText.enabled = false;
        NicknameValidationText.enabled = false;

        (NicknameInput.targetGraphic as Image).sprite = InputNormalSprite;
    }

    public override void OnConfirmButtonPressed()
    {
        // Runs of two or more whitespace characters become one space, so "ab  cd" (6 characters)
        // becomes "ab cd" (5 characters). A single leading or trailing space is kept. The
        // collapsed text is what gets validated and sent.
        Regex r = new Regex("\\s\\s+");
        string nickname = r.Replace(NicknameInput.text, " ");
        
        // Both checks run before their results are combined, so nickname and avatar errors can
        // appear together from one press.
        bool nicknameValidationResult = ValidateNickname(nickname);
        bool avatarValidationResult = ValidateAvatar();

        if (nicknameValidationResult && avatarValidationResult)
        {
            // The form is locked before the callback so a second press can't submit again. It
            // stays locked until NicknameValidationError unlocks it or Show resets it.
            ConfirmButton.interactable = false;
			SetButtonMaterial(GrayscaleMaterial);

            AvatarToggle[] avatarToggles = AvatarToggles.GetComponentsInChildren<AvatarToggle>();
            foreach (AvatarToggle avatarToggle in avatarToggles)
            {
                avatarToggle.ToggleComponent.interactable = false;
            }
            
            Controller.OnGuestConfirmed(nickname, _avatarId, _gender);
            base.OnConfirmButtonPressed();
        }
    }

    private void SetPopupInteractable(bool interactable)
    {
        if (interactable)
        {
            ConfirmButton.interactable = true;
            SetButtonMaterial(ConfirmButton.image.defaultMaterial);

            AvatarToggle[] avatarToggles = AvatarToggles.GetComponentsInChildren<AvatarToggle>();
            foreach (AvatarToggle avatarToggle in avatarToggles)
            {
                avatarToggle.ToggleComponent.interactable = true;
            }
        }
        else
        {
            ConfirmButton.interactable = false;
			SetButtonMaterial(GrayscaleMaterial);     
            
            AvatarToggle[] avatarToggles = AvatarToggles.GetComponentsInChildren<AvatarToggle>();
            foreach (AvatarToggle avatarToggle in avatarToggles)
            {
                avatarToggle.ToggleComponent.interactable = false;
            }
        }
    }
    
	private void SetButtonMaterial(Material material)
	{
		// Every Graphic under the confirm button's parent takes this material, so the button's
		// siblings are greyed out and restored together with it.
		Graphic[] graphic = ConfirmButton.transform.parent.GetComponentsInChildren<Graphic>();
		foreach (Graphic gra in graphic)
		{
			gra.material = material;
		}
	}
    
    /// <summary>
    /// Only toggles whose Gender matches are selected and told the avatar id. All other toggles are
    /// unselected, so one gender group shows a selection at a time.
    /// </summary>
    public void OnAvatarSelect(int avatarId, int gender)
    {
        _gender = gender;
        _avatarId = avatarId;

        AvatarToggle[] avatarToggles = AvatarToggles.GetComponentsInChildren<AvatarToggle>();
        foreach (AvatarToggle avatarToggle in avatarToggles)
        {
            if (avatarToggle.Gender == gender)
            {
                avatarToggle.Select();
                avatarToggle.OnAvatarSelected(avatarId);
            }
            else
            {
                avatarToggle.Unselect();
            }
        }
    }
    
    public void NicknameValidationError(int errorCode)
    {
        // A code of 0 or below hides the message and restores the normal input sprite without
        // changing whether the form is interactable.
        if (errorCode <= 0)
        {
            NicknameValidationText.enabled = false;
            (NicknameInput.targetGraphic as Image).sprite = InputNormalSprite;
            return;
        }

        // Codes 1 to 5 set a message. Any other positive code keeps the previous message text but
        // still shows the error state.
        switch (errorCode)
        {
            case 1:
            {
                NicknameValidationText.text = "Nickname must be at least 3 characters.";
                break;
            }
            case 2:
            {
                NicknameValidationText.text = "You can't leave  this empty.";
                break;
            }
            case 3:
            {
                NicknameValidationText.text = "That nickname is taken. Try another.";
                break;
            }
            case 4:
            {
                NicknameValidationText.text = "Offensive words are not welcome here. Choose another name.";
                break;
            }
            case 5:
            {
                NicknameValidationText.text = "Nickname must be less than 25 characters long.";
                break;
            }
        }

        NicknameValidationText.enabled = true;
        (NicknameInput.targetGraphic as Image).sprite = InputErrorSprite;

        // Unlocking here undoes the lock that Confirm sets before calling OnGuestConfirmed, so an
        // error reported back lets the player edit and resubmit.
        SetPopupInteractable(true);
    }

    public void AvatarValidationError(int errorCode)
    {
        // Clearing the error re-syncs each toggle's selected look with its current isOn state.
        if (errorCode <= 0)
        {
            AvatarValidationText.enabled = false;

            AvatarToggle[] avatarToggles = AvatarToggles.GetComponentsInChildren<AvatarToggle>();
            foreach (AvatarToggle avatarToggle in avatarToggles)
            {
                if (avatarToggle.ToggleComponent.isOn)
                {
                    avatarToggle.Select();
                }
                else
                {
                    avatarToggle.Unselect();
                }
            }

            return;
        }

        switch (errorCode)
        {
            // Code 1 is the only avatar error handled. Every avatar toggle is flagged, because no
            // gender group has been chosen yet.
            case 1:
            {
                AvatarValidationText.text = "Select an avatar";
                AvatarValidationText.enabled = true;

                AvatarToggle[] avatarToggles = AvatarToggles.GetComponentsInChildren<AvatarToggle>();
                foreach (AvatarToggle avatarToggle in avatarToggles)
                {
                    avatarToggle.ValidationError();
                }

                break;
            }
        }
    }

    private bool ValidateNickname(string nickname)
    {
        // The length checks map to codes like this: 0 characters gives code 2, 1 or 2 characters
        // gives code 1, 3 to 24 characters is accepted, and 25 or more gives code 5. Codes 3 and 4
        // never come from this method.
        if (nickname.Length <= 0)
        {
            NicknameValidationError(2);
            return false;
        }
        
        if (nickname.Length < 3)
        {
            NicknameValidationError(1);
            return false;
        }

        if (nickname.Length > 24)
        {
            NicknameValidationError(5);
            return false;
        }
        
        // Passing 0 clears any nickname error left from an earlier attempt.
        NicknameValidationError(0);

        return true;
    }

    private bool ValidateAvatar()
    {
        // Both values come only from OnAvatarSelect, so pressing Confirm before any avatar pick
        // always fails here with code 1.
        if (_gender < 0 || _avatarId < 0)
        {
            AvatarValidationError(1);
            return false;
        }

        return true;
    }
}
