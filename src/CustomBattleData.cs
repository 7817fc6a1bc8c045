/*
 * Serializable save model for one custom battle. It holds the battle-wide settings: spectating,
 * teamkill, game mode index, saved camera pose, armor toggles and equipment prefab indices. It
 * also holds an array of placed objects and the terrain generation settings.
 * CustomBattleStartCanvas reads it to build the battle scene. Each object's id picks what gets
 * spawned: -1 to -4 are special pieces, and any other id is looked up in the runtime unit
 * dictionary.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class CustomBattleData
{
	public string name, path;
	public DateTime creationDate;

	public bool spectateOnly;
	public bool teamkillEnabled;
	public int gamemodeIndex;

	public CustomBattleObject[] objects;

	public CustomTerrainData terrainData; 

	public Vector3 cameraPosition;
	public Quaternion cameraRotation;

	/// <summary>
	/// Each flag adds armor from the ArmorDatabase to the spawned character (id -2); the arm and
	/// leg flags each add a right and a left piece.
	/// </summary>
	public bool useHelmet, useChestPlate, useHeavyChestPlate, useArmPlate, useLegPlate;

	/// <summary>
	/// Neither constructor assigns these, so they stay -1 unless set elsewhere; the start canvas
	/// resolves them through EquipmentPanel and equips only a non-null result.
	/// </summary>
	public int weaponPrefabIndex = -1;
	public int shieldPrefabIndex = -1;

	public CustomBattleData(string name, string path, DateTime creationDate, bool spectateOnly, bool teamkillEnabled, int gamemodeIndex, CustomBattleObject[] objects, CustomTerrainData terrainData)
	{
		this.name = name;
		this.path = path;
		this.creationDate = creationDate;
		this.spectateOnly = spectateOnly;
		this.teamkillEnabled = teamkillEnabled;
		this.gamemodeIndex = gamemodeIndex;
		this.objects = objects;
		this.terrainData = terrainData;
	}

	/// <summary>
	/// Leaves every field at its default or initializer, so the prefab indices remain -1.
	/// </summary>
	public CustomBattleData()
	{
	}



	[Serializable]
	public class CustomBattleObject
	{
		/// <summary>
		/// Ids -1 to -4 are target, character, castle and king in the start canvas; other ids are
		/// unit dictionary keys, and ids of 10000 or more also get their scale applied and are
		/// spawned after the rest.
		/// </summary>
		public int id;

		public SerializableVector3 pos;
		public SerializableVector3 rot;
		public SerializableVector3 scale;

		/// <summary>
		/// Read only when guardMode is set; the checks run in the order double, half, quarter, so
		/// only the first true flag takes effect.
		/// </summary>
		public bool guardMode;
		public bool doubleDistance;
		public bool halfDistance;
		public bool quarterDistance;

		/// <summary>
		/// Does not assign scale, so it keeps its default value; the start canvas uses scale only
		/// for ids of 10000 or more.
		/// </summary>
		public CustomBattleObject(int id, SerializableVector3 pos, SerializableVector3 rot, bool guardMode, bool doubleDistance, bool halfDistance, bool quarterDistance)
		{
			this.id = id;
			this.pos = pos;
			this.rot = rot;

			this.guardMode = guardMode;
			this.doubleDistance = doubleDistance;
			this.halfDistance = halfDistance;
			this.quarterDistance = quarterDistance;
		}
		
		public CustomBattleObject(int id, SerializableVector3 pos, SerializableVector3 rot, SerializableVector3 scale)
		{
			this.id = id;
			this.pos = pos;
			this.rot = rot;
			this.scale = scale;
		}

		/// <summary>
		/// Defaults scale to (1, 1, 1), so an object rebuilt from this constructor keeps its prefab
		/// size.
		/// </summary>
		public CustomBattleObject(int id, SerializableVector3 pos, SerializableVector3 rot)
		{
			this.id = id;
			this.pos = pos;
			this.rot = rot;
			this.scale = new SerializableVector3(1, 1, 1);
		}

		public CustomBattleObject()
		{
		}
	}



	[Serializable]
	public class CustomTerrainData
	{
		public bool flat;

		public bool placeGrass, placeRocks, placeTrees;

		/// <summary>
		/// Passed with the other terrain fields to RandomEnvironmentGenerator.createEnvironment.
		/// </summary>
		public int seed;

		public TerrainType terrainType;

		public bool weather;

		public CustomTerrainData(bool flat, bool placeGrass, bool placeRocks, bool placeTrees, int seed, TerrainType terrainType, bool weather)
		{
			this.flat = flat;

			this.placeGrass = placeGrass;
			this.placeRocks = placeRocks;
			this.placeTrees = placeTrees;

			this.seed = seed;

			this.terrainType = terrainType;

			this.weather = weather;
		}

		public CustomTerrainData()
		{
		}



		public enum TerrainType { Grassland, Desert, Snow, RedKingdom }
	}
}
