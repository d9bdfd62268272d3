/*
 * Runs the game against a local PlatformServer. Each test starts the server on a port from
 * TestScene.FreePort and points the game at it, either with --server or through the server config
 * endpoint. Scripted runs go through GameRun, whose output is split into the text of each show
 * command. The asserts read that text and the console log. One test instead calls
 * OpenEdClient.silentLogin directly on a TestScene game. The server-down test starts nothing on
 * its port, so every request there fails to connect.
 */
using System;
using System.Linq;
using System.Text;
using LitJson;
using StandInServer;
using UnityEngine;
using Xunit;

// The platform jobs against the stand-in server (stubs/Server), started here on a free port:
// the OpenEd login and the RaldeRa cloud save.
public class PlatformServerTests
{
	/// <summary>
	/// Set by startServer, so a test that uses it must call startServer first. Each call overwrites
	/// it.
	/// </summary>
	string _url;

	/// <summary>
	/// loggedIn is passed to the server as the player it reports: null for none, an id such as "42"
	/// otherwise. The caller's using block disposes the returned server when the test ends.
	/// </summary>
	PlatformServer startServer(string loggedIn)
	{
		int port = TestScene.FreePort();
		_url = "http://127.0.0.1:" + port;
		return new PlatformServer(port, loggedIn);
	}

	[Fact]
	public void OpenEdLoginWithANameClosesTheWidgetAndTheMenuIsUsable()
	{
		using(startServer(null))
		{
			// The first show comes right after the first login click, before the username is
			// typed, so shown[0] holds the opened widget. shown[1] comes after play, once the
			// login has closed it.
			string output = new GameRun().run("wait 5; click login_button; wait 2; show; type username_input alice; click login_button; wait 3; click play_button; wait 2; show", "--integration OpenEd --server " + _url);
			string[] shown = GameRun.shows(output);

			Assert.Contains("opened_widget", shown[0]);
			Assert.DoesNotContain("alpha 0.6", shown[0]);
			Assert.Contains("attempt this username - alice", output);
			Assert.DoesNotContain("opened_widget", shown[1]);
			Assert.Contains("botany_card [button]", shown[1]);
			Assert.DoesNotContain("Exception", output);
		}
	}

	[Fact]
	public void OpenEdErrorReplyDoesNotLogIn()
	{
		using(startServer(null))
		{
			// TestScene supplies only assets, config and persistence. The BQServer, on an object
			// that also carries a REST, and the OpenEdClient are therefore added here. The
			// endpoint must end with a slash.
			Game game = TestScene.Build();
			game.serverConfig.bqAPIEndPoint = _url + "/";
			game.bqServer = new GameObject("BQServer", typeof(REST)).AddComponent<BQServer>();
			game.openEdClient = new GameObject("OpenEdClient").AddComponent<OpenEdClient>();
			game.openEdClient.clientID = "app_1";
			bool loggedIn = false, failed = false;
			string log = TestScene.Printed(() =>
			{
				// An empty token is sent, and the server answers it with an error. The fail
				// callback must set its flag and the success one must not. StepUntil gives up
				// after 50 frames, so if neither callback fires, the assert on failed catches it.
				game.openEdClient.silentLogin("", delegate(Utils.AnonFunction self) { loggedIn = true; }, delegate(Utils.AnonFunction self) { failed = true; });
				TestScene.StepUntil(() => loggedIn || failed);
			});

			Assert.Contains("Silent login failed", log);
			Assert.False(loggedIn);
			Assert.True(failed);
		}
	}

