using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Makes HTTP requests in a coroutine. onSuccess gets the reply body as a string, or as a string[]
/// of one JSON text per element when the body is a JSON array; onFail gets the error. Exactly one
/// of the two is called.
/// </summary>
public class REST : MonoBehaviour
{
	public void doGet(string url, Dictionary<string, string> query, Utils.AnonDataReplyFunction onSuccess, Utils.AnonDataReplyFunction onFail)
	{
		if(query != null)
		{
			string separator = url.Contains("?") ? "&" : "?";
			foreach(KeyValuePair<string, string> pair in query)
			{
				url += separator + WWW.EscapeURL(pair.Key) + "=" + WWW.EscapeURL(pair.Value);
				separator = "&";
			}
		}
		StartCoroutine(doRequest(new WWW(url), onSuccess, onFail));
	}

	public void doPost(string url, Hashtable fields, Utils.AnonDataReplyFunction onSuccess, Utils.AnonDataReplyFunction onFail)
	{
		WWWForm form = new WWWForm();
		foreach(DictionaryEntry field in fields)
		{
			form.AddField(field.Key.ToString(), field.Value.ToString());
		}
		StartCoroutine(doRequest(new WWW(url, form), onSuccess, onFail));
	}

	private IEnumerator doRequest(WWW www, Utils.AnonDataReplyFunction onSuccess, Utils.AnonDataReplyFunction onFail)
	{
		yield return www;

		string error = www.error;
		string body = www.text;
		www.Dispose();

		if(!string.IsNullOrEmpty(error))
		{
			if(onFail != null) { onFail(error); }
			yield break;
		}

		object reply = body;
		if(body.TrimStart().StartsWith("["))
		{
			JsonData array = JsonMapper.ToObject(body);
			string[] elements = new string[array.Count];
			for(int i = 0; i < array.Count; ++i)
			{
				elements[i] = array[i].ToJson();
			}
			reply = elements;
		}
		if(onSuccess != null) { onSuccess(reply); }
	}
}
