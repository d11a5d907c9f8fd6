using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Calls OnClickOutside when a click lands outside this object. OutsideArea is a transparent
/// full-screen object placed behind this one in the scene: a click that reaches it missed this
/// object, so it counts as a click outside.
/// </summary>
public class ClickCatcher : MonoBehaviour
{
	public GameObject OutsideArea;

	public Action OnClickOutside;

	void Awake()
	{
		if (OutsideArea == null)
		{
			return;
		}
		OutsideClick area = OutsideArea.GetComponent<OutsideClick>();
		if (area == null)
		{
			area = OutsideArea.AddComponent<OutsideClick>();
		}
		area.catcher = this;
	}

	private void ClickedOutside()
	{
		if (isActiveAndEnabled && OnClickOutside != null)
		{
			OnClickOutside();
		}
	}

	/// <summary>
	/// Put on OutsideArea by Awake: hands its clicks to the catcher.
	/// </summary>
	private class OutsideClick : MonoBehaviour, IPointerClickHandler
	{
		public ClickCatcher catcher;

		public void OnPointerClick(PointerEventData eventData)
		{
			if (catcher != null)
			{
				catcher.ClickedOutside();
			}
		}
	}
}
