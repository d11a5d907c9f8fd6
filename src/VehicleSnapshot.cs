/*
 * Vehicle card layout for the snapshot booth. Init copies the static Icon and Title into its
 * renderers, and the capture size comes from the background sprite's texture.
 */
using UnityEngine;

public class VehicleSnapshot : MonoBehaviour, SnapshotBooth.ISnapshotable
{
    [SerializeField] private SpriteRenderer _backgroundSprite;
    [SerializeField] private SpriteRenderer _iconSprite;
    [SerializeField] private TextMesh _text;
    public int GetSnapshotHeight()
    {
        return _backgroundSprite.sprite.texture.height;
    }

    public int GetSnapshotWidth()
    {
        return _backgroundSprite.sprite.texture.width;
    }

    public Transform GetTransform()
    {
        return GetComponent<Transform>();
    }
    
    public static Sprite Icon;
    public static string Title;

    public static float ScaleFactor = 1;

    public void Init()
    {
        _iconSprite.sprite = Icon;

        // Icon scale is 0.75 times ScaleFactor on every axis, so the default factor of 1 gives
        // 0.75.
        _iconSprite.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f) * ScaleFactor;

        _text.text = Title;
    }
}
