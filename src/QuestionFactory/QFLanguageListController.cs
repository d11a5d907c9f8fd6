using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace QuestionFactory
{
	/// <summary>
	/// Language list of the question factory: a row for each language the game has; picking one
	/// raises OnLanguageChange with its code and closes the list.
	/// </summary>
	public class QFLanguageListController : MonoBehaviour
	{
		#region DELEGATES
		public delegate void OnLanguageChangeHandler(string languageCode);
		public static event OnLanguageChangeHandler OnLanguageChange;
		#endregion

		/// <summary>
		/// Each row is a copy of the template under Content (or this object), named after the
		/// language code, its Text showing the language's title.
		/// </summary>
		public Transform Content;
		public Button ItemTemplate;
		public Button CloseButton;

		private readonly List<GameObject> _rows = new List<GameObject>();
		private bool _isListening;

		private void Awake()
		{
			Listen();
		}

		private void Listen()
		{
			if (_isListening || CloseButton == null)
			{
				return;
			}
			_isListening = true;
			CloseButton.onClick.AddListener(Hide);
		}

		public void Show()
		{
			Listen();
			gameObject.SetActive(true);
			BuildRows();
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		private void BuildRows()
		{
			foreach (var row in _rows)
			{
				Destroy(row);
			}
			_rows.Clear();

			Transform parent = Content != null ? Content : transform;
			ItemTemplate.gameObject.SetActive(false);
			foreach (var language in Singleton<LocalizationManager>.Instance.LanguagesList)
			{
				string code = language.Code;
				Button item = Instantiate(ItemTemplate, parent);
				item.gameObject.name = code;
				item.gameObject.SetActive(true);

				Text caption = item.GetComponentInChildren<Text>(true);
				if (caption != null)
				{
					caption.text = language.Title;
				}
				item.onClick.AddListener(() => OnItemClick(code));
				_rows.Add(item.gameObject);
			}
		}

		public void OnItemClick(string languageCode)
		{
			if (OnLanguageChange != null)
			{
				OnLanguageChange(languageCode);
			}
			Hide();
		}
	}
}
