/*
 * Lays out a question card for the snapshot booth. Callers fill the static fields, then the booth
 * calls Init, which copies them into the serialized renderers. The capture size is read from the
 * background sprite's texture.
 */
using UnityEngine;

public class QuestionSnapshot : MonoBehaviour, SnapshotBooth.ISnapshotable
{
    [SerializeField] private SpriteRenderer _backgroundSprite;
    [SerializeField] private SpriteRenderer _iconSprite;
    [SerializeField] private GameObject _iconLayout;
    [SerializeField] private GameObject _textLayout;
    [SerializeField] private TextMeshFitter _text;
    [SerializeField] private TextMesh _text1;
    [SerializeField] private TextMesh _text2;
    [SerializeField] private TextMesh _text3;
    [SerializeField] private TextMesh _text4;
    /// <summary>
    /// Width and height are the background sprite's texture size in pixels, which the booth uses as
    /// the render size.
    /// </summary>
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

    /// <summary>
    /// These fields are static, so every instance shares them, and they must be set before Init
    /// runs.
    /// </summary>
    public static Question.QuestionType Type;
    public static Sprite Icon;
    public static string Text;
    public static string Answer1;
    public static string Answer2;
    public static string Answer3;
    public static string Answer4;

    public void Init()
    {
        // Only the Icon type shows the icon layout. Any other type shows the fitted question text
        // instead, and the four answers are written in both cases.
        if (Type == Question.QuestionType.Icon)
        {
            _iconSprite.sprite = Icon;
            _iconLayout.SetActive(true);
            _textLayout.SetActive(false);
        }
        else
        {
            _text.text = Text;
            _iconLayout.SetActive(false);
            _textLayout.SetActive(true);
        }

        _text1.text = Answer1;
        _text2.text = Answer2;
        _text3.text = Answer3;
        _text4.text = Answer4;
    }
}
