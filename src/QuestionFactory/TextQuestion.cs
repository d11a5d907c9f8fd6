/*
 * Wraps a Parse object of class TextQuestion so that the question text, one correct and three
 * wrong answers, the language and the author are read and written as string properties under fixed
 * keys. A new instance starts with no keys set, so every getter returns null until a value is
 * assigned, and Save sends the object through the Parse SDK.
 */
using Parse;
using System.Threading.Tasks;

namespace QuestionFactory
{
    public class TextQuestion
    {
        private ParseObject _parseObject;

        public TextQuestion()
        {
			_parseObject = new ParseObject("TextQuestion");
        }
        
        /// <summary>
        /// Stored under the key "text", not under the property name.
        /// </summary>
        public string QuestionText
        {
            get
            {
                return GetValue<string>("text");
            }
            set
            {
                _parseObject["text"] = value;
            }
        }

        public string CorrectAnswer
        {
            get
            {
                return GetValue<string>("correct");
            }
            set
            {
                _parseObject["correct"] = value;
            }
        }

        public string WrongAnswer1
        {
            get
            {
                return GetValue<string>("wrong1");
            }
            set
            {
                _parseObject["wrong1"] = value;
            }
        }

        public string WrongAnswer2
        {
            get
            {
                return GetValue<string>("wrong2");
            }
            set
            {
                _parseObject["wrong2"] = value;
            }
        }

        public string WrongAnswer3
        {
            get
            {
                return GetValue<string>("wrong3");
            }
            set
            {
                _parseObject["wrong3"] = value;
            }
        }

        public string LanguageCode
        {
            get
            {
                return GetValue<string>("languageCode");
            }
            set
            {
                _parseObject["languageCode"] = value;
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

        /// <summary>
        /// Missing keys give default(T), so a fresh question reads as all nulls, which SetModel
        /// shows as empty fields.
        /// </summary>
        private T GetValue<T>(string key)
        {
            T value = default(T);
            _parseObject.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Returns the Parse save task without waiting; QFQuestionMaster polls it in a coroutine.
        /// </summary>
        public Task Save()
        {
            return _parseObject.SaveAsync();
        }
    }
}
