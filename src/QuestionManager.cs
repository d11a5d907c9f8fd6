using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Fetches the server's question catalogues, picks the questions of a level (those the player has
/// not used first), builds them as Question objects and records how each one was answered.
/// </summary>
public class QuestionManager : MonoBehaviour
{
    public const string ImageQuestionClass = "ImageQuestion";
    public const string TextQuestionClass = "TextQuestion";
    public const string PlayerDataClass = "PlayerData";

    /// <summary>
    /// Row of the TextQuestion class with what its author's PlayerData row says about them.
    /// </summary>
    public class TextQuestionData
    {
        public ParseObject data;
        public string authorId;
        public string authorFbId;
        public string authorName;
        public Sprite FBPicture;
    }

    public class WrongAnswer
    {
        public string answerText;
    }

    /// <summary>
    /// Row of the ImageQuestion class; its wrong answers are the words of other image questions.
    /// </summary>
    public class ImageQuestionData
    {
        public ParseObject data;
        public string hint;
        public IEnumerable<WrongAnswer> wrongAnswers;
    }

    /// <summary>
    /// Seconds between two checks of the loading state.
    /// </summary>
    public float updateInterval = 0.1f;
    public int wrongAnswerCount = 3;

    [HideInInspector] public Question[] questions = new Question[0];

    protected List<ParseObject> imagePool;
    protected List<ParseObject> textPool;
    protected bool isDownloadingImages;
    protected bool isDownloadingTexts;

    protected bool hasSelectedQuestions;
    protected int loadId;

    private void Awake()
    {
        if (GameplayManager.instance != null)
            GameplayManager.instance.questionManager = this;
    }

    private void OnDestroy()
    {
        var manager = GameplayManager.instance;
        if (manager != null && ReferenceEquals(manager.questionManager, this))
            manager.questionManager = null;
    }

    /// <summary>
    /// Sends the question-use records left from earlier sessions and starts fetching both
    /// catalogues, so the first level does not wait for them.
    /// </summary>
    public void StartDownloading()
    {
        TextQuestionUseTracker.Init();
        TextQuestionUseTracker.TryToSaveAll();

        DownloadCatalogues();
    }

    /// <summary>
    /// A catalogue that failed to download is asked for again on the next call.
    /// </summary>
    protected void DownloadCatalogues()
    {
        if (imagePool == null && !isDownloadingImages)
        {
            isDownloadingImages = true;
            ParseObject.GetQuery(ImageQuestionClass).Limit(999).FindAsync().ContinueWith(t =>
            {
                isDownloadingImages = false;
                if (t.IsFaulted || t.IsCanceled)
                {
                    Debug.LogWarning("Image questions download failed: " + t.Exception);
                    return;
                }
                imagePool = t.Result.ToList();
            });
        }

        if (textPool == null && !isDownloadingTexts)
        {
            isDownloadingTexts = true;
            ParseObject.GetQuery(TextQuestionClass).Limit(999).FindAsync().ContinueWith(t =>
            {
                isDownloadingTexts = false;
                if (t.IsFaulted || t.IsCanceled)
                {
                    Debug.LogWarning("Text questions download failed: " + t.Exception);
                    return;
                }
                textPool = t.Result.ToList();
            });
        }
    }

    /// <summary>
    /// Starts loading the current GameplaySetup's image and text questions; poll
    /// HasFinishedLoadingQuestions. A failed download leaves it false, so the level times out.
    /// </summary>
    public void LoadQuestionsForLevel()
    {
        UnloadQuestions();

        DownloadCatalogues();
        StartCoroutine(LoadingQuestions(GameplayManager.instance.CurrentSetup, loadId));
    }

