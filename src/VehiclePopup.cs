/*
 * A popup that fills itself from static fields set before Show. showType chooses the large layout
 * for added or locked vehicles or the small layout for unlocked ones, and vehicleImage,
 * vehicleEntry and captionText supply the content. Sharing sets VehicleSnapshot's statics, renders
 * an instance of SnapshotPrefab through the scene's SnapshotBooth, and passes the image with
 * localized texts to FacebookController.ShareMedia. TextureFromSprite is a separate coroutine that
 * renders the sprite through a material and shares that texture instead.
 */
using System;
using System.Collections;
using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.UI;
using SnapshotBooth;
using System.Collections.Generic;

public class VehiclePopup : Popup
{
    public enum ShowType
    {
        Added,
        Locked,
        Unlocked
    }

    /// <summary>
    /// Static and set by the caller before Show. They keep their values for later shows until
    /// overwritten.
    /// </summary>
    public static ShowType showType;
    public static Sprite vehicleImage;
    public static VehicleEntry vehicleEntry;
    public static string captionText;

    public LocalizedText titleLabel;
    public RectTransform smallRoot;
    public RectTransform bigRoot;
    public Text smallCaption;
    public LocalizedText smallText;
    public Image smallImage;
    public Text bigCaption;
    public Text bigText;
    public Image bigImage;
    public Image shareIconIos;
    public Image shareIconAndroid;
    public Image shareIconWeb;

    public RectTransform shareButton;
    public Material RenderVehicleMaterial;

    public Image BalloonShadow;
    public Image SpaceshipShadow;
    public GameObject SnapshotPrefab;


    public override void Show(bool showBlackout)
    {
        switch (showType)
        {
            case ShowType.Added:
                titleLabel.text = "vehicle_added";
                smallRoot.gameObject.SetActive(false);
                bigRoot.gameObject.SetActive(true);
                bigCaption.text = captionText;
                bigImage.sprite = vehicleImage;
                bigText.text = "vehicle_added_desc";

                ShowHardcodedShadows();

                break;
            case ShowType.Locked:
                titleLabel.text = "vehicle_locked";
                smallRoot.gameObject.SetActive(false);
                bigRoot.gameObject.SetActive(true);
                bigCaption.text = string.Empty;
                bigImage.sprite = vehicleImage;
                bigText.text = "vehicle_locked_desc";

                ShowHardcodedShadows();

                break;
            case ShowType.Unlocked:
                titleLabel.text = "vehicle_unlocked";
                smallRoot.gameObject.SetActive(true);
                bigRoot.gameObject.SetActive(false);
                smallCaption.text = captionText;
                smallImage.sprite = vehicleImage;
                smallText.text = "vehicle_unlocked_desc";

                // Only the Unlocked case sets the share icons, showing the Android one; the other
                // cases leave the icons as they were.
                shareIconIos.enabled = false;
                shareIconAndroid.enabled = true;
                shareIconWeb.enabled = false;

                ShowHardcodedShadows();

                SoundManager.PlaySound(SoundClip.Unlock, false);
                break;
            default:
                // Any other showType throws before base.Show, so the popup does not open.
                throw new ArgumentOutOfRangeException();
        }
        base.Show(showBlackout);
    }

    public void OnSharePressed()
    {
        // If the prefab's ISnapshotable is not a VehicleSnapshot, the cast yields null and sharing
        // stops with an error.
        VehicleSnapshot snapshotableComponent = SnapshotPrefab.GetComponent<ISnapshotable>() as VehicleSnapshot;

        if (snapshotableComponent == null)
        {
            Debug.LogError("Error sharing achievement. SnapshotPrefab must have a component implementing SnapshotBooth.ISnapshotable");
            return;
        }

        // These static snapshot fields are set before the layout is instantiated and snapshotted.
        VehicleSnapshot.Icon = vehicleImage;
        VehicleSnapshot.Title = vehicleEntry.name;
        VehicleSnapshot.ScaleFactor = vehicleEntry.scaleFactor;

        // The snapshot is taken from this instance, not from the prefab. The callback destroys the
        // instance once the image arrives.
        GameObject snapshotLayout = Instantiate(SnapshotPrefab);

        SnapshotBooth.SnapshotBooth snapshotBooth = FindObjectOfType<SnapshotBooth.SnapshotBooth>();

        snapshotBooth.SnapshotIt(
            snapshotLayout.GetComponent<ISnapshotable>(),
            (snapshot) =>
            {
                Destroy(snapshotLayout);
                string title = LocalizationManager.Instance.GetLocalizedString("vehicle_unlocked");
                string text = LocalizationManager.Instance.GetLocalizedString("share_vehicle_text");

                FacebookController.ShareMedia(title, text, snapshot);
            }
        );

    }

    /// <summary>
    /// Must run as a coroutine. After the frame ends, it blits the sprite's whole texture through
    /// RenderVehicleMaterial into a temporary render texture, copies the sprite's area out and
    /// shares the result.
    /// </summary>
    public IEnumerator TextureFromSprite()
    {
        Sprite sprite = vehicleImage;
        Material mat = RenderVehicleMaterial;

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

        // The texture takes the sprite's rect size and is first filled with opaque white, so any
        // pixels that ReadPixels does not cover stay white. For example, a 200 by 100 rect fills
        // 20000 pixels.
        Texture2D newTexture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height, TextureFormat.ARGB32, false);

        int pixelsCount = newTexture.width * newTexture.height;
        Color32[] pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), pixelsCount).ToArray();
        newTexture.SetPixels32(0, 0, newTexture.width, newTexture.height, pixels);

        Rect textureRect = sprite.textureRect;

        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Metal )
        {
            // On Metal, the rect's y is mirrored so the same area is read: texture height 1024, y
            // 100 and height 200 give y 724.
            textureRect.y = sprite.texture.height - textureRect.y - textureRect.height;
        }

        // Reads from the active render texture, which is tmp, and writes at the sprite's
        // textureRectOffset inside the new texture.
        newTexture.ReadPixels(textureRect, (int)sprite.textureRectOffset.x, (int)sprite.textureRectOffset.y);
        newTexture.Apply();

        // The previously active render texture is restored before the temporary one is released.
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(tmp);

        FacebookController.ShareMedia("Vehicle Unlocked!", "I just unlocked a new vehicle on Springfield Mania! #springfieldmania", newTexture);

    }


    public void ShowHardcodedShadows()
    {
        // Both shadows are hidden first, so an earlier show's shadow never stays; with no shadow
        // sprite, neither shows.
        if (BalloonShadow != null)
        {
            BalloonShadow.gameObject.SetActive(false);
        }
        if (SpaceshipShadow != null)
        {
            SpaceshipShadow.gameObject.SetActive(false);
        }
        if (vehicleEntry.imageShadowDown == null)
        {
            return;
        }

        // Only the entries with ids a_hotairballoon and a_spaceship get a shadow, each in its own
        // Image. Any other vehicle shows none, even if it has a shadow sprite.
        if (vehicleEntry.id == "a_hotairballoon")
        {
            if (BalloonShadow == null)
            {
                return;
            }

            BalloonShadow.sprite = vehicleEntry.imageShadowDown;
            BalloonShadow.gameObject.SetActive(true);
        }

        if (vehicleEntry.id == "a_spaceship")
        {
            if (SpaceshipShadow == null)
            {
                return;
            }

            SpaceshipShadow.sprite = vehicleEntry.imageShadowDown;
            SpaceshipShadow.gameObject.SetActive(true);
        }
    }

}
