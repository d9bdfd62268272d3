/*
 * Drives GameRun scripts through early stage_1 puzzles entered from level select. Each test first
 * saves a starting state with GameRun.save, optionally with won levels. The asserts read the text
 * of each show in order, plus the saved JSON. Winds go through PuzzleTests.wind on gear Two.
 */
using Xunit;

// The puzzle flow as a player runs it: tutorial, help, pause, replay, next and exit.
public class PuzzleFlowTests
{
	GameRun _game = new GameRun();

	// Winds gear Two `turns` times (clockwise when positive).
	static string wind(int turns)
	{
		return PuzzleTests.wind("gear_two", turns);
	}

	[Fact]
	public void FirstTutorialShowsTheHandThenBothPopups()
	{
		// The shows, in order: the first popup on entry; the tutorial hand after closing it; the
		// board after the one winning wind; the win popup; then the next puzzle's popup and its
		// board.
		string[] shows = _game.play("levelslot_1", "show; click close_button; wait 2; show; " + wind(1) + "wait 1; show; wait 5; click ok_button; wait 4; show; "
			+ "click next_button; wait 1; show; click close_button; wait 4; show");
		Assert.Contains("ftue_popup_one", shows[0]);
		Assert.Contains("tutorial_shade", shows[1]);
		Assert.Contains("hand sprite=tutorial_hand\n", shows[1]);
		Assert.Contains("winds_left \"1\"\n", shows[1]);
		Assert.Contains("\"Tap and Turn in a Circle\"", shows[1]);
		Assert.DoesNotContain("tutorial_shade", shows[2]);
		Assert.Contains("next_text \"NEXT PUZZLE\"", shows[3]);
		Assert.Contains("ftue_popup_two", shows[4]);
		Assert.Contains("test_key_4 sprite=key", shows[5]);
		Assert.Contains("tutorial_hand_ui", shows[5]);
	}

	[Fact]
	public void HelpOpensOverTheBoardAndCloses()
	{
		_game.save(2);
		string[] shows = _game.play("levelslot_2", "click help_button; wait 2; show; click close_button; wait 2; show");
		Assert.Contains("help_popup sprite=wt_bg2.0_help", shows[0]);
		Assert.DoesNotContain("help_popup", shows[1]);
	}

	[Fact]
	public void PauseFreezesTheBoardAndShowsTheSavedBests()
	{
		// The saved 1,500 points and 3 moves for level 2 are what the pause popup must show as
		// bests.
		_game.save(2, GameRun.won(2, 2, 1500, 1, 3));
		// Escape pauses mid-turn, and the pointer holds at 61 across two shows three seconds
		// apart. After continue the turn finishes at 53, and the pause button brings the popup
		// back.
		string[] shows = _game.play("levelslot_2", wind(-3) + "wait 1.5; key escape; wait 3; show; wait 3; show; "
			+ "click continue_button; wait 6; show; click pause_button; wait 2; show");
		Assert.Contains("pause_points_label \"1,500\"", shows[0]);
		Assert.Contains("pause_moves_label \"3\"", shows[0]);
		Assert.Contains("pointer_text \"61\"", shows[0]);
		Assert.Contains("pointer_text \"61\"", shows[1]);
		Assert.DoesNotContain("pause_popup", shows[2]);
		Assert.Contains("pointer_text \"53\"", shows[2]);
		Assert.Contains("pause_popup", shows[3]);
	}

	[Fact]
	public void ReplayStartsTheSamePuzzleAgain()
	{
		_game.save(2);
		// One wind leaves one move. Replay from pause and replay from the win popup must both
		// reset pointer, points and moves to 0 and restore the key. The last wind then wins with
		// 1,000 points.
		string[] shows = _game.play("levelslot_2", wind(-1) + "wait 3; show; click pause_button; wait 2; click replay_button; wait 2; show; "
			+ wind(1) + "wait 3; click replay_button; wait 2; show; " + wind(1) + "wait 6; show");
		Assert.Contains("moves_text \"1\"", shows[0]);
		foreach(string show in new[] { shows[1], shows[2] })
		{
			Assert.Contains("pointer_text \"0\"", show);
			Assert.Contains(" points_text \"0\"", show);
			Assert.Contains("moves_text \"0\"", show);
			Assert.Contains("test_key_4 sprite=key", show);
		}
		Assert.Contains(" points_text \"1,000\"", shows[3]);
	}

	[Fact]
	public void NextLoadsTheNextPuzzleFromWinAndFromPause()
	{
		_game.save(2);
		// Next from the win popup opens Puzzle 3. Next from Puzzle 3's pause, after its OK, opens
		// Puzzle 4, whose bonus sits at tooth 56. The save then records level 4 unlocked.
		string[] shows = _game.play("levelslot_2", wind(1) + "wait 6; click next_button; wait 5; show; click ok_button; wait 2; "
			+ "click pause_button; wait 2; click next_button; wait 5; show");
		Assert.Contains("test_key_10 sprite=key", shows[0]);
		Assert.Contains("\"Botany Lab\\nPuzzle 3\"", shows[0]);
		Assert.Contains("bonus_1_56 sprite=bonus_1", shows[1]);
		Assert.Contains("\"unlockedLevel\":\"4\"", _game.saved());
	}

	[Fact]
	public void ExitGoesBackToLevelSelect()
	{
		_game.save(2);
		// Three exits, each landing on level select with no board left: from pause, by two
		// escapes, and from the win popup.
		string[] shows = _game.play("levelslot_2", "click pause_button; wait 2; click exit_button; wait 4; show; click levelslot_2; wait 4; "
			+ "key escape; wait 2; key escape; wait 4; show; click levelslot_2; wait 4; " + wind(1) + "wait 6; click exit_button; wait 4; show");
		foreach(string show in shows)
		{
			Assert.Contains("levelslot_2 [button]", show);
			Assert.DoesNotContain("scene_node", show);
		}
	}

	[Fact]
	public void ExitWhileTheTrappedWuzzitStompsGoesBackToLevelSelect()
	{
		// Puzzle 4: 3 x 3 + 7 lands on the obstacle at 16; exit comes as soon as input is free,
		// before the stomp ends.
		_game.save(4, GameRun.won(1, 3, 1000, 3, 1));
		string[] shows = _game.play("levelslot_4", "click ok_button; wait 1; " + PuzzleTests.wind("gear_one", 3) + "wait 5; "
			+ PuzzleTests.wind("gear_four", 1) + "wait 1.3; click pause_button; wait 0.1; click exit_button; wait 4; show");
		Assert.Contains("levelslot_4 [button]", shows[0]);
	}
}
