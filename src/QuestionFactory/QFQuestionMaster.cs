/*
 * Holds the question being written, checks that every field is filled, and saves it
 * asynchronously, reporting the outcome through static events that listeners such as the factory
 * controller subscribe to. InitQuestion must be called before SetParameters or SubmitQuestion,
 * since both work on the held question.
 */
using UnityEngine;
using System.Collections;

namespace QuestionFactory
{
	public class QFQuestionMaster : MonoBehaviour
	{
		#region DELEGATES
		public delegate void OnSaveSuccessHandler();
		public static event OnSaveSuccessHandler OnSaveSuccess;
		
		public delegate void OnSaveErrorHandler(System.AggregateException error);
		public static event OnSaveErrorHandler OnSaveError;

		public delegate void OnValidateErrorHandler(string errorText);
		public static event OnValidateErrorHandler OnValidateError;
		#endregion

		private TextQuestion _newQuestion;

		public TextQuestion NewQuestion
		{
			get
			{
				return _newQuestion;
			}
		}

		public void InitQuestion()
		{
			_newQuestion = new TextQuestion();
		}

		public void SetParameters(string text, string correct, string wrong1, string wrong2, string wrong3, string languageCode, string authorId)
		{
			_newQuestion.QuestionText = text;
			_newQuestion.CorrectAnswer = correct;
			_newQuestion.WrongAnswer1 = wrong1;
			_newQuestion.WrongAnswer2 = wrong2;
			_newQuestion.WrongAnswer3 = wrong3;
			_newQuestion.LanguageCode = languageCode;
			_newQuestion.AuthorId = authorId;
		}

		/// <summary>
		/// A validation failure raises OnValidateError at once and nothing is saved; otherwise the
		/// save runs in a coroutine and its result arrives in a later frame.
		/// </summary>
		public void SubmitQuestion()
		{
			if(!Validate())
			{
				return;
			}

			StartCoroutine(SaveQuestionCoroutine());
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, so a question missing both its text
		/// and its answers reports only the question error.
		/// </summary>
		private bool Validate()
		{
			if(string.IsNullOrEmpty(_newQuestion.QuestionText))
			{
				ValidateError("qf_validation_err_question");
				return false;
			}

			if(string.IsNullOrEmpty(_newQuestion.CorrectAnswer)
				|| string.IsNullOrEmpty(_newQuestion.WrongAnswer1)
				|| string.IsNullOrEmpty(_newQuestion.WrongAnswer2)
				|| string.IsNullOrEmpty(_newQuestion.WrongAnswer3))
			{
				ValidateError("qf_validation_err_answer");
				return false;
			}

			if(string.IsNullOrEmpty(_newQuestion.LanguageCode))
			{
				ValidateError("qf_validation_err_language");
				return false;
			}

			if(string.IsNullOrEmpty(_newQuestion.AuthorId))
			{
				ValidateError("qf_validation_err_author");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Polls the save task once per frame so the result events fire from the coroutine on the
		/// main thread; a cancelled task is also reported as an error, with Task.Exception then
		/// null.
		/// </summary>
		private IEnumerator SaveQuestionCoroutine()
		{
			System.Threading.Tasks.Task task = _newQuestion.Save();
			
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
