// Stand-in for the game's Parse server, run in the same process: the store of objects by class (Parse
// REST encoding: Date, Pointer and File values as {"__type": ...} objects), kept as one JSON file in the
// game's data folder (GAME_DATA) and seeded on first use from the <ClassName>.json files of data/server/;
// the app config from data/server/config.json; the server's clock; and query evaluation ($in, $nin,
// $regex, equality, order, keys, skip, limit). The Parse client stand-in (stubs/Parse) calls it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ParseServer
{
	/// <summary>An error answered by the server, with its Parse error code.</summary>
	internal sealed class ServerException : Exception
	{
		public ServerException(int code, string message) : base(message + " (code " + code + ")") { }
	}

	public static class Server
	{
		internal const int ObjectNotFound = 101, InvalidQuery = 102, ScriptFailed = 141;

		static Dictionary<string, List<JsonObject>> classes;
		static long idCounter;

		static Server()
		{
			Engine.OnReset += () => classes = null;
		}

		/// <summary>The stored rows of a class, as plain values (string, long, double, bool, null,
		/// List&lt;object&gt;, Dictionary&lt;string, object&gt; for Date, Pointer and File values).</summary>
		public static List<Dictionary<string, object>> Rows(string className)
		{
			return Class(className).Select(r => (Dictionary<string, object>)Plain(r)).ToList();
		}

		// ---- files and clock ----

		internal static string Root { get { return Path.Combine(Application.dataPath, "server"); } }
		static string StorePath { get { return Path.Combine(Application.persistentDataPath, "server.json"); } }

		/// <summary>The server's address as the client knows it: a file:// address of data/server with the
		/// "/parse/" endpoint after it ("/parse" inside the folder path is percent-encoded, so that a client
		/// that strips the endpoint finds the folder).</summary>
		internal static string Address
		{
			get { return "file://" + Root.Replace('\\', '/').Replace(" ", "%20").Replace("/parse", "/%70arse") + "/parse/"; }
		}

		/// <summary>The server's clock: the machine's, as the device stand-ins' clocks (DateTime.Now,
		/// UnbiasedTime) are, so that the times the game compares agree.</summary>
		internal static DateTime Now { get { return DateTime.UtcNow; } }

		internal static string Iso(DateTime utc) { return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture); }
		internal static JsonObject Date(DateTime utc) { return new JsonObject { ["__type"] = "Date", ["iso"] = Iso(utc) }; }

		/// <summary>The config parameters: every key of data/server/config.json.</summary>
		internal static JsonObject Config()
		{
			string path = Path.Combine(Root, "config.json");
			if (!File.Exists(path)) throw new ServerException(ScriptFailed, "No config at " + path);
			return (JsonObject)JsonNode.Parse(File.ReadAllText(path));
		}

		// ---- the store ----

		internal static List<JsonObject> Class(string className)
		{
			Load();
			return classes.TryGetValue(className, out var rows) ? rows : new List<JsonObject>();
		}

		static void Load()
		{
			if (classes != null) return;
			classes = new Dictionary<string, List<JsonObject>>();
			idCounter = 0;
			if (File.Exists(StorePath))
			{
				var saved = JsonNode.Parse(File.ReadAllText(StorePath)).AsObject();
				idCounter = saved["idCounter"].GetValue<long>();
				foreach (var c in saved["classes"].AsObject())
					classes[c.Key] = c.Value.AsArray().Select(r => r.DeepClone().AsObject()).ToList();
				return;
			}
			string now = Iso(Now);
			if (Directory.Exists(Root))
				foreach (string file in Directory.GetFiles(Root, "*.json").OrderBy(f => f, StringComparer.Ordinal))
				{
					string className = Path.GetFileNameWithoutExtension(file);
					if (className == "config") continue;
					var rows = new List<JsonObject>();
					foreach (var seed in JsonNode.Parse(File.ReadAllText(file)).AsArray())
					{
						var row = seed.DeepClone().AsObject();
						if (row["objectId"] == null) row["objectId"] = NewId();
						foreach (string stamp in new[] { "createdAt", "updatedAt" })
							row[stamp] = Str(row[stamp] as JsonObject, "iso") ?? Str(row, stamp) ?? now;
						rows.Add(row);
					}
					classes[className] = rows;
				}
			Write();
		}

		static void Write()
		{
			var classesNode = new JsonObject();
			foreach (var c in classes) classesNode[c.Key] = new JsonArray(c.Value.Select(r => (JsonNode)r.DeepClone()).ToArray());
			var all = new JsonObject { ["idCounter"] = idCounter, ["classes"] = classesNode };
			File.WriteAllText(StorePath, all.ToJsonString(new JsonSerializerOptions
			{
				WriteIndented = true,
				Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
			}));
		}

		/// <summary>A new object id: ten letters and digits, the same sequence for every fresh store.</summary>
		static string NewId()
		{
			const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
			ulong x = (ulong)(++idCounter) * 0x9E3779B97F4A7C15UL;
			var id = new char[10];
			for (int i = 0; i < id.Length; i++)
			{
				x ^= x >> 31; x *= 0xBF58476D1CE4E5B9UL; x ^= x >> 29;
				id[i] = chars[(int)(x % 62)];
			}
			return new string(id);
		}

		internal static JsonObject Find(string className, string objectId)
		{
			return Class(className).FirstOrDefault(r => Str(r, "objectId") == objectId);
		}

		internal static JsonObject Get(string className, string objectId)
		{
			var row = Find(className, objectId);
			if (row == null) throw new ServerException(ObjectNotFound, "Object not found: " + className + " " + objectId);
			return Out(row);
		}

		/// <summary>Creates (objectId null) or updates a row with the given fields; answers objectId,
		/// createdAt and updatedAt.</summary>
		internal static JsonObject Save(string className, string objectId, JsonObject fields)
		{
			Load();
			JsonObject row;
			string now = Iso(Now);
			if (objectId == null)
			{
				row = new JsonObject { ["objectId"] = NewId(), ["createdAt"] = now };
				if (!classes.ContainsKey(className)) classes[className] = new List<JsonObject>();
				classes[className].Add(row);
			}
			else row = Find(className, objectId) ?? throw new ServerException(ObjectNotFound, "Object not found: " + className + " " + objectId);
			foreach (var f in fields)
				if (f.Key != "objectId" && f.Key != "createdAt" && f.Key != "updatedAt")
					row[f.Key] = In(f.Value);
			row["updatedAt"] = now;
			Write();
			return new JsonObject { ["objectId"] = row["objectId"].DeepClone(), ["createdAt"] = row["createdAt"].DeepClone(), ["updatedAt"] = now };
		}

		internal static void Delete(string className, string objectId)
		{
			var row = Find(className, objectId) ?? throw new ServerException(ObjectNotFound, "Object not found: " + className + " " + objectId);
			Class(className).Remove(row);
			Write();
		}

		// ---- queries ----

		/// <summary>The rows matching where, in ascending order of orderBy when not null, cut to keys when
		/// keys is not null, after skip, at most limit.</summary>
		internal static List<JsonObject> Query(string className, JsonObject where, string orderBy, ICollection<string> keys, int skip, int limit)
		{
			IEnumerable<JsonObject> rows = Class(className).Where(r => Matches(r, where));
			if (orderBy != null) rows = rows.OrderBy(r => r[orderBy], NodeOrder.Instance);
			return rows.Skip(skip).Take(limit).Select(r =>
			{
				var row = Out(r);
				if (keys != null)
					foreach (var k in row.Select(p => p.Key).ToList())
						if (k != "objectId" && k != "createdAt" && k != "updatedAt" && !keys.Contains(k)) row.Remove(k);
				return row;
			}).ToList();
		}

		internal static int Count(string className, JsonObject where)
		{
			return Class(className).Count(r => Matches(r, where));
		}

		static bool Matches(JsonObject row, JsonObject where)
		{
			foreach (var c in where)
			{
				var field = row[c.Key];
				if (c.Value is JsonObject ops && ops.Any(p => p.Key.StartsWith("$")))
				{
					foreach (var op in ops)
						switch (op.Key)
						{
							case "$in": if (!op.Value.AsArray().Any(v => Same(field, v))) return false; break;
							case "$nin": if (op.Value.AsArray().Any(v => Same(field, v))) return false; break;
							case "$regex":
								var options = RegexOptions.None;
								foreach (char m in Str(ops, "$options") ?? "")
									options |= m == 'i' ? RegexOptions.IgnoreCase : m == 'm' ? RegexOptions.Multiline
										: m == 's' ? RegexOptions.Singleline : m == 'x' ? RegexOptions.IgnorePatternWhitespace : RegexOptions.None;
								string text = Str(row, c.Key);
								if (text == null || !Regex.IsMatch(text, op.Value.GetValue<string>(), options)) return false;
								break;
							case "$options": break;
							default: throw new ServerException(InvalidQuery, "Unsupported query operator " + op.Key);
						}
				}
				else if (!Same(field, c.Value)) return false;
			}
			return true;
		}

		/// <summary>Equality as queries see it: numbers by value, Date/Pointer/File by identity, and an
		/// array field matches a single value when one of its items does.</summary>
		static bool Same(JsonNode field, JsonNode value)
		{
			if (field is JsonArray items && !(value is JsonArray)) return items.Any(i => Same(i, value));
			if (field == null || value == null) return field == null && value == null;
			if (field is JsonObject fo && value is JsonObject vo && Str(fo, "__type") != null)
				return Str(fo, "__type") == Str(vo, "__type") && Str(fo, "objectId") == Str(vo, "objectId")
					&& Str(fo, "iso") == Str(vo, "iso") && Str(fo, "name") == Str(vo, "name") && Str(fo, "className") == Str(vo, "className");
			if (field.GetValueKind() == JsonValueKind.Number && value.GetValueKind() == JsonValueKind.Number)
				return Num(field) == Num(value);
			return JsonNode.DeepEquals(field, value);
		}

		/// <summary>Sort order of values: missing or null, numbers, strings, objects (dates by time), arrays, booleans.</summary>
		sealed class NodeOrder : IComparer<JsonNode>
		{
			public static readonly NodeOrder Instance = new NodeOrder();
			static int Rank(JsonNode n)
			{
				switch (n == null ? JsonValueKind.Null : n.GetValueKind())
				{
					case JsonValueKind.Number: return 1;
					case JsonValueKind.String: return 2;
					case JsonValueKind.Object: return 3;
					case JsonValueKind.Array: return 4;
					case JsonValueKind.True: case JsonValueKind.False: return 5;
					default: return 0;
				}
			}
			public int Compare(JsonNode a, JsonNode b)
			{
				int ra = Rank(a), rb = Rank(b);
				if (ra != rb) return ra.CompareTo(rb);
				switch (ra)
				{
					case 1: return Num(a).CompareTo(Num(b));
					case 2: return string.CompareOrdinal(a.GetValue<string>(), b.GetValue<string>());
					case 3: return string.CompareOrdinal(Str((JsonObject)a, "iso") ?? Str((JsonObject)a, "objectId"), Str((JsonObject)b, "iso") ?? Str((JsonObject)b, "objectId"));
					case 5: return a.GetValue<bool>().CompareTo(b.GetValue<bool>());
					default: return 0;
				}
			}
		}

		// ---- values ----

		internal static string Str(JsonObject o, string key)
		{
			return o != null && o[key] is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;
		}
		internal static double Num(JsonNode n) { return double.Parse(n.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture); }
		internal static bool Bool(JsonObject o, string key)
		{
			return o[key] is JsonValue v && v.GetValueKind() == JsonValueKind.True;
		}
		/// <summary>The objectId of a Pointer (or included Object) field.</summary>
		internal static string PointerId(JsonObject o, string key) { return Str(o[key] as JsonObject, "objectId"); }

		/// <summary>A copy of a row as the server sends it: file urls become file:// addresses under data/server.</summary>
		internal static JsonObject Out(JsonObject row) { return (JsonObject)MapFiles(row, true); }
		/// <summary>A value as the server stores it: file urls relative to data/server.</summary>
		static JsonNode In(JsonNode value) { return MapFiles(value, false); }

		static JsonNode MapFiles(JsonNode node, bool toAddress)
		{
			if (node is JsonArray a) return new JsonArray(a.Select(i => MapFiles(i, toAddress)).ToArray());
			if (!(node is JsonObject o)) return node?.DeepClone();
			var copy = new JsonObject();
			foreach (var p in o) copy[p.Key] = MapFiles(p.Value, toAddress);
			if (Str(o, "__type") == "File" && Str(o, "url") is string url)
			{
				string root = new Uri(Root + "/").AbsoluteUri;
				if (toAddress && !url.Contains("://")) copy["url"] = new Uri(Path.Combine(Root, url)).AbsoluteUri;
				if (!toAddress && url.StartsWith(root)) copy["url"] = Uri.UnescapeDataString(url.Substring(root.Length));
			}
			return copy;
		}

		static object Plain(JsonNode node)
		{
			switch (node)
			{
				case null: return null;
				case JsonObject o: return o.ToDictionary(p => p.Key, p => Plain(p.Value));
				case JsonArray a: return a.Select(Plain).ToList();
			}
			switch (node.GetValueKind())
			{
				case JsonValueKind.String: return node.GetValue<string>();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number:
					string text = node.ToJsonString();
					return long.TryParse(text, out long l) ? (object)l : Num(node);
				default: return null;
			}
		}
	}
}