    protected IEnumerator LoadingQuestions(GameplaySetup setup, int id)
    {
        while ((imagePool == null && isDownloadingImages) || (textPool == null && isDownloadingTexts))
            yield return new WaitForSeconds(updateInterval);

        if (imagePool == null || textPool == null || setup == null || id != loadId)
            yield break;

        var used = new HashSet<string>(ReadList(ParseUserData.answeredQuestionsId));
        var skipped = new HashSet<string>(ReadList(ParseUserData.skippedQuestionsId));

        var images = PickQuestions(imagePool.Where(IsValidImageQuestion), setup.ImageQuestionCount, used, skipped);
        var texts = PickQuestions(textPool.Where(IsValidTextQuestion), setup.TextQuestionCount, used, skipped);

        // Author names come from the authors' PlayerData rows; without them the author shows as a guest.
        var authors = new Dictionary<string, ParseObject>();
        var authorIds = texts.Select(q => AuthorIdOf(q)).Where(a => !string.IsNullOrEmpty(a)).Distinct().ToList();
        if (authorIds.Count > 0)
        {
            bool done = false;
            ParseObject.GetQuery(PlayerDataClass).WhereContainedIn("objectId", authorIds).Limit(999).FindAsync().ContinueWith(t =>
            {
                if (!t.IsFaulted && !t.IsCanceled)
                {
                    foreach (var author in t.Result)
                        authors[author.ObjectId] = author;
                }
                done = true;
            });
            while (!done)
                yield return new WaitForSeconds(updateInterval);
        }

        if (id != loadId)
            yield break;

        var built = new List<Question>();
        foreach (var row in images)
        {
            var question = CreateQuestion(built.Count);
            question.LoadImageQuestionData(new ImageQuestionData
            {
                data = row,
                hint = HintFor(row),
                wrongAnswers = WrongAnswersFor(row)
            });
            built.Add(question);
        }
        foreach (var row in texts)
        {
            var question = CreateQuestion(built.Count);
            question.LoadTextQuestionData(TextDataFor(row, authors));
            built.Add(question);
        }

        // Image and text questions are mixed so a level does not start with all pictures.
        for (int i = built.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            var temp = built[i];
            built[i] = built[j];
            built[j] = temp;
        }

        questions = built.ToArray();
        hasSelectedQuestions = true;
    }

    /// <summary>
    /// Questions the player never met come first, then those skipped or failed, then those
    /// already answered; within a group the catalogue number decides. Text questions in the
    /// player's language go before all others.
    /// </summary>
    protected List<ParseObject> PickQuestions(IEnumerable<ParseObject> pool, int count, HashSet<string> used, HashSet<string> skipped)
    {
        string language = ParseManager.user.GetData<string>(ParseUserData.languageId);

        return pool
            .OrderBy(q => IsInLanguage(q, language) ? 0 : 1)
            .ThenBy(q => used.Contains(q.ObjectId) ? 2 : skipped.Contains(q.ObjectId) ? 1 : 0)
            .ThenBy(q => NumberOf(q))
            .Take(count)
            .ToList();
    }

    protected static bool IsInLanguage(ParseObject question, string language)
    {
        string code;
        if (string.IsNullOrEmpty(language) || !question.TryGetValue("languageCode", out code) || string.IsNullOrEmpty(code))
            return true;
        return string.Equals(code, language, StringComparison.OrdinalIgnoreCase);
    }

    protected static int NumberOf(ParseObject question)
    {
        int number;
        if (question.TryGetValue(Question.fnIndex, out number) || question.TryGetValue("number", out number))
            return number;
        return int.MaxValue;
    }

    /// <summary>
    /// Questions written in the question factory have no number until they are approved; only
    /// numbered ones are played.
    /// </summary>
    protected static bool IsValidImageQuestion(ParseObject question)
    {
        return question.ContainsKey(Question.fnAnswer) && question.ContainsKey(Question.fnIndex) && question.ContainsKey(Question.fnPicture);
    }

    protected static bool IsValidTextQuestion(ParseObject question)
    {
        return question.ContainsKey("text") && question.ContainsKey("correct") && question.ContainsKey("wrong1")
            && question.ContainsKey("wrong2") && question.ContainsKey("wrong3") && question.ContainsKey("number");
    }

    protected static string AuthorIdOf(ParseObject question)
    {
        string authorId;
        question.TryGetValue("authorId", out authorId);
        return authorId;
    }

    protected Question CreateQuestion(int number)
    {
        var holder = new GameObject("Question" + (number + 1));
        holder.transform.SetParent(transform);
        return holder.AddComponent<Question>();
    }

    /// <summary>
    /// The row's own hint, or else the first letter of the word with a blank for each other letter.
    /// </summary>
    protected static string HintFor(ParseObject question)
    {
        string hint;
        if (question.TryGetValue(Question.fnHint, out hint) && !string.IsNullOrEmpty(hint))
            return hint;

        string word = question.Get<string>(Question.fnAnswer);
        if (string.IsNullOrEmpty(word))
            return string.Empty;
        return word.Substring(0, 1) + string.Concat(word.Skip(1).Select(c => c == ' ' ? "  " : " _"));
    }

