/*
 * A popup for a weekly ranking result, driven by the static Position and Reward fields set before
 * Show. Positions 1 to 3 choose a trophy sprite and text. When the show completes, a DOTween tween
 * counts RewardSign up to Reward, and 0.2 s later GiveReward grants the coins and zeroes Reward.
 * Sharing renders a WeeklyRankingSnapshot through the scene's SnapshotBooth and hands the image to
 * SPShareUtility.ShareMedia.
 */
using Localization;
using SnapshotBooth;
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyRankingPopup : Popup
{
    public Image TrophyImage;
    public Text TrophyDesc;
    public Text RewardSign;
    public Sprite Trophy1;
    public Sprite Trophy2;
    public Sprite Trophy3;
    public string TrophyText1;
    public string TrophyText2;
    public string TrophyText3;
    /// <summary>
    /// Static and set by the caller before Show.
    /// </summary>
    public static int Position;
    public static int Reward;
    public Material ShareRenderingMaterial;
    public Image shareIconIos;
    public Image shareIconAndroid;
    public Image shareIconWeb;

    public GameObject SnapshotPrefab;
    
    

    public override void Show(bool showBlackout)
    {

        if (Position == 1)
        {
            TrophyImage.sprite = Trophy1;
            TrophyDesc.text = TrophyText1;
        }
        else if (Position == 2)
        {
            TrophyImage.sprite = Trophy2;
            TrophyDesc.text = TrophyText2;
        }
        else if (Position == 3)
        {
            TrophyImage.sprite = Trophy3;
            TrophyDesc.text = TrophyText3;
        }
        else
        {
            // Any other position hides the popup and shows nothing.
            Hide();
            return;
        }

        shareIconIos.enabled = false;
        shareIconAndroid.enabled = true;
        shareIconWeb.enabled = false;

        // Starts at zero for the count-up that begins when the show completes.
        RewardSign.text = "0";
        SoundManager.PlaySound(SoundClip.Unlock, false);
        base.Show(showBlackout);
    }

    protected override void OnShowComplete()
    {
        
        base.OnShowComplete();

        // Counts a float from 0 to Reward over 2 s, truncating the text to an int, so 149.7 shows
        // "149". Reward is read when the tween is created, so zeroing it in GiveReward does not
        // stop the count.
        DOTween.
            To(x => { RewardSign.text = ((int)x).ToString(); }, 0, Reward, 2f).
            SetEase(Ease.OutSine).
            OnStart(() =>
            {
                SoundManager.PlaySound(SoundClip.CollectCoins, false);
            });
        
        Invoke("GiveReward", .2f);
    }

    public void GiveReward()
    {
        // Reward is cleared after granting, so a later show without a new Reward counts to 0 and
        // grants nothing.
        if (Reward > 0)
        {
            StoreController.GiveCoinsPending(Reward);
        }
        
        Reward = 0;
    }

    public void OnSharePressed()
    {
        // Sharing stops with an error if the prefab's ISnapshotable is not a
        // WeeklyRankingSnapshot.
        WeeklyRankingSnapshot snapshotableComponent = SnapshotPrefab.GetComponent<ISnapshotable>() as WeeklyRankingSnapshot;

        if (snapshotableComponent == null)
        {
            Debug.LogError("Error sharing weekly ranking. SnapshotPrefab must have a component implementing SnapshotBooth.ISnapshotable");
            return;
        }

        WeeklyRankingSnapshot.Icon = TrophyImage.sprite;
        // "{x}" in the localized text becomes the rank; for example, "2" for second place.
        WeeklyRankingSnapshot.Title = LocalizationManager.Instance.GetLocalizedString("share_weekly_snapshot_text").Replace("{x}", Position.ToString());

        GameObject snapshotLayout = Instantiate(SnapshotPrefab);

        SnapshotBooth.SnapshotBooth snapshotBooth = FindObjectOfType<SnapshotBooth.SnapshotBooth>();

        snapshotBooth.SnapshotIt(
            snapshotLayout.GetComponent<ISnapshotable>(),
            (snapshot) =>
            {
                // The layout instance is destroyed once its image arrives.
                Destroy(snapshotLayout);
                string title = LocalizationManager.Instance.GetLocalizedString("weekly_ranking") + "!";
                string text = LocalizationManager.Instance.GetLocalizedString("share_weekly_rank_text");

                SPShareUtility.ShareMedia(title, text, snapshot);
            }
        );
    }

    /// <summary>
    /// Must run as a coroutine. After the frame ends, it blits the trophy sprite's texture through
    /// ShareRenderingMaterial, copies the sprite's area into a white-filled texture and shares it.
    /// </summary>
    public IEnumerator TextureFromSprite()
    {
        Sprite sprite = TrophyImage.sprite;
        Material mat = ShareRenderingMaterial;

        yield return new WaitForEndOfFrame();

        RenderTexture tmp = RenderTexture.GetTemporary(
                            sprite.texture.width,
                            sprite.texture.height,
                            0,
                            RenderTextureFormat.ARGB32,
                            RenderTextureReadWrite.Linear);
        Graphics.Blit(sprite.texture, tmp, mat);

        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = tmp;

        Texture2D texture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height, TextureFormat.ARGB32, false);

        int pixelsCount = texture.width * texture.height;
        Color32[] pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), pixelsCount).ToArray();
        texture.SetPixels32(0, 0, texture.width, texture.height, pixels);

        Rect textureRect = sprite.textureRect;

        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Metal )
        {
            // On Metal, the rect's y is mirrored: texture height 512, y 0 and rect height 128 give
            // y 384.
            textureRect.y = sprite.texture.height - textureRect.y - textureRect.height;
        }

        texture.ReadPixels(textureRect, (int)sprite.textureRectOffset.x, (int)sprite.textureRectOffset.y);
        texture.Apply();

        // Restores the previously active render texture before releasing the temporary one.
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(tmp);
        
        SPShareUtility.ShareMedia("Achievement Unlocked!", "I just unlocked a new achievement on Springfield Mania! #springfieldmania share.example/app", texture);

    }
}
