// Part of the host, which plays the Unity engine's part: prefabs, databases and every Resources path the
// scripts load, built in code with blank art.
using System;
using UnityEngine;

public static class Assets
{
	public static void register()
	{
		registerPlayer();
	}

	/// <summary>A blank audio clip of the given length.</summary>
	public static AudioClip clip(string name, float seconds)
	{
		AudioClip c = AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
		return c;
	}

	// ---- the player, his weapons and the arena's props (issue 6) ----

	static void registerPlayer()
	{
		Resources.register("Prefabs/Character", () => character());
		Resources.register("Prefabs/TargetPoint", () => Scenes.obj("TargetPoint", null, typeof(MeshRenderer)));
		Resources.register("CustomAssets/EnemyDatabase", () => enemyDatabase());
		Resources.register("Prefabs/Sword", () => meleeWeapon("Long Sword", WeaponType.LongMeleeWeapon, 50f, 1.1f, true));
	}

	static Type[] boneParts = { typeof(BoxCollider), typeof(Rigidbody) };

	/// <summary>A bone: a box collider of the given size on a kinematic rigidbody (the ragdoll frees it).</summary>
	static GameObject bone(string name, Transform parent, Vector3 position, Vector3 size)
	{
		GameObject go = Scenes.obj(name, parent, typeof(BoxCollider), typeof(Rigidbody), typeof(MeshRenderer));
		go.transform.localPosition = position;
		go.layer = LayerMask.NameToLayer("Character_ArmatureCollider");
		go.GetComponent<BoxCollider>().size = size;
		go.GetComponent<BoxCollider>().center = new Vector3(0f, size.y < 0.5f ? 0f : -size.y / 2f + 0.1f, 0f);
		go.GetComponent<Rigidbody>().isKinematic = true;
		go.GetComponent<Rigidbody>().useGravity = false;
		return go;
	}

	/// <summary>A humanoid facing -x (as the scripts' models do): root CharacterController, bones with colliders,
	/// Unit, HealthComponent, CharacterBodyParts, CharacterArmorBones and an Animator.</summary>
	public static GameObject humanBody(string name, Unit.UnitType side, float health)
	{
		GameObject root = Scenes.obj(name, null, typeof(Animator), typeof(CharacterController), typeof(Unit), typeof(HealthComponent), typeof(CharacterBodyParts), typeof(CharacterArmorBones));
		root.layer = LayerMask.NameToLayer("Character_MovementCollider");
		CharacterController cc = root.GetComponent<CharacterController>();
		cc.center = new Vector3(0f, 1f, 0f);
		cc.radius = 0.4f;
		cc.height = 2f;
		root.GetComponent<Unit>().unitType = side;
		root.GetComponent<HealthComponent>().maxHealth = health;
		Transform armature = Scenes.obj("Armature", root.transform).transform;
		GameObject hips = bone("Hips", armature, new Vector3(0f, 1f, 0f), new Vector3(0.3f, 0.3f, 0.4f));
		GameObject spine = bone("Spine", hips.transform, new Vector3(0f, 0.3f, 0f), new Vector3(0.3f, 0.2f, 0.45f));
		GameObject head = bone("Head", spine.transform, new Vector3(0f, 0.45f, 0f), new Vector3(0.25f, 0.3f, 0.25f));
		GameObject headEnd = Scenes.obj("Head_end", head.transform);
		headEnd.transform.localPosition = new Vector3(0f, 0.2f, 0f);
		GameObject rightArm = bone("RightArm", spine.transform, new Vector3(0f, 0.3f, 0.3f), new Vector3(0.12f, 0.7f, 0.12f));
		GameObject rightHand = Scenes.obj("RightHand", rightArm.transform);
		rightHand.transform.localPosition = new Vector3(0f, -0.65f, 0f);
		GameObject leftArm = bone("LeftArm", spine.transform, new Vector3(0f, 0.3f, -0.3f), new Vector3(0.12f, 0.7f, 0.12f));
		GameObject leftHand = Scenes.obj("LeftHand", leftArm.transform);
		leftHand.transform.localPosition = new Vector3(0f, -0.65f, 0f);
		Scenes.obj("LeftHand_end", leftHand.transform);
		GameObject rightLeg = bone("RightLeg", hips.transform, new Vector3(0f, -0.1f, 0.12f), new Vector3(0.15f, 0.9f, 0.15f));
		GameObject leftLeg = bone("LeftLeg", hips.transform, new Vector3(0f, -0.1f, -0.12f), new Vector3(0.15f, 0.9f, 0.15f));
		CharacterBodyParts parts = root.GetComponent<CharacterBodyParts>();
		GameObject[] all = { hips, spine, head, rightArm, leftArm, rightLeg, leftLeg };
		parts.bodyParts = Array.ConvertAll(all, b => new CharacterBodyParts.BodyPart(b, b, b != hips && b != spine));
		parts.rightHand = rightHand;
		parts.leftHand = leftHand;
		parts.middleBone = hips;
		parts.bloodParticleSystemPrefab = Scenes.obj("Blood", null, typeof(ParticleSystem), typeof(ParticleSystemRenderer)).GetComponent<ParticleSystem>();
		CharacterArmorBones bones = root.GetComponent<CharacterArmorBones>();
		bones.middle = spine;
		bones.head_end = headEnd;
		bones.rightArm = rightArm;
		bones.leftArm = leftArm;
		bones.rightLeg = rightLeg;
		bones.leftLeg = leftLeg;
		return root;
	}

