/*
 * Runs the whole game twice over one save, checking that both the first and a later load reach the
 * main menu. Then it drives the AssetManager loaders on a TestScene game reading local bundles,
 * checking their callbacks and caches.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FreshStartReachesTheMainMenuAndASecondStartReadsTheSave()
	{
		GameRun game = new GameRun();
		string first = game.run("wait 5; show");
		Assert.Contains("First time load", first);
		Assert.Contains("play_button [button]", first);
		Assert.Contains("settings_button [button]", first);
		Assert.Contains("trophy_button [button]", first);
		// The first run writes the save, and the second run reads it as a subsequent load.
		Assert.Contains("needsFTUE", game.saved());

		string second = game.run("wait 5; show");
		Assert.Contains("Subsequent load", second);
		Assert.Contains("play_button [button]", second);
	}

	[Fact]
	public void TheLoadersCallBackWithWhatTheyCachedAndCacheNoFailedBundle()
	{
		Game game = TestScene.Build();
		game.assetManager.loadType = AssetManager.LoadType.Local;
		game.assetManager.lowResMode = false;
		LitJson.JsonData quests = null;
		game.assetManager.loadJSON("AssetBundles/data.unity3d/Data/questdata.json", delegate(LitJson.JsonData data) { quests = data; });
		TestScene.StepUntil(() => quests != null);
		Assert.True(quests.IsObject);
		Assert.Same(quests, game.assetManager.getJsonData("AssetBundles/data.unity3d/Data/questdata.json"));

		AssetBundle common = null;
		bool missingDone = false;
		game.assetManager.loadBundle("AssetBundles/common.unity3d", delegate(AssetBundle bundle) { common = bundle; });
		// A missing bundle calls back with null and is not marked downloaded.
		game.assetManager.loadBundle("AssetBundles/missing.unity3d", delegate(AssetBundle bundle) { missingDone = bundle == null; });
		TestScene.StepUntil(() => common != null && missingDone);
		Assert.False(game.assetManager.isBundleDownloaded("AssetBundles/missing.unity3d"));

		// A sprite already cached calls back at once.
		game.assetManager.addBundleTexturesToCache(common);
		// The common bundle's textures were cached above, so loadSprite must call back before any
		// frame is stepped.
		bool spriteDone = false;
		game.assetManager.loadSprite("Common/backbutton.png", new Rect(0, 0, 199, 161), new Vector2(0.5f, 0.5f), delegate(GameObject obj) { spriteDone = true; });
		Assert.True(spriteDone);
	}
}
