using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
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

	/// <summary>Settings the runs get in their environment, e.g. GAME_CLOCK.</summary>
	public readonly System.Collections.Generic.Dictionary<string, string> Settings = new System.Collections.Generic.Dictionary<string, string>();

	/// <summary>Changes a JSON file of the data folder between runs (server.json, playerprefs.json).</summary>
	public void Change(string file, Action<JsonNode> change)
	{
		string path = Path.Combine(Data, file);
		var json = JsonNode.Parse(File.ReadAllText(path));
		change(json);
		File.WriteAllText(path, json.ToJsonString());
	}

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
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Start.dll"));
		start.Environment["GAME_DATA"] = Data;
		foreach (var setting in Settings) start.Environment[setting.Key] = setting.Value;
		using (var process = Process.Start(start))
		{
			var error = process.StandardError.ReadToEndAsync();
			var output = process.StandardOutput.ReadToEndAsync();
			foreach (var command in commands.Append("quit")) process.StandardInput.WriteLine(command);
			process.StandardInput.Close();
			Assert.True(process.WaitForExit(120000), "the game did not end");
			Assert.True(process.ExitCode == 0, "the game failed: " + error.Result + output.Result);
			Assert.DoesNotContain("Exception:", output.Result);
			return output.Result;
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
