using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;

/// <summary>Battles through the player's way in: a level bundle in the MainMenu, then CustomBattleRuntime.</summary>
public class BattleTests
{
	/// <summary>Troop ids as Assets.troops lists them: blue 100 + index, red 200 + index.</summary>
	public static int id(string troop, bool red)
	{
		return (red ? 200 : 100) + Array.FindIndex(Assets.troops, t => t.name == troop);
	}

	public static CustomBattleData.CustomBattleObject at(int id, float x, float z)
	{
		return new CustomBattleData.CustomBattleObject(id, new SerializableVector3(x, 0, z), new SerializableVector3(0, 0, 0));
	}

	/// <summary>A flat, bare level in mode 0 with the given objects, camera above the middle.</summary>
	public static CustomBattleData level(params CustomBattleData.CustomBattleObject[] objects)
	{
		CustomBattleData data = new CustomBattleData("Test", "", DateTime.Now, true, false, 0, objects, new CustomBattleData.CustomTerrainData(true, false, false, false, 1, CustomBattleData.CustomTerrainData.TerrainType.Grassland, false));
		data.cameraPosition = new Vector3(150, 20, 130);
		data.cameraRotation = Quaternion.identity;
		return data;
	}

	public static string bundle(string name, params CustomBattleData[] levels)
	{
		return addBundle(TestHost.newDataFolder(), name, levels);
	}

	/// <summary>Writes a bundle file into data/LevelBundles and returns the data folder.</summary>
	public static string addBundle(string data, string name, params CustomBattleData[] levels)
	{
		Directory.CreateDirectory(Path.Combine(data, "LevelBundles"));
		LevelBundle b = new LevelBundle(name, "Tester", "1.0", "", levels.Select((l, i) => new LevelBundle.Level("Level " + (i + 1), l)).ToArray());
		using (StreamWriter w = new StreamWriter(Path.Combine(data, "LevelBundles", name + ".xml")))
		{
			new XmlSerializer(typeof(LevelBundle)).Serialize(w, b);
		}
		return data;
	}

	/// <summary>Opens the first bundle's first level and presses start, then runs the given commands.</summary>
	public static List<string> play(string data, params string[] commands)
	{
		return TestHost.runIn(data, "LoadingScene", new[] { "frames 3", "click ExpandButton", "show", "click LevelButton", "frames 3", "click StartButton" }.Concat(commands).ToArray());
	}

	/// <summary>A session in the data folder with its bundle's level started, as a player clicks it.</summary>
	public static Session start(string data)
	{
		Session s = new Session("LoadingScene", data);
		s.run("frames 3", "click ExpandButton", "click LevelButton", "frames 3", "click StartButton");
		return s;
	}

	/// <summary>Two bundles (and a broken file): the second bundle's row is reached by its label, and its level plays.</summary>
	[Fact]
	public void bundleIsListedAndItsLevelStartsABattle()
	{
		string data = addBundle(bundle("Skirmish", level(at(id("Swordsman", false), 150, 150))), "Archers", level(at(id("Archer", false), 150, 150), at(id("Swordsman", true), 153, 150)));
		File.WriteAllText(Path.Combine(data, "LevelBundles", "broken.xml"), "<LevelBundle><levels>");
		var lines = TestHost.runIn(data, "LoadingScene", "frames 3", "click Archers/ExpandButton", "show", "click Level 1", "frames 3", "click StartButton", "world", "frames 600", "show");
		Assert.Contains(lines, l => l.EndsWith("BundleName [Text] \"Skirmish\""));
		Assert.Contains(lines, l => l.EndsWith("BundleAuthor [Text] \"Tester\""));
		Assert.Contains("scene: CustomBattleRuntime", lines);
		Assert.Contains(lines, l => l.Contains("ReturnToEditorButton [Button, disabled]"));
		Assert.Contains(lines, l => l.StartsWith("  Archer_Ally(Clone)"));
	}

	/// <summary>A bundle level with a king (id -4): the bundle button hands on the king prefab, so setup goes on.</summary>
	[Fact]
	public void bundleLevelWithAKingSetsUpItsUnits()
	{
		var lines = play(bundle("King", level(at(-4, 150, 150), at(id("Swordsman", false), 140, 150))), "frames 10", "world");
		Assert.Contains(lines, l => l.StartsWith("  King_Enemy(Clone)"));
		Assert.Contains(lines, l => l.StartsWith("  Swordsman_Ally(Clone)"));
	}

