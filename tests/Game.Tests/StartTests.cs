using System.IO;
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
		string save = File.ReadAllText(Path.Combine(game.saveDir, "PlayerPrefs.json"));
		Assert.Contains("needsFTUE", save);

		string second = game.run("wait 5; show");
		Assert.Contains("Subsequent load", second);
		Assert.Contains("play_button [button]", second);
	}
}
