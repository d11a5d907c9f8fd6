/*
 * Shows one vehicle on a map screen: it loads the vehicle's sprites and scale from its database
 * entry, places it on cells with tweens, mirrors it for its direction, cycles animation frames and
 * lets flying vehicles hover. SelectCar loads the vehicle and its broken state, then Move or
 * SetPos place it and ChangeCarSprite turns it to the cell's direction. Update counts down a
 * broken vehicle's recovery and calls TimerExpired once it passes. A flying vehicle is drawn by a
 * FlyImage copy that follows CarImage, and CheckForOverlap fades that copy near the player's car.
 * Faded vehicles are recorded by cell in the map's shared OverlappingVehicles table, and the
 * finishCell setter clears that cell's entry when the vehicle leaves.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;

using Parse;

public partial class CarLogic : MonoBehaviour
{
	/// <summary>
	/// Mirrored by ChangeCarSprite: the sign of its x scale gives the facing, and its magnitude is
	/// kept.
	/// </summary>
	public RectTransform root;
	public Image CarImage;
	public Image shadowImage;
	public RectTransform markerPosition;
	public RectTransform flyTarget;

	/// <summary>
	/// Copy of CarImage that draws a flying vehicle; null for ground vehicles. SelectCar creates
	/// and destroys it.
	/// </summary>
	public Image FlyImage;

	protected bool isAnimating;
	protected bool isHovering;

	/// <summary>
	/// Set by SelectCar and ShowExplosion, cleared by TimerExpired; while set, StartHovering does
	/// nothing.
	/// </summary>
	protected bool _isBroken;

	public enum CarDirection
	{
		TopRight,
		TopLeft,
		DawnRight,
		DawnLeft
	}

	/// <summary>
	/// Direction after the oppositeDirection swap, stored by ChangeCarSprite; AnimateVehicle reads
	/// it to choose up or down frames.
	/// </summary>
	private CarDirection dir = CarDirection.TopRight;

	public Cell _finishCell;
	/// <summary>
	/// Assigning a new cell first drops the old cell's entry from the map's overlap table,
	/// whichever vehicle recorded it there.
	/// </summary>
	public Cell finishCell
	{
		get
		{
			return _finishCell;
		}
		set
		{
			if (_finishCell != null && Map.mapLocations.OverlappingVehicles.ContainsKey(_finishCell))
			{
				Map.mapLocations.OverlappingVehicles.Remove(_finishCell);
			}

			_finishCell = value;
		}
	}

	private int _loopCounter;
	/// <summary>
	/// Wraps from 3 to 0, so hover loops are reported as 0, 1, 2, 3, 0, ...
	/// </summary>
	private int LoopCounter
	{
		get
		{
			return _loopCounter;
		}
		set
		{
			_loopCounter = value;
			if (_loopCounter >= 4) _loopCounter = 0;
		}
	}

	/// <summary>
	/// SelectCar fills shadowSprites from the entry, so an entry with a down-shadow sprite makes
	/// the vehicle an aircraft.
	/// </summary>
	public bool IsAircraft
	{
		get
		{
			if (shadowSprites.Length > 0 && shadowSprites[0] != null)
			{
				return true;
			}

			return false;
		}
	}

	public bool IsBroken
	{
		get
		{
			return _isBroken;
		}
	}

	public MapLogic _mapLogic;
	/// <summary>
	/// Looked up in the scene on first use and cached.
	/// </summary>
	public MapLogic Map
	{
		get
		{
			if(_mapLogic == null)
			{
				_mapLogic = FindObjectOfType<MapLogic>();
			}

		return _mapLogic;
		}
	}

	public GameObject car;
	public Sprite[] carSprites;
	public Sprite[] snowCarSprites;
	public Sprite[] shadowSprites;

	public Sprite[] imageDownAnimation;
	public Sprite[] imageDownSnowAnimation;
	public Sprite[] shadowDownAnimation;

	public Sprite[] imageUpAnimation;
	public Sprite[] imageUpSnowAnimation;
	public Sprite[] shadowUpAnimation;

	public float animationInterval = 0.1f;

	public bool useSnow;
	public bool oppositeDirection;

	protected float scaleFactor = 1f; // Starter cars are bigger sometimes
	public float shadowScale = 0.8f; // Makes offset appear to be shorter

	protected float _scale = 1f;

	public string UserFbId;

	private VehicleEntry _entry;

	public string selectedCar = VehicleDatabase.DefaultVehicleId;
	/// <summary>
	/// Reuses the cached entry while its id still matches; an id the database does not know is
	/// replaced by the default id, which changes selectedCar itself.
	/// </summary>
	private VehicleEntry SelectedEntry
	{
		get
		{
			if(_entry != null && _entry.id == selectedCar)
			{
				return _entry;
			}

			_entry = VehicleDatabase.instance.GetVehicleWithId(selectedCar);

			if(_entry == null)
			{
				selectedCar = VehicleDatabase.DefaultVehicleId;
				_entry = VehicleDatabase.instance.GetVehicleWithId(selectedCar);
			}

			return _entry;
		}
	}

	public MapLocationAvatar avatar;

	public bool RandomFly = false;
	
	public Animator ExplosionAnimator;
	public Animator DebrisAnimator;

	public CarFlamesSetter FlamesSetter;
	private CarFlamesSetter _flyFlamesSetter;

	/// <summary>
	/// Removes the flying copy and forgets the marker; the marker object itself is not destroyed
	/// here.
	/// </summary>
	public void DeselectCar()
	{
		if (FlyImage != null)
		{
			Destroy(FlyImage.gameObject);
			FlyImage = null;
		}

		avatar = null;
	}

	/// <summary>
	/// Reapplies the current vehicle as the player's car, not pending, with animation and hover.
	/// </summary>
	public void UpdateCar()
	{
		SelectCar (selectedCar, useSnow, true, false, true, true);
	}

	/// <summary>
	/// Shows vehicleId with the sprites, animation frames and scale of its database entry. A vehicle
	/// with a shadow sprite flies: it gets a FlyImage copy of CarImage under flyTarget, which follows
	/// CarImage and draws above the map, and it hovers when hover is set. A vehicle still in
	/// recovery is shown broken (the player's car from the user data, others from brokenVehicles),
	/// unless a pending challenge is to break it on screen later.
	/// </summary>
	public void SelectCar(string vehicleId, bool useSnow, bool isPlayerCar, bool pending, bool animate = true, bool hover = true)
	{
		selectedCar = vehicleId;
		this.useSnow = useSnow;
		VehicleEntry e = SelectedEntry;

		// Index 0 holds the down sprite and index 1 the up sprite, matching spriteNum in
		// ChangeCarSprite.
		carSprites = new Sprite[] { e.imageDown, e.imageUp };
		snowCarSprites = new Sprite[] { e.imageSnowDown, e.imageSnowUp };
		shadowSprites = new Sprite[] { e.imageShadowDown, e.imageShadowUp };
		imageDownAnimation = e.imageDownAnimations ?? new Sprite[0];
		imageUpAnimation = e.imageUpAnimations ?? new Sprite[0];
		shadowDownAnimation = e.shadowDownAnimations ?? new Sprite[0];
		shadowUpAnimation = e.shadowUpAnimations ?? new Sprite[0];
		// Snow frames are emptied, so AnimateVehicle always falls back to the plain frames after
		// this call.
		imageDownSnowAnimation = new Sprite[0];
		imageUpSnowAnimation = new Sprite[0];

		// A scale of zero or less in the entry counts as 1.
		scaleFactor = e.scaleFactor > 0 ? e.scaleFactor : 1f;
		_scale = scaleFactor;
		CarImage.rectTransform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);

		// Update sees the recovery time and fires TimerExpired when it passes; -1 keeps a vehicle
		// in working order from ever firing it.
		List<ParseUserData.BrokenVehicle> broken = isPlayerCar ? ParseManager.user.GetBrokenVehicles() : brokenVehicles;
		// Only a recovery time still in the future counts as broken; with pending or no list, the
		// vehicle is treated as working.
		ParseUserData.BrokenVehicle brokenVehicle = pending || broken == null ? null : broken.Find(v => v.VehicleId == vehicleId && v.RecoveryTime > ParseUserData.Now());
		_isBroken = brokenVehicle != null;
		_timerEnd = _isBroken ? brokenVehicle.RecoveryTime : DateTime.MinValue;
		_timer = _isBroken ? (float)(_timerEnd - ParseUserData.Now()).TotalSeconds : -1;

		var animator = CarImage.GetComponent<Animator>();
		if (animator != null)
		{
			animator.SetBool("Burning", _isBroken);
		}
		if (ExplosionAnimator != null)
		{
			ExplosionAnimator.SetBool("Firing", _isBroken);
		}
		if (avatar != null && avatar.IsUserAvatar)
		{
			avatar.Timer.gameObject.SetActive(_isBroken);
		}

		// The copy is made once; selecting another aircraft reuses the existing FlyImage.
		if (IsAircraft && FlyImage == null)
		{
			FlyImage = Instantiate(CarImage, flyTarget != null ? flyTarget : transform.parent);
			FlyImage.name = "FlyImage";
			FlyImage.gameObject.AddComponent<TargetFollower>().target = CarImage.rectTransform;
			_flyFlamesSetter = FlyImage.GetComponentInChildren<CarFlamesSetter>();
		}
		else if (!IsAircraft && FlyImage != null)
		{
			// Destroy takes effect at the end of the frame, after SetMarker below has moved the
			// marker out of the flying copy.
			Destroy(FlyImage.gameObject);
			FlyImage = null;
			_flyFlamesSetter = null;
		}

		if (avatar != null)
		{
			SetMarker(avatar);
		}

		// Stopping first keeps a second AnimateVehicle coroutine from running next to an earlier
		// one.
		StopCoroutine("AnimateVehicle");
		isAnimating = false;
		if (animate)
		{
			TryAnimate();
		}

		// A working aircraft hovers; any other vehicle on a cell is landed by StopHovering.
		if (FlyImage != null && hover && !_isBroken)
		{
			StartHovering();
		}
		else if (finishCell != null)
		{
			StopHovering();
		}

		// Sprites, flip and marker side are set last, over the positions set above.
		if (finishCell != null)
		{
			ChangeCarSprite(finishCell.carDirection);
		}
	}

	private float _timer = -1;

	/// <summary>
	/// The empty default lets HoverLoop invoke it without a null check.
	/// </summary>
	public System.Action<int> HoveringAnimationLoopComplete = delegate { };

	/// <summary>
	/// Swaps both axes: DawnLeft and TopRight trade places, as do DawnRight and TopLeft.
	/// </summary>
	public CarDirection GetOppositeDirection(CarDirection direction)
	{
		if (direction == CarDirection.DawnLeft)
		{
			return CarDirection.TopRight;
		}
		if (direction == CarDirection.DawnRight)
		{
			return CarDirection.TopLeft;
		}
		if (direction == CarDirection.TopLeft)
		{
			return CarDirection.DawnRight;
		}
		if (direction == CarDirection.TopRight)
		{
			return CarDirection.DawnLeft;
		}
		return CarDirection.DawnLeft;
	}

	/// <summary>
	/// Broken list used for vehicles that are not the player's car.
	/// </summary>
	public List<ParseUserData.BrokenVehicle> brokenVehicles;

	public void ShowExplosionDev()
	{
		ShowExplosion(ParseUserData.Now().AddMinutes(1), SelectedEntry.id, true, true, true);
	}

	/// <summary>
	/// Flags choose which parts play. breakVehicle sets the burning state and the recovery
	/// countdown, so Update later calls TimerExpired at recoveryTime.
	/// </summary>
	public void ShowExplosion(DateTime recoveryTime, string vehicleId, bool debrisAnimation, bool breakVehicle, bool explosionAnimation)
	{
		_isBroken = breakVehicle;
		
		if (breakVehicle)
		{
			var animator = CarImage.GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetBool("Burning", true);
				animator.SetTrigger("Explode");
			}

			if (FlyImage != null)
			{		
				var flyAnimator = FlyImage.GetComponent<Animator>();
				if (flyAnimator != null)
				{
					flyAnimator.SetBool("Burning", true);
					flyAnimator.SetTrigger("Explode");
				}
			}
		}

		if (ExplosionAnimator != null && explosionAnimation)
		{
			ExplosionAnimator.SetTrigger("Explosion");

			if (breakVehicle)
			{
				ExplosionAnimator.SetBool("Firing", true);
			}
		}

		// Debris plays only for vehicles without a flying copy.
		if (DebrisAnimator != null && debrisAnimation && FlyImage == null)
		{
			DebrisAnimator.SetTrigger("Explosion");
		}

		if (breakVehicle)
		{
			_timerEnd = recoveryTime;
			_timer = (float)(_timerEnd - ParseUserData.Now()).TotalSeconds;

			if (avatar.IsUserAvatar)
			{
				avatar.Timer.gameObject.SetActive(true);
			}
		}

		// StopHovering runs by name one second later and lands the aircraft.
		if (breakVehicle && FlyImage != null)
		{
			Invoke("StopHovering", 1f);
		}
	}

	private DateTime _timerEnd;

	/// <summary>
	/// _timer holds the seconds left as of the previous frame. It is overwritten every frame, so a
	/// vehicle is broken only while it stays positive.
	/// </summary>
	void Update()
	{

		TimeSpan timeLeft = _timerEnd - ParseUserData.Now();
		float secondsLeft = (float)timeLeft.TotalSeconds;

		// Fires only on the frame the count crosses zero. For example, _timer 0.3 and secondsLeft
		// -0.02 calls TimerExpired once, and the next frame sees _timer -0.02 and does not call it
		// again.
		if (secondsLeft < 0 && _timer > 0)
		{
			TimerExpired();
		}

		if (avatar != null && avatar.IsUserAvatar)
		{
			// The avatar is shown the previous frame's value, before it is updated below.
			avatar.SetTimer(_timer);
		}

		_timer = secondsLeft;
	}

	/// <summary>
	/// Ends the broken state: stops the flames, hides the avatar timer, fades the images back to
	/// white over two seconds and lets an aircraft hover again. It needs an avatar with a Timer.
	/// </summary>
	private void TimerExpired()
	{
		_isBroken = false;
		
		if (ExplosionAnimator != null)
		{
			ExplosionAnimator.SetBool("Firing", false);
		}
		avatar.Timer.gameObject.SetActive(false);

		CarImage.DOColor(new Color32(255, 255, 255, 255), 2f);

		var animator = CarImage.GetComponent<Animator>();
		if (animator != null)
		{
			animator.SetBool("Burning", false);
		}

		if (FlyImage != null)
		{	
			StartHovering();

			FlyImage.DOColor(new Color32(255, 255, 255, 255), 2f);

			var flyAnimator = FlyImage.GetComponent<Animator>();
			if (flyAnimator != null)
			{
				flyAnimator.SetBool("Burning", false);
			}
		}

		// Lets the map refresh its locations now that this vehicle works again.
		Map.mapLocations.UpdateLocations();
	}

	/// <summary>
	/// Lands the vehicle: it kills the hover tweens and puts car, marker and shadow at rest.
	/// finishCell must be set, because it is always dereferenced here.
	/// </summary>
	private void SetNotHovering()
	{
		VehicleEntry e = SelectedEntry;

		float carOffsetMulti = 0.1f;

		//This is a secret sauce fix for Hotairballoon so that it appears in the same place as other vehicles
		if(selectedCar == "a_hotairballoon")
		{
			carOffsetMulti = 0.4f;
		}

		Vector3 cellOffset = Vector3.zero;
		// Only vehicles with a hover distance carry the cell's lift, 85% of it for a_spaceship;
		// landing takes that lift off again.
		if(SelectedEntry.hoverDistance != 0)
		{
			if(selectedCar == "a_spaceship")
			{
				cellOffset = finishCell.Offset * .85f;
			}
			else
			{
				cellOffset = finishCell.Offset;
			}
		}

		// Killing without completing keeps a running HoverLoop's OnComplete from firing and
		// starting another loop.
		CarImage.rectTransform.DOKill(false);
		markerPosition.DOKill(false);
		shadowImage.rectTransform.DOKill(false);

		// Example: carOffset.y 50, multiplier 0.1, _scale 1 and lift y 20 give y = 5 - 20 = -15.
		// The marker is then placed at the car's position plus markerOffset, which also resets its
		// x.
		CarImage.rectTransform.anchoredPosition = new Vector2(CarImage.rectTransform.anchoredPosition.x, e.carOffset.y * carOffsetMulti * _scale - cellOffset.y);
		markerPosition.localPosition = CarImage.rectTransform.anchoredPosition + e.markerOffset * _scale;

		// This makes offset to appear to be shorter
		shadowImage.rectTransform.localScale = new Vector3(e.shadowScale, e.shadowScale, 1f);

		finishCell.SetActiveCell(false);

		if (FlyImage != null)
		{
			FlyImage.enabled = false;
		}
		CarImage.enabled = true;
	}

	private const float HoverTime = 1f;

	/// <summary>
	/// A flying vehicle in working order is drawn by its FlyImage and bobs in HoverLoop until
	/// StopHovering.
	/// </summary>
	public void StartHovering()
	{
		// Broken vehicles and vehicles without a flying copy never hover.
		if (FlyImage == null || _isBroken)
		{
			return;
		}

		isHovering = true;
		CarImage.enabled = false;
		FlyImage.enabled = true;
		HoverLoop();
	}

	/// <summary>
	/// The vehicle lands on its cell; SetNotHovering kills the hovering tweens, so no further loop
	/// is reported.
	/// </summary>
	public void StopHovering()
	{
		isHovering = false;
		SetNotHovering();
	}

	/// <summary>
	/// One loop lifts the vehicle and its marker by the hover distance and lowers them again while
	/// the shadow shrinks and grows back, then reports LoopCounter (0..3) and starts the next loop
	/// while hovering. The hovering car keeps the cell's lift that SetNotHovering takes away.
	/// </summary>
	private void HoverLoop()
	{
		VehicleEntry e = SelectedEntry;
		float carOffsetMulti = selectedCar == "a_hotairballoon" ? 0.4f : 0.1f;
		// Example: hoverDistance 30 at _scale 1.2 gives a rise of 36 units. Each loop takes two
		// HoverTime legs, up and back, so two seconds.
		Vector2 lift = new Vector2(0f, e.hoverDistance * _scale);

		// Restarts all three tweens from the rest position, so loops do not drift.
		CarImage.rectTransform.DOKill(false);
		markerPosition.DOKill(false);
		shadowImage.rectTransform.DOKill(false);

		CarImage.rectTransform.anchoredPosition = new Vector2(CarImage.rectTransform.anchoredPosition.x, e.carOffset.y * carOffsetMulti * _scale);
		// The marker keeps its x, whose sign ChangeCarSprite sets for the direction.
		markerPosition.localPosition = new Vector3(markerPosition.localPosition.x, CarImage.rectTransform.anchoredPosition.y + e.markerOffset.y * _scale, 0f);
		shadowImage.rectTransform.localScale = new Vector3(e.shadowScale, e.shadowScale, 1f);

		markerPosition.DOLocalMove(markerPosition.localPosition + (Vector3)lift, HoverTime).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo);
		shadowImage.rectTransform.DOScale(new Vector3(e.shadowScale * 0.9f, e.shadowScale * 0.9f, 1f), HoverTime).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo);
		// Only the car tween's completion reports the loop and starts the next one; the marker and
		// shadow tweens share its duration and stay in step.
		CarImage.rectTransform.DOAnchorPos(CarImage.rectTransform.anchoredPosition + lift, HoverTime).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
		{
			HoveringAnimationLoopComplete(LoopCounter);
			LoopCounter++;
			if (isHovering)
			{
				HoverLoop();
			}
		});
	}

	private bool _overlapping;

	/// <summary>
	/// Attaches the marker. Unity's SetParent keeps the world position by default, and the local
	/// scale is then set for the new parent.
	/// </summary>
	public void SetMarker(MapLocationAvatar marker)
	{
		avatar = marker;

		if(VehicleDatabase.instance.GetVehicleWithId(selectedCar).markerShadow)
		{
			avatar.shadow.enabled = true;
		}
		else
		{
			avatar.shadow.enabled = false;
		}

		if (FlyImage != null)
		{
			marker.transform.SetParent(FlyImage.transform);
			// The inverse of the flying copy's scale cancels it. Example: a copy at (-1.2, 1.2)
			// gives the marker (-0.833, 0.833), so its net scale is 1 on each axis.
			marker.transform.localScale = new Vector3(1f / FlyImage.transform.localScale.x, 1f / FlyImage.transform.localScale.y, 1f);
		}
		else
		{
			// Keeps only the mirror sign of the marker and resets its size.
			float xSign = Mathf.Sign(marker.transform.localScale.x);

			marker.transform.localScale = new Vector3(xSign, 1f, 1f);
			marker.transform.SetParent(markerPosition.transform);
		}
	}

	/// <summary>
	/// Fades a flying vehicle that comes near the player's car and restores it when it moves away.
	/// The player's own car, RandomFly vehicles and ground vehicles are skipped.
	/// </summary>
	public void CheckForOverlap()
	{
		if(RandomFly) return;
		
		CarLogic currentCar = Map.mapLocations.playerCar;

		if (this == currentCar)
		{
			return;
		}

		if (FlyImage == null)
		{
			return;
		}

		// The state is taken from the shared table each call, so a cell already recorded for this
		// vehicle goes to the else branch and is not added again.
		if (Map.mapLocations.OverlappingVehicles.Contains(new KeyValuePair<Cell, string>(finishCell, selectedCar)))
		{
			_overlapping = true;
		}
		else
		{
			_overlapping = false;
		}

		Vector3 pos1 = currentCar.CarImage.transform.position;
		Vector3 pos2 = CarImage.transform.position;
		Vector3 delta = pos1 - pos2;
		delta = new Vector3(delta.x, delta.y, 0);

		// The distance is scaled by screen shape. At 1080x1920, h/w = 0.5625 and cf = 0.42, so the
		// raw limit is about 3.08; when h/w is 4/3, cf = 1 and the limit is 1.3.
		float ratio = 4f / 3f;
		float rs = (float)Screen.height / Screen.width;
		float cf = rs / ratio;

		if (delta.magnitude * cf < 1.3f)
		{
			if (!_overlapping)
			{
				_overlapping = true;

				// A private copy of the material, so the transparency change does not reach other
				// images sharing it.
				FlyImage.material =  Instantiate(FlyImage.material);
			
				DOTween.To(()=> FlyImage.material.GetFloat("_Transparency"), x=> FlyImage.material.SetFloat("_Transparency", x), 0.5f, 0.5f);

				// Taps pass through the faded vehicle.
				FlyImage.raycastTarget = false;
				CarImage.raycastTarget = false;

				if (finishCell != null)
				{
					Map.mapLocations.OverlappingVehicles.Add(finishCell, selectedCar);
				}
			}
			else
			{
				FlyImage.material.SetFloat("_Transparency", 0.5f);
			}
		}
		else
		{
			if (_overlapping)
			{
				_overlapping = false;

				// Once the fade back to opaque ends, the copy uses CarImage's material again.
				DOTween.To(()=> FlyImage.material.GetFloat("_Transparency"), x=> FlyImage.material.SetFloat("_Transparency", x), 1f, 0.5f).OnComplete(
		            ()=>
		            {
								FlyImage.material = CarImage.material;
					});

				FlyImage.raycastTarget = true;
				CarImage.raycastTarget = true;

				if (finishCell != null)
				{
					Map.mapLocations.OverlappingVehicles.Remove(finishCell);
				}
			}
			else
			{
				FlyImage.material.SetFloat("_Transparency", 1f);
			}
		}
	}

	// Use this for initialization
	void Start ()
	{
		// The inspector value is replaced by the CarImage child of car.
		CarImage = car.transform.FindChild("CarImage").GetComponent<Image>();

		if (CarImage == null)
		{
			Logger.Error("CarLogic.Start() - no CarImage component under: " + gameObject.name);
		}

		if(imageDownAnimation == null) imageDownAnimation = new Sprite[0];
		if(shadowDownAnimation == null) shadowDownAnimation = new Sprite[0];
		
		if(imageUpAnimation == null) imageUpAnimation = new Sprite[0];
		if(shadowUpAnimation == null) shadowUpAnimation = new Sprite[0];

		// Down-frames decide whether this vehicle is animated at all; when it is, ChangeCarSprite
		// leaves sprites to the coroutine.
		if (imageDownAnimation != null && imageDownAnimation.Length > 0)
		{
			StartCoroutine("AnimateVehicle");
			isAnimating = true;
		}
		else
		{
			StopCoroutine("AnimateVehicle");
			isAnimating = false;
		}
	}

	/// <summary>
	/// Frames run only when down-animation frames exist; otherwise the static sprites from
	/// ChangeCarSprite stay.
	/// </summary>
	public void TryAnimate()
	{
		if (imageDownAnimation != null && imageDownAnimation.Length > 0)
		{
			StartCoroutine("AnimateVehicle");
			isAnimating = true;
		}
		else
		{
			StopCoroutine("AnimateVehicle");
			isAnimating = false;
		}
	}

	/// <summary>
	/// Turns the vehicle to a direction: it picks the sprite, mirrors root, puts the marker and
	/// flames on the right side, and updates colliders, shadow and the flying copy.
	/// </summary>
	public void ChangeCarSprite(CarDirection carDirection)
	{
		if(oppositeDirection)
		{
			carDirection = GetOppositeDirection(carDirection);
		}

		// TopLeft and DawnRight are drawn as mirrored TopRight and DawnLeft sprites; the marker
		// gets the opposite x scale.
		bool flip = (carDirection == CarDirection.TopLeft || carDirection == CarDirection.DawnRight);

		int spriteNum = 0;

		if (carDirection == CarDirection.TopRight || carDirection == CarDirection.TopLeft)
		{
			spriteNum = 1;
		}

		// While the coroutine animates, sprites are left to it.
		if (!isAnimating)
		{
			CarImage.sprite = useSnow ? snowCarSprites[spriteNum] : carSprites[spriteNum];
		}

		if (flip)
		{
			root.transform.localScale = new Vector3(-Mathf.Abs(root.transform.localScale.x), root.transform.localScale.y, root.transform.localScale.z);
			markerPosition.transform.localScale = new Vector3(-1, 1, 1);
		}
		else
		{
			root.transform.localScale = new Vector3(Mathf.Abs(root.transform.localScale.x), root.transform.localScale.y, root.transform.localScale.z);
			markerPosition.transform.localScale = new Vector3(1, 1, 1);
		}

		// Up directions put the marker at negative x and down directions at positive x; the
		// magnitude is kept.
		if (carDirection == CarDirection.TopLeft || carDirection == CarDirection.TopRight)
		{
			markerPosition.anchoredPosition = new Vector2(-Mathf.Abs(markerPosition.anchoredPosition.x), markerPosition.anchoredPosition.y);

			FlamesSetter.SetFlames(SelectedEntry.flameOffsetUp);

			if (_flyFlamesSetter != null)
			{
				_flyFlamesSetter.SetFlames(SelectedEntry.flameOffsetUp);
			}
		}
		else
		{
			markerPosition.anchoredPosition = new Vector2(Mathf.Abs(markerPosition.anchoredPosition.x), markerPosition.anchoredPosition.y);
			
			FlamesSetter.SetFlames(SelectedEntry.flameOffsetDown);

			if (_flyFlamesSetter != null)
			{
				_flyFlamesSetter.SetFlames(SelectedEntry.flameOffsetDown);
			}
		}

		dir = carDirection;

		CarCollideCitizen[] carCollideCitizens = car.GetComponentsInChildren<CarCollideCitizen>();
		if (carCollideCitizens != null)
		{
			foreach (CarCollideCitizen carCollideCitizen in carCollideCitizens )
			{
				carCollideCitizen.SwitchCarDirection(dir);
			}
		}

		// The marker's citizen collider is disabled for aircraft and enabled for ground vehicles.
		var aircraftCarCollideCitizen = markerPosition.GetComponentInChildren<CarCollideCitizen>();
		if(aircraftCarCollideCitizen != null)
		{
			if(IsAircraft)
			{
				aircraftCarCollideCitizen.ColliderComponent.enabled = false;
			}
			else
			{
				aircraftCarCollideCitizen.ColliderComponent.enabled = true;
			}
		}

		// With no shadow sprite for this direction, the shadow is made fully transparent rather
		// than hidden.
		if(shadowSprites != null && shadowSprites.Length > 0 && shadowSprites[spriteNum] != null)
		{
			if (!isAnimating)
			{
				shadowImage.sprite = shadowSprites[spriteNum];
			}
			shadowImage.color = Color.white;
		}
		else
		{
			if (!isAnimating)
			{
				shadowImage.sprite = null;
			}
			shadowImage.color = new Color(0f, 0f, 0f, 0f);
		}

		if (FlyImage != null)
		{
			if (!isAnimating)
			{
				FlyImage.sprite = CarImage.sprite;
			}
			if (flip)
			{
				// Example: root x scale 1 and scaleFactor 1.5, mirrored, give (-1.5, 1.5, z); z is
				// not scaled.
				FlyImage.transform.localScale = new Vector3(-Mathf.Abs(root.transform.localScale.x) * scaleFactor, root.transform.localScale.y * scaleFactor, root.transform.localScale.z);
			}
			else
			{
				FlyImage.transform.localScale = new Vector3(Mathf.Abs(root.transform.localScale.x) * scaleFactor, root.transform.localScale.y * scaleFactor, root.transform.localScale.z);
			}
		}

	}

	/// <summary>
	/// Drives the vehicle to a cell over one second. Hovering vehicles aim at the cell plus its
	/// lift, 85% of it for a_spaceship.
	/// </summary>
	public void Move(Cell finishCell, MapAdapter.CarControlDelegate StartLevelDelegate)
	{
		Vector3 cellOffset = Vector3.zero;
		if(SelectedEntry.hoverDistance != 0)
		{
			if(selectedCar == "a_spaceship")
			{
				cellOffset = finishCell.Offset * .85f;
			}
			else
			{
				cellOffset = finishCell.Offset;
			}
		}
			

		car.transform.DOLocalMove(finishCell.transform.localPosition + cellOffset, 1.0f)
			.OnComplete(
				() =>
				{
					Map.mapLocations.CheckForOverlapping();
					Finish(StartLevelDelegate);
				}
			);

		// The shadow moves down by the lift, so it stays on the ground below the raised vehicle.
		shadowImage.transform.DOLocalMove(new Vector3(0, -cellOffset.y, 0), 1.0f);

		// Assigned right away, before the tween ends, so Finish reads the new cell and the old
		// cell's overlap entry is dropped now.
		this.finishCell = finishCell;
	}

	//This version is used in the rare case where the map needs to split a car, this usually happens when a non starter car is moved on top of a starter car
	public void Move(Cell finishCell, Cell startingCell)
	{
		Vector3 cellOffset = Vector3.zero;
		Vector3 startCellOffset = Vector3.zero;
		if(SelectedEntry.hoverDistance != 0)
		{
			if(selectedCar == "a_spaceship")
			{
				cellOffset = finishCell.Offset * .85f;
				startCellOffset = startingCell.Offset * .85f;
			}
			else
			{
				cellOffset = finishCell.Offset;
				startCellOffset = startingCell.Offset;
			}
		}

		// Snaps to the starting cell first and then tweens from there; unlike the other Move, it
		// skips the map's overlap recheck and passes no callback.
		car.transform.localPosition = startingCell.transform.localPosition + startCellOffset;
		shadowImage.transform.localPosition = new Vector3(0, -startCellOffset.y, 0);

		car.transform.DOLocalMove(finishCell.transform.localPosition + cellOffset, 1.0f)
			.OnComplete(
				() =>
				{
					Finish(null);
				}
			);

		shadowImage.transform.DOLocalMove(new Vector3(0, -cellOffset.y, 0), 1.0f);

		this.finishCell = finishCell;
	}

	public void SetPos(Cell cell)
	{
		Vector3 cellOffset = Vector3.zero;
		if(SelectedEntry.hoverDistance != 0)
		{
			if(selectedCar == "a_spaceship" && !RandomFly)
			{
				cellOffset = cell.Offset * .85f;
			}
			else
			{
				cellOffset = cell.Offset;
			}
		}

		finishCell = cell;

		// RandomFly vehicles keep their position and only change cell, shadow and direction; their
		// lift is always the full offset.
		if(!RandomFly)
		{
			car.transform.localPosition = cell.transform.localPosition + cellOffset;
		}

		shadowImage.transform.localPosition = new Vector3(0, -cellOffset.y, 0);
		ChangeCarSprite(cell.carDirection);
	}

	/// <summary>
	/// Runs after a move: it orients the vehicle on its cell, updates the fading, then calls the
	/// optional callback.
	/// </summary>
	private void Finish(MapAdapter.CarControlDelegate StartLevelDelegate)
	{
		ChangeCarSprite(finishCell.carDirection);

		CheckForOverlap();

		//Callback to start the game. If the start size refresh needs to complete
		if(StartLevelDelegate != null)
		{
			StartLevelDelegate();
		}
	}

	private IEnumerator AnimateVehicle()
	{
		// The first frame shown is 1, because the number is raised before it is drawn. With 4
		// frames the order is 1, 2, 3, 0, 1, ..., one frame every animationInterval seconds.
		int frameNumber = 0;
		var frameCount = imageDownAnimation.Length;

		while (true)
		{
			frameNumber++;

			if (frameNumber >= frameCount)
			{
				frameNumber = 0;
			}

			if (dir == CarDirection.DawnLeft || dir == CarDirection.DawnRight)
			{
				if (imageDownAnimation.Length > frameNumber && imageDownAnimation[frameNumber] != null)
				{
					if(name == "PoliceCar") Debug.Log("use snow " + name + " " + useSnow + " " + imageDownSnowAnimation.Length + " " + frameNumber);
					if (useSnow && imageDownSnowAnimation.Length > frameNumber && imageDownSnowAnimation[frameNumber] != null)
					{
						CarImage.sprite = imageDownSnowAnimation[frameNumber];
					}
					else
					{
						CarImage.sprite = imageDownAnimation[frameNumber];
					}
			
				
					if (FlyImage != null)
					{
						FlyImage.sprite = CarImage.sprite;
					}
				}

				if (shadowDownAnimation.Length > frameNumber && shadowDownAnimation[frameNumber] != null)
				{
					shadowImage.sprite = shadowDownAnimation[frameNumber];
				}
			} 
			else
			{
				// Up frames are checked against their own array's length, so a shorter up array
				// leaves the sprite unchanged on the missing indexes.
				if (imageUpAnimation.Length > frameNumber && imageUpAnimation[frameNumber] != null)
				{
					if(name == "PoliceCar") Debug.Log("use snow " + name + " " + useSnow + " " + imageDownSnowAnimation.Length + " " + frameNumber);
					if (useSnow && imageUpSnowAnimation.Length > frameNumber && imageUpSnowAnimation[frameNumber] != null)
					{
						CarImage.sprite = imageUpSnowAnimation[frameNumber];
					}
					else
					{
						CarImage.sprite = imageUpAnimation[frameNumber];
					}
			
				
					if (FlyImage != null)
					{
						FlyImage.sprite = CarImage.sprite;
					}
				}

				if (shadowUpAnimation.Length > frameNumber && shadowUpAnimation[frameNumber] != null)
				{
					shadowImage.sprite = shadowUpAnimation[frameNumber];
				}
			}
		
			yield return new WaitForSeconds(animationInterval);
		}
	}

	/// <summary>
	/// A short pulse: 110.5% and back over two 0.15 s legs, on the flying copy as well.
	/// </summary>
	public void Scale()
	{
		var newScale = CarImage.transform.localScale * 1.105f;
		CarImage.transform.DOScale(newScale, 0.15f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);

		if (FlyImage != null)
		{
			FlyImage.transform.DOScale(FlyImage.transform.localScale * 1.105f, 0.15f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
		}

	}

	public void OnItemPressed()
	{
		if (avatar != null && avatar.IsUserAvatar)
		{
			GameplayManager.instance.map.StartGameWithLevel();
		}
		else
		{
			CheckForOverlap();

			if (avatar != null)
			{
				// A tap on a marker with extra avatars first unfolds it; the next tap shows the
				// profile.
				if (!avatar.HasExtraAvatars)
				{
					ProfilePopup.ShowForUser(UserFbId);
				}
				else if (!avatar.IsUnfolded)
				{
					avatar.Expand();
				}
				else
				{
					ProfilePopup.ShowForUser(UserFbId);
				}
			}
		}
	}
}
