/*
 * Builds one UI object per Question from the image or text template under Content, all of them
 * hidden at first, and then shows them one at a time. NextQuestion and ShowQuestion activate the
 * current object and move it to the end of Content. The background and slide animators act on
 * Content's last child, so that move is what makes them pick it up. Showing a question also
 * destroys the object two steps back. SetQuestion hands a Question to the IQuestionImage component
 * on an object. InitQuestions must run before the other calls, because _questions is null until it
 * does.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestionImageController : MonoBehaviour {
    public RectTransform Content;
    public RectTransform TextQuestionTemplate;
    public RectTransform ImageQuestionTemplate;
    public QuestionBackgroundAnimator QuestionBackground;
    public QuestionImageAnimatior QuestionAnimator;

    private RectTransform[] _questions;
    /// <summary>
    /// -1 means nothing has been shown yet, so the first NextQuestion shows index 0.
    /// </summary>
    private int _currentQuestion = -1;

    public void InitQuestions(Question[] questions)
    {
        if (TextQuestionTemplate == null || ImageQuestionTemplate == null)
        {
            throw new System.Exception("Question templates required");
        }

        _currentQuestion = -1;
        _questions = new RectTransform[questions.Length];

        // Objects are built from last to first, so the first question ends up as the last sibling.
        // Names get a 1-based suffix; for example, index 2 of an image question becomes
        // "ImageQuestion3".
        for (int i = questions.Length - 1; i >= 0; i--)
        {
            RectTransform questionObject = InitQuestion(questions[i]);
            questionObject.name += (i + 1);
            _questions[i] = questionObject;

        }
    }

    public void NextQuestion()
    {
        _currentQuestion++;
        // Past the end, the counter is left beyond the array and nothing more is shown.
        if (_currentQuestion >= _questions.Length) //Game is end
        {
            return;
        }

        ShowQuestion(_currentQuestion);
    }

    public void ShowQuestion(int index, bool instantly = false) 
    {
        if (index >= 0 && index < _questions.Length)
        {
            _currentQuestion = index;
        }
        else
        {
            // An out-of-range index only logs an error, and the current question is then shown
            // again under the old index.
            Debug.LogError("Requested index is out of range");
        }
        _questions[_currentQuestion].gameObject.SetActive(true);
        _questions[_currentQuestion].SetAsLastSibling();

        // Destroys the object two steps back; for example, showing 4 destroys 2. Because of the >
        // 0 test, showing 2 does not destroy the first question's object.
        int questionToRemove = _currentQuestion - 2;
        if ( questionToRemove > 0 )
        {
            Destroy( _questions[questionToRemove].gameObject );
            _questions[questionToRemove] = null;
        }

        if (instantly)
        {
            QuestionBackground.UpdateBackgroundInstantly();
        }
        else
        {
            QuestionBackground.UpdateImage();
        }

        QuestionAnimator.AnimateImage();
    }

    RectTransform InitQuestion(Question question)
    {
        RectTransform template = null;
        RectTransform outQuestion = null;
        // Instantiate requred object
        if (question.type == Question.QuestionType.ImageQuestion)
        {
            template = ImageQuestionTemplate;
            outQuestion = Instantiate<RectTransform>(template);
            outQuestion.name = "ImageQuestion";
        }
        else
        {
            template = TextQuestionTemplate;
            outQuestion = Instantiate<RectTransform>(template);
            outQuestion.name = "TextQuestion";
        }

        // Set initial state
        outQuestion.SetParent(Content);
        outQuestion.SetAsLastSibling();
        outQuestion.localScale = Vector3.one;
        // The object starts at StartPivot so that the slide-in begins from there.
        QuestionAnimator.SetInitialPosition(outQuestion);
        outQuestion.gameObject.SetActive(false);

        // Init question
        var controller = outQuestion.GetComponent<IQuestionImage>();
        // Every template must carry a component implementing IQuestionImage.
        controller.Init();
        return outQuestion;
    }

    public void SetQuestion(Question question, int index = -1)
    {
        if (index < 0)
        {
            // A negative index targets the question currently shown.
            index = _currentQuestion;
        }

        var controller = _questions[index].GetComponent<IQuestionImage>();
        if (controller == null)
        {
            throw new System.Exception("Question image object required to have component implementing IQuestionImage interface");
        }

        controller.SetQuestion(question);
    }
}
