/*
 * Each test runs the game from its main menu as a separate process through GameRun, with a script
 * of commands separated by "; ", and then checks the screens printed by each show (split apart by
 * GameRun.shows) or the save the game wrote. Every GameRun has its own temporary save folder, so
 * runs share progress only when one GameRun object is reused. Tests that need progress write the
 * save with withSave before the first run.
 */
using System.IO;
using Xunit;

// The menu jobs, each run through the start as a player runs it.
public class MenuTests
{
	/// <summary>
	/// Every script starts with this five-second wait before its first command, as GameRun.play
	/// does too.
	/// </summary>
	const string Menu = "wait 5; ";

	// Levels 1-4 of stage_1 won at 3 stars (12 stars, so stage_2 is in the save), unlockedLevel 5.
	static GameRun withSave()
	{
		GameRun game = new GameRun();
		// won(1, 4, 1000, 3, 4) gives levels 1 to 4 at 3 stars and 1000 points each: 4 × 3 = 12
		// stars and 4 × 1000 = 4,000 points, as asserted below. With unlockedLevel 5, slot 5 is
		// open and slot 6 is locked.
		game.save(5, GameRun.won(1, 4, 1000, 3, 4), ",\"stage_2\":{\"unlockedLevel\":\"1\"}");
		return game;
	}

	[Fact]
	public void StageSelectShowsStarsAndLockedStagesOpenTheLockPopUp()
	{
		// The show after each card drag records which stage popup, if any, is open; the last show
		// comes after escape.
		string[] s = GameRun.shows(new GameRun().run(Menu + "click play_button; wait 2; show; down botany_card; move -700 0; up; click invention_card; wait 1; show; "
			+ "click ok_button; wait 1; down invention_card; move -700 0; up; click future_card; wait 1; show; key escape; wait 1; show"));
		// With no save the tally starts at 0 of 27, and the first locked stage asks for 12 stars.
		Assert.Contains("star_tally_text \"0/27\"", s[0]);
		Assert.Contains("star_lock_text \"12\"", s[0]);
		Assert.Contains("You need 12 more stars", s[1]);
		Assert.Contains("INVENTION ROOM", s[1]);
		// The third stage asks for 24 stars, twice the second's 12.
		Assert.Contains("You need 24 more stars", s[2]);
		Assert.DoesNotContain("INVENTION ROOM", s[2]);
		Assert.DoesNotContain("stage_locked_popup", s[3]);
		Assert.Contains("botany_card [button]", s[3]);
	}

	[Fact]
	public void AnUnlockedStageOpensLevelSelectWithSlotsUpToUnlockedLevel()
	{
		string[] s = GameRun.shows(withSave().run(Menu + "click play_button; wait 2; show; click botany_card; wait 2; click levelslot_6; wait 1; show"));
		Assert.Contains("star_tally_text \"12/27\"", s[0]);
		Assert.Contains("point_total_text \"4,000\"", s[0]);
		Assert.Contains("star_lock_text \"24\"", s[0]);
		Assert.DoesNotContain("star_lock_text \"12\"", s[0]);
		// Split on the text and subtract one to count its occurrences: one three-star row for each
		// of the four won levels.
		Assert.Equal(4, s[1].Split("stars sprite=stars_3").Length - 1);
		Assert.Contains("levelslot_5 [button]", s[1]);
		Assert.Contains("levelslot_6 sprite=levelbase_locked", s[1]);
		Assert.DoesNotContain("stageselectmenu", s[1]);
	}

	[Fact]
	public void BackGoesFromLevelSelectToStageSelectToTheMainMenu()
	{
		string[] s = GameRun.shows(new GameRun().run(Menu + "click play_button; wait 2; click botany_card; wait 2; key escape; wait 2; show; click back_button; wait 2; show"));
		Assert.Contains("botany_card [button]", s[0]);
		Assert.DoesNotContain("levelselectmenu", s[0]);
		Assert.Contains("play_button [button]", s[1]);
		Assert.DoesNotContain("stageselectmenu", s[1]);
	}

	[Fact]
	public void EscapeOnTheMainMenuAsksToQuitAndYesQuits()
	{
		string output = new GameRun().run(Menu + "key escape; wait 1; show; click exitgame_popup/close_button; wait 1; show; key escape; wait 1; click ok_button; wait 1; show");
		string[] s = GameRun.shows(output);
		Assert.Contains("Are you sure you want to exit the game?", s[0]);
		Assert.DoesNotContain("exitgame_popup", s[1]);
		// Only two screens print, because pressing ok on the exit popup quits the game before the
		// third show runs.
		Assert.Equal(2, s.Length);
	}

