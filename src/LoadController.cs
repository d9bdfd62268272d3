/*
 * Loads the startup asset bundles in three independent callback chains while driving a LoadBar,
 * then fills caches and moves to the main menu. The constructor queues LoadSession entries and
 * splits their indices into three contiguous LoadThread ranges; initialization waits for the bar's
 * intro and then starts every range. loadNextAsset loads one entry per call and recurses from that
 * load's callback, so each range advances one asset at a time. When the last range finishes it
 * caches JSON, sounds and textures, builds particles and the wuzzit, dismisses the bar, syncs from
 * the server for the server save options and changes state to MainMenu. shutdown removes the bar
 * and builds the quest manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadController : Controller
{
    /// <summary>
    /// One queued asset: its path and a type string that loadNextAsset branches on ("bundle",
    /// "json", "sound" or "sprite").
    /// </summary>
    class LoadSession
    {
        public string asset;
        public string assetType;

        public LoadSession (string asset, string assetType)
        {
            this.asset = asset;
            this.assetType = assetType;
        }
    }
    /// <summary>
    /// Carries the source rectangle and pivot that loadSprite needs; loadNextAsset recovers them
    /// with an as cast when the type is "sprite".
    /// </summary>
    class SpriteLoadSession : LoadSession
    {
        public Rect sourceRect;
        public Vector2 pivot;

        public SpriteLoadSession (string asset, Rect sourceRect, Vector2 pivot) : base(asset, "sprite")
        {
            this.sourceRect = sourceRect;
            this.pivot = pivot;
        }
    }

    /// <summary>
    /// An inclusive index range into _thingsToLoad plus a cursor; each is a chain of load
    /// callbacks, not an OS thread.
    /// </summary>
    class LoadThread
    {
        public string id;
        public int startIndex;
        public int endIndex;
        public int index;

        public bool isDone { get { return index > endIndex; } }
        public float percent { get { 
                int amount = endIndex - startIndex + 1;
                int progress = index - startIndex;
                // For startIndex 4, endIndex 7 and index 6 this gives 2 / 4 = 0.5; the cap keeps a
                // finished range at exactly 1.
                return Mathf.Min(1, (float)progress / amount);
            }}
    }

    const bool _profileLoadTimes = true;
    const int _concurrentLoadMax = 3;

    /// <summary>
    /// Used both to queue the sound bundle and to fetch it once loading ends, so the two lookups
    /// name the same bundle.
    /// </summary>
    string soundBundlePath
    {
        get 
        {
            string path = "AssetBundles/sounds_osx.unity3d";
            path = "AssetBundles/sounds_android.unity3d";
            return path;
        }
    }

	string wuzzitBundlePath
    {
        get 
        {
            return "AssetBundles/wuzzit_animation_package_spine.unity3d";
        }
    }

	/// <summary>
	/// As written this returns true, so the three room bundles are queued and their textures cached
	/// as well.
	/// </summary>
	public bool canPreloadRooms
	{
		get 
		{
			bool retVal = false;
			retVal = true;
			return retVal;
		}
	}

    List<LoadSession> _thingsToLoad = null;
    float _loadWaitTick;
    float _loadWaitTime;
    bool _loadWait;
    UIComponent _loadbarUI = null;
    /// <summary>
    /// Keyed by "thread_0" to "thread_2"; loadNextAsset looks ranges up by these IDs.
    /// </summary>
    Dictionary<string, LoadThread> _loadthreads = null;

    public LoadController () : base ("load_controller")
    {
        // load all of the stuff we need
        _thingsToLoad = new List<LoadSession>();

		// add bundles
        _thingsToLoad.Add(new LoadSession("AssetBundles/data.unity3d", "bundle"));           
		_thingsToLoad.Add(new LoadSession(wuzzitBundlePath, "bundle"));
        _thingsToLoad.Add(new LoadSession("AssetBundles/common.unity3d", "bundle"));
        _thingsToLoad.Add(new LoadSession("AssetBundles/levelselect.unity3d", "bundle"));
        _thingsToLoad.Add(new LoadSession("AssetBundles/trophy.unity3d", "bundle"));
        _thingsToLoad.Add(new LoadSession("AssetBundles/mainmenu.unity3d", "bundle"));
		_thingsToLoad.Add(new LoadSession("AssetBundles/puzzleui.unity3d", "bundle"));
		_thingsToLoad.Add(new LoadSession("AssetBundles/settings.unity3d", "bundle"));
		_thingsToLoad.Add(new LoadSession("AssetBundles/stageselect.unity3d", "bundle"));
		_thingsToLoad.Add(new LoadSession(soundBundlePath, "bundle"));

		if(this.canPreloadRooms)
		{
			_thingsToLoad.Add(new LoadSession("AssetBundles/puzzle_room1.unity3d", "bundle"));
			_thingsToLoad.Add(new LoadSession("AssetBundles/puzzle_room2.unity3d", "bundle"));
			_thingsToLoad.Add(new LoadSession("AssetBundles/puzzle_room3.unity3d", "bundle"));
		}

        // divvy up amongst threads
        int amountForFirstTwo = _thingsToLoad.Count / _concurrentLoadMax;
        // With the 13 entries queued when rooms are preloaded, 13 / 3 = 4 and the last range takes
        // 4 + (13 − 12) = 5: thread_0 covers 0–3, thread_1 4–7 and thread_2 8–12. The remainder
        // always goes to the last range, so every index is covered once.
        int amountForLast = amountForFirstTwo + (_thingsToLoad.Count - (amountForFirstTwo * _concurrentLoadMax));

        _loadthreads = new Dictionary<string, LoadThread>();

        for(int i = 0; i < _concurrentLoadMax; i++)
        {
            LoadThread thread = new LoadThread();
            thread.id = "thread_" + i;
            thread.startIndex = i * amountForFirstTwo;
            thread.index = thread.startIndex;
            if(i < (_concurrentLoadMax - 1))
            {
                thread.endIndex = thread.startIndex + amountForFirstTwo - 1;
            }
            else
            {
                thread.endIndex = thread.startIndex + amountForLast - 1;
            }
            _loadthreads.Add(thread.id, thread);
        }
    }
    
    // init
    public override void initialization (Game game, Hashtable initProps = null)
    {
        base.initialization (game);
        _loadbarUI = Game.instance.uiManager.createCustomUI(Game.instance.uiManager.gameObject, UIManager.ScreenSide.Center, UIManager.ScreenSide.Center, string.Empty, default(Rect), Vector2.zero, new Vector2(0.5f,0.5f), Vector2.zero, typeof(LoadBar));
        // Loading starts only after the logo animation and the bar fade finish; each first call to
        // loadNextAsset also pushes the initial 0% to the bar.
        _loadbarUI.GetComponent<LoadBar>().getBarReadyForLoad(new Utils.AnonFunction(delegate (Utils.AnonFunction self)
        {
			foreach (KeyValuePair<string, LoadThread> pair in _loadthreads) 
			{
				loadNextAsset(pair.Key);
			}
        }));
    }

    private void loadNextAsset (string threadID)
    {
        // update load bar
        float percent = 0;
        // The bar shows the plain average of the three ranges, each weighted equally whatever its
        // size: ranges at 1, 0.5 and 0 give 0.5.
        foreach(KeyValuePair<string, LoadThread> pair in _loadthreads)
        {
            percent += pair.Value.percent;
        }
        percent /= _concurrentLoadMax;

        _loadbarUI.GetComponent<LoadBar>().updateLoadPercent(percent);

        // continue load for thread
        LoadThread thread = _loadthreads[threadID];
        // Advances this range's cursor and recurses, so the next asset in the range starts only
        // after the previous one has loaded.
        Utils.AnonFunction moveToNextAsset = new Utils.AnonFunction(delegate (Utils.AnonFunction self) 
            {
                thread.index++;
                loadNextAsset(thread.id);
            });
        // test done state
        if(!thread.isDone)
        {
            // load current asset for thread
            LoadSession session = _thingsToLoad[thread.index];
            // Only the log text differs by type here; bundle and sprite paths are logged after
            // resolveURLResolution.
            if(session.assetType == "sprite" || session.assetType == "bundle")
            {
            Debug.Log("LoadController: Load this asset: " + Game.instance.assetManager.resolveURLResolution(session.asset));
            }
            else
            {
            Debug.Log("LoadController: Load this asset: " + session.asset);
            }
            if(session.assetType == "bundle")
            {
                Game.instance.assetManager.loadBundle(session.asset, delegate (AssetBundle bundle) 
                {
                    moveToNextAsset(moveToNextAsset);
                });
            }
			else if(session.assetType == "json")
			{
				Game.instance.assetManager.loadJSON(session.asset, delegate (LitJson.JsonData data) 
				{
					moveToNextAsset(moveToNextAsset);
				});
			}
			else if(session.assetType == "sound")
            {
                Game.instance.assetManager.loadAudio(session.asset, delegate (AudioClip data) 
                {
                    moveToNextAsset(moveToNextAsset);
                });
            }
            else if(session.assetType == "sprite")
            {
                SpriteLoadSession sSession = session as SpriteLoadSession;
                Game.instance.assetManager.loadSprite(sSession.asset, sSession.sourceRect, sSession.pivot, 
                    delegate (GameObject assetObj) { moveToNextAsset(moveToNextAsset); });
            }
        }
        else
        {
            // A range reaches this branch once its cursor passes its end; only the range that
            // finishes last sees every range done, so the setup below runs once.
            bool allDone = true;
            foreach(KeyValuePair<string, LoadThread> pair in _loadthreads)
            {
                allDone = pair.Value.isDone;
                if(!allDone)
                    break;
            }
            
            if(allDone)
            {
                // load done - add bundle texture pieces to asset manager
				float loadStartTime = Time.realtimeSinceStartup;

				AssetBundle dataBundle = Game.instance.assetManager.getAssetBundle("AssetBundles/data.unity3d");
				// The data bundle's JSON goes into the asset manager's cache; unlike the other
				// bundles below, this one is not unloaded here.
				Game.instance.assetManager.addJSONDataToCache(dataBundle);

				AssetBundle soundBundle = Game.instance.assetManager.getAssetBundle(this.soundBundlePath);

				float startTime = Time.realtimeSinceStartup;
				// Sounds are cached before Unload(false), which frees the bundle's own data but
				// keeps objects already loaded from it.
				Game.instance.assetManager.addBundleSoundsToCache(soundBundle);
				soundBundle.Unload(false);
				float fullTime = Time.realtimeSinceStartup - startTime;
				Debug.Log("LoadController - Total sound caching time: " + fullTime.ToString() + " seconds.");

				// The texture list mirrors what the constructor queued: room bundles are included
				// only when canPreloadRooms is true.
				if(!this.canPreloadRooms)
				{
					this.addAssetBundleTexturesToCache(new string[] { "AssetBundles/common.unity3d", 
						"AssetBundles/levelselect.unity3d", 
						"AssetBundles/trophy.unity3d", 
						"AssetBundles/mainmenu.unity3d", 
						"AssetBundles/puzzleui.unity3d", 
						"AssetBundles/settings.unity3d", 
						"AssetBundles/stageselect.unity3d" });
				}
				else
				{
					this.addAssetBundleTexturesToCache(new string[] { "AssetBundles/common.unity3d", 
						"AssetBundles/levelselect.unity3d", 
						"AssetBundles/trophy.unity3d", 
						"AssetBundles/mainmenu.unity3d", 
						"AssetBundles/puzzleui.unity3d", 
						"AssetBundles/settings.unity3d", 
						"AssetBundles/stageselect.unity3d",
						"AssetBundles/puzzle_room1.unity3d",
						"AssetBundles/puzzle_room2.unity3d",
						"AssetBundles/puzzle_room3.unity3d" });
				}

				// particles
				Game.instance.particleFactory.buildPrefabsFromBundle(null);

				// wuzzit
				startTime = Time.realtimeSinceStartup;
				AssetBundle wuzzitBundle = Game.instance.assetManager.getAssetBundle(this.wuzzitBundlePath);
				Game.instance.wuzzit.buildFromBundle(wuzzitBundle);
				wuzzitBundle.Unload(false);
				fullTime = Time.realtimeSinceStartup - startTime;
				Debug.Log("LoadController - Total wuzzit build time: " + fullTime.ToString() + " seconds.");

				// all done
				fullTime = Time.realtimeSinceStartup - loadStartTime;
				Debug.Log("LoadController - Total load time: " + fullTime.ToString() + " seconds.");


				// auto-continue - finish load bar
				_loadbarUI.GetComponent<LoadBar>().updateLoadPercent(1);
				_loadbarUI.GetComponent<LoadBar>().dismissLoadBar(delegate (Utils.AnonFunction self) {
					// go to main menu
					Persistence.OnSyncDone onSyncToServerDone = delegate () 
					{
						Game.instance.changeState(Game.GameState.MainMenu);
					};

					// if we are compatible with cloud storage, then see if there is a save
					if(Game.instance.persistence.saveOption == Persistence.SaveOption.Server_Local || Game.instance.persistence.saveOption == Persistence.SaveOption.Server_BP)
					{
						// see if this local save is newer than the cloud save
						Game.instance.persistence.syncFromServer(onSyncToServerDone);
					}
					else
					{	
						onSyncToServerDone();
					}
				});
            }
        }
    }

	// caches the textures from each of the AssetBundles whose URLs are provided
	private void addAssetBundleTexturesToCache(string[] assetBundles)
	{
		float fullStartTime = Time.realtimeSinceStartup;
		// Each bundle is fetched, its textures cached, and then unloaded with Unload(false) so the
		// cached textures survive; per-bundle and total times are logged.
		for(int i = 0; i < assetBundles.Length; ++i)
		{
			float startTime = Time.realtimeSinceStartup;
			AssetBundle bundle = Game.instance.assetManager.getAssetBundle(assetBundles[i]);
			Game.instance.assetManager.addBundleTexturesToCache(bundle);
			bundle.Unload(false);
			float timeDelta = Time.realtimeSinceStartup - startTime;
			Debug.Log("LoadController - " + assetBundles[i] + " bundle texture caching time: " + timeDelta.ToString() + " seconds.");
		}
		float fullTime = Time.realtimeSinceStartup - fullStartTime;
		Debug.Log("LoadController - Total bundle texture caching time: " + fullTime.ToString() + " seconds.");
	}

    // clean up
    public override void shutdown ()
    {
        base.shutdown ();
        // remove load bar
        UnityEngine.Object.Destroy(_loadbarUI.gameObject);
        // Clears the reference after destroying the GameObject, which takes the LoadBar component
        // with it.
        _loadbarUI = null;

        // load quests
        Game.instance.questManager = new QuestManager(Game.instance.assetManager.getJsonData("Data/questdata.json"));
		// Saved game state is applied from persistence only when hasPersistence is true, after the
		// quest manager exists.
		if(Game.instance.persistence.hasPersistence)
			Game.instance.persistence.syncGameStateFromPersistence();
    }
}
