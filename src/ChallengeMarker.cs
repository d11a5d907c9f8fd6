/*
 * Shows one challenge's missile marker over a level cell or a flying car: Init binds the challenge
 * and pictures, the Show methods switch a private state and the animator, and Update redraws the
 * countdown only while that state is Active. When the countdown of a challenge against a bot runs
 * out, Update also settles that bot's challenge in BotsManager, once per marker. The pressed
 * handler either tries to cancel an own challenge or opens a new-challenge popup. The explosion
 * handlers run an optional callback, play a sound, or hide and destroy the marker.
 */
using System;
using Parse;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace

public class ChallengeMarker : MonoBehaviour
{
    public GameObject Root;

    public Image MissilePicture;
    public Image ChallengerPicture;
    public Image StatusBackground;
    public Text StatusText;

    public TextDuplicator Status;

    public Color32 StatusNormalBackgroundColor;
    public Color32 StatusEndingBackgroundColor;
    public Color32 StatusNormalTextColor;
    public Color32 StatusEndingTextColor;

    public Animator MissileAnimator;

    public Action DoOnExplosion;

    private enum MarkerState
    {
        Hidden,
        StandBy,
        Active,
        Explosion
    }

    private bool _isMyChallenge;

    private Challenge _challenge;
    /// <summary>
    /// Deadline of an own challenge's countdown; only the ShowActive overload that takes it sets
    /// it, and the other Show calls keep the old value.
    /// </summary>
    private DateTime _timerEnd;

    private MarkerState _state;
    /// <summary>
    /// Set when a bot challenge's countdown is first found over, so the bot's result is applied
    /// only once per marker.
    /// </summary>
    private bool _botChallengeEndedFlag;

    /// <summary>
    /// Buttons work only for other players' challenges, and clearing MissileFall removes a trigger
    /// left from earlier use. Update reads the challenge, so this must run before any Active state.
    /// </summary>
    public void Init(Challenge challenge, Sprite missileSprite, Sprite challengerSprite, bool isMyChallenge)
    {
        ChallengerPicture.sprite = challengerSprite;
        MissilePicture.sprite = missileSprite;
        _isMyChallenge = isMyChallenge;
        _challenge = challenge;
        MissileAnimator.ResetTrigger("MissileFall");
        var buttons = GetComponentsInChildren<Button>();
        foreach (var button in buttons)
        {
            button.interactable = !_isMyChallenge;
        }
    }

    public void ShowStandBy(Cell levelCell, CarLogic carScript)
    {
        _state = MarkerState.StandBy;

        Root.SetActive(true);
        MissileAnimator.ResetTrigger("MissileFall");

        Status.gameObject.SetActive(true);
        Status.text = "STANDBY";

        StatusText.color = StatusNormalTextColor;
        StatusBackground.color = StatusNormalBackgroundColor;

        SetMarkerPosition(levelCell, carScript);
    }

    public void ShowActive(Cell levelCell, CarLogic carScript)
    {
        _state = MarkerState.Active;

        Root.SetActive(true);
        MissileAnimator.ResetTrigger("MissileFall");

        Status.gameObject.SetActive(true);

        StatusText.color = StatusNormalTextColor;
        StatusBackground.color = StatusNormalBackgroundColor;

        SetMarkerPosition(levelCell, carScript);
    }

    /// <summary>
    /// Active like ShowActive, so Update keeps counting, but with the status text hidden.
    /// </summary>
    public void ShowPending(Cell levelCell, CarLogic carScript)
    {
        _state = MarkerState.Active;

        Root.SetActive(true);
        MissileAnimator.ResetTrigger("MissileFall");

        Status.gameObject.SetActive(false);

        StatusText.color = StatusNormalTextColor;
        StatusBackground.color = StatusNormalBackgroundColor;

        SetMarkerPosition(levelCell, carScript);
    }

    public void ShowActive(Cell levelCell, CarLogic carScript, DateTime timerEnd)
    {
        ShowActive(levelCell, carScript);
        _timerEnd = timerEnd;
    }

    public void ShowHidden()
    {
        _state = MarkerState.Hidden;

        Root.SetActive(false);
        Status.gameObject.SetActive(false);
        MissileAnimator.ResetTrigger("MissileFall");
    }

    public void ShowExplosion()
    {
        _state = MarkerState.Explosion;

        Root.SetActive(true);
        Status.gameObject.SetActive(false);
        MissileAnimator.SetTrigger("MissileFall");
    }

    /// <summary>
    /// The Explosion state stops the countdown as in ShowExplosion; only the animator trigger
    /// differs.
    /// </summary>
    public void ShowFallNoExplosion()
    {
        _state = MarkerState.Explosion;

        Root.SetActive(true);
        Status.gameObject.SetActive(false);
        MissileAnimator.SetTrigger("MissileFallNoExplosion");
    }

    public void SetMarkerPosition(Cell levelCell, CarLogic carScript)
    {
        // An aircraft follows the car's flying image; otherwise levelCell's position is used, so
        // it must not be null.
        if (carScript != null && carScript.IsAircraft)
        {
            gameObject.transform.position = carScript.FlyImage.transform.position;
        }
        else
        {
            gameObject.transform.position = levelCell.transform.position;
        }
    }

