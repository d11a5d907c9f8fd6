// Stand-in for the Parse SDK's ParseObject: a row of a class on the game's server (stubs/ParseServer)
// with its fields, saved, fetched and deleted through tasks that complete in a later frame; subclasses
// named by [ParseClassName] whose properties map to fields through [ParseFieldName]; and
// RegisterSubclass, after which objects of that class that come from the server are of the subclass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Parse.Core.Internal;

namespace Parse
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ParseClassNameAttribute : Attribute
	{
		internal readonly string className;
		public ParseClassNameAttribute(string className) { this.className = className; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ParseFieldNameAttribute : Attribute
	{
		internal readonly string fieldName;
		public ParseFieldNameAttribute(string fieldName) { this.fieldName = fieldName; }
	}

	public class ParseObject
	{
		static readonly Dictionary<string, Type> subclasses = new Dictionary<string, Type>();
		static readonly Dictionary<(Type, string), string> fieldNames = new Dictionary<(Type, string), string>();

		internal readonly string className;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly HashSet<string> dirty = new HashSet<string>();
		bool dataAvailable = true;

		public ParseObject(string className) { this.className = className; }

		/// <summary>For subclasses: the class name comes from their [ParseClassName].</summary>
		protected ParseObject()
		{
			var attribute = GetType().GetCustomAttribute<ParseClassNameAttribute>();
			if (attribute == null) throw new InvalidOperationException(GetType().Name + " has no [ParseClassName].");
			className = attribute.className;
		}

		public static void RegisterSubclass<T>() where T : ParseObject, new()
		{
			var attribute = typeof(T).GetCustomAttribute<ParseClassNameAttribute>();
			if (attribute == null) throw new ArgumentException(typeof(T).Name + " has no [ParseClassName].");
			subclasses[attribute.className] = typeof(T);
		}

		public string ObjectId { get; set; }
		public DateTime? UpdatedAt { get; private set; }

		/// <summary>False for a pointer to a row whose fields were not fetched.</summary>
		public bool IsDataAvailable { get { return dataAvailable; } }

		public object this[string key]
		{
			get
			{
				if (!values.TryGetValue(key, out var value))
				{
					if (!dataAvailable) throw new InvalidOperationException("ParseObject has no data for this key. Call FetchAsync() to get the data.");
					throw new KeyNotFoundException("Key " + key + " not found in " + className + ".");
				}
				return value;
			}
			set { values[key] = value; dirty.Add(key); }
		}

		public T Get<T>(string key) { return Codec.To<T>(this[key]); }

		public bool TryGetValue<T>(string key, out T result)
		{
			result = default(T);
			if (!values.TryGetValue(key, out var value)) return false;
			try { result = Codec.To<T>(value); return true; }
			catch (InvalidCastException) { return false; }
		}

		public bool ContainsKey(string key) { return values.ContainsKey(key); }

		public void Add(string key, object value)
		{
			if (values.ContainsKey(key)) throw new ArgumentException("Key already exists", key);
			this[key] = value;
		}

		public bool HasSameId(ParseObject other)
		{
			return other != null && className == other.className && ObjectId == other.ObjectId;
		}

		protected T GetProperty<T>([CallerMemberName] string propertyName = null)
		{
			return TryGetValue(FieldName(propertyName), out T result) ? result : default(T);
		}

		protected void SetProperty<T>(T value, [CallerMemberName] string propertyName = null)
		{
			this[FieldName(propertyName)] = value;
		}

		/// <summary>The field of a subclass property: its [ParseFieldName], else the property's own name.</summary>
		string FieldName(string propertyName)
		{
			var key = (GetType(), propertyName);
			if (!fieldNames.TryGetValue(key, out string field))
			{
				var property = GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				field = property?.GetCustomAttribute<ParseFieldNameAttribute>()?.fieldName ?? propertyName;
				fieldNames[key] = field;
			}
			return field;
		}

		public static ParseQuery<ParseObject> GetQuery(string className) { return new ParseQuery<ParseObject>(className); }

		/// <summary>Creates the row (or writes the fields changed since the last save) on the server.</summary>
		public Task SaveAsync()
		{
			JsonObject fields;
			var sent = (ObjectId == null ? values.Keys : (IEnumerable<string>)dirty).ToList();
			try { fields = new JsonObject(sent.Select(k => KeyValuePair.Create(k, Codec.Encode(values[k])))); }
			catch (Exception e) { return Codec.Later<bool>(() => throw e); }
			dirty.Clear();
			return Codec.Later(() =>
			{
				JsonObject saved;
				try { saved = ParseServer.Server.Save(className, ObjectId, fields); }
				catch { dirty.UnionWith(sent); throw; }
				ObjectId = ParseServer.Server.Str(saved, "objectId");
				UpdatedAt = Codec.ParseDate(ParseServer.Server.Str(saved, "updatedAt"));
				return true;
			});
		}

		public static Task SaveAllAsync<T>(IEnumerable<T> objects) where T : ParseObject
		{
			var saves = objects.Select(o => o.SaveAsync()).ToList();
			// Runs after every save above, in the same frame.
			return Codec.Later(() =>
			{
				var failed = saves.Where(t => t.IsFaulted).SelectMany(t => t.Exception.InnerExceptions).ToList();
				if (failed.Count > 0) throw new AggregateException(failed);
				return true;
			});
		}

		internal Task<T> Fetch<T>() where T : ParseObject
		{
			return Codec.Later(() =>
			{
				if (ObjectId == null) throw new InvalidOperationException("Can't fetch an object that was never saved.");
				Fill(ParseServer.Server.Get(className, ObjectId), true);
				return (T)this;
			});
		}

		public Task DeleteAsync()
		{
			return Codec.Later(() =>
			{
				if (ObjectId != null) ParseServer.Server.Delete(className, ObjectId);
				return true;
			});
		}

		/// <summary>An object of the class (the registered subclass, if any) with what the server sent:
		/// a whole row, or a pointer (objectId only, data not available).</summary>
		internal static ParseObject FromServer(string className, JsonObject row, bool withData)
		{
			var obj = subclasses.TryGetValue(className, out var type)
				? (ParseObject)Activator.CreateInstance(type, true)
				: new ParseObject(className);
			obj.Fill(row, withData);
			return obj;
		}

		void Fill(JsonObject row, bool withData)
		{
			ObjectId = ParseServer.Server.Str(row, "objectId");
			dataAvailable = withData;
			if (!withData) return;
			values.Clear();
			dirty.Clear();
			foreach (var field in row)
				switch (field.Key)
				{
					case "objectId": case "__type": case "className": case "createdAt": break;
					case "updatedAt": UpdatedAt = Codec.ParseDate(field.Value.GetValue<string>()); break;
					default: values[field.Key] = Codec.Decode(field.Value); break;
				}
		}
	}

	public static class ParseExtensions
	{
		/// <summary>Reads the object's fields from the server into it; answers the object itself.</summary>
		public static Task<T> FetchAsync<T>(this T obj) where T : ParseObject
		{
			return obj.Fetch<T>();
		}
	}
}
