// Stand-in for the Parse server behind the SDK: an in-memory store for the run, seeded from
// data/server/<Class>.json (arrays of rows; {"__type": "File", "name": "<path in data/>"} is a
// file), answering on thread-pool tasks as the SDK does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LitJson;

namespace Parse
{
	public static class ParseClient
	{
		// Set this or PARSE_SERVER_DOWN=1 and every call fails with ConnectionFailed.
		public static volatile bool IsServerDown;

		static readonly object storeLock = new object();
		static Dictionary<string, List<StoredObject>> tables = new Dictionary<string, List<StoredObject>>();

		// Loads the seed into a fresh store and logs out.
		public static void Initialize(string dataDirectory)
		{
			var seeded = new Dictionary<string, List<StoredObject>>();
			var now = DateTime.UtcNow;
			foreach (var path in Directory.GetFiles(Path.Combine(dataDirectory, "server"), "*.json"))
			{
				var table = new List<StoredObject>();
				JsonData rows = JsonMapper.ToObject(File.ReadAllText(path));
				for (int i = 0; i < rows.Count; i++)
				{
					table.Add(new StoredObject {
						ObjectId = NewObjectId(),
						CreatedAt = now,
						UpdatedAt = now,
						Fields = (Dictionary<string, object>)FromJson(rows[i], dataDirectory)
					});
				}
				seeded[Path.GetFileNameWithoutExtension(path)] = table;
			}
			lock (storeLock)
			{
				tables = seeded;
			}
			ParseUser.currentUser = null;
		}

		static object FromJson(JsonData data, string dataDirectory)
		{
			if (data == null) return null;
			if (data.IsObject)
			{
				if (data.Keys.Contains("__type") && (string)data["__type"] == "File")
				{
					return new ParseFile(new Uri(Path.GetFullPath(Path.Combine(dataDirectory, (string)data["name"]))));
				}
				var fields = new Dictionary<string, object>();
				foreach (var key in data.Keys) fields[key] = FromJson(data[key], dataDirectory);
				return fields;
			}
			if (data.IsArray)
			{
				var list = new List<object>();
				for (int i = 0; i < data.Count; i++) list.Add(FromJson(data[i], dataDirectory));
				return list;
			}
			if (data.IsString) return (string)data;
			if (data.IsBoolean) return (bool)data;
			if (data.IsDouble) return (double)data;
			return data.IsInt ? (long)(int)data : (long)data;
		}

		static string NewObjectId()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 10);
		}

		// One request to the server: on the thread pool, failing while the server is down. The server
		// answers one request at a time, each taking a millisecond, as answers come over a network.
		internal static Task<T> Run<T>(Func<T> request)
		{
			return Task.Run(() => {
				if (IsServerDown || Environment.GetEnvironmentVariable("PARSE_SERVER_DOWN") == "1")
				{
					throw new ParseException(ParseException.ErrorCode.ConnectionFailed, "Cannot reach the server.");
				}
				lock (storeLock)
				{
					System.Threading.Thread.Sleep(1);
					return request();
				}
			});
		}

		// The calls below run inside Run, holding the store's lock.

		internal static List<StoredObject> Table(string className)
		{
			List<StoredObject> table;
			if (!tables.TryGetValue(className, out table))
			{
				table = new List<StoredObject>();
				tables[className] = table;
			}
			return table;
		}

		internal static StoredObject Find(string className, string objectId)
		{
			var row = Table(className).Find(x => x.ObjectId == objectId);
			if (row == null) throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No " + className + " " + objectId + ".");
			return row;
		}

		// Stores the fields (a copy the caller made) over the stored ones; a new object when objectId is null.
		internal static StoredObject Save(string className, string objectId, Dictionary<string, object> fields)
		{
			var now = DateTime.UtcNow;
			StoredObject row;
			if (objectId == null)
			{
				row = new StoredObject { ObjectId = NewObjectId(), CreatedAt = now, Fields = new Dictionary<string, object>() };
				Table(className).Add(row);
			}
			else
			{
				row = Find(className, objectId);
			}
			foreach (var pair in fields) row.Fields[pair.Key] = pair.Value;
			row.UpdatedAt = now;
			return row;
		}

		// Stored copies and client copies share no lists or dictionaries.
		internal static Dictionary<string, object> CopyFields(Dictionary<string, object> fields)
		{
			var copy = new Dictionary<string, object>();
			foreach (var pair in fields) copy[pair.Key] = Copy(pair.Value);
			return copy;
		}

		static object Copy(object value)
		{
			var list = value as List<object>;
			if (list != null) return list.ConvertAll(Copy);
			var fields = value as Dictionary<string, object>;
			if (fields != null) return CopyFields(fields);
			return value;
		}
	}

	internal class StoredObject
	{
		public string ObjectId;
		public DateTime CreatedAt;
		public DateTime UpdatedAt;
		public Dictionary<string, object> Fields;

		public object GetValue(string key)
		{
			switch (key)
			{
			case "objectId": return ObjectId;
			case "createdAt": return CreatedAt;
			case "updatedAt": return UpdatedAt;
			}
			object value;
			Fields.TryGetValue(key, out value);
			return value;
		}
	}
}
