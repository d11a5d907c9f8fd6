using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class Popup : MonoBehaviour
{
	public Popup previousPopup;
	public PopupManager manager;
	public PopupType type;
	public string title;
	public string caption;
	public Image image;
	public float parameter;
	public float scale;
	public float customScale;
	public bool fixScale;
	public Image blackout;
	public RectTransform root;
	public bool unloadOnHide;

	/// <summary>
	/// Callbacks default to no-ops and are reset after each run, so each one fires once per show or
	/// hide.
	/// </summary>
	public Action OnShowCompleteCallback = () => { };
	public Action OnHideCompleteCallback = () => { };

	protected void CreateBlackout()
	{
		// The full-screen blackout sits behind the popup as the first child, stretched to the
		// parent, transparent and disabled until used.
		blackout = new GameObject("Blackout").AddComponent<Image>();
		blackout.rectTransform.SetParent(this.transform);
		blackout.rectTransform.SetAsFirstSibling();
		blackout.rectTransform.localScale = Vector3.one;
		blackout.rectTransform.anchorMax = Vector2.one;
		blackout.rectTransform.anchorMin = Vector2.zero;
		blackout.rectTransform.offsetMin = Vector2.zero;
		blackout.rectTransform.offsetMax = Vector2.zero;
		blackout.color = new Color(0, 0, 0, 0);
		blackout.enabled = false;
	}

	private void Awake()
	{
	}

	/// <summary>
	/// The splash shows its popups without a manager, always with the blackout.
	/// </summary>
	public void Show()
	{
		Show(true);
	}

	/// <summary>
	/// Activates the popup and grows root from zero to customScale when fixScale is set, otherwise
	/// to the manager's scale times the layout's popup scale (1 when no scale was given). The
	/// blackout fades in when asked. OnShowComplete runs when the tween ends, in a later frame.
	/// </summary>
	public virtual void Show(bool showBlackout)
	{
		gameObject.SetActive(true);

		LayoutManager layouts = FindObjectOfType<LayoutManager>();
		float time = layouts != null ? layouts.popupShowTime : 0.45f;
		float targetScale = fixScale ? customScale : scale * (layouts != null ? layouts.popupScale : 1f);
		if (targetScale <= 0f)
		{
			targetScale = 1f;
		}

		if (showBlackout)
		{
			if (blackout == null)
			{
				CreateBlackout();
			}
			blackout.enabled = true;
			blackout.DOKill();
			blackout.DOFade(layouts != null ? layouts.blackoutFadePercentage : 0.65f, time);
		}

		// A hide still running is killed, so its OnHideComplete never follows this show.
		root.DOKill();
		root.localScale = Vector3.zero;
		root.DOScale(targetScale, time).SetEase(Ease.OutBack).OnComplete(OnShowComplete);
	}

	/// <summary>
	/// Shrinks root to zero and fades the blackout out; then the popup object is deactivated and
	/// OnHideComplete runs, in a later frame, never inside this call. A show still running is
	/// killed, so its OnShowComplete never follows.
	/// </summary>
	public virtual void Hide()
	{
		const float time = 0.3f;

		root.DOKill();
		root.DOScale(0f, time).SetEase(Ease.InBack).OnComplete(() =>
		{
			gameObject.SetActive(false);
			OnHideComplete();
		});

		if (blackout != null && blackout.enabled)
		{
			blackout.DOKill();
			blackout.DOFade(0f, time);
		}
	}

	protected virtual void OnPopupHidden()
	{
		if (blackout != null)
		{
			blackout.enabled = false;
		}

		// A popup shown outside the manager has no manager and only logs here.
		if (manager != null)
		{
			manager.OnPopupHidden(this);
		}
		else
		{
			Debug.Log("No popup manager, " + name + " can't call OnPopupHidden: " + this.GetType());
		}
	}

	public virtual void OnCloseButtonPressed()
	{
		this.Hide();
	}

	public virtual void OnConfirmButtonPressed()
	{
	}

	protected virtual void OnShowComplete()
	{
		if (type == PopupType.CoinShop
			|| type == PopupType.HintShop
			|| type == PopupType.LiveShop
			|| type == PopupType.Messages
			|| type == PopupType.Settings
			|| type == PopupType.VehicleShop
		)
		{
			if (StoreController.GetItemAmount(PurchaseType.NoADs) == 0)
			{
			}
		}

		if (OnShowCompleteCallback != null)
		{
			OnShowCompleteCallback();
			OnShowCompleteCallback = () => { };
		}
	}

	protected virtual void OnHideComplete()
	{
		// The manager is told first, then the callback runs; by then the popup object is scheduled
		// for destruction.
		OnPopupHidden();

		if (OnHideCompleteCallback != null)
		{
			OnHideCompleteCallback();
			OnHideCompleteCallback = () => { };
		}
	}
}
