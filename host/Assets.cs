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

	// ---- conquest and king of the hill maps ----

	static Map[] conquest, kingOfTheHill;
	static GameObject hillFlagPrefab;

	/// <summary>Conquest maps: flags in a row between the bases, as many as given.</summary>
	public static Map[] conquestMaps()
	{
		return conquest ?? (conquest = new[] { conquestMap("Plains", CustomBattleData.CustomTerrainData.TerrainType.Grassland, -35f, 0f, 35f), conquestMap("Crossing", CustomBattleData.CustomTerrainData.TerrainType.Desert, -25f, 25f) });
	}

	public static Map[] kingOfTheHillMaps()
	{
		return kingOfTheHill ?? (kingOfTheHill = new[] { hillMap("Meadow", CustomBattleData.CustomTerrainData.TerrainType.Grassland), hillMap("Snowfield", CustomBattleData.CustomTerrainData.TerrainType.Snow) });
	}

	/// <summary>The flag over the hill: its first child carries the SkinnedMeshRenderer the owner colours.</summary>
	public static GameObject hillFlag()
	{
		return hillFlagPrefab ?? (hillFlagPrefab = Engine.asset(() => flag("HillFlag", null)));
	}

	static Map conquestMap(string name, CustomBattleData.CustomTerrainData.TerrainType terrain, params float[] flagX)
	{
		return Engine.asset(() =>
		{
			GameObject root = ground("ConquestMap_" + name);
			ConquestMap map = root.AddComponent<ConquestMap>();
			map.terrainType = terrain;
			map.environmentSize = new Vector2(60f, 60f);
			map.flags = new ConquestFlag[flagX.Length];
			for (int i = 0; i < flagX.Length; i++)
			{
				map.flags[i] = flag("ConquestFlag_" + (char)('A' + i), root.transform).AddComponent<ConquestFlag>();
				map.flags[i].transform.localPosition = new Vector3(flagX[i], 0f, 0f);
			}
			map.blueBaseSpawnPoints = markers("BlueBaseSpawn", root.transform, -65f);
			map.redBaseSpawnPoints = markers("RedBaseSpawn", root.transform, 65f);
			return new Map { prefab = root, icon = icon("Conquest map: " + name) };
		});
	}

	static Map hillMap(string name, CustomBattleData.CustomTerrainData.TerrainType terrain)
	{
		return Engine.asset(() =>
		{
			GameObject root = ground("KingOfTheHillMap_" + name);
			KingOfTheHillMap map = root.AddComponent<KingOfTheHillMap>();
			map.terrainType = terrain;
			map.spawnPoints_blue = markers("BlueSpawn", root.transform, -30f);
			map.spawnPoints_red = markers("RedSpawn", root.transform, 30f);
			map.hillPoint = new GameObject("HillPoint");
			map.hillPoint.transform.SetParent(root.transform, false);
			return new Map { prefab = root, icon = icon("King of the Hill map: " + name) };
		});
	}

	/// <summary>A map root: a flat 200 x 200 ground box on the TerrainPlane layer, its top at y = 0.</summary>
	static GameObject ground(string name)
	{
		GameObject root = new GameObject(name, typeof(BoxCollider));
		root.layer = LayerMask.NameToLayer("TerrainPlane");
		root.GetComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
		root.GetComponent<BoxCollider>().center = new Vector3(0f, -0.5f, 0f);
		return root;
	}

	static GameObject[] markers(string name, Transform parent, float x)
	{
		GameObject[] m = new GameObject[4];
		for (int i = 0; i < m.Length; i++)
		{
			m[i] = new GameObject(name + i);
			m[i].transform.SetParent(parent, false);
			m[i].transform.localPosition = new Vector3(x, 0f, i * 4f - 6f);
		}
		return m;
	}

	static GameObject flag(string name, Transform parent)
	{
		GameObject pole = new GameObject(name);
		pole.transform.SetParent(parent, false);
		GameObject cloth = new GameObject("Cloth", typeof(SkinnedMeshRenderer));
		cloth.transform.SetParent(pole.transform, false);
		cloth.transform.localPosition = new Vector3(0f, 4f, 0f);
		return pole;
	}

	static Sprite icon(string name)
	{
		Sprite s = Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero);
		s.name = name;
		return s;
	}
}
