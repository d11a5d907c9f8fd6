/*
 * When the app resumes from a pause that lasted longer than MinutesToReload, calls Reload on the
 * first Reloader found. The pause moment is stored when the pause begins and compared with the
 * local clock on resume.
 */
using System;
using UnityEngine;

public class ActivityTracker : MonoBehaviour
{

    DateTime _pauseDateTime;

    public float MinutesToReload = 20f;

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            this._pauseDateTime = DateTime.Now;
        }
        else if (this._pauseDateTime != default(DateTime))
        {
            // A resume with no earlier pause (_pauseDateTime still default) reloads nothing.
            TimeSpan span = DateTime.Now - this._pauseDateTime;
            // The check is strictly greater than: with the default 20, a pause of exactly 20
            // minutes does nothing and one of 20.5 minutes reloads.
            if (span.TotalMinutes > MinutesToReload)
            {
                Reloader reloader = FindObjectOfType<Reloader>();
                if (reloader == null)
                {
                    return;
                }
                reloader.Reload();
            }
        }
    }
}
