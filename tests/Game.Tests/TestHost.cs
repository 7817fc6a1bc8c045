using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the host in-process in a fresh data folder, as a player would from the console.</summary>
public static class TestHost
{
	public static string newDataFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>Starts in a scene with a data folder (kept between runs for saved settings).</summary>
	public static List<string> runIn(string dataPath, string scene, params string[] commands)
	{
		return GameHost.run(dataPath, scene, commands);
	}

	/// <summary>Starts the game as a player does, in a fresh data folder, with the game's statics as in a fresh process.</summary>
	public static List<string> run(params string[] commands)
	{
		GameHost.resetStatics();
		return runIn(newDataFolder(), "LoadingScene", commands);
	}
}
