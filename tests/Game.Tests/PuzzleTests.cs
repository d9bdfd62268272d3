/*
 * Plays Puzzle 4 of stage_1 through GameRun scripts built with wind, which turns a gear by
 * dragging a pointer around it. The asserts read each show's text and the saved JSON. The
 * constructor saves the first three puzzles as won, so run only has to enter Puzzle 4 before its
 * commands. The tests cover several rules: a wind is clamped to the gear's turn count, gears queue
 * behind a turning one, and the 65-tooth count wraps. Items are collected only where a turn ends,
 * and a win and a worse replay each save what they should.
 */
using System;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

// The puzzle jobs as a player runs them, on stage_1 Puzzle 4 (gear One: 3 teeth, gear Four: 7;
// obstacle at tooth 16, key at 49, bonus_1 at 56; 3 stars up to 3 moves).
public class PuzzleTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets a fresh game and save.
	/// </summary>
	GameRun _game = new GameRun();

	public PuzzleTests()
	{
		// Puzzles 1-3 won with 3 stars, Puzzle 4 open.
		_game.save(4, GameRun.won(1, 3, 1000, 3, 1));
	}

	// Each `show` after entering Puzzle 4 from level select, in order.
	string[] run(string commands)
	{
		return _game.play("levelslot_4", commands);
	}

	JsonElement saved(string data)
	{
		// Parses the whole save on each call, so it reflects the state after the run. data is a
		// top-level key such as level_data or player_data.
		return JsonDocument.Parse(_game.saved()).RootElement.GetProperty(data);
	}

	// Presses the gear, drags the pointer round it `turns` times (clockwise when positive) at
	// 50 px, one point a sector, and releases.
	internal static string wind(string gear, int turns, string beforeRelease = "")
	{
		// Seven angles in degrees, one per sector, taken in opposite orders for the two
		// directions. Both rings end at 30, the angle of the press point.
		int[] ring = turns > 0 ? new[] { 340, 290, 250, 200, 160, 110, 30 } : new[] { 110, 160, 200, 250, 290, 340, 30 };
		// (43, 25) is about 50 px out at about 30 degrees, which is where each lap of the ring
		// returns.
		string commands = "down " + gear + "_node/transform_root/bg; move 43 25; ";
		// 7 * |turns| + 1 points. For turns = 1, i runs 0 to 7: the seven ring angles, then
		// ring[0] again, ending one sector past the start.
		for(int i = 0; i <= 7 * Math.Abs(turns); ++i)
		{
			// Coordinates are rounded to whole pixels. For example, 340 degrees gives (47, -17).
			double angle = ring[i % 7] * Math.PI / 180;
			commands += "move " + Math.Round(50 * Math.Cos(angle)) + " " + Math.Round(50 * Math.Sin(angle)) + "; ";
		}
		// beforeRelease runs while the pointer is still held. The clamping test uses it to show
		// the tooltip mid-drag.
		return commands + beforeRelease + "up; ";
	}

	static void assertTooltip(string gear, string count, string show)
	{
		// The count must be on the text line two lines below the tooltip's name line.
		Assert.Matches(gear + "_node_rotation_tooltip\n.*\n *text \"" + count + "\"", show);
	}

	[Fact]
	public void StartingALevelShowsTheBoardTheHudAndTheGoals()
	{
		string[] shows = run("show; key escape; wait 2; show");
		// Each board item, HUD label and goal of Puzzle 4 must appear in the first show. The
		// escape then closes the info popup.
		foreach(string part in new[] { "bg sprite=stage_bg", "bonus_1_56 sprite=bonus_1", "test_key_49 sprite=key", "obstacle_spikes_16 sprite=obstacle_spikes",
			"gear_one_node_tooth_label \"3\"", "gear_four_node_tooth_label \"7\"", "pointer_text \"0\"", "points_text \"0\"", "moves_text \"0\"",
			"uikey_silhouette_0", "pause_button [button]", "info_button [button]", "help_button [button]",
			"info_puzzle_label \"Botany Lab\\nPuzzle 4\"", "key_0 sprite=key", "item sprite=bonus_1", "points \"+1500\"", "points \"-300\"",
			"two_star_move_text \"4 moves\\nor fewer\"", "three_star_move_text \"3 moves\\nor fewer\"" })
		{
			Assert.Contains(part, shows[0]);
		}
		Assert.DoesNotContain("gear_two_node", shows[0]);
		Assert.DoesNotContain("info_popup", shows[1]);
	}

	[Fact]
	public void AWindIsClampedToMaxTurnsIsOneMoveAndQueuesBehindATurningGear()
	{
		// While held, four turns of gear One are clamped to its 3, and no move counts until
		// release. Gear Four is then wound while gear One turns, so after it the pointer may be at
		// 0, 3 or 6.
		string[] shows = run("click ok_button; wait 1; " + wind("gear_one", 4, "show; ") + wind("gear_four", 1) + "show; wait 8; show");
		assertTooltip("gear_one", "3", shows[0]);
		Assert.Contains("moves_text \"0\"", shows[0]);
		Assert.Contains("moves_text \"2\"", shows[1]);
		assertTooltip("gear_four", "1", shows[1]);
		Assert.Matches("pointer_text \"[036]\"", shows[1]);
		// 3 x 3 + 7 = 16: the obstacle takes its points.
		Assert.Contains("pointer_text \"16\"", shows[2]);
		Assert.Contains("points_text \"-300\"", shows[2]);
		Assert.DoesNotContain("obstacle_spikes_16 sprite", shows[2]);
	}

	[Fact]
	public void AFullTurnOfTheLargeGearBringsThePointerBackToZero()
	{
		// 9 + 21 + 21 + 14 = 65 teeth clockwise, stopping on no item.
		string[] shows = run("click ok_button; wait 1; " + wind("gear_one", 3) + "wait 5; " + wind("gear_four", 3) + "wait 8; "
			+ wind("gear_four", 3) + "wait 8; " + wind("gear_four", 2) + "wait 8; show");
		// Each wind call is one move, so four winds give 4. A pointer of 0 after 65 teeth shows
		// the count wrapping round.
		Assert.Contains("pointer_text \"0\"", shows[0]);
		Assert.Contains("moves_text \"4\"", shows[0]);
	}

	[Fact]
	public void HoldingAGearStillShowsTheToothNumbers()
	{
		// Holding gear One still for 1.5 seconds swaps items for tooth labels. Moving 40 px hides
		// the labels again, and holding still brings them back. The release must count no move.
		string[] shows = run("click ok_button; wait 1; down gear_one_node/transform_root/bg; wait 1.5; show; move 40 0; show; "
			+ "move 0 0; wait 1.5; show; up; show");
		foreach(int i in new[] { 0, 2 })
		{
			Assert.Contains("tooth_16_label \"16\"", shows[i]);
			Assert.Contains("tooth_49_label \"49\"", shows[i]);
			Assert.DoesNotContain("bonus_1_56 sprite", shows[i]);
		}
		foreach(int i in new[] { 1, 3 })
		{
			Assert.DoesNotContain("tooth_16_label \"16\"", shows[i]);
			Assert.Contains("bonus_1_56 sprite=bonus_1", shows[i]);
		}
		Assert.Contains("moves_text \"0\"", shows[3]);
	}

	[Fact]
	public void ABonusAddsPointsCountsForItsQuestAndShowsItsTrophy()
	{
		// Three counter-clockwise turns of gear One: 65 - 9 = 56, the bonus tooth, worth 1,500
		// points.
		string[] shows = run("click ok_button; wait 1; " + wind("gear_one", -3) + "wait 6; show; click ok_button; wait 2; show");
		Assert.Contains("pointer_text \"56\"", shows[0]);
		Assert.Contains("points_text \"1,500\"", shows[0]);
		Assert.DoesNotContain("bonus_1_56 sprite", shows[0]);
		Assert.Contains("quest_title \"Trophy Pickup 1\"", shows[0]);
		Assert.Contains("trophy_img sprite=trophy_trophy_pickup_1", shows[0]);
		Assert.DoesNotContain("trophy_popup", shows[1]);
		Assert.Equal("true", saved("player_data").GetProperty("quests").GetProperty("trophy_pickup_1").GetProperty("completed").GetString());
	}

	[Fact]
	public void AWinSavesTheRunUnlocksAndShowsEachNewTrophyOnce()
	{
		// Entered twice, so the level has started twice before the win.
		string[] shows = run("key escape; wait 1; click pause_button; wait 2; click exit_button; wait 4; click levelslot_4; wait 4; click ok_button; wait 1; "
			+ wind("gear_one", -3) + "wait 6; click ok_button; wait 2; " + wind("gear_four", -1) + "wait 4; show; click ok_button; wait 4; show");
		// After re-entry, the bonus at 56 comes first. Then one counter-clockwise turn of gear
		// Four gives 56 - 7 = 49, the key. That is a 2-move win earning 2,500, including the 1,500
		// bonus.
		Assert.Contains("quest_title \"Collect a Special Item\"", shows[0]);
		Assert.Contains("uikey_emblem_0 sprite=key_collected", shows[0]);
		Assert.DoesNotContain("trophy_popup", shows[1]);
		Assert.Contains("win_popup", shows[1]);
		Assert.Equal(3, Regex.Matches(shows[1], "star_\\d sprite=popup_star").Count);
		Assert.Contains("current_moves_text \"2\"", shows[1]);
		Assert.Contains("best_moves_text \"2\"", shows[1]);
		Assert.Contains("earned_points_text \"2,500\"", shows[1]);
		Assert.Contains("particle_celebration_instance", shows[1]);
		// The winning counter-clockwise turn counts down to 0.
		assertTooltip("gear_four", "0", shows[1]);

		JsonElement levels = saved("level_data");
		JsonElement stage1 = levels.GetProperty("stage_1");
		Assert.Equal("2500", stage1.GetProperty("4").GetProperty("score").GetString());
		Assert.Equal("3", stage1.GetProperty("4").GetProperty("stars").GetString());
		Assert.Equal("2", stage1.GetProperty("4").GetProperty("moves").GetString());
		Assert.Equal("5", stage1.GetProperty("unlockedLevel").GetString());
		// 12 stars open stage_2.
		Assert.Equal("1", levels.GetProperty("stage_2").GetProperty("unlockedLevel").GetString());
		Assert.Equal("true", saved("player_data").GetProperty("quests").GetProperty("collect_special_item").GetProperty("completed").GetString());
	}

	[Fact]
	public void AWorseReplayKeepsTheSavedBestAndShowsNoNewBestBadge()
	{
		// The replay lands on the obstacle (9 + 7 = 16) and takes no bonus: 5 moves, 1 star, 700 points.
		string[] shows = run("click ok_button; wait 1; " + wind("gear_one", -3) + "wait 8; click ok_button; wait 2; " + wind("gear_four", -1)
			+ "wait 6; click ok_button; wait 6; show; click replay_button; wait 3; " + wind("gear_one", 3) + "wait 8; " + wind("gear_four", 1)
			+ "wait 4; " + wind("gear_four", 3) + "wait 10; " + wind("gear_one", 3) + "wait 8; " + wind("gear_one", 1) + "wait 10; show");
		// The rest of the replay runs 16, 37, 46 and then the key at 49. That is 1,000 - 300 = 700
		// points.
		Assert.Contains("best_moves_badge sprite", shows[0]);
		Assert.Contains("current_moves_text \"5\"", shows[1]);
		Assert.Contains("best_moves_text \"2\"", shows[1]);
		Assert.Contains("earned_points_text \"700\"", shows[1]);
		Assert.Single(Regex.Matches(shows[1], "star_\\d sprite=popup_star"));
		Assert.DoesNotContain("best_moves_badge sprite", shows[1]);
		Assert.DoesNotContain("best_points_badge sprite", shows[1]);
		JsonElement level = saved("level_data").GetProperty("stage_1").GetProperty("4");
		Assert.Equal("2500", level.GetProperty("score").GetString());
		Assert.Equal("3", level.GetProperty("stars").GetString());
		Assert.Equal("2", level.GetProperty("moves").GetString());
	}

	[Fact]
	public void AQueuedGearTakesNoNewWindAndOnlyTheEndOfATurnCollects()
	{
		// Gear Four turns 7, 14, 21, passing the obstacle at 16 inside its third turn; gear One
		// waits, and a second wind on it while it waits is refused.
		string[] shows = run("click ok_button; wait 1; " + wind("gear_four", 3) + wind("gear_one", 1) + wind("gear_one", 1) + "wait 10; show");
		// Gear Four's 21 plus the one accepted turn of gear One give 24. The refused second wind
		// leaves the count at 2 moves.
		Assert.Contains("pointer_text \"24\"", shows[0]);
		Assert.Contains("moves_text \"2\"", shows[0]);
		Assert.Contains(" points_text \"0\"", shows[0]);
		Assert.Contains("obstacle_spikes_16 sprite=obstacle_spikes", shows[0]);
	}
}
