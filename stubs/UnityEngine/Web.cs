// Stand-in for Unity's JsonUtility (public and [SerializeField] fields, nested [Serializable]
// classes, lists and arrays) and WWW (file:// addresses are read from disk; a host that another
// stand-in serves in-process is answered by it; every other address answers with an error at once
// and nothing is sent).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return Write(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			var obj = Engine.NewSerialized(type);
			Fill(obj, JsonNode.Parse(json));
			return obj;
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			foreach (var f in Engine.AllFields(type))
				if (Engine.IsSerialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType)) yield return f;
		}

		static JsonNode Write(object value)
		{
			if (value == null) return null;
			var t = value.GetType();
			if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(value));
			if (t.IsPrimitive || value is string) return JsonSerializer.SerializeToNode(value);
			if (value is IList list)
			{
				var arr = new JsonArray();
				foreach (var item in list) arr.Add(Write(item));
				return arr;
			}
			var o = new JsonObject();
			foreach (var f in Fields(t)) o[f.Name] = Write(f.GetValue(value));
			return o;
		}

		static void Fill(object target, JsonNode node)
		{
			if (!(node is JsonObject o)) return;
			foreach (var f in Fields(target.GetType()))
				if (o.TryGetPropertyValue(f.Name, out var v)) f.SetValue(target, Read(v, f.FieldType, f.GetValue(target)));
		}

		static object Read(JsonNode node, Type type, object existing)
		{
			if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsEnum) return Enum.ToObject(type, node.GetValue<long>());
			if (type == typeof(string)) return node is JsonValue sv && sv.TryGetValue(out string s) ? s : node.ToJsonString();
			if (type.IsPrimitive) return node.Deserialize(type);
			if (type.IsArray)
			{
				var items = (JsonArray)node;
				var arr = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++) arr.SetValue(Read(items[i], type.GetElementType(), null), i);
				return arr;
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (JsonArray)node) list.Add(Read(item, type.GetGenericArguments()[0], null));
				return list;
			}
			var obj = existing ?? Engine.NewSerialized(type);
			Fill(obj, node);
			return obj;
		}
	}

	public sealed class WWWForm
	{
		readonly Dictionary<string, string> fields = new Dictionary<string, string>();
		public void AddField(string fieldName, string value) { fields[fieldName] = value; }
		public void AddField(string fieldName, int i) { fields[fieldName] = i.ToString(); }
		/// <summary>
		/// Empty here, whereas Unity's WWWForm.headers carries a Content-Type for the form.
		/// </summary>
		public Dictionary<string, string> headers { get { return new Dictionary<string, string>(); } }
		public byte[] data { get { return System.Text.Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly byte[] content;
		public string url { get; private set; }
		public string error { get; private set; }
		/// <summary>
		/// Always true, since the constructor has already read the content or failed. In Unity,
		/// isDone stays false until the download finishes.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		/// <summary>Hosts that a stand-in answers in-process (the Facebook stand-in's pictures): the
		/// content, or null for a not-found error.</summary>
		internal static readonly Dictionary<string, Func<Uri, byte[]>> servedHosts = new Dictionary<string, Func<Uri, byte[]>>();
		public override bool keepWaiting { get { return false; } }

		public WWW(string url)
		{
			this.url = url;
			if (url != null && url.StartsWith("file://"))
			{
				string path = Uri.UnescapeDataString(url.Substring("file://".Length));
				if (File.Exists(path)) content = File.ReadAllBytes(path);
				else error = "Couldn't open file " + path;
			}
			else if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && servedHosts.TryGetValue(uri.Host, out var serve))
			{
				content = serve(uri);
				if (content == null) error = "404 Not Found";
			}
			else error = "Cannot resolve destination host";
		}
		/// <summary>
		/// The form, post data and headers are ignored and no request is sent, unlike Unity, where
		/// these overloads send a POST.
		/// </summary>
		public WWW(string url, WWWForm form) : this(url) { }
		public WWW(string url, byte[] postData) : this(url) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }

		public byte[] bytes { get { return content ?? new byte[0]; } }
		public string text { get { return content == null ? "" : System.Text.Encoding.UTF8.GetString(content); } }
		public Texture2D texture { get { var t = new Texture2D(2, 2); LoadImageIntoTexture(t); return t; } }
		public void LoadImageIntoTexture(Texture2D tex) { if (content != null) tex.LoadImage(content); }
		public void Dispose() { }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
	}
}
