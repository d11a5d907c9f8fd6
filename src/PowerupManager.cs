/*
 * Drives the four powerup buttons. Each press handler passes a PowerupType to
 * GameplayManager.instance unless the gameplay timer reads below 0.25. The rest of the class
 * controls how each button looks and whether it can be clicked, through two separate states.
 * "Availability" fades the button's own image to full or half alpha. "Enabled" sets interactable
 * and swaps the child images between the default UI material and GrayscaleMaterial, depending on
 * StoreController.CanUsePowerup. GetButtonForPower and GetTypeForButton map between types and
 * buttons in both directions and throw for anything outside the four. Awake registers this
 * instance with GameplayManager, so GameplayManager.instance must already exist at that point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PowerupManager : MonoBehaviour {
    public Button hintButton;
    public Button timeButton;
    public Button skipButton;
    public Button removeButton;

    public Material GrayscaleMaterial;

    public Sprite HintIcon;
    public Sprite TimeIcon;
    public Sprite SkipIcon;
    public Sprite RemoveIcon;

    public int hintCost = 1;
    public int timeCost = 10;
    public int skipCost = 25;
    public int removeCost = 60;

    public void OnHintPowerupPressed() {
        // Presses are dropped while timer.time is below 0.25, and each of the four handlers
        // repeats this guard.
        if( GameplayManager.instance.timer.time < 0.25f ) return;
        GameplayManager.instance.OnPowerupButtonPressed(PowerupType.Hint);
    }

    public void OnTimePowerupPressed() {
        if( GameplayManager.instance.timer.time < 0.25f ) return;
        GameplayManager.instance.OnPowerupButtonPressed(PowerupType.Time);
    }

    public void OnSkipPowerupPressed() {
        if( GameplayManager.instance.timer.time < 0.25f ) return;
        GameplayManager.instance.OnPowerupButtonPressed(PowerupType.Skip);
    }

    public void OnRemovePowerupPressed() {
        if( GameplayManager.instance.timer.time < 0.25f ) return;
        GameplayManager.instance.OnPowerupButtonPressed(PowerupType.Remove);
    }

    public void ReactivatePowerups(bool complete) {
        // This is read before the calls below reset the skip button; otherwise its earlier state
        // would be lost. When complete is false, a skip button that was not interactable stays
        // faded and grayed.
        bool wasSkipButtonInteractable = skipButton.interactable;

        // Both passes also touch the skip button, and the branch below then overrides that for
        // skip alone.
        SetButtonsAvailability(true);
        SetButtonsEnabled(true);

        if(complete) {
            SetButtonAvailability(skipButton, true);
            SetButtonEnabled(skipButton, true);
        }
        else {
            SetButtonAvailability(skipButton, wasSkipButtonInteractable);
            SetButtonEnabled(skipButton, wasSkipButtonInteractable);
        }
    }

    public void SetButtonsAvailability(bool enabled) {
        SetButtonAvailability(hintButton, enabled);
        SetButtonAvailability(timeButton, enabled);
        SetButtonAvailability(skipButton, enabled);
        SetButtonAvailability(removeButton, enabled);
    }
    public void SetButtonsEnabled(bool enabled) {
        SetButtonEnabled(hintButton, enabled);
        SetButtonEnabled(timeButton, enabled);
        SetButtonEnabled(skipButton, enabled);
        SetButtonEnabled(removeButton, enabled);
    }
    public Button GetButtonForPower(PowerupType type) {
        switch(type) {
            case PowerupType.Hint: return hintButton;
            case PowerupType.Time: return timeButton;
            case PowerupType.Skip: return skipButton;
            case PowerupType.Remove: return removeButton;
            // Any value beyond the four types throws instead of returning null.
            default: throw new ArgumentOutOfRangeException();
        }
    }
    public PowerupType GetTypeForButton(Button button) {
        if(button == hintButton) return PowerupType.Hint;
        if(button == timeButton) return PowerupType.Time;
        if(button == skipButton) return PowerupType.Skip;
        if(button == removeButton) return PowerupType.Remove;
        // A button that is not one of the four fields throws, so SetButtonEnabled can only be
        // given these buttons.
        throw new ArgumentOutOfRangeException();
    }

    public void SetButtonAvailability(PowerupType type, bool enabled) {
        SetButtonAvailability(GetButtonForPower(type), enabled);
    }

    public void SetButtonAvailability(Button button, bool enabled) {
        // Availability is only visual: alpha goes to 1 or 0.5 over 0.25 seconds, and interactable
        // is not changed.
        button.image.DOFade(enabled ? 1.0f : 0.5f, 0.25f);
    }

    public void SetButtonEnabled(PowerupType type, bool enabled) {
        SetButtonEnabled(GetButtonForPower(type), enabled);
    }

    public void SetButtonEnabled(Button button, bool enabled) {
        button.interactable = enabled;

        bool hasEnoughCoinsForPower = StoreController.CanUsePowerup(GetTypeForButton(button));

        // A disabled button is always grayed, even when the powerup is affordable.
        if(enabled == false) hasEnoughCoinsForPower = false;

        if(hasEnoughCoinsForPower) {
            // The material is applied under the button's parent, so the parent object must be the
            // root of the button's visuals.
            ApplyMaterialToPowerupButton(Graphic.defaultGraphicMaterial, button.transform.parent.gameObject); //default material
        }
        else {
            ApplyMaterialToPowerupButton(GrayscaleMaterial, button.transform.parent.gameObject);
        }
    }

    public void ApplyMaterialToPowerupButton(Material material, GameObject buttonRoot) {
        Image[] images = buttonRoot.GetComponentsInChildren<Image>();

        foreach(var image in images) {
            // Only the root keeps its material; every nested Image, including the button's own
            // image, gets the given one.
            if(image.gameObject == buttonRoot) continue; //Do not use material on root button;
            image.material = material;
        }
    }

	void Awake() {
        GameplayManager.instance.powerupManager = this;
	}
}