	/// <summary>A clip of the given length turning a bone's local euler angles through keys (time, angle) per axis.</summary>
	public static AnimationClip swing(string name, float length, string path, string property, float[] times, float[] angles, params string[] events)
	{
		AnimationClip c = new AnimationClip { name = name, length = length };
		Keyframe[] keys = new Keyframe[times.Length];
		for (int i = 0; i < keys.Length; i++)
		{
			keys[i] = new Keyframe(times[i], angles[i]);
		}
		c.SetCurve(path, typeof(Transform), property, new AnimationCurve(keys));
		for (int i = 0; i < events.Length; i++)
		{
			c.AddEvent(new AnimationEvent { time = length * (i + 1) / (events.Length + 1), functionName = events[i] });
		}
		return c;
	}

	const string rightArmPath = "Armature/Hips/Spine/RightArm";

	/// <summary>The arm swings forward (down-hanging hand to -x) and back, over 0.6 s.</summary>
	public static AnimationClip strike(params string[] events)
	{
		return swing("Attack", 0.6f, rightArmPath, "localEulerAngles.z", new[] { 0f, 0.2f, 0.35f, 0.6f }, new[] { 0f, -70f, -110f, 0f }, events);
	}

	/// <summary>The player's controller: layer 0 (unarmed) walks, strikes and throws; a layer per weapon kind
	/// strikes, shoots (OnShoot / CrossbowShoot) and reloads (OnReloadingFinished).</summary>
	static RuntimeAnimatorController playerAnimator()
	{
		RuntimeAnimatorController c = new RuntimeAnimatorController();
		AnimationClip walk = swing("Walk", 0.8f, "Armature/Hips/RightLeg", "localEulerAngles.z", new[] { 0f, 0.4f, 0.8f }, new[] { -20f, 20f, -20f });
		walk.wrapMode = WrapMode.Loop;
		foreach (string layerName in new[] { "Base", "Melee", "Bow", "Crossbow", "HandCannon" })
		{
			AnimatorControllerLayer layer = c.AddLayer(layerName, layerName == "Base" ? 1f : 0f);
			if (layerName == "Base")
			{
				layer.AddState("Throw", swing("Throw", 0.5f, rightArmPath, "localEulerAngles.z", new[] { 0f, 0.25f, 0.5f }, new[] { 0f, -150f, 0f }, "ThrowCurrentWeapon")).AddCondition(AnimatorConditionMode.Greater, 0f, "IsThrowingWeapon").hasExitTime = true;
			}
			if (layerName == "Base" || layerName == "Melee")
			{
				layer.AddState("Attack", strike("AttackFinished")).AddCondition(AnimatorConditionMode.Greater, 0f, "IsAttacking").hasExitTime = true;
			}
			else
			{
				string shot = layerName == "Crossbow" ? "CrossbowShoot" : "OnShoot";
				layer.AddState("Shoot", swing("Shoot", 0.4f, rightArmPath, "localEulerAngles.z", new[] { 0f, 0.4f }, new[] { -90f, -90f }, shot)).AddCondition(AnimatorConditionMode.If, 0f, "IsShooting").AddCondition(AnimatorConditionMode.IfNot, 0f, "IsReloading");
				layer.AddState("Reload", swing("Reload", 1f, rightArmPath, "localEulerAngles.z", new[] { 0f, 1f }, new[] { 0f, 0f }, "OnReloadingFinished")).AddCondition(AnimatorConditionMode.If, 0f, "IsReloading").hasExitTime = true;
			}
			layer.AddState("Walk", walk).AddCondition(AnimatorConditionMode.If, 0f, "IsWalking");
		}
		return c;
	}

	/// <summary>A held weapon: a box blade reaching along the hand's -y, on a frozen non-kinematic rigidbody.</summary>
	public static GameObject meleeWeapon(string name, WeaponType type, float damage, float length, bool cut)
	{
		GameObject go = Scenes.obj(name, null, typeof(BoxCollider), typeof(Rigidbody), typeof(MeshRenderer), typeof(Weapon));
		go.GetComponent<BoxCollider>().size = new Vector3(0.1f, length, 0.1f);
		go.GetComponent<BoxCollider>().center = new Vector3(0f, -length / 2f, 0f);
		Rigidbody rb = go.GetComponent<Rigidbody>();
		rb.isKinematic = false;
		rb.useGravity = false;
		rb.constraints = RigidbodyConstraints.FreezeAll;
		Weapon w = go.GetComponent<Weapon>();
		w.type = type;
		w.damage = damage;
		w.cutEnemy = cut;
		return go;
	}

