using UnityEngine;
using UnityEngine.UI;

namespace QuestionFactory
{
	/// <summary>
	/// Message panel of the question factory. Show opens it while a question or report is being
	/// sent; ShowMessage then gives the outcome, and its confirm button closes it and raises
	/// OnConfirm.
	/// </summary>
	public class QFMessageController : MonoBehaviour
	{
		#region DELEGATES
		public delegate void OnConfirmHandler(int messageType);
		public static event OnConfirmHandler OnConfirm;
		#endregion

		/// <summary>
		/// Kinds of message passed with OnConfirm.
		/// </summary>
		public const int LocalizedMessage = 0;
		public const int LiteralMessage = 1;

		public Text MessageText;
		public GameObject WaitingIndicator;
		public Button ConfirmButton;

		private int _messageType = LocalizedMessage;
		private bool _isListening;

		private void Awake()
		{
			Listen();
		}

		private void Listen()
		{
			if (_isListening || ConfirmButton == null)
			{
				return;
			}
			_isListening = true;
			ConfirmButton.onClick.AddListener(OnConfirmButton);
		}

		/// <summary>
		/// Opens the panel in its waiting state, with no message and no confirm button.
		/// </summary>
		public void Show()
		{
			Listen();
			gameObject.SetActive(true);
			MessageText.text = string.Empty;
			SetWaiting(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// A literal message is shown as it is; otherwise the text is a localization key, shown as
		/// the key itself when the table has no entry for it.
		/// </summary>
		public void ShowMessage(string text, bool literal)
		{
			if (!gameObject.activeSelf)
			{
				Show();
			}

			_messageType = literal ? LiteralMessage : LocalizedMessage;
			MessageText.text = literal ? text : Localize(text);
			SetWaiting(false);
		}

		private static string Localize(string key)
		{
			var localization = Singleton<Localization.LocalizationManager>.Instance;
			string text = localization != null && localization.CurrentData != null ? localization.GetLocalizedString(key) : null;
			return string.IsNullOrEmpty(text) ? key : text;
		}

		private void SetWaiting(bool waiting)
		{
			if (WaitingIndicator != null)
			{
				WaitingIndicator.SetActive(waiting);
			}
			if (ConfirmButton != null)
			{
				ConfirmButton.gameObject.SetActive(!waiting);
			}
		}

		public void OnConfirmButton()
		{
			Hide();
			if (OnConfirm != null)
			{
				OnConfirm(_messageType);
			}
		}
	}
}