	[Fact]
	public void meleeAgainstRangedBattleEndsWithAWinner()
	{
		var objects = new List<CustomBattleData.CustomBattleObject>();
		for (int i = 0; i < 3; i++)
		{
			objects.Add(at(id("Swordsman", false), 145 + 2 * i, 140));
			objects.Add(at(id("Archer", true), 145 + 2 * i, 160));
		}
		var lines = play(bundle("Field", level(objects.ToArray())), "frames 60", "show", "frames 2400", "show", "world");
		int firstShow = lines.IndexOf("scene: CustomBattleRuntime");
		Assert.Contains(lines.Skip(firstShow), l => l.EndsWith("BlueAmountText [Text] \"3\""));
		Assert.Contains(lines, l => l.Contains("ResultText [Text] \"Red guys won!\"") || l.Contains("ResultText [Text] \"Blue guys won!\""));
		Assert.Contains(lines, l => l.EndsWith("AmountText [Text] \"0\""));
	}
}

public class RangedTests
{
	/// <summary>The spear thrower throws the spear in its hand from about 7 m: it takes its damage (50) off the dummy,
	/// and no error is logged.</summary>
	[Fact]
	public void spearThrowerThrowsItsSpearAndHits()
	{
		var lines = BattleTests.play(BattleTests.bundle("Spear", BattleTests.level(BattleTests.at(BattleTests.id("SpearThrower", false), 150, 138), BattleTests.at(BattleTests.id("Dummy", true), 150, 150))), "frames 120", "world");
		Assert.DoesNotContain(lines, l => l.Contains("Exception"));
		Assert.Contains(lines, l => l.StartsWith("  Dummy_Enemy(Clone)") && l.EndsWith(" health 50"));
	}

	/// <summary>A spear thrown at the player takes its damage (50 of his 100) off him and leaves him the player (not a ragdoll that never dies).</summary>
	[Fact]
	public void thrownSpearHurtsThePlayer()
	{
		CustomBattleData level = BattleTests.level(BattleTests.at(-2, 150, 150), BattleTests.at(BattleTests.id("SpearThrower", true), 150, 162));
		level.spectateOnly = false;
		var lines = BattleTests.play(BattleTests.bundle("Spear", level), "frames 120", "world");
		Assert.Contains(lines, l => l.StartsWith("  Character(Clone)") && l.EndsWith(" Blue player health 50"));
	}

	/// <summary>A crossbowman's bolts (60 each, one per 3 s) hit a dummy standing 20 m off: the first takes it to 40,
	/// the second kills it.</summary>
	[Fact]
	public void crossbowBoltsHitAStandingTarget()
	{
		var lines = BattleTests.play(BattleTests.bundle("Bolts", BattleTests.level(BattleTests.at(BattleTests.id("Crossbowman", false), 150, 120), BattleTests.at(BattleTests.id("Dummy", true), 150, 150))), "frames 90", "world", "frames 240", "world");
		int second = lines.LastIndexOf("  UnitManager (0.0, 0.0, 0.0)");
		Assert.Contains(lines.Take(second), l => l.StartsWith("  Dummy_Enemy(Clone)") && l.EndsWith(" health 40"));
		Assert.Contains(lines.Skip(second), l => l.StartsWith("  Dummy_Enemy(Clone)") && !l.Contains(" health "));
	}
}

public class MenuBattleTests
{
	[Fact]
	public void menuSpawnsUnitsThatFightAndDie()
	{
		var lines = TestHost.runIn(TestHost.newDataFolder(), "LoadingScene", "frames 10", "world", "wait 40", "world");
		int second = lines.LastIndexOf("  EnvironmentLookPoint (150.0, 0.0, 150.0)");
		var first = lines.Take(second).Where(l => l.Contains("Swordsman_")).ToList();
		var later = lines.Skip(second).Where(l => l.Contains("Swordsman_")).ToList();
		Assert.Equal(2, first.Count(l => l.Contains(" health 100")));
		Assert.True(later.Count >= 8);
		Assert.Contains(later, l => !l.Contains(" health "));
	}
}

