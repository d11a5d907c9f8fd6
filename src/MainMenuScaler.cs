/*
 * At start, sets each listed transform to a uniform scale equal to the layout's popupScale times
 * 0.735.
 */
using UnityEngine;

public class MainMenuScaler : MonoBehaviour {

	public RectTransform[] ObjectsToScale;
	public LayoutManager Layouts;

	// Use this for initialization
	void Start () {
	
		foreach (RectTransform obj in ObjectsToScale)
		{
			float targScale = Layouts.popupScale * 0.7350f;
			obj.localScale = new Vector3(targScale, targScale, targScale);
		}
	}
}
