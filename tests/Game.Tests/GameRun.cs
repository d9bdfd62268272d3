using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

// Runs the start (example/) as the player does: a fresh process with its options, a save folder
// of its own and commands on standard input; gives back what it printed.
public class GameRun
{
	public readonly string saveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public string run(string commands, string options = "")
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\" " + options) {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		info.Environment["UNITY_PERSISTENT_DATA_PATH"] = saveDir;
		using (Process p = Process.Start(info)) {
			var err = p.StandardError.ReadToEndAsync();
			p.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(output); }
			return output + err.Result;
		}
	}

	string prefs { get { return Path.Combine(saveDir, "PlayerPrefs.json"); } }

	// Writes a save as the game keeps it on the device (PlayerPrefs "persistence"), from its JSON.
	public void save(string data)
	{
		Directory.CreateDirectory(saveDir);
		File.WriteAllText(prefs, "{\"persistence\":" + JsonSerializer.Serialize(data) + "}");
	}

	// A save in the shape the game writes: no first-time tutorial, the first wuzzit saved, stage_1
	// open up to unlockedLevel with the given levels (from won), then any other stages.
	public void save(int unlockedLevel, string levels = "", string stages = "")
	{
		save("{\"player_data\":{\"needsFTUE\":\"false\",\"soundOn\":\"true\",\"musicOn\":\"true\",\"quests\":{\"save_first_wuzzit\":"
			+ "{\"completed\":\"true\",\"objectives\":{\"obj_1\":{\"current\":\"1\"}}}}},\"level_data\":{\"stage_1\":{\"unlockedLevel\":\""
			+ unlockedLevel + "\"" + levels + "}" + stages + "}}");
	}

	// Levels first to last of a stage, each won with the given score, stars and moves.
	public static string won(int first, int last, int score, int stars, int moves)
	{
		string levels = "";
		for(int i = first; i <= last; ++i)
		{
			levels += ",\"" + i + "\":{\"score\":\"" + score + "\",\"stars\":\"" + stars + "\",\"moves\":\"" + moves + "\"}";
		}
		return levels;
	}

	// The commands that go from the main menu into a Botany Lab level slot.
	public static string enter(string levelSlot)
	{
		return "click play_button; wait 3; click botany_card; wait 4; click " + levelSlot + "; wait 4; ";
	}

	// Plays from the start into a Botany Lab level slot, then the commands; gives back each `show`.
	public string[] play(string levelSlot, string commands)
	{
		string output = run("wait 5; " + enter(levelSlot) + commands);
		Assert.DoesNotContain("Exception", output);
		Assert.DoesNotContain("error:", output);
		return shows(output);
	}

	// The save's JSON as the game last wrote it.
	public string saved()
	{
		return JsonDocument.Parse(File.ReadAllText(prefs)).RootElement.GetProperty("persistence").GetString();
	}

	// The screens printed by each `show` of a run, in order.
	public static string[] shows(string output)
	{
		return output.Split("\nUIManager\n").Skip(1).ToArray();
	}
}
