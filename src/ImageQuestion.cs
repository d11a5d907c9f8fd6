/*
 * Shows a question's sprite on a UI Image, clearing the image on Init, as an IQuestionImage
 * implementation.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageQuestion : MonoBehaviour, IQuestionImage
{
    public Image QuestionImage;

    #region IQuestionImage implementation

    public void Init()
    {
        QuestionImage.sprite = null;
    }

    public void SetQuestion(Question question)
    {
        QuestionImage.sprite = question.GetSprite();
    }

    #endregion

}
