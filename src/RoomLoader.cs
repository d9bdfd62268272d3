using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Loads the room bundles that are not downloaded yet and caches their textures, as the start-up
/// load does. onLoadStart runs first, and only when something has to be loaded; onLoadDone runs
/// once when every room is there, at once when nothing is missing.
/// </summary>
public class RoomLoader
{
	public delegate void onLoadStarted();

	public void loadRooms(string[] bundlePaths, onLoadStarted onLoadStart, Utils.AnonFunction onLoadDone)
	{
		List<string> missing = new List<string>();
		for(int i = 0; bundlePaths != null && i < bundlePaths.Length; ++i)
		{
			if(!Game.instance.assetManager.isBundleDownloaded(bundlePaths[i]))
			{
				missing.Add(bundlePaths[i]);
			}
		}

		if(missing.Count == 0)
		{
			onLoadDone(onLoadDone);
			return;
		}

		onLoadStart();
		int left = missing.Count;
		for(int i = 0; i < missing.Count; ++i)
		{
			Game.instance.assetManager.loadBundle(missing[i], delegate(AssetBundle bundle)
			{
				Game.instance.assetManager.addBundleTexturesToCache(bundle);
				bundle.Unload(false);
				if(--left == 0)
				{
					onLoadDone(onLoadDone);
				}
			});
		}
	}
}
