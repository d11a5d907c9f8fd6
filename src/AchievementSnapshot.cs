/*
 * Fills an achievement card from static values that must be set before Init is called, and reports
 * the background texture's pixel size as the snapshot size for the snapshot booth.
 */
using UnityEngine;

public class AchievementSnapshot : MonoBehaviour, SnapshotBooth.ISnapshotable
{
    [SerializeField]
    private SpriteRenderer _backgroundSprite;
    [SerializeField]
    private SpriteRenderer _iconSprite;
    [SerializeField]
    private TextMesh _text;
    [SerializeField]
    private TextMesh _desc;

	public static Sprite Icon;
	public static string Title;
	public static string TitleStringId;
	public static string Description;
	public static string DescriptionStringId;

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

	public void Init()
	{
        _iconSprite.sprite = Icon;
        // Titles over 25 characters are cut to 25 plus "...", so a 30-character title becomes 28
        // characters; the static Title itself is overwritten.
        if (Title.Length > 25)
        {
            Title = Title.Substring(0, 25) + "...";
        }
        _text.text = Title;
        _desc.text = Description;
		// A localized string replaces Description whenever a description id is given.
		if (!string.IsNullOrEmpty(DescriptionStringId))
        {
			_desc.text = Singleton<Localization.LocalizationManager>.Instance.GetLocalizedString(DescriptionStringId);
        }
	}
}
