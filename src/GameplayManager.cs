/*
 * Runs one quiz level from start to exit. A coroutine covers the screen, builds the layout, loads
 * the level's questions and waits for a server-side player-data check, then shows the first
 * question and starts the timer. Each answer, time-out or skip updates shared counters: the
 * question index, the count of correct answers, pending coins and streaks. These are mirrored to
 * PlayerPrefs so Start can resume a level at the same question. The result screen's continue
 * button either advances to the next question or calls Exit, whose coroutine removes the layout
 * and hands control back to the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Parse;
using QuestionFactory;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// Tuning for one band of levels. FromLevel and ToLevel are inclusive bounds, matched against the
/// level by CurrentLevel's setter and by GetSetupForLevel.
/// </summary>
[Serializable]
public class GameplaySetup
{
    public string Name;
    public int FromLevel;
    public int ToLevel;

    public int ImageQuestionCount;
    public int TextQuestionCount;
    /// <summary>
    /// A level ends when this many questions are answered correctly. For example, 3 image plus 2
    /// text questions means five correct answers are needed.
    /// </summary>
    public int MaxQuestions { get { return ImageQuestionCount + TextQuestionCount; } }
    public int TimePerQuestion = 30;

    public int MinCoinsReward = 3;
    public int MedCoinsReward = 6;
    public int MaxCoinsReward = 9;

    /// <summary>
    /// GetCoinsReward compares timer.time against these values. At least MaxCoinsTime pays
    /// MaxCoinsReward, at least MedCoinsTime pays MedCoinsReward, and anything lower pays
    /// MinCoinsReward.
    /// </summary>
    public float MedCoinsTime = 20;
    public float MaxCoinsTime = 25;
    public float MinCoinsTime;

    /// <summary>
    /// GetHintsReward grants HintReward at level end when questionStreak has reached
    /// SolveOnRollForHint.
    /// </summary>
    public int SolveOnRollForHint;
    public int HintReward;
}

public class GameplayManager : MonoBehaviour
{
    #region Vars

    /// <summary>
    /// Filled lazily by the instance getter with the first GameplayManager found in the scene.
    /// </summary>
    protected static GameplayManager _instance;   
    [HideInInspector] public LayoutManager layoutManger;
    [HideInInspector] public QuestionManager questionManager;
    public QFQuestionFactoryController _questionFactory;
    [HideInInspector] public PowerupManager powerupManager;
    [HideInInspector] public AnswerButton[] answerButtons;
    [HideInInspector] public Timer timer;
    [HideInInspector] public GameplayLayout gameplayLayout;  
    [HideInInspector] public Clouds clouds;
    [HideInInspector] public Canvas gameCanvas;
    [HideInInspector] public MapAdapter map;

    /// <summary>
    /// Searched in list order, so when ranges overlap the earlier entry wins.
    /// </summary>
    public List<GameplaySetup> GameplaySets = new List<GameplaySetup>();

    public int timePerQuestion = 10;
    public float resultScreenDelay = 0.35f;

    /// <summary>
    /// At level end the coin bonus paid is _coinBonusCount times CoinBonus.
    /// </summary>
    public int CoinBonus = 5;
    public int HintBonus = 3;

    /// <summary>
    /// Number of consecutive unaided correct answers needed to add one coin bonus count (or one
    /// hint bonus count, for the hint setting). See the streak properties below.
    /// </summary>
    public int OnRollForCoinBonus = 1;
    public int OnRollForHintBonus = 3;

    /// <summary>
    /// currentQuestion indexes questionManager's question list and wraps to 0 in LoadQuestion.
    /// answeredQuestions counts correct answers in this level and decides when the level is
    /// complete.
    /// </summary>
    [HideInInspector] public int currentQuestion;
    [HideInInspector] public int answeredQuestions;

    /// <summary>
    /// PlayerPrefs keys written by SaveQuestionNumber and read back by LoadQuestionNumber and Start
    /// to resume a level.
    /// </summary>
    protected static string savedStageKey = "currentQuestion";
    protected static string answeredQuestionKey = "answeredQuestion";

    protected static string vcoinsSaveKey = "vcoins";

    /// <summary>
    /// Counts correct answers in a row, with or without help. It is zeroed on a wrong answer, a
    /// time-out, a level start and level completion.
    /// </summary>
    protected int questionStreak;
    /// <summary>
    /// When true, StartingLevel keeps currentQuestion, answeredQuestions and vcoins instead of
    /// zeroing them. It is set by LoadQuestionNumber and by a failed result, and cleared by a
    /// correct one.
    /// </summary>
    protected bool retainQuestionNumber;
    /// <summary>
    /// When true, StartingLevel skips LoadQuestionsForLevel. It is cleared once a level starts
    /// successfully.
    /// </summary>
    protected bool shouldRestoreQuestion;
    /// <summary>
    /// Set by SkipQuestion and by Exit, and cleared when a level starts. If it is already true when
    /// Exit runs, Exit steps currentQuestion back by one.
    /// </summary>
    protected bool wasSkipped;

    protected bool _wasHelpUsed;
    protected int _coinBonusCount;
    protected int _coinBonusStreak;
    protected int _hintBonusCount;
    protected int _hintBonusStreak;

    /// <summary>
    /// One shared budget, starting at GameController.connectionTimeout, that every wait loop in
    /// StartingLevel drains. All the waits together are therefore bounded by a single timeout.
    /// </summary>
    protected float loadingTimer;

    /// <summary>
    /// Filled by the Parse Config callback in ExitCoroutine. didLoadSnow stays false if the fetch
    /// fails or has not finished when the map is restored.
    /// </summary>
    protected bool useSnow;
    protected bool didLoadSnow;

    /// <summary>
    /// Coins earned so far in the level and not yet given to the store. Start restores this value
    /// from PlayerPrefs.
    /// </summary>
    private int vcoins;

    #endregion

    #region Properties and Getset

    public static GameplayManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<GameplayManager>();
            }

            return _instance;
        }
    }

    public GameplaySetup CurrentSetup { get; private set; }

    /// <summary>
    /// Setting the level also chooses CurrentSetup. With ranges 0–9 and 10–19, level 12 picks the
    /// second entry. A level outside every range logs an error and falls back to the last entry, or
    /// null if the list is empty.
    /// </summary>
    public int CurrentLevel
    {
        get { return _currentLevel; }
        private set
        {
            _currentLevel = value;

            CurrentSetup = GameplaySets.FirstOrDefault(setup => setup.FromLevel <= _currentLevel && _currentLevel <= setup.ToLevel);

            if (CurrentSetup == null)
            {
                Debug.LogError("Failed to find appropriate gameplay settings for current level. Using fallback.");
                CurrentSetup = GameplaySets.LastOrDefault();
            }
        }
    }
    private int _currentLevel;

    /// <summary>
    /// Same range match as the CurrentLevel setter, but with no fallback: it returns null when no
    /// range contains the level.
    /// </summary>
    public GameplaySetup GetSetupForLevel(int level)
    {
        return GameplaySets.FirstOrDefault(setup => setup.FromLevel <= level && level <= setup.ToLevel);
    }

    protected bool WasHelpUsed
    {
        get { return _wasHelpUsed; }
        set
        {
            _wasHelpUsed = value;
        }
    }

    /// <summary>
    /// Reaching OnRollForCoinBonus turns the streak into one bonus count and restarts it at zero.
    /// With the default threshold of 1, every unaided correct answer adds a count.
    /// </summary>
    protected int CoinBonusStreak
    {
        get { return _coinBonusStreak; }
        set
        {
            _coinBonusStreak = value;

            if (_coinBonusStreak >= OnRollForCoinBonus)
            {
                _coinBonusCount++;
                _coinBonusStreak = 0;
            }
        }
    }
    /// <summary>
    /// With the default OnRollForHintBonus of 3, every third unaided correct answer in a row adds
    /// one hint bonus count and restarts the streak.
    /// </summary>
    protected int HintBonusStreak
    {
        get { return _hintBonusStreak; }
        set
        {
            _hintBonusStreak = value;

            if (_hintBonusStreak >= OnRollForHintBonus)
            {
                _hintBonusCount++;
                _hintBonusStreak = 0;
            }
        }
    }

    #endregion

    /// <summary>
    /// doLoad runs once the layout is selected. waitLoad, if given, is polled after the first
    /// question is placed, and the level waits while it returns true.
    /// </summary>
    public void StartGameWithLevel(int levelNumber, Action doLoad, Func<bool> waitLoad)
    {
        StartCoroutine(StartingLevel(levelNumber,doLoad, waitLoad));
    }

    protected IEnumerator StartingLevel(int lvlNr, Action doLoad, Func<bool> waitLoad)
    {
        // Set first so that CurrentSetup is ready for the timer and for the question count used
        // below.
        CurrentLevel = lvlNr;
        wasSkipped = false;

        // Wait until the clouds report they are no longer showing before the layout is swapped
        // underneath them.
        clouds.Show();
        while (clouds.isShowing)
            yield return new WaitForEndOfFrame();

        layoutManger.SelectLayout();
        doLoad();

        yield return new WaitForSeconds(0.01f);
        
        // Started early so the Parse cloud validation runs while the questions load. Its integer
        // result is checked only after both waits.
        var asyncResult = ParseCloud.CallFunctionAsync<int>("validatePlayerData", new Dictionary<string, object>
        {
            { "dataObjectId", ParseManager.user.userData.ObjectId },
            { "deviceId", ParseManager.user.GetData<string>("deviceId") }
        });

        FindObjectOfType<MapLogic>().HideUnusedTextures(true);

        if (!shouldRestoreQuestion)
        {
            questionManager.LoadQuestionsForLevel();
        }

        // A fresh start zeroes the progress counters. A resumed or retried level keeps the values
        // from LoadQuestionNumber or from the failed attempt.
        if (!retainQuestionNumber)
        {
            currentQuestion = 0;
            answeredQuestions = 0;
        }

        HideAnswerButtons();

        StoreController.UpdateLabels(false);
        SetAnswersEnabled(false);
        powerupManager.SetButtonsAvailability(true);

        loadingTimer = GameController.connectionTimeout;

        //wait for questions to load
        while (!questionManager.HasFinishedLoadingQuestions() && loadingTimer > 0)
        {
            loadingTimer -= questionManager.updateInterval;
            yield return new WaitForSeconds(questionManager.updateInterval);
        }

        //wait for validate data
        while (!asyncResult.IsCompleted && loadingTimer > 0)
        {
            loadingTimer -= questionManager.updateInterval;
            yield return new WaitForSeconds(questionManager.updateInterval);
        }

        // Validation fails when the call is unfinished, faulted or returned 0. With budget left,
        // the Reload popup is shown and closing it exits with disconnect. If the budget ran out,
        // control falls through to the network-failure branch below.
        if (!asyncResult.IsCompleted || asyncResult.IsFaulted || asyncResult.Result == 0)
        {
            if(loadingTimer>0)
            {
                ConfirmPopup.confirmType = ConfirmPopup.Type.Reload;
                ConfirmPopup.OnClose = () =>
                {
                    Debug.Log("Starting level failed - data validation failed");

                    Exit(false, disconnect:true);
                };

                FindObjectOfType<PopupManager>().PopupShow(PopupType.Oops);
                yield break;
            }
        
        }

        if (gameplayLayout.questionImage != null)
            gameplayLayout.questionImage.InitQuestions(questionManager.questions);

        if (loadingTimer > 0)
        {
            // Lifts the gameplay canvas above the map. ExitCoroutine lowers it to -10 again.
            gameCanvas.sortingOrder = 40;
            
            // The question is placed while the clouds cover the screen. The answer buttons are
            // animated in later, after the clouds hide.
            LoadQuestion(showAnswerButtons: false);

            if (waitLoad != null)
            {
                // Shares the remaining budget. When it runs out, the level proceeds anyway.
                while (waitLoad() && loadingTimer > 0)
                {
                    loadingTimer -= questionManager.updateInterval;
                    yield return new WaitForSeconds(questionManager.updateInterval);
                }
            }
            clouds.Hide();

            SetAnswersEnabled(true);
            powerupManager.SetButtonsEnabled(true);
            gameCanvas.GetComponent<GraphicRaycaster>().enabled = true;

            shouldRestoreQuestion = false;
            questionStreak = 0;
            WasHelpUsed = false;

            // Counts are zeroed before the streak setters run. Assigning 0 to a streak only adds a
            // count if its threshold is 0 or less.
            _coinBonusCount = 0;
            _hintBonusCount = 0;
            CoinBonusStreak = 0;
            HintBonusStreak = 0;

            // A resumed level keeps the coins restored in Start.
            if (!retainQuestionNumber)
            {
                vcoins = 0;
            }

            ShowAnswerButtons(0.35f);

            // The tutorial runs only on level 0 the first time. In that case the timer is started
            // by OnTutorialFinished instead of here.
            if (lvlNr == 0 && !PlayerPrefs.HasKey("wasTutorialShown"))
            {
                PlayerPrefs.SetInt("wasTutorialShown", 1);
                StartTutorial();
            }
            else
            {
                timer.StartCounting(answeredQuestions + 1, CurrentSetup.TimePerQuestion);
            }
            // The life pledged here is given back by RestorePledgedLife when the level is
            // completed.
            LivesCounter.Instance.PledgeLife();
        }
        else
        {
            Debug.Log("Starting level failed - blame network because QuestionManager.HasFinishedLoadingQuestions() is false");
			Exit(false, disconnect:true);
            ConfirmPopup.confirmType = ConfirmPopup.Type.NetworkFailed;
            FindObjectOfType<PopupManager>().PopupShow(PopupType.Oops);
        }
    }

    /// <summary>
    /// Victory deletes the saved question index and answered count. A failure keeps them, so the
    /// next StartingLevel resumes at the same question.
    /// </summary>
    public void Exit(bool victory, bool disconnect = false)
    {
        timer.Pause();

        if (wasSkipped)
            currentQuestion--;

        wasSkipped = true;

        if (victory) ClearQuestionNumber();

        StartCoroutine(ExitCoroutine(victory, disconnect));
    }

    protected IEnumerator ExitCoroutine(bool victory, bool disconnect = false)
    {
        clouds.Show();

        // Outside an active challenge, or on failure or disconnect, the map is prepared behind the
        // clouds: input is blocked, the snow setting is requested from Parse Config, and citizens
        // are initialised. A won challenge skips this and the second reveal below.
        if (!Singleton<ChallengeController>.Instance.IsChallengeActive || !victory || disconnect)
        {
            gameCanvas.GetComponent<GraphicRaycaster>().enabled = false;

            didLoadSnow = false;
            ParseConfig.GetAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    return;
                }
                else
                {
                    var config = t.Result;
                    useSnow = config.Get<bool>("EnableSnow");

                    didLoadSnow = true;
                }
            });

            StartCoroutine(map.CitizensInitialization());
           
            clouds.Hide();
        }
        // Waits the cloud duration before unloading questions and the layout.
        yield return new WaitForSeconds(clouds.cloudShowTime);
        PopupManager.AllowPopups = false;

        questionManager.UnloadQuestions();

        gameCanvas.sortingOrder = -10;
        layoutManger.RemoveLayout();

        // Frees assets that the destroyed layout no longer references.
        Resources.UnloadUnusedAssets();
        GC.Collect();

		Debug.Log ("EXIT COROUITNE");

        map.ShowAdBanner();

        if (victory) 
			map.OnLevelCompleted();
		else
			map.OnLevelFailed();

		Debug.Log ("QUIT BY NOW");

        if (!Singleton<ChallengeController>.Instance.IsChallengeActive || !victory || disconnect)
        {

            // Snow is applied only if the config arrived by now. Otherwise the map textures hidden
            // at level start are shown again.
            if (didLoadSnow)
            {
                FindObjectOfType<MapLogic>().SetSnow(useSnow);
            }
            else
            {
                FindObjectOfType<MapLogic>().HideUnusedTextures(false);
            }

            FindObjectOfType<MapLogic>().mapLocations.UpdateLocations();

            yield return new WaitForSeconds(clouds.cloudShowTime);

            timer.Pause();

            map.OnTransitionFinished();
            PopupManager.AllowPopups = true;
        }

        // The interstitial ad appears only on a plain failure outside a challenge. A disconnect or
        // a victory never shows it.
        if (!Singleton<ChallengeController>.Instance.IsChallengeActive && !victory && !disconnect)
        {
            map.ShowInterstitialAd();
        }

    }

    /// <summary>
    /// number is the answer button index. The correct index is read up front so the wrong-answer
    /// path can highlight it. The buttons shrink after 0.35 s in either case.
    /// </summary>
    public void OnAnswerButtonPressed(int number)
    {
        var result = questionManager.IsAnswerCorrect(currentQuestion, number);
        var correctNumber = questionManager.GetQuestion(currentQuestion).answerIndex;

        if (result)
        {
            OnCorrectAnswer(number);
        }
        else
        {
			SoundManager.PlaySound(SoundClip.WrongAnswerPress);
            OnWrongAnswer(number, correctNumber);
        }

        HideAnswerButtons(0.35f);
    }

    private void OnCorrectAnswer(int number)
    {
        // Coins depend on the timer when the answer is given. See GetCoinsReward.
        vcoins += GetCoinsReward();

        answerButtons[number].state = AnswerButton.State.Right;

        timer.Pause();

        questionStreak++;
        answeredQuestions++;
        // Saved after the counter rises, so a resume continues with this answer counted.
        SaveQuestionNumber();

        questionManager.SetQuestionAnswered(currentQuestion);
        // Reports TimePerQuestion minus timer.time. For example, 30 − 22 reports 8.
        new SMEvents.QuestionAnswered(questionManager.questions[currentQuestion].index, questionManager.questions[currentQuestion].type, CurrentSetup.TimePerQuestion - timer.time).FireEvent();

        // Only unaided answers extend the bonus streaks. The hint, time and remove powerups set
        // WasHelpUsed, while a skip does not.
        if (!WasHelpUsed)
        {
            CoinBonusStreak++;
            HintBonusStreak++;
        }

        // Completion example: vcoins 30 and _coinBonusCount 5 with CoinBonus 5 give 30 + 25 = 55
        // coins queued to the store.
        if (answeredQuestions>=CurrentSetup.MaxQuestions)
        {
            int coinBonus = _coinBonusCount*CoinBonus;
            int hintBonus = GetHintsReward();

            int finalCoins = vcoins + coinBonus;
            // Read before coins and hints are queued, then passed to the result screen.
            int donutsNow = StoreController.PendingDonuts;

            StoreController.GiveCoinsPending(finalCoins);
            StoreController.GiveHintsPending(hintBonus);

            gameplayLayout.ShowResultScreen(GameplayLayout.PuzzleResult.Correct, 
                CurrentLevel, finalCoins, hintBonus, donutsNow, resultScreenDelay, answeredQuestions);

            new SMEvents.LevelPassed(CurrentLevel, finalCoins, hintBonus).FireEvent();


            questionStreak = 0;
            CoinBonusStreak = 0;
            HintBonusStreak = 0;

            _coinBonusCount = 0;
            _hintBonusCount = 0;
            vcoins = 0;

            // The level's total is written under the coins key, which Start reads back into
            // vcoins.
            PlayerPrefs.SetInt(vcoinsSaveKey,finalCoins);

            LivesCounter.Instance.RestorePledgedLife();
        }
        else
        {
            // An intermediate result shows the running vcoins. The progress bar animates from the
            // previous count to the new one.
            gameplayLayout.ShowResultScreen(GameplayLayout.PuzzleResult.IntermediateCorrect,
                CurrentLevel, vcoins, 0, 0, resultScreenDelay, answeredQuestions);
            gameplayLayout.ProgressBar(answeredQuestions-1, answeredQuestions, CurrentSetup.MaxQuestions,
                ()=> { });

            map.ShowAdBanner();
        }
    }

    /// <summary>
    /// Costs one pending life and zeroes coins and streaks. The level then ends through
    /// OnContinueButtonPressed.
    /// </summary>
    private void OnWrongAnswer(int number, int correctNumber)
    {
        LivesCounter.Instance.AddLivesPending(-1);

        questionManager.SetQuestionFailed(currentQuestion);
        // Writes the old vcoins value, which the later write to the coins key replaces with 0.
        SaveQuestionNumber();

        answerButtons[number].state = AnswerButton.State.Wrong;
        // A negative correct index skips the highlight.
        if (correctNumber >= 0)
        {
            answerButtons[correctNumber].state = AnswerButton.State.Right;
        }

        timer.Pause();

        questionStreak = 0;
        CoinBonusStreak = 0;
        HintBonusStreak = 0;
        vcoins = 0;
        PlayerPrefs.SetInt(vcoinsSaveKey, vcoins);
        _coinBonusCount = 0;
        _hintBonusCount = 0;


        gameplayLayout.ShowResultScreen(GameplayLayout.PuzzleResult.Incorrect, 0, 0, 0, 0, resultScreenDelay, answeredQuestions);

        new SMEvents.LevelFailed(CurrentLevel).FireEvent();
        new SMEvents.QuestionFailed(questionManager.questions[currentQuestion].index).FireEvent();

        map.ShowNativeBanner();
    }

    /// <summary>
    /// Runs the wrong-answer path without a chosen button.
    /// </summary>
    public void OnTimeOut()
    {
        LivesCounter.Instance.AddLivesPending(-1);

        float delay = 0;

        //Hide Hint
        if (gameplayLayout.isShowingHint)
        {
            delay = gameplayLayout.popupShowTime + gameplayLayout.blackoutFadeTime;
            gameplayLayout.HideHint();
        }

        //Hide Help Window
        if (gameplayLayout.isShowingPopup)
        {
            delay = gameplayLayout.popupShowTime + gameplayLayout.blackoutFadeTime;
            gameplayLayout.HidePopup();
        }

        questionManager.SetQuestionTimeout(currentQuestion);
        SaveQuestionNumber();

        var correctNumber = questionManager.GetQuestion(currentQuestion).answerIndex;
        if (correctNumber >= 0)
        {
            answerButtons[correctNumber].state = AnswerButton.State.Right;
        }

        timer.Pause();

        questionStreak = 0;
        CoinBonusStreak = 0;
        HintBonusStreak = 0;
        vcoins = 0;
        PlayerPrefs.SetInt(vcoinsSaveKey, vcoins);
        _coinBonusCount = 0;
        _hintBonusCount = 0;


        gameplayLayout.ShowResultScreen(GameplayLayout.PuzzleResult.TimeUp, 0, 1, 1, 0, resultScreenDelay + delay, answeredQuestions);


        new SMEvents.LevelFailed(CurrentLevel).FireEvent();
        new SMEvents.QuestionFailed(questionManager.questions[currentQuestion].index).FireEvent();

        map.ShowNativeBanner();
    }

    public void OnReportButtonPressed()
    {
        var question = questionManager.GetQuestion(currentQuestion);

        _questionFactory.ReportExternalShow(question);
    }

    public void OnContinueButtonPressed(GameplayLayout.PuzzleResult result)
    {
        // Both correct results schedule ShowNextQuestion after the blackout fade plus the caption
        // scale time. Both failures set retainQuestionNumber so the next start resumes, then exit
        // without victory.
        switch (result)
        {
            case GameplayLayout.PuzzleResult.Correct:
                retainQuestionNumber = false;
                Invoke("ShowNextQuestion", gameplayLayout.blackoutFadeTime + gameplayLayout.captionScaleTime);
                map.HideAdBanner();
                map.HideNativeBanner();
                break;
            case GameplayLayout.PuzzleResult.IntermediateCorrect:
                retainQuestionNumber = false;
                Invoke("ShowNextQuestion", gameplayLayout.blackoutFadeTime + gameplayLayout.captionScaleTime);
                map.HideAdBanner();
                map.HideNativeBanner();
                break;
            case GameplayLayout.PuzzleResult.Incorrect:
                retainQuestionNumber = true;
                map.HideNativeBanner();
                Exit(false);
                break;
            case GameplayLayout.PuzzleResult.TimeUp:
                retainQuestionNumber = true;
                map.HideNativeBanner();
                Exit(false);
                break;
            default:
                // Any other enum value throws.
                throw new ArgumentOutOfRangeException();
        }

    }

    /// <summary>
    /// Replays the current question without changing currentQuestion or answeredQuestions.
    /// </summary>
    protected void AnotherTry()
    {
        powerupManager.ReactivatePowerups(false);
        LoadQuestion();
        timer.StartCounting(answeredQuestions + 1, CurrentSetup.TimePerQuestion);
    }

    /// <summary>
    /// The index always advances, but answeredQuestions alone decides between loading another
    /// question and exiting with victory. A skip advances without raising the count, so another
    /// correct answer is still needed.
    /// </summary>
    protected void ShowNextQuestion()
    {
        WasHelpUsed = false;
        currentQuestion++;
        if (answeredQuestions < CurrentSetup.MaxQuestions)
        {
            powerupManager.ReactivatePowerups(false);
            LoadQuestion();
            timer.StartCounting(answeredQuestions + 1, CurrentSetup.TimePerQuestion);
        }
        else
        {
            Exit(true);
        }
    }

    public void LoadQuestion(bool showAnswerButtons=true)
    {
        // Wraps past the end. With 8 questions, index 8 becomes 0, so earlier questions can come
        // round again.
        if (currentQuestion >= questionManager.questions.Length)
        {
            currentQuestion = 0;
        }

        var question = questionManager.GetQuestion(currentQuestion);

        gameplayLayout.SetQuestion(question, currentQuestion, false);
        // Every button is reset to Default before captions are filled. Only as many buttons as the
        // question has answers get new captions.
        foreach (var answerButton in answerButtons)
        {
            answerButton.state = AnswerButton.State.Default;
        }

        var answers = question.GetAnswers();
        for (var i = 0; i < answers.Length; i++)
        {
            answerButtons[i].caption.text = answers[i];
        }

        if (showAnswerButtons == true)
        {
            ShowAnswerButtons();
        }
    }

    /// <summary>
    /// Picks a random index from 0 to 3 (the upper bound of the int Range is exclusive). That
    /// button is disabled only if it is still Default and not the correct answer. Otherwise it
    /// picks again until amount buttons are disabled.
    /// </summary>
    public void RemoveWrongAnswers(int amount)
    {
        var counter = 0;
        while (counter < amount)
        {
            var random = UnityEngine.Random.Range(0, 4);

            if (answerButtons[random].state == AnswerButton.State.Default && questionManager.IsAnswerCorrect(currentQuestion, random) == false)
            {
                answerButtons[random].state = AnswerButton.State.Disabled;
                counter++;
            }
        }
    }

    public void ShowHint()
    {
        var hint = questionManager.GetHintForQuestion(currentQuestion);

        gameplayLayout.ShowHint(hint);
    }

    /// <summary>
    /// Resumes the timer that was paused while the hint was shown.
    /// </summary>
    public void OnHintHidden()
    {
        timer.Resume();
    }

    public void AddTime(int amount)
    {
        timer.AddTime(amount);
    }

    /// <summary>
    /// Advances after 0.35 s without changing answeredQuestions or the streaks.
    /// </summary>
    public void SkipQuestion()
    {
        wasSkipped = true;
        questionManager.SetQuestionSkipped(currentQuestion);

        HideAnswerButtons();
        Invoke("ShowNextQuestion", 0.35f);

    }

    protected void SetAnswersEnabled(bool enabled)
    {
        foreach (var button in answerButtons)
        {
            button.button.interactable = enabled;
        }
    }

    protected void SetPowerupsEnabled(bool enabled)
    {
        powerupManager.hintButton.interactable = enabled;
        powerupManager.timeButton.interactable = enabled;
        powerupManager.skipButton.interactable = enabled;
        powerupManager.removeButton.interactable = enabled;
    }

    /// <summary>
    /// Saves the index, the answered count and the coins together so LoadQuestionNumber and Start
    /// can restore them.
    /// </summary>
    protected void SaveQuestionNumber()
    {
        PlayerPrefs.SetInt(savedStageKey, currentQuestion);
        PlayerPrefs.SetInt(answeredQuestionKey, answeredQuestions);
        PlayerPrefs.SetInt(vcoinsSaveKey, vcoins);
    }
    /// <summary>
    /// The coins key is not deleted here.
    /// </summary>
    public void ClearQuestionNumber()
    {
        PlayerPrefs.DeleteKey(savedStageKey);
        PlayerPrefs.DeleteKey(answeredQuestionKey);
    }
    /// <summary>
    /// Runs only if the index key exists. A non-negative index sets retainQuestionNumber, so
    /// StartingLevel keeps the restored counters instead of zeroing them.
    /// </summary>
    protected void LoadQuestionNumber()
    {
        if (PlayerPrefs.HasKey(savedStageKey))
        {
            var savedQuestionNumber = PlayerPrefs.GetInt(savedStageKey);

            if (savedQuestionNumber >= 0)
            {
                retainQuestionNumber = true;
                currentQuestion = savedQuestionNumber;
            }


            savedQuestionNumber = PlayerPrefs.GetInt(answeredQuestionKey);

            if (savedQuestionNumber >= 0)
            {
                answeredQuestions = PlayerPrefs.GetInt(answeredQuestionKey);
            }
        }
    }

    /// <summary>
    /// Coins are restored first. The raycaster is disabled so the gameplay canvas takes no input
    /// until StartingLevel enables it.
    /// </summary>
    private void Start()
    {
        vcoins = PlayerPrefs.GetInt(vcoinsSaveKey);

        if (gameCanvas != null) gameCanvas.GetComponent<GraphicRaycaster>().enabled = false;

        LoadQuestionNumber();
    }

    /// <summary>
    /// The hint powerup's shortage shows the NoHints popup. Every other type shows NoCoins.
    /// </summary>
    public void OnPowerupButtonPressed(PowerupType type)
    {
        if (StoreController.CanUsePowerup(type))
        {
            ShowPowerupPopup(type);
        }
        else
        {
            var popup = FindObjectOfType<PopupManager>();
            if (type == PowerupType.Hint)
            {
                ConfirmPopup.confirmType = ConfirmPopup.Type.NoHints;
            }
            else
            {
                ConfirmPopup.confirmType = ConfirmPopup.Type.NoCoins;
            }
            popup.PopupShow(PopupType.Oops);
        }
    }

    public void OnPowerPopupPressed(PowerupType type, bool confirmed)
    {
        gameplayLayout.HidePopup();

        if (confirmed)
        {
            // The powerup is paid for and its button disabled before it takes effect.
            // ShowNextQuestion and AnotherTry call ReactivatePowerups before the next question.
            StoreController.UsePowerup(type);
            powerupManager.SetButtonAvailability(type, false);
            powerupManager.SetButtonEnabled(type, false);

            switch (type)
            {
                case PowerupType.Hint:
                    SoundManager.PlaySound(SoundClip.HintUsed);
                    ShowHint();
                    WasHelpUsed = true;
                    break;
                case PowerupType.Time:
                    SoundManager.PlaySound(SoundClip.ExtraTime);
                    // Adds 15 to the timer.
                    AddTime(15);
                    WasHelpUsed = true;
                    break;
                case PowerupType.Skip:
                    SkipQuestion();
                    break;
                case PowerupType.Remove:
                    SoundManager.PlaySound(SoundClip.RemoveWords);
                    RemoveWrongAnswers(2);
                    WasHelpUsed = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public void ShowPowerupPopup(PowerupType type)
    {
        gameplayLayout.ShowPopup(type);
    }

    protected void HideAnswerButtons(float delay = 0)
    {
        for (var i = answerButtons.Length - 1; i >= 0; i--)
        {
            // The per-index stagger is multiplied by 0, so all buttons shrink at once after delay,
            // over answerScaleTime each.
            answerButtons[i].transform.DOScale(Vector3.zero, gameplayLayout.answerScaleTime).SetDelay((i * gameplayLayout.answerScaleTime) * 0 + delay).SetEase(Ease.InBack);
        }
    }
    public void ShowAnswerButtons(float delay = 0)
    {
        SoundManager.PlaySound(SoundClip.LevelStart);
        for (var i = 0; i < answerButtons.Length; i++)
        {
            // Staggered by half of answerScaleTime per button. With 0.25 and four buttons, the
            // offsets are 0, 0.125, 0.25 and 0.375 s, plus delay.
            answerButtons[i].transform.DOScale(Vector3.one, gameplayLayout.answerScaleTime).SetDelay((i * gameplayLayout.answerScaleTime) * 0.5f + delay).SetEase(Ease.OutBack);
        }
    }

    /// <summary>
    /// With the default tiers, timer.time 26 pays 9 coins, 22 pays 6 and 10 pays 3. The comparisons
    /// use &gt;=, so exactly 25 already pays 9.
    /// </summary>
    protected int GetCoinsReward()
    {
        var result = CurrentSetup.MinCoinsReward;

        if (timer.time >= CurrentSetup.MaxCoinsTime)
        {
            result = CurrentSetup.MaxCoinsReward;
        }
        else if (timer.time >= CurrentSetup.MedCoinsTime)
        {
            result = CurrentSetup.MedCoinsReward;
        }

        return result;
    }

    /// <summary>
    /// Read only at level completion. With SolveOnRollForHint 5, a streak of 5 or more pays
    /// HintReward and 4 pays nothing.
    /// </summary>
    protected int GetHintsReward()
    {
        if (questionStreak >= CurrentSetup.SolveOnRollForHint)
            return CurrentSetup.HintReward;
        else
            return 0;
    }

    /// <summary>
    /// The timer stays paused until OnTutorialFinished starts it for the current question.
    /// </summary>
    protected void StartTutorial()
    {
        timer.Pause();
        gameplayLayout.ShowTutorial();
    }

    public void OnTutorialFinished()
    {
        timer.StartCounting(answeredQuestions + 1, CurrentSetup.TimePerQuestion);
    }
}
