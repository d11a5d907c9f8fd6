/*
 * Wraps a TextMesh's text by words so that each line stays within MaxCharactersInLine. Assigning
 * through the text property stores the string and rewraps it immediately.
 */
using System.Text;
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class TextMeshFitter : MonoBehaviour
{
    public int MaxCharactersInLine;

    private TextMesh _textMeshComponent;
    private MeshRenderer _mesh;

    private bool _initialized;

    private void Start()
    {
        _textMeshComponent = GetComponent<TextMesh>();
    }

    public string text
    {
        get
        {
            // Start may not have run when text is first read or set, so the component is fetched
            // on first use.
            if (_textMeshComponent == null)
            {
                _textMeshComponent = GetComponent<TextMesh>();
            }
            return _textMeshComponent.text;
        }

        set
        {
            if (_textMeshComponent == null)
            {
                _textMeshComponent = GetComponent<TextMesh>();
            }
            _textMeshComponent.text = value;
            Fit();
        }
    }

    private void Fit()
    {
        string[] words = _textMeshComponent.text.Split(' ');
        StringBuilder stringBuilder = new StringBuilder();
        int currentCharacters = 0;
        foreach (string word in words)
        {
            int length = word.Length;
            // Spaces are not counted. With a limit of 10, "aa bbbb cccccc" becomes "aa bbbb
            // \ncccccc " because 6 + 6 exceeds 10.
            if (currentCharacters + length > this.MaxCharactersInLine)
            {
                stringBuilder.Append("\n");
                currentCharacters = 0;
            }
            stringBuilder.Append(word);
            stringBuilder.Append(" ");
            currentCharacters += length;
        }
        _textMeshComponent.text = stringBuilder.ToString();
    }
}
