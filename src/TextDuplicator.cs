using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label drawn by more than one Text (the text and its shadow or outline copies, for example):
/// setting text writes it to every Text under this object, inactive ones included.
/// </summary>
public class TextDuplicator : MonoBehaviour
{
	private string _text;

	/// <summary>
	/// The last text set; before the first set, the text of the first Text under this object.
	/// </summary>
	public string text
	{
		get
		{
			if (_text == null)
			{
				Text label = GetComponentInChildren<Text>(true);
				return label != null ? label.text : string.Empty;
			}
			return _text;
		}
		set
		{
			_text = value ?? string.Empty;
			foreach (Text label in GetComponentsInChildren<Text>(true))
			{
				label.text = _text;
			}
		}
	}
}
