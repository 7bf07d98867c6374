// Stand-in for the Parse SDK's ParseQuery<T>: conditions, order and limit run against
// ParseClient's store; each call gives a new query, as in the SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseQuery<T> where T : ParseObject
	{
		readonly string className;
		readonly List<Func<StoredObject, bool>> conditions;
		readonly string descendingKey;
		readonly int limit;

		/// <summary>
		/// The default limit here is int.MaxValue, so FindAsync returns every match. The Parse
		/// server applies a default limit of 100 when none is set.
		/// </summary>
		public ParseQuery(string className) : this(className, new List<Func<StoredObject, bool>>(), null, int.MaxValue)
		{
		}

		ParseQuery(string className, List<Func<StoredObject, bool>> conditions, string descendingKey, int limit)
		{
			this.className = className;
			this.conditions = conditions;
			this.descendingKey = descendingKey;
			this.limit = limit;
		}

		ParseQuery<T> Where(Func<StoredObject, bool> condition)
		{
			return new ParseQuery<T>(className, new List<Func<StoredObject, bool>>(conditions) { condition }, descendingKey, limit);
		}

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			return Where(x => AreEqual(x.GetValue(key), value));
		}

		public ParseQuery<T> WhereNotEqualTo(string key, object value)
		{
			return Where(x => !AreEqual(x.GetValue(key), value));
		}

		public ParseQuery<T> WhereGreaterThan(string key, object value)
		{
			return Where(x => Compare(x.GetValue(key), value) > 0);
		}

		public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value)
		{
			return Where(x => Compare(x.GetValue(key), value) >= 0);
		}

		public ParseQuery<T> OrderByDescending(string key)
		{
			return new ParseQuery<T>(className, conditions, key, limit);
		}

		public ParseQuery<T> Limit(int count)
		{
			return new ParseQuery<T>(className, conditions, descendingKey, count);
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return ParseClient.Run(() => (IEnumerable<T>)Select().Take(limit).Select(ToClientCopy).ToList());
		}

		public Task<int> CountAsync()
		{
			return ParseClient.Run(() => Select().Count());
		}

		public Task<T> FirstOrDefaultAsync()
		{
			return ParseClient.Run(() => Select().Select(ToClientCopy).FirstOrDefault());
		}

		IEnumerable<StoredObject> Select()
		{
			var rows = ParseClient.Table(className).Where(row => conditions.All(condition => condition(row)));
			if (descendingKey == null) return rows;
			return rows.OrderByDescending(row => row.GetValue(descendingKey), Comparer<object>.Create((a, b) => Compare(a, b) ?? 0));
		}

		T ToClientCopy(StoredObject row)
		{
			var copy = (T)(className == "_User" ? new ParseUser() : new ParseObject(className));
			copy.Apply(row);
			return copy;
		}

		// Numbers compare by value whatever their type (the seed's are long or double); null when
		// the two cannot be compared.
		static int? Compare(object a, object b)
		{
			if (IsNumber(a) && IsNumber(b)) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
			if (a is DateTime && b is DateTime) return ((DateTime)a).CompareTo((DateTime)b);
			if (a is string && b is string) return string.CompareOrdinal((string)a, (string)b);
			return null;
		}

		static bool IsNumber(object value)
		{
			return value is int || value is long || value is float || value is double;
		}

		static bool AreEqual(object a, object b)
		{
			return Compare(a, b) == 0 || Equals(a, b);
		}
	}
}