public class MountedTests
{
	/// <summary>The horse and its rider hurt a dummy; the elephant walks into a dummy 3 m ahead and tramples it
	/// (33 a contact, on each of its three bones) within 15 frames, before its rider's first arrow is in the air. The spear elephant's rider
	/// throws a spear (60) into a swordsman 20 m off, which stays stuck in him while he is killed.</summary>
	[Fact]
	public void horseRiderAndElephantDealDamage()
	{
		var horse = BattleTests.play(BattleTests.bundle("Horse", BattleTests.level(BattleTests.at(BattleTests.id("Horseman", false), 150, 140), BattleTests.at(BattleTests.id("Dummy", true), 150, 147))), "frames 600", "world");
		Assert.Contains(horse, l => l.StartsWith("  HorseRider_Ally(Clone)"));
		Assert.Contains(horse, l => l.StartsWith("  Dummy_Enemy(Clone)") && !l.Contains(" health 100"));
		var elephant = BattleTests.play(BattleTests.bundle("Elephant", BattleTests.level(BattleTests.at(BattleTests.id("Elephant", false), 150, 140), BattleTests.at(BattleTests.id("Dummy", true), 150, 143))), "frames 15", "world");
		Assert.Contains(elephant, l => l.StartsWith("  ElephantArcher_Ally(Clone)"));
		Assert.Contains(elephant, l => l.StartsWith("  Dummy_Enemy(Clone)") && l.EndsWith(" health 1"));
		Assert.DoesNotContain(elephant, l => l.StartsWith("  Arrow(Clone)"));
		var spear = BattleTests.play(BattleTests.bundle("Spear", BattleTests.level(BattleTests.at(BattleTests.id("SpearElephant", false), 150, 130), BattleTests.at(BattleTests.id("Swordsman", true), 150, 150))), "frames 180", "world", "frames 120", "world");
		Assert.Contains(spear, l => l.StartsWith("  Swordsman_Enemy(Clone)") && l.EndsWith(" health 40"));
		Assert.Contains(spear.Skip(spear.LastIndexOf("  UnitManager (0.0, 0.0, 0.0)")), l => l.StartsWith("  Swordsman_Enemy(Clone)") && !l.Contains(" health "));
		Assert.DoesNotContain(spear, l => l.Contains("Exception"));
	}

	/// <summary>A blue mounted troop and a red dummy ahead on +Z; a red guard far off keeps the battle going.</summary>
	static Session mounted(string troop, float z, float targetZ)
	{
		Session s = BattleTests.start(BattleTests.bundle("Mounted", BattleTests.level(BattleTests.at(BattleTests.id(troop, false), 150, z), BattleTests.at(BattleTests.id("Dummy", true), 150, targetZ),
			new CustomBattleData.CustomBattleObject(BattleTests.id("Swordsman", true), new SerializableVector3(290, 0, 10), new SerializableVector3(0, 0, 0), true, false, false, false))));
		return s;
	}

	/// <summary>An elephant walking to a dummy 30 m off keeps its front (the model's -X) toward it (+Z), frame after frame.</summary>
	[Fact]
	public void elephantFacesItsFarTarget()
	{
		Session s = mounted("Elephant", 120, 150);
		s.run("frames 60");
		Transform elephant = GameObject.Find("Elephant_Ally(Clone)").transform;
		for (int i = 0; i < 5; i++)
		{
			s.run("frames 2");
			Vector3 front = -elephant.right;
			Assert.InRange(Math.Atan2(Math.Abs(front.x), front.z) * 180 / Math.PI, 0, 10);
		}
	}

	/// <summary>A horse 7 m from a dummy closes in at its speed (4 ± 0.51 m/s): at least 2.5 m in 0.75 s.</summary>
	[Fact]
	public void horseKeepsItsSpeedNearItsTarget()
	{
		Session s = mounted("Horseman", 140, 147);
		s.run("frames 5");
		float start = GameObject.Find("Horseman_Ally(Clone)").transform.position.z;
		s.run("frames 45");
		Assert.True(GameObject.Find("Horseman_Ally(Clone)").transform.position.z - start >= 2.5f);
	}

