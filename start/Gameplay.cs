/*
 * Sets up a level from code. Setup fills a GameplayManager with fixed level bands, reward and
 * timing values, and fills a LayoutManager with screen layouts and animation times. Each layout's
 * prefab is built by LayoutPrefab through the Ui helpers. Those helpers create each child object
 * and store it in a field of the component that will use it, such as GameplayLayout,
 * PowerupManager or QuestionImageController. QuestionFactory builds the question-writing screen in
 * the same way, with its forms, language list, report and message panels, under a given parent. It
 * returns that screen inactive.
 */
using System.Collections.Generic;
using Localization;
using QuestionFactory;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>The level's screen: the layouts, the question views, the level bands; the question factory.</summary>
public static class Gameplay
{
	/// <summary>Sets what the inspector set on GameplayManager and LayoutManager.</summary>
	public static void Setup(GameplayManager gameplay, LayoutManager layouts)
	{
		// The level bands: few questions on the first levels, more and better paid further on.
		gameplay.GameplaySets = new List<GameplaySetup>
		{
			Band("Warm-up", 0, 2, 2, 1, 3, 1),
			Band("Easy", 3, 9, 2, 2, 3, 1),
			Band("Medium", 10, 39, 3, 2, 4, 1),
			Band("Hard", 40, 99, 4, 2, 5, 2),
			Band("Expert", 100, 167, 4, 3, 6, 2),
		};
		// Band also gives every band a TimePerQuestion of 30. If you change this manager-wide
		// value, change the per-band one too, or the two will differ.
		gameplay.timePerQuestion = 30;
		gameplay.resultScreenDelay = 0.35f;
		gameplay.CoinBonus = 5;
		gameplay.HintBonus = 3;
		gameplay.OnRollForCoinBonus = 1;
		gameplay.OnRollForHintBonus = 3;

		// A layout for tall (16:9) and for short (4:3) screens, each with its challenge (timer) twin.
		layouts.layouts = new[]
		{
			new Layout { aspect = 16f / 9f, popupScale = 1f, layoutPrefab = LayoutPrefab("GameplayLayoutTall") },
			new Layout { aspect = 4f / 3f, popupScale = 0.85f, layoutPrefab = LayoutPrefab("GameplayLayoutShort") },
		};
		layouts.layoutsTimer = new[]
		{
			new Layout { aspect = 16f / 9f, popupScale = 1f, layoutPrefab = LayoutPrefab("GameplayLayoutTallTimer") },
			new Layout { aspect = 4f / 3f, popupScale = 0.85f, layoutPrefab = LayoutPrefab("GameplayLayoutShortTimer") },
		};
		// The defaults are the first entry of each array, which is the 16:9 layout. These lines
		// must come after the arrays are assigned, because they index into them.
		layouts.defaultLayout = layouts.layouts[0];
		layouts.defaultLayoutTimer = layouts.layoutsTimer[0];
		layouts.blackoutFadePercentage = 0.65f;
		layouts.blackoutFadeTime = 0.75f;
		layouts.boxScaleTime = 0.35f;
		layouts.symbolScaleTime = 0.35f;
		layouts.buttonScaleTime = 0.4f;
		layouts.captionScaleTime = 0.3f;
		layouts.popupShowTime = 0.45f;
		layouts.answerScaleTime = 0.25f;
		// Only fills the camera when none is set, so a camera already assigned is kept.
		// Camera.main can itself be null if no enabled camera has the MainCamera tag.
		if (layouts.mainCamera == null) layouts.mainCamera = Camera.main;
	}

	/// <summary>
	/// The coin rewards scale from minCoins. For the Hard band, 2 gives 2, 4 and 6. The level
	/// ranges passed in Setup leave no gap: each band starts one above the previous end (2→3, 9→10,
	/// 39→40, 99→100), covering 0 to 167.
	/// </summary>
	static GameplaySetup Band(string name, int from, int to, int images, int texts, int minCoins, int hints)
	{
		return new GameplaySetup
		{
			Name = name, FromLevel = from, ToLevel = to, ImageQuestionCount = images, TextQuestionCount = texts, TimePerQuestion = 30,
			MinCoinsReward = minCoins, MedCoinsReward = minCoins * 2, MaxCoinsReward = minCoins * 3,
			MinCoinsTime = 0, MedCoinsTime = 20, MaxCoinsTime = 25, SolveOnRollForHint = 3, HintReward = hints,
		};
	}

