/*
 * Drives the report panel: picking a reason switches from the reason list to the comment view, and
 * reason selection, submit, close and show are announced through static events for the factory
 * controller to act on. External and Question are set by whoever opens the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuestionFactory
{
	public class QFReportController : MonoBehaviour
	{
		#region DELEGATES
		public delegate void OnReasonSelectHandler(string reasonId);
		public static event OnReasonSelectHandler OnReasonSelect;
		
		public delegate void OnSubmitHandler(string commentText);
		public static event OnSubmitHandler OnSubmit;

		public delegate void OnCloseHandler();
		public static event OnCloseHandler OnClose;

		public delegate void OnShowHandler();
		public static event OnShowHandler OnShow;
		#endregion

		public GameObject ReasonsListLayout;
		public GameObject CommentLayout;
		public InputField CommentTextInput;

		[HideInInspector]
		public Question Question;
		private bool _external;

		public bool External
		{
			get
			{
				return _external;
			}
			set
			{
				_external = value;
			}
		}

		private void Start()
		{
			Init();
		}

		/// <summary>
		/// Resets to the reason list with an empty comment; Hide calls it so the next opening
		/// starts fresh.
		/// </summary>
		public void Init()
		{
			CommentLayout.SetActive(false);
			ReasonsListLayout.SetActive(true);
			CommentTextInput.text = string.Empty;
		}

		public void OnItemClick(string reasonId)
		{
			if (OnReasonSelect != null)
			{
				OnReasonSelect(reasonId);
			}

			ReasonsListLayout.SetActive(false);
			CommentLayout.SetActive(true);
		}

		public void OnSubmitButton()
		{
			if (OnSubmit != null)
			{
				OnSubmit(CommentTextInput.text);
			}
		}
		
		public void OnCloseButton()
		{
			Hide();
		}

		public void Show()
		{
			gameObject.SetActive(true);
			if (OnShow != null)
			{
				OnShow();
			}
		}
        
		/// <summary>
		/// Hiding resets the panel and then raises OnClose, which for an externally opened report
		/// also closes the whole factory screen.
		/// </summary>
		public void Hide()
		{
			gameObject.SetActive(false);
			Init();
			if (OnClose != null)
			{
				OnClose();
			}
		}

		public void SetModel(QuestionReport report)
		{
			CommentTextInput.text = string.Empty;
		}
	}
}
