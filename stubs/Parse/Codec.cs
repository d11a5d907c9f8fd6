// Stand-in for the Parse SDK's internals (namespace Parse.Core.Internal): the wire encoding of values
// (Parse REST: Date, Pointer, File, Object), the conversions behind Get<T>/TryGetValue<T>, and the way
// every request completes: in a later frame of the engine, never inside the call (or faults, with the
// GAME_SERVER_UNREACHABLE setting).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse.Core.Internal
{
	internal static class Codec
	{
		static readonly object gate = new object();

		/// <summary>The GAME_SERVER_UNREACHABLE setting: the seconds of game time from which the server
		/// can't be reached; every request then faults, as with no network.</summary>
		static readonly float unreachableFrom = float.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_UNREACHABLE"),
			NumberStyles.Float, CultureInfo.InvariantCulture, out float from) ? from : float.PositiveInfinity;

		/// <summary>Runs the request in the next frame; its task then completes or faults. A request
		/// from a thread that game code started (which waits for it) is answered at once instead.</summary>
		internal static Task<T> Later<T>(Func<T> request)
		{
			var tcs = new TaskCompletionSource<T>();
			Action run = () =>
			{
				T result;
				try
				{
					if (Time.realtimeSinceStartup >= unreachableFrom) throw new System.Net.Http.HttpRequestException("The server could not be reached.");
					lock (gate) result = request();
				}
				catch (Exception e) { tcs.SetException(e); return; }
				tcs.SetResult(result);
			};
			if (Engine.IsMainThread) Engine.Later(run);
			else
			{
				Engine.AddWorker();
				run();
			}
			return tcs.Task;
		}

		internal static JsonNode Encode(object value)
		{
			switch (value)
			{
				case null: return null;
				case string s: return JsonValue.Create(s);
				case bool b: return JsonValue.Create(b);
				case float f: return JsonValue.Create(double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
				case double d: return JsonValue.Create(d);
				case decimal m: return JsonValue.Create((double)m);
				case Enum e: return JsonValue.Create(Convert.ToInt64(e));
				case IConvertible c when value.GetType().IsPrimitive: return JsonValue.Create(Convert.ToInt64(c, CultureInfo.InvariantCulture));
				case DateTime t:
					var utc = t.Kind == DateTimeKind.Local ? t.ToUniversalTime() : t;
					return ParseServer.Server.Date(utc);
				case ParseObject o:
					if (o.ObjectId == null) throw new InvalidOperationException("A " + o.className + " that was never saved can't be stored in another object.");
					return new JsonObject { ["__type"] = "Pointer", ["className"] = o.className, ["objectId"] = o.ObjectId };
				case ParseFile file: return new JsonObject { ["__type"] = "File", ["name"] = file.name, ["url"] = file.Url.AbsoluteUri };
				case IDictionary dict:
					var obj = new JsonObject();
					foreach (DictionaryEntry entry in dict) obj[(string)entry.Key] = Encode(entry.Value);
					return obj;
				case IEnumerable items:
					var arr = new JsonArray();
					foreach (var item in items) arr.Add(Encode(item));
					return arr;
			}
			throw new ArgumentException("Parse can't store a value of type " + value.GetType().Name);
		}

		internal static object Decode(JsonNode node)
		{
			if (node == null) return null;
			if (node is JsonArray a) return a.Select(Decode).ToList();
			if (node is JsonObject o)
			{
				string className = ParseServer.Server.Str(o, "className");
				switch (ParseServer.Server.Str(o, "__type"))
				{
					case "Date": return ParseDate(ParseServer.Server.Str(o, "iso"));
					case "File": return new ParseFile(ParseServer.Server.Str(o, "name"), new Uri(ParseServer.Server.Str(o, "url")));
					case "Pointer": return ParseObject.FromServer(className, o, false);
					case "Object": return ParseObject.FromServer(className, o, true);
				}
				return o.ToDictionary(p => p.Key, p => Decode(p.Value));
			}
			switch (node.GetValueKind())
			{
				case JsonValueKind.String: return node.GetValue<string>();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number:
					string text = node.ToJsonString();
					return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? (object)l : ParseServer.Server.Num(node);
			}
			return null;
		}

		internal static DateTime ParseDate(string iso)
		{
			return DateTime.Parse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		internal static T To<T>(object value) { return (T)To(value, typeof(T)); }

		/// <summary>Converts a stored value to the asked type: numbers between number types, lists and
		/// dictionaries item by item; anything else must already be of that type.</summary>
		internal static object To(object value, Type type)
		{
			var underlying = Nullable.GetUnderlyingType(type);
			if (value == null)
			{
				if (!type.IsValueType || underlying != null) return null;
				throw new InvalidCastException("A missing value can't be read as " + type.Name + ".");
			}
			if (type.IsInstanceOfType(value)) return value;
			if (underlying != null) type = underlying;
			if ((type.IsPrimitive || type == typeof(decimal)) && value.GetType().IsPrimitive)
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			if (type.IsGenericType && value is IList list)
			{
				var args = type.GetGenericArguments();
				var listType = typeof(List<>).MakeGenericType(args[0]);
				if (args.Length == 1 && type.IsAssignableFrom(listType))
				{
					var result = (IList)Activator.CreateInstance(listType);
					foreach (var item in list) result.Add(To(item, args[0]));
					return result;
				}
			}
			if (type.IsGenericType && value is IDictionary dict)
			{
				var args = type.GetGenericArguments();
				if (args.Length == 2 && args[0] == typeof(string))
				{
					var dictType = typeof(Dictionary<,>).MakeGenericType(args);
					if (type.IsAssignableFrom(dictType))
					{
						var result = (IDictionary)Activator.CreateInstance(dictType);
						foreach (DictionaryEntry entry in dict) result[entry.Key] = To(entry.Value, args[1]);
						return result;
					}
				}
			}
			throw new InvalidCastException("A " + value.GetType().Name + " can't be read as " + type.Name + ".");
		}
	}
}
