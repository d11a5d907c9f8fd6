// Stand-in for the game server's cloud code: each function that the game calls, answered from the store,
// the config and its parameters (hello: the server's today, serverdatetime, updateAvailable, validateNickname,
// validatePlayerData, getNewChallenges, getMyChallenges, cancelChallenge, getLocalization,
// setTextQuestionUsed). Parameters and answers are in the Parse REST encoding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ParseServer
{
	internal static class CloudFunctions
	{
		/// <summary>Class where setTextQuestionUsed keeps its records: playerId, questionId, status.</summary>
		const string TextQuestionUseClass = "TextQuestionUse";

		internal static JsonNode Call(string name, JsonObject p)
		{
			switch (name)
			{
				case "hello": return Server.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
				case "serverdatetime": return Server.Iso(Server.Now);
				case "updateAvailable": return UpdateAvailable(Int(p, "version"), Text(p, "platform"));
				case "validateNickname": return ValidateNickname(Text(p, "nickname"));
				case "validatePlayerData": return ValidatePlayerData(Text(p, "dataObjectId"), Text(p, "deviceId"));
				case "getNewChallenges": return GetNewChallenges(Text(p, "playerId"), Text(p, "existingChallenges"));
				case "getMyChallenges": return GetMyChallenges(Text(p, "playerId"), Text(p, "existing"));
				case "cancelChallenge": return CancelChallenge(Text(p, "challengeId"));
				case "getLocalization": return GetLocalization(Text(p, "localeId"));
				case "setTextQuestionUsed": return SetTextQuestionUsed(Text(p, "playerId"), Text(p, "questionId"), Text(p, "status"));
				default: throw new ServerException(Server.ScriptFailed, "Invalid function: \"" + name + "\"");
			}
		}

		/// <summary>1 when config's LatestAppVersion holds a newer version for the platform, else 0.</summary>
		static int UpdateAvailable(long version, string platform)
		{
			var latest = Server.Config()["LatestAppVersion"] as JsonObject;
			var newest = latest?[platform ?? ""];
			return newest != null && Server.Num(newest) > version ? 1 : 0;
		}

		/// <summary>1 when a player already has the name, 2 when it holds a word of config's
		/// BlockedNicknameWords, else 0.</summary>
		static int ValidateNickname(string nickname)
		{
			if (Server.Class("PlayerData").Any(r => string.Equals(Server.Str(r, "playerName"), nickname, StringComparison.OrdinalIgnoreCase)))
				return 1;
			var blocked = Server.Config()["BlockedNicknameWords"] as JsonArray ?? new JsonArray();
			if (blocked.Any(w => nickname.IndexOf(w.GetValue<string>(), StringComparison.OrdinalIgnoreCase) >= 0))
				return 2;
			return 0;
		}

		/// <summary>1 when the PlayerData row exists and belongs to the device, else 0.</summary>
		static int ValidatePlayerData(string objectId, string deviceId)
		{
			var row = Server.Find("PlayerData", objectId);
			return row != null && Server.Str(row, "deviceId") == deviceId ? 1 : 0;
		}

		/// <summary>Challenges sent to the player that the player's client does not hold yet and has not
		/// closed (opponentNotified), each with its challenger's data.</summary>
		static JsonObject GetNewChallenges(string playerId, string existingCsv)
		{
			var existing = new HashSet<string>(existingCsv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
			var found = Server.Class("Challenge").Where(r => Server.PointerId(r, "opponent") == playerId
				&& Open(r) && !Server.Bool(r, "opponentNotified") && !existing.Contains(Server.Str(r, "objectId")));
			return Answer(found.Select(r =>
			{
				var c = AsObject("Challenge", Server.Out(r));
				var challenger = Server.Find("PlayerData", Server.PointerId(r, "challenger"));
				if (challenger != null) c["challenger"] = AsObject("PlayerData", Server.Out(challenger));
				return c;
			}));
		}

		/// <summary>Challenges the player sent that the client does not hold yet or holds with another
		/// status ("id:status,..."), and has not closed (challengerNotified); opponents as pointers.</summary>
		static JsonObject GetMyChallenges(string playerId, string existingCsv)
		{
			var known = new Dictionary<string, string>();
			foreach (string entry in existingCsv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = entry.LastIndexOf(':');
				if (colon > 0) known[entry.Substring(0, colon)] = entry.Substring(colon + 1);
			}
			var found = Server.Class("Challenge").Where(r => Server.PointerId(r, "challenger") == playerId
				&& Open(r) && !Server.Bool(r, "challengerNotified")
				&& (!known.TryGetValue(Server.Str(r, "objectId"), out string status) || status != Server.Str(r, "status")));
			return Answer(found.Select(r => AsObject("Challenge", Server.Out(r))));
		}

		static bool Open(JsonObject challenge)
		{
			string status = Server.Str(challenge, "status");
			return status != null && status != "none" && status != "readyToDelete";
		}

		static JsonObject Answer(IEnumerable<JsonObject> challenges)
		{
			return new JsonObject
			{
				["result"] = new JsonArray(challenges.Select(c => (JsonNode)c).ToArray()),
				["lastRequestDateTime"] = Server.Date(Server.Now)
			};
		}

		/// <summary>Cancels a stand-by challenge and answers 1; any other status is an error.</summary>
		static int CancelChallenge(string challengeId)
		{
			var row = Server.Find("Challenge", challengeId) ?? throw new ServerException(Server.ObjectNotFound, "Challenge not found: " + challengeId);
			string status = Server.Str(row, "status");
			if (status != "standBy") throw new ServerException(Server.ScriptFailed, "Challenge " + challengeId + " can't be canceled: it is " + status);
			Server.Save("Challenge", challengeId, new JsonObject { ["status"] = "canceled", ["statusUpdateDateTime"] = Server.Date(Server.Now) });
			return 1;
		}

		/// <summary>The version (as a string) and the address, relative to the server's root, of the
		/// locale's table: the "file" of its LocalizationList row.</summary>
		static JsonObject GetLocalization(string localeId)
		{
			var row = Server.Class("LocalizationList").FirstOrDefault(r => Server.Str(r, "code") == localeId)
				?? throw new ServerException(Server.ScriptFailed, "No localization for " + localeId);
			string url = Server.Str(row["file"] as JsonObject, "url") ?? throw new ServerException(Server.ScriptFailed, "No table file for " + localeId);
			return new JsonObject
			{
				["version"] = row["version"] == null ? "0" : Server.Num(row["version"]).ToString(System.Globalization.CultureInfo.InvariantCulture),
				["url"] = "/" + url.TrimStart('/')
			};
		}

		/// <summary>Stores (or updates) the player's use of a text question and answers the record.</summary>
		static JsonObject SetTextQuestionUsed(string playerId, string questionId, string status)
		{
			var row = Server.Class(TextQuestionUseClass).FirstOrDefault(r => Server.Str(r, "playerId") == playerId && Server.Str(r, "questionId") == questionId);
			var saved = Server.Save(TextQuestionUseClass, row == null ? null : Server.Str(row, "objectId"),
				new JsonObject { ["playerId"] = playerId, ["questionId"] = questionId, ["status"] = status });
			return AsObject(TextQuestionUseClass, Server.Get(TextQuestionUseClass, Server.Str(saved, "objectId")));
		}

		static JsonObject AsObject(string className, JsonObject row)
		{
			row["__type"] = "Object";
			row["className"] = className;
			return row;
		}

		static string Text(JsonObject p, string key)
		{
			var v = p[key];
			if (v == null) return "";
			return v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
		}

		static long Int(JsonObject p, string key)
		{
			long.TryParse(Text(p, key), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long n);
			return n;
		}
	}
}
