/*
 * Loads JSON, sprites and asset bundles from a base URL that is either the server's asset URL or
 * the local data folder, and keeps each kind in its own dictionary so repeat requests skip the
 * network. The public loaders start coroutines that check the cache, call back at once on a hit,
 * and otherwise fetch with WWW, store the result and then call back. The addBundle helpers pour a
 * loaded bundle's contents into the same caches, so later sprite, audio or JSON requests for those
 * names hit without a download. JSON and bundle keys carry the base URL as a prefix, while sprite
 * and audio keys are relative paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Security.Cryptography;

public class AssetManager : MonoBehaviour {
	public enum AssetType {
		JSON,
		Text,
		SpriteAsset,
		AudioAsset
	}

	public enum LoadType {
		Local,
		Server
	}

	public delegate void onJsonDataLoaded(LitJson.JsonData data);
	public delegate void onAssetLoaded(GameObject assetObj);
	public delegate void onBundleLoaded(AssetBundle bundle);
	public delegate void onAudioDataLoaded(AudioClip data);

	/// <summary>
	/// The caches are created in Awake, so any loader or fetcher called before this component has
	/// awoken meets a null dictionary.
	/// </summary>
	private Dictionary<string, Sprite>			_spriteCache;
	private Dictionary<string, LitJson.JsonData>	_jsonCache;
	private Dictionary<string, TextAsset>		_textCache;
	private Dictionary<string, AudioClip>		_audioCache;
	private Dictionary<string, AssetBundle>		_bundleCache;

	/// <summary>
	/// Selects the base in currentAssetURL; since JSON and bundle keys include that base, changing
	/// it at runtime hides entries cached under the other base.
	/// </summary>
	public LoadType		loadType		= LoadType.Server;
	/// <summary>
	/// When set, resolveURLResolution rewrites every path passed to downloadTexture to its
	/// "-lowres" variant.
	/// </summary>
	public bool 		lowResMode		= true;
	/// <summary>
	/// Passed as the version to LoadFromCacheOrDownload, so raising it makes Unity fetch a bundle
	/// again instead of reusing its stored copy.
	/// </summary>
	public int			bundleVersions	= 1;

	void Awake() {
		_spriteCache	= new Dictionary<string, Sprite>();
		_jsonCache		= new Dictionary<string, LitJson.JsonData>();
		_textCache		= new Dictionary<string, TextAsset>();
		_audioCache		= new Dictionary<string, AudioClip>();
		_bundleCache	= new Dictionary<string, AssetBundle>();
	}

	void Update () {
	}

	public string currentAssetURL {
		get {
			return (loadType == LoadType.Server) ? Game.instance.serverConfig.absoluteAssetsURL : "file://" + Application.dataPath + "/";
		}
	}

	/*
	 * CACHE FETCHERS
	 */

	public LitJson.JsonData getJsonData(string jsonPath) {	
		// Lower-cased unless loadJSON cached the path as given, because the keys added from bundles
		// come from GetAllAssetNames, which returns lower-case names.
		string newPath = currentAssetURL + (_jsonCache.ContainsKey(currentAssetURL + jsonPath) ? jsonPath : jsonPath.ToLower());
		// Returns null on a miss and never starts a download; the data must already have come from
		// loadJSON or addJSONDataToCache.
		if (!_jsonCache.ContainsKey(newPath)) {
			return null;
		}
		return _jsonCache[newPath];
	}

	public AssetBundle getAssetBundle(string bundlePath) {
		// Keyed by the full URL, matching what loadBundle hands to downloadAssetBundle.
		string newPath = currentAssetURL + bundlePath;
		if (!_bundleCache.ContainsKey(newPath)) {
			return null;
		}
		return _bundleCache[newPath];
	}

	public bool isBundleDownloaded(string bundlePath) {
		string newPath = currentAssetURL + bundlePath;
		return _bundleCache.ContainsKey(newPath);
	}

	/*
	 * LOADERS
	 */

	public void loadBundle(string bundlePath, onBundleLoaded downloadCallback) {
		// The cache lookup in downloadAssetBundle runs before its first yield, so on a hit the
		// callback fires before loadBundle returns.
		StartCoroutine(downloadAssetBundle(currentAssetURL + bundlePath, downloadCallback));
	}

	public void loadAudio(string audioPath, onAudioDataLoaded downloadCallback) {
		// Unlike the other loaders no base URL is added, since audio keys are the relative names
		// stored by addBundleSoundsToCache.
		StartCoroutine(downloadAudio(audioPath, downloadCallback));
	}

	public void loadJSON(string jsonPath, onJsonDataLoaded downloadCallback) {
		StartCoroutine(downloadText(currentAssetURL + jsonPath, AssetType.JSON, downloadCallback));
	}

	public void loadSprite(string spritePath, Rect sourceRect, Vector2 pivot, onAssetLoaded downloadCallback=null) {
		// No Image is passed, so this only fills the sprite cache and calls back with null.
		StartCoroutine(downloadTexture(spritePath, null, sourceRect, pivot, downloadCallback));
	}

	public Sprite createLocalSprite(string textureName, Vector2 pivot) {
		// Loaded synchronously from Resources; the pivot only matters on the first call for a
		// name, and later calls return the cached sprite unchanged.
		if (!_spriteCache.ContainsKey(textureName))
		{
			Texture2D texObj =  Resources.Load(textureName, typeof(Texture2D)) as Texture2D;
			_spriteCache.Add(textureName, Sprite.Create(texObj, new Rect(0.0f, 0.0f, texObj.width, texObj.height), pivot) );
		}
		return _spriteCache[textureName];
	}

	public void setDownloadToImage(Image imageComp, string imgPath, Rect sourceRect, Vector2 pivot, onAssetLoaded downloadCallback=null) {
		StartCoroutine(downloadTexture(imgPath, imageComp, sourceRect, pivot, downloadCallback));
	}

	public void setDownloadToButton(Button buttonComp, string buttonPath, Rect sourceRect, Vector2 pivot, onAssetLoaded downloadCallback=null)
    {
        // Uses the Image on the button's own object, which stays hidden until the texture is set.
        StartCoroutine(downloadTexture(buttonPath, buttonComp.GetComponent<Image>(), sourceRect, pivot, downloadCallback));
    }

	/*
	 * HELPERS
	 */

	public string resolveURLResolution(string url) {
		if (!lowResMode) {
			return url;
		}

		//http://www.stackoverflow.com/questions/4638493/how-to-find-the-extension-of-a-file-in-c-sharp
		int endOfExt = url.LastIndexOf(".");
		string ext = url.Substring(endOfExt, url.Length - endOfExt);
		string filename = url.Substring(0, endOfExt);

		return filename + "-lowres" + ext;
	}

	public void addBundleSoundsToCache(AssetBundle bundle) {
		string[] assetNames = bundle.GetAllAssetNames();
		for (int i = 0; i < assetNames.Length; i++)
		{
			// Drops everything up to and including the first slash: "sounds/click.wav" gives
			// "click.wav", "a/b/c.png" gives "b/c.png", and a name with no slash is kept whole
			// because IndexOf returns -1.
			int afterFirstSlash	= assetNames[i].IndexOf("/") + 1;
			string baseName		= assetNames[i].Substring(afterFirstSlash, assetNames[i].Length - afterFirstSlash);
			
			// Dictionary.Add throws ArgumentException when the base name is already cached, so the
			// same sound cannot be added twice, unlike textures below.
			_audioCache.Add(baseName, bundle.LoadAsset(assetNames[i], typeof(AudioClip)) as AudioClip);
		}
	}

	public void addBundleTexturesToCache(AssetBundle bundle) {
		string[] assetNames = bundle.GetAllAssetNames();
		for (int i = 0; i < assetNames.Length; i++)
		{
			int afterFirstSlash	= assetNames[i].IndexOf("/") + 1;
			string baseName		= assetNames[i].Substring(afterFirstSlash, assetNames[i].Length - afterFirstSlash);
			
			// An already cached name keeps its sprite and pivot; new ones get a centered pivot.
			if (!_spriteCache.ContainsKey(baseName))
			{
				Texture2D texObj = bundle.LoadAsset(assetNames[i], typeof(Texture2D)) as Texture2D;
				_spriteCache.Add(baseName, Sprite.Create(texObj, new Rect(0.0f, 0.0f, texObj.width, texObj.height), new Vector2(0.5f,0.5f)) );
			}
		}
	}

	public void addJSONDataToCache(AssetBundle bundle) {
		string[] assetNames = bundle.GetAllAssetNames();
		for (int i = 0; i < assetNames.Length; i++)
		{
			int afterFirstSlash	= assetNames[i].IndexOf("/") + 1;
			// Prefixed with the base URL so getJsonData, which builds its keys the same way, finds
			// them.
			string baseName		= currentAssetURL + assetNames[i].Substring(afterFirstSlash, assetNames[i].Length - afterFirstSlash);

			UnityEngine.Object jsonAsset	= bundle.LoadAsset(assetNames[i]);
			// Relies on the loaded object's ToString giving the JSON text, as a TextAsset does.
			_jsonCache.Add(baseName, LitJson.JsonMapper.ToObject(jsonAsset.ToString()));
		}
	}

	/* ASSET DOWNLOADERS */

	private IEnumerator downloadAssetBundle(string bundleURL, onBundleLoaded downloadCallback) {
		if (_bundleCache.ContainsKey(bundleURL)) {
			if (downloadCallback != null) {
				downloadCallback(_bundleCache[bundleURL]);
			}

			yield break;
		}

		WWW www = WWW.LoadFromCacheOrDownload(bundleURL, bundleVersions);
		yield return www;

		// Checked again after the yield because another coroutine may have cached the same URL
		// while this one waited. A failed download is not cached, so a later call tries again.
		if (www.error == null && !_bundleCache.ContainsKey(bundleURL)) {
			Debug.Log("Adding this asset bundle URL to the cache: " + bundleURL);
			_bundleCache.Add(bundleURL, www.assetBundle);
		}

		www.Dispose();

		if (downloadCallback != null) {
			// After a failed download the callback gets null unless another coroutine has cached
			// the same URL meanwhile.
			downloadCallback(_bundleCache.ContainsKey(bundleURL) ? _bundleCache[bundleURL] : null);
		}
	}

	private IEnumerator downloadAudio(string audioURL, onAudioDataLoaded downloadCallback)
	{
		if (_audioCache.ContainsKey(audioURL)) {
			if (downloadCallback != null) {
				downloadCallback(_audioCache[audioURL]);
			}
			yield break;
		}
	}

	/// <summary>
	/// Only JSON is cached; for AssetType.Text every request downloads again.
	/// </summary>
	private IEnumerator downloadText(string textURL, AssetType textType, onJsonDataLoaded downloadCallback) {
		if (_jsonCache.ContainsKey(textURL)) {
			if (downloadCallback != null) {
				downloadCallback(_jsonCache[textURL]);
			}
			yield break;
		}

		WWW www = new WWW(textURL);
		yield return www;

		// Rechecked after the yield because a parallel request for the same URL may have cached
		// it.
		if (!_jsonCache.ContainsKey(textURL)) {
			Debug.Log("Adding this text URL to the cache: " + textURL);
			switch (textType) {
				case AssetType.JSON:
					_jsonCache.Add(textURL, LitJson.JsonMapper.ToObject(www.text));
					break;
				case AssetType.Text:
					break;
			}
		}

		// JSON gets the parsed data, as on a cache hit; other text goes as the raw text, relying on
		// LitJSON's implicit string-to-JsonData conversion.
		if (downloadCallback != null) {
			downloadCallback((textType == AssetType.JSON) ? _jsonCache[textURL] : www.text);
		}

		www.Dispose();
	}

	/// <summary>
	/// The Image is hidden first so it never shows a stale sprite, and is shown again once the new
	/// sprite is set.
	/// </summary>
	private IEnumerator downloadTexture(string textureURI, Image imageComp, Rect sourceRect, Vector2 pivot, onAssetLoaded downloadCallback) {
		if (imageComp != null) {
			imageComp.gameObject.SetActive(false);
		}

		// The resolved path is the cache key, so low and full resolution versions of one image are
		// cached apart.
		textureURI = resolveURLResolution(textureURI);

		// Prefers a lower-cased key when one exists, matching textures added from bundles:
		// "MainMenu/Logo.png" in low-res mode matches a cached "mainmenu/logo-lowres.png".
		textureURI = _spriteCache.ContainsKey(textureURI.ToLower()) ? textureURI.ToLower() : textureURI;
		if (_spriteCache.ContainsKey(textureURI)) {
			if (imageComp != null) {
				imageComp.sprite = _spriteCache[textureURI];
				imageComp.gameObject.SetActive(true);
			}

			// On a cache hit the callback gets the Image's object, or null when no Image was given,
			// as on the download path.
			if (downloadCallback != null) {
				downloadCallback((imageComp != null) ? imageComp.gameObject : null);
			}

			yield break;
		}

		WWW www = new WWW(currentAssetURL + textureURI);
		yield return www;

		if (!_spriteCache.ContainsKey(textureURI)) {
			Debug.Log("Adding this texture URL to the cache: " + textureURI);
			// The pivot of whichever request first caches a path applies to every later user of
			// that sprite.
			_spriteCache.Add(textureURI, Sprite.Create(www.texture, new Rect(0.0f, 0.0f, www.texture.width, www.texture.height), pivot) );
		}

		www.Dispose();

		//http://forum.unity3d.com/threads/dealing-with-objects-destroyed-while-in-coroutine.236996/
		if (imageComp != null && !imageComp.IsDestroyed()) {
			imageComp.sprite = _spriteCache[textureURI];
			imageComp.gameObject.SetActive(true);

			if (downloadCallback != null) {
				downloadCallback(imageComp.gameObject);
			}
		} else if (imageComp == null && downloadCallback != null) {
			downloadCallback(null);
		}
	}
}
