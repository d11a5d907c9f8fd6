/*
 * Collects log messages through static methods into a lock-guarded pending queue, and shows them
 * in an IMGUI debug panel while forwarding each one once to Unity's console. AddLog prefixes timed
 * entries with seconds since startTime and enqueues them. ModifyPendingLogs with no argument moves
 * the pending entries into the shared logs list. DisplayLogs draws only the timed entries and
 * pushes each unpushed entry to Debug according to its level.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Logger : MonoBehaviour
{
    const bool isToBeVisible = false;

    bool isConsoleOpened = true;

    public class LogEntry
    {
        public LogEntry(string msg, bool isToBeTimed = false, LogLevel logType = LogLevel.INFO)
        {
            message = msg;
            isTimed = isToBeTimed;
            type = logType;
        }

        public bool isTimed { get; private set;}
        public string message { get; private set;}
        public bool isPushedToConsole;
        public LogLevel type;
    }

    public enum LogLevel
    {
        INFO,
        WARNING,
        ERROR
    }

    static DateTime startTime = DateTime.Now;
    private static List<LogEntry> logs = new List<LogEntry>();
    private static Queue<LogEntry> pendingLogs = new Queue<LogEntry>();

    private static object locker = new System.Object ();

    /// <summary>
    /// An entry is enqueued; null drains every pending entry into logs in arrival order. Both paths
    /// hold locker, so enqueueing and draining never interleave.
    /// </summary>
    private static void ModifyPendingLogs(LogEntry pendingLog = null)
    {
        lock (locker)
        {
            if (pendingLog == null)
            {
                while (pendingLogs.Count > 0)
                {
                    logs.Add(pendingLogs.Dequeue());
                }
                return;
            }
            pendingLogs.Enqueue(pendingLog);
        }
    }

    public static void LogTimed(string whatHappened)
    {
        AddLog(whatHappened, true);
    }

    public static void Log(string message)
    {
        AddLog(message, false);
    }

    public static void Error(string message)
    {
        AddLog("!!!ERROR!!! ->> " + message, false, LogLevel.ERROR);
    }

    public static void Warn(string message)
    {
        AddLog("!! -> " + message, false, LogLevel.WARNING);
    }

    private static void AddLog(string message, bool isTimed, LogLevel type = LogLevel.INFO)
    {
        var diff = DateTime.Now - startTime;
        // For 1234 ms since startTime, 1.234 formatted with "#.00" gives "1.23", so the message
        // becomes "at 1.23 - text". Below one second the "#" drops the leading zero, so 0.5 s
        // shows as ".50".
        string currentLogMessage = (isTimed? "at " + (diff.TotalMilliseconds / 1000).ToString("#.00") + " - " : string.Empty);
        currentLogMessage += message;
        var log = new LogEntry(currentLogMessage, isTimed, type);
        ModifyPendingLogs(log);
    }

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        // Resets the origin of timed messages, so entries added before Start count from type
        // initialization instead.
        startTime = DateTime.Now;
    }

    void DispayButtons()
    {
        GUILayout.Space(22);
        GUILayout.BeginHorizontal();
        if (!isConsoleOpened)
        {
            if(GUILayout.Button("Open Debug Console", GUILayout.Height(24)))
                isConsoleOpened = true;
        }
        else
        {
            if(GUILayout.Button("Close Debug Console", GUILayout.Height(36)))
                isConsoleOpened = false;

            if(GUILayout.Button("Recover Live", GUILayout.Height(36)))
                LivesCounter.AddLives(1, false, false);
        }

        GUILayout.EndHorizontal();
        GUILayout.Space(22);
    }
    void DisplayLogs()
    {
        foreach (LogEntry log in logs)
        {
            if(log.isTimed)
                GUILayout.TextArea(log.message);
            // The flag keeps an entry from reaching Debug again on later calls. Timed entries are
            // still redrawn in the text area on every call.
            if (!log.isPushedToConsole)
            {
                if(log.type == LogLevel.ERROR)
                    Debug.LogError(log.message);
                else if(log.type == LogLevel.WARNING)
                    Debug.LogWarning(log.message);
                else if(log.isTimed)
                    Debug.Log (log.message);
                else
                    Debug.Log(log.message);
                log.isPushedToConsole = true;
            }
        }
    }
}
