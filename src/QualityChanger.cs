/*
 * Applies a quality level by index, including expensive changes such as anti-aliasing.
 */
using UnityEngine;

public class QualityChanger : MonoBehaviour
{	
	public static void SetQuality (int quality)
	{
		QualitySettings.SetQualityLevel (quality, true);
	}
	
	public static void CheckQuality ()
	{
	}
}
