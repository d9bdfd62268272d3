using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The TallaRex platform (GLJSClient's own simulation), its learning reports and the analytics of
// a won level.
public class PlatformGLTests
{
	const string Login = "wait 5; type username_input alice; type password_input secret; click login_button; ";

	[Fact]
	public void TallaRexLoginShowsItsStepsLoadsThePlatformSaveAndCloses()
	{
		string output = new GameRun().run(Login + "wait 0.5; show; wait 1; show; wait 1; show; wait 3; show; click play_button; wait 3; show",
			"--integration TallaRex --save Server_GL");
		string[] shown = GameRun.shows(output);
		Assert.Contains("login_text \"CONNECTING...\"", shown[0]);
		Assert.Contains("login_text \"LOGGING IN...\"", shown[1]);
		Assert.Contains("login_text \"LOGIN SUCCESS!\"", shown[2]);
		Assert.Contains("Event Name: logged_in\n{\"user_id\":\"7316\"}", output);
		Assert.DoesNotContain("tallarex_widget", shown[3]);
		Assert.DoesNotContain("shade", shown[3]);
		// The platform's save: level 1 of the Botany Lab at three stars and 1000 points.
		Assert.Contains("star_tally_text \"3/27\"", shown[4]);
		Assert.Contains("point_total_text \"1,000\"", shown[4]);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void WinningALevelAndLeavingOneUnfinishedLogTheReports()
	{
		// Level 2 won with one wind of two turns; the platform's save already counts 187 multi-turn winds.
		string output = new GameRun().run(Login + "wait 6; " + GameRun.enter("levelslot_2")
			+ PuzzleTests.wind("gear_two", 2) + "wait 10; "
			+ "wait 8; click next_button; wait 6; click ok_button; wait 2; click pause_button; wait 2; click exit_button; wait 3",
			"--integration TallaRex --save Server_GL");
		Assert.Matches(new Regex("Event Name: Efficiency_Stars_ForLevel\n\\{[^\n]*\"puzzle_2\":3"), output);
		Assert.Matches(new Regex("Event Name: Efficiency_MultRot1\n\\{[^\n]*\"count\":188"), output);
		// The per-level table itself, as its twin Efficiency_NegRot_ForLevel sends it.
		Assert.Matches(new Regex("Event Name: Efficiency_MultRot_ForLevel\n\\{[^{\n]*\"puzzle_2\":1[,}]"), output);
		Assert.Matches(new Regex("Event Name: Efficiency_NegRot1\n\\{[^\n]*\"count\":40"), output);
		Assert.Matches(new Regex("Event Name: Efficiency_ForLevel\n\\{[^\n]*\"level\":\"puzzle_3\""), output);
		// One move beats the level's three-star target of 2: a shout-out.
		Assert.Contains("Event Name: so7", output);
		Assert.DoesNotContain("\"user_id\":\"\"", output);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void EveryWonLevelSendsPuzzleCompleteToAnalytics()
	{
		string output = new GameRun().run("wait 5; " + GameRun.enter("levelslot_1") + "click close_button; wait 3; "
			+ PuzzleTests.wind("gear_two", 1) + "wait 10");
		Match sent = Regex.Match(output, "GoogleAnalyticsV3 event: category=Log action=Puzzle Complete label=(\\{[^\n]*\\})");
		Assert.True(sent.Success, output);
		Assert.Contains("\"level\":\"Botany Lab Puzzle 1\"", sent.Groups[1].Value);
		Assert.Matches("\"time_to_turn_gear\":\"[0-9.]+ seconds\"", sent.Groups[1].Value);
		Assert.Matches("\"time_to_finish\":\"[0-9.]+ seconds\"", sent.Groups[1].Value);
	}

	// The reporter with the game's puzzle data, the platform client and the given level_data.
	static NORNEMEXReporter reporter(Hashtable levelData)
	{
		Game game = TestScene.Build();
		game.assetManager.loadType = AssetManager.LoadType.Local;
		game.skuProfile = game.gameObject.AddComponent<SKUProfile>();
		game.skuProfile.gameDataURI = "Data/puzzledata.json";
		AssetBundle data = null;
		game.assetManager.loadBundle("AssetBundles/data.unity3d", delegate(AssetBundle bundle) { data = bundle; });
		TestScene.StepUntil(() => data != null);
		game.assetManager.addJSONDataToCache(data);
		game.integrationState = Game.IntegrationState.TallaRex;
		game.glJSClient = new GameObject("GLJSClient").AddComponent<GLJSClient>();
		game.glJSClient.loggingOn = true;
		game.nornemexReporter = new NORNEMEXReporter();
		game.nornemexReporter.initialize();
		game.persistence.saveDataToServer("level_data", levelData);
		return game.nornemexReporter;
	}

	// level_data with the first count levels of the three stages won with one star.
	static Hashtable wonLevels(int count)
	{
		Hashtable stages = new Hashtable();
		int[] sizes = { 9, 8, 8 };
		for(int s = 0; s < 3; s++)
		{
			Hashtable stage = Utils.Hash("unlockedLevel", "1");
			for(int l = 1; l <= sizes[s] && count > 0; l++, count--)
			{
				stage[l.ToString()] = Utils.Hash("score", "1000", "stars", "1", "moves", "5");
			}
			stages["stage_" + (s + 1)] = stage;
		}
		return stages;
	}

	[Fact]
	public void WatchOutOneRisesAtNineAndTwentyFiveLevelsWithoutBackwardTurns()
	{
		NORNEMEXReporter reports = reporter(wonLevels(8));
		reports.doSingleReport("wo1");
		Assert.Equal("0", reports.getReportValue("wo1", "watchout_counter").ToString());

		Game.instance.persistence.saveDataToServer("level_data", wonLevels(9));
		reports.doSingleReport("wo1");
		Assert.Equal("1", reports.getReportValue("wo1", "watchout_counter").ToString());

		// A player who turns backwards is no cause for the watch-out; the count starts at 0.
		Game.instance.persistence.saveDataToServer("level_data", wonLevels(25));
		reports.incrementReportVal("wo1", "negative_rot_count", 1);
		Assert.Equal("1", reports.getReportValue("wo1", "negative_rot_count").ToString());
		reports.doSingleReport("wo1");
		Assert.Equal("1", reports.getReportValue("wo1", "watchout_counter").ToString());

		reports.trackReport("wo1", "negative_rot_count", 0);
		reports.doSingleReport("wo1");
		Assert.Equal("2", reports.getReportValue("wo1", "watchout_counter").ToString());
	}

	[Fact]
	public void AnAchievementCountsTheLevelsWithItsStarsNotTheStars()
	{
		// a3 asks for 16 levels of stage 2 at two stars; its 8 levels at two stars make 16 stars.
		Hashtable stage = Utils.Hash("unlockedLevel", "8");
		for(int l = 1; l <= 8; l++)
		{
			stage[l.ToString()] = Utils.Hash("score", "1000", "stars", "2", "moves", "5");
		}
		NORNEMEXReporter reports = reporter(Utils.Hash("stage_2", stage));
		reports.doSingleReport("a3");
		Assert.Equal("0", reports.getReportValue("a3", "achievement_counter").ToString());
	}

	[Fact]
	public void ShoutOutSevenNeedsFewerMovesThanTheLevelsThreeStarTarget()
	{
		// Botany Lab puzzle 5 (one-based) has a three-star target of 3 moves; puzzle 6 has 4.
		NORNEMEXReporter reports = reporter(wonLevels(5));
		reports.trackLog("so7", "current_stage_id", "stage_1");
		reports.trackLog("so7", "current_level_index", "5");
		reports.trackLog("so7", "current_moves", "3");
		Assert.DoesNotContain("Event Name: so7", TestScene.Printed(() => reports.doSingleReport("so7")));

		reports.trackLog("so7", "current_moves", "2");
		Assert.Contains("Event Name: so7", TestScene.Printed(() => reports.doSingleReport("so7")));
	}
}
