/*
 * Runs the challenge (missile) flow on the map. Button handlers open the shop, detail, opponent
 * and confirm popups in turn, charge coins or donuts through StoreController, and pass the real
 * work to Master and Manager. It places challenge markers on map cells by level and records the
 * marker per level in a dictionary that GetMarkerForLevel reads. The three list-display methods
 * take and extend a shared list of occupied levels, so any later challenge at a taken level gets a
 * hidden marker. Explosion playback scrolls the map first, then runs a timed coroutine that locks
 * vertical scrolling and unlocks it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Localization;
using Parse;
using UnityEngine;


public class ChallengeController : Singleton<ChallengeController>
{
    /// <summary>
    /// Maps a map level to the last marker placed there. ShowActiveChallenge and the three list
    /// methods write it, overwriting an existing key instead of throwing on duplicates;
    /// GetMarkerForLevel reads it.
    /// </summary>
    private Dictionary<int, ChallengeMarker> _challengeMarkers = new Dictionary<int, ChallengeMarker>();
    public ChallengesList Challenges;
    public ChallengeMaster Master;
    public ChallengeManager Manager;
    public PopupManager Popups;
    public MapLogic Map;

    public bool IsChallengeStandBy
    {
        // Returns false rather than throwing when there is no active challenge; IsChallengeActive
        // below follows the same pattern.
        get { return Manager.ActiveChallenge != null && Manager.ActiveChallenge.status == Challenge.ChallengeStatus.StandBy; }
    }

    public bool IsChallengeActive
    {
        get { return Manager.ActiveChallenge != null && Manager.ActiveChallenge.status == Challenge.ChallengeStatus.Active; }
    }

    public void OnChallengeButton()
    {
        // Master prepares a new challenge before the shop popup opens. The "challengeWasStarted"
        // pref is then set to 1 and the map tutorial is hidden.
        Master.InitChallenge();
        Popups.PopupShow(PopupType.MissileShop);

        PlayerPrefs.SetInt("challengeWasStarted", 1);
        Map.HideChallengeTutorial();
    }

    public void OnchallengeItemSelected(ChallengePreset challenge)
    {
        // The preset reaches the detail popup through a static setter, which is called before the
        // popup is shown.
        MissileDetailPopup.SetChallenge(challenge);
        Popups.PopupShow(PopupType.MissileDetailPopup);
    }

    /// <summary>
    /// User pressed Select button on the selected missile popup
    /// </summary>
    public void OnChallengeSelectionConfirm(ChallengePreset challenge)
    {
        // Master stores the chosen preset's parameters. HideAllPopups closes the shop and detail
        // popups before the opponent picker opens.
        Master.SetChallengeParams(challenge);

        MissileOpponent.SetChallenge(challenge);
        Popups.HideAllPopups();
        Popups.PopupShow(PopupType.MissileOpponent);
    }

    /// <summary>
    /// Player presses attack button, on the selected opponent(s)
    /// </summary>
    public void OnChallengeTargetConfirm(List<string> targets, List<string> botTargets)
    {
        // The affordability check prices every selected target, friends and bots alike. For
        // example, a price of 50 with 2 targets and 1 bot checks 150 coins.
        int cost = Master.NewChallenge.coinsPrice * (targets.Count + botTargets.Count);
        if (StoreController.CanPurchaseWithCoins(cost))
        {
            Master.CreateChallenges(targets, botTargets,
                (usersReady, usersInRecovery) =>
                {
                    // The actual charge counts only users reported ready, so opponents in recovery
                    // are not billed. For example, if 1 of 3 targets is in recovery, 50 × 2 = 100
                    // coins are deducted.
                    int totalCost = Master.NewChallenge.coinsPrice * usersReady.Count;
                    // The negative amount deducts coins from the player.
                    StoreController.GiveCoinsPending(-totalCost, false);
                    OnOpponentsInRecovery(usersInRecovery);
                    // Friend locations are refreshed only when Manager is not loading;
                    // FindObjectOfType can return null, hence the check.
                    if (!Manager.IsLoading)
                    {
                        MapLocationManager mlm = FindObjectOfType<MapLocationManager>();
                        if (mlm != null)
                            mlm.UpdateFriendsLocations();
                    }
                    Popups.HideAllPopups();
                });
        }
        else
        {
            // Not enough coins: the opponent popup, if spawned, gets its controls re-enabled, then
            // the Oops popup is shown with the NoCoins type. confirmType is static and must be set
            // before PopupShow.
            Popup missilePopup = Popups.TryGetSpawnedPopup(PopupType.MissileOpponent);
            if (missilePopup != null)
            {
                missilePopup.GetComponent<MissileOpponent>().EnableControls();
            }
            ConfirmPopup.confirmType = ConfirmPopup.Type.NoCoins;
            Popups.PopupShow(PopupType.Oops);
        }
    }

    public void OnOpponentsInRecovery(List<ParseObject> opponents)
    {
        // An empty list does nothing. Otherwise it builds a name list, picks a localized template
        // and queues the popup.
        if (opponents.Count > 0)
        {
            List<string> opponentNames = new List<string>();
            string[] friendsIds = FacebookController.GetFriendsIds();
            foreach (ParseObject opponent in opponents)
            {
                string facebookId = ParseManager.user.GetData<string>(opponent, "playerFacebookId");
                // Passes true as the second argument when the opponent has no Facebook id or that
                // id is not among the player's friend ids.
                string name = Singleton<VehicleDatabase>.Instance.GetNameForUser(opponent,
                    string.IsNullOrEmpty(facebookId) || !friendsIds.Contains(facebookId));
                opponentNames.Add(name);
            }
            StringBuilder sb = new StringBuilder();
            // At most five names are listed. With A, B, C the loop gives "A, B and C". With seven
            // names it gives "A, B, C, D, E…", because the separator before the last shown name
            // becomes ", " and the ellipsis is appended. With one name it gives just "A".
            int max = opponentNames.Count > 5 ? 5 : opponentNames.Count;
            for (int i = 0; i < max; ++i)
            {
                sb.Append(opponentNames[i]);
                if (i < max - 2)
                {
                    sb.Append(", ");
                }
                else if (i == max - 2)
                {
                    sb.Append(opponentNames.Count == max ? " and " : ", ");
                }
            }

            if (opponentNames.Count > max)
            {
                sb.Append("…");
            }

            string messageText = sb.ToString();
            // The singular or plural template is chosen by opponent count, and {x} is replaced
            // with the joined names.
            if (opponents.Count == 1)
            {
                messageText = Singleton<LocalizationManager>.Instance.GetLocalizedString("opponent_in_recovery").Replace("{x}", messageText);
            }
            else
            {
                messageText =
                    Singleton<LocalizationManager>.Instance.GetLocalizedString("opponents_in_recovery").Replace("{x}", messageText);
            }

            StartCoroutine(OpponentsInRecoveryCoroutine(messageText));
        }
    }

    IEnumerator OpponentsInRecoveryCoroutine(string messageText)
    {
        // Polls once per frame until the popup manager allows a popup, then shows the recovery
        // message.
        while (!Popups.CanDisplayPopup())
        {
            yield return null;
        }

        ConfirmPopup.confirmType = ConfirmPopup.Type.UsersInRecovery;
        ConfirmPopup.confirmText = messageText;
        Popups.PopupShow(PopupType.Oops);
    }

    /// <summary>
    /// Attempt to cancel the active challenge
    /// </summary>
    public void OnChallengeCancelAttempt()
    {
        ConfirmPopup.confirmType = ConfirmPopup.Type.OnChallengeCancel;
        Popups.PopupShow(PopupType.Oops);
    }

    public void OnChallengeCancel()
    {
        Master.CancelChallenge();
        Popups.HideAllPopups();
    }

    /// <summary>
    /// Called when attacked/target has a new rival
    /// </summary>
    public void OnChallengeNewPopup()
    {
        // startLevel is set from the current map level before the challenge is passed to the time
        // and level calculators and the popup.
        Manager.ActiveChallenge.startLevel = Map.currentLevel;
        ChallengeNewPopup.SetChallengeTime(ChallengeManager.CalcChallengeTime(Manager.ActiveChallenge));
        ChallengeNewPopup.SetChallengeLevel(ChallengeManager.CalcChallengeLevel(Manager.ActiveChallenge));
        ChallengeNewPopup.SetChallenge(Manager.ActiveChallenge);
        ChallengeNewPopup.SetChallenger(Singleton<VehicleDatabase>.Instance.GetDataForUser(Manager.ActiveChallenge.challenger.ObjectId));
        Popups.PopupShow(PopupType.ChallengeNew);

        // The popup is always shown, but the challenge is started and its marker shown active only
        // while the player's vehicle is not broken.
        if (!ParseManager.user.IsBrokenVehicle(ParseManager.user.userData))
        {
            Manager.StartActiveChallenge();
            Manager.ActiveChallenge.AssociatedChallengeMarker.ShowActive(Map.GetCellForLevel(Map.currentLevel), Map.mapLocations.playerCar);
        }
    }

    public void OnChallengeStart()
    {
        Debug.Log("START NEW CHALLENGE");
        // Same start path as OnChallengeNewPopup, but it also launches gameplay at the current
        // level; with a broken vehicle nothing happens beyond the log.
        if (!ParseManager.user.IsBrokenVehicle(ParseManager.user.userData))
        {
            Manager.StartActiveChallenge();
            Manager.ActiveChallenge.AssociatedChallengeMarker.ShowActive(Map.GetCellForLevel(Map.currentLevel),
                Map.mapLocations.playerCar);
            GameplayManager.instance.map.StartGameWithLevel();
        }
    }

    public void ShowActiveChallenge(bool notify = false)
    {
        // Requires Manager.ActiveChallenge to be non-null. An Active challenge is marked at its
        // recorded startLevel; any other status is shown standby at the current map level. The
        // marker is then registered under that level.
        int challengeLevel = -1;
        if (Manager.ActiveChallenge.status == Challenge.ChallengeStatus.Active)
        {
            Manager.ActiveChallenge.AssociatedChallengeMarker.ShowActive(Map.GetCellForLevel(Manager.ActiveChallenge.startLevel), Map.mapLocations.playerCar);
            challengeLevel = Manager.ActiveChallenge.startLevel;
        }
        else
        {
            Manager.ActiveChallenge.AssociatedChallengeMarker.ShowStandBy(Map.GetCellForLevel(Map.currentLevel), Map.mapLocations.playerCar);
            challengeLevel = Map.currentLevel;
        }

        if (_challengeMarkers.ContainsKey(challengeLevel))
            _challengeMarkers[challengeLevel] = Manager.ActiveChallenge.AssociatedChallengeMarker;
        else
            _challengeMarkers.Add(challengeLevel, Manager.ActiveChallenge.AssociatedChallengeMarker);

        if (notify)
        {
            NotifyAboutChallenge();
        }
    }

    private void NotifyAboutChallenge()
    {
        // Returns without effect if there is no challenge or it was already shown.
        if (Manager.ActiveChallenge == null)
        {
            return;
        }

        if (Manager.ActiveChallenge.WasShown)
        {
            return;
        }

        // While popups are blocked, achievements are pending or a challenge is being released, it
        // retries itself one second later via Invoke.
        if (!Popups.CanDisplayPopup() || Singleton<AchievementManager>.Instance.PendingAchievements.Count > 0 || Manager.ReleasingChallenge)
        {
            Invoke("NotifyAboutChallenge", 1f);
            return;
        }

        // WasShown is set first so later calls return early. CancelInvoke drops any retries still
        // queued, so the popup appears only once.
        Manager.ActiveChallenge.WasShown = true;
        CancelInvoke("NotifyAboutChallenge");

        OnChallengeNewPopup();
    }

    public List<int> ShowMyPendingChallenges(List<Challenge> challenges, List<int> exceptLevels)
    {
        // Each challenge's opponent must be non-null on entry. Missing data is reloaded from
        // VehicleDatabase, and a failed lookup (null) skips the challenge.
        foreach (Challenge challenge in challenges)
        {
            if (!challenge.opponent.IsDataAvailable)
            {
                challenge.opponent = Singleton<VehicleDatabase>.Instance.GetDataForUser(challenge.opponent.ObjectId);
            }
            if (challenge.opponent == null)
            {
                continue;
            }

            // A pending marker sits at the challenge's startLevel. An OpponentFail challenge
            // instead uses the opponent's current gameplayLevel.
            int opponentLevel = challenge.startLevel;
            if (challenge.status == Challenge.ChallengeStatus.OpponentFail)
            {
                opponentLevel = ParseManager.user.GetData<int>(challenge.opponent, "gameplayLevel");
            }

            // The first challenge to claim a level is displayed; later ones at the same level are
            // hidden.
            if (exceptLevels.Contains(opponentLevel))
            {
                challenge.AssociatedChallengeMarker.ShowHidden();
            }
            else
            {
                exceptLevels.Add(opponentLevel);
                challenge.AssociatedChallengeMarker.ShowPending(Map.GetCellForLevel(opponentLevel), Map.mapLocations.GetCarLogicForLevel(opponentLevel));

                if (_challengeMarkers.ContainsKey(opponentLevel))
                    _challengeMarkers[opponentLevel] = challenge.AssociatedChallengeMarker;
                else
                    _challengeMarkers.Add(opponentLevel, challenge.AssociatedChallengeMarker);
            }
        }
        // Returns the same list instance, now extended, so the caller can pass it on to the next
        // display method.
        return exceptLevels;
    }

    public List<int> ShowMyChallenges(List<Challenge> challenges, List<int> exceptLevels)
    {
        foreach (Challenge challenge in challenges)
        {
            if (!challenge.opponent.IsDataAvailable)
            {
                challenge.opponent = Singleton<VehicleDatabase>.Instance.GetDataForUser(challenge.opponent.ObjectId);
            }
            if (challenge.opponent == null)
            {
                continue;
            }
            // Standby markers are placed at the opponent's current gameplayLevel, with the same
            // first-come-per-level rule as the pending list.
            int opponentLevel = ParseManager.user.GetData<int>(challenge.opponent, "gameplayLevel");
            if (exceptLevels.Contains(opponentLevel))
            {
                challenge.AssociatedChallengeMarker.ShowHidden();
            }
            else
            {
                exceptLevels.Add(opponentLevel);
                challenge.AssociatedChallengeMarker.ShowStandBy(Map.GetCellForLevel(opponentLevel), Map.mapLocations.GetCarLogicForLevel(opponentLevel));

                if (_challengeMarkers.ContainsKey(opponentLevel))
                    _challengeMarkers[opponentLevel] = challenge.AssociatedChallengeMarker;
                else
                    _challengeMarkers.Add(opponentLevel, challenge.AssociatedChallengeMarker);
            }
        }
        return exceptLevels;
    }

    public List<int> ShowMyActiveChallenges(List<Challenge> challenges, List<int> exceptLevels)
    {
        foreach (Challenge challenge in challenges)
        {
            if (!challenge.opponent.IsDataAvailable)
            {
                challenge.opponent = Singleton<VehicleDatabase>.Instance.GetDataForUser(challenge.opponent.ObjectId);
            }
            if (challenge.opponent == null)
            {
                continue;
            }

            // Active markers also use the opponent's current gameplayLevel.
            int opponentLevel = ParseManager.user.GetData<int>(challenge.opponent, "gameplayLevel");

            if (exceptLevels.Contains(opponentLevel))
            {
                challenge.AssociatedChallengeMarker.ShowHidden();
            }
            else
            {
                exceptLevels.Add(opponentLevel);
                DateTime end;
                // The end time is statusUpdateDateTime plus challengeTime seconds. Opponents whose
                // ObjectId is longer than three characters also get ServerLocalTimeDifference
                // added. For example, T + 600 s with a difference of −5 s gives T + 595 s, while a
                // shorter id gives T + 600 s.
                if (challenge.opponent.ObjectId.Length > 3)
                {
                    end = challenge.statusUpdateDateTime.AddSeconds(challenge.challengeTime).AddSeconds(challenge.ServerLocalTimeDifference.TotalSeconds);
                }
                else
                {
                    end = challenge.statusUpdateDateTime.AddSeconds(challenge.challengeTime);
                }
                Debug.Log("STATUS UPDATE TIME: " + challenge.statusUpdateDateTime + " CHALLENGE TIME: " + challenge.challengeTime + " CHALLENGE END TIME: " + end + " CURRENT TIME: " + DateTime.Now);
                challenge.AssociatedChallengeMarker.ShowActive(Map.GetCellForLevel(opponentLevel), Map.mapLocations.GetCarLogicForLevel(opponentLevel), end);

                if (_challengeMarkers.ContainsKey(opponentLevel))
                    _challengeMarkers[opponentLevel] = challenge.AssociatedChallengeMarker;
                else
                    _challengeMarkers.Add(opponentLevel, challenge.AssociatedChallengeMarker);
            }
        }
        return exceptLevels;
    }

    public void OnChallengeAvoidForDonuts()
    {
        // Donuts are checked first. A challenge that is neither StandBy nor Active then returns
        // silently without charging. Otherwise it deducts the avoid price, closes the ChallengeNew
        // popup and lets Manager process the avoid.
        if (StoreController.CanPurchaseWithDonuts(Manager.ActiveChallenge.avoidDonutsPrice))
        {
            if (Manager.ActiveChallenge.status != Challenge.ChallengeStatus.StandBy
                && Manager.ActiveChallenge.status != Challenge.ChallengeStatus.Active)
                return;

            StoreController.GiveDonutsPending(-Manager.ActiveChallenge.avoidDonutsPrice, false);
            Popups.HidePopupByType(PopupType.ChallengeNew);
            Manager.OnAvoidPurchase();
        }
        else
        {
            ConfirmPopup.confirmType = ConfirmPopup.Type.NoDonuts;
            Popups.PopupShow(PopupType.Oops);
        }
    }

    public void RestoreVehicle()
    {
        // Looks up the broken-vehicle record for the currently selected vehicle, and its recovery
        // price decides affordability.
        ParseUserData.BrokenVehicle brokenVehicle = ParseManager.user.GetBrokenVehicle(ParseManager.user.userData, ParseManager.user.GetData<string>("selectedVehicle"));
        if (StoreController.CanPurchaseWithDonuts(brokenVehicle.RecoveryDonutsPrice))
        {
            StoreController.GiveDonutsPending(-brokenVehicle.RecoveryDonutsPrice, false);
            // The record is removed before SaveUserData so the save includes the removal. The car
            // is then reselected and locations refreshed, and the scheduled recovery push for that
            // vehicle is cancelled.
            ParseManager.user.RemoveBrokenVehicle(brokenVehicle.VehicleId);
            ParseManager.user.SaveUserData(true, null);
            Map.carLogic.SelectCar(brokenVehicle.VehicleId, Map.useSnow, true, false, true, true);
            Map.mapLocations.UpdateLocations();
            SendPushRequest.CancelPushBrokenRecovery(brokenVehicle.VehicleId);
        }
        else
        {
            ConfirmPopup.confirmType = ConfirmPopup.Type.NoDonuts;
            Popups.PopupShow(PopupType.Oops);
        }
    }

    public ChallengeMarker GetMarkerForLevel(int level)
    {
        ChallengeMarker marker = null;
        // TryGetValue leaves marker null when the level has no entry, so callers get null for
        // empty levels.
        _challengeMarkers.TryGetValue(level, out marker);
        return marker;
    }

    public void SendPushToChallengeOpponent(Challenge challenge, string title, string message, int seconds, string prefsKey = "")
    {
        ParseObject challengerData = null;
        ParseObject opponentData = null;
        // Each side's data comes from the challenge object when available, else from
        // VehicleDatabase. If either lookup fails, no push is sent.
        if (challenge.challenger.IsDataAvailable)
        {
            challengerData = challenge.challenger;
        }
        else
        {
            challengerData = Singleton<VehicleDatabase>.Instance.GetDataForUser(challenge.challenger.ObjectId);
        }
        if (challenge.opponent.IsDataAvailable)
        {
            opponentData = challenge.opponent;
        }
        else
        {
            opponentData = Singleton<VehicleDatabase>.Instance.GetDataForUser(challenge.opponent.ObjectId);
        }
        if (opponentData == null || challengerData == null)
            return;

        bool isFriend = false;
        // Friendship is tested on the opponent (the recipient), and that single flag picks the
        // second argument for both names.
        if (Singleton<VehicleDatabase>.Instance.IsFriend(opponentData))
        {
            isFriend = true;
        }
        string opponentName = Singleton<VehicleDatabase>.Instance.GetNameForUser(opponentData, !isFriend);
        string challengerName = Singleton<VehicleDatabase>.Instance.GetNameForUser(challengerData, !isFriend);

        SendPushRequest.SendPushToUserBackend(opponentData, title, message, opponentName, challengerName, seconds, prefsKey);
    }

    public void SendPushToChallengeChallenger(Challenge challenge, string title, string message, int seconds, string prefsKey = "")
    {
        ParseObject challengerData = null;
        ParseObject opponentData = null;
        if (challenge.challenger.IsDataAvailable)
        {
            challengerData = challenge.challenger;
        }
        else
        {
            challengerData = Singleton<VehicleDatabase>.Instance.GetDataForUser(challenge.challenger.ObjectId);
        }
        if (challenge.opponent.IsDataAvailable)
        {
            opponentData = challenge.opponent;
        }
        else
        {
            opponentData = Singleton<VehicleDatabase>.Instance.GetDataForUser(challenge.opponent.ObjectId);
        }
        if (opponentData == null || challengerData == null)
            return;

        bool isFriend = false;
        // Mirror of the opponent version, except friendship is tested on the challenger, who is
        // also the push recipient.
        if (Singleton<VehicleDatabase>.Instance.IsFriend(challengerData))
        {
            isFriend = true;
        }
        string opponentName = Singleton<VehicleDatabase>.Instance.GetNameForUser(opponentData, !isFriend);
        string challengerName = Singleton<VehicleDatabase>.Instance.GetNameForUser(challengerData, !isFriend);

        SendPushRequest.SendPushToUserBackend(challengerData, title, message, opponentName, challengerName, seconds, prefsKey);
    }

    public string BuildMessage(ParseObject challengerData, ParseObject opponentData, string message, bool friends)
    {
        // The inverted friends flag is passed as the second argument for both names. {c} is
        // replaced with the challenger's name and {o} with the opponent's.
        string op = Singleton<VehicleDatabase>.Instance.GetNameForUser(opponentData, !friends);
        string ch = Singleton<VehicleDatabase>.Instance.GetNameForUser(challengerData, !friends);
        message = message.Replace("{c}", ch);
        message = message.Replace("{o}", op);
        return message;
    }

    public void ExistingChallengeCancelAttempt(Challenge challenge)
    {
        ConfirmPopup.confirmType = ConfirmPopup.Type.OnExistingChallengeCancel;
        // The lambda captures the challenge, so confirming the Oops popup cancels exactly that
        // challenge through Manager.
        ConfirmPopup.OnConfirm = () => Manager.CancelExistingChallenge(challenge);
        Popups.PopupShow(PopupType.Oops);
    }

    public void ExistingChallengeCancelError()
    {
        // Retries itself every second via Invoke until a popup can be displayed, then shows the
        // cancel-error message.
        if (!Popups.CanDisplayPopup())
        {
            Invoke("ExistingChallengeCancelError", 1.0f);
        }
        else
        {
            ConfirmPopup.confirmType = ConfirmPopup.Type.OnExistingChallengeCancelError;
            Popups.PopupShow(PopupType.Oops);
        }
    }

    public void OnNoOpponentsLaunch()
    {
        ConfirmPopup.confirmType = ConfirmPopup.Type.NoOpponentsSelected;
        Popups.PopupShow(PopupType.Oops);
    }

    #region Missiles

    /// <summary>
    /// Builds a throwaway Active challenge in which the player is both challenger and opponent, at
    /// the player's current level. It then plays a full blast, debris and break on the player's car
    /// as the receiving side, with recovery one minute from now.
    /// </summary>
    public void TestExplosion()
    {
        Challenge c = new Challenge();
        c.secondsPerLevel = 10;
        c.secondsPerQuestion = 5;
        c.startLevel = ParseManager.user.GetData<int>("gameplayLevel");
        c.status = Challenge.ChallengeStatus.Active;
        c.targetLevel = c.startLevel + 1;
        c.vehicleDamageSeconds = 30;
        c.vehicleId = ParseManager.user.GetData<string>("selectedVehicle");
        c.WasShown = false;
        c.recoveryDonutsPrice = 1;
        c.RecentlyReleased = false;
        c.opponentNotified = false;
        c.opponent = ParseManager.user.userData;
        c.livesDamage = 1;
        c.levelsToBeat = 1;
        c.hintsReward = 1;
        c.friends = true;
        c.donutsReward = 1;
        c.coinsReward = 1;
        c.coinsPrice = 1;
        c.challengerNotified = false;
        c.challenger = ParseManager.user.userData;
        c.avoidDonutsPrice = 1;

        PlayMissileExplosion(c, c.startLevel, Map.mapLocations.playerCar, true, DateTime.Now.AddMinutes(1),
            c.vehicleId, true, true, true, false);
    }

    public void PlayMissileExplosion(Challenge challengeToRelease, int missileLevel, CarLogic carLogicUnderMissile, bool missileBlast, DateTime vehicleRecovery, string vehicleId, bool vehicleDebris, bool explosion, bool breakVehicle, bool isChallengerSide, Action onComplete = null, float delay = 0)
    {
        Debug.Log("IS CHALLENGER SIDE " + isChallengerSide);
        // The challenger side scrolls to the opponent's friend location, and the receiving side
        // scrolls to the player. Only after scrolling finishes is vertical scrolling locked and
        // the coroutine started; the coroutine unlocks it.
        if (isChallengerSide)
        {
            Singleton<MapScroller>.Instance.ScrollToFriend(challengeToRelease.opponent.ObjectId, () =>
            {
                Singleton<MapScroller>.Instance.Scroller.vertical = false;
                StartCoroutine(PlayMissileExplosionCoroutine(challengeToRelease, missileLevel, carLogicUnderMissile, missileBlast, vehicleRecovery, vehicleId, vehicleDebris, explosion, breakVehicle, isChallengerSide, onComplete, delay));
            });
        }
        else
        {
            Singleton<MapScroller>.Instance.ScrollToPlayer(() =>
            {
                Singleton<MapScroller>.Instance.Scroller.vertical = false;
                StartCoroutine(PlayMissileExplosionCoroutine(challengeToRelease, missileLevel, carLogicUnderMissile, missileBlast, vehicleRecovery, vehicleId, vehicleDebris, explosion, breakVehicle, isChallengerSide, onComplete, delay));
            });
        }
    }

    public IEnumerator PlayMissileExplosionCoroutine(Challenge challengeToRelease, int missileLevel, CarLogic carLogicUnderMissile, bool missileBlast, DateTime vehicleRecovery, string vehicleId, bool vehicleDebris, bool explosion, bool breakVehicle, bool isChallengerSide, Action onComplete = null, float delay = 0)
    {
        // An optional start delay comes first. Recording starts only if it is supported and not
        // already running.
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        if (Everyplay.IsRecordingSupported() && !Everyplay.IsRecording())
        {
            Everyplay.StartRecording();
        }
        // The missile's marker is first placed pending on the cell of the missile level, over the
        // given car.
        challengeToRelease.AssociatedChallengeMarker.ShowPending(Map.GetCellForLevel(missileLevel), carLogicUnderMissile);

        Action onMissileFall = null;
        if (carLogicUnderMissile != null)
        {
            // With no car under the missile, the marker gets a null explosion callback, so only
            // the missile animation plays.
            onMissileFall = () => carLogicUnderMissile.ShowExplosion(vehicleRecovery, vehicleId, vehicleDebris, breakVehicle, explosion);
        }

        if (challengeToRelease.AssociatedChallengeMarker != null)
        {
            // DoOnExplosion is assigned before the blast or fall animation starts, so the marker
            // has the car's explosion callback ready when the missile lands.
            challengeToRelease.AssociatedChallengeMarker.DoOnExplosion = onMissileFall;
            if (missileBlast)
                challengeToRelease.AssociatedChallengeMarker.ShowExplosion();
            else
                challengeToRelease.AssociatedChallengeMarker.ShowFallNoExplosion();
        }

        // Aircraft get one extra second. Total time before onComplete is delay + (1 if aircraft) +
        // 2 + 3 seconds, for example 0.5 + 1 + 2 + 3 = 6.5 s.
        if (carLogicUnderMissile != null && carLogicUnderMissile.IsAircraft)
        {
            yield return new WaitForSeconds(1f);
        }

        yield return new WaitForSeconds(2);

        // Locations are refreshed only on the receiving side when the vehicle was broken, so the
        // map shows its new state.
        if (!isChallengerSide && breakVehicle)
        {
            Map.mapLocations.UpdateLocations();
        }

        // Unlocks the vertical scrolling that PlayMissileExplosion locked before starting this
        // coroutine.
        Singleton<MapScroller>.Instance.Scroller.vertical = true;
        yield return new WaitForSeconds(3f);
        // If recording is running, it is stopped and the Everyplay popup shown before onComplete
        // is invoked.
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
            var popupManager = FindObjectOfType<PopupManager>();
            popupManager.PopupShow(PopupType.EveryplayPopup);
        }

        if (onComplete != null)
        {
            onComplete();
        }
    }

    public void TimeExpireSoon()
    {
        // Scrolls to the player and locks vertical scrolling without unlocking it. Recording
        // starts only when supported, idle and no gameplay layout is open.
        Singleton<MapScroller>.Instance.ScrollToPlayer(() =>
        {
            Singleton<MapScroller>.Instance.Scroller.vertical = false;
            if (Everyplay.IsRecordingSupported() && !Everyplay.IsRecording() && GameplayManager.instance.gameplayLayout == null)
            {
                Everyplay.StartRecording();
            }
        });
    }

    #endregion
}
