using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One day of the daily bonus popup: its reward title and its day caption.
/// </summary>
public class DailyItem : MonoBehaviour
{
	public Text title;
	public Text caption;
}
