/*
 * Saves a stage_1 run with GameRun.save and GameRun.won, enters level 9, then presses Next from
 * the pause menu after OK. Each test checks where that lands, using the show text and the saved
 * level_data.
 */
using System.Text.Json;
using Xunit;

// Where Next goes from a stage's last puzzle (GameController.unlockNextPuzzle), pressed from pause.
public class PuzzleFlowRulesTests
{
	const string NextFromPause = "click ok_button; wait 2; click pause_button; wait 2; click next_button; wait 5; show";

	GameRun _game = new GameRun();

	[Fact]
	public void LastLevelGoesToTheNextStageOnceItsStarsAreReached()
	{
		// Nine levels at two stars: 18, over the Invention Room's 12.
		_game.save(9, GameRun.won(1, 9, 1000, 2, 4));
		// shows[0] is the single show at the end of NextFromPause.
		string[] shows = _game.play("levelslot_9", NextFromPause);
		Assert.Contains("info_puzzle_label \"Invention Room\\nPuzzle 1\"", shows[0]);
		Assert.Equal("1", JsonDocument.Parse(_game.saved()).RootElement.GetProperty("level_data").GetProperty("stage_2").GetProperty("unlockedLevel").GetString());
	}

	[Fact]
	public void LastLevelWithTheNextStageLockedGoesToTheMainMenu()
	{
		// One star per level gives 9, short of the Invention Room's 12. The stage stays locked,
		// and no stage_2 entry is saved.
		_game.save(9, GameRun.won(1, 9, 1000, 1, 5));
		string[] shows = _game.play("levelslot_9", NextFromPause);
		Assert.Contains("play_button [button]", shows[0]);
		Assert.DoesNotContain("scene_node", shows[0]);
		Assert.DoesNotContain("stage_2", _game.saved());
	}

	[Fact]
	public void LastPuzzleOfTheLastStageGoesToTheMainMenu()
	{
		// The extra JSON is added to level_data and opens stage_2, plus stage_3 up to level 8. The
		// two drags slide the first stage cards aside so the future card can be clicked.
		_game.save(9, GameRun.won(1, 9, 1000, 3, 2), ",\"stage_2\":{\"unlockedLevel\":\"1\"},\"stage_3\":{\"unlockedLevel\":\"8\"}");
		string output = _game.run("wait 5; click play_button; wait 3; down botany_card; move -700 0; up; down invention_card; move -700 0; up; click future_card; wait 4; click levelslot_8; wait 4; "
			+ NextFromPause);
		string[] shows = GameRun.shows(output);
		Assert.Contains("play_button [button]", shows[0]);
		Assert.DoesNotContain("scene_node", shows[0]);
	}
}
