// Stand-in for the Facebook Graph API and the request dialog behind FB (FB.cs). The test user, the
// friends, the invitable friends and the app requests sent to the test user come from
// data/facebook.json; the cached token, the requests sent, the requests deleted, the scores posted
// and the posts made are kept in facebook_records.json in the GAME_DATA folder. Every answer is
// computed from these two (fields are picked as the query's "fields" asks); an unknown path gives an
// error result. The users' pictures (https://graph.facebook.com/ID/picture) are served to WWW as
// blank PNGs of the asked size; an unknown id gives an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Facebook.Unity
{
	static class Graph
	{
		static JsonObject seed, records;
		/// <summary>Answers are written as the service writes them: quotes in strings as \", not \u0022.</summary>
		static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		static Graph()
		{
			Engine.OnReset += () => { seed = null; records = null; };
			WWW.servedHosts["graph.facebook.com"] = PictureFile;
		}

		/// <summary>The picture at /ID/picture?width=W&amp;height=H of a user or invitable friend.</summary>
		static byte[] PictureFile(Uri uri)
		{
			string[] parts = uri.AbsolutePath.Trim('/').Split('/');
			if (parts.Length != 2 || parts[1] != "picture" || FindUser(parts[0]) == null && !Invitable.Any(f => Str(f, "id") == parts[0])) return null;
			var args = uri.Query.TrimStart('?').Split('&').Where(a => a.Contains('=')).ToDictionary(a => a.Split('=')[0], a => a.Split('=')[1]);
			return Png.Blank(args.ContainsKey("width") ? int.Parse(args["width"]) : 50, args.ContainsKey("height") ? int.Parse(args["height"]) : 50);
		}

		static JsonObject Seed
		{
			get { return seed ?? (seed = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(Application.dataPath, "facebook.json")))); }
		}

		static string RecordsPath { get { return Path.Combine(Application.persistentDataPath, "facebook_records.json"); } }

		static JsonObject Records
		{
			get
			{
				if (records == null)
				{
					records = File.Exists(RecordsPath) ? (JsonObject)JsonNode.Parse(File.ReadAllText(RecordsPath)) : new JsonObject();
					foreach (var key in new[] { "requests", "deleted", "posts" })
						if (records[key] == null) records[key] = new JsonArray();
					if (records["scores"] == null) records["scores"] = new JsonObject();
				}
				return records;
			}
		}

		static void Save() { File.WriteAllText(RecordsPath, Records.ToJsonString(plain)); }

		// ---- users ----

		static JsonObject Me { get { return (JsonObject)Seed["user"]; } }
		static string MyId { get { return Str(Me, "id"); } }
		static IEnumerable<JsonObject> Friends { get { return ((JsonArray)Seed["friends"]).Cast<JsonObject>(); } }
		static IEnumerable<JsonObject> Invitable { get { return ((JsonArray)Seed["invitable_friends"]).Cast<JsonObject>(); } }

		static JsonObject FindUser(string id) { return id == MyId ? Me : Friends.FirstOrDefault(f => Str(f, "id") == id); }
		static string Str(JsonNode o, string key) { var v = o[key]; return v == null ? null : v.ToString(); }
		static string NameOf(JsonObject u) { return Str(u, "name") ?? Str(u, "first_name") + " " + Str(u, "last_name"); }
		static JsonObject Ref(string id)
		{
			var u = FindUser(id) ?? Invitable.FirstOrDefault(f => Str(f, "id") == id);
			return new JsonObject { ["id"] = id, ["name"] = u == null ? id : NameOf(u) };
		}
		static JsonArray Array(IEnumerable<string> items) { return new JsonArray(items.Select(s => (JsonNode)s).ToArray()); }
		static List<string> Strings(JsonNode array) { return array == null ? new List<string>() : ((JsonArray)array).Select(n => n.ToString()).ToList(); }

		// ---- the token ----

		internal static AccessToken CachedToken()
		{
			var t = Records["token"] as JsonObject;
			return t == null ? null : new AccessToken(Str(t, "access_token"), Str(t, "user_id"), Strings(t["permissions"]));
		}

		/// <summary>The test user grants what is asked, on top of what the current token holds.</summary>
		internal static AccessToken LogIn(List<string> asked)
		{
			var perms = new List<string> { "public_profile" };
			if (AccessToken.CurrentAccessToken != null) perms.AddRange(AccessToken.CurrentAccessToken.Permissions);
			perms.AddRange(asked);
			Records["token"] = new JsonObject
			{
				["access_token"] = "token-" + MyId,
				["user_id"] = MyId,
				["permissions"] = Array(perms.Distinct()),
			};
			Save();
			return CachedToken();
		}

		internal static string LoginJson(AccessToken token)
		{
			return new JsonObject
			{
				["user_id"] = token.UserId,
				["access_token"] = token.TokenString,
				["granted_permissions"] = Array(token.Permissions),
				["declined_permissions"] = new JsonArray(),
			}.ToJsonString(plain);
		}

		internal static void LogOut()
		{
			Records["token"] = null;
			Save();
		}

		// ---- results ----

		internal static Result Fail(string message)
		{
			// Every error here carries code 100 and type OAuthException; any other number, such as
			// #200 or #803, appears only inside the message. The Graph API puts that number in the
			// code field, so a caller that branches on the code sees 100 for every failure in this
			// stub.
			var error = new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["type"] = "OAuthException", ["code"] = 100 } };
			return new Result { Error = message, RawResult = error.ToJsonString(plain) };
		}

		static Result Ok(JsonNode answer) { return new Result { RawResult = answer.ToJsonString(plain) }; }

		// ---- the graph ----

		internal static Result Answer(string query, HttpMethod method, Dictionary<string, string> form)
		{
			if (AccessToken.CurrentAccessToken == null)
				return Fail("An active access token must be used to query information about the current user.");

			string path = query ?? "", queryString = "";
			int q = path.IndexOf('?');
			if (q >= 0)
			{
				queryString = path.Substring(q + 1);
				path = path.Substring(0, q);
			}
			var args = new Dictionary<string, string>();
			foreach (var pair in queryString.Split('&'))
			{
				int e = pair.IndexOf('=');
				if (e > 0) args[pair.Substring(0, e)] = Uri.UnescapeDataString(pair.Substring(e + 1));
			}
			string[] parts = path.Trim('/').Split('/');
			string node = parts[0] == "me" ? MyId : parts[0];
			string edge = parts.Length == 2 ? parts[1] : null;
			bool mine = node == MyId;

			try
			{
				List<Field> fields = args.ContainsKey("fields") ? Field.Parse(args["fields"]) : null;
				int limit = args.ContainsKey("limit") ? int.Parse(args["limit"]) : 25;
				if (parts.Length > 2 || node == "") return Fail("Unknown path " + query);

				if (method == HttpMethod.GET && edge == null && FindUser(node) != null)
					return Ok(User(FindUser(node), fields ?? Field.Parse("id,name")));
				if (method == HttpMethod.GET && edge == "scores" && FindUser(node) != null)
					return Ok(Scores(FindUser(node)));
				if (method == HttpMethod.GET && mine && edge == "permissions")
					return Ok(new JsonObject { ["data"] = new JsonArray(AccessToken.CurrentAccessToken.Permissions
						.Select(p => (JsonNode)new JsonObject { ["permission"] = p, ["status"] = "granted" }).ToArray()) });
				if (method == HttpMethod.GET && mine && edge == "invitable_friends")
					return Ok(List(Invitable, limit, fields ?? Field.Parse("id,name,picture")));
				if (method == HttpMethod.GET && mine && edge == "apprequests")
					return Ok(new JsonObject { ["data"] = new JsonArray(RequestsToMe().Select(RequestJson).ToArray()) });
				if (method == HttpMethod.POST && mine && edge == "scores")
				{
					Records["scores"][MyId] = int.Parse(form["score"]);
					Save();
					return Ok(new JsonObject { ["success"] = true });
				}
				if (method == HttpMethod.POST && mine && (edge == "feed" || edge == "photos"))
				{
					if (edge == "photos" && !AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions"))
						return Fail("(#200) Requires extended permission: publish_actions");
					return Ok(Post(edge, form));
				}
				if (method == HttpMethod.DELETE && edge == null)
					return DeleteRequest(node);
			}
			catch (Exception e) when (e is FormatException || e is KeyNotFoundException || e is ArgumentException)
			{
				return Fail("(#100) Bad request " + query + ": " + e.Message);
			}
			return Fail("(#803) Unknown path " + method + " " + query);
		}

		static JsonObject User(JsonObject u, List<Field> fields)
		{
			var o = new JsonObject();
			string id = Str(u, "id");
			foreach (var f in fields)
			{
				if (f.Name == "name") o["name"] = NameOf(u);
				else if (f.Name == "scores") o["scores"] = Scores(u);
				else if (f.Name == "picture") o["picture"] = Picture(id, f);
				else if (f.Name == "friends" && id == MyId) o["friends"] = List(Friends, f.Mod("limit", 25), f.Sub ?? Field.Parse("id,name"));
				else if (f.Name != "score" && u[f.Name] != null) o[f.Name] = Project(u[f.Name], f.Sub);
			}
			return o;
		}

		/// <summary>A plain value or object of the seed, with only the asked sub-fields of an object.</summary>
		static JsonNode Project(JsonNode value, List<Field> fields)
		{
			if (fields == null || !(value is JsonObject obj)) return value.DeepClone();
			var o = new JsonObject();
			foreach (var f in fields)
				if (obj[f.Name] != null) o[f.Name] = Project(obj[f.Name], f.Sub);
			return o;
		}

		static JsonObject List(IEnumerable<JsonObject> users, int limit, List<Field> fields)
		{
			var all = users.ToList();
			// The Graph API also returns a paging object with cursors and next links for list
			// edges. This stub gives only data and the total count, so a caller that follows
			// paging finds no further page, and items past the limit cannot be reached.
			return new JsonObject
			{
				["data"] = new JsonArray(all.Take(limit).Select(u => (JsonNode)User(u, fields)).ToArray()),
				["summary"] = new JsonObject { ["total_count"] = all.Count },
			};
		}

		/// <summary>The last score posted for the user, else the seed's; none gives an empty list.</summary>
		static JsonObject Scores(JsonObject u)
		{
			string id = Str(u, "id");
			JsonNode score = Records["scores"][id] ?? u["score"];
			var data = new JsonArray();
			if (score != null)
				data.Add(new JsonObject { ["score"] = score.GetValue<int>(), ["user"] = Ref(id) });
			return new JsonObject { ["data"] = data };
		}

		static JsonObject Picture(string id, Field f)
		{
			int width = f.Mod("width", 50), height = f.Mod("height", 50);
			return new JsonObject
			{
				["data"] = new JsonObject
				{
					["url"] = "https://graph.facebook.com/" + id + "/picture?width=" + width + "&height=" + height,
					["width"] = width,
					["height"] = height,
					["is_silhouette"] = false,
				}
			};
		}

		// ---- app requests ----

		/// <summary>The seed's requests (sent to the test user) and the recorded ones, less the deleted.</summary>
		static IEnumerable<JsonObject> RequestsToMe()
		{
			var deleted = Strings(Records["deleted"]);
			var all = ((JsonArray)Seed["apprequests"]).Concat((JsonArray)Records["requests"]).Cast<JsonObject>();
			return all.Where(r => To(r).Contains(MyId) && !deleted.Contains(Str(r, "id")));
		}

		static List<string> To(JsonObject request) { return request["to"] == null ? new List<string> { MyId } : Strings(request["to"]); }

		static JsonNode RequestJson(JsonObject r)
		{
			// Only id, from, to, message and data are given. The Graph API's app request object
			// also has application and created_time, so those come back absent here.
			return new JsonObject
			{
				["id"] = Str(r, "id"),
				["from"] = Ref(Str(r, "from")),
				["to"] = Ref(MyId),
				["message"] = Str(r, "message") ?? "",
				["data"] = Str(r, "data") ?? "",
			};
		}

		static Result DeleteRequest(string id)
		{
			if (!RequestsToMe().Any(r => Str(r, "id") == id))
				return Fail("(#100) Request " + id + " does not exist or is not addressed to the user");
			((JsonArray)Records["deleted"]).Add(id);
			Save();
			return Ok(new JsonObject { ["success"] = true });
		}

		internal static Result AppRequest(string message, List<string> to, List<string> excluded, int? maxRecipients, string data, string title)
		{
			if (!FB.IsInitialized) return Fail("FB.Init() has not been called");
			if (AccessToken.CurrentAccessToken == null) return Fail("An active access token must be used to send requests.");

			var offered = Friends.Concat(Invitable).Select(u => Str(u, "id")).ToList();
			List<string> recipients;
			if (to == null)
			{
				recipients = offered.Where(id => !excluded.Contains(id)).ToList();
				if (maxRecipients.HasValue && maxRecipients.Value > 0) recipients = recipients.Take(maxRecipients.Value).ToList();
			}
			else
				recipients = to.Distinct().ToList();

			string unknown = recipients.FirstOrDefault(id => !offered.Contains(id));
			if (unknown != null) return Fail("(#100) Invalid recipient " + unknown);
			if (recipients.Count == 0) return new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };

			var requests = (JsonArray)Records["requests"];
			string requestId = (500000000000001L + requests.Count).ToString();
			requests.Add(new JsonObject
			{
				["id"] = requestId,
				["from"] = MyId,
				["to"] = Array(recipients),
				["message"] = message,
				["data"] = data,
				["title"] = title,
			});
			Save();
			return Ok(new JsonObject { ["request"] = requestId, ["to"] = Array(recipients) });
		}

		// ---- posts (Soomla's UpdateStory and UploadImage post through here) ----

		static JsonObject Post(string edge, Dictionary<string, string> form)
		{
			var posts = (JsonArray)Records["posts"];
			string postId = MyId + "_" + (600000000000001L + posts.Count);
			var post = new JsonObject { ["id"] = postId, ["edge"] = edge };
			foreach (var kv in form) post[kv.Key] = kv.Value;
			posts.Add(post);
			Save();
			return new JsonObject { ["id"] = postId };
		}

		/// <summary>One item of a "fields" list: name, optional .fields(...) and other modifiers such as .limit(50).</summary>
		class Field
		{
			public string Name;
			public List<Field> Sub;
			public Dictionary<string, string> Mods = new Dictionary<string, string>();

			public int Mod(string name, int fallback) { return Mods.ContainsKey(name) ? int.Parse(Mods[name]) : fallback; }

			public static List<Field> Parse(string text)
			{
				int i = 0;
				var list = ParseList(text, ref i);
				if (i != text.Length) throw new FormatException("unexpected '" + text[i] + "' in fields");
				return list;
			}

			static List<Field> ParseList(string s, ref int i)
			{
				var list = new List<Field>();
				while (i < s.Length && s[i] != ')')
				{
					int start = i;
					while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
					if (i == start) throw new FormatException("field name expected at " + i);
					var f = new Field { Name = s.Substring(start, i - start) };
					while (i < s.Length && s[i] == '.')
					{
						int m = ++i;
						while (i < s.Length && s[i] != '(') i++;
						if (i == s.Length) throw new FormatException("'(' expected");
						string mod = s.Substring(m, i - m);
						i++;
						if (mod == "fields") f.Sub = ParseList(s, ref i);
						else
						{
							int a = i;
							while (i < s.Length && s[i] != ')') i++;
							f.Mods[mod] = s.Substring(a, i - a);
						}
						if (i == s.Length) throw new FormatException("')' expected");
						i++;
					}
					list.Add(f);
					if (i < s.Length && s[i] == ',') i++;
				}
				return list;
			}
		}
	}
}
