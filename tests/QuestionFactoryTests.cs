/*
 * Two tests check player-sent content. One writes a question in the question factory and reports
 * the lost level's question, then reads the stored TextQuestion and QuestionReport rows back. The
 * other checks that an incomplete question and a report without a reason are refused and that no
 * row is written. Both lose level 0 with the same LostLevel taps, so the result screen with its
 * report button is open when the report steps start.
 */
using System.Linq;
using Xunit;

public class QuestionFactoryTests
{
	/// <summary>From the map into level 0, past the tutorial, a wrong answer: the result screen with its report button.</summary>
	static readonly string[] LostLevel = { "tap PlayerCar/Root/Car/CarImage", "wait 5", "tap TutorialButton", "tap Answer1", "wait 3" };

	[Fact]
	public void AWrittenQuestionAndAReportedQuestionAreStoredWithTheirAuthor()
	{
		using (var game = new Game())
		{
			// The question is given German as its language before sending; the run then goes on
			// from the map into level 0 and reports that question.
			string output = game.Run(Game.NewGuest.Concat(new[]
			{
				"tap QuestionFactoryButton",
				"type QuestionInput What is two plus two?", "type CorrectInput Four",
				"type Wrong1Input Three", "type Wrong2Input Five", "type Wrong3Input Six",
				"tap QuestionLanguageButton", "tap LanguagesLayout/LanguageList/Content/de",
				"tap SubmitQuestionButton", "wait 1", "screen", "tap MessageConfirmButton", "tap FactoryCloseButton",
			}).Concat(LostLevel).Concat(new[]
			{
				"tap ReportButton", "tap ReasonSpelling", "type CommentInput Spelt wrong", "tap ReportSubmitButton", "wait 1", "screen",
			}).ToArray());
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			// The author is the objectId the server gave the Tester row; both stored rows must
			// carry it.
			string author = (string)game.Rows("PlayerData").Single(r => (string)r["playerName"] == "Tester")["objectId"];

			Assert.Contains("MessageText \"Thank you! Your question was sent.\"", screens[0]);
			var question = Assert.Single(game.Rows("TextQuestion"), r => (string)r["text"] == "What is two plus two?");
			// The fields are compared one by one, in order, so the wrong answers must be stored in
			// the order they were typed.
			Assert.Equal(new[] { "Four", "Three", "Five", "Six", "de", author },
				new[] { "correct", "wrong1", "wrong2", "wrong3", "languageCode", "authorId" }.Select(k => (string)question[k]));

			Assert.Contains("MessageText \"Thank you! Your report was sent.\"", screens[1]);
			var report = Assert.Single(game.Rows("QuestionReport"));
			Assert.Equal("ImageQuestion", (string)report["questionType"]);
			// The report must name an existing ImageQuestion row, the kind of question that level
			// 0 asked.
			Assert.Contains((string)report["questionId"], game.Rows("ImageQuestion").Select(r => (string)r["objectId"]));
			Assert.Equal(new[] { author, "spelling", "Spelt wrong" }, new[] { "authorId", "reasonId", "comment" }.Select(k => (string)report[k]));
		}
	}

	[Fact]
	public void AQuestionWithAnEmptyFieldAndAReportWithoutAReasonAreRefused()
	{
		using (var game = new Game())
		{
			// The first submit has every field empty; the second leaves only Wrong2Input empty.
			string output = game.Run(Game.NewGuest.Concat(new[]
			{
				"tap QuestionFactoryButton", "tap SubmitQuestionButton", "screen", "tap MessageConfirmButton",
				"type QuestionInput What is two plus two?", "type CorrectInput Four", "type Wrong1Input Three", "type Wrong3Input Six",
				"tap SubmitQuestionButton", "wait 1", "screen", "tap MessageConfirmButton", "tap FactoryCloseButton",
			}).Concat(LostLevel).Concat(new[] { "tap ReportButton", "tap ReportSubmitButton", "wait 1", "screen" }).ToArray());
			var screens = output.Split("> screen\n").Skip(1).ToArray();
			string author = (string)game.Rows("PlayerData").Single(r => (string)r["playerName"] == "Tester")["objectId"];

			Assert.Contains("MessageText \"Please write a question.\"", screens[0]);
			Assert.Contains("MessageText \"Please fill in all answers.\"", screens[1]);
			// No TextQuestion row by this author shows that neither refused submit reached the
			// server.
			Assert.DoesNotContain(game.Rows("TextQuestion"), r => (string)r["authorId"] == author);
			Assert.Contains("MessageText \"Reason is not selected.\"", screens[2]);
			Assert.Contains("MessageConfirmButton [button]", screens[2]);
			// A report without a reason writes nothing, so the table stays empty.
			Assert.Empty(game.Rows("QuestionReport"));
		}
	}
}