	/// <summary>The level's screen: its canvas with the GameplayLayout, the top bar (level, coins,
	/// hints, timer, progress), the question, the answers, the power-ups and the panels.</summary>
	static GameObject LayoutPrefab(string name)
	{
		return Ui.Prefab(name, go =>
		{
			Ui.Add<Canvas>(go);
			go.AddComponent<GraphicRaycaster>();
			var t = go.transform;
			// Each step below creates a child under the layout object t and keeps a reference to
			// it in a GameplayLayout field.
			Ui.Add<GameplayLayout>(go, l =>
			{
				// The background is added first. UI siblings draw in order, so everything added
				// after it draws on top of it.
				Ui.Add<Image>(t, "Background", i => i.sprite = Ui.Sprite("gameplay_background"));
				var top = Ui.Go("TopBar", t).transform;
				l.levelCaption = Ui.Label(top, "LevelCaption", "Level 1");
				l.coinsCaption = Counter(top, "Coins");
				l.hintsCaption = Counter(top, "Hints");
				Ui.Add<Timer>(top, "Timer", timer =>
				{
					timer.caption = Ui.Label(timer.transform, "TimeCaption", "30");
					timer.questionCaption = Ui.Label(timer.transform, "QuestionCaption", "1/3");
				});
				var progress = Ui.Go("Progress", top).transform;
				// A horizontal Filled image with fillAmount 0 starts as an empty bar. A fillAmount
				// of 0.5 shows half its width.
				l.progressFill = Ui.Add<Image>(progress, "ProgressFill", i => { i.type = Image.Type.Filled; i.fillMethod = Image.FillMethod.Horizontal; i.fillAmount = 0; });
				l.progressCaption = Ui.Label(progress, "ProgressCaption", "0/3");

				l.questionImage = QuestionView(t);

				var answers = Ui.Go("Answers", t).transform;
				// Builds four answer buttons, Answer1 to Answer4, whose AnswerButton index runs
				// from 0 to 3.
				for (int i = 0; i < 4; i++)
				{
					var button = Ui.Button(answers, "Answer" + (i + 1), "", null);
					// GetComponentInChildren returns the first Text found, searching the button
					// itself before its children. So the caption must be the first Text under the
					// button.
					var caption = button.GetComponentInChildren<Text>();
					// This is a copy for each pass, because the loop variable i is shared by all
					// passes. Without it, a callback that runs after the loop would read 4 instead
					// of 0 to 3.
					int index = i;
					Ui.Add<AnswerButton>(button.gameObject, a => { a.index = index; a.button = button; a.caption = caption; });
				}

				Ui.Add<PowerupManager>(t, "Powerups", p =>
				{
					p.hintCost = 1;
					p.timeCost = 10;
					p.skipCost = 25;
					p.removeCost = 60;
					p.HintIcon = Ui.Sprite("powerup_hint");
					p.TimeIcon = Ui.Sprite("powerup_time");
					p.SkipIcon = Ui.Sprite("powerup_skip");
					p.RemoveIcon = Ui.Sprite("powerup_remove");
					// The costs and icons are assigned above first, because Powerup reads them
					// into the icon image and price label at build time. Changing a cost later
					// does not change its label.
					p.hintButton = Powerup(p.transform, "HintPowerup", "Hint", "powerup_hint", p.HintIcon, p.hintCost, p.OnHintPowerupPressed);
					p.timeButton = Powerup(p.transform, "TimePowerup", "Time", "powerup_time", p.TimeIcon, p.timeCost, p.OnTimePowerupPressed);
					p.skipButton = Powerup(p.transform, "SkipPowerup", "Skip", "powerup_skip", p.SkipIcon, p.skipCost, p.OnSkipPowerupPressed);
					p.removeButton = Powerup(p.transform, "RemovePowerup", "Remove", "powerup_remove", p.RemoveIcon, p.removeCost, p.OnRemovePowerupPressed);
				});

				// The panels over a blackout; GameplayLayout wires their buttons and hides them in Awake.
				l.blackout = Ui.Add<Image>(t, "Blackout", i => i.color = new Color(0, 0, 0, 0));
				l.hintPanel = Ui.Go("HintPanel", t);
				Ui.Label(l.hintPanel.transform, "HintTitle", "Hint", "hint");
				l.hintText = Ui.Label(l.hintPanel.transform, "HintText", "");
				l.hintCloseButton = Ui.Button(l.hintPanel.transform, "HintCloseButton", "Close", null, "close");

				l.popupPanel = Ui.Go("PopupPanel", t);
				l.popupTitle = Ui.Label(l.popupPanel.transform, "PopupTitle", "");
				l.popupText = Ui.Label(l.popupPanel.transform, "PopupText", "");
				l.popupConfirmButton = Ui.Button(l.popupPanel.transform, "PopupConfirmButton", "OK", null, "ok");
				l.popupCancelButton = Ui.Button(l.popupPanel.transform, "PopupCancelButton", "Cancel", null, "cancel");

				l.tutorialPanel = Ui.Go("TutorialPanel", t);
				l.tutorialText = Ui.Label(l.tutorialPanel.transform, "TutorialText", "");
				l.tutorialButton = Ui.Button(l.tutorialPanel.transform, "TutorialButton", "Got it", null, "got_it");

				l.resultPanel = Ui.Go("ResultPanel", t);
				var r = l.resultPanel.transform;
				l.resultTitle = Ui.Label(r, "ResultTitle", "");
				l.resultLevel = Ui.Label(r, "ResultLevel", "");
				l.resultCoins = Ui.Label(r, "ResultCoins", "");
				l.resultHints = Ui.Label(r, "ResultHints", "");
				l.resultDonuts = Ui.Label(r, "ResultDonuts", "");
				l.resultAnswered = Ui.Label(r, "ResultAnswered", "");
				l.continueButton = Ui.Button(r, "ContinueButton", "Continue", null, "continue");
				l.reportButton = Ui.Button(r, "ReportButton", "Report question", null, "report_question");
			});
		});
	}