	/// <summary>The elephant archer's first shot leaves at frame 148, 0.48 s into its draw; the dummy dies 13 frames
	/// before: the shot is dropped, with no arrow and no error.</summary>
	[Fact]
	public void elephantRiderDropsTheShotWhenTheTargetDiesMidDraw()
	{
		Session s = mounted("Elephant", 120, 145);
		s.run("frames 135");
		Assert.Null(UnityEngine.Object.FindObjectOfType<Projectile>());
		GameObject.Find("Dummy_Enemy(Clone)").GetComponent<HealthComponent>().addDamage(100f);
		s.run("frames 60");
		Assert.DoesNotContain(s.lines, l => l.Contains("Exception"));
		Assert.Null(UnityEngine.Object.FindObjectOfType<Projectile>());
	}
}

public class SiegeTests
{
	static CustomBattleData.CustomBattleObject guard(int id, float x, float z)
	{
		return new CustomBattleData.CustomBattleObject(id, new SerializableVector3(x, 0, z), new SerializableVector3(0, 0, 0), true, false, false, false);
	}

	[Fact]
	public void eachSiegeEngineFiresAndItsShotDamagesAUnit()
	{
		string[] engines = { "Catapult", "Ballista", "Hwacha", "Mortar" };
		var objects = engines.SelectMany((e, i) => new[] { BattleTests.at(BattleTests.id(e, false), 60 + 50 * i, 130), guard(BattleTests.id("Dummy", true), 60 + 50 * i, 155) }).Append(guard(BattleTests.id("Swordsman", true), 290, 10)).ToArray();
		var lines = BattleTests.play(BattleTests.bundle("Siege", BattleTests.level(objects)), "frames 540", "world");
		for (int i = 0; i < engines.Length; i++)
		{
			Assert.Contains(lines, l => l.StartsWith("  Dummy_Enemy(Clone) (" + (60 + 50 * i) + ".0,") && !l.Contains(" health 100"));
		}
	}
}

public class CastleTests
{
	static CustomBattleData.CustomBattleObject guard(int id, float x, float y, float z)
	{
		return new CustomBattleData.CustomBattleObject(id, new SerializableVector3(x, y, z), new SerializableVector3(0, 0, 0), true, false, false, false);
	}

	static CustomBattleData.CustomBattleObject building(int id, float x, float z)
	{
		return new CustomBattleData.CustomBattleObject(id, new SerializableVector3(x, 0, z), new SerializableVector3(0, 0, 0), new SerializableVector3(1, 1, 1));
	}

	static bool fallen(GameObject part)
	{
		return part.GetComponent<Rigidbody>() != null && !part.GetComponent<Rigidbody>().isKinematic;
	}

	/// <summary>Red ballistas shoot at blue swordsmen behind a castle wall and a tower: the bolts bring down the
	/// chunk and the tower in their way, and the red guard on that chunk's walkway with it (the one on the chunk
	/// beside it stands); then H brings down the other tower and its guard on top.</summary>
	[Fact]
	public void castleChunkAndTowerCollapseUnderDamageAndHCollapsesTowers()
	{
		int ballista = BattleTests.id("Ballista", true), swordsman = BattleTests.id("Swordsman", false), redGuard = BattleTests.id("Swordsman", true);
		string data = BattleTests.bundle("Walls", BattleTests.level(building(100000, 80, 140), building(100001, 150, 140), building(100001, 220, 140),
			guard(ballista, 80, 0, 120), guard(ballista, 150, 0, 120), guard(swordsman, 80, 0, 155), guard(swordsman, 150, 0, 155), guard(swordsman, 220, 6.2f, 140),
			guard(redGuard, 80, 4.2f, 140), guard(redGuard, 74, 4.2f, 140)));
		Session s = BattleTests.start(data);
		s.run("frames 3");
		Unit[] onWall = UnityEngine.Object.FindObjectsOfType<Unit>().Where(u => u.transform.position.y > 3f && u.transform.position.y < 5f).OrderBy(u => u.transform.position.x).ToArray();
		s.run("frames 300");
		Castle castle = UnityEngine.Object.FindObjectOfType<Castle>();
		Tower[] towers = UnityEngine.Object.FindObjectsOfType<Tower>().OrderBy(t => t.transform.position.x).ToArray();
		Unit onTop = UnityEngine.Object.FindObjectsOfType<Unit>().First(u => u.transform.position.y > 5f);
		Assert.True(fallen(castle.chunks[2].parts[0]));
		Assert.False(fallen(castle.chunks[1].parts[0]));
		Assert.Equal(2, onWall.Length);
		Assert.True(onWall[0] != null);
		Assert.True(onWall[1] == null);
		Assert.True(fallen(towers[0].parts[4]));
		Assert.False(fallen(towers[1].parts[4]));
		s.run("key H", "frames 2");
		Assert.True(fallen(towers[1].parts[4]));
		Assert.True(onTop == null);
	}

