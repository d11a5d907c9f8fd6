using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Plays the game through its start program, as a player does on the console device: each run
/// starts it afresh on this game's GAME_DATA folder and types the commands; later runs are the
/// player coming back.
/// </summary>
public sealed class Game : IDisposable
{
	public readonly string Data = Directory.CreateTempSubdirectory("game-test-").FullName;

	/// <summary>A first launch as a guest, up to the guest form with a country and an avatar chosen.</summary>
	public static readonly string[] GuestForm =
	{
		"wait 6", "tap GuestButton", "wait 2", "tap FlagItem(Clone)#3", "tap PlayAsGuestFlagsPopup/Root/ConfirmButton",
		"tap MaleAvatar", "tap AvatarItem(Clone)#2", "tap PlayAsGuestAvatarsPopup/Root/ConfirmButton",
	};

	/// <summary>The guest named Tester signs up and the game shows the map.</summary>
	public static readonly string[] NewGuest = GuestForm.Concat(new[] { "type NicknameInput Tester", "tap PlayAsGuestPopup/Root/Buttons/ConfirmButton", "wait 20" }).ToArray();

	/// <summary>Market product ids that the test pays for (once each) in the next runs.</summary>
	public string[] Paid = { };

	/// <summary>Runs the commands, then quit; returns what the program printed.</summary>
	public string Run(params string[] commands)
	{
		var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, Paid.Length > 0 ? "Game.Tests.dll" : "Start.dll"));
		foreach (string productId in Paid) start.ArgumentList.Add(productId);
		start.Environment["GAME_DATA"] = Data;
		using (var process = Process.Start(start))
		{
			var error = process.StandardError.ReadToEndAsync();
			var printed = new StringBuilder();
			var output = Task.Run(() =>
			{
				string line;
				while ((line = process.StandardOutput.ReadLine()) != null) lock (printed) printed.Append(line).Append('\n');
				return printed.ToString();
			});
			foreach (var command in commands.Append("quit"))
				process.StandardInput.WriteLine(command == RightAnswer ? TapRightAnswer(process.StandardInput, printed) : command);
			process.StandardInput.Close();
			Assert.True(process.WaitForExit(120000), "the game did not end");
			Assert.True(process.ExitCode == 0, "the game failed: " + error.Result + output.Result);
			Assert.DoesNotContain("Exception:", output.Result);
			return output.Result;
		}
	}

	/// <summary>A command that taps the right answer of the question on screen, the one the game logs
	/// ("Correct answer is: N"), once the commands before it have run.</summary>
	public const string RightAnswer = "tap the right answer";

	static string TapRightAnswer(StreamWriter input, StringBuilder printed)
	{
		const string mark = "> wait 0\n";
		Func<string> text = () => { lock (printed) return printed.ToString(); };
		int marks = Regex.Matches(text(), mark).Count;
		input.WriteLine("wait 0");
		var clock = Stopwatch.StartNew();
		while (Regex.Matches(text(), mark).Count == marks)
		{
			Assert.True(clock.Elapsed.TotalSeconds < 60, "the game stopped before the answer");
			Thread.Sleep(20);
		}
		var answers = Regex.Matches(text(), @"Correct answer is: (\d+)");
		Assert.True(answers.Count > 0, "no question was asked");
		return "tap Answer" + (int.Parse(answers[answers.Count - 1].Groups[1].Value) + 1);
	}

	/// <summary>The last screen printed in the output.</summary>
	public static string LastScreen(string output)
	{
		int at = output.LastIndexOf("> screen\n", StringComparison.Ordinal);
		Assert.True(at >= 0, "no screen in the output");
		string rest = output.Substring(at + "> screen\n".Length);
		int end = rest.IndexOf("\n> ", StringComparison.Ordinal);
		return end < 0 ? rest : rest.Substring(0, end + 1);
	}

	/// <summary>The server's stored rows of a class.</summary>
	public JsonArray Rows(string className)
	{
		var store = JsonNode.Parse(File.ReadAllText(Path.Combine(Data, "server.json")));
		return store["classes"][className] as JsonArray ?? new JsonArray();
	}

	public JsonNode Prefs() { return JsonNode.Parse(File.ReadAllText(Path.Combine(Data, "playerprefs.json"))); }

	public void Dispose() { Directory.Delete(Data, true); }
}
