/*
 * Places three UI flame targets at offsets around a car, then snaps each flame onto its target's
 * world position every frame.
 */
using UnityEngine;

public class CarFlamesSetter : MonoBehaviour
{
	public RectTransform[] Targets;
	public RectTransform[] Flames;

	public void SetFlames(Vector3 offset)
	{
		// With fewer than three entries, an error is logged and no position changes.
		if (Targets.Length < 3)
		{
			Debug.LogError("Flame targets are not set");
			return;
		}
		if (Flames.Length < 3)
		{
			Debug.LogError("Flames are not set");
			return;
		}

		// Offset (5,8,3) gives (5,0) right, (0,-8) down and (-3,0) left.
		Targets[0].anchoredPosition = new Vector2(offset[0], 0);
		Targets[1].anchoredPosition = new Vector2(0, -offset[1]);
		Targets[2].anchoredPosition = new Vector2(-offset[2], 0);
	}

	void LateUpdate()
	{
		if (Flames.Length < 3 || Targets.Length < 3)
		{
			Debug.LogError("Flames are not set");
			return;
		}
		Flames[0].position = Targets[0].position;
		Flames[1].position = Targets[1].position;
		Flames[2].position = Targets[2].position;
	}
}