	Session session;

	/// <summary>A running battle (two guards far apart) and a building from the ObjectDatabase (0 castle, 1 tower) at
	/// (0, 0, 500), with the given change before its Start.</summary>
	T stage<T>(int index, Action<T> change = null) where T : Component
	{
		session = BattleTests.start(BattleTests.bundle("Stage", BattleTests.level(guard(BattleTests.id("Swordsman", false), 20, 0, 20), guard(BattleTests.id("Swordsman", true), 280, 0, 280))));
		ObjectDatabase db = (ObjectDatabase)Resources.Load("CustomAssets/ObjectDatabase");
		T building = UnityEngine.Object.Instantiate(db.objects[index].prefab, new Vector3(0f, 0f, 500f), Quaternion.identity).GetComponent<T>();
		change?.Invoke(building);
		session.run("frames 2");
		return building;
	}

	/// <summary>Break sounds played at the staged building.</summary>
	static int sounds()
	{
		return UnityEngine.Object.FindObjectsOfType<AudioSource>().Count(a => a.name == "AudioSource" && a.transform.position.z > 400f);
	}

	/// <summary>A wall of four chunks: its last chunk (index 3) is also the one chunk 3 brings down; it falls once.</summary>
	[Fact]
	public void theLastChunkOfAFourChunkCastleFallsOnce()
	{
		Castle castle = stage<Castle>(0, c => c.chunks = c.chunks.Take(4).ToArray());
		castle.addDamage(castle.chunks[3].parts[0], 100f);
		session.run("frames 2");
		Assert.True(fallen(castle.chunks[3].parts[1]));
		Assert.Equal(1, sounds());
	}

	/// <summary>Chunk 0 brings down chunk 4 (two break sounds); more hits on chunk 0 break nothing again, and chunk 3
	/// breaks alone (chunk 4 is down already).</summary>
	[Fact]
	public void aFallenChunkBreaksOnlyOnce()
	{
		Castle castle = stage<Castle>(0);
		castle.addDamage(castle.chunks[0].parts[0], 100f);
		session.run("frames 2");
		Assert.Equal(2, sounds());
		castle.addDamage(castle.chunks[0].parts[1], 20f);
		session.run("frames 2");
		Assert.Equal(2, sounds());
		castle.addDamage(castle.chunks[3].parts[0], 100f);
		session.run("frames 2");
		Assert.Equal(3, sounds());
	}

	/// <summary>Chunk 0's placement area has no position object: an archer on chunk 1's walkway still gets the platform's
	/// doubled follow range, and chunk 0 still falls.</summary>
	[Fact]
	public void aPlacementAreaWithoutPositionObjectIsSkipped()
	{
		GameObject archer = null;
		Distance_AI onWall = null;
		Castle castle = stage<Castle>(0, c =>
		{
			c.chunks[0].unitPlacementAreas[0].positionObject = null;
			archer = ((EnemyDatabase)Resources.Load("CustomAssets/EnemyDatabase")).enemies.First(e => e.id == BattleTests.id("Archer", true)).prefab;
			onWall = UnityEngine.Object.Instantiate(archer, new Vector3(-6f, 4.2f, 500f), Quaternion.identity).GetComponent<Distance_AI>();
		});
		Assert.True(onWall.isOnPlatform);
		Assert.Equal(archer.GetComponent<Distance_AI>().followDistance * 2f, onWall.followDistance);
		castle.addDamage(castle.chunks[0].parts[0], 100f);
		session.run("frames 2");
		Assert.True(fallen(castle.chunks[0].parts[1]));
	}

