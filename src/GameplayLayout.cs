/*
 * Shows the level's question through QuestionImageController, fills the progress bar with a
 * DOTween tween, and opens four panels (hint, power-up popup, tutorial, result) whose buttons call
 * back into GameplayManager.instance. Every panel opens and closes through SetPanel, which
 * rechecks all four panels to fade the shared blackout in or out. Private flags guard each button
 * handler, so a press on a closed panel or a repeated press does nothing. ShowResultScreen sets
 * its flag before its delay starts, so ShowPopup is refused while the result is pending.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level's screen on the layout prefab: the question, the progress bar, the hint, the
/// power-up popup, the tutorial and the result screen. Its buttons report back to the
/// GameplayManager; it registers itself there while it lives, so a null gameplayLayout means
/// "not in a level".
/// </summary>
public class GameplayLayout : MonoBehaviour
{
    /// <summary>
    /// IntermediateCorrect is a right answer that does not end the level: its result shows "Level
    /// N" without "complete", and it shows coins but no hints or donuts.
    /// </summary>
    public enum PuzzleResult {Correct, IntermediateCorrect, Incorrect, TimeUp}

    // Copied from LayoutManager when the layout is selected.
    public float blackoutFadePercentage = 0.65f;
    public float blackoutFadeTime = 0.75f;
    /// <summary>
    /// Here boxScaleTime is the duration of the progress-bar fill, and captionScaleTime is the
    /// delay before that fill starts.
    /// </summary>
    public float boxScaleTime = 0.35f;
    public float symbolScaleTime = 0.35f;
    public float buttonScaleTime = 0.4f;
    public float captionScaleTime = 0.3f;
    public float popupShowTime = 0.45f;
    public float answerScaleTime = 0.25f;

    public TextDuplicator coinsCaption;
    public TextDuplicator hintsCaption;
    public QuestionImageController questionImage;

    public Text levelCaption;
    public Image progressFill;
    public Text progressCaption;

    public Image blackout;

    public GameObject hintPanel;
    public Text hintText;
    public Button hintCloseButton;

    public GameObject popupPanel;
    public Text popupTitle;
    public Text popupText;
    public Button popupConfirmButton;
    public Button popupCancelButton;

    public GameObject tutorialPanel;
    public Text tutorialText;
    public Button tutorialButton;

    public GameObject resultPanel;
    public Text resultTitle;
    public Text resultLevel;
    public Text resultCoins;
    public Text resultHints;
    public Text resultDonuts;
    public Text resultAnswered;
    public Button continueButton;
    public Button reportButton;

    [HideInInspector] public bool isShowingHint;
    [HideInInspector] public bool isShowingPopup;

    private bool _isShowingResult;
    private bool _isShowingTutorial;
    private PuzzleResult _result;
    private PowerupType _popupType;
    /// <summary>
    /// -1 means nothing has been shown yet, so the first SetQuestion never rebuilds the question
    /// objects.
    /// </summary>
    private int _shownQuestion = -1;
    /// <summary>
    /// The running fill is kept so that a new fill or a new question can kill it; otherwise two
    /// tweens would write to the bar at once.
    /// </summary>
    private Tweener _progressTween;

    private void Awake()
    {
        if (GameplayManager.instance != null)
            GameplayManager.instance.gameplayLayout = this;

        Listen(hintCloseButton, OnHintClosePressed);
        Listen(popupConfirmButton, () => OnPopupPressed(true));
        Listen(popupCancelButton, () => OnPopupPressed(false));
        Listen(tutorialButton, OnTutorialPressed);
        Listen(continueButton, OnContinuePressed);
        Listen(reportButton, OnReportPressed);

        // All panels start closed, whatever state the prefab was saved in.
        SetPanel(hintPanel, false);
        SetPanel(popupPanel, false);
        SetPanel(tutorialPanel, false);
        SetPanel(resultPanel, false);
        if (blackout != null)
            blackout.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        var manager = GameplayManager.instance;
        // A newer layout may already have registered itself, so only this object's own
        // registration is cleared.
        if (manager != null && ReferenceEquals(manager.gameplayLayout, this))
            manager.gameplayLayout = null;
    }

    protected static void Listen(Button button, UnityEngine.Events.UnityAction action)
    {
        if (button != null)
            button.onClick.AddListener(action);
    }

    #region Question and progress

    /// <summary>
    /// Shows the question at the given place of the loaded set. Going back to an earlier place
    /// (the set wrapped after skips) rebuilds the question objects, as the controller only keeps
    /// the last few.
    /// </summary>
    public void SetQuestion(Question question, int index, bool instantly)
    {
        var manager = GameplayManager.instance;

        if (questionImage != null)
        {
            // For example, showing index 2 after index 5 destroys every child of Content and
            // rebuilds them from the manager's full question list before showing index 2.
            if (_shownQuestion >= 0 && index < _shownQuestion)
            {
                foreach (Transform child in questionImage.Content)
                    Destroy(child.gameObject);
                questionImage.InitQuestions(manager.questionManager.questions);
            }

            questionImage.SetQuestion(question, index);
            questionImage.ShowQuestion(index, instantly);
        }
        // This is recorded after showing, so the next call compares against the question now on
        // screen.
        _shownQuestion = index;

        if (levelCaption != null)
            levelCaption.text = "Level " + (manager.CurrentLevel + 1);

        if (manager.CurrentSetup != null)
        {
            // The running fill is killed first, or its next frame would overwrite the value that
            // SetProgress sets below.
            if (_progressTween != null)
                _progressTween.Kill();
            SetProgress(manager.answeredQuestions, manager.CurrentSetup.MaxQuestions);
        }
    }

    protected void SetProgress(float done, int max)
    {
        if (progressFill != null)
            progressFill.fillAmount = max > 0 ? done / max : 0;
        if (progressCaption != null)
            progressCaption.text = Mathf.RoundToInt(done) + "/" + max;
    }

    /// <summary>
    /// Fills the bar from one count of right answers to the next, then calls done.
    /// </summary>
    public void ProgressBar(int from, int to, int max, Action done)
    {
        // The bar snaps to from first, so it holds that value during the delay.
        SetProgress(from, max);

        // Without a fill image there is nothing to animate, so the caption jumps to the final
        // count and done runs at once; the caller still continues.
        if (progressFill == null)
        {
            SetProgress(to, max);
            if (done != null)
                done();
            return;
        }

        if (_progressTween != null)
            _progressTween.Kill();
        // For example, going from 3 to 4 of 10 with the default times waits 0.3 s, then fills from
        // 0.3 to 0.4 over 0.35 s. A fill killed by a later call or by SetQuestion never reaches
        // OnComplete, so its done is not called.
        _progressTween = DOTween.To(x => SetProgress(x, max), from, to, boxScaleTime).SetDelay(captionScaleTime).OnComplete(() =>
        {
            if (done != null)
                done();
        });
    }

    #endregion

    #region Hint

    /// <summary>
    /// The time stands still while the hint is read; closing it resumes the timer.
    /// </summary>
    public void ShowHint(string hint)
    {
        if (hintText != null)
            hintText.text = hint;

        isShowingHint = true;
        GameplayManager.instance.timer.Pause();
        SetPanel(hintPanel, true);
    }

    /// <summary>
    /// Only hides the hint; the close button also tells the GameplayManager.
    /// </summary>
    public void HideHint()
    {
        isShowingHint = false;
        SetPanel(hintPanel, false);
    }

    protected void OnHintClosePressed()
    {
        // This ignores a close press when the hint is already closed, such as after
        // ShowResultScreen hid it.
        if (!isShowingHint)
            return;

        HideHint();
        GameplayManager.instance.OnHintHidden();
    }

    #endregion

    #region Power-up popup

    /// <summary>
    /// Asks the player to confirm a power-up with its price. Nothing opens over the tutorial or
    /// the result screen.
    /// </summary>
    public void ShowPopup(PowerupType type)
    {
        if (_isShowingResult || _isShowingTutorial)
            return;

        // The type is stored so that the confirm or cancel press reports the power-up that was
        // shown.
        _popupType = type;

        var powerups = GameplayManager.instance.powerupManager;
        if (popupTitle != null)
            popupTitle.text = PopupTitle(type);
        if (popupText != null)
            popupText.text = PopupText(type, powerups);

        isShowingPopup = true;
        SetPanel(popupPanel, true);
    }

    protected static string PopupTitle(PowerupType type)
    {
        switch (type)
        {
            case PowerupType.Hint: return "Hint";
            case PowerupType.Time: return "Extra time";
            case PowerupType.Skip: return "Skip";
            case PowerupType.Remove: return "Remove answers";
            // A new PowerupType needs a case both here and in PopupText, or opening its popup
            // throws.
            default: throw new ArgumentOutOfRangeException();
        }
    }

    protected static string PopupText(PowerupType type, PowerupManager powerups)
    {
        switch (type)
        {
            // The hint is priced in hints and the others in coins. A cost of 1 reads "1 hint?" and
            // a cost of 2 reads "2 hints?".
            case PowerupType.Hint: return "Show a hint for " + powerups.hintCost + (powerups.hintCost == 1 ? " hint?" : " hints?");
            case PowerupType.Time: return "Get more time for " + powerups.timeCost + " coins?";
            case PowerupType.Skip: return "Skip this question for " + powerups.skipCost + " coins?";
            case PowerupType.Remove: return "Remove two wrong answers for " + powerups.removeCost + " coins?";
            default: throw new ArgumentOutOfRangeException();
        }
    }

    public void HidePopup()
    {
        isShowingPopup = false;
        SetPanel(popupPanel, false);
    }

    protected void OnPopupPressed(bool confirmed)
    {
        // This handler does not close the popup; it stays open until HidePopup is called.
        if (!isShowingPopup)
            return;

        GameplayManager.instance.OnPowerPopupPressed(_popupType, confirmed);
    }

    #endregion

    #region Tutorial

    public void ShowTutorial()
    {
        if (tutorialText != null)
            tutorialText.text = "Tap the right answer before the time runs out. The power-ups below help when you are stuck.";

        _isShowingTutorial = true;
        SetPanel(tutorialPanel, true);
    }

    protected void OnTutorialPressed()
    {
        // This guard keeps a repeated press from reporting the tutorial's end twice.
        if (!_isShowingTutorial)
            return;

        _isShowingTutorial = false;
        SetPanel(tutorialPanel, false);
        GameplayManager.instance.OnTutorialFinished();
    }

    #endregion

    #region Result screen

    /// <summary>
    /// Closes the hint and the popup and locks the answers at once, then shows the result after
    /// the delay; its continue button hands the result back to the GameplayManager.
    /// </summary>
    public void ShowResultScreen(PuzzleResult result, int level, int coins, int hints, int donuts, float delay, int answered)
    {
        _result = result;
        _isShowingResult = true;

        HideHint();
        HidePopup();

        var manager = GameplayManager.instance;
        // The buttons are switched off through interactable directly, not through
        // AnswerButton.state, so each button's state value is left unchanged.
        if (manager.answerButtons != null)
        {
            foreach (var answerButton in manager.answerButtons)
                answerButton.button.interactable = false;
        }

        // The coroutine runs on this object, so destroying the layout during the delay stops the
        // result from appearing.
        StartCoroutine(ShowingResult(result, level, coins, hints, donuts, delay, answered));
    }

    protected IEnumerator ShowingResult(PuzzleResult result, int level, int coins, int hints, int donuts, float delay, int answered)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        var manager = GameplayManager.instance;
        // Correct shows coins, hints and (when above 0) donuts. IntermediateCorrect shows coins
        // only. Incorrect and TimeUp hide all three.
        bool correct = result == PuzzleResult.Correct || result == PuzzleResult.IntermediateCorrect;

        SetText(resultTitle, ResultTitle(result));

        switch (result)
        {
            case PuzzleResult.Correct:
                SetText(resultLevel, "Level " + (level + 1) + " complete");
                break;
            case PuzzleResult.IntermediateCorrect:
                SetText(resultLevel, "Level " + (level + 1));
                break;
            default:
                // A failure names the manager's current level rather than the level argument.
                SetText(resultLevel, "Level " + (manager.CurrentLevel + 1) + " failed");
                break;
        }

        SetText(resultCoins, "Coins: +" + coins);
        SetText(resultHints, "Hints: +" + hints);
        SetText(resultDonuts, "Donuts: " + donuts);
        SetActive(resultCoins, correct);
        SetActive(resultHints, result == PuzzleResult.Correct);
        SetActive(resultDonuts, result == PuzzleResult.Correct && donuts > 0);

        // Without a setup, the total falls back to the answered count, so the label reads
        // "Answered: 4/4".
        int max = manager.CurrentSetup != null ? manager.CurrentSetup.MaxQuestions : answered;
        SetText(resultAnswered, "Answered: " + answered + "/" + max);

        SetPanel(resultPanel, true);
    }

    protected static string ResultTitle(PuzzleResult result)
    {
        switch (result)
        {
            case PuzzleResult.Correct:
            case PuzzleResult.IntermediateCorrect: return "Correct!";
            case PuzzleResult.Incorrect: return "Wrong answer!";
            case PuzzleResult.TimeUp: return "Time's up!";
            default: throw new ArgumentOutOfRangeException();
        }
    }

    protected void OnContinuePressed()
    {
        // The continue press counts only while its result is showing. With no resultPanel set, the
        // press is never reported.
        if (!_isShowingResult || resultPanel == null || !resultPanel.activeSelf)
            return;

        // The flag is cleared before the manager is called, so the manager may show a new result
        // from inside that call.
        _isShowingResult = false;
        SetPanel(resultPanel, false);
        GameplayManager.instance.OnContinueButtonPressed(_result);
    }

    protected void OnReportPressed()
    {
        GameplayManager.instance.OnReportButtonPressed();
    }

    #endregion

    #region Panels

    protected static void SetText(Text label, string text)
    {
        if (label != null)
            label.text = text;
    }

    protected static void SetActive(Text label, bool active)
    {
        if (label != null)
            label.gameObject.SetActive(active);
    }

    /// <summary>
    /// A panel pops in with the popup time; the blackout stays while any panel is open.
    /// </summary>
    protected void SetPanel(GameObject panel, bool show)
    {
        if (panel != null)
        {
            panel.SetActive(show);
            if (show)
            {
                // Each opening restarts from scale zero and pops in with an OutBack overshoot;
                // closing is instant.
                panel.transform.localScale = Vector3.zero;
                panel.transform.DOScale(Vector3.one, popupShowTime).SetEase(Ease.OutBack);
            }
        }

        UpdateBlackout();
    }

    protected bool IsOpen(GameObject panel)
    {
        return panel != null && panel.activeSelf;
    }

    protected void UpdateBlackout()
    {
        if (blackout == null)
            return;

        // The blackout stays while any of the four panels is open. For example, closing the hint
        // while the result is open keeps it.
        bool show = IsOpen(hintPanel) || IsOpen(popupPanel) || IsOpen(tutorialPanel) || IsOpen(resultPanel);
        // With no change there is an early return, so repeated calls do not restart the fade.
        if (show == blackout.gameObject.activeSelf)
            return;

        // Any running fade is stopped first. On showing, alpha restarts from 0 and fades up to
        // blackoutFadePercentage (0.65 by default).
        blackout.DOKill();
        if (show)
        {
            blackout.gameObject.SetActive(true);
            var color = blackout.color;
            color.a = 0;
            blackout.color = color;
            blackout.DOFade(blackoutFadePercentage, blackoutFadeTime);
        }
        else
        {
            blackout.gameObject.SetActive(false);
        }
    }

    #endregion
}
