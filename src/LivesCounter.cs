using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using Parse;
using Localization;

public class LivesCounter : MonoBehaviour
{
    protected static string ppkey_livesAmount = "currentLives";
    protected static string ppkey_lifeRecoveryTime = "lifeRestoreTime";
    protected static string ppkey_livesUpdateTime = "lifeUpdateTime";
    protected static string ppkey_unlimitedTime = "unlimitedTimerStart";
    protected static string ppkey_maxLives = "maxLives";
    protected static string ppkey_pendingLives = "pendingLives";
    // flags
    public bool IsLoaded { get; protected set; }
    [HideInInspector]
    public GameObject UITimerPanel;
    [HideInInspector]
    public Text UITimerValue;
    [HideInInspector]
    public GameObject UIUnlimitedTimerPanel;
    [HideInInspector]
    public Text UIUnlimitedTimerValue;
    [HideInInspector]
    public LivesBarController UILives;
    public MapScaler CMapScaler;
    protected bool _isTimerInProgress = false;
    protected bool _isUnlimitedTimerInProgress = false;
    protected DateTime _lifeRestoreStartTime;
    protected DateTime _unlimitedStartTime;
    private int _maxLives = 3;
    private int _currentLife = 3;
    private int _lifeRecoveryTime = 1800;
    private int _unlimitedTime = 3600;
    private int _timeEndCounter;
    protected float _showTime = 0.5f;
    private string _pledgeRecoveryTimeBackup;
    private int _pledgePendingLivesBackup;
    protected int _pendingLives = 0;
    
