// Stand-in for the game's JSON helper class (its source is not in the first commit): JsonDecode
// parses JSON text with LitJson (NuGet LitJson 0.19.0) and hands back plain .NET values: Hashtable
// for objects, ArrayList for arrays, string, double for every number, bool, and null. It sets
// success to false (and returns null) for text that isn't one JSON value. No JsonEncode: nothing
// calls it.
using System;
using System.Collections;
using LitJson;

public class JSON
{
	public static object JsonDecode(string json, ref bool success)
	{
		success = false;
		if (json == null)
			return null;

		// LitJson reads only an object or an array at the top, so the text goes inside an array
		// of its own, which must then hold exactly one value and end the input.
		JsonData wrapped;
		try {
			JsonReader reader = new JsonReader("[" + json + "]");
			reader.AllowComments = false;
			reader.AllowSingleQuotedStrings = false;
			wrapped = JsonMapper.ToObject(reader);
			if (reader.Read())
				return null;
		}
		catch (Exception) {
			return null;
		}

		if (wrapped == null || !wrapped.IsArray || wrapped.Count != 1)
			return null;

		success = true;
		return toPlain(wrapped[0]);
	}

	private static object toPlain(JsonData data)
	{
		if (data == null)
			return null;

		switch (data.GetJsonType()) {
		case JsonType.Object:
			Hashtable table = new Hashtable();
			foreach (DictionaryEntry entry in (IDictionary)data)
				table[entry.Key] = toPlain(entry.Value as JsonData);
			return table;
		case JsonType.Array:
			ArrayList list = new ArrayList();
			for (int i = 0; i < data.Count; i++)
				list.Add(toPlain(data[i]));
			return list;
		case JsonType.String:
			return (string)data;
		case JsonType.Int:
			return (double)(int)data;
		case JsonType.Long:
			return (double)(long)data;
		case JsonType.Double:
			return (double)data;
		case JsonType.Boolean:
			return (bool)data;
		default:
			return null;
		}
	}
}
