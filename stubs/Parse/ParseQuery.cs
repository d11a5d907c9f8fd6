// Stand-in for the Parse SDK's ParseQuery<T>: an immutable query (each method answers a new one) on a
// class of the game's server, evaluated there for real: WhereEqualTo, WhereMatches (regex),
// WhereContainedIn, WhereNotContainedIn, OrderBy, Select, Skip, Limit (100 when not set), FindAsync and
// CountAsync, whose tasks complete in a later frame.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Parse.Core.Internal;

namespace Parse
{
	public class ParseQuery<T> where T : ParseObject
	{
		readonly string className;
		readonly JsonObject where = new JsonObject();
		readonly string orderBy;
		readonly HashSet<string> keys;
		readonly int skip;
		readonly int limit = 100;

		internal ParseQuery(string className) { this.className = className; }

		ParseQuery(ParseQuery<T> from, string key = null, JsonNode condition = null, string orderKey = null,
			string selectKey = null, int? skip = null, int? limit = null)
		{
			className = from.className;
			where = (JsonObject)from.where.DeepClone();
			orderBy = orderKey ?? from.orderBy;
			keys = from.keys;
			if (selectKey != null) keys = new HashSet<string>(keys ?? Enumerable.Empty<string>()) { selectKey };
			this.skip = skip ?? from.skip;
			this.limit = limit ?? from.limit;
			if (key == null) return;
			// An equality replaces what was asked of the key; operators add to the key's other operators.
			if (IsOperator(condition) && IsOperator(where[key]))
				foreach (var op in condition.AsObject().ToList()) { condition.AsObject().Remove(op.Key); where[key][op.Key] = op.Value; }
			else where[key] = condition;
		}

		static bool IsOperator(JsonNode node) { return node is JsonObject o && o.Any(p => p.Key.StartsWith("$")); }
		static JsonObject Operator(string name, JsonNode value) { return new JsonObject { [name] = value }; }

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			return new ParseQuery<T>(this, key, Codec.Encode(value));
		}

		public ParseQuery<T> WhereMatches(string key, string regex, string modifiers = null)
		{
			var ops = Operator("$regex", regex);
			if (!string.IsNullOrEmpty(modifiers)) ops["$options"] = modifiers;
			return new ParseQuery<T>(this, key, ops);
		}

		public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
		{
			return new ParseQuery<T>(this, key, Operator("$in", Codec.Encode(values.ToList())));
		}

		public ParseQuery<T> WhereNotContainedIn<TIn>(string key, IEnumerable<TIn> values)
		{
			return new ParseQuery<T>(this, key, Operator("$nin", Codec.Encode(values.ToList())));
		}

		public ParseQuery<T> OrderBy(string key) { return new ParseQuery<T>(this, orderKey: key); }
		public ParseQuery<T> Select(string key) { return new ParseQuery<T>(this, selectKey: key); }
		public ParseQuery<T> Skip(int count) { return new ParseQuery<T>(this, skip: count); }
		public ParseQuery<T> Limit(int count) { return new ParseQuery<T>(this, limit: count); }

		public Task<IEnumerable<T>> FindAsync()
		{
			return Codec.Later(() => (IEnumerable<T>)ParseServer.Server.Query(className, where, orderBy, keys, skip, limit)
				.Select(row => (T)ParseObject.FromServer(className, row, true)).ToList());
		}

		public Task<int> CountAsync()
		{
			return Codec.Later(() => ParseServer.Server.Count(className, where));
		}
	}
}