    protected static LivesCounter _instance;
    public static LivesCounter Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LivesCounter>();
            }
            return _instance;
        }
    }

    #region Public

    #region Static

    public static void AddLives(int amount, bool shouldSendPush = true, bool animated = false)
    {
        if (IsUnlimited)
        {
#if UNITY_EDITOR
            Debug.LogWarning("Trying to add lives when Unlimited!");
#endif
            return;
        }

        if (animated == true)
        {
            Instance.SetLivesAmountAnimated(Mathf.Clamp(Instance._currentLife + amount, 0, Instance._maxLives));
        }
        else
        {
            Instance.SetLivesAmount(Mathf.Clamp(Instance._currentLife + amount, 0, Instance._maxLives));
        }

        if (shouldSendPush == true && SendPushRequest.SendingLivesPush == false)
        {
            string pushId = PlayerPrefs.GetString("PushID", string.Empty);

            if (!string.IsNullOrEmpty(pushId))
            {
                SendPushRequest.CancelPush(pushId);
                PlayerPrefs.SetString("PushID", string.Empty);
            }
        }

        
        if (CurrentLife < Instance._maxLives)
        {
            
            if (shouldSendPush == true && PlayerPrefs.GetInt("pushSettings") == 1 && (SendPushRequest.SendingLivesPush == false))
            {
                int timeAdd = 0;
                string texts = string.Empty;
                if (MaxLives == 5)
                {
                    if (CurrentLife == 4)
                    {
                        timeAdd += Instance._lifeRecoveryTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_1");
                    }
                    else if (CurrentLife == 3)
                    {
                        timeAdd += Instance._lifeRecoveryTime + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "2");
                    }
                    else if (CurrentLife == 2)
                    {
                        timeAdd += Instance._lifeRecoveryTime * 2 + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "3");
                    }
                    else if (CurrentLife == 1)
                    {
                        timeAdd += Instance._lifeRecoveryTime * 3 + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "4");
                    }
                    else if (CurrentLife == 0)
                    {
                        timeAdd += Instance._lifeRecoveryTime * 4 + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "5");
                    }
                }
                else
                {
                    if (CurrentLife == 2)
                    {
                        timeAdd += Instance._lifeRecoveryTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_1");
                    }
                    else if (CurrentLife == 1)
                    {
                        timeAdd += Instance._lifeRecoveryTime + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "2");
                    }
                    else if (CurrentLife == 0)
                    {
                        timeAdd += Instance._lifeRecoveryTime * 2 + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "3");
                    }
                }

                string title = LocalizationManager.Instance.GetLocalizedString("life_recovered");
                SendPushRequest.SendPush(title, texts, timeAdd);
            }

            Instance.StartTimer(Instance._lifeRecoveryTime);
        }
        else
        {
            Instance.CancelTimer();
            Instance.SetTimerVisible(false);
        }
    }

    public static int CurrentLife { get { return Instance._currentLife; } }
    public static int CurrentAndPendingLife { get { return Mathf.Max(Instance._currentLife + Instance._pendingLives, 0); } }
    public static int MaxLives { get { return Instance._maxLives; } }
    public static int CurrentTime { get { return Instance._timeEndCounter; } }
    public static bool IsUnlimited { get { return Instance._isUnlimitedTimerInProgress; } }

    public static string SecToMinutes(int time)
    {
        TimeSpan t = TimeSpan.FromSeconds(time);

        return string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
    }

    public static string SecToHours(int time)
    {
        TimeSpan t = TimeSpan.FromSeconds(time);

        return string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
    }

    #endregion

    #region Instance

    void Start()
    {
        UITimerPanel = CMapScaler.currentTopBar.transform.FindChild("TimerAnchor").FindChild("TimerPanel").gameObject;
        UIUnlimitedTimerPanel = CMapScaler.currentTopBar.transform.FindChild("TimerAnchor").FindChild("UnlimitedTimerPanel").gameObject;

        UITimerValue = UITimerPanel.transform.FindChild("TimerValue").GetComponent<Text>();
        UIUnlimitedTimerValue = UIUnlimitedTimerPanel.transform.FindChild("TimerValue").GetComponent<Text>();

        UILives = CMapScaler.currentTopBar.transform.GetComponentInChildren<LivesBarController>();

        IsLoaded = false;
        StartCoroutine(WaitAndLoadData());
    }

    IEnumerator WaitAndLoadData()
    {
        while (ParseManager.user.isDataLoaded == false)
        {
#if DEVELOPMENT
            Debug.LogWarning("waiting for data to load");
#endif
            yield return null;
        }

        float timer = 0;
        while (ParseUserData.IsServerTimeRecieved == false && timer < 5f)
        {
            timer += 0.2f;
            yield return new WaitForSeconds(0.2f);
        }

        LoadData();
    }


    protected void LoadData()
    {
        _unlimitedStartTime = ParseManager.user.GetDateTimeData("lastUnlimitedLivesPurchase", false);
        DateTime livesUpdateTime = ParseManager.user.GetDateTimeData("lastLivesUpdated", false);
        _lifeRestoreStartTime = ParseManager.user.GetDateTimeData("livesRestoreStart", false);
        int maxLives = ParseManager.user.UserMaxLives;
        int lives = ParseManager.user.UserLives;

        if (PlayerPrefs.HasKey(ppkey_unlimitedTime))
        {
            DateTime tempUnlimitedDT = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString(ppkey_unlimitedTime)));
            if (_unlimitedStartTime < tempUnlimitedDT)
            {
                _unlimitedStartTime = tempUnlimitedDT;
            }
        }

		int timeDifference = ParseUserData.DoubleToInt(ParseUserData.Now().Subtract(_unlimitedStartTime).TotalSeconds);
		// in case of dates issues lead to invalid negative duration between dates
		if (timeDifference < 0) {
			timeDifference = int.MaxValue; // let's assume the timer finished
		}

        if (timeDifference < _unlimitedTime)
        {
            StartUnlimitedTimer(_unlimitedTime - timeDifference);
        }
        else
        {
            SetUnlimitedTimerVisible(false);
        }

        //maximum lives check
        if (PlayerPrefs.HasKey(ppkey_maxLives))
        {
            int saveMaxLives = PlayerPrefs.GetInt(ppkey_maxLives);
            if (saveMaxLives > maxLives)
            {
                maxLives = saveMaxLives;
            }
        }
        _maxLives = maxLives;

        //lives amount check
        if (PlayerPrefs.HasKey(ppkey_livesUpdateTime) && PlayerPrefs.HasKey(ppkey_livesAmount))
        {
            DateTime saveUpdateTime = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString(ppkey_livesUpdateTime)));
            if (livesUpdateTime < saveUpdateTime)
            {
                livesUpdateTime = saveUpdateTime;
                lives = PlayerPrefs.GetInt(ppkey_livesAmount);
            }

            if (IsUnlimited)
            {
                lives = MaxLives;

                _currentLife = lives;
            }
        }

        //life restore time check
        if (PlayerPrefs.HasKey(ppkey_lifeRecoveryTime) && !string.IsNullOrEmpty(PlayerPrefs.GetString(ppkey_lifeRecoveryTime)))
        {
            DateTime saveRecoveryTime = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString(ppkey_lifeRecoveryTime)));
            if (_lifeRestoreStartTime < saveRecoveryTime)
            {
                _lifeRestoreStartTime = saveRecoveryTime;
            }
        }

        if (_pendingLives == 0 && PlayerPrefs.HasKey(ppkey_pendingLives))
        {
            int pendingLives = PlayerPrefs.GetInt(ppkey_pendingLives);
            if (pendingLives < 0)
            {
                lives += pendingLives;
                PlayerPrefs.SetInt(ppkey_pendingLives, 0);
            }
        }

        if (!IsUnlimited)
        {
            SetRegularIcon();

            if (lives < MaxLives)
            {
                float counterInSeconds = ParseUserData.DoubleToInt(ParseUserData.Now().Subtract(_lifeRestoreStartTime).TotalSeconds);
                int livesAdd = 0;
                float timePassed = 0;
                if (counterInSeconds > 0)
                {
                    livesAdd = (int)(counterInSeconds / _lifeRecoveryTime);
                    timePassed = _lifeRecoveryTime - ((int)counterInSeconds - (livesAdd * _lifeRecoveryTime));
                    _lifeRestoreStartTime = _lifeRestoreStartTime.AddSeconds(livesAdd * _lifeRecoveryTime);
                }

                SetLivesAmount(Mathf.Clamp(lives + livesAdd, 0, MaxLives));
                if (CurrentLife < MaxLives)
                {
                    StartTimer((int)timePassed, true);
                }
                else
                {
                    SetTimerVisible(false);
                }

            }
            else
            {
                SetTimerVisible(false);
                SetLivesAmount(Mathf.Clamp(lives, 0, MaxLives));
            }
        }
        else
        {
           SetUnlimitedIcon();
        }

        SaveData();
        IsLoaded = true;
    }

    void SaveData()
    {
        ParseManager.user.SetGameData(-1, -1, -1, -1, CurrentLife, false);
        ParseManager.user.SetMaxLives(MaxLives, true);
        ParseManager.user.SetLastUnlimitedPurchase(_unlimitedStartTime, false);
        ParseManager.user.SetLivesRestoreStart(_lifeRestoreStartTime, false);

        ParseManager.user.SaveUserData(true, null);

        PlayerPrefs.SetString(ppkey_lifeRecoveryTime, _lifeRestoreStartTime.ToBinary().ToString());
        PlayerPrefs.SetString(ppkey_unlimitedTime, _unlimitedStartTime.ToBinary().ToString());

        if (PlayerPrefs.HasKey(ppkey_livesAmount))
        {
            if (CurrentLife != PlayerPrefs.GetInt(ppkey_livesAmount))
            {
                PlayerPrefs.SetString(ppkey_livesUpdateTime, ParseUserData.Now().ToBinary().ToString());
            }
        }
       
        PlayerPrefs.SetInt(ppkey_livesAmount, CurrentLife);
        PlayerPrefs.SetInt(ppkey_maxLives, MaxLives);
    }

    public void ClearData()
    {
        PlayerPrefs.DeleteKey(ppkey_lifeRecoveryTime);
        PlayerPrefs.DeleteKey(ppkey_livesAmount);
        PlayerPrefs.DeleteKey(ppkey_unlimitedTime);
        PlayerPrefs.DeleteKey(ppkey_livesUpdateTime);
        PlayerPrefs.DeleteKey(ppkey_maxLives);
    }

    public void StartTimer()
    {
        StartTimer(_lifeRecoveryTime);
    }

    public void StartUnlimitedTimer()
    {
        _unlimitedStartTime = ParseUserData.Now();
        StartUnlimitedTimer(_unlimitedTime);
    }

    public bool CanPlay()
    {
        return _currentLife > 0 || _isUnlimitedTimerInProgress == true;
    }
    #endregion

    void StartTimer(int timer, bool forced = false)
    {
        if (_isTimerInProgress == false || forced == true)
        {
            _isTimerInProgress = true;

            if (forced == false)
            {
                _lifeRestoreStartTime = ParseUserData.Now();
            }
            else
            {
                CancelInvoke("CheckTimer");
            }

            _timeEndCounter = timer;

            if (UITimerValue != null)
            {
                UITimerValue.text = SecToMinutes(CurrentTime);
                SetTimerVisible(true, _showTime);

                InvokeRepeating("CheckTimer", 1, 1);
            }

            SaveData();
        }
    }

    void CheckTimer()
    {
        if (_timeEndCounter != 0)
        {
            _timeEndCounter--;

            UITimerValue.text = SecToMinutes(CurrentTime);
        }
        else
        {
            _isTimerInProgress = false;

            CancelInvoke("CheckTimer");

            LivesRecovery();
            if (CurrentLife >= MaxLives)
            {
                SetTimerVisible(false, _showTime);
            }            
        }
    }

    void CheckUnlimitedTimer()
    {
        if (_timeEndCounter != 0)
        {
            _timeEndCounter--;

            UIUnlimitedTimerValue.text = SecToMinutes(CurrentTime);
        }
        else
        {
            _isUnlimitedTimerInProgress = false;

            CancelInvoke("CheckUnlimitedTimer");
            SetUnlimitedTimerVisible(false, _showTime);
        }
    }

    void CancelTimer()
    {
        CancelInvoke("CheckTimer");
        _timeEndCounter = 0;
        _isTimerInProgress = false;
    }

    void CancelUnlimitedTimer()
    {
        CancelInvoke("CheckUnlimitedTimer");
        _timeEndCounter = 0;
        _isUnlimitedTimerInProgress = false;
    }

    void LivesRecovery()
    {
        if (_currentLife < _maxLives)
        {
            _currentLife++;

            SetLivesAmount(_currentLife);
            if (CurrentLife < _maxLives)
            {
                StartTimer(_lifeRecoveryTime);
            }
        }
    }

    public void AddLivesPending(int amount)
    {
        _pendingLives += amount;
        PlayerPrefs.SetInt(ppkey_pendingLives, _pendingLives);
        if (_isTimerInProgress == false)
        {
            PlayerPrefs.SetString(ppkey_lifeRecoveryTime, ParseUserData.Now().ToBinary().ToString());
        }
    }

    //will take 1 life until timeout occurs, option for request failure
    public void PledgeLife()
    {
        _pledgePendingLivesBackup = PlayerPrefs.GetInt(ppkey_pendingLives);
        PlayerPrefs.SetInt(ppkey_pendingLives, _pledgePendingLivesBackup - 1);

        _pledgeRecoveryTimeBackup = PlayerPrefs.GetString(ppkey_lifeRecoveryTime);
        if (_isTimerInProgress == false)
        {
            PlayerPrefs.SetString(ppkey_lifeRecoveryTime, ParseUserData.Now().ToBinary().ToString());
        }
    }

    public void RestorePledgedLife()
    {
        PlayerPrefs.SetInt(ppkey_pendingLives, _pledgePendingLivesBackup);
        PlayerPrefs.SetString(ppkey_lifeRecoveryTime, _pledgeRecoveryTimeBackup);
        _pledgeRecoveryTimeBackup = string.Empty;
        _pledgePendingLivesBackup = 0;
    }

    public void AddLivesForAds(int amount)
    {
        Debug.Log("SER LIVES AMOUNT: " + (_currentLife + amount));
        
        if (IsUnlimited)
        {
#if UNITY_EDITOR
            Debug.LogWarning("Trying to add lives when Unlimited!");
#endif
            return;
        }

        int clampAmount = Mathf.Clamp(_currentLife + amount, 0, Instance._maxLives);
        _currentLife = clampAmount;
        
        if (UILives != null)
        {
            UILives.SetLivesCount(clampAmount);
        }

        SaveData();

        if (SendPushRequest.SendingLivesPush == false)
        {
            string pushId = PlayerPrefs.GetString("PushID", string.Empty);

            if (!string.IsNullOrEmpty(pushId))
            {
                SendPushRequest.CancelPush(pushId);
                PlayerPrefs.SetString("PushID", string.Empty);
            }
        }

        if (CurrentLife < Instance._maxLives)
        {
            if (PlayerPrefs.GetInt("pushSettings") == 1 && (SendPushRequest.SendingLivesPush == false))
            {
                int timeAdd = 0;
                string texts = string.Empty;
                if (MaxLives == 5)
                {
                    if (CurrentLife == 4)
                    {
                        timeAdd += Instance._lifeRecoveryTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_1");
                    }
                    else if (CurrentLife == 3)
                    {
                        timeAdd += Instance._lifeRecoveryTime + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "2");
                    }
                    else if (CurrentLife == 2)
                    {
                        timeAdd += Instance._lifeRecoveryTime * 2 + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "3");
                    }
                    else if (CurrentLife == 1)
                    {
                        timeAdd += Instance._lifeRecoveryTime * 3 + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "4");
                    }
                    else if (CurrentLife == 0)
                    {
                        timeAdd += Instance._lifeRecoveryTime * 4 + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "5");
                    }
                }
                else
                {
                    if (CurrentLife == 2)
                    {
                        timeAdd += Instance._lifeRecoveryTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_1");
                    }
                    else if (CurrentLife == 1)
                    {
                        timeAdd += Instance._lifeRecoveryTime + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "2");
                    }
                    else if (CurrentLife == 0)
                    {
                        timeAdd += Instance._lifeRecoveryTime * 2 + CurrentTime;
                        texts = LocalizationManager.Instance.GetLocalizedString("life_recovered_2").Replace("{x}", "3");
                    }
                }

                string title = LocalizationManager.Instance.GetLocalizedString("life_recovered");
                SendPushRequest.SendPush(title, texts, timeAdd);
            }

            Instance.StartTimer(Instance._lifeRecoveryTime);
        }
        else
        {
            Instance.CancelTimer();
            Instance.SetTimerVisible(false);
        }
    }

    public void ReleasePending()
    {
        Debug.Log("PENDING LIVES: " + _pendingLives);
        PlayerPrefs.SetInt(ppkey_pendingLives, 0);
        int pendingBackup = _pendingLives;
        AddLives(pendingBackup, true, true);
        if (pendingBackup < 0)
        {
            Invoke("OnAnimationComplete", 0.4f);
        }
        _pendingLives = 0;
        PlayerPrefs.SetInt(ppkey_pendingLives, 0);
    }

    void SetLivesAmount(int amount)
    {
        _currentLife = amount;

        if (UILives != null)
        {
            UILives.SetLivesCount(amount);
        }

        SaveData();
    }

    void SetLivesAmountAnimated(int amount)
    {
        int previousLives = _currentLife;
        _currentLife = amount;

        if (UILives != null)
        {
            DOTween.To(
                x =>
                {
                    UILives.SetLivesCount((int)x);
                },
                previousLives, amount, 0.5f
                )
                .SetDelay(0.1f)
                .SetEase(Ease.OutSine);
        }

        SaveData();
    }
    
    public void OnAnimationComplete()
    {
        if (CurrentLife == 0)
        {
            LivesPopup.reason = LivesPopup.ShowReason.OutOfLives;
            FindObjectOfType<PopupManager>().PopupShow(PopupType.LiveShop);
        }
    }

    public void SetMaxLives(int amount)
    {
        int livesDelta = amount - _maxLives;
        _maxLives = amount;
        if (amount == 3)
        {
            UILives.Layout = LivesBarController.LivesMode.Regular;
        }
        else if (amount > 3)
        {
            UILives.Layout = LivesBarController.LivesMode.ExtendedTo5;
        }
        AddLives(livesDelta, true);

        SaveData();
    }

    void StartUnlimitedTimer(int timer)
    {
        if (_isUnlimitedTimerInProgress == false)
        {
            CancelTimer();
            SetTimerVisible(false);
            SetLivesAmount(MaxLives);
            PlayerPrefs.DeleteKey(ppkey_lifeRecoveryTime);

            _isUnlimitedTimerInProgress = true;
            _timeEndCounter = timer;

            if (UIUnlimitedTimerValue != null)
            {
                UIUnlimitedTimerValue.text = SecToMinutes(CurrentTime);
                SetUnlimitedTimerVisible(true, _showTime);

                InvokeRepeating("CheckUnlimitedTimer", 1, 1);
            }
            SaveData();
        }
    }

    public void SetTimerVisible(bool visible, float time = 0)
    {
        if (visible)
        {
            SetRegularIcon();
        }

        if (UITimerPanel != null)
        {
            float posDelta = visible ? 0 : ((RectTransform)UITimerPanel.transform).rect.height;
            ((RectTransform)UITimerPanel.transform).DOAnchorPos(
                    new Vector2(((RectTransform)UITimerPanel.transform).anchoredPosition.x, posDelta * 1.1f),
                    time);
        }
    }

    public void SetUnlimitedTimerVisible(bool visible, float time = 0)
    {
        if (_isTimerInProgress)
        {
            SetTimerVisible(false, time);
        }

        if (visible)
        {
            SetUnlimitedIcon();
        }
        else
        {
            SetRegularIcon();
        }

        if (UIUnlimitedTimerPanel != null)
        {
            float posDelta = visible ? 0 : ((RectTransform)UIUnlimitedTimerPanel.transform).rect.height;
            ((RectTransform)UIUnlimitedTimerPanel.transform).DOAnchorPos(
                   new Vector2(((RectTransform)UIUnlimitedTimerPanel.transform).anchoredPosition.x, posDelta * 1.1f),
                    time);
        }
    }

    void SetUnlimitedIcon()
    {
        if (UILives != null)
        {
            UILives.Layout = LivesBarController.LivesMode.Unlimited;
        }
    }

    void SetRegularIcon()
    {
        if (UILives == null)
        {
            return;
        }
        if (MaxLives <= 3)
        {
            UILives.Layout = LivesBarController.LivesMode.Regular;
        }
        if (MaxLives > 3)
        {
            UILives.Layout = LivesBarController.LivesMode.ExtendedTo5;
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {
            CancelTimer();
            CancelUnlimitedTimer();
        }
        else
        {
            LoadData();
        }
    }
    #endregion
}
