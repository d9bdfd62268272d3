using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

// The engine stand-in is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A minimal scene for the game's own code: a "Game" object (found by Game.instance) with the
/// parts the tested classes reach. Game itself stays disabled, since its Start needs the whole
/// scene. Saves go to a fresh folder.
/// </summary>
static class TestScene
{
	public static Game Build()
	{
		Player.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
		GameObject go = new GameObject("Game");
		Game game = go.AddComponent<Game>();
		game.enabled = false;
		game.assetManager = go.AddComponent<AssetManager>();
		game.serverConfig = go.AddComponent<ServerConfig>();
		game.persistence = go.AddComponent<Persistence>();
		game.persistence.syncFromServer(null);
		return game;
	}

	// A free port on this machine.
	public static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	// What the console is given while action runs.
	public static string Printed(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return printed.ToString();
	}

	// Steps frames until done() holds, at most 50.
	public static void StepUntil(Func<bool> done)
	{
		for(int i = 0; i < 50 && !done(); ++i)
		{
			Player.Step();
		}
	}
}
