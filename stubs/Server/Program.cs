// Stand-in web server for the platforms the game talks to, which can't be had here: the game's own
// backend ("BQ", reached through BQServer) and the RaldeRa portal (RaldeRaClient). It answers only
// what those clients call, on 127.0.0.1, and keeps the sessions in memory while it runs.
//   --port N            the port to listen on (default 8080)
//   --logged-in ID      the portal's logged-in player (its EntryID, a student); without it nobody
//                       is logged in
// Signed requests are signed with a random key made for each run.
// Point the game at it with: example --server http://127.0.0.1:N
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace StandInServer
{
	public class PlatformServer : IDisposable
	{
		class Session { public string EntryID; public string player_id; public string game_id; public string data; }

		readonly HttpListener _listener = new HttpListener();
		readonly List<Session> _sessions = new List<Session>();
		readonly string _loggedIn;
		readonly byte[] _secret = RandomNumberGenerator.GetBytes(32);
		int _nextEntryID = 1;

		public PlatformServer(int port, string loggedIn)
		{
			_loggedIn = loggedIn;
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			Task.Run(Serve);
		}

		public void Dispose()
		{
			_listener.Close();
		}

		async Task Serve()
		{
			while (_listener.IsListening) {
				HttpListenerContext context;
				try { context = await _listener.GetContextAsync(); }
				catch (Exception) { return; }
				HttpListenerRequest request = context.Request;
				NameValueCollection fields = HttpUtility.ParseQueryString(request.HttpMethod == "POST" ? new StreamReader(request.InputStream).ReadToEnd() : request.Url.Query);
				int status = 200;
				object reply;
				lock (_sessions) { reply = Answer(request.HttpMethod, request.Url.AbsolutePath, fields, ref status); }
				Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status);
				byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		object Answer(string method, string path, NameValueCollection fields, ref int status)
		{
			const string sessions = "/api/players-game-sessions";
			if (method == "POST" && path.EndsWith("/create_signedrequest.php")) {
				string username = fields["username"], appID = fields["app_id"];
				if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(appID))
					return new Dictionary<string, string> { { "error", "username and app_id are required" } };
				return new Dictionary<string, string> { { "signed_request", Sign(username, appID) } };
			}
			if (method == "GET" && path == "/api/players/logged-in")
				return _loggedIn == null ? new Dictionary<string, string>() : new Dictionary<string, string> { { "EntryID", _loggedIn }, { "player_type", "student" } };
			if (method == "GET" && path == sessions)
				return _sessions.FindAll(s => s.player_id == fields["player_id"] && s.game_id == fields["game_id"]).ConvertAll(s => new { s.EntryID, s.data });
			if (method == "POST" && path == sessions && _loggedIn != null && fields["game_id"] != null && fields["data"] != null) {
				Session created = new Session { EntryID = (_nextEntryID++).ToString(), player_id = _loggedIn, game_id = fields["game_id"], data = fields["data"] };
				_sessions.Add(created);
				return new { created.EntryID };
			}
			if (method == "POST" && path.StartsWith(sessions + "/") && fields["data"] != null) {
				Session session = _sessions.Find(s => s.EntryID == path.Substring(sessions.Length + 1));
				if (session != null) {
					session.data = fields["data"];
					return new { session.EntryID, session.data };
				}
			}
			status = 404;
			return new Dictionary<string, string> { { "error", "no such call: " + method + " " + path } };
		}

		// A signed request: Base64url of the HMAC-SHA256 of the payload, a dot, Base64url of the payload.
		string Sign(string username, string appID)
		{
			string payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new { username, app_id = appID, issued_at = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }));
			return Base64Url(HMACSHA256.HashData(_secret, Encoding.ASCII.GetBytes(payload))) + "." + payload;
		}

		static string Base64Url(byte[] bytes)
		{
			return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		public static void Main(string[] args)
		{
			int port = 8080;
			string loggedIn = null;
			for (int i = 0; i + 1 < args.Length; i += 2) {
				switch (args[i]) {
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--logged-in": loggedIn = args[i + 1]; break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return;
				}
			}
			using (new PlatformServer(port, loggedIn)) {
				Console.WriteLine("listening on http://127.0.0.1:" + port + (loggedIn == null ? ", nobody logged in" : ", player " + loggedIn + " logged in"));
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
