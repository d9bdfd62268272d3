/*
 * Tests the REST component against an HttpListener on a free local port, served on a background
 * task. Serve records the method, query and form of each request in _lastRequest and answers by
 * path. Each test makes one call through doGet or doPost with OnSuccess and OnFail. It then steps
 * frames until either has fired and checks what was delivered and what reached the server.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public class RESTTests : IDisposable
{
	HttpListener _server = new HttpListener();
	string _url;
	string _lastRequest;
	REST _rest;
	List<object> _replies = new List<object>();
	List<object> _errors = new List<object>();

	public RESTTests()
	{
		Player.Reset();
		_url = "http://127.0.0.1:" + TestScene.FreePort() + "/";
		_server.Prefixes.Add(_url);
		_server.Start();
		// Serve runs unawaited for the life of the test instance, until Dispose closes the
		// listener.
		Task.Run(Serve);
		_rest = new GameObject("RaldeRaClient").AddComponent<REST>();
	}

	// "array" answers a JSON array, "fail" a 500; anything else echoes the request's query or form.
	async Task Serve()
	{
		while(_server.IsListening)
		{
			HttpListenerContext context = await _server.GetContextAsync();
			// A GET has an empty body, so _lastRequest becomes the method followed by the query. A
			// POST has no query, so it is followed by the form instead.
			string form = new StreamReader(context.Request.InputStream).ReadToEnd();
			// The query keeps its leading '?', which HttpUtility.ParseQueryString drops in the
			// tests.
			_lastRequest = context.Request.HttpMethod + " " + context.Request.Url.Query + form;
			string body = "{\"EntryID\":\"7\"}";
			if(context.Request.Url.AbsolutePath == "/array") { body = "[{\"data\":\"a\"}, {\"EntryID\":2}]"; }
			// The 500 status is set before the body is written, and the default body is still sent
			// with it.
			if(context.Request.Url.AbsolutePath == "/fail") { context.Response.StatusCode = 500; }
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body);
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	public void Dispose()
	{
		_server.Close();
	}

	void OnSuccess(object reply) { _replies.Add(reply); }
	void OnFail(object error) { _errors.Add(error); }

	[Fact]
	public void GetPassesTheBodyAsString()
	{
		// The space and '&' in player_id must be escaped in the query for the value to parse back
		// whole.
		_rest.doGet(_url + "text", new Dictionary<string, string> { { "player_id", "a b&c" }, { "game_id", "9" } }, OnSuccess, OnFail);
		TestScene.StepUntil(() => _replies.Count + _errors.Count > 0);

		// The reply is passed as the raw body string.
		Assert.Equal(new object[] { "{\"EntryID\":\"7\"}" }, _replies);
		Assert.Empty(_errors);
		System.Collections.Specialized.NameValueCollection query = System.Web.HttpUtility.ParseQueryString(_lastRequest.Substring("GET ".Length));
		Assert.Equal("a b&c", query["player_id"]);
		Assert.Equal("9", query["game_id"]);
	}

	[Fact]
	public void ArrayBodyComesAsOneJsonTextPerElement()
	{
		// A top-level array is split: the reply is a string[] holding the JSON text of each
		// element.
		_rest.doGet(_url + "array", null, OnSuccess, OnFail);
		TestScene.StepUntil(() => _replies.Count + _errors.Count > 0);

		string[] elements = Assert.IsType<string[]>(Assert.Single(_replies));
		Assert.Equal(2, elements.Length);
		Assert.Equal("a", LitJson.JsonMapper.ToObject(elements[0])["data"].ToString());
		Assert.Equal("2", LitJson.JsonMapper.ToObject(elements[1])["EntryID"].ToString());
	}

	[Fact]
	public void PostSendsTheFieldsFormEncoded()
	{
		// The '=', '&' and '+' in data must be form-encoded for the value to arrive unchanged.
		_rest.doPost(_url + "text", Utils.Hash("game_id", "9", "data", "x=1&y+"), OnSuccess, OnFail);
		TestScene.StepUntil(() => _replies.Count + _errors.Count > 0);

		Assert.Single(_replies);
		Assert.StartsWith("POST ", _lastRequest);
		System.Collections.Specialized.NameValueCollection form = System.Web.HttpUtility.ParseQueryString(_lastRequest.Substring("POST ".Length));
		Assert.Equal("x=1&y+", form["data"]);
		Assert.Equal("9", form["game_id"]);
	}

	[Fact]
	public void ErrorGoesToOnFailOnly()
	{
		_rest.doGet(_url + "fail", null, OnSuccess, OnFail);
		TestScene.StepUntil(() => _replies.Count + _errors.Count > 0);
		// One more frame is stepped after the error, so a late success call would show up in
		// _replies.
		Player.Step();

		Assert.Empty(_replies);
		Assert.Contains("500", Assert.Single(_errors).ToString());
	}
}