    protected IEnumerable<WrongAnswer> WrongAnswersFor(ParseObject question)
    {
        string word = question.Get<string>(Question.fnAnswer);
        var others = imagePool.Where(IsValidImageQuestion)
            .Select(q => q.Get<string>(Question.fnAnswer))
            .Where(w => !string.IsNullOrEmpty(w) && !string.Equals(w, word, StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        var result = new List<WrongAnswer>();
        while (result.Count < wrongAnswerCount && others.Count > 0)
        {
            int i = Random.Range(0, others.Count);
            result.Add(new WrongAnswer { answerText = others[i] });
            others.RemoveAt(i);
        }
        return result;
    }

    protected static TextQuestionData TextDataFor(ParseObject question, Dictionary<string, ParseObject> authors)
    {
        var data = new TextQuestionData { data = question, authorId = AuthorIdOf(question) };
        ParseObject author;
        if (data.authorId != null && authors.TryGetValue(data.authorId, out author))
        {
            data.authorFbId = ParseManager.user.GetData<string>(author, ParseUserData.fbId);
            data.authorName = ParseManager.user.GetData<string>(author, ParseUserData.nameId);
            if (author.ContainsKey(ParseUserData.guestAvatarId) && VehicleDatabase.instance != null && VehicleDatabase.instance.GuestAvatarsHolder != null)
                data.FBPicture = VehicleDatabase.instance.GetAvatarForId(ParseManager.user.GetData<int>(author, ParseUserData.guestAvatarId));
        }
        return data;
    }

    /// <summary>
    /// True once the level's questions are chosen and every one of them is ready (pictures
    /// downloaded); a level with no questions never finishes.
    /// </summary>
    public bool HasFinishedLoadingQuestions()
    {
        return hasSelectedQuestions && questions.Length > 0 && questions.All(q => q != null && q.hasFinishedLoading);
    }

    public Question GetQuestion(int index)
    {
        return questions[index];
    }

    public bool IsAnswerCorrect(int questionIndex, int answerIndex)
    {
        return questions[questionIndex].answerIndex == answerIndex;
    }

    public string GetHintForQuestion(int index)
    {
        return questions[index].hint;
    }

    public void SetQuestionAnswered(int index)
    {
        MarkQuestion(index, true, "answered");
    }

    public void SetQuestionFailed(int index)
    {
        MarkQuestion(index, false, "failed");
    }

    public void SetQuestionTimeout(int index)
    {
        MarkQuestion(index, false, "timeout");
    }

    public void SetQuestionSkipped(int index)
    {
        MarkQuestion(index, false, "skipped");
    }

    /// <summary>
    /// An answered question moves to the player's answered list, any other outcome to the
    /// skipped-and-wrong list; text questions are also reported to the server.
    /// </summary>
    protected void MarkQuestion(int index, bool answered, string status)
    {
        var question = questions[index];

        var answeredList = ReadList(ParseUserData.answeredQuestionsId);
        var skippedList = ReadList(ParseUserData.skippedQuestionsId);

        bool answeredChanged = answered ? AddOnce(answeredList, question.id) : answeredList.Remove(question.id);
        bool skippedChanged = answered ? skippedList.Remove(question.id) : AddOnce(skippedList, question.id);

        if (answeredChanged)
            ParseManager.user.SetAnsweredQuestions(string.Join(",", answeredList));
        if (skippedChanged)
            ParseManager.user.SetSkippedQuestions(string.Join(",", skippedList));

        if (question.type == Question.QuestionType.TextQuestion && ParseManager.user.userData != null)
        {
            TextQuestionUseTracker.AddToPrefs(ParseManager.user.userData.ObjectId, question.id, status);
            TextQuestionUseTracker.TryToSaveAll();
        }
    }

    protected static bool AddOnce(List<string> list, string id)
    {
        if (list.Contains(id))
            return false;
        list.Add(id);
        return true;
    }

    /// <summary>
    /// The lists are the question ids joined by commas.
    /// </summary>
    protected static List<string> ReadList(string key)
    {
        string saved = ParseManager.user.GetData<string>(key);
        if (string.IsNullOrEmpty(saved))
            return new List<string>();
        return saved.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    public void ClearSkippedQuestions()
    {
        ParseManager.user.SetSkippedQuestions(string.Empty);
    }

    public void UnloadQuestions()
    {
        foreach (var question in questions)
        {
            if (question == null)
                continue;
            question.Unload();
            Destroy(question.gameObject);
        }

        questions = new Question[0];
        hasSelectedQuestions = false;
        // A load still running for the questions just dropped will not deliver them.
        loadId++;
    }
}
