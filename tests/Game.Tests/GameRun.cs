using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;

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