	/// <summary>A part without a mesh renderer (drawn by nothing) falls with its chunk, and so does the part after it.</summary>
	[Fact]
	public void aPartWithoutMeshRendererFallsWithItsChunk()
	{
		Castle castle = stage<Castle>(0, c => UnityEngine.Object.DestroyImmediate(c.chunks[1].parts[0].GetComponent<MeshRenderer>()));
		castle.addDamage(castle.chunks[1].parts[1], 100f);
		session.run("frames 2");
		Assert.True(fallen(castle.chunks[1].parts[0]));
		Assert.True(fallen(castle.chunks[1].parts[1]));
		Assert.Equal(1, sounds());
	}

	/// <summary>A tower brought down by damage breaks once: more damage and H do not bring it down again.</summary>
	[Fact]
	public void aFallenTowerBreaksOnlyOnce()
	{
		Tower tower = stage<Tower>(1);
		tower.addDamage(200f);
		session.run("frames 2");
		Assert.True(fallen(tower.parts[4]));
		tower.addDamage(20f);
		session.run("key H", "frames 2");
		Assert.Equal(1, sounds());
	}

	/// <summary>A ballista stands on a tower beside a swordsman: when the tower falls the swordsman falls as a ragdoll
	/// and the break sounds.</summary>
	[Fact]
	public void aTowerWithASiegeEngineOnTopFalls()
	{
		Animator swordsman = null;
		Tower tower = stage<Tower>(1, t =>
		{
			EnemyDatabase db = (EnemyDatabase)Resources.Load("CustomAssets/EnemyDatabase");
			UnityEngine.Object.Instantiate(db.enemies.First(e => e.id == BattleTests.id("Ballista", true)).prefab, new Vector3(-0.5f, 6.2f, 500f), Quaternion.identity);
			swordsman = UnityEngine.Object.Instantiate(db.enemies.First(e => e.id == BattleTests.id("Swordsman", true)).prefab, new Vector3(1f, 6.2f, 500.5f), Quaternion.identity).GetComponent<Animator>();
		});
		session.run("frames 10");
		tower.addDamage(200f);
		session.run("frames 2");
		Assert.False(swordsman.enabled);
		Assert.Equal(1, sounds());
	}
}

public class CombatRuleTests
{
	Session session;
	HealthComponent target;
	GameObject holder;

	/// <summary>On the stage of a running battle (two guards far apart, teamkill on): a red dummy from the EnemyDatabase on a
	/// ground block at (0, 0, 500), and a mace (60, blunt) held by a bare red unit root (no AI, no animation helper, so it
	/// hurts on touch) 2 m off along +X at spine height.</summary>
	void arena()
	{
		CustomBattleData stage = BattleTests.level(new CustomBattleData.CustomBattleObject(BattleTests.id("Swordsman", false), new SerializableVector3(20, 0, 20), new SerializableVector3(0, 0, 0), true, false, false, false),
			new CustomBattleData.CustomBattleObject(BattleTests.id("Swordsman", true), new SerializableVector3(280, 0, 280), new SerializableVector3(0, 0, 0), true, false, false, false));
		stage.teamkillEnabled = true;
		session = BattleTests.start(BattleTests.bundle("Stage", stage));
		GameObject ground = new GameObject("Ground", typeof(BoxCollider));
		ground.transform.position = new Vector3(0f, -0.5f, 500f);
		ground.GetComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
		EnemyDatabase db = (EnemyDatabase)Resources.Load("CustomAssets/EnemyDatabase");
		target = UnityEngine.Object.Instantiate(db.enemies.First(e => e.id == BattleTests.id("Dummy", true)).prefab, new Vector3(0f, 0f, 500f), Quaternion.identity).GetComponent<HealthComponent>();
		holder = new GameObject("Holder", typeof(Unit));
		holder.GetComponent<Unit>().unitType = Unit.UnitType.Red;
		Assets.heldWeapon("mace", holder.transform, 0f);
		reach(2f);
		reach(2f);
	}

