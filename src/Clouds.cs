using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The clouds that cover the screen while the game swaps what is under them (splash to map, map
/// to level and back). Show fades the cloud images in over cloudShowTime, Hide fades them out over
/// the same time. A Hide that comes while the clouds are still coming in waits until they cover
/// the screen, so Show and Hide in a row always cover the screen once.
/// </summary>
public class Clouds : MonoBehaviour
{
	/// <summary>The cloud images; the Images under this object when none are set.</summary>
	public Image[] cloudImages;
	public float cloudShowTime = 1.5f;

	/// <summary>True while the clouds are coming in; false once they cover the screen.</summary>
	public bool isShowing { get; private set; }

	private float _cover;
	private bool _hideWhenShown;
	private Tween _tween;

	void Awake()
	{
		if (cloudImages == null || cloudImages.Length == 0)
		{
			cloudImages = GetComponentsInChildren<Image>(true);
		}
		SetCover(0f);

		if (GameplayManager.instance != null)
		{
			GameplayManager.instance.clouds = this;
		}
	}

	void OnDestroy()
	{
		if (GameplayManager.instance != null && GameplayManager.instance.clouds == this)
		{
			GameplayManager.instance.clouds = null;
		}
	}

	public void Show()
	{
		_hideWhenShown = false;
		isShowing = true;
		FadeTo(1f, () =>
		{
			isShowing = false;
			if (_hideWhenShown)
			{
				_hideWhenShown = false;
				Hide();
			}
		});
	}

	public void Hide()
	{
		if (isShowing)
		{
			_hideWhenShown = true;
			return;
		}
		FadeTo(0f, null);
	}

	/// <summary>
	/// The time is the share of cloudShowTime that the way from the present cover takes.
	/// </summary>
	private void FadeTo(float cover, TweenCallback onComplete)
	{
		if (_tween != null)
		{
			_tween.Kill();
		}
		_tween = DOTween.To(() => _cover, SetCover, cover, cloudShowTime * Mathf.Abs(cover - _cover))
			.SetEase(Ease.Linear)
			.SetTarget(this)
			.OnComplete(() =>
			{
				_tween = null;
				if (onComplete != null)
				{
					onComplete();
				}
			});
	}

	/// <summary>
	/// 0 is no clouds (their images are switched off), 1 is a covered screen.
	/// </summary>
	private void SetCover(float cover)
	{
		_cover = cover;
		foreach (Image image in cloudImages)
		{
			if (image == null)
			{
				continue;
			}
			Color color = image.color;
			color.a = cover;
			image.color = color;
			if (image.gameObject != gameObject)
			{
				image.gameObject.SetActive(cover > 0f);
			}
		}
	}
}
