/*
 * Holds the report being built, with its reason set separately from the other fields, validates it
 * and saves it asynchronously, announcing results through static events. A report is created in
 * Start and again by InitReport after each successful save, so a reason chosen earlier stays on
 * the same object until submission.
 */
using UnityEngine;
using System.Collections;

namespace QuestionFactory
{
	public class QFReportMaster : MonoBehaviour
	{
		#region DELEGATES
		public delegate void OnSaveSuccessHandler();
		public static event OnSaveSuccessHandler OnSaveSuccess;
		
		public delegate void OnSaveErrorHandler(System.AggregateException error);
		public static event OnSaveErrorHandler OnSaveError;

		public delegate void OnValidateErrorHandler(string errorText);
		public static event OnValidateErrorHandler OnValidateError;
		#endregion

		private QuestionReport _newReport;

		public QuestionReport NewReport
		{
			get
			{
				return _newReport;
			}
		}

		private void Start()
		{
			InitReport();
		}

		public void InitReport()
		{
			_newReport = new QuestionReport();
		}

		/// <summary>
		/// Leaves ReasonId untouched, so SetReason may be called before or after this.
		/// </summary>
		public void SetParameters(string questionType, string questionId, string authorId, string commentText)
		{
			_newReport.QuestionType = questionType;
			_newReport.QuestionId = questionId;
			_newReport.AuthorId = authorId;
			_newReport.Comment = commentText;
		}

		public void SetReason(string reasonId)
		{
			_newReport.ReasonId = reasonId;
		}

		public void SubmitReport()
		{
			if(!Validate())
			{
				return;
			}

			StartCoroutine(SaveReportCoroutine());
		}

		/// <summary>
		/// Checks stop at the first missing field in the order type, id, reason, author; the
		/// comment may be empty.
		/// </summary>
		private bool Validate()
		{
			if(string.IsNullOrEmpty(_newReport.QuestionType))
			{
				ValidateError("Question type cannot be empty.");
				return false;
			}

			if(string.IsNullOrEmpty(_newReport.QuestionId))
			{
				ValidateError("Question must be set.");
				return false;
			}

			if(string.IsNullOrEmpty(_newReport.ReasonId))
			{
				ValidateError("Reason is not selected.");
				return false;
			}

			if(string.IsNullOrEmpty(_newReport.AuthorId))
			{
				ValidateError("Report author is not set.");
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Waits for the save frame by frame so result events are raised on the main thread;
		/// faulted and cancelled saves both count as errors.
		/// </summary>
		private IEnumerator SaveReportCoroutine()
		{
			System.Threading.Tasks.Task task = _newReport.Save();
			
			while(!task.IsCompleted)
			{
				yield return null;
			}

			if (task.IsFaulted || task.IsCanceled)
			{
				SaveError(task.Exception);
				yield break;
			}

			SaveSuccess();
		}
		
		private void SaveError(System.AggregateException error)
		{
			if (OnSaveError != null)
			{
				OnSaveError(error);
			}
		}

		private void SaveSuccess()
		{
			if (OnSaveSuccess != null)
			{
				OnSaveSuccess();
			}
		}

		private void ValidateError(string errorText)
		{
			if (OnValidateError != null)
			{
				OnValidateError(errorText);
			}
		}
	}
}
