/// <summary>
/// The component of a question template that shows a question: Init clears it when the template
/// is instantiated, SetQuestion shows the given question.
/// </summary>
public interface IQuestionImage
{
	void Init();
	void SetQuestion(Question question);
}
