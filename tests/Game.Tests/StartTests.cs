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
		Assert.Contains("needsFTUE", game.saved());

		string second = game.run("wait 5; show");
		Assert.Contains("Subsequent load", second);
		Assert.Contains("play_button [button]", second);
	}
}
