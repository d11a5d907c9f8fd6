/*
 * Sets this RectTransform's width to the width of the last child of Content, leaving the height
 * unchanged. UpdateImage tweens the width over AnimationDuration with DOTween, and
 * UpdateBackgroundInstantly sets it at once. RT caches the cast transform for both.
 */
using UnityEngine;
using DG.Tweening;

public class QuestionBackgroundAnimator : MonoBehaviour {
    public RectTransform Content;
    public float AnimationDuration = 1f;

    private RectTransform _rectTransform;

    public RectTransform RT
    {
        get 
        {
            if (_rectTransform == null)
            {
                _rectTransform = transform as RectTransform;
            }
            return _rectTransform;
        }
    }

    public void UpdateImage()
    {
        float contentWidth = GetContentWidth();

        DOTween.To(
            () => RT.sizeDelta.x, 
            (float val) => RT.sizeDelta = new Vector2(val, RT.sizeDelta.y), 
            contentWidth, 
            AnimationDuration);
    }

    public float GetContentWidth()
    {
        // The last child is the question most recently moved to the end by
        // QuestionImageController.ShowQuestion.
        Transform child = Content.GetChild(Content.childCount - 1);
        if (child == null)
        {
            return 300;
        }
        return (child as RectTransform).sizeDelta.x;
    }

    public void UpdateBackgroundInstantly()
    {
        float contentWidth = GetContentWidth();
        RT.sizeDelta = new Vector2(contentWidth, RT.sizeDelta.y);
    }
}
