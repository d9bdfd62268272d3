/*
 * Checks the two callbacks of RoomLoader.loadRooms, recorded in order in _calls. Nothing to load
 * calls only done. Bundles not yet downloaded call start, load over stepped frames, then call
 * done. Loading the same bundles again finds them downloaded and calls only done.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Host;
using Xunit;

public class RoomLoaderTests
{
	RoomLoader _loader = new RoomLoader();
	List<string> _calls = new List<string>();

	public RoomLoaderTests()
	{
		// The room bundles are read from the game's own Assets folder, copied beside the tests.
		Game game = TestScene.Build();
		// Local load type, so the bundles are read from disk rather than fetched.
		game.assetManager.loadType = AssetManager.LoadType.Local;
	}

	void Load(string[] bundles)
	{
		_loader.loadRooms(bundles, delegate() { _calls.Add("start"); }, delegate(Utils.AnonFunction self) { _calls.Add("done"); });
	}

	[Fact]
	public void NothingToLoadIsDoneAtOnce()
	{
		Load(null);
		Assert.Equal(new[] { "done" }, _calls);
	}

	[Fact]
	public void MissingBundlesLoadThenDoneOnce()
	{
		string[] rooms = Utils.getBundlesNeededForRoom("stage_2");
		Load(rooms);
		Assert.Equal(new[] { "start" }, _calls);

		TestScene.StepUntil(() => _calls.Count > 1);
		// One more frame is stepped after done, so a second done would be recorded.
		Player.Step();
		Assert.Equal(new[] { "start", "done" }, _calls);
		Assert.All(rooms, room => Assert.True(Game.instance.assetManager.isBundleDownloaded(room)));

		_calls.Clear();
		Load(rooms);
		Assert.Equal(new[] { "done" }, _calls);
	}
}
