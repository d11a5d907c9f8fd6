// Stand-in for the ANMiniJSON parser bundled with a native-plugins asset (namespace ANMiniJSON):
// Json.Deserialize reads JSON text through System.Text.Json into Dictionary<string, object>,
// List<object>, long, double, string, bool and null; text that is no JSON gives null.
using System.Collections.Generic;
using System.Text.Json;

namespace ANMiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (var document = JsonDocument.Parse(json)) return Read(document.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var dictionary = new Dictionary<string, object>();
					foreach (var property in element.EnumerateObject()) dictionary[property.Name] = Read(property.Value);
					return dictionary;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in element.EnumerateArray()) list.Add(Read(item));
					return list;
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number:
					long whole;
					return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
