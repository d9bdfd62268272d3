using System.Collections;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

// GameController.unlockNextPuzzle: where Next (from a win or from pause) goes, and what it unlocks.
public class PuzzleFlowRulesTests
{
	GameController _controller = new GameController();

	public PuzzleFlowRulesTests()
	{
		Game game = TestScene.Build();
		game.assetManager.loadType = AssetManager.LoadType.Local;
		game.skuProfile = game.gameObject.AddComponent<SKUProfile>();
		game.skuProfile.gameDataURI = "Data/puzzledata.json";
		bool loaded = false;
		game.assetManager.loadBundle("AssetBundles/data.unity3d", delegate(AssetBundle bundle)
		{
			game.assetManager.addJSONDataToCache(bundle);
			loaded = true;
		});
		TestScene.StepUntil(() => loaded);
	}

	// Next from stageID's level levelID (zero-based), stage_1 saved up to unlockedLevel with the
	// given stars on each of its levels.
	bool unlockFrom(string stageID, string levelID, int starsPerLevel, int unlockedLevel = 9)
	{
		Hashtable stage1 = Utils.Hash("unlockedLevel", unlockedLevel.ToString());
		for(int i = 1; i <= unlockedLevel; ++i)
		{
			stage1[i.ToString()] = Utils.Hash("score", "0", "moves", "1", "stars", starsPerLevel.ToString());
		}
		Hashtable levels = Utils.Hash("stage_1", stage1);
		if(stageID != "stage_1")
		{
			levels[stageID] = Utils.Hash("unlockedLevel", "8");
		}
		Game.instance.persistence.saveDataToServer("level_data", levels);
		Game.instance.currentStageID = stageID;
		Game.instance.currentLevelID = levelID;
		JsonData stage = Game.instance.assetManager.getJsonData("Data/puzzledata.json")[stageID];
		typeof(GameController).GetField("_puzzleData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_controller, stage);
		return _controller.unlockNextPuzzle();
	}

	string lastUnlocked(string what)
	{
		return (string)typeof(GameController).GetField("_lastUnlocked" + what + "ID", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_controller);
	}

	JsonData saved(string stageID)
	{
		return Game.instance.persistence.getData("level_data")[stageID];
	}

	[Fact]
	public void NextLevelInTheSameStageIsUnlocked()
	{
		Assert.True(unlockFrom("stage_1", "1", 3, 2));
		Assert.Equal("stage_1", lastUnlocked("Stage"));
		Assert.Equal("2", lastUnlocked("Level"));
		Assert.Equal("3", saved("stage_1")["unlockedLevel"].ToString());
		Assert.Equal("0", saved("stage_1")["3"]["stars"].ToString());
	}

	[Fact]
	public void LastLevelGoesToTheNextStageOnceItsStarsAreReached()
	{
		Assert.True(unlockFrom("stage_1", "8", 2));
		Assert.Equal("stage_2", lastUnlocked("Stage"));
		Assert.Equal("0", lastUnlocked("Level"));
		Assert.Equal("1", saved("stage_2")["unlockedLevel"].ToString());
	}

	[Fact]
	public void LastLevelWithTheNextStageLockedHasNoNext()
	{
		Assert.False(unlockFrom("stage_1", "8", 1));
		Assert.False(Utils.doesJsonContainsKey(Game.instance.persistence.getData("level_data"), "stage_2"));
	}

	[Fact]
	public void LastPuzzleOfTheLastStageHasNoNext()
	{
		Assert.False(unlockFrom("stage_3", "7", 3));
	}
}
