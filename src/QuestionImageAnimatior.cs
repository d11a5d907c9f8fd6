/*
 * Slides the last child of Content into place by tweening its pivot from StartPivot to EndPivot
 * over AnimationDuration. Because anchoredPosition is held at zero, changing the pivot moves the
 * item. SetInitialPosition places a new item at the start pivot before it is shown.
 */
using UnityEngine;
using DG.Tweening;

public class QuestionImageAnimatior : MonoBehaviour {
    public RectTransform Content;
    public Vector2 StartPivot = new Vector2(1.5f, 0.5f); // outside of content
    public Vector2 EndPivot = new Vector2(0.5f, 0.5f); //inside of content
    public float AnimationDuration;
    private float _animationProgress;

    public void AnimateImage()
    {
        Transform child = Content.GetChild(Content.childCount - 1);
        if (child == null)
        {
            return;
        }

        _animationProgress = 0.0f;

        // The tween drives _animationProgress from 0 to 1 and re-lerps the pivot at each step;
        // with the default pivots, progress 0.5 gives a pivot x of 1.0.
        DOTween.To(
            () => _animationProgress, 
            (float val) =>
            {
                _animationProgress = val;
                LerpObjectParameters(child as RectTransform);
            }, 
            1f, 
            AnimationDuration);
    }

    void LerpObjectParameters(RectTransform rt)
    {
        rt.pivot = Vector2.Lerp(StartPivot, EndPivot, _animationProgress);
        // Holding anchoredPosition at zero lets the pivot alone decide the item's offset.
        rt.anchoredPosition = Vector2.zero;
    }

    public void SetInitialPosition(RectTransform rt)
    {
        rt.pivot = StartPivot;
        rt.anchoredPosition = Vector2.zero;
    }
}
