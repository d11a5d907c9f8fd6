/*
 * Lists every user achievement as a grid of AchievementScreenItem cells, which is rebuilt on each
 * Show. It sizes the scroll content to the row count and places separator lines between rows.
 * Vertical scrolling is off during the show animation and is turned on in OnShowComplete.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class AchievementsScreen : Popup {
	public GameObject AchievementPrefab;
	public GridLayoutGroup Content;
	public ScrollRect Scroller;
	public RectTransform Separator;

	private List<Achievement> _achievements;
	private List<AchievementScreenItem> _achievementItems;
	private List<GameObject> _separators = new List<GameObject>();

	protected AchievementScreenItem InitAchievement (Achievement a)
	{
		GameObject go = GameObject.Instantiate (AchievementPrefab);
		RectTransform rect = go.GetComponent<RectTransform>();
		AchievementScreenItem item = go.GetComponent<AchievementScreenItem>();
		item.Init (a);
		// SetParent keeps the world position by default, so the scale is reset to one afterwards;
		// the separator clones get the same treatment.
		rect.SetParent (this.Content.transform);
		rect.localScale = Vector3.one;
		return item;
	}

	protected void InitSeparators (int linesCount)
	{
		Separator.anchoredPosition = new Vector2 (Separator.anchoredPosition.x, -Content.cellSize.y + 10f);
		Vector2 max = Separator.offsetMax;
		Vector2 min = Separator.offsetMin;
		// The clones of an earlier show are removed first.
		_separators.ForEach(old => Destroy(old));
		_separators.Clear();
		// The template sits under the first row, and clones are made for i = 1 to lines − 2, each
		// one cell lower; so 3 rows give the template plus one clone, with no line below the last
		// row.
		for (int i = 1, s = linesCount - 1; i < s; i++) {
			GameObject go = GameObject.Instantiate (Separator.gameObject);
			_separators.Add (go);
			RectTransform rect = go.GetComponent<RectTransform>();
			rect.SetParent (Scroller.content);
			rect.localScale = Vector3.one;

			rect.offsetMax = max;
			rect.offsetMin = min;
			rect.anchoredPosition = new Vector2 (Separator.anchoredPosition.x, Separator.anchoredPosition.y - Content.cellSize.y * i);
		}
	}
		
	public override void Show (bool showBlackout)
	{
		this.Scroller.vertical = false;
		base.Show (showBlackout);
		// A new item is instantiated for every achievement on each Show; the items made on an
		// earlier Show are destroyed first.
		_achievements = AchievementManager.Instance.GetUserAchievementsList();
		if (_achievementItems != null) {
			_achievementItems.ForEach(old => Destroy(old.gameObject));
		}
		_achievementItems = new List<AchievementScreenItem>();
		foreach (Achievement a in _achievements) {
			_achievementItems.Add(InitAchievement(a));
		}
		// With 7 achievements and a constraint count of 3, lines = ceil(7 / 3) = 3, and the
		// content height is three cell heights.
		int lines = Mathf.CeilToInt (_achievementItems.Count / (float)Content.constraintCount);
		float h = lines * Content.cellSize.y;
		this.Scroller.content.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, h);
		InitSeparators (lines);
	}

	protected override void OnShowComplete ()
	{
		base.OnShowComplete ();
		this.Scroller.vertical = true;
	}

}
