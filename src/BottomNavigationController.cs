/*
 * Runs a collapsible bottom bar whose toggle button, click-outside catcher and Start all lead into
 * HideBar or ShowBar. Each of these flips the open state, fires an animator trigger, mirrors the
 * toggle icon and moves the badge counts. While the bar is open, the messages and vehicles
 * counters show separately; while it is closed, their non-negative values are summed into one
 * counter on the bar button.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

[RequireComponent(typeof(ClickCatcher))]
public class BottomNavigationController : MonoBehaviour
{
	public Animator BottomBarAnimator;
	public RectTransform BarButtonIcon;

	public Text MessagesCounter;
	public Text VehiclesCounter;
	public Text BarCounter;

	public RectTransform MessagesCounterTransform;
	public RectTransform VehiclesCounterTransform;
	public RectTransform BarCounterTransform;

	private bool _fired = false;
	/// <summary>
	/// Starts true so that the HideBar call in Start passes its guard and closes the bar.
	/// </summary>
	private bool _barState = true;

	/// <summary>
	/// -1 means no count has been set yet; the bar sums clamp it to 0, and SetCounter hides any
	/// value below 1.
	/// </summary>
	private int _vehiclesCounterValue = -1;
	private int _messagesCounterValue = -1;

	public int MessagesCount { get { return _messagesCounterValue; } }
	public int VehiclesCount { get { return _vehiclesCounterValue; } }

	void Start()
	{
		var clickCatcher = GetComponent<ClickCatcher>();

		if (clickCatcher != null)
		{
			clickCatcher.OnClickOutside = HideBar;
		}

		HideBar();
	}

	void OnEnable()
	{
		// Re-enabling jumps straight to the state held in _barState, without playing the open or
		// close transition.
		if (_barState)
			BottomBarAnimator.Play("Opened");
		else
			BottomBarAnimator.Play("Closed");
	}

	// Workaround to stop receiving clicks by animator buttons in update that were fired (possibly? by bad clickCatcher) in the same frame
	void LateUpdate()
	{
		_fired = false;
	}

	public void OnBarButtonClick()
	{
		if (_barState)
			HideBar();
		else
			ShowBar();
	}

	public void HideBar()
	{
		// Only the first show or hide in a frame takes effect, so a button click and an outside
		// click in the same frame can't undo each other.
		if (_fired)
			return;

		if (_barState == false)
			return;

		_fired = true;
		_barState = false;

		// A y scale of 1 or -1 mirrors the icon vertically, one way for each state.
		BarButtonIcon.localScale = new Vector3(1, 1, 1);
		BottomBarAnimator.SetTrigger("Close");

		// Example: vehicles 2 and messages -1 give 2 + 0 = 2 on the bar counter.
		SetCounter(BarCounter, BarCounterTransform, Mathf.Max(_vehiclesCounterValue, 0) + Mathf.Max(_messagesCounterValue, 0));

		HideCounter(VehiclesCounterTransform);
		HideCounter(MessagesCounterTransform);
	}

	public void ShowBar()
	{
		if (_fired)
			return;

		if (_barState)
			return;

		_fired = true;
		_barState = true;

		BarButtonIcon.localScale = new Vector3(1, -1, 1);
		BottomBarAnimator.SetTrigger("Open");

		SetCounter(VehiclesCounter, VehiclesCounterTransform, _vehiclesCounterValue);
		SetCounter(MessagesCounter, MessagesCounterTransform, _messagesCounterValue);

		HideCounter(BarCounterTransform);
	}

	private void SetCounter(Text counterText, RectTransform counterTransform, int amount)
	{
		if (amount < 1)
			HideCounter(counterTransform);
		else
			ShowCounter(counterTransform);

		// The text is set even when the badge is being hidden, so a hidden badge can still hold 0
		// or -1.
		counterText.text = amount.ToString();
	}

	private void HideCounter(RectTransform counterTransform)
	{
		counterTransform.DOScale(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.InBack);
	}

	private void ShowCounter(RectTransform counterTransform)
	{
		counterTransform.DOScale(new Vector3(1, 1, 1), 0.5f).SetEase(Ease.OutBack);
	}

	public void SetMessagesCounter(int amount)
	{
		_messagesCounterValue = amount;

		if (_barState)
			SetCounter(MessagesCounter, MessagesCounterTransform, amount);
		else
			SetCounter(BarCounter, BarCounterTransform, Mathf.Max(amount, 0) + Mathf.Max(_vehiclesCounterValue, 0));
	}

	public void SetVehiclesCounter(int amount)
	{
		_vehiclesCounterValue = amount;

		if (_barState)
			SetCounter(VehiclesCounter, VehiclesCounterTransform, amount);
		else
			SetCounter(BarCounter, BarCounterTransform, Mathf.Max(amount, 0) + Mathf.Max(_messagesCounterValue, 0));
	}
}
