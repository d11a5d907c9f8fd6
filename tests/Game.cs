using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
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

	/// <summary>Settings of the program's environment for the next runs (GAME_DATA is this game's).</summary>
	public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();

	/// <summary>Taps the answer that the game logged as the right one for the question shown.</summary>
	public static readonly Func<string, string> RightAnswer = output => "tap Answer" + (ShownAnswer(output) + 1);

	/// <summary>Taps an answer other than the right one.</summary>
	public static readonly Func<string, string> WrongAnswer = output => "tap Answer" + ((ShownAnswer(output) + 1) % 4 + 1);

	static int ShownAnswer(string output)
	{
		var logged = Regex.Matches(output, @"Correct answer is: (\d+)");
		Assert.True(logged.Count > 0, "no question shown");
		return int.Parse(logged[logged.Count - 1].Groups[1].Value);
	}

	/// <summary>The test's own call: in the next runs, the next purchase of this market product is
	/// paid (Billing.MarkPaid, made in the program by the hook below).</summary>
	public void MarkPaid(string productId)
	{
		Environment["DOTNET_STARTUP_HOOKS"] = typeof(Game).Assembly.Location;
		Environment[PaidHook.Setting] = Environment.TryGetValue(PaidHook.Setting, out var paid) ? paid + "," + productId : productId;
	}

	/// <summary>Runs the commands, then quit; returns what the program printed. A command given as a
	/// function is made from what the program printed before it, once the commands before it have run.</summary>
	public string Run(params object[] commands)
	{
		var start = new ProcessStartInfo(System.Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Start.dll"));
		start.Environment["GAME_DATA"] = Data;
		foreach (var setting in Environment) start.Environment[setting.Key] = setting.Value;
		using (var process = Process.Start(start))
		{
			var error = process.StandardError.ReadToEndAsync();
			var printed = new StringBuilder();
			process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (printed) printed.Append(e.Data).Append('\n'); };
			process.BeginOutputReadLine();
			int synced = 0;
			foreach (var command in commands.Append("quit"))
			{
				if (command is Func<string, string> make)
				{
					// "wait 0" starts once the commands before it have run: its echo marks their end.
					process.StandardInput.WriteLine("wait 0");
					synced++;
					string before = "";
					for (var waited = Stopwatch.StartNew(); Regex.Matches(before, "^> wait 0$", RegexOptions.Multiline).Count < synced; Thread.Sleep(20))
					{
						Assert.True(waited.Elapsed.TotalSeconds < 120 && !process.HasExited, "the game did not come to the command");
						lock (printed) before = printed.ToString();
					}
					process.StandardInput.WriteLine(make(before));
				}
				else
				{
					if ((string)command == "wait 0") synced++;
					process.StandardInput.WriteLine(command);
				}
			}
			process.StandardInput.Close();
			Assert.True(process.WaitForExit(120000), "the game did not end");
			process.WaitForExit();
			string output;
			lock (printed) output = printed.ToString();
			Assert.True(process.ExitCode == 0, "the game failed: " + error.Result + output);
			Assert.DoesNotContain("Exception:", output);
			return output;
		}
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
