using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The text question template's view: shows the question's text and its author, as
/// ImageQuestion shows a picture.
/// </summary>
public class TextQuestionView : MonoBehaviour, IQuestionImage
{
    public Text QuestionText;
    public Text AuthorText;
    public Image AuthorPicture;

    #region IQuestionImage implementation

    public void Init()
    {
        QuestionText.text = string.Empty;
        if (AuthorText != null)
            AuthorText.text = string.Empty;
        if (AuthorPicture != null)
            AuthorPicture.sprite = null;
    }

    /// <summary>
    /// The author picture is left out when the author has none.
    /// </summary>
    public void SetQuestion(Question question)
    {
        QuestionText.text = question.GetQuestionText();

        if (AuthorText != null)
            AuthorText.text = question.authorName;

        if (AuthorPicture != null)
        {
            var picture = question.getAuthorPicture != null ? question.getAuthorPicture() : null;
            AuthorPicture.sprite = picture;
            AuthorPicture.enabled = picture != null;
        }
    }

    #endregion
}
