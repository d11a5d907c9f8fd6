using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lives in the top bar: the count, one heart per life, and the frame of the current mode
/// (three lives, five lives or unlimited). Unlimited hides the hearts and the count.
/// </summary>
public class LivesBarController : MonoBehaviour
{
	public enum LivesMode
	{
		Regular,
		ExtendedTo5,
		Unlimited
	}

	public Text LivesCountText;
	/// <summary>Full heart of each life slot, first to last.</summary>
	public GameObject[] Hearts = new GameObject[0];
	public GameObject RegularFrame;
	public GameObject ExtendedFrame;
	public GameObject UnlimitedFrame;

	private int _livesCount;
	private LivesMode _layout = LivesMode.Regular;

	public LivesMode Layout
	{
		get { return _layout; }
		set
		{
			_layout = value;
			Refresh();
		}
	}

	public void SetLivesCount(int count)
	{
		_livesCount = Mathf.Max(0, count);
		Refresh();
	}

	private void Refresh()
	{
		bool unlimited = _layout == LivesMode.Unlimited;
		int slots = _layout == LivesMode.ExtendedTo5 ? 5 : 3;

		SetActive(RegularFrame, _layout == LivesMode.Regular);
		SetActive(ExtendedFrame, _layout == LivesMode.ExtendedTo5);
		SetActive(UnlimitedFrame, unlimited);

		for (int i = 0; i < Hearts.Length; i++)
		{
			SetActive(Hearts[i], !unlimited && i < slots && i < _livesCount);
		}

		if (LivesCountText != null)
		{
			LivesCountText.gameObject.SetActive(!unlimited);
			LivesCountText.text = _livesCount.ToString();
		}
	}

	private static void SetActive(GameObject obj, bool active)
	{
		if (obj != null && obj.activeSelf != active)
		{
			obj.SetActive(active);
		}
	}
}