	/// <summary>A coin or hint counter: an icon and the label the store writes to.</summary>
	static TextDuplicator Counter(Transform parent, string name)
	{
		return Ui.Add<TextDuplicator>(parent, name, d =>
		{
			// The icon sprite is named after the counter in lower case: "Coins" gives "coins" and
			// "Hints" gives "hints".
			Ui.Add<Image>(d.transform, name + "Icon", i => i.sprite = Ui.Sprite(name.ToLowerInvariant()));
			Ui.Label(d.transform, name + "Label", "0");
		});
	}

	/// <summary>A power-up button in its own slot: PowerupManager greys the slot's images.</summary>
	static Button Powerup(Transform parent, string name, string caption, string stringId, Sprite icon, int cost, UnityAction press)
	{
		// Wraps the button in its own slot object, so the button, icon and price sit together
		// under one parent.
		var slot = Ui.Go(name + "Slot", parent).transform;
		var button = Ui.Button(slot, name, caption, press, stringId);
		Ui.Add<Image>(button.transform, "Icon", i => i.sprite = icon);
		Ui.Label(button.transform, "Price", cost.ToString());
		return button;
	}

	/// <summary>The question area: the question objects slide into Content from the two templates,
	/// and the background follows the width of the one shown.</summary>
	static QuestionImageController QuestionView(Transform parent)
	{
		return Ui.Add<QuestionImageController>(parent, "QuestionImage", q =>
		{
			// The cast needs Ui.Go to give the object a RectTransform. A plain Transform would
			// throw InvalidCastException here.
			q.Content = (RectTransform)Ui.Go("Content", q.transform).transform;
			q.QuestionBackground = Ui.Add<QuestionBackgroundAnimator>(q.transform, "QuestionBackground", b =>
			{
				b.gameObject.AddComponent<Image>().sprite = Ui.Sprite("question_background");
				b.Content = q.Content;
				b.AnimationDuration = 0.35f;
			});
			// Moving the background to the first child makes it draw behind Content and both
			// templates.
			q.QuestionBackground.transform.SetAsFirstSibling();
			// The animator sits on the question object itself and shares Content and the 0.35
			// second duration with the background animator.
			q.QuestionAnimator = Ui.Add<QuestionImageAnimatior>(q.gameObject, a => { a.Content = q.Content; a.AnimationDuration = 0.35f; });

			var text = Ui.Add<TextQuestionView>(q.transform, "TextQuestionTemplate", v =>
			{
				v.QuestionText = Ui.Label(v.transform, "QuestionText", "");
				v.AuthorText = Ui.Label(v.transform, "AuthorText", "");
				v.AuthorPicture = Ui.Add<Image>(v.transform, "AuthorPicture");
			});
			q.TextQuestionTemplate = (RectTransform)text.transform;
			var image = Ui.Add<ImageQuestion>(q.transform, "ImageQuestionTemplate", v => v.QuestionImage = Ui.Add<Image>(v.transform, "Picture"));
			q.ImageQuestionTemplate = (RectTransform)image.transform;
			// Both templates get the same 900 by 600 size and are hidden, so they never show as
			// questions themselves.
			foreach (var template in new[] { q.TextQuestionTemplate, q.ImageQuestionTemplate })
			{
				template.sizeDelta = new Vector2(900, 600);
				template.gameObject.SetActive(false);
			}
		});
	}

