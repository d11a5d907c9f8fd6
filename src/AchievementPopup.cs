/*
 * Shows one achievement in a popup with one of three layouts: unlocked, locked with a silhouetted
 * picture, or a friend's. Callers hand data over through static state: SetAchievement stores the
 * achievement, and the Friend and AnimateReward flags are set before the popup opens. Show fills
 * all three layouts and then activates one of them. Friend is cleared at the end of Show, and
 * AnimateReward is cleared once OnShowComplete has started the reward count. OnSharePressed
 * renders a snapshot layout to a texture and posts it through FacebookController, while the
 * TextureFromSprite coroutine renders the bare sprite instead.
 */
using UnityEngine;
using UnityEngine.UI;

using SnapshotBooth;

using System.Collections;
using System.Linq;
using Localization;

using DG.Tweening;

public class AchievementPopup : Popup {
	/// <summary>
	/// Set by a caller before showing; when true, the reward counts up from 0 after the show
	/// animation, and the flag is then cleared.
	/// </summary>
	public static bool AnimateReward = false;

	public LocalizedText Caption;
	public GameObject LayoutUnlocked;
	public Image PictureUnlocked;
	public LocalizedText AchievementTitleUnlocked;
	public LocalizedText AchievementDescriptionUnlocked;
	public Text AchievementRewardUnlocked;
	public GameObject ShareButton;

	public GameObject LayoutLocked;
	public Image PictureLocked;
	public LocalizedText AchievementTitleLocked;
	public LocalizedText AchievementDescriptionLocked;
	public Text AchievementRewardLocked;

	public GameObject LayoutFriendUnlocked;
	public Image PictureFriendUnlocked;
	public LocalizedText AchievementTitleFriendUnlocked;
	public LocalizedText AchievementDescriptionFriendUnlocked;

	public Material SilhouetteMaterial;

	//Sharing stuff
	public Material ShareRenderingMaterial;
	public Image shareIconIos;
	public Image shareIconAndroid;
	public Image shareIconWeb;

	public GameObject SnapshotPrefab;

	private static Achievement _achievement;

	/// <summary>
	/// When true, the next Show uses the friend layout with no share button, whatever the unlock
	/// state; Show clears it afterwards.
	/// </summary>
	public static bool Friend;

	public override void Show (bool showBlackout)
	{
		// Returning here skips base.Show, so the popup stays hidden and Friend keeps its value for
		// the next call.
		if (_achievement == null) {
			Debug.LogError("Achievement is not set");
			return;
		}
		base.Show (showBlackout);
		// The unlocked layout, with its share button, is the default; the branches below switch to
		// the friend or locked layout.
		LayoutLocked.SetActive(false);
		LayoutUnlocked.SetActive(true);
		LayoutFriendUnlocked.SetActive(false);
		ShareButton.gameObject.SetActive(true);
		Caption.text = "achievement_unlocked";
		PictureLocked.sprite = _achievement.Image;
		PictureLocked.material = SilhouetteMaterial;
		PictureUnlocked.sprite = _achievement.Image;
		PictureFriendUnlocked.sprite = _achievement.Image;
		// Titles go straight to the underlying TextComponent, while the caption and descriptions
		// are given string ids through LocalizedText.text.
		AchievementTitleLocked.TextComponent.text = _achievement.Name;
		AchievementTitleUnlocked.TextComponent.text = _achievement.Name;
		AchievementTitleFriendUnlocked.TextComponent.text = _achievement.Name;
		AchievementDescriptionLocked.text = _achievement.DescriptionStringId;
		AchievementDescriptionUnlocked.text = _achievement.DescriptionStringId;
		AchievementDescriptionFriendUnlocked.text = _achievement.DescriptionStringId;

		shareIconIos.enabled = false;
		shareIconAndroid.enabled = true;
		shareIconWeb.enabled = false;

		// Starting at "0" lets the tween in OnShowComplete count up to the reward; otherwise the
		// full value is shown at once.
		if (AchievementPopup.AnimateReward) {
			AchievementRewardLocked.text = "0";
			AchievementRewardUnlocked.text = "0";
		} else {
			AchievementRewardLocked.text = _achievement.Reward.ToString();
			AchievementRewardUnlocked.text = _achievement.Reward.ToString();
		}

		// The friend check comes first, so a friend's locked achievement still shows the friend
		// layout.
		if (Friend) {
			LayoutLocked.SetActive(false);
			LayoutUnlocked.SetActive(false);
			LayoutFriendUnlocked.SetActive(true);
			ShareButton.gameObject.SetActive(false);
		} else if (!_achievement.Unlocked) {
			LayoutLocked.SetActive (true);
			LayoutUnlocked.SetActive (false);
			Caption.text = "achievement_locked";
			ShareButton.gameObject.SetActive(false);
		} else if (_achievement.Unlocked && AchievementPopup.AnimateReward) {
			SoundManager.PlaySound (SoundClip.Unlock);
		}
		AchievementPopup.Friend = false;
	}

