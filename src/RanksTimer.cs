/*
 * Shows a countdown to the next weekly ranking, refreshed once a second while the object is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
public class RanksTimer : MonoBehaviour
{
    public Text Days;
    public Text DaysLabel;
    public Text Time;

    public void SetTime(TimeSpan dt)
    {
        if (Days != null)
        {
            Days.text = dt.Days.ToString();
            if (DaysLabel != null)
            {
                if (dt.Days == 1)
                {
                    DaysLabel.text = "DAY";
                }
                else
                {
                    DaysLabel.text = "DAYS";
                }
            }
        }
        if (Time != null)
        {
            // Hours, minutes and seconds are zero-padded to two digits while whole days go to
            // Days, so 1 day 3 h 5 min 9 s shows 1, DAY and 03:05:09.
            Time.text = string.Format("{0:D2}:{1:D2}:{2:D2}", dt.Hours, dt.Minutes, dt.Seconds);
        }
    }

    void OnEnable()
    {
        UpdateTimer();
    }

    void OnDisable()
    {
        CancelInvoke("UpdateTimer");
    }

    void UpdateTimer()
    {
        // Rescheduling first keeps the one-second loop going even on the early return; OnDisable
        // cancels it.
        Invoke("UpdateTimer", 1f);
        DateTime expired = Singleton<Ranks>.Instance.NextWeeklyRanking();
        if (expired < DateTime.Now)
        {
            SetTime(new TimeSpan());
            return;
        }
        TimeSpan dt = expired - DateTime.Now;
        SetTime(dt);
    }
}
