using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scroll view nested in another one; parent is the outer scroll view, set by the screen that
/// builds the list.
/// </summary>
public class ScrollRectEx : ScrollRect
{
	public RectTransform parent;
}