	/// <summary>The question factory's screen under the canvas: the question form, the language list,
	/// the message and the report panels, and the masters that save; it starts hidden.</summary>
	public static QFQuestionFactoryController QuestionFactory(Transform parent)
	{
		var qf = Ui.Add<QFQuestionFactoryController>(parent, "QuestionFactory", f =>
		{
			var t = f.transform;
			Ui.Add<Image>(t, "Background", i => i.sprite = Ui.Sprite("question_factory_background"));
			f.QuestionMaster = Ui.Add<QFQuestionMaster>(t, "QuestionMaster");
			f.ReportMaster = Ui.Add<QFReportMaster>(t, "ReportMaster");
			// Both forms are built from the same Form builder. The prefix keeps their children's
			// names apart: "QuestionInput" on the mobile form and "FBQuestionInput" on the other.
			// The FB form is then hidden.
			f.MobileLayout = Form(t, "MobileLayout", "", f);
			f.FBLayout = Form(t, "FBLayout", "FB", f);
			f.FBLayout.gameObject.SetActive(false);
			// Its own fields name the form's, as the controller only reads the current form.
			f.QuestionText = f.MobileLayout.QuestionText;
			f.CorrectText = f.MobileLayout.CorrectText;
			f.Wrong1Text = f.MobileLayout.Wrong1Text;
			f.Wrong2Text = f.MobileLayout.Wrong2Text;
			f.Wrong3Text = f.MobileLayout.Wrong3Text;
			Ui.Button(t, "FactoryCloseButton", "Close", f.OnCloseButton, "close");

			f.LanguagesLayout = Ui.Add<QFLanguageListController>(t, "LanguagesLayout", l =>
			{
				Ui.Label(l.transform, "LanguagesTitle", "Language of the question", "qf_language_title");
				// The language items are placed under the scroll view's content, so the list
				// scrolls. The template item is hidden once it is built.
				l.Content = Ui.Add<ScrollRect>(l.transform, "LanguageList").content;
				l.ItemTemplate = Ui.Button(l.Content, "LanguageItem", "", null);
				l.ItemTemplate.gameObject.SetActive(false);
				l.CloseButton = Ui.Button(l.transform, "LanguagesCloseButton", "Close", null, "close");
			});

			f.ReportLayout = Ui.Add<QFReportController>(t, "ReportLayout", r =>
			{
				Ui.Label(r.transform, "ReportTitle", "Report this question", "qf_report_title");
				r.ReasonsListLayout = Ui.Go("ReasonsList", r.transform);
				var reasons = r.ReasonsListLayout.transform;
				// Each reason button passes its own fixed key to OnItemClick: "wrong_answer",
				// "spelling", "offensive" or "other".
				Ui.Button(reasons, "ReasonWrongAnswer", "The answer is wrong", () => r.OnItemClick("wrong_answer"), "qf_reason_wrong_answer");
				Ui.Button(reasons, "ReasonSpelling", "Spelling mistake", () => r.OnItemClick("spelling"), "qf_reason_spelling");
				Ui.Button(reasons, "ReasonOffensive", "Offensive content", () => r.OnItemClick("offensive"), "qf_reason_offensive");
				Ui.Button(reasons, "ReasonOther", "Other", () => r.OnItemClick("other"), "qf_reason_other");
				r.CommentLayout = Ui.Go("CommentLayout", r.transform);
				r.CommentTextInput = Input(r.CommentLayout.transform, "CommentInput", "Comment (optional)", "qf_report_comment");
				Ui.Button(r.transform, "ReportSubmitButton", "Send report", r.OnSubmitButton, "qf_report_submit");
				Ui.Button(r.transform, "ReportCloseButton", "Close", r.OnCloseButton, "close");
			});

			f.MessageLayout = Ui.Add<QFMessageController>(t, "MessageLayout", m =>
			{
				m.MessageText = Ui.Label(m.transform, "MessageText", "");
				// Only the GameObject is kept, so the controller can show or hide the indicator as
				// a whole.
				m.WaitingIndicator = Ui.Label(m.transform, "WaitingIndicator", "Sending...", "qf_sending").gameObject;
				m.ConfirmButton = Ui.Button(m.transform, "MessageConfirmButton", "OK", null, "ok");
			});
		});
		// The screen is hidden only after every child and field is in place, and it is returned
		// hidden.
		qf.gameObject.SetActive(false);
		return qf;
	}

