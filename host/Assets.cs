// Part of the host, which plays the Unity engine's part: prefabs, databases and every Resources path the
// scripts load, built in code with blank art. Units come from one builder (unit) fed by a table (troops).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Assets
{
	static Dictionary<string, object> cache = new Dictionary<string, object>();

	/// <summary>One unit kind: its name, the AI class, its health and what it holds.</summary>
	public class Troop
	{
		public string name;
		public Type ai;
		public float health = 100f;
		public string hold = "sword"; // sword, mace, bow, crossbow, spear, none
		public string description;
		public Type extra; // a rider's script (it has no AI and no CharacterController)
		public Troop rider; // a mount's rider
	}

	static readonly Troop horseRider = new Troop { name = "HorseRider", extra = typeof(Rider_AI) };
	static readonly Troop elephantArcher = new Troop { name = "ElephantArcher", extra = typeof(Distance_ElephantRider_AI), hold = "bow" };
	static readonly Troop elephantSpearman = new Troop { name = "ElephantSpearman", extra = typeof(SpearThrower_ElephantRider_AI), hold = "none" };
	static readonly Troop siegeCrew = new Troop { name = "SiegeCrew", ai = typeof(Empty_AI), hold = "none" };

	/// <summary>Every unit kind in the EnemyDatabase; blue id = 100 + index, red id = 200 + index.</summary>
	public static readonly Troop[] troops =
	{
		new Troop { name = "Swordsman", ai = typeof(MeleeAI), description = "A light swordsman." },
		new Troop { name = "Archer", ai = typeof(Distance_AI), hold = "bow", description = "Shoots arrows from afar." },
		new Troop { name = "Crossbowman", ai = typeof(Distance_AI), hold = "crossbow", description = "Slow bolts that hit hard." },
		new Troop { name = "SpearThrower", ai = typeof(SpearThrower_AI), hold = "spear", description = "Throws a spear, then fights." },
		new Troop { name = "Peasant", ai = typeof(Unarmed_AI), hold = "none", description = "Fights with bare hands." },
		new Troop { name = "Dummy", ai = typeof(Empty_AI), hold = "none", description = "Stands still; not counted." },
		new Troop { name = "MaceHeavyArmored", ai = typeof(MeleeAI), hold = "mace", health = 150f, description = "Armoured, with a mace." },
		new Troop { name = "Horseman", ai = typeof(Horse_AI), hold = "none", health = 200f, rider = horseRider, description = "A rider who strikes from the side." },
		new Troop { name = "Elephant", ai = typeof(Elephant_AI), hold = "none", health = 600f, rider = elephantArcher, description = "Tramples; its rider shoots." },
		new Troop { name = "Catapult", ai = typeof(Catapult_AI), hold = "none", description = "Hurls stones far; its crew works it." },
		new Troop { name = "Ballista", ai = typeof(Ballista_AI), hold = "none", description = "Shoots heavy bolts." },
		new Troop { name = "Hwacha", ai = typeof(Hwacha_AI), hold = "none", description = "Fires a volley of rockets." },
		new Troop { name = "Mortar", ai = typeof(Mortar_AI), hold = "none", description = "Lobs exploding shells." },
		new Troop { name = "SpearElephant", ai = typeof(Elephant_AI), hold = "none", health = 600f, rider = elephantSpearman, description = "Tramples; its rider throws spears." },
	};

	public static void register()
	{
		cache.Clear();
		Resources.register("Prefabs/Character", () => character());
		Resources.register("CustomAssets/EnemyDatabase", enemyDatabase);
		Resources.register("CustomAssets/ObjectDatabase", objectDatabase);
		Resources.register("CustomAssets/WeaponDatabase", weaponDatabase);
		Resources.register("CustomAssets/ArmorDatabase", armorDatabase);
		Resources.register("Prefabs/TargetPoint", () => prop("TargetPoint", Vector3.one * 0.3f, false));
		Resources.register("Materials/BlueShield_Material", () => material("BlueShield_Material"));
		foreach (string name in new[] { "Equipment_None", "Equipment_Shield_None" })
		{
			Resources.register("UI/Equipment/" + name, () => sprite(name));
		}
		foreach (string[] paths in new[] { SoundEffectController.sword_sword_Effects, SoundEffectController.shield_arrow_Effects, SoundEffectController.arrow_Effects,
			SoundEffectController.kill_Effects, SoundEffectController.slashWound_Effects, SoundEffectController.arrowImpact_Effects, SoundEffectController.crossbow_Effects,
			SoundEffectController.stab_Effects, SoundEffectController.catapultpojectile_Metal_Effects, SoundEffectController.catapultpojectile_Impact_Effects,
			SoundEffectController.catapult_Shot_Effects, SoundEffectController.hwacha_Shot_Effects, SoundEffectController.handCannon_Shot_Effects,
			SoundEffectController.sword_wood_Effects, SoundEffectController.castle_Effects, SoundEffectController.tower_Effects })
		{
			foreach (string p in paths)
			{
				Resources.register(p, () => clip(p.Substring(p.LastIndexOf('/') + 1), 1f));
			}
		}
		registerCampaign();
	}

	/// <summary>A blank audio clip of the given length.</summary>
	public static AudioClip clip(string name, float seconds)
	{
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}

	// ---- the player, his weapons and the arena's props ----

	/// <summary>The player's controller: layer 0 (unarmed) walks, strikes and throws; a layer per weapon kind
	/// strikes, shoots (OnShoot / CrossbowShoot) and reloads (OnReloadingFinished). Strikes push the right arm
	/// forward and in to the middle (z 0) as the units' do: held weapons hit bones and armour, not the capsule.</summary>
	static RuntimeAnimatorController playerAnimator()
	{
		RuntimeAnimatorController c = new RuntimeAnimatorController { name = "Character" };
		AnimationClip walk = anim("Walk", 0.8f, "Hips", "localPosition.y", 0.05f);
		walk.wrapMode = WrapMode.Loop;
		foreach (string layerName in new[] { "Base", "Melee", "Bow", "Crossbow", "HandCannon" })
		{
			AnimatorControllerLayer layer = c.AddLayer(layerName, layerName == "Base" ? 1f : 0f);
			if (layerName == "Base")
			{
				layer.AddState("Throw", anim("Throw", 0.5f, armPath, "localPosition.y", 0.5f, "ThrowCurrentWeapon")).AddCondition(AnimatorConditionMode.Greater, 0f, "IsThrowingWeapon").hasExitTime = true;
			}
			if (layerName == "Base" || layerName == "Melee")
			{
				AnimationClip attack = anim("Attack", 0.6f, armPath, "localPosition.x", -2.2f, "AttackFinished");
				attack.SetCurve(armPath, typeof(Transform), "localPosition.z", new AnimationCurve(new Keyframe(0f, 0.35f), new Keyframe(0.3f, 0f), new Keyframe(0.6f, 0.35f)));
				layer.AddState("Attack", attack).AddCondition(AnimatorConditionMode.Greater, 0f, "IsAttacking").hasExitTime = true;
			}
			else
			{
				layer.AddState("Reload", anim("Reload", 1f, null, null, 0f, "OnReloadingFinished")).AddCondition(AnimatorConditionMode.If, 0f, "IsReloading").hasExitTime = true;
				layer.AddState("Shoot", anim("Shoot", 0.4f, null, null, 0f, layerName == "Crossbow" ? "CrossbowShoot" : "OnShoot")).AddCondition(AnimatorConditionMode.If, 0f, "IsShooting");
			}
			layer.AddState("Walk", walk).AddCondition(AnimatorConditionMode.If, 0f, "IsWalking");
		}
		return c;
	}

	/// <summary>A held weapon: a box blade reaching along the hand's -y, on a frozen non-kinematic rigidbody.</summary>
	public static GameObject meleeWeapon(string name, WeaponType type, float damage, float length, bool cut)
	{
		GameObject go = new GameObject(name, typeof(BoxCollider), typeof(MeshRenderer), typeof(Weapon));
		go.GetComponent<BoxCollider>().size = new Vector3(0.1f, length, 0.1f);
		go.GetComponent<BoxCollider>().center = new Vector3(0f, -length / 2f, 0f);
		held(go);
		Weapon w = go.GetComponent<Weapon>();
		w.type = type;
		w.damage = damage;
		w.cutEnemy = cut;
		return go;
	}

	/// <summary>Prefabs/Character: the unit body (unit()) as the blue player: CharacterMovementController with its
	/// fist weapon, CharacterAnimationHelper with layers and bones, CharacterArmorBones, a child MainCamera.</summary>
	public static GameObject character()
	{
		GameObject root = unit(new Troop { name = "Character", hold = "none" }, false);
		root.name = "Character";
		UnityEngine.Object.DestroyImmediate(root.GetComponent<EnemyAnimationHelper>());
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
		Transform spine = root.transform.Find("Hips/Spine");
		helper.headBone = spine.Find("Head");
		helper.leftArmBone = spine.Find("LeftArm");
		helper.leftHandBone = parts.leftHand.transform;
		// The hand's first child holds the shield (pickupShield); CustomBattleStartCanvas empties it as the body's leftHand.
		parts.leftHand = child("ShieldHold", parts.leftHand.transform, Vector3.zero);
		CharacterArmorBones bones = root.AddComponent<CharacterArmorBones>();
		bones.middle = spine.gameObject;
		bones.head_end = spine.Find("Head/Head_end").gameObject;
		bones.rightArm = spine.Find("RightArm").gameObject;
		bones.leftArm = helper.leftArmBone.gameObject;
		bones.rightLeg = child("RightLeg", spine.parent, new Vector3(0f, -0.5f, 0.15f));
		bones.leftLeg = child("LeftLeg", spine.parent, new Vector3(0f, -0.5f, -0.15f));
		GameObject fist = meleeWeapon("FistWeapon", WeaponType.None, 10f, 0.2f, false);
		// Fists pass other weapons (ignoreOtherWeaponHit), as CustomBattleStartCanvas and CharacterBodyParts expect
		// of a body's own weapon: a chosen weapon hides them rather than destroying them.
		fist.GetComponent<Weapon>().ignoreOtherWeaponHit = true;
		fist.transform.SetParent(parts.rightHand.transform, false);
		move.fistWeapon = fist;
		Camera cam = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
		cam.transform.SetParent(root.transform, false);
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
		return once("Sword", () => meleeWeapon("Long Sword", WeaponType.LongMeleeWeapon, 50f, 1.1f, true));
	}

	/// <summary>The king of a siege battle (game mode 2): a red swordsman with 200 health.</summary>
	public static GameObject king()
	{
		return once("King", () => unit(new Troop { name = "King", ai = typeof(MeleeAI), health = 200f }, true));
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

	/// <summary>Built once per host start, outside the scene.</summary>
	static T once<T>(string key, Func<T> make)
	{
		if (!cache.TryGetValue(key, out object o))
		{
			o = Engine.asset(make);
			cache[key] = o;
		}
		return (T)o;
	}

	// ---- blank art ----

	public static Mesh box(Vector3 size)
	{
		Vector3 h = size * 0.5f;
		Vector3[] v = new Vector3[8];
		for (int i = 0; i < 8; i++)
		{
			v[i] = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
		}
		return new Mesh { vertices = v, triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 } };
	}

	public static Material material(string name)
	{
		return new Material(Shader.Find("Standard")) { name = name };
	}

	public static Sprite sprite(string name)
	{
		Sprite s = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}

	/// <summary>A blank box object with a mesh (and a box collider when solid).</summary>
	public static GameObject prop(string name, Vector3 size, bool solid, Transform parent = null)
	{
		GameObject go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
		go.GetComponent<MeshFilter>().sharedMesh = box(size);
		go.GetComponent<MeshRenderer>().sharedMaterials = new[] { material(name), material(name + "_2") };
		if (solid)
		{
			go.AddComponent<BoxCollider>().size = size;
		}
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go;
	}

	static GameObject child(string name, Transform parent, Vector3 localPosition)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	/// <summary>A held item: collider, and a rigidbody that follows its hand (FreezeAll, no gravity); part of the
	/// armature, so (CharacterBodyParts.Start) it strikes bones and armour, not the movement capsule.</summary>
	static void held(GameObject go)
	{
		go.layer = LayerMask.NameToLayer("Character_ArmatureCollider");
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.isKinematic = false;
		rb.useGravity = false;
		rb.constraints = RigidbodyConstraints.FreezeAll;
	}

	// ---- animation ----

	static AnimationClip anim(string name, float length, string path, string property, float peak, params string[] events)
	{
		AnimationClip c = new AnimationClip { name = name, length = length };
		if (path != null)
		{
			c.SetCurve(path, typeof(Transform), property, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(length * 0.5f, peak), new Keyframe(length, 0f)));
		}
		foreach (string e in events)
		{
			c.AddEvent(new AnimationEvent { time = length * 0.8f, functionName = e });
		}
		return c;
	}

	const string armPath = "Hips/Spine/RightArm";

	/// <summary>The swing carries the right arm (and what it holds) forward (-X, the models' front) by reach and in
	/// to the middle (z 0), where the enemy's body is, and back.</summary>
	static RuntimeAnimatorController controller(string name, float reach, string shootEvent)
	{
		RuntimeAnimatorController c = new RuntimeAnimatorController { name = name };
		AnimatorControllerLayer layer = c.AddLayer("Base", 1f);
		layer.AddState("Reload", anim("Reload", 1f, null, null, 0f, "OnReloadingFinished")).AddCondition(AnimatorConditionMode.If, 0f, "IsReloading");
		layer.AddState("Shoot", anim("Shoot", 0.6f, null, null, 0f, shootEvent)).AddCondition(AnimatorConditionMode.If, 0f, "IsShooting");
		layer.AddState("Throw", anim("Throw", 0.5f, armPath, "localPosition.x", -0.5f, "ThrowSpear")).AddCondition(AnimatorConditionMode.Greater, 0f, "IsThrowing");
		AnimationClip swingClip = anim("Attack1", 0.6f, armPath, "localPosition.x", -reach);
		swingClip.SetCurve(armPath, typeof(Transform), "localPosition.z", new AnimationCurve(new Keyframe(0f, 0.35f), new Keyframe(0.3f, 0f), new Keyframe(0.6f, 0.35f)));
		AnimatorState attack = layer.AddState("Attack1", swingClip);
		attack.AddCondition(AnimatorConditionMode.Equals, 1f, "IsAttacking");
		attack.hasExitTime = true;
		return c;
	}

	// ---- units ----

	public static Unit.UnitType side(bool red)
	{
		return red ? Unit.UnitType.Red : Unit.UnitType.Blue;
	}

	/// <summary>
	/// The one unit builder: a root on Character_MovementCollider with CharacterController, Animator, Unit,
	/// HealthComponent, CharacterBodyParts (Hips, Spine, Head bones with colliders and kinematic rigidbodies),
	/// EnemyAnimationHelper and the AI; the right hand holds what the troop holds. Faces -X (AI turns +90°).
	/// </summary>
	public static GameObject unit(Troop t, bool red)
	{
		if (Array.IndexOf(siegeKinds, t.ai) >= 0)
		{
			return siege(t, red);
		}
		GameObject root = new GameObject(t.name + (red ? "_Enemy" : "_Ally"));
		root.layer = LayerMask.NameToLayer("Character_MovementCollider");
		if (t.extra == null)
		{
			CharacterController cc = root.AddComponent<CharacterController>();
			cc.center = new Vector3(0f, 1f, 0f);
			cc.height = 2f;
			cc.radius = t.rider != null ? 0.8f : 0.4f;
		}
		root.AddComponent<Animator>();
		root.AddComponent<Unit>().unitType = side(red);
		root.AddComponent<HealthComponent>().maxHealth = t.health;
		CharacterBodyParts parts = root.AddComponent<CharacterBodyParts>();
		GameObject hips = bone("Hips", root.transform, new Vector3(0f, 1f, 0f), new Vector3(0.4f, 0.4f, 0.4f));
		GameObject spine = bone("Spine", hips.transform, new Vector3(0f, 0.45f, 0f), new Vector3(0.4f, 0.5f, 0.5f));
		GameObject head = bone("Head", spine.transform, new Vector3(0f, 0.45f, 0f), new Vector3(0.3f, 0.3f, 0.3f));
		child("Head_end", head.transform, new Vector3(0f, 0.15f, 0f));
		GameObject arm = child("RightArm", spine.transform, new Vector3(0f, 0.2f, 0.35f));
		GameObject hand = child("RightHand_end", arm.transform, new Vector3(0f, -0.2f, 0f));
		GameObject leftArm = child("LeftArm", spine.transform, new Vector3(0f, 0.2f, -0.35f));
		GameObject leftHand = child("LeftHand_end", leftArm.transform, new Vector3(0f, -0.2f, 0f));
		parts.bodyParts = new[] { hips, spine, head }.Select(b => new CharacterBodyParts.BodyPart(b, child(b.name + "_Mesh", root.transform, Vector3.zero), b == head)).ToArray();
		parts.rightHand = hand;
		parts.leftHand = leftHand;
		parts.middleBone = spine;
		parts.bloodParticleSystemPrefab = once("Blood", () => new GameObject("BloodSplash", typeof(ParticleSystem), typeof(ParticleSystemRenderer)).GetComponent<ParticleSystem>());
		parts.bloodParticleSystemMaterial = once("BloodMaterial", () => material("Blood"));
		parts.onCreateCompleteRagdoll = new UnityEngine.Events.UnityEvent();
		if (t.name.Contains("Armored"))
		{
			GameObject plate = prop("ChestPlate", new Vector3(0.45f, 0.55f, 0.55f), true, spine.transform);
			armour(plate);
		}

		if (t.ai == typeof(Elephant_AI))
		{
			hips.GetComponent<BoxCollider>().size = new Vector3(4.4f, 1.6f, 4.4f);
			hips.AddComponent<ElephantBodyPart>();
		}
		bool ranged = t.hold == "bow" || t.hold == "crossbow";
		EnemyAnimationHelper helper = root.AddComponent<EnemyAnimationHelper>();
		helper.layers = new[] { new CharacterAnimationHelper.AnimLayer("Base", new[] { WeaponType.ShortMeleeWeapon }, 2) };
		helper.distanceEnemy = ranged || t == elephantSpearman; // the spear rider throws on its animation's ThrowSpear event
		helper.attacks = new CharacterAnimationHelper.ProceduralAttackData[0];
		root.GetComponent<Animator>().runtimeAnimatorController = once("Controller", () => controller("Unit", 2f, "OnShoot"));

		weapon(t, t.extra != null ? root.AddComponent(t.extra) : null, hand);
		if (t.ai == null)
		{
			return root;
		}
		AI ai = (AI)root.AddComponent(t.ai);
		ai.animator = root.GetComponent<Animator>();
		ai.movementSpeed = 4f;
		ai.followDistance = 15f;
		ai.attackDistance = 2f;
		weapon(t, ai, hand);
		if (ai is Horse_AI horse)
		{
			horse.riderPrefab = unit(t.rider, red);
			horse.riderSpawnPos = child("RiderSpawnPos", root.transform, new Vector3(0f, 1f, 0f));
			horse.riderRotation = new Vector3(0f, -45f, 0f);
		}
		if (ai is Elephant_AI elephant)
		{
			elephant.riderPrefab = unit(t.rider, red);
			elephant.riderSpawnPos = child("RiderSpawnPos", root.transform, new Vector3(0f, 1.8f, 0f));
			elephant.isSpearThrower = t.rider.extra == typeof(SpearThrower_ElephantRider_AI);
			elephant.spearPositions = Enumerable.Range(0, elephant.isSpearThrower ? 3 : 0).Select(i => child("SpearPosition", root.transform, new Vector3(0.8f, 2f, -0.5f + 0.5f * i))).ToArray();
			elephant.spearPrefab = once("ElephantSpear", () => spear());
			elephant.attackDistance = 1.5f;
		}
		return root;
	}

	/// <summary>Armour on the armature with its own kinematic rigidbody, so a hit reports the plate itself (the
	/// ragdoll removes that rigidbody).</summary>
	static void armour(GameObject a)
	{
		a.AddComponent<Armor>();
		a.layer = LayerMask.NameToLayer("Character_ArmatureCollider");
		a.AddComponent<Rigidbody>().isKinematic = true;
		a.GetComponent<Rigidbody>().useGravity = false;
	}

	static GameObject bone(string name, Transform parent, Vector3 localPosition, Vector3 size)
	{
		GameObject b = child(name, parent, localPosition);
		b.layer = LayerMask.NameToLayer("Character_ArmatureCollider");
		b.AddComponent<BoxCollider>().size = size;
		Rigidbody rb = b.AddComponent<Rigidbody>();
		rb.isKinematic = true;
		rb.useGravity = false;
		return b;
	}

	/// <summary>Puts the troop's weapon in the hand and sets the AI's attack fields.</summary>
	static void weapon(Troop t, Component ai, GameObject hand)
	{
		if (t.hold == "none" || ai == null)
		{
			return;
		}
		Weapon held = heldWeapon(t.hold, hand.transform, t.hold == "bow" || t.hold == "crossbow" ? 0f : t.extra != null ? -0.5f : 0.5f);
		if (ai is SpearThrower_AI thrower)
		{
			// the spear it throws (SpearThrower_AI.OnAttackPossible): frozen in the hand, gravity on for the throw
			thrower.spear = held.gameObject;
			thrower.attackDistance = 10f;
			held.GetComponent<Rigidbody>().useGravity = true;
			held.cutEnemy = false; // a thrown spear hurts, as the elephant rider's (SpearThrower_ElephantRider_AI)
		}
		if (ai is MeleeAI melee)
		{
			melee.attackInterval = 1f;
			melee.randomIntervalVariation = 0.1f;
		}
		if (ai is Distance_AI d)
		{
			d.crossbow = t.hold == "crossbow";
			d.attackInterval = t.hold == "bow" ? 2f : 3f;
			d.randomAttackInterval = 0.3f;
			d.precision = 0.1f;
			d.followDistance = 30f;
		}
		if (ai is Distance_ElephantRider_AI r)
		{
			r.attackInterval = 2f;
			r.precision = 0.1f;
		}
	}

	/// <summary>A held weapon (sword, mace, spear, bow, crossbow) on a frozen rigidbody; a bow or crossbow is a
	/// DistanceWeapon with its bullet.</summary>
	public static Weapon heldWeapon(string hold, Transform parent, float holdY)
	{
		bool ranged = hold == "bow" || hold == "crossbow";
		GameObject w = prop(hold, ranged ? new Vector3(0.1f, 0.8f, 0.1f) : new Vector3(0.1f, 1f, 0.1f), true, parent);
		held(w);
		Weapon weapon = ranged ? w.AddComponent<DistanceWeapon>() : w.AddComponent<Weapon>();
		weapon.defaultHoldPosition = new Vector3(0f, holdY, 0f);
		weapon.damage = hold == "mace" ? 60f : 50f;
		weapon.cutEnemy = hold != "mace";
		weapon.type = ranged ? (hold == "bow" ? WeaponType.Bow : WeaponType.Crossbow) : hold == "spear" ? WeaponType.Spear : WeaponType.ShortMeleeWeapon;
		if (weapon is DistanceWeapon dw)
		{
			dw.bulletSpawnPosition = child("BulletSpawn", w.transform, new Vector3(-0.3f, 0.3f, 0f));
			dw.bulletPrefab = once("Projectile" + hold, () => projectile(hold == "bow" ? "Arrow" : "Bolt", hold == "bow" ? 40f : 60f));
		}
		return weapon;
	}

	/// <summary>An arrow or bolt: a thin box that flies (gravity on) and hurts on its first hit.</summary>
	public static GameObject projectile(string name, float damage)
	{
		GameObject p = prop(name, new Vector3(0.05f, 0.6f, 0.05f), true);
		p.AddComponent<Rigidbody>();
		Projectile pr = p.AddComponent<Projectile>();
		pr.damage = damage;
		pr.type = name == "Arrow" ? Projectile.ProjectileType.Bow : Projectile.ProjectileType.Crossbow;
		return p;
	}

	// ---- siege engines, spears, castle and tower ----

	static readonly Type[] siegeKinds = { typeof(Catapult_AI), typeof(Ballista_AI), typeof(Hwacha_AI), typeof(Mortar_AI) };

	/// <summary>
	/// A siege engine facing +Z: Unit and the engine's AI on the root, a solid cart as child 0, the crew's seat
	/// (unitTargetPos) behind it with a crew prefab (an Empty_AI unit), and what the engine moves and shoots.
	/// Only the catapult drives (CharacterController); the mortar's root collider is its base.
	/// </summary>
	static GameObject siege(Troop t, bool red)
	{
		GameObject root = new GameObject(t.name + (red ? "_Enemy" : "_Ally"));
		root.AddComponent<Unit>().unitType = side(red);
		GameObject cart = prop("Cart", new Vector3(2f, 1f, 2f), true, root.transform);
		cart.transform.localPosition = new Vector3(0f, 0.5f, 0f);
		GameObject seat = child("UnitTargetPos", root.transform, new Vector3(0f, 0f, -2f));
		GameObject crew = once("Crew" + red, () => unit(siegeCrew, red));
		AI ai = (AI)root.AddComponent(t.ai);
		ai.followDistance = 120f;
		ai.attackDistance = 80f;
		ai.minAttackDistance = 5f;
		ai.movementSpeed = 1.5f;
		if (ai is Catapult_AI c)
		{
			root.layer = LayerMask.NameToLayer("Character_MovementCollider");
			CharacterController cc = root.AddComponent<CharacterController>();
			cc.center = new Vector3(0f, 1f, 0f);
			cc.radius = 1.2f;
			cc.height = 2f;
			c.ignoreAnimations = true;
			c.lookAtTarget = false;
			c.attackInterval = 5f;
			c.randomAttackInterval = 0.5f;
			c.reloadSpeed = 3f;
			c.defaultMechanicRotation = 0f;
			c.shootMechanicRotation = 60f;
			c.catapultMechanics = prop("CatapultArm", new Vector3(0.4f, 0.4f, 0.4f), true, root.transform);
			c.catapultMechanics.transform.localPosition = new Vector3(0f, 1.2f, 0f);
			c.stonePosition = child("StonePosition", c.catapultMechanics.transform, new Vector3(0f, 1.5f, 0f));
			c.axis1 = child("Axis1", root.transform, new Vector3(0f, 0.3f, 0.8f));
			c.axis2 = child("Axis2", root.transform, new Vector3(0f, 0.3f, -0.8f));
			c.stonePrefabs = new[] { once("Stone", () => siegeShot("Stone", 0.3f, 80f, 40f, 3f, false)) };
			c.controlUnitPrefab = crew;
			c.unitTargetPos = seat;
		}
		if (ai is Ballista_AI b)
		{
			b.attackInterval = 4f;
			b.randomAttackInterval = 0.5f;
			b.ballistaMechanics = prop("BallistaMechanics", new Vector3(0.3f, 0.3f, 0.3f), true, root.transform);
			// The model as Ballista_AI turns it: tilted 270° on x, so its local z is up (A/D turn about it) and local y
			// points where it shoots (LookRotation of the negated aim); the player's aim point turns with it.
			b.ballistaMechanics.transform.localPosition = new Vector3(0f, 1.6f, 0f);
			b.ballistaMechanics.transform.localRotation = Quaternion.Euler(270f, 180f, 0f);
			b.arrowSpawnPos = child("ArrowSpawnPos", b.ballistaMechanics.transform, Vector3.zero);
			b.alternateTarget = child("AlternateTarget", b.ballistaMechanics.transform, new Vector3(0f, 40f, 0f));
			b.arrowPrefab = once("BallistaBolt", () => siegeShot("BallistaBolt", 0.15f, 100f, 20f, 1f, true));
			b.controlUnitPrefab = crew;
			b.unitTargetPos = seat;
		}
		if (ai is Hwacha_AI h)
		{
			h.attackInterval = 8f;
			h.randomAttackInterval = 1f;
			h.precision = 0.5f;
			GameObject rack = child("Rack", root.transform, new Vector3(0f, 1.5f, 0f));
			h.arrowSpawnPos = Enumerable.Range(0, 6).Select(i => child("ArrowSpawnPos", rack.transform, new Vector3(-0.5f + 0.2f * i, 0f, 0f))).ToArray();
			h.arrowPrefab = once("Rocket", () =>
			{
				GameObject p = projectile("Rocket", 40f);
				p.GetComponent<Projectile>().type = Projectile.ProjectileType.Bow;
				return p;
			});
			h.controlUnitPrefab = crew;
			h.unitTargetPos = seat;
		}
		if (ai is Mortar_AI m)
		{
			root.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 1f);
			m.attackInterval = 5f;
			m.randomAttackInterval = 0.5f;
			m.bulletSpawnPos = child("BulletSpawnPos", root.transform, new Vector3(0f, 2f, 0.5f));
			m.projectilePrefab = once("Shell", () => siegeShot("Shell", 0.2f, 60f, 50f, 4f, false));
			m.controlUnitPrefab = crew;
			m.unitTargetPos = seat;
		}
		return root;
	}

	/// <summary>A siege shot (stone, bolt, shell): a CatapultProjectile on a frozen rigidbody with gravity, so it
	/// rests in its engine until the engine frees and throws it.</summary>
	static GameObject siegeShot(string name, float size, float hit, float impact, float range, bool cut)
	{
		GameObject p = prop(name, Vector3.one * size, true);
		Rigidbody rb = p.AddComponent<Rigidbody>();
		rb.constraints = RigidbodyConstraints.FreezeAll;
		CatapultProjectile cp = p.AddComponent<CatapultProjectile>();
		cp.hitDamage = hit;
		cp.impactDamage = impact;
		cp.impactDamageRange = range;
		cp.cutEnemy = cut;
		return p;
	}

	/// <summary>A throwing spear kept on an elephant until its rider draws it: frozen, gravity on for the throw.</summary>
	static GameObject spear()
	{
		Weapon w = heldWeapon("spear", null, -0.5f);
		w.GetComponent<Rigidbody>().useGravity = true;
		w.damage = 60f;
		return w.gameObject;
	}

	/// <summary>The castle: a wall of five chunks along X, each a stone block and a wooden walkway on top with a
	/// placement area where units stand (4.2 m up); chunks 0 and 3 bring down the last one (Castle.destroyChunk).</summary>
	static GameObject castle()
	{
		GameObject root = new GameObject("Castle");
		Castle c = root.AddComponent<Castle>();
		c.castleStoneMaterial = material("CastleStone");
		c.castleWoodMaterial = material("CastleWood");
		c.chunks = Enumerable.Range(0, 5).Select(i =>
		{
			GameObject wall = prop("Wall" + i, new Vector3(6f, 4f, 2f), true, root.transform);
			wall.transform.localPosition = new Vector3(-12f + 6f * i, 2f, 0f);
			wall.GetComponent<MeshRenderer>().sharedMaterial = c.castleStoneMaterial;
			GameObject walk = prop("Walkway" + i, new Vector3(6f, 0.2f, 2f), true, root.transform);
			walk.transform.localPosition = new Vector3(-12f + 6f * i, 4.1f, 0f);
			walk.GetComponent<MeshRenderer>().sharedMaterial = c.castleWoodMaterial;
			walk.layer = LayerMask.NameToLayer("PlacementLayer"); // the editor places units on it
			GameObject area = child("Platform" + i, root.transform, new Vector3(-12f + 6f * i, 4.2f, 0f));
			BoxCollider box = area.AddComponent<BoxCollider>();
			box.size = new Vector3(6f, 0.2f, 2f);
			box.isTrigger = true;
			return new Castle.CastleChunk { parts = new[] { wall, walk }, health = 100f, unitPlacementAreas = new[] { new Castle.UnitPositionCollider { positionObject = area } } };
		}).ToArray();
		return root;
	}

	/// <summary>A wooden tower: four legs, a floor 6 m up and a parapet; a help collider round the legs (wood
	/// takes half a blade's damage); units on the floor stand within 2 m of unitSpawnMiddle.</summary>
	static GameObject tower()
	{
		GameObject root = new GameObject("Tower");
		Tower t = root.AddComponent<Tower>();
		List<GameObject> parts = new List<GameObject>();
		foreach (Vector3 corner in new[] { new Vector3(-1.8f, 3f, -1.8f), new Vector3(1.8f, 3f, -1.8f), new Vector3(-1.8f, 3f, 1.8f), new Vector3(1.8f, 3f, 1.8f) })
		{
			GameObject leg = prop("Leg", new Vector3(0.4f, 6f, 0.4f), true, root.transform);
			leg.transform.localPosition = corner;
			parts.Add(leg);
		}
		GameObject floor = prop("Floor", new Vector3(4f, 0.2f, 4f), true, root.transform);
		floor.transform.localPosition = new Vector3(0f, 6.1f, 0f);
		floor.layer = LayerMask.NameToLayer("PlacementLayer");
		parts.Add(floor);
		GameObject parapet = prop("Parapet", new Vector3(4f, 1f, 0.2f), true, root.transform);
		parapet.transform.localPosition = new Vector3(0f, 6.7f, 1.9f);
		parts.Add(parapet);
		GameObject help = child("HelpCollider", root.transform, new Vector3(0f, 3f, 0f));
		help.layer = LayerMask.NameToLayer("Weapon_HelpCollider");
		help.AddComponent<BoxCollider>().size = new Vector3(4f, 6f, 4f);
		t.parts = parts.ToArray();
		t.unitSpawnMiddle = child("UnitSpawnMiddle", root.transform, new Vector3(0f, 6.2f, 0f));
		t.distance = 2f;
		return root;
	}

	// ---- databases ----

	static EnemyDatabase enemyDatabase()
	{
		EnemyDatabase db = ScriptableObject.CreateInstance<EnemyDatabase>();
		List<EnemyDatabase.EnemyDatabaseEnemy> list = new List<EnemyDatabase.EnemyDatabaseEnemy>();
		for (int i = 0; i < troops.Length; i++)
		{
			// A siege engine has no HealthComponent: it never dies, so Conquest and King of the Hill never respawn
			// its slot, a team of engines that cannot reach a flag or the hill never ends the match, and the
			// arena would fill with engines.
			bool notSiege = Array.IndexOf(siegeKinds, troops[i].ai) < 0;
			foreach (bool red in new[] { false, true })
			{
				list.Add(new EnemyDatabase.EnemyDatabaseEnemy { prefab = unit(troops[i], red), icon = sprite(troops[i].name), id = (red ? 200 : 100) + i, description = troops[i].description, type = side(red), allowInArena = notSiege && troops[i].rider == null && troops[i].ai != typeof(Empty_AI), allowInConquest = notSiege, allowInKingOfTheHill = notSiege });
			}
		}
		db.enemies = list.ToArray();
		return db;
	}

	static ObjectDatabase objectDatabase()
	{
		ObjectDatabase db = ScriptableObject.CreateInstance<ObjectDatabase>();
		db.objects = new[]
		{
			new ObjectDatabase.CustomObject { prefab = castle(), icon = sprite("Castle"), id = 100000, description = "A castle wall; its parts collapse under damage." },
			new ObjectDatabase.CustomObject { prefab = tower(), icon = sprite("Tower"), id = 100001, description = "A wooden tower; it falls under damage." },
		};
		return db;
	}

	/// <summary>Melee, distance and siege weapons and shields for the player, named as EquipmentPanel selects them
	/// ("Sword", "Bow", "Shield3"); siege weapons are the blue engines, placed at the player.</summary>
	static WeaponDatabase weaponDatabase()
	{
		WeaponDatabase db = ScriptableObject.CreateInstance<WeaponDatabase>();
		List<WeaponDatabase.Weapon> list = new List<WeaponDatabase.Weapon>();
		foreach (string[] w in new[] { new[] { "Sword", "sword" }, new[] { "LongSword", "sword" }, new[] { "Mace", "mace" }, new[] { "Spear", "spear" }, new[] { "Bow", "bow" }, new[] { "Crossbow", "crossbow" } })
		{
			Weapon weapon = heldWeapon(w[1], null, 0f);
			weapon.gameObject.name = w[0];
			if (w[0] == "LongSword")
			{
				weapon.type = WeaponType.LongMeleeWeapon;
				weapon.damage = 60f;
				weapon.transform.localScale = new Vector3(1f, 1.3f, 1f);
			}
			list.Add(new WeaponDatabase.Weapon { prefab = weapon.gameObject, icon = sprite(w[0]), id = list.Count, type = weapon is DistanceWeapon ? WeaponDatabase.Weapon.WType.Distance : WeaponDatabase.Weapon.WType.Melee });
		}
		foreach (Type kind in siegeKinds.Take(3))
		{
			GameObject engine = siege(troops.First(t => t.ai == kind), false);
			engine.name = engine.name.Replace("_Ally", "");
			list.Add(new WeaponDatabase.Weapon { prefab = engine, icon = sprite(engine.name), id = list.Count, type = WeaponDatabase.Weapon.WType.Siege });
		}
		db.weapons = list.ToArray();
		db.shields = Enumerable.Range(1, 3).Select(i =>
		{
			GameObject shield = prop("Shield" + i, new Vector3(0.1f, 0.6f + 0.1f * i, 0.5f), true);
			held(shield);
			shield.AddComponent<Shield>().defaultHoldPosition = new Vector3(0f, 0f, 0f);
			return new WeaponDatabase.Shield { prefab = shield, icon = sprite(shield.name) };
		}).ToArray();
		return db;
	}

	static GameObjectDatabase armorDatabase()
	{
		GameObjectDatabase db = ScriptableObject.CreateInstance<GameObjectDatabase>();
		db.objects = new[] { "Helmet", "ChestPlate", "HeavyChestPlate", "RightArmPlate", "LeftArmPlate", "RightLegPlate", "LeftLegPlate" }.Select(n =>
		{
			GameObject a = prop(n, new Vector3(0.3f, 0.3f, 0.3f), true);
			armour(a);
			return a;
		}).ToArray();
		return db;
	}

	// ---- environment ----

	/// <summary>Fills RandomEnvironmentGenerator's prefab lists and materials.</summary>
	public static void environment(RandomEnvironmentGenerator g)
	{
		EnvironmentObject[] objects = once("Environment", () => new[]
		{
			new EnvironmentObject(prop("Grass", new Vector3(0.1f, 0.3f, 0.1f), false), false, true, false, false, Vector3.one, Vector3.one, EnvironmentObject.EnvironmentObjectType.Grass),
			new EnvironmentObject(prop("SmallStone", new Vector3(0.4f, 0.3f, 0.4f), false), false, true, false, false, Vector3.one, Vector3.one, EnvironmentObject.EnvironmentObjectType.SmallStone),
			new EnvironmentObject(prop("Tree", new Vector3(0.01f, 0.06f, 0.01f), false), false, true, false, true, Vector3.one * 0.8f, Vector3.one * 1.2f, EnvironmentObject.EnvironmentObjectType.Tree),
		});
		g.environmentObjects = objects;
		g.desertObjectReplacement = objects;
		g.redKingdomObjectReplacement = objects;
		g.grasslandTerrainMaterial = g.desertTerrainMaterial = g.snowTerrainMaterial = g.redKingdomTerrainMaterial = material("Terrain");
		g.grasslandGrassMaterial = g.desertGrassMaterial = g.snowGrassMaterial = g.redKingdomGrassMaterial = g.snowTreeMaterial = material("Grass");
		g.rainPrefab = once("Rain", () => new GameObject("Rain", typeof(ParticleSystem)));
		g.snowPrefab = once("Snow", () => new GameObject("Snow", typeof(ParticleSystem)));
		g.sandStormPrefab = g.dustPrefab = g.rainPrefab;
	}
}
