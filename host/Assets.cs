// Part of the host, which plays the Unity engine's part: prefabs, databases and every Resources path the
// scripts load, built in code with blank art.
using System;
using UnityEngine;

public static class Assets
{
	public static void register()
	{
		registerCampaign();
	}

	/// <summary>A blank audio clip of the given length.</summary>
	public static AudioClip clip(string name, float seconds)
	{
		AudioClip c = AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
		return c;
	}

	// ---- campaign ----

	/// <summary>The campaign wall stands across the field at this z; its doors are in each level's scene.</summary>
	public const float campaignWallZ = 10f;

	static void registerCampaign()
	{
		Resources.register("Prefabs/CampaignWallFrame", campaignWallFrame);
		Resources.register("Prefabs/CampaignKey", () => Scenes.obj("CampaignKey", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(Key)));
	}

	/// <summary>A solid block of the given size (a wall part, a door leaf).</summary>
	public static GameObject block(string name, Transform parent, Vector3 center, Vector3 size)
	{
		GameObject go = Scenes.obj(name, parent, typeof(MeshRenderer), typeof(BoxCollider));
		go.GetComponent<BoxCollider>().center = center;
		go.GetComponent<BoxCollider>().size = size;
		return go;
	}

	/// <summary>The wall 6 m high across the whole 300 m field, 1 m above the ground (the level lowers it), with a 4 m
	/// gateway at x = 0 that the level's doors close.</summary>
	static GameObject campaignWallFrame()
	{
		GameObject frame = Scenes.obj("CampaignWallFrame", null);
		frame.transform.position = new Vector3(0f, 1f, campaignWallZ);
		block("WallLeft", frame.transform, new Vector3(-77f, 3f, 0f), new Vector3(150f, 6f, 1f));
		block("WallRight", frame.transform, new Vector3(77f, 3f, 0f), new Vector3(150f, 6f, 1f));
		block("Arch", frame.transform, new Vector3(0f, 5f, 0f), new Vector3(4f, 2f, 1f));
		return frame;
	}
}
