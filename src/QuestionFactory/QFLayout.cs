using UnityEngine;
using UnityEngine.UI;

namespace QuestionFactory
{
	/// <summary>
	/// One form of the question factory (mobile or Facebook canvas): the fields of a new question.
	/// QFQuestionFactoryController reads and writes them and shows one form at a time.
	/// </summary>
	public class QFLayout : MonoBehaviour
	{
		public InputField QuestionText;
		public InputField CorrectText;
		public InputField Wrong1Text;
		public InputField Wrong2Text;
		public InputField Wrong3Text;
	}
}