	[Fact]
	public void WithTheServerDownTheOpenEdLoginAndTheRaldeRaStartGoOnToTheMenu()
	{
		// Nothing listens on this port, so both integrations' requests fail. Each must still reach
		// the main menu's stage cards.
		string down = " --server http://127.0.0.1:" + TestScene.FreePort();
		string openEd = new GameRun().run("wait 5; type username_input alice; click login_button; wait 3; click play_button; wait 2; show", "--integration OpenEd" + down);
		Assert.Contains("OpenEd SignedRequest - internal server error.", openEd);
		Assert.Contains("botany_card [button]", GameRun.shows(openEd)[0]);

		// The RaldeRa player counts as not logged in: the widget is up and its login closes it.
		string raldeRa = new GameRun().run("wait 6; show; click login_button; wait 2; click play_button; wait 2; show", "--integration RaldeRa --save Server_BP" + down);
		// shown[0] is taken before the widget's login is clicked, so it still holds the widget.
		// shown[1] is taken after play.
		string[] shown = GameRun.shows(raldeRa);
		Assert.Contains("isPlayerLoggedIn() ERROR", raldeRa);
		Assert.Contains("raldera_widget", shown[0]);
		Assert.Contains("botany_card [button]", shown[1]);
		Assert.DoesNotContain("Exception", openEd + raldeRa);
	}

	[Fact]
	public void RaldeRaSessionIsCreatedUpdatedAndFoundAgainAfterARestart()
	{
		using(startServer("42"))
		{
			GameRun game = new GameRun();
			string options = "--integration RaldeRa --save Server_BP --server " + _url;
			string first = game.run("wait 6; show", options);
			Assert.Contains("play_button [button]", first);
			Assert.DoesNotContain("raldera_widget", first);

			// A save made after a restart goes to the session found at the start.
			string second = game.run("wait 6; click settings_button; wait 2; click music_slider_base; wait 1", options);
			string third = game.run("wait 6; show", options);
			Assert.Contains("play_button [button]", third);
			Assert.DoesNotContain("Exception", first + second + third);

			// The third run logs the session found at start after "Reply array index: ". Its data
			// field is Base64 of the save JSON, decoded here. The music toggled in the second run
			// must be off, and stage_1 must still have level 1 unlocked.
			string session = third.Split('\n').First(line => line.StartsWith("Reply array index: ")).Substring("Reply array index: ".Length);
			JsonData save = JsonMapper.ToObject(Encoding.UTF8.GetString(Convert.FromBase64String(JsonMapper.ToObject(session)["data"].ToString())));
			Assert.False(bool.Parse(save["player_data"]["musicOn"].ToString()));
			Assert.Equal("1", save["level_data"]["stage_1"]["unlockedLevel"].ToString());
		}
	}

	[Fact]
	public void RaldeRaPlayerNotLoggedInLogsInThroughTheWidgetAndPlaysWithTheNewPlayerSaveInMemory()
	{
		using(startServer(null))
		{
			// Then the tutorial's two puzzles, back out to the main menu and on to stage select.
			string win = PuzzleTests.wind("gear_two", 1) + "wait 6; ";
			// With no logged-in player the widget shows first, and its login closes it. The
			// settings change stays in memory, since no "Reply array index" line may appear. The
			// script then wins the first two puzzles with one wind of gear Two each, leaves to the
			// main menu, and ends at stage select.
			string output = new GameRun().run("wait 6; show; click login_button; wait 2; click settings_button; wait 2; click music_slider_base; wait 1; show; "
				+ "click settings_popup/close_button; wait 1; " + GameRun.enter("levelslot_1") + "click close_button; wait 2; " + win
				+ "click ok_button; wait 4; click next_button; wait 1; click close_button; wait 4; " + win + "click exit_button; wait 4; key escape; wait 2; click back_button; wait 2; "
				+ "click play_button; wait 2; show", "--integration RaldeRa --save Server_BP --server " + _url);
			string[] shown = GameRun.shows(output);

			Assert.Contains("raldera_widget", shown[0]);
			Assert.DoesNotContain("raldera_widget", shown[1]);
			Assert.Contains("settings_popup", shown[1]);
			Assert.Contains("the player wasn't logged in. A GHOST!", output);
			Assert.DoesNotContain("Reply array index", output);
			Assert.Contains("botany_card [button]", shown[2]);
			Assert.DoesNotContain("Exception", output);
		}
	}
}
