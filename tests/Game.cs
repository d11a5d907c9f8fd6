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

	/// <summary>Settings (environment variables) for this game's runs, beside GAME_DATA.</summary>
	public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();

	/// <summary>A first launch as a guest, up to the guest form with a country and an avatar chosen.</summary>
	public static readonly string[] GuestForm =
	{
		"wait 6", "tap GuestButton", "wait 2", "tap FlagItem(Clone)#3", "tap PlayAsGuestFlagsPopup/Root/ConfirmButton",
		"tap MaleAvatar", "tap AvatarItem(Clone)#2", "tap PlayAsGuestAvatarsPopup/Root/ConfirmButton",
	};

	/// <summary>The guest named Tester signs up and the game shows the map.</summary>
	public static readonly string[] NewGuest = GuestForm.Concat(new[] { "type NicknameInput Tester", "tap PlayAsGuestPopup/Root/Buttons/ConfirmButton", "wait 20" }).ToArray();

	/// <summary>Changes a JSON file of the data folder between runs (server.json, playerprefs.json).</summary>
	public void Change(string file, Action<JsonNode> change)
	{
		string path = Path.Combine(Data, file);
		var json = JsonNode.Parse(File.ReadAllText(path));
		change(json);
		File.WriteAllText(path, json.ToJsonString());
	}

	/// <summary>The test's own call: in the next runs, the next purchase of this market product is
	/// paid (Billing.MarkPaid, made in the program by PaidHook).</summary>
	public void MarkPaid(string productId)
	{
		Settings["DOTNET_STARTUP_HOOKS"] = typeof(Game).Assembly.Location;
		Settings[StartupHook.Setting] = Settings.TryGetValue(StartupHook.Setting, out var paid) ? paid + "," + productId : productId;
	}

	/// <summary>Runs the commands, then quit; returns what the program printed.</summary>
	public string Run(params object[] commands) { return Run(null, commands); }

	/// <summary>Runs the commands with these settings beside the game's (e.g. GAME_CLOCK), then quit.
	/// A command may be a function of what was printed so far (RightAnswer), taken once the commands
	/// before it have run.</summary>
	public string Run(IDictionary<string, string> settings, params object[] commands)
	{
		var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Start.dll"));
		start.Environment["GAME_DATA"] = Data;
		foreach (var setting in Settings.Concat(settings ?? new Dictionary<string, string>())) start.Environment[setting.Key] = setting.Value;
		using (var process = Process.Start(start))
		{
			var error = process.StandardError.ReadToEndAsync();
			var output = new StringBuilder();
			process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.Append(e.Data).Append('\n'); };
			process.BeginOutputReadLine();
			int screens = 0;
			var marks = new List<int>();
			foreach (var command in commands.Append("quit"))
			{
				string line = command as string;
				if (command is Func<string, string> next)
				{
					// A second of game time, then a screen that marks where the commands before have run
					// (taken out of the output at the end).
					process.StandardInput.WriteLine("wait 0");
					process.StandardInput.WriteLine("screen");
					marks.Add(++screens);
					var waited = Stopwatch.StartNew();
					while (Count(output, "> screen\n") < screens && waited.Elapsed.TotalSeconds < 60 && !process.HasExited) Thread.Sleep(20);
					lock (output) line = next(output.ToString());
				}
				if (line == "screen") screens++;
				process.StandardInput.WriteLine(line);
			}
			process.StandardInput.Close();
			Assert.True(process.WaitForExit(120000), "the game did not end");
			process.WaitForExit();
			string printed;
			lock (output) printed = WithoutScreens(output.ToString(), marks);
			Assert.True(process.ExitCode == 0, "the game failed: " + error.Result + printed);
			// What an unreachable server (GAME_SERVER_UNREACHABLE) faults, the game logs.
			Assert.DoesNotContain("Exception:", Regex.Replace(printed, @"Exception: .*The server could not be reached\.", ""));
			return printed;
		}
	}

	/// <summary>The output without the screens of those numbers (1 the first), the harness's marks.</summary>
	static string WithoutScreens(string output, List<int> numbers)
	{
		var parts = output.Split("> screen\n").ToList();
		var kept = new StringBuilder(parts[0]);
		for (int i = 1; i < parts.Count; i++)
		{
			if (!numbers.Contains(i)) { kept.Append("> screen\n").Append(parts[i]); continue; }
			int end = parts[i].IndexOf("\n> ", StringComparison.Ordinal);
			kept.Append(end < 0 ? "" : parts[i].Substring(end + 1));
		}
		return kept.ToString();
	}

	static int Count(StringBuilder output, string text)
	{
		lock (output) return Regex.Matches(output.ToString(), Regex.Escape(text)).Count;
	}

	static int ShownAnswer(string output)
	{
		var logged = Regex.Matches(output, @"Correct answer is: (\d+)");
		Assert.True(logged.Count > 0, "no question shown");
		return int.Parse(logged[logged.Count - 1].Groups[1].Value);
	}

	/// <summary>Taps the right answer of the question on screen, as the game's log names it.</summary>
	public static readonly Func<string, string> RightAnswer = output => "tap Answer" + (ShownAnswer(output) + 1);

	/// <summary>Taps an answer other than the right one.</summary>
	public static readonly Func<string, string> WrongAnswer = output => "tap Answer" + ((ShownAnswer(output) + 1) % 4 + 1);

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
