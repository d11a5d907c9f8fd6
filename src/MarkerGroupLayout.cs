/*
 * Stacks this rect's children vertically and animates them between a folded and an unfolded
 * arrangement. Both arrangements are precomputed as position arrays. StateNormalized blends
 * between them with an unclamped lerp, so the OutBack ease in Fold and Unfold overshoots past
 * either end. Spacing changes only raise Dirty and are applied once in LateUpdate, while child
 * changes recompute at once. In the unfolded arrangement, the entries counted as overflowing the
 * map's top limiter are placed below the group's origin.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;

[RequireComponent(typeof(RectTransform))]
public class MarkerGroupLayout : UIBehaviour
{
    public float StateNormalized
    {
        get { return PStateNormalized; }
        set
        {
            PStateNormalized = value;
            ApplySpacing();
        }
    }
    public float FoldedSpacing
    {
        get { return PFoldedSpacing; }
        set
        {
            PFoldedSpacing = value;
            Dirty = true;
        }
    }
    public float UnfoldedSpacing
    {
        get { return PUnfoldedSpacing; }
        set
        {
            PUnfoldedSpacing = value;
            Dirty = true;
        }
    }

    protected float PStateNormalized;
    protected float PFoldedSpacing;
    protected float PUnfoldedSpacing;
    public float Duration;
    public bool CheckElementOverflow = true;
    protected Vector2[] FoldedAnchoredPositions;
    protected Vector2[] UnfoldedAnchoredPositions;
    public bool Dirty;

    public void Fold(System.Action callback)
    {
        DOTween.To(
                getter: () => StateNormalized,
                setter: x => StateNormalized = x,
                endValue: 0f,
                duration: Duration)
            .SetEase(Ease.OutBack)
            .OnComplete(() =>
            {
                if (callback != null)
                    callback();
            });
    }

    public void Unfold(System.Action callback)
    {
        DOTween.To(
                getter: () => StateNormalized,
                setter: x => StateNormalized = x,
                endValue: 1f,
                duration: Duration)
            .SetEase(Ease.OutBack)
            .OnComplete(() =>
            {
                if (callback != null)
                    callback();
            });
    }

    void LateUpdate()
    {
        if (Dirty)
        {
            SetDirty();
            // Clearing the flag after SetDirty means several spacing changes in one frame cost a
            // single recompute.
            Dirty = !Dirty;
        }
    }

    protected void OnEnable()
    {
        SetDirty();
    }

    protected virtual void OnTransformChildrenChanged()
    {
        SetDirty();
        ApplySpacing();
    }

    protected void SetDirty()
    {
        FoldedAnchoredPositions = CalcElementsPositions(FoldedSpacing, 0);
        UnfoldedAnchoredPositions = CalcElementsPositions(UnfoldedSpacing, CalcElementsOverflow());
        ApplySpacing();
    }

    /// <summary>
    /// Entry i sits (i+1)*spacing above the origin. The first elementsOverflow entries go below it
    /// instead, at -(i+1)*spacing - 20, and the rest restart counting from 1. Example with 5
    /// entries, overflow 2 and spacing 10: -30, -40, 10, 20, 30.
    /// </summary>
    protected Vector2[] CalcElementsPositions(float spacing, int elementsOverflow)
    {
        int sign = 1;
        int indexNormalized = 0;
        float newBorder = 0f;
        var result = new Vector2[transform.childCount];
        for (int i = 0, count = transform.childCount; i < count; i++)
        {
            if (CheckElementOverflow && i < elementsOverflow)
            {
                sign = -1;
                indexNormalized = i;
                indexNormalized++;
                newBorder = -20;
            }
            else
            {
                sign = 1;
                indexNormalized = i - elementsOverflow;
                indexNormalized++;
                newBorder = 0f;
            }
            result[i] = new Vector2(0, sign * indexNormalized * spacing + newBorder);
        }
        return result;
    }

    protected void ApplySpacing()
    {
        // A child added or removed since the last recompute leaves the arrays the wrong length.
        // After SetDirty they match, so SetDirty's own call back into this method does not repeat
        // the recompute.
        if (transform.childCount != FoldedAnchoredPositions.Length)
        {
            SetDirty();
        }
        var children = new RectTransform[transform.childCount];
        for (int i = 0, count = transform.childCount; i < count; i++)
        {
            children[i] = transform.GetChild(i) as RectTransform;
        }
        // Reversed so that position entry 0 goes to the last child in the hierarchy.
        children = children.Reverse().ToArray();
        for (int i = 0, count = children.Length; i < count; i++)
        {
            children[i].anchoredPosition = Vector2.LerpUnclamped(FoldedAnchoredPositions[i], UnfoldedAnchoredPositions[i], StateNormalized);
        }
    }

    protected int CalcElementsOverflow()
    {
        if (transform.childCount <= 0)
            return 0;
        var mapLocationManager = FindObjectOfType<MapLocationManager>();
        if (mapLocationManager == null)
            return 0;
        var ratio = 3f * Screen.height / (4f * Screen.width);// enough accurate formulae for 16:9 or 3:2 screen ratio - for Mac
        // Vertical world distance from this group up to the top limiter.
        var limitOverflow = mapLocationManager.TopLimiter.position - (gameObject.GetComponent<RectTransform>()).position;
        // The distance is converted to pixels, reduced by 190, scaled by the screen ratio, then
        // divided by the spacing to count how many entries fit. Example: a 1080x1920 screen gives
        // a ratio of 4/3. A 5-unit gap at 100 pixels per unit gives (500-190)*4/3 ≈ 413, which
        // fits 4 entries at spacing 100, so 6 children report 2 overflowing.
        var unitsOverflow = ratio * (mapLocationManager.map.canvas.referencePixelsPerUnit * limitOverflow.y - 190);
        var elementsOverflow = Mathf.FloorToInt(unitsOverflow / UnfoldedSpacing);
        return Mathf.Max(transform.childCount - elementsOverflow, 0);
    }
}