	void Update()
    {
        if (_state != MarkerState.Active) return;

	    int timeRemaining = -1;
        TimeSpan t = new TimeSpan();

	    // An own challenge counts down to _timerEnd by ParseUserData.Now() when the opponent's
	    // ObjectId is longer than three characters, else by the local clock (such opponents are
	    // handled as bots below). A passed deadline leaves timeRemaining at -1; 125 seconds left
	    // shows "02:05".
	    if (_isMyChallenge)
	    {
            if (_challenge.opponent.ObjectId.Length > 3)
            {
                if (_timerEnd > ParseUserData.Now())
                {
                    t = _timerEnd - ParseUserData.Now();
                    timeRemaining = (int)t.TotalSeconds;

                    if (timeRemaining < 0)
                    {
                        Status.text = "00:00";
                    }
                    else
                    {
                        Status.text = t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2");
                    }
                }
            }
            else
            {
                if (_timerEnd > DateTime.Now)
                {
                    t = _timerEnd - DateTime.Now;
                    timeRemaining = (int)t.TotalSeconds;

                    if (timeRemaining < 0)
                    {
                        Status.text = "00:00";
                    }
                    else
                    {
                        Status.text = t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2");
                    }
                }
            }
	    }
	    else if (Singleton<ChallengeController>.Instance.IsChallengeActive)
	    {
	        // Other players' challenges show ChallengeController's timer in whole seconds; with no
	        // active challenge timeRemaining stays -1.
	        timeRemaining= (int) Singleton<ChallengeController>.Instance.Manager.ChallengeTimer;
	        t= new TimeSpan(0, 0, timeRemaining);
	    }

        // Reached when the deadline has passed or no timer applies. For a bot opponent the stored
        // bot challenge is settled: a drawn ResultWin becomes OpponentFail and the bot's selected
        // vehicle is recorded as broken with the challenge's damage time and recovery price, the
        // returned object replacing the bot's list entry; otherwise it becomes Timeout and the
        // bot's gameplayLevel is set to the challenge's target level.
        if (timeRemaining < 0)
	    {
	        if (!_botChallengeEndedFlag && _challenge.opponent.ObjectId.Length<=3)
	        {
	            _botChallengeEndedFlag = true;
                Status.text = "00:00";
                int challengeIdx = Singleton<BotsManager>.Instance.ChallengesToBots.FindIndex(c => c.ObjectId == _challenge.ObjectId);
	            Singleton<BotsManager>.Instance.ChallengesToBots[challengeIdx].status = Singleton<BotsManager>.Instance.ChallengesToBots[challengeIdx].Result == BotsManager.ResultWin ? Challenge.ChallengeStatus.OpponentFail : Challenge.ChallengeStatus.Timeout;
	            int botIdx = Singleton<BotsManager>.Instance.Bots.FindIndex(b => b.ObjectId == _challenge.opponent.ObjectId);
	            if (Singleton<BotsManager>.Instance.ChallengesToBots[challengeIdx].status == Challenge.ChallengeStatus.OpponentFail)
	            {
	                _challenge.vehicleId = _challenge.opponent["selectedVehicle"].ToString();
	                Singleton<BotsManager>.Instance.Bots[botIdx] = ParseManager.user.AddBrokenVehicle(Singleton<BotsManager>.Instance.Bots[botIdx], new ParseUserData.BrokenVehicle(_challenge.vehicleId, _challenge.vehicleDamageSeconds, _challenge.recoveryDonutsPrice));
	            }
	            else
	            {
	                Debug.Log("CHALLENGE TARGET LEVEL: " + _challenge.targetLevel);
	                Singleton<BotsManager>.Instance.Bots[botIdx]["gameplayLevel"] = _challenge.targetLevel;
	            }
	        }
	        return;
	    }

        Status.text = t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2");

        // Ten seconds or less turns on the ending colours, e.g. 10 does and 11 does not; the else
        // branch puts back the normal ones.
        if (timeRemaining <= 10)
        {
            StatusBackground.color = StatusEndingBackgroundColor;
            StatusText.color = StatusEndingTextColor;
        }
        else
        {
            StatusText.color = StatusNormalTextColor;
            StatusBackground.color = StatusNormalBackgroundColor;
        }
	}

    public void OnExplosion()
    {
        if (DoOnExplosion != null)
        {
            DoOnExplosion();
        }
    }

    /// <summary>
    /// The whole GameObject is destroyed, so the marker cannot be shown again.
    /// </summary>
    public void OnExplosionEnd()
    {
        ShowHidden();
        Destroy(gameObject);
    }

    /// <summary>
    /// Own challenges go to the controller's cancel attempt; others open the new-challenge popup.
    /// </summary>
    public void OnPressed()
    {
        if (_isMyChallenge)
        {
            Singleton<ChallengeController>.Instance.ExistingChallengeCancelAttempt(_challenge);
        }
        else
        {
            Singleton<ChallengeController>.Instance.OnChallengeNewPopup();
        }
    }

    public void ExplosionSound()
    {
        SoundManager.PlaySound(SoundClip.Explosion, false, false, 1f);
    }
}
