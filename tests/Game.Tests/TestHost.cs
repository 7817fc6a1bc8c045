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

	public static List<string> run(string dataPath, string scene, params string[] commands)
	{
		return GameHost.run(dataPath, scene, commands);
	}

	public static List<string> run(params string[] commands)
	{
		return run(newDataFolder(), "LoadingScene", commands);
	}
}
