/*
 * Turns a car's world position on the map into a vertical scroll value and tweens the ScrollRect
 * there. The target is the car's height as a fraction of the content's world-space span. It is
 * pushed away from the middle by the viewport's share of that span and clamped to 0..1. Dragging
 * is turned off for each tween and turned back on before the caller's callback runs.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MapScroller : Singleton<MapScroller> {

    public ScrollRect Scroller;
	public MapLocationManager LocationManager;
	public float MaxAutoscrollSpeed = 1f;

	/// <summary>
	/// A negative value means not yet computed. The first read of ScreenRelativeHeight fills it,
	/// and later reads reuse it without measuring again.
	/// </summary>
	private float _screenRelativeHeight = -1f;
	public float ScreenRelativeHeight {
		get {
			if (_screenRelativeHeight < 0f) {
				_screenRelativeHeight = GetScreenRelativeHeight ();
			}
			return _screenRelativeHeight;
		}
	}

	public float GetFriendRelativePosition(CarLogic carScript){
		float carY = carScript.car.transform.position.y;
		float topY = float.MinValue;
		float bottomY = float.MaxValue;
		float worldMapHeight = GetObjectWorldHeight (Scroller.content, out topY, out bottomY);
		float relativePosition = (carY - bottomY) / worldMapHeight;
		// 0 is the content's bottom edge and 1 its top, as verticalNormalizedPosition expects.
		// Example with ScreenRelativeHeight 0.25 and a raw 0.8: 0.8 + 0.3*0.25 + 0.025 = 0.9. A
		// raw 0.1 gives 0.1 - 0.1 + 0.025 = 0.025.
		relativePosition = Mathf.Clamp01 (relativePosition + (relativePosition - 0.5f) * ScreenRelativeHeight + ScreenRelativeHeight * 0.1f);
		return relativePosition;
	}

	public float GetPlayerRelativePosition(){
		float carY = LocationManager.playerCar.car.transform.position.y;
		float topY = float.MinValue;
		float bottomY = float.MaxValue;
		float worldMapHeight = GetObjectWorldHeight (Scroller.content, out topY, out bottomY);
		float relativePosition = (carY - bottomY) / worldMapHeight;
		relativePosition = Mathf.Clamp01 (relativePosition + (relativePosition - 0.5f) * ScreenRelativeHeight + ScreenRelativeHeight * 0.1f);
		return relativePosition;
	}

	/// <summary>
	/// Divides the height of this object's own rect by the content height, giving the fraction of
	/// the map that this rect spans.
	/// </summary>
	public float GetScreenRelativeHeight(){
		RectTransform transform = base.transform as RectTransform;
		float myTopY = .0f;
		float myBottomY = .0f;
		float myHeight = GetObjectWorldHeight (transform, out myTopY, out myBottomY);
		float worldMapHeight = GetMapWorldHeight ();
		return myHeight / worldMapHeight;
	}

	public float GetMapWorldHeight(){
		RectTransform map = Scroller.content;
		Vector3[] m_WorldCorners = new Vector3[4];
		map.GetWorldCorners (m_WorldCorners);
		float topY = .0f;
		float bottomY = .0f;
		return GetObjectWorldHeight (map, out topY, out bottomY);
	}

	/// <summary>
	/// Takes the highest and lowest y of the four world corners, so the span holds even for a
	/// rotated or flipped rect. Both extremes also come back through the out parameters.
	/// </summary>
	private float GetObjectWorldHeight(RectTransform rt, out float maxY, out float minY){
		Vector3[] worldCorners = new Vector3[4];
		rt.GetWorldCorners (worldCorners);
		maxY = float.MinValue;
		minY = float.MaxValue;
		for (int i = 0, cornerCount = 4; i < cornerCount; i++) {
			maxY = Mathf.Max (worldCorners [i].y, maxY);
			minY = Mathf.Min (worldCorners [i].y, minY);
		}
		return maxY - minY;
	}

    public void ScrollToPlayer(System.Action onComplete = null) {
		float scrollToValue = GetPlayerRelativePosition ();

		Scroller.vertical = false;
		// SetSpeedBased makes MaxAutoscrollSpeed a rate in normalized units per second. At the
		// default 1, a scroll across the whole map takes one second and shorter scrolls finish
		// sooner.
		DOTween.To(
				getter: () => Scroller.verticalNormalizedPosition,
				setter: x => Scroller.verticalNormalizedPosition = x,
				endValue: scrollToValue,
				duration: MaxAutoscrollSpeed)
			.SetSpeedBased()
			.SetEase(Ease.InOutSine)
			.OnComplete(() => {
				Scroller.vertical = true;
				if (onComplete != null) {
					onComplete();
				}
			});
	}

    public void ScrollToFriend(string objectId, System.Action onComplete = null) {
        // An unknown user gets no scroll, but onComplete still fires, so a caller waiting on it
        // carries on.
        var friendsCar = ChallengeController.Instance.Map.mapLocations.GetCarLogicForUser(objectId);
        if (friendsCar == null)
        {
            if (onComplete != null)
                onComplete();
            return;
        }
		float scrollToValue = GetFriendRelativePosition (friendsCar);

		Scroller.vertical = false;
		DOTween.To(
				getter: () => Scroller.verticalNormalizedPosition,
				setter: x => Scroller.verticalNormalizedPosition = x,
				endValue: scrollToValue,
				duration: MaxAutoscrollSpeed)
			.SetSpeedBased()
			.SetEase(Ease.InOutSine)
			.OnComplete(() => {
				Scroller.vertical = true;
				if (onComplete != null) {
					onComplete();
				}
			});
	}
}
