// Stand-in for the Parse SDK's ParseCloud (cloud functions of the game's server, answers converted to
// the asked type), ParseConfig (the server's config parameters; the last one fetched), ParseFile (a
// file the server serves, as a file:// address), ParseClient (the server's address) and
// ParseInitializeBehaviour (the SDK's MonoBehaviour). Every task completes in a later frame.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Parse.Core.Internal;
using UnityEngine;

namespace Parse
{
	public static class ParseCloud
	{
		/// <summary>Runs the server's function; unknown functions and server errors give a faulted task.</summary>
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			JsonObject encoded;
			try { encoded = (JsonObject)Codec.Encode(parameters ?? new Dictionary<string, object>()); }
			catch (Exception e) { return Codec.Later<T>(() => throw e); }
			return Codec.Later(() => Codec.To<T>(Codec.Decode(ParseServer.CloudFunctions.Call(name, encoded))));
		}
	}

	public class ParseConfig
	{
		static ParseConfig current;
		readonly Dictionary<string, object> values;

		static ParseConfig() { Engine.OnReset += () => current = null; }
		ParseConfig(Dictionary<string, object> values) { this.values = values; }

		/// <summary>The config that GetAsync fetched last; an empty one before the first fetch.</summary>
		public static ParseConfig CurrentConfig
		{
			get { return current ?? new ParseConfig(new Dictionary<string, object>()); }
		}

		public static Task<ParseConfig> GetAsync()
		{
			return Codec.Later(() => current = new ParseConfig((Dictionary<string, object>)Codec.Decode(ParseServer.Server.Config())));
		}

		public T Get<T>(string key)
		{
			if (!values.TryGetValue(key, out var value)) throw new KeyNotFoundException("Config has no key " + key + ".");
			return Codec.To<T>(value);
		}

		public bool TryGetValue<T>(string key, out T result)
		{
			result = default(T);
			if (!values.TryGetValue(key, out var value)) return false;
			try { result = Codec.To<T>(value); return true; }
			catch (InvalidCastException) { return false; }
		}
	}

	public class ParseFile
	{
		internal readonly string name;
		internal ParseFile(string name, Uri url) { this.name = name; Url = url; }
		public Uri Url { get; private set; }
	}

	public static class ParseClient
	{
		public struct Configuration
		{
			public string Server { get; internal set; }
		}

		public static Configuration CurrentConfiguration
		{
			get { return new Configuration { Server = ParseServer.Server.Address }; }
		}
	}

	/// <summary>The SDK's component; the game's subclass overrides Awake.</summary>
	public class ParseInitializeBehaviour : MonoBehaviour
	{
		public virtual void Awake() { }
	}
}