	/// <summary>Prefabs/Character: the player on the blue side, with fists.</summary>
	public static GameObject character()
	{
		GameObject root = humanBody("Character", Unit.UnitType.Blue, 100f);
		root.GetComponent<Unit>().isPlayer = true;
		root.GetComponent<Animator>().runtimeAnimatorController = playerAnimator();
		CharacterAnimationHelper helper = root.AddComponent<CharacterAnimationHelper>();
		CharacterMovementController move = root.AddComponent<CharacterMovementController>();
		CharacterBodyParts parts = root.GetComponent<CharacterBodyParts>();
		helper.layers = new[]
		{
			new CharacterAnimationHelper.AnimLayer("Base", new[] { WeaponType.None }, 1),
			new CharacterAnimationHelper.AnimLayer("Melee", new[] { WeaponType.ShortMeleeWeapon, WeaponType.LongMeleeWeapon, WeaponType.Spear }, 1),
			new CharacterAnimationHelper.AnimLayer("Bow", new[] { WeaponType.Bow }, 1),
			new CharacterAnimationHelper.AnimLayer("Crossbow", new[] { WeaponType.Crossbow }, 1),
			new CharacterAnimationHelper.AnimLayer("HandCannon", new[] { WeaponType.HandCannon }, 1),
		};
		helper.attacks = new CharacterAnimationHelper.ProceduralAttackData[0];
		helper.headBone = root.GetComponent<CharacterArmorBones>().middle.transform.Find("Head");
		helper.leftArmBone = root.GetComponent<CharacterArmorBones>().leftArm.transform;
		helper.leftHandBone = parts.leftHand.transform;
		GameObject fist = meleeWeapon("FistWeapon", WeaponType.None, 10f, 0.2f, false);
		fist.transform.SetParent(parts.rightHand.transform, false);
		move.fistWeapon = fist;
		Camera cam = Scenes.obj("Main Camera", root.transform, typeof(Camera)).GetComponent<Camera>();
		cam.gameObject.tag = "MainCamera";
		return root;
	}

	/// <summary>Puts a copy of a weapon prefab in a scene player's right hand, as a scene holding the armed
	/// prefab would (before Start: the weapon's Start takes its hold pose and owner).</summary>
	public static GameObject arm(GameObject player, GameObject weaponPrefab)
	{
		GameObject w = UnityEngine.Object.Instantiate(weaponPrefab, player.GetComponent<CharacterBodyParts>().rightHand.transform);
		w.name = weaponPrefab.name;
		CharacterMovementController move = player.GetComponent<CharacterMovementController>();
		move.currentWeapon = w;
		move.fistWeapon.SetActive(false);
		return w;
	}

	public static GameObject sword()
	{
		return (GameObject)Resources.Load("Prefabs/Sword");
	}

	// ---- stand-in enemies until the battle branch's units arrive ----

	static GameObject meleeEnemy()
	{
		GameObject root = humanBody("Swordsman", Unit.UnitType.Red, 100f);
		RuntimeAnimatorController c = new RuntimeAnimatorController();
		AnimatorControllerLayer layer = c.AddLayer("Base", 1f);
		layer.AddState("Attack", strike()).AddCondition(AnimatorConditionMode.Greater, 0f, "IsAttacking").hasExitTime = true;
		root.GetComponent<Animator>().runtimeAnimatorController = c;
		MeleeAI ai = root.AddComponent<MeleeAI>();
		ai.movementSpeed = 3f;
		ai.attackAmount = 2;
		ai.attackInterval = 1.5f;
		meleeWeapon("Sword", WeaponType.LongMeleeWeapon, 20f, 1.1f, true).transform.SetParent(root.GetComponent<CharacterBodyParts>().rightHand.transform, false);
		return root;
	}

	static EnemyDatabase enemyDatabase()
	{
		EnemyDatabase db = ScriptableObject.CreateInstance<EnemyDatabase>();
		db.enemies = new[] { new EnemyDatabase.EnemyDatabaseEnemy { prefab = meleeEnemy(), id = 1, type = Unit.UnitType.Red } };
		return db;
	}

	// ---- conquest and king of the hill maps ----

	static Map[] conquest, kingOfTheHill;
	static GameObject hillFlagPrefab;

	/// <summary>Until the battle branch fills the prefab lists: one blank grass and one stone.</summary>
	public static void environment(RandomEnvironmentGenerator g)
	{
		GameObject grass = Engine.asset(() => new GameObject("Grass", typeof(MeshFilter), typeof(MeshRenderer)));
		g.environmentObjects = new[] { new EnvironmentObject(grass, false, true, false, false, Vector3.one, Vector3.one, EnvironmentObject.EnvironmentObjectType.Grass), new EnvironmentObject(grass, false, true, false, false, Vector3.one, Vector3.one, EnvironmentObject.EnvironmentObjectType.SmallStone) };
	}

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

	public static Material flagMaterial(string name)
	{
		return new Material(Shader.Find("Standard")) { name = name + "Flag" };
	}

	static Sprite icon(string name)
	{
		Sprite s = Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero);
		s.name = name;
		return s;
	}
}