	/// <summary>Puts the mace's middle x metres from the dummy's spine for two frames (a physics step at least).</summary>
	void reach(float x)
	{
		holder.transform.position = target.transform.position + new Vector3(x, 1.45f, 0f);
		session.run("frames 2");
	}

	void strike()
	{
		reach(0f);
		reach(2f);
	}

	/// <summary>Same-side blows do nothing while the battle's teamkill is off, and hurt once it is on; a second
	/// blow within 0.3 s does nothing, one after it does.</summary>
	[Fact]
	public void teamkillOffSparesTheSameSideAndTheCooldownEatsAQuickSecondBlow()
	{
		arena();
		CustomBattleEditorRuntimeData.currentBattleData.teamkillEnabled = false;
		try
		{
			strike();
			Assert.Equal(100f, target.Health);
			CustomBattleEditorRuntimeData.currentBattleData.teamkillEnabled = true;
			strike();
			Assert.Equal(40f, target.Health);
			strike();
			Assert.Equal(40f, target.Health);
			session.run("frames 20");
			strike();
			Assert.True(target == null || target.Health < 40f);
		}
		finally
		{
			CustomBattleEditorRuntimeData.currentBattleData = null;
		}
	}

	/// <summary>A shield on the dummy's side takes the blow and the follow-through into the body (within its
	/// 0.3 s cooldown): no damage. Without the shield the same swing hurts.</summary>
	[Fact]
	public void aShieldBlocksTheBlowAndItsFollowThrough()
	{
		arena();
		WeaponDatabase db = (WeaponDatabase)Resources.Load("CustomAssets/WeaponDatabase");
		GameObject shield = UnityEngine.Object.Instantiate(db.shields[0].prefab, target.GetComponent<CharacterBodyParts>().middleBone.transform);
		session.run("frames 1");
		shield.transform.position = shield.transform.parent.position + new Vector3(0.35f, 0f, 0f); // on the side the mace comes from
		reach(0.35f);
		reach(0f);
		reach(2f);
		Assert.Equal(100f, target.Health);
		UnityEngine.Object.Destroy(shield);
		session.run("frames 20");
		strike();
		Assert.Equal(40f, target.Health);
	}

	/// <summary>The dummy's head, cut off (dismemberment on), is cut again: the second call leaves the detached head as it is.</summary>
	[Fact]
	public void aHeadCutOffTwiceIsLeftAsItIs()
	{
		arena();
		CharacterBodyParts parts = target.GetComponent<CharacterBodyParts>();
		GameObject head = parts.bodyParts.Single(b => b.removeable).bone;
		parts.destroyBodyPart(head);
		Assert.Null(head.transform.parent);
		parts.destroyBodyPart(head);
		session.run("frames 2");
		Assert.Null(head.transform.parent);
		Assert.DoesNotContain(session.lines, l => l.Contains("Exception"));
	}

	/// <summary>A head bone with no children (no Head_end) is cut off all the same.</summary>
	[Fact]
	public void aHeadWithoutChildBonesIsCutOff()
	{
		arena();
		CharacterBodyParts parts = target.GetComponent<CharacterBodyParts>();
		GameObject head = parts.bodyParts.Single(b => b.removeable).bone;
		UnityEngine.Object.DestroyImmediate(head.transform.GetChild(0).gameObject);
		parts.destroyBodyPart(head);
		Assert.Null(head.transform.parent);
		Assert.False(head.GetComponent<Rigidbody>().isKinematic);
	}

	/// <summary>A sword's cut on the armoured unit's chest plate takes 30 % (50 to 15); a hit on the movement
	/// capsule would ragdoll it at once.</summary>
	[Fact]
	public void armourReducesACut()
	{
		var lines = BattleTests.play(BattleTests.bundle("Armour", BattleTests.level(BattleTests.at(BattleTests.id("Swordsman", false), 150, 150), BattleTests.at(BattleTests.id("MaceHeavyArmored", true), 153, 150))),
			Enumerable.Repeat(new[] { "frames 2", "world" }, 60).SelectMany(c => c).ToArray());
		Assert.Contains(lines, l => l.StartsWith("  MaceHeavyArmored_Enemy(Clone)") && l.EndsWith("health 135"));
	}
}
