/*
 * Centres this panel horizontally on the span of its child Text elements. Text boxes wider than
 * their text are shrunk to fit. The panel is then re-offset each frame for 120 frames, and finally
 * the original widths are restored.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class AlignText : MonoBehaviour {

	IEnumerator Start () {
		yield return null;

		Text[] elements = GetComponentsInChildren<Text>();
		Dictionary<RectTransform, float> sizes = new Dictionary<RectTransform, float>();
		foreach(Text e in elements){
			// Only boxes wider than their text are shrunk, and their widths are recorded for
			// restoring at the end.
			if(e.preferredWidth < e.rectTransform.sizeDelta.x){
				RectTransform rt = e.rectTransform;
				sizes.Add(rt, rt.sizeDelta.x);
				rt.sizeDelta = new Vector2(e.preferredWidth, rt.sizeDelta.y);
			}
		}

		yield return null;

		int time = 120;

		Vector2 init = (transform as RectTransform).anchoredPosition;
		RectTransform RT = transform as RectTransform;

		while(time>0){
			float xMin = float.MaxValue;
			float xMax = float.MinValue;

			foreach(Text e in elements){
				Bounds b = RectTransformUtility.CalculateRelativeRectTransformBounds(
				transform, e.transform);

				if(b.min.x<xMin)
					xMin = b.min.x;

				if(b.max.x>xMax)
					xMax = b.max.x;
			}

			// The bounds are in the panel's own space, so their midpoint is already the offset
			// from its pivot.
			float offset = (xMax+xMin)/2;

			
			// Subtracting from the starting position rather than the current one keeps the shift
			// from accumulating across frames.
			RT.anchoredPosition = new Vector2(init.x-offset, init.y);

			time--;
			yield return null;
		}
			
		foreach(KeyValuePair<RectTransform, float> kvp in sizes)
		{
			kvp.Key.sizeDelta = new Vector2(kvp.Value, kvp.Key.sizeDelta.y);
		}
	}
}
