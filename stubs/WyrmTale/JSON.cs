// Stand-in for the WyrmTale JSON helper (WyrmTale.JSON): one JSON object as a dictionary of named
// fields (ints, numbers, strings, bools, arrays and lists, nested JSON objects), written and parsed
// through System.Text.Json. Parsed objects become JSON, arrays object[], whole numbers int (long
// when too big), other numbers double. A missing key reads as 0, "", an empty JSON or an empty
// array, so calls can be chained; text that is no JSON object parses to no fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace WyrmTale
{
	public class JSON
	{
		public Dictionary<string, object> fields { get; set; } = new Dictionary<string, object>();

		public object this[string key]
		{
			get { object value; return fields.TryGetValue(key, out value) ? value : null; }
			set { fields[key] = value; }
		}

		public string serialized
		{
			get { return Serialize(this); }
			set
			{
				fields = new Dictionary<string, object>();
				if (string.IsNullOrWhiteSpace(value)) return;
				try
				{
					using (var document = JsonDocument.Parse(value))
					{
						var parsed = Read(document.RootElement) as JSON;
						if (parsed != null) fields = parsed.fields;
					}
				}
				catch (JsonException) { }
			}
		}

		public int ToInt(string key) { return AsInt(this[key]); }
		public float ToFloat(string key) { return (float)AsDouble(this[key]); }
		public string ToString(string key) { return AsText(this[key]); }
		public JSON ToJSON(string key) { return AsJSON(this[key]); }

		/// <summary>The array or list under key, each item read as T; a single value gives one item.</summary>
		public T[] ToArray<T>(string key)
		{
			object value = this[key];
			var items = new List<T>();
			if (value == null) return items.ToArray();
			if (value is IEnumerable list && !(value is string) && !(value is IDictionary))
				foreach (object item in list) items.Add(As<T>(item));
			else
				items.Add(As<T>(value));
			return items.ToArray();
		}

		static T As<T>(object value)
		{
			if (value is T same) return same;
			Type type = typeof(T);
			if (type == typeof(JSON)) return (T)(object)AsJSON(value);
			if (type == typeof(string)) return (T)(object)AsText(value);
			if (type == typeof(int)) return (T)(object)AsInt(value);
			if (type == typeof(float)) return (T)(object)(float)AsDouble(value);
			if (type == typeof(double)) return (T)(object)AsDouble(value);
			if (value == null) return default(T);
			return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		static JSON AsJSON(object value)
		{
			if (value is JSON json) return json;
			if (value is IDictionary<string, object> dictionary) return new JSON { fields = new Dictionary<string, object>(dictionary) };
			return new JSON();
		}

		static string AsText(object value)
		{
			if (value == null) return string.Empty;
			if (value is string text) return text;
			if (value is JSON json) return json.serialized;
			if (value is IFormattable formattable) return formattable.ToString(null, CultureInfo.InvariantCulture);
			if (value is IEnumerable) return Serialize(value);
			return value.ToString();
		}

		static double AsDouble(object value)
		{
			if (value == null) return 0;
			if (value is bool flag) return flag ? 1 : 0;
			if (value is string text)
			{
				double parsed;
				return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? parsed : 0;
			}
			if (value is IConvertible convertible) return convertible.ToDouble(CultureInfo.InvariantCulture);
			return 0;
		}

		static int AsInt(object value)
		{
			if (value is int whole) return whole;
			int parsed;
			if (value is string text && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed)) return parsed;
			return (int)AsDouble(value);
		}

		static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var json = new JSON();
					foreach (var property in element.EnumerateObject()) json.fields[property.Name] = Read(property.Value);
					return json;
				case JsonValueKind.Array:
					var items = new List<object>();
					foreach (var item in element.EnumerateArray()) items.Add(Read(item));
					return items.ToArray();
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number:
					int i; long l;
					if (element.TryGetInt32(out i)) return i;
					if (element.TryGetInt64(out l)) return l;
					return element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		static string Serialize(object value)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					Write(writer, value);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter writer, object value)
		{
			switch (value)
			{
				case null: writer.WriteNullValue(); break;
				case string text: writer.WriteStringValue(text); break;
				case bool flag: writer.WriteBooleanValue(flag); break;
				case JSON json:
					writer.WriteStartObject();
					foreach (var field in json.fields) { writer.WritePropertyName(field.Key); Write(writer, field.Value); }
					writer.WriteEndObject();
					break;
				case IDictionary dictionary:
					writer.WriteStartObject();
					foreach (DictionaryEntry entry in dictionary) { writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture)); Write(writer, entry.Value); }
					writer.WriteEndObject();
					break;
				case IEnumerable list:
					writer.WriteStartArray();
					foreach (object item in list) Write(writer, item);
					writer.WriteEndArray();
					break;
				case float single:
					if (float.IsFinite(single)) writer.WriteNumberValue(single); else writer.WriteStringValue(AsText(single));
					break;
				case double number:
					if (double.IsFinite(number)) writer.WriteNumberValue(number); else writer.WriteStringValue(AsText(number));
					break;
				case Enum choice: writer.WriteNumberValue(Convert.ToInt64(choice, CultureInfo.InvariantCulture)); break;
				case int or long or short or byte or sbyte or uint or ushort or ulong or decimal:
					writer.WriteRawValue(AsText(value)); break;
				default: writer.WriteStringValue(AsText(value)); break;
			}
		}
	}
}
