/*
 * Wraps a Parse object of class QuestionReport, exposing its fields as string properties under
 * fixed keys and saving it through the Parse SDK.
 */
using Parse;
using System.Threading.Tasks;

namespace QuestionFactory
{
	public class QuestionReport
	{
		private ParseObject _parseObject;
		
		public QuestionReport()
		{
			_parseObject = new ParseObject("QuestionReport");
		}
		
		public string QuestionType
		{
			get
			{
				return GetValue<string>("questionType");
			}
			set
			{
				_parseObject["questionType"] = value;
			}
		}
		
		public string QuestionId
		{
			get
			{
				return GetValue<string>("questionId");
			}
			set
			{
				_parseObject["questionId"] = value;
			}
		}
		
		public string AuthorId
		{
			get
			{
				return GetValue<string>("authorId");
			}
			set
			{
				_parseObject["authorId"] = value;
			}
		}
		
		public string Comment
		{
			get
			{
				return GetValue<string>("comment");
			}
			set
			{
				_parseObject["comment"] = value;
			}
		}
		
		public string ReasonId
		{
			get
			{
				return GetValue<string>("reasonId");
			}
			set
			{
				_parseObject["reasonId"] = value;
			}
		}

		/// <summary>
		/// Returns default(T), which is null for strings, when the key has never been set, so a new
		/// report reads as all nulls and fails validation on the first check.
		/// </summary>
		private T GetValue<T>(string key)
		{
			T value = default(T);
			_parseObject.TryGetValue(key, out value);
			return value;
		}

		/// <summary>
		/// Saving is asynchronous; callers poll the returned task.
		/// </summary>
		public Task Save()
		{
			return _parseObject.SaveAsync();
		}
	}
}
