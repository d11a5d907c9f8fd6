/*
 * Drives a map marker that shows one main player avatar, a stack of extra avatars for other
 * players at the same spot, and an optional countdown label. InitWithPlayers rebuilds the extra
 * avatar frames under markerLayout from player data. A press either forwards the click or, when
 * extras exist and are folded, calls Expand, which goes through Open or Close to start the
 * layout's fold animation. isAnimating blocks Expand until the layout calls OnAnimationComplete,
 * and an open stack closes itself after five seconds. Start must run before Bounce, because Start
 * stores the rest positions that Bounce snaps back to.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class MapLocationAvatar : MonoBehaviour
{
	public Image mainAvatarFrame;
	public Image mainAvatar;
	public Image shadow;
	public Image[] extraAvatars;
	public RectTransform[] extraAvatarFrames;

	public MarkerGroupLayout markerLayout;
	public GameObject extraAvatarPrefab;

	public float minSpacing = 0.0f;
	public float maxSpacing;

	public Sprite placeholder = null;

	public bool IsUserAvatar = false;
    public string UserFbId = null;

    public TextDuplicator Timer;

	protected bool isUnfolded = false;
	public bool IsUnfolded
	{
		get { return isUnfolded; }
	}

	/// <summary>
	/// Set in Expand and cleared only by the OnAnimationComplete callback handed to markerLayout,
	/// so Expand does nothing until the fold or unfold finishes.
	/// </summary>
	protected bool isAnimating = false;

	public bool HasExtraAvatars
	{
		get { return extraAvatarFrames != null && extraAvatarFrames.Length != 0; }
	}

	/// <summary>
	/// Rest positions of the three bouncing children, saved once so each Bounce starts from the
	/// same place instead of from a mid-tween offset.
	/// </summary>
	protected Vector3 extraPosition;
	protected Vector3 rootPosition;
    protected Vector3 rootMaskPosition;

    string _minutesS;
    string _secondsS;

	public void SetTimer(float timer)
	{
		
        // The value is cut to whole seconds and hours are dropped, e.g. 3725.9 becomes 3725 s = 1
        // h 2 min 5 s, shown as "02:05".
        TimeSpan ts = new TimeSpan(0, 0, ((int)timer)); 

        Timer.text = ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
        
		Transform timerTransform = Timer.transform;

		// A negative world x scale means the marker is mirrored, so flipping the local x scale
		// makes the text read correctly. After the flip the world scale is positive, so later
		// calls leave it alone.
		if (timerTransform.lossyScale.x < 0.0f)
		{
            timerTransform.localScale = new Vector3(-1.0f * timerTransform.localScale.x, timerTransform.localScale.y, timerTransform.localScale.z);
		}
	}

	void Start()
	{
		Transform extra = transform.FindChild("ExtraMarkers");
		Transform root = transform.FindChild("MarkerRoot/Frame");
        Transform rootMask = transform.FindChild("MarkerRoot/Mask");

		extraPosition = extra.localPosition;
		rootPosition = root.localPosition;
        rootMaskPosition = rootMask.localPosition;

        if (!IsUserAvatar)
        {
            Timer.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// DOKill stops any earlier looping tween before the snap back, so calls don't stack offsets.
	/// Loops of -1 with Yoyo bounce up by distance and back forever.
	/// </summary>
	public void Bounce(float distance = 10f, float time = 0.5f)
	{
		Transform extra = transform.FindChild("ExtraMarkers");
		Transform root = transform.FindChild("MarkerRoot/Frame");
        Transform rootMask = transform.FindChild("MarkerRoot/Mask");

		extra.DOKill();
		root.DOKill();
        rootMask.DOKill();

		extra.localPosition = extraPosition;
		root.localPosition = rootPosition;
        rootMask.localPosition = rootMaskPosition;

		extra.DOLocalMove(extra.localPosition + new Vector3(0.0f, distance), time).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
		root.DOLocalMove(root.localPosition + new Vector3(0.0f, distance), time).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
        rootMask.DOLocalMove(rootMask.localPosition + new Vector3(0.0f, distance), time).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
	}

	public void UnloadImage(Image image)
	{
		// The sprite reference is cleared before its texture is unloaded, and a null sprite makes
		// this a no-op.
		if (image.sprite != null)
		{
			Texture2D texture = image.sprite.texture;
			image.sprite = null;
			Resources.UnloadAsset(texture);
		}
	}

	public void InitPlaceholder()
	{
		if (extraAvatars != null)
		{
			for (int i = 0; i < extraAvatars.Length; ++i)
				Destroy(extraAvatars[i].gameObject);
		}

		// Destroy is deferred to the end of the frame, but the arrays are dropped now so
		// HasExtraAvatars reports false at once.
		extraAvatars = null;

		if (extraAvatarFrames != null)
		{
			for (int i = 0; i < extraAvatarFrames.Length; ++i)
				Destroy(extraAvatarFrames[i].gameObject);
		}

		extraAvatarFrames = null;

		mainAvatar.sprite = null;
		mainAvatar.enabled = false;
	}

	public void InitWithPlayers(MapLocationManager.PlayerData[] players)
	{
		if (extraAvatars != null)
		{
			for (int i = 0; i < extraAvatars.Length; ++i)
				Destroy(extraAvatars[i].gameObject);
		}

		extraAvatars = null;

		if (extraAvatarFrames != null)
		{
			for (int i = 0; i < extraAvatarFrames.Length; ++i)
				Destroy(extraAvatarFrames[i].gameObject);
		}

		extraAvatarFrames = null;

		// An empty array stops here with the extras already cleared, but the main sprite and the
		// layout keep their old state.
		if (players.Length < 1)
			return;

		if (players[0].FbUser)
		{
			mainAvatar.sprite = FacebookController.GetImageForId(players[0].FbId);
		}
		else
		{
			mainAvatar.sprite = FacebookController.GetImageForId(players[0].ObjectId);
		}

		// A missing picture hides the Image so no blank square is drawn.
		if (mainAvatar.sprite == null)
		{
			mainAvatar.enabled = false;
		}
		else
		{
			mainAvatar.enabled = true;
		}

		if (players.Length > 1)
		{
			// Each player after the first gets a frame, e.g. 4 players make 3 frames, and frame i
			// reads players[i + 1].
			extraAvatarFrames = new RectTransform[players.Length - 1];
			extraAvatars = new Image[players.Length - 1];

			for (int i = 0; i < extraAvatarFrames.Length; ++i)
			{
				extraAvatarFrames[i] = Instantiate(extraAvatarPrefab).transform as RectTransform;
				extraAvatarFrames[i].transform.SetParent(markerLayout.transform);
				extraAvatarFrames[i].transform.localScale = Vector3.one;
				extraAvatarFrames[i].transform.localPosition = Vector3.zero;
				// Each new frame goes to the front of the sibling order, so later players end up
				// before earlier ones.
				extraAvatarFrames[i].transform.SetAsFirstSibling();

				extraAvatars[i] = extraAvatarFrames[i].FindChild("Mask/UserImage").GetComponent<Image>();

				if (players[i+1].FbUser)
				{
					extraAvatars[i].sprite = FacebookController.GetImageForId(players[i + 1].FbId);
				}
				else
				{
					extraAvatars[i].sprite = FacebookController.GetImageForId(players[i + 1].ObjectId);
				}

				if (extraAvatars[i].sprite == null)
				{
					extraAvatars[i].enabled = false;
				}

				MapExtraAvatar mapExtraAvatar = extraAvatarFrames[i].GetComponent<MapExtraAvatar>();

                // Falls back to ObjectId when there is no usable FbId; an empty FbId and the "N/A"
                // marker are both treated as none.
                if (string.IsNullOrEmpty(players[i+1].FbId) || players[i+1].FbId == "N/A")
                {
                    mapExtraAvatar.UserFbId = players[i + 1].ObjectId;
                }
                else
                {
                    mapExtraAvatar.UserFbId = players[i + 1].FbId;
                }
			}
		}

		markerLayout.UnfoldedSpacing = maxSpacing;
		markerLayout.FoldedSpacing = minSpacing;
		markerLayout.Duration = 1.0f;
		// The layout starts fully folded, matching isUnfolded = false below.
		markerLayout.StateNormalized = 0.0f;

		isUnfolded = false;
	}

	protected void OnAnimationComplete()
	{
		isAnimating = false;
	}

	/// <summary>
	/// Only a folded marker with extras expands. Every other press goes to the level start or the
	/// profile popup.
	/// </summary>
	public void OnItemPressed()
	{
		// If there are no extra avatars to expand
		if (!HasExtraAvatars)
		{
			// Open map popup for the selected avatar
			if (IsUserAvatar)
			{
				GameplayManager.instance.map.StartGameWithLevel();
			}
			else
			{
                ProfilePopup.ShowForUser(UserFbId);
            }
		}
		else if (!isUnfolded)
		{
			// Expand extra avatars
			Expand();
		}
		else
		{
			// Forward the click
			if (IsUserAvatar)
			{
				GameplayManager.instance.map.StartGameWithLevel();
			}
			else
			{
                ProfilePopup.ShowForUser(UserFbId);
            }
		}
	}

	public void Expand()
	{
		if (!HasExtraAvatars || isAnimating)
		{
			return;
		}

		// Update the state
		isUnfolded = !isUnfolded;
		isAnimating = true;

		// Unfold
		if (isUnfolded)
		{
			Open();

			// Auto-collapses after five seconds. A manual collapse cancels this pending call so
			// Close doesn't run twice.
			Invoke("Close", 5.0f);
		}
		else
		{
			CancelInvoke("Close");

			Close();
		}
	}

	public void Open()
	{
		// isUnfolded is set here too because the Invoke path reaches Open and Close without passing
		// through Expand.
		isUnfolded = true;

		EnableExtraMarkers();

		// Start the unfold animation
		markerLayout.Unfold(OnAnimationComplete);
	}

	public void Close()
	{
		isUnfolded = false;

		DisableExtraMarkers();

		// Start the fold animation
		markerLayout.Fold(OnAnimationComplete);
	}

	public void DisableExtraMarkers()
	{
		// Extra frames are found through child components, so the buttons are switched off while
		// the stack is folded and can't be clicked.
		MapExtraAvatar[] avatars = gameObject.GetComponentsInChildren<MapExtraAvatar>();

		foreach (MapExtraAvatar avatar in avatars)
		{
			avatar.ButtonComponent.interactable = false;
		}
	}

	public void EnableExtraMarkers()
	{
		MapExtraAvatar[] avatars = gameObject.GetComponentsInChildren<MapExtraAvatar>();

		foreach (MapExtraAvatar avatar in avatars)
		{
			avatar.ButtonComponent.interactable = true;
		}
	}
}