	[Fact]
	public void SettingsSwitchesMuteAndAreKeptAfterARestart()
	{
		GameRun game = new GameRun();
		// Clicking a slider base switches that sound off; the save is read after the process has
		// ended.
		game.run(Menu + "click settings_button; wait 1; click music_slider_base; wait 1; click sound_slider_base; wait 1");
		string save = game.saved();
		Assert.Contains("musicOn\":\"False", save);
		Assert.Contains("soundOn\":\"False", save);
		// The same GameRun, and so the same save folder, is used again: music is switched back on
		// and sound stays off from the first run.
		game.run(Menu + "click settings_button; wait 1; click music_slider_base; wait 1");
		save = game.saved();
		Assert.Contains("musicOn\":\"True", save);
		Assert.Contains("soundOn\":\"False", save);
	}

	// With the GL save and no platform login, no player data is loaded yet.
	[Fact]
	public void SettingsOpenAndCloseBeforeAnyPlayerDataIsLoaded()
	{
		// The GL save is chosen without the TallaRex integration option, so no login takes place.
		string output = new GameRun().run(Menu + "click settings_button; wait 1; show; key escape; wait 1; show", "--save Server_GL");
		string[] s = GameRun.shows(output);
		Assert.DoesNotContain("Exception", output);
		Assert.Contains("reset_button [button]", s[0]);
		Assert.DoesNotContain("settings_popup", s[1]);
	}

	[Fact]
	public void CreditsOpenFromSettingsAndBackUnwindsOnePopUpAtATime()
	{
		string[] s = GameRun.shows(new GameRun().run(Menu + "click settings_button; wait 1; click credits_button; wait 1; show; down credits_scrollview; move 0 200; up; "
			+ "key escape; wait 1; show; key escape; wait 1; show; key escape; wait 1; show"));
		Assert.Contains("credits_layer_three", s[0]);
		Assert.DoesNotContain("settings_popup", s[0]);
		Assert.Contains("settings_popup", s[1]);
		Assert.DoesNotContain("credits_popup", s[1]);
		Assert.DoesNotContain("settings_popup", s[2]);
		Assert.Contains("exitgame_popup", s[3]);
	}

	[Fact]
	public void ResetCancelKeepsProgressAndContinueWipesIt()
	{
		GameRun game = withSave();
		// The first reset is cancelled with escape and leaves settings open; the second goes on
		// through continue and wipes the progress.
		string[] s = GameRun.shows(game.run(Menu + "click settings_button; wait 1; click reset_button; wait 1; key escape; wait 1; show; click reset_button; wait 1; "
			+ "click continue_button; wait 2; show; click ok_button; wait 1; click settings_popup/close_button; wait 1; click play_button; wait 2; show"));
		Assert.Contains("settings_popup", s[0]);
		Assert.Contains("GAME RESET", s[1]);
		Assert.Contains("star_tally_text \"0/27\"", s[2]);
		Assert.Contains("star_lock_text \"12\"", s[2]);
		string save = game.saved();
		Assert.Contains("needsFTUE\":\"true", save);
		Assert.DoesNotContain("stage_2", save);
		Assert.DoesNotContain("Exception", string.Join("", s));
	}

	// Settings opened while the trophy room still slides away: back closes settings.
	[Fact]
	public void TrophyRoomCardsOpenTheirPopUpAndCloseThenBackLeave()
	{
		// The 0.4-second wait opens settings while the trophy room is still sliding away.
		string output = withSave().run(Menu + "click trophy_button; wait 2; show; click trophycard_1/card_bg; wait 1; show; click trophy_popup/close_button; wait 1; key escape; wait 2; show; "
			+ "click trophy_button; wait 2; key escape; wait 0.4; click settings_button; wait 2; key escape; wait 1; show");
		string[] s = GameRun.shows(output);
		// With this save there are 18 cards, and 17 of them show the lock icon.
		Assert.Equal(18, s[0].Split("card_bg [button]").Length - 1);
		Assert.Equal(17, s[0].Split("lock_icon sprite=trophyroom_lockicon").Length - 1);
		Assert.Contains("trophy_popup", s[1]);
		Assert.Contains("play_button [button]", s[2]);
		Assert.DoesNotContain("trophymenu", s[2]);
		Assert.DoesNotContain("settings_popup", s[3]);
		Assert.DoesNotContain("exitgame_popup", s[3]);
	}

	[Fact]
	public void TheUIRefitsToANewScreenSize()
	{
		// Widening and then narrowing the screen between menus must leave nothing reported as off
		// the screen.
		string output = new GameRun().run(Menu + "screen 2280 720; wait 1; click play_button; wait 2; screen 1140 720; wait 1; click back_button; wait 2; click title; show");
		Assert.DoesNotContain("off the screen", output);
		Assert.Contains("play_button [button]", GameRun.shows(output)[0]);
	}

	[Fact]
	public void SWritesAScreenshotInScreenshotMode()
	{
		GameRun game = new GameRun();
		game.run(Menu + "key s; wait 1", "--screenshotMode true");
		// Exactly one PNG must land in this run's save folder.
		Assert.Single(Directory.GetFiles(game.saveDir, "*.png"));
	}
}
