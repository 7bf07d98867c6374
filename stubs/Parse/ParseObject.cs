// Stand-in for the Parse SDK's ParseObject: a client copy of one stored object, saved and fetched
// through ParseClient's store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseObject
	{
		internal readonly string className;
		// Server answers replace the whole dictionary (on another thread) instead of changing it.
		Dictionary<string, object> fields = new Dictionary<string, object>();

		public ParseObject(string className)
		{
			this.className = className;
		}

		public string ObjectId { get; private set; }
		public DateTime? CreatedAt { get; private set; }
		public DateTime? UpdatedAt { get; private set; }

		public object this[string key]
		{
			get { return fields[key]; }
			set { fields[key] = value; }
		}

		public bool ContainsKey(string key)
		{
			return fields.ContainsKey(key);
		}

		public T Get<T>(string key)
		{
			return ConvertTo<T>(fields[key]);
		}

		public bool TryGetValue<T>(string key, out T result)
		{
			object value;
			if (fields.TryGetValue(key, out value))
			{
				try
				{
					result = ConvertTo<T>(value);
					return true;
				}
				catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
				{
				}
			}
			result = default(T);
			return false;
		}

		// The seed's numbers are long or double; they come back as whatever number type is asked.
		static T ConvertTo<T>(object value)
		{
			if (value is T) return (T)value;
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		// The fields as they are now, to be sent to the server.
		internal Dictionary<string, object> Snapshot()
		{
			return ParseClient.CopyFields(fields);
		}

		public Task SaveAsync()
		{
			var snapshot = Snapshot();
			var objectId = ObjectId;
			return ParseClient.Run<object>(() => {
				SetStoredState(ParseClient.Save(className, objectId, snapshot));
				return null;
			});
		}

		public Task FetchAsync()
		{
			var objectId = ObjectId;
			return ParseClient.Run<object>(() => {
				Apply(ParseClient.Find(className, objectId));
				return null;
			});
		}

		// Takes the stored copy's fields as well as its id and times.
		internal void Apply(StoredObject row)
		{
			var copy = ParseClient.CopyFields(row.Fields);
			// The server never hands out passwords.
			if (this is ParseUser) copy.Remove("password");
			fields = copy;
			SetStoredState(row);
		}

		void SetStoredState(StoredObject row)
		{
			ObjectId = row.ObjectId;
			CreatedAt = row.CreatedAt;
			UpdatedAt = row.UpdatedAt;
		}
	}
}
