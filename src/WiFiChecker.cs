/*
 * Shows a Wi-Fi icon while a network check runs and reports the outcome. The static
 * CheckConnection, guarded by a shared isChecking flag, asks ParseManager to check, shows the icon
 * and starts a coroutine that polls until connected or timed out. Success shows the on icon and
 * slides it away; failure shows the off icon and an Oops popup. The instance is found lazily by a
 * scene search.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WiFiChecker : MonoBehaviour
{
    private Image image;
    private Animator animator;
    public Sprite wifiCheck;
    private static bool isChecking = false;
    [SerializeField]public Sprite wifiOn;
    [SerializeField]public Sprite wifiOff;
    public GameObject wifiHide;
    public PopupManager popups;
    private static WiFiChecker _instance;
    private static WiFiChecker instance
    {
        get
        {
            EnsureInstance();
            return _instance;
        }
    }

    private static void EnsureInstance()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<WiFiChecker>();
        }
    }

    public static bool isReady{get; private set;}

    private Vector3 oldPosition;
    private float timer;

    private void OnEnable()
    {
        // A running coroutine stops when its object is disabled, so a check still in progress
        // resumes here with a fresh timer.
        if (isChecking)
            StartCoroutine(ConnectionCheckCoroutine());
    }

    private bool IsConnected()
    {
        return ParseManager.instance.isConnected; 
    }

    public static void CheckConnection()
    {
        if (!isChecking)
        {
            isChecking = true;
            ParseManager.instance.CheckConnection();
            instance.ShowWiFi();
            instance.StartCoroutine(instance.ConnectionCheckCoroutine());

            if (ParseManager.instance.isStopped)
                ParseManager.Init();
        }
    }

    System.Collections.IEnumerator ConnectionCheckCoroutine()
    {
        timer = GameController.connectionTimeout;
        float sleepTime = 2.5f;
        // The second condition holds on the first pass, so there is always at least one 2.5-second
        // wait. Example with a timeout of 10 and no connection: the timer goes 7.5, 5, 2.5, 0,
        // giving four waits and 10 seconds in all.
        while ((!IsConnected() && timer > 0) || (timer > GameController.connectionTimeout - 2) /* at least for 2 seconds animation */)
        {
            timer -= sleepTime;
            yield return new WaitForSeconds(sleepTime);
        }
        animator.SetTrigger("Stop");
        isChecking = false;
        isReady = IsConnected();
        if (isReady)
        {
            image.sprite = wifiOn;
            yield return new WaitForSeconds(1.25f);
            HideWiFi();
        }
        else
        {
            Logger.Warn("Connection timed out. Parse is done?: "+ParseManager.isCalling);
            image.sprite = wifiOff;
            ConfirmPopup.confirmType = ConfirmPopup.Type.NetworkFailed;
            popups.PopupShow(PopupType.Oops);
        }
    }

    void Awake()
    {
        image = GetComponent<Image>();
        image.sprite = wifiCheck;
        // Saved so ShowWiFi can slide the icon back here after HideWiFi has moved it.
        oldPosition = (transform as RectTransform).anchoredPosition;
        //Logout Popup gets asked in Nav menu Initialize
        popups = FindObjectOfType<PopupManager>();
    }

    void ShowWiFi()
    {
        if (animator == null)
            animator = GetComponent<Animator>();
        image.sprite = wifiCheck;
        (transform as RectTransform).DOAnchorPos(oldPosition, 1);
        animator.SetTrigger("Reset");
    }

    void HideWiFi()
    {
        transform.DOLocalMove(wifiHide.transform.localPosition, 1);
    }
}
