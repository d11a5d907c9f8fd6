/*
 * Runs the question-submission screen. It copies the form into QFQuestionMaster, submits it, and
 * turns the static save and validation events from the question and report masters into messages
 * in the message layout. It also hosts the report panel, forwarding the chosen reason and comment
 * to QFReportMaster along with the current user's id. Handlers are attached in OnEnable and
 * removed in OnDisable, so they react only while this object is active. Show runs Init, which
 * creates a fresh question and resets the panels, before the form is used.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuestionFactory
{
    public class QFQuestionFactoryController : MonoBehaviour
    {
        public QFLayout MobileLayout;
        public QFLayout FBLayout;
    
        public InputField QuestionText;
        public InputField CorrectText;
        public InputField Wrong1Text;
        public InputField Wrong2Text;
        public InputField Wrong3Text;

        /// <summary>
        /// Language sent with the question; Init sets it to the current locale and OnLanguageChange
        /// replaces it.
        /// </summary>
        private string _languageCode;
        
        public QFMessageController MessageLayout;
        public QFLanguageListController LanguagesLayout;
		public QFReportController ReportLayout;
        
        public QFQuestionMaster QuestionMaster;
        public QFReportMaster ReportMaster;

        /// <summary>
        /// Always the mobile layout; the FB layout is only ever switched off, in Init.
        /// </summary>
        public QFLayout CurrentLayout
        {
            get { return MobileLayout; }
        }

        public void Init()
        {
            _languageCode = Singleton<Localization.LocalizationManager>.Instance.Locale;
            // A question must exist before SetModel reads it and before SetParameters writes into
            // it.
            QuestionMaster.InitQuestion();
            SetModel(QuestionMaster.NewQuestion);
            LanguagesLayout.Hide();
            MessageLayout.Hide();
			ReportLayout.Hide();
            // Both layouts are switched off first so that only CurrentLayout ends up active.
            FBLayout.gameObject.SetActive(false);
            MobileLayout.gameObject.SetActive(false);
            CurrentLayout.gameObject.SetActive(true);
        }
        
        public void OnEnable()
        {
            QFLanguageListController.OnLanguageChange += OnLanguageChange;
            QFQuestionMaster.OnSaveError += OnSaveError;
            QFQuestionMaster.OnSaveSuccess += OnSaveSuccess;
            QFQuestionMaster.OnValidateError += OnValidateError;
            QFMessageController.OnConfirm += OnMessageConfirm;
            
			QFReportMaster.OnSaveError += OnReportSaveError;
			QFReportMaster.OnSaveSuccess += OnReportSaveSuccess;
			QFReportMaster.OnValidateError += OnReportValidateError;
			
			QFReportController.OnReasonSelect += OnReportReasonSelect;
			QFReportController.OnClose += OnReportClose;
			QFReportController.OnSubmit += OnReportSubmit;

        }

		public void OnDisable()
		{
			QFLanguageListController.OnLanguageChange -= OnLanguageChange;
			QFQuestionMaster.OnSaveError -= OnSaveError;
			QFQuestionMaster.OnSaveSuccess -= OnSaveSuccess;
			QFQuestionMaster.OnValidateError -= OnValidateError;
			QFMessageController.OnConfirm -= OnMessageConfirm;
			
			QFReportMaster.OnSaveError -= OnReportSaveError;
			QFReportMaster.OnSaveSuccess -= OnReportSaveSuccess;
			QFReportMaster.OnValidateError -= OnReportValidateError;
			
			QFReportController.OnReasonSelect -= OnReportReasonSelect;
			QFReportController.OnClose -= OnReportClose;
			QFReportController.OnSubmit -= OnReportSubmit;
		}

        /// <summary>
        /// Null fields are shown as empty text, so a fresh question with no values clears the form.
        /// </summary>
        public void SetModel(TextQuestion q)
        {
            CurrentLayout.QuestionText.text = q.QuestionText == null ? string.Empty : q.QuestionText;
            CurrentLayout.CorrectText.text = q.CorrectAnswer == null ? string.Empty : q.CorrectAnswer;
            CurrentLayout.Wrong1Text.text = q.WrongAnswer1 == null ? string.Empty : q.WrongAnswer1;
            CurrentLayout.Wrong2Text.text = q.WrongAnswer2 == null ? string.Empty : q.WrongAnswer2;
            CurrentLayout.Wrong3Text.text = q.WrongAnswer3 == null ? string.Empty : q.WrongAnswer3;

        }

        /// <summary>
        /// Reads the form into the question master; the author is the logged-in user's object id,
        /// and an empty id later fails validation with the author error.
        /// </summary>
        public void UpdateModel()
        {
            string text = CurrentLayout.QuestionText.text;
            string correct = CurrentLayout.CorrectText.text;
            string wrong1 = CurrentLayout.Wrong1Text.text;
            string wrong2 = CurrentLayout.Wrong2Text.text;
            string wrong3 = CurrentLayout.Wrong3Text.text;
            string authorId = ParseManager.user.userData.ObjectId;

            QuestionMaster.SetParameters(text,
                correct,
                wrong1,
                wrong2,
                wrong3,
                _languageCode,
                authorId);
        }

		/// <summary>
		/// The message layout is shown before submitting so that the validation error raised
		/// synchronously by SubmitQuestion, or the later save result, has somewhere to appear.
		/// </summary>
		public void OnSubmitButton()
		{
		    UpdateModel();
			MessageLayout.Show();
            QuestionMaster.SubmitQuestion();
		}

		public void OnLanguageButton()
		{
			LanguagesLayout.Show();
			ReportLayout.Hide();
		}
        
        public void OnCloseButton()
        {
            Hide();
        }

        /// <summary>
        /// Hides the ad banner, records the first opening in PlayerPrefs so the map's question
        /// tutorial is hidden only once, then resets the form through Init.
        /// </summary>
        public void Show()
        {
			AdController adController = FindObjectOfType<AdController>();
			if (adController != null)
			{
				adController.HideBanner();
			}
			
            gameObject.SetActive(true);
            if (!PlayerPrefs.HasKey("questionFactoryShown"))
            {
                PlayerPrefs.SetInt("questionFactoryShown", 1);
                MapLogic mapLogic = FindObjectOfType<MapLogic>();
                if (mapLogic != null)
                {
                    mapLogic.HideQuestionTutorial();
                }
            }
            Init();
        }
        
        public void Hide()
        {
			AdController adController = FindObjectOfType<AdController>();
			// The banner returns only when the report panel was not opened from outside and no
			// NoADs purchase is owned.
			if (adController != null && !ReportLayout.External && StoreController.GetItemAmount(PurchaseType.NoADs) == 0)
			{
				adController.ShowBanner();
			}
			
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Opens the screen straight onto the report panel for the given question; Show runs first
        /// because its Init hides the report panel.
        /// </summary>
        public void ReportExternalShow(Question question)
        {
            Show();
			ReportLayout.External = true;
			ReportLayout.Question = question;
			ReportLayout.Show();
			LanguagesLayout.Hide();
        }

        public void OnLanguageChange(string languageCode)
        {
            _languageCode = languageCode;
        }
        
        public void OnSaveError(System.AggregateException error)
        {
			MessageLayout.ShowMessage("qf_message_submit_error", false);
        }

        public void OnSaveSuccess()
        {
			MessageLayout.ShowMessage("qf_message_submit_success", false);
            QuestionMaster.InitQuestion();
            SetModel(QuestionMaster.NewQuestion);
        }
        
        public void OnValidateError(string errorText)
        {
            MessageLayout.ShowMessage(errorText, false);
        }
        
        /// <summary>
        /// After a message is confirmed, an externally opened report panel is closed; its Hide
        /// raises OnClose, which closes this screen through OnReportClose.
        /// </summary>
        public void OnMessageConfirm(int messageType)
        {
            if (ReportLayout.gameObject.activeSelf && ReportLayout.External)
            {
                ReportLayout.Hide();
            }
        }
        
        private void OnReportSaveError(System.AggregateException error)
        {
            MessageLayout.ShowMessage("qf_report_error", false);
        }

        /// <summary>
        /// After a saved report, a new empty report is created and the panel returns to the reason
        /// list, ready for another report.
        /// </summary>
        private void OnReportSaveSuccess()
        {
            MessageLayout.ShowMessage("qf_report_success", false);
            ReportMaster.InitReport();
            ReportLayout.Init();
        }
        
        /// <summary>
        /// Report validation messages pass true, while question messages pass false.
        /// </summary>
        private void OnReportValidateError(string errorText)
        {
            MessageLayout.ShowMessage(errorText, true);
        }

        private void OnReportReasonSelect(string reasonId)
        {
            ReportMaster.SetReason(reasonId);
        }
        
        /// <summary>
        /// Only an externally opened report closes the whole screen; External is cleared after Hide
        /// so that Hide still sees it set and keeps the ad banner off.
        /// </summary>
        private void OnReportClose()
        {
            if (ReportLayout.External)
            {
                Hide();
                ReportLayout.External = false;
            }
        }

        /// <summary>
        /// The question's type and id come from ReportLayout.Question, set in ReportExternalShow;
        /// the reason was stored earlier by OnReportReasonSelect.
        /// </summary>
        private void OnReportSubmit(string commentText)
        {
            string authorId = ParseManager.user.userData.ObjectId;

            ReportMaster.SetParameters(ReportLayout.Question.type.ToString(),
                ReportLayout.Question.id,
                authorId,
                commentText);
            MessageLayout.Show();
            ReportMaster.SubmitReport();
        }
    }
}
