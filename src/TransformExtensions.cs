using UnityEngine;

public static class TransformExtensions
{
	/// <summary>
	/// The transform as a RectTransform; null when it is a plain Transform.
	/// </summary>
	public static RectTransform rectTransform(this Transform transform)
	{
		return transform as RectTransform;
	}
}
