/*
 * Keeps a persistent queue of question-use records, each a player id, question id and status, in
 * PlayerPrefs. It sends them to a Parse cloud function and drops a record once its call succeeds.
 * Records live in a static list that is rewritten to the saved string after every change. Success
 * callbacks may run off the main thread, so they only queue question ids under a lock, and Update
 * removes them one per frame. Init replaces the list with what is saved, so records added before
 * it are dropped from memory.
 */
using Parse;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class TextQuestionUseTracker : MonoBehaviour
{
    public struct TextQuestionStatus
    {
        public string PlayerId;
        public string QuestionId;
        public string Status;

        public TextQuestionStatus(string playerId, string questionId, string status)
        {
            PlayerId = playerId;
            QuestionId = questionId;
            Status = status;
        }
    }

    private static List<TextQuestionStatus> _usedQuestions = new List<TextQuestionStatus>();
    private static List<string> _questionsToRemoveFromPrefs = new List<string>();

    /// <summary>
    /// PlayerPrefs key for the saved list, stored as playerId:questionId:status records joined by
    /// commas, for example "p1:q7:s,p2:q9:s".
    /// </summary>
    private static string _textQuestionToUpdateKey = "UsedQuestions";

    public static void AddToPrefs(string playerId, string questionId, string statusStr)
    {
        TextQuestionStatus questionUseRecord = new TextQuestionStatus(playerId, questionId, statusStr);
        _usedQuestions.Add(questionUseRecord);
        SaveToPrefs();
    }

    public static void RemoveFromPrefs(string questionId)
    {
        // Removes every record with this question id, whatever the player, then rewrites the saved
        // string.
        _usedQuestions.RemoveAll(i => i.QuestionId == questionId);
        SaveToPrefs();
    }

    public static void Init()
    {
        ReadFromPrefs();
    }

    /// <summary>
    /// Each call runs independently; a failed call leaves its record saved for a later attempt.
    /// </summary>
    public static void TryToSaveAll()
    {
        foreach (var item in _usedQuestions)
        {
            SaveQuestion(item);
        }
    }

    /// <summary>
    /// Clears only the saved string; the in-memory list is kept and is written back on the next
    /// change.
    /// </summary>
    public static void Reset()
    {
        PlayerPrefs.DeleteKey(_textQuestionToUpdateKey);
    }

    private static void SaveQuestion(TextQuestionStatus q)
    {
        string methodName = "setTextQuestionUsed";

        var parameters = new Dictionary<string, object>();
        parameters.Add("playerId", q.PlayerId);
        parameters.Add("questionId", q.QuestionId);
        parameters.Add("status", q.Status);

        ParseCloud.CallFunctionAsync<ParseObject>(methodName, parameters)
        .ContinueWith(t =>
        {
            if (t.IsCompleted && !t.IsFaulted && !t.IsCanceled)
            {
                lock (_questionsToRemoveFromPrefs)
                {
                    _questionsToRemoveFromPrefs.Add(q.QuestionId);
                }
            }
        });
    }

    private static void ReadFromPrefs()
    {

        List<TextQuestionStatus> list = new List<TextQuestionStatus>();
        string savedProps = PlayerPrefs.GetString(_textQuestionToUpdateKey, string.Empty);
        string[] records = savedProps.Split(',');
        foreach (var item in records)
        {
            if (string.IsNullOrEmpty(item))
            {
                continue;
            }
            string[] parts = item.Split(':');
            // Records that do not split into exactly three parts are logged and skipped; values
            // must not contain ':' or ',' for the format to read back unchanged.
            if (parts.Length != 3)
            {
                Debug.LogError("ReadFromPrefs: Error parsing text question status data from PlayerPrefs");
                continue;
            }
            string playerId = parts[0];
            string questionId = parts[1];
            string status = parts[2];

            TextQuestionStatus q = new TextQuestionStatus(playerId, questionId, status);
            list.Add(q);
        }
        _usedQuestions = list;
    }

    private static void SaveToPrefs()
    {
        StringBuilder sb = new StringBuilder();
        foreach (var item in _usedQuestions)
        {
            if (sb.Length > 0)
            {
                sb.Append(',');
            }
            sb.Append(item.PlayerId);
            sb.Append(':');
            sb.Append(item.QuestionId);
            sb.Append(':');
            sb.Append(item.Status);
        }

        string savedProps = sb.ToString();
        PlayerPrefs.SetString(_textQuestionToUpdateKey, savedProps);
    }

    private void Update()
    {
        // Handles at most one confirmed id per frame, taking it under the lock shared with the
        // cloud callbacks.
        if (_questionsToRemoveFromPrefs.Count > 0)
        {
            string id;
            lock (_questionsToRemoveFromPrefs)
            {
                id = _questionsToRemoveFromPrefs.First();
                _questionsToRemoveFromPrefs.Remove(id);
            }
            RemoveFromPrefs(id);
        }
    }
}