	/// <summary>One form of the question factory: the question, the right and three wrong answers,
	/// the language and submit buttons.</summary>
	static QFLayout Form(Transform parent, string name, string prefix, QFQuestionFactoryController qf)
	{
		// Both forms bind their language and submit buttons to the handlers of the same
		// controller, so either form submits through qf.
		return Ui.Add<QFLayout>(parent, name, l =>
		{
			Ui.Label(l.transform, prefix + "FormTitle", "Write your own question", "qf_title");
			l.QuestionText = Input(l.transform, prefix + "QuestionInput", "Your question", "qf_question");
			l.CorrectText = Input(l.transform, prefix + "CorrectInput", "Correct answer", "qf_correct_answer");
			l.Wrong1Text = Input(l.transform, prefix + "Wrong1Input", "Wrong answer 1", "qf_wrong_answer_1");
			l.Wrong2Text = Input(l.transform, prefix + "Wrong2Input", "Wrong answer 2", "qf_wrong_answer_2");
			l.Wrong3Text = Input(l.transform, prefix + "Wrong3Input", "Wrong answer 3", "qf_wrong_answer_3");
			Ui.Button(l.transform, prefix + "QuestionLanguageButton", "Language", qf.OnLanguageButton, "qf_language");
			Ui.Button(l.transform, prefix + "SubmitQuestionButton", "Submit", qf.OnSubmitButton, "qf_submit");
		});
	}

	/// <summary>An input field with a localized placeholder.</summary>
	static InputField Input(Transform parent, string name, string placeholder, string stringId)
	{
		return Ui.Add<InputField>(parent, name, i =>
		{
			// Ui.Add must have given the InputField a placeholder that is a Text. A null
			// placeholder fails on the next line, and any other Graphic type fails on this cast.
			var text = (Text)i.placeholder;
			text.text = placeholder;
			// The literal placeholder stays as the text set on the Text. The string id goes to a
			// LocalizedText added to the same object.
			text.gameObject.AddComponent<LocalizedText>().StringId = stringId;
		});
	}
}
