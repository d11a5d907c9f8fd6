using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts down the seconds left for the current question and shows them; at zero it stops and
/// tells the gameplay manager that the time is up.
/// </summary>
public class Timer : MonoBehaviour
{
    public Text caption;
    public Text questionCaption;

    /// <summary>
    /// Seconds left for the current question.
    /// </summary>
    [HideInInspector] public float time;

    protected bool isCounting;
    protected int questionNumber;

    /// <summary>
    /// The field is not cleared when the timer goes: GameplayManager's exit calls timer.Pause()
    /// after the layout holding this timer is removed, and Pause on a destroyed timer is harmless.
    /// </summary>
    private void Awake()
    {
        if (GameplayManager.instance != null)
            GameplayManager.instance.timer = this;
    }

    public void StartCounting(int questionNo, int seconds)
    {
        questionNumber = questionNo;
        time = seconds;
        isCounting = true;

        if (questionCaption != null)
        {
            var setup = GameplayManager.instance.CurrentSetup;
            questionCaption.text = setup != null ? questionNumber + "/" + setup.MaxQuestions : questionNumber.ToString();
        }
        ShowTime();
    }

    public void Pause()
    {
        isCounting = false;
    }

    /// <summary>
    /// A timer that already ran out stays stopped.
    /// </summary>
    public void Resume()
    {
        if (time > 0)
            isCounting = true;
    }

    public void AddTime(int seconds)
    {
        time += seconds;
        ShowTime();
    }

    private void Update()
    {
        if (!isCounting)
            return;

        time -= Time.deltaTime;
        if (time <= 0)
        {
            time = 0;
            isCounting = false;
            ShowTime();
            GameplayManager.instance.OnTimeOut();
            return;
        }
        ShowTime();
    }

    protected void ShowTime()
    {
        if (caption != null)
            caption.text = Mathf.CeilToInt(time).ToString();
    }
}
