// Stand-in for the JSONObject library (JSON parsing for StageData): the parsing is LitJson's; this
// wraps the parsed value with JSONObject's members str, n, list, GetField, HasField and [int].
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class JSONObject
{
    public string str;
    public float n;
    public List<JSONObject> list;

    Dictionary<string, JSONObject> fields;

    public JSONObject(string text) : this(JsonMapper.ToObject(text))
    {
    }

    JSONObject(JsonData data)
    {
        if (data == null)
        {
            return;
        }
        switch (data.GetJsonType())
        {
            case JsonType.String:
                str = (string)data;
                break;
            case JsonType.Int:
                n = (int)data;
                break;
            case JsonType.Long:
                n = (long)data;
                break;
            case JsonType.Double:
                n = (float)(double)data;
                break;
            case JsonType.Array:
                list = new List<JSONObject>();
                foreach (JsonData item in (IList)data)
                {
                    list.Add(new JSONObject(item));
                }
                break;
            case JsonType.Object:
                fields = new Dictionary<string, JSONObject>();
                foreach (string key in data.Keys)
                {
                    fields[key] = new JSONObject(data[key]);
                }
                break;
        }
    }

    public JSONObject this[int index]
    {
        get { return list[index]; }
    }

    public bool HasField(string name)
    {
        return fields != null && fields.ContainsKey(name);
    }

    /// <summary>
    /// The field's value, or null when this is not an object or has no such field.
    /// </summary>
    public JSONObject GetField(string name)
    {
        return HasField(name) ? fields[name] : null;
    }
}
