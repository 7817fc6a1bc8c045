// Part of the host, which plays the Unity engine's part: prefabs, databases and every Resources path the
// scripts load, built in code with blank art.
using System;
using UnityEngine;

public static class Assets
{
	public static void register()
	{
	}

	/// <summary>A blank audio clip of the given length.</summary>
	public static AudioClip clip(string name, float seconds)
	{
		AudioClip c = AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
		return c;
	}
}
