/*
 * Fills one achievement cell, silhouetting the icon while the achievement is locked. An
 * achievement with progress is checked when shown: it is granted if complete, or otherwise shown
 * with a progress bar and a smaller icon. Pressing the cell opens AchievementPopup through its
 * static setters.
 */
using UnityEngine;
using Localization;
using DG.Tweening;
using SnapshotBooth;
using UnityEngine.UI;

public class AchievementScreenItem : MonoBehaviour {
	public LocalizedText Title;
	public Image Icon;
	public Image IconSmaller;
	public ProgressBar ProgressBar;
	public Button AchievementButton;
	public Material SilhouetteMaterial;

	public bool OpenUnlockedOnly;
	public bool FriendAchievement;

	private Achievement _achievement;

	public void Init (Achievement a)
	{
		_achievement = a;
		Title.TextComponent.text = a.Name;
		Icon.sprite = a.Image;
		IconSmaller.sprite = a.Image;
		if (!a.Unlocked) {
			Icon.material = SilhouetteMaterial;
			IconSmaller.material = SilhouetteMaterial;
			if (a.HasProgress) {
				// CheckRule returns a fraction in which 1 or more means complete; only the
				// player's own achievements are granted, but Unlocked is set on the object either
				// way.
				float progress = a.CheckRule (a);
				if (progress >= 1f) {
					if (!FriendAchievement) {
						AchievementManager.Instance.GiveAchievement (a);
					}
					a.Unlocked = true;
					Icon.material = Icon.defaultMaterial;
					IconSmaller.material = IconSmaller.defaultMaterial;
					this.ProgressBar.gameObject.SetActive (false);
					Icon.gameObject.SetActive (true);
					IconSmaller.gameObject.SetActive (false);
				} else {
					this.ProgressBar.gameObject.SetActive (true);
					this.ProgressBar.ShowProgress (progress, progress, () => {});
					if (FriendAchievement || OpenUnlockedOnly) {
						AchievementButton.interactable = false;
					}
					Icon.gameObject.SetActive (false);
					IconSmaller.gameObject.SetActive (true);
				}
			}
		}
	}

	public void OnItemPressed ()
	{
		if (FriendAchievement && !_achievement.Unlocked) {
			return;
		}
		if (OpenUnlockedOnly && !_achievement.Unlocked) {
			return;
		}
		// Friend and the achievement are set before PopupShow because the popup's Show reads both.
		if (this.FriendAchievement) {
			AchievementPopup.Friend = true;
		}
		AchievementPopup.SetAchievement (_achievement);
		FindObjectOfType<PopupManager> ().PopupShow (PopupType.AchievementsPopup);
	}
}
