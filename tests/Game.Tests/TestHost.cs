using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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
		resetStatics();
		return runIn(newDataFolder(), "LoadingScene", commands);
	}

	/// <summary>The game's static fields as a fresh process has them.</summary>
	static Dictionary<FieldInfo, object> freshStatics;

	static void resetStatics()
	{
		if (freshStatics == null)
		{
			freshStatics = new Dictionary<FieldInfo, object>();
			foreach (Type t in typeof(MainMenu).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
				{
					freshStatics[f] = f.GetValue(null);
				}
			}
		}
		foreach (KeyValuePair<FieldInfo, object> field in freshStatics)
		{
			field.Key.SetValue(null, field.Value);
		}
	}
}

/// <summary>A host in a fresh (or given) data folder, fed one command at a time; lines holds all it printed.</summary>
public class Session
{
	public readonly List<string> lines = new List<string>();
	readonly GameHost host;

	public Session(string scene, string data = null)
	{
		host = new GameHost(lines.Add);
		host.start(scene, data ?? TestHost.newDataFolder());
	}

	/// <summary>Runs the commands and returns what they printed.</summary>
	public List<string> run(params string[] commands)
	{
		int from = lines.Count;
		foreach (string c in commands)
		{
			host.execute(c);
		}
		return lines.Skip(from).ToList();
	}

	/// <summary>Position (x, z) of a `world` line.</summary>
	public static Vector3 position(string worldLine)
	{
		int start = worldLine.IndexOf(" (") + 2;
		string[] xyz = worldLine.Substring(start, worldLine.IndexOf(')', start) - start).Split(',');
		return new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), 0f, float.Parse(xyz[2], CultureInfo.InvariantCulture));
	}

	/// <summary>Positions (x, z) of the living enemies that `world` lists.</summary>
	public List<Vector3> enemies()
	{
		return run("world").Where(l => l.Contains(" Red ")).Select(position).ToList();
	}

	public Vector3 player()
	{
		return position(run("world").First(s => s.StartsWith("  Character (") || s.StartsWith("  Character(Clone) (")));
	}

	/// <summary>Fights as at the keyboard until done (at most 30 s): walks (W) while no enemy is within 4 m, stands while
	/// one is, and swings (LMB) when one is within 2.6 m, once per 0.6 s swing.</summary>
	public void fight(Func<bool> done)
	{
		bool walking = false;
		int sinceSwing = 6;
		for (int i = 0; i < 300 && !done(); i++)
		{
			Vector3 me = player();
			float nearest = enemies().Select(p => Vector3.Distance(p, me)).DefaultIfEmpty(99f).Min();
			if (walking != nearest > 4f)
			{
				walking = !walking;
				run(walking ? "key W down" : "key W up");
			}
			if (nearest <= 2.6f && sinceSwing >= 6)
			{
				run("button 0");
				sinceSwing = 0;
			}
			run("wait 0.1");
			sinceSwing++;
		}
		run("key W up");
	}

	/// <summary>Turns the player (not yet turned: facing -x) to the first enemy and fights until it lies dead (a hard enemy
	/// strikes back, an armoured one takes more than one cut).</summary>
	public void killFirstEnemy()
	{
		string first = run("world").First(l => l.Contains(" Red "));
		first = first.Substring(0, first.IndexOf(" ("));
		Vector3 e = enemies()[0] - player();
		double yaw = Math.Atan2(e.z, -e.x) * 180 / Math.PI;
		run("mouse " + (960 + 24 * yaw).ToString(CultureInfo.InvariantCulture) + " 540");
		fight(() => run("world").Any(l => l.StartsWith(first + " (") && !l.Contains(" Red ")));
		run("wait 0.7");
	}

	/// <summary>Waits in steps until a printed `show` line contains the text.</summary>
	public bool showsWithin(string text, int steps, string step = "wait 1")
	{
		for (int i = 0; i < steps; i++)
		{
			if (run("show").Any(l => l.Contains(text)))
			{
				return true;
			}
			run(step);
		}
		return false;
	}
}
