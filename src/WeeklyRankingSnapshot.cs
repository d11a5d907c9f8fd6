/*
 * Weekly ranking card for the snapshot booth. Callers set the static Icon and Title, and the booth
 * calls Init to apply them. The capture size is the background sprite's texture size.
 */
using UnityEngine;

public class WeeklyRankingSnapshot : MonoBehaviour, SnapshotBooth.ISnapshotable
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

    public void Init()
    {
        _iconSprite.sprite = Icon;

        _text.text = Title;
    }
}
