// Stand-in for the Unity engine's WWW, WWWForm, AssetBundle, Resources and PlayerPrefs.
// WWW reads file:// URLs from disk at once and http(s):// URLs (GET, or POST of a WWWForm)
// through HttpClient in the background (UnityEngine.Host.Player waits for pending downloads
// before each frame, so runs repeat); LoadFromCacheOrDownload keeps no cache (the version is
// ignored). An asset bundle is a folder named like "data.unity3d"; its assets are its files,
// typed by extension. Resources load from Application.dataPath/Resources. PlayerPrefs keep
// strings in a JSON file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.Host;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private static readonly HttpClient http = new HttpClient();

		private readonly string _url;
		private byte[] _bytes;
		private string _directory;    // a file:// URL that names a folder (an asset bundle)
		private string _error;
		private Task _task;
		private bool _done;
		private Texture2D _texture;
		private AssetBundle _bundle;

		public WWW(string url) : this(url, (WWWForm)null)
		{
		}

		/// <summary>A POST of the form's fields (application/x-www-form-urlencoded); a GET when form is null.</summary>
		public WWW(string url, WWWForm form)
		{
			_url = url ?? "";
			if(_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
				string path = _url.Substring("file://".Length);
				try {
					if(Directory.Exists(path)) {
						_directory = path;
					}
					else {
						_bytes = File.ReadAllBytes(path);
					}
				}
				catch(Exception e) {
					_error = e.Message;
				}
				_done = true;
			}
			else {
				_task = Download(form);
				Player.AddPending(this);
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		// Unity's form-style escaping: UTF-8, space as '+'.
		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s ?? "");
		}

		private async Task Download(WWWForm form)
		{
			try {
				HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, _url);
				if(form != null) {
					request.Content = new FormUrlEncodedContent(form.fields);
				}
				using(request)
				using(HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false)) {
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if(response.IsSuccessStatusCode) {
						_bytes = body;
					}
					else {
						_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch(Exception e) {
				_error = e.Message;
			}
		}

		public bool isDone {
			get {
				if(!_done && _task != null && _task.IsCompleted) {
					_done = true;
				}
				return _done;
			}
		}

		// Blocks until the download has finished (used by the frame loop).
		internal void Wait()
		{
			if(_task != null) {
				try {
					_task.Wait();
				}
				catch(Exception) {
				}
			}
			_done = true;
		}

		/// <summary>Null on success; the status ("404 Not Found") or the failure's message otherwise.</summary>
		public string error { get { return _error; } }

		public string text {
			get { return AssetFiles.DecodeText(_bytes); }
		}

		public Texture2D texture {
			get {
				if(_texture == null) {
					_texture = Texture2D.FromImageBytes(FileName(), _bytes);
				}
				return _texture;
			}
		}

		public AssetBundle assetBundle {
			get {
				if(_bundle == null) {
					if(_directory != null) {
						_bundle = AssetBundle.FromDirectory(_directory);
					}
				}
				return _bundle;
			}
		}

		public void Dispose()
		{
			_bytes = null;
		}

		private string FileName()
		{
			string path = _url;
			int q = path.IndexOfAny(new char[] { '?', '#' });
			if(q >= 0) {
				path = path.Substring(0, q);
			}
			return Path.GetFileNameWithoutExtension(path.TrimEnd('/'));
		}
	}

	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}
	}

	public sealed class AssetBundle : Object
	{
		// "assets/" + lower-cased relative path -> the file's bytes.
		private readonly Dictionary<string, Func<byte[]>> _files = new Dictionary<string, Func<byte[]>>();
		private readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();
		private bool _unloaded;

		private AssetBundle()
		{
		}

		internal static AssetBundle FromDirectory(string directory)
		{
			AssetBundle bundle = new AssetBundle();
			bundle.name = Path.GetFileName(directory.TrimEnd('/', '\\'));
			foreach(string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories)) {
				string rel = Path.GetRelativePath(directory, file).Replace('\\', '/');
				string path = file;
				bundle._files["assets/" + rel.ToLowerInvariant()] = () => File.ReadAllBytes(path);
			}
			return bundle;
		}

		public string[] GetAllAssetNames()
		{
			List<string> names = new List<string>(_files.Keys);
			names.Sort(StringComparer.Ordinal);
			return names.ToArray();
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
		}

		// Matches the full asset name or the file name (with or without extension), ignoring case.
		public Object LoadAsset(string name, Type type)
		{
			if(_unloaded || name == null) {
				return null;
			}
			string key = FindKey(name.ToLowerInvariant(), type);
			if(key == null) {
				return null;
			}
			Object asset;
			if(!_loaded.TryGetValue(key, out asset)) {
				asset = AssetFiles.Make(key, _files[key]());
				_loaded[key] = asset;
			}
			return asset != null && type.IsInstanceOfType(asset) ? asset : null;
		}

		private string FindKey(string lower, Type type)
		{
			if(_files.ContainsKey(lower)) {
				return lower;
			}
			foreach(string key in GetAllAssetNames()) {
				Type made = AssetFiles.TypeFor(key);
				if(made == null || !type.IsAssignableFrom(made)) {
					continue;
				}
				if(Path.GetFileName(key) == lower || Path.GetFileNameWithoutExtension(key) == lower) {
					return key;
				}
			}
			return null;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			_unloaded = true;
			if(unloadAllLoadedObjects) {
				foreach(Object o in _loaded.Values) {
					if(!ReferenceEquals(o, null)) {
						o.destroyed = true;
					}
				}
			}
			_loaded.Clear();
		}
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		/// <summary>The first file Application.dataPath/Resources/PATH.* that makes an asset of the given type.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if(path == null) {
				return null;
			}
			string full = Path.Combine(Application.dataPath, "Resources", path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			string stem = Path.GetFileName(full);
			if(!Directory.Exists(dir)) {
				return null;
			}
			string[] files = Directory.GetFiles(dir);
			Array.Sort(files, StringComparer.Ordinal);
			foreach(string file in files) {
				if(!string.Equals(Path.GetFileNameWithoutExtension(file), stem, StringComparison.OrdinalIgnoreCase)) {
					continue;
				}
				Type made = AssetFiles.TypeFor(file);
				if(made == null || !systemTypeInstance.IsAssignableFrom(made)) {
					continue;
				}
				return AssetFiles.Make(file, File.ReadAllBytes(file));
			}
			return null;
		}
	}

	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.json";
		private static Dictionary<string, string> _values;

		private static Dictionary<string, string> Values {
			get {
				if(_values == null) {
					_values = new Dictionary<string, string>();
					string file = Path.Combine(Application.persistentDataPath, FileName);
					if(File.Exists(file)) {
						try {
							_values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
							          ?? new Dictionary<string, string>();
						}
						catch(JsonException) {
							Debug.LogWarning("PlayerPrefs: unreadable " + file + ", starting empty.");
						}
					}
				}
				return _values;
			}
		}

		// Forget the cached values so they are read from the file again (a restart).
		internal static void Forget()
		{
			_values = null;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static string GetString(string key)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : "";
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
			Save();
		}

		public static void Save()
		{
			string file = Path.Combine(Application.persistentDataPath, FileName);
			File.WriteAllText(file, JsonSerializer.Serialize(Values));
		}
	}
}