	protected override void OnShowComplete ()
	{
		base.OnShowComplete ();
		if (AnimateReward) {			
			// Tweens a float from 0 to Reward over one second with OutSine and truncates it to an
			// int on each step; with a reward of 100, halfway through the value is sin(π/4)·100 ≈
			// 70.7, shown as 70.
			DOTween.To((x)=>{ 
				this.AchievementRewardUnlocked.text = ((int)x).ToString();
				this.AchievementRewardLocked.text = ((int)x).ToString();
			}, 0f, _achievement.Reward, 1f).SetEase(Ease.OutSine).OnStart (()=>{
				SoundManager.PlaySound (SoundClip.CollectCoins);
			});
			AchievementPopup.AnimateReward = false;
		}
	}

	public static void SetAchievement (Achievement a)
	{
		_achievement = a;
	}

	public void OnSharePressed ()
	{
		// The prefab's ISnapshotable component must be an AchievementSnapshot; any other
		// implementation gives null here, and sharing stops.
		var achievementSnapshot = this.SnapshotPrefab.GetComponent<ISnapshotable>() as AchievementSnapshot;

		if (achievementSnapshot == null) {
			Debug.LogError("Error sharing achievement. SnapshotPrefab must have a component implementing SnapshotBooth.ISnapshotable");
			return;
		}

		// The achievement data is handed over through AchievementSnapshot's static fields, which
		// are set before the copy is instantiated.
		AchievementSnapshot.Icon = _achievement.Image;
		AchievementSnapshot.Title = _achievement.Name;
		AchievementSnapshot.DescriptionStringId = _achievement.DescriptionStringId;

		GameObject snapshotLayout = GameObject.Instantiate(this.SnapshotPrefab);
		// A SnapshotBooth must exist in the scene; the copy is destroyed once the snapshot texture
		// arrives, and the texture is then shared with a localized title and text.
		var snapshotUtils = FindObjectOfType<SnapshotBooth.SnapshotBooth>();

		snapshotUtils.SnapshotIt(snapshotLayout.GetComponent<SnapshotBooth.ISnapshotable>(), (Texture2D snapshot) => {
			GameObject.Destroy(snapshotLayout);
			string title = LocalizationManager.Instance.GetLocalizedString ("achievement_unlocked");
			string description = LocalizationManager.Instance.GetLocalizedString ("share_achievement_text");
			FacebookController.ShareMedia(title, description, snapshot);
		});
	}

	public IEnumerator TextureFromSprite()
	{
		var sprite = _achievement.Image;
		var material = this.ShareRenderingMaterial;

		yield return new WaitForEndOfFrame();

		// The whole atlas texture is blitted through ShareRenderingMaterial into a linear ARGB32
		// temporary texture, which is made active so that ReadPixels reads from it.
		var tmp = RenderTexture.GetTemporary(
			sprite.texture.width,
			sprite.texture.height,
			0,
			RenderTextureFormat.ARGB32,
			RenderTextureReadWrite.Linear,
			1);
		Graphics.Blit(sprite.texture, tmp, material);

		RenderTexture previous = RenderTexture.active;
		RenderTexture.active = tmp;

		Texture2D newTexture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height, TextureFormat.ARGB32, false);
		var pixelsCount = newTexture.width * newTexture.height;
		// The new texture is filled white first, so any area the read rectangle does not cover
		// stays white.
		var pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), pixelsCount).ToArray();

		newTexture.SetPixels32(0, 0, newTexture.width, newTexture.height, pixels);
		Rect textureRect = sprite.textureRect;
		// On Metal the rectangle's y is mirrored: with a 512-pixel texture, y 100 and height 64
		// become 512 − 100 − 64 = 348.
		if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Metal) {
			textureRect.y = sprite.texture.height - textureRect.y - textureRect.height;
		}
		newTexture.ReadPixels(textureRect, (int)sprite.textureRectOffset.x, (int)sprite.textureRectOffset.y);
		newTexture.Apply();

		RenderTexture.active = previous;
		RenderTexture.ReleaseTemporary(tmp);

		FacebookController.ShareMedia ("Achievement Unlocked!", "I just unlocked a new achievement on Springfield Mania! #springfieldmania", newTexture);
	}
}
