using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The player's jobs, driven through the host as a player types them.</summary>
public class PlayerTests
{
	[Fact]
	public void arenaSpawnsEnemiesAndDeathShowsScoreKeepingTheHigherHighscore()
	{
		Session s = new Session("EndlessArena_Light");
		PlayerPrefs.SetInt("gladiatorArenaHighscore", 3);
		Assert.Single(s.enemies());
		s.run("wait 3.2");
		Assert.Equal(2, s.enemies().Count);
		// An enemy's arrow may kill one of its own side first: the score shown is the kills counted, the higher highscore stays.
		Assert.True(s.showsWithin("\\nHighscore:\t3\"", 30));
		Assert.Contains("[Text] \"Score:\t\t\t" + UnityEngine.Object.FindObjectOfType<GladiatorArenaScreen>().kills + "\\nHighscore:\t3\"", s.run("show").Last(l => l.Contains("Highscore")));
		Assert.Equal(3, PlayerPrefs.GetInt("gladiatorArenaHighscore"));
		Assert.True(Time.timeScale < 1f);
		Assert.All(UnityEngine.Object.FindObjectOfType<Arena>().unitPrefabs, p => Assert.NotNull(p.GetComponent<HealthComponent>())); // each kind it spawns can die
	}

	[Fact]
	public void playerWalksStrikesAnEnemyDeadAndPicksUpItsSword()
	{
		CustomBattleData level = BattleTests.level(BattleTests.at(-2, 150, 150), BattleTests.at(BattleTests.id("Swordsman", true), 140, 150));
		level.spectateOnly = false;
		level.weaponPrefabIndex = 6; // Sword
		Session s = BattleTests.start(BattleTests.bundle("Fight", level));
		s.run("key S down", "wait 1", "key S up");
		Assert.True(s.player().x > 154f);
		string first = s.run("world").First(l => l.Contains(" Red "));
		first = first.Substring(0, first.IndexOf(" ("));
		s.killFirstEnemy();
		Assert.Contains(s.run("world"), l => l.StartsWith(first + " (") && !l.Contains(" Red "));
		// Throw the own sword away (RMB + LMB), step up to the dead enemy's weapon and look for it (RMB).
		s.run("button 1 down", "button 0", "wait 0.5", "button 1 up", "key W down", "wait 0.3", "key W up", "button 1 down", "wait 0.2");
		string prompt = s.run("show").Single(l => l.Contains("PickupText [Text] \"Press E to pick up "));
		s.run("key E", "button 1 up");
		GameObject held = GameObject.Find("Character(Clone)").GetComponent<CharacterMovementController>().currentWeapon;
		Assert.EndsWith("pick up " + held.name + "\"", prompt);
		Assert.Equal(GameObject.Find("Character(Clone)").GetComponent<CharacterBodyParts>().rightHand.transform, held.transform.parent);
	}

	[Fact]
	public void bundlePlayerTakesADeadArchersBowForHisShieldShootsAndTakesTheShieldBackWithQ()
	{
		CustomBattleData level = BattleTests.level(BattleTests.at(-2, 150, 150), BattleTests.at(BattleTests.id("Archer", true), 148, 150),
			BattleTests.at(BattleTests.id("Swordsman", true), 150, 290)); // far off: the battle (and time) goes on
		level.spectateOnly = false;
		level.weaponPrefabIndex = 6; // Sword, in EquipmentPanel's order
		level.shieldPrefabIndex = 1; // Shield2
		// Cut the archer down, throw the sword, step to its bow and take it (RMB + E); shoot (LMB); throw the bow and
		// take the shield it cost (RMB + Q); first person (C). (The fists come back 0.3 s after a throw and reset the
		// animation layers, so the bow is taken after that.)
		var lines = BattleTests.play(BattleTests.bundle("Shield", level), "button 0", "wait 1.6", "key W down", "wait 0.2", "key W up",
			"button 1 down", "button 0", "wait 1", "show", "key E", "button 1 up", "frames 2", "show", "world",
			"button 0", "wait 0.6", "show", "world", "wait 1", "button 1 down", "button 0", "wait 0.8", "show", "key Q", "button 1 up", "key C", "frames 2");
		var shows = lines.Select((l, i) => l == "scene: CustomBattleRuntime" ? i : -1).Where(i => i >= 0).ToList();
		Func<int, IEnumerable<string>> part = k => lines.Skip(shows[k]).Take(k + 1 < shows.Count ? shows[k + 1] - shows[k] : lines.Count);
		Assert.Contains(part(0), l => l.EndsWith("PickupText [Text] \"Press E to pick up bow\""));
		Assert.Contains(part(1), l => l.EndsWith("HUD/BowCrosshair [Image] \"BowCrosshair\""));
		Assert.Contains(part(1), l => l.StartsWith("  Shield2(Clone) ("));
		Assert.DoesNotContain(part(1), l => l.StartsWith("  Arrow(Clone) "));
		Assert.Contains(part(2), l => l.StartsWith("  Arrow(Clone) "));
		Assert.Contains(part(3), l => l.EndsWith("PickupShieldText [Text] \"Press Q to pick up Shield2(Clone)\""));
		GameObject player = GameObject.Find("Character(Clone)");
		Assert.Equal(player.GetComponent<CharacterAnimationHelper>().leftHandBone.GetChild(0), GameObject.Find("Shield2(Clone)").transform.parent);
		Assert.Equal(player.GetComponent<CharacterArmorBones>().head_end.transform, Camera.main.transform.parent);
	}

	/// <summary>The player's crossbow bolt, in the frame it leaves, already faces its flight (-X, the player's front) as
	/// Projectile keeps it: its look rotation turned -90° about x.</summary>
	[Fact]
	public void crossbowBoltLeavesFacingItsFlight()
	{
		CustomBattleData level = BattleTests.level(BattleTests.at(-2, 150, 150), BattleTests.at(BattleTests.id("Swordsman", true), 150, 290));
		level.spectateOnly = false;
		level.weaponPrefabIndex = 5; // Crossbow
		Session s = BattleTests.start(BattleTests.bundle("Bolt", level));
		s.run("frames 2", "button 0");
		Projectile bolt = null;
		for (int i = 0; i < 60 && bolt == null; i++)
		{
			s.run("frames 1");
			bolt = UnityEngine.Object.FindObjectOfType<Projectile>();
		}
		Vector3 flight = bolt.GetComponent<Rigidbody>().velocity;
		Quaternion expected = Quaternion.LookRotation(flight) * Quaternion.Euler(-90f, 0f, 0f);
		Assert.True(flight.x < -49f);
		Assert.True(Vector3.Distance(expected * Vector3.up, bolt.transform.up) < 0.02f && Vector3.Distance(expected * Vector3.forward, bolt.transform.forward) < 0.02f);
	}

	[Fact]
	public void highscoreIsSavedOnlyWhenHigher()
	{
		// One kill against no saved record: saved.
		Session s = new Session("EndlessArena_Light");
		s.killFirstEnemy();
		Assert.True(s.showsWithin("Highscore:\t1\"", 30));
		Assert.Contains(s.run("show"), l => l.Contains("NewHighscore"));
		Assert.Equal(1, PlayerPrefs.GetInt("gladiatorArenaHighscore"));
	}

	[Fact]
	public void escapePausesAndResumesSpectateFliesAndBackToMenuResetsTime()
	{
		Session s = new Session("LoadingScene");
		s.run("click GameModeButton", "click EndlessArena1Button", "mouse 960 540", "key Escape");
		Assert.Equal("EndlessArena_Light", SceneManager.GetActiveScene().name);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(CursorLockMode.None, Cursor.lockState);
		Assert.Contains(s.run("show"), l => l.Contains("PausePanel/RetryButton"));
		s.run("key Escape");
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
		s.run("key Escape", "click SpectateButton");
		Transform camera = Camera.main.transform;
		Assert.Null(camera.parent);
		Assert.Null(GameObject.Find("HUD"));
		Vector3 start = camera.position;
		s.run("key Q down", "frames 30", "key Q up");
		Assert.InRange(camera.position.y - start.y, 1.9f, 2.2f);
		s.run("set TimeScaleSlider 0.5");
		Assert.Contains(s.run("show"), l => l.EndsWith("TimeScaleText [Text] \"50%\""));
		s.run("key Escape", "click BackToMenuButton");
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void f12AndTheSpectateButtonWritePngs()
	{
		string dir = Directory.GetCurrentDirectory();
		Func<string[]> pngs = () => Directory.GetFiles(dir, "*.png");
		foreach (string f in pngs())
		{
			File.Delete(f);
		}
		Session s = new Session("LoadingScene");
		s.run("key F12", "frames 3");
		string shot = Assert.Single(pngs());
		Assert.StartsWith("Screenshot_", Path.GetFileName(shot));
		File.Delete(shot);
		s.run("click GameModeButton", "click EndlessArena1Button", "key Escape", "click SpectateButton", "click ScreenshotButton", "frames 3");
		Assert.DoesNotContain("Screenshot_", Path.GetFileName(Assert.Single(pngs())));
		File.Delete(pngs()[0]);
	}
}

public class SiegeEngineTests
{
	[Fact]
	public void playerFiresTheCatapultLeavesWithGAndTakesItAgain()
	{
		CustomBattleData level = BattleTests.level(BattleTests.at(-2, 150, 150), BattleTests.at(BattleTests.id("Swordsman", true), 150, 250));
		level.spectateOnly = false;
		level.weaponPrefabIndex = 1; // the equipment list sorted as EquipmentPanel sorts it: None, Catapult, Ballista, Hwacha, Bow, …
		var lines = BattleTests.play(BattleTests.bundle("Siege", level), "wait 5.6", "show", "key W down", "wait 1", "key W up", "key D down", "wait 1", "key D up",
			"button 0", "frames 30", "show", "world", "key G", "frames 2", "show", "key G", "frames 2", "show");
		// The catapult is first loaded 5 ± 0.5 s after the start (its attackInterval), so the player waits 5.6 s.
		int shot = lines.IndexOf("scene: CustomBattleRuntime", lines.IndexOf("scene: CustomBattleRuntime") + 1);
		Assert.Contains(lines.Take(shot), l => l.EndsWith("SiegeNoticeText [Text] \"Press G to leave Catapult(Clone)\""));
		Assert.DoesNotContain(lines.Take(shot), l => l.Contains("ReloadProgress"));
		Assert.Contains(lines.Skip(shot), l => l.Contains("ReloadProgress [Bar]"));
		Assert.Contains(lines.Skip(shot), l => l.StartsWith("  Stone(Clone) "));
		Assert.Contains(lines, l => l.EndsWith("SiegeNoticeText [Text] \"Press G to use Catapult\""));
		Assert.EndsWith("SiegeNoticeText [Text] \"Press G to leave Catapult(Clone)\"", lines.Last(l => l.Contains("SiegeNoticeText")));
		Transform engine = GameObject.Find("Catapult(Clone)").transform;
		// Placed at the player's spot turned to -105.64 (CustomBattleStartCanvas); W drove it 1 s at its movementSpeed, D turned it 20°/s.
		float speed = engine.GetComponent<Catapult_AI>().movementSpeed;
		Assert.InRange(Vector3.Distance(new Vector3(engine.position.x, 0f, engine.position.z), new Vector3(150f, 0f, 150f)), 0.9f * speed, 1.25f * speed);
		Assert.InRange(engine.eulerAngles.y, 360f - 105.64f + 19f, 360f - 105.64f + 22f);
	}

	[Fact]
	public void playerTurnsTheBallistaWithDAndAimsTheHwachaFartherWithR()
	{
		// Ballista (placed facing +x): D held 1 s turns its mechanics 20°, so the bolt flies 20° right of +x.
		CustomBattleData level = BattleTests.level(BattleTests.at(-2, 150, 150), BattleTests.at(BattleTests.id("Swordsman", true), 150, 250));
		level.spectateOnly = false;
		level.weaponPrefabIndex = 2;
		BattleTests.play(BattleTests.bundle("Siege", level), "wait 6", "key D down", "wait 1", "key D up", "button 0", "frames 30");
		Vector3 bolt = GameObject.Find("BallistaBolt(Clone)").transform.position - GameObject.Find("Ballista(Clone)").transform.position;
		Assert.InRange(Math.Atan2(-bolt.z, bolt.x) * 180 / Math.PI, 18.5, 22.5);
		// Hwacha (facing -x, first loaded 8 ± 1 s in): R held 1 s moves the aim from 10 to 25 m; the volley flies to it.
		level.weaponPrefabIndex = 3;
		BattleTests.play(BattleTests.bundle("Siege", level), "wait 9.5", "key R down", "wait 1", "key R up", "button 0", "wait 3.5");
		Assert.InRange(150f - GameObject.Find("TargetPoint(Clone)").transform.position.x, 24.5f, 25.5f);
		var rockets = UnityEngine.Object.FindObjectsOfType<Projectile>().Where(p => p.name == "Rocket(Clone)").Select(p => p.transform.position).ToList();
		Assert.Equal(6, rockets.Count);
		Assert.All(rockets, r => Assert.True(150f - r.x > 15f && Math.Abs(r.z - 150f) < 1.5f, r.ToString()));
	}
	/// <summary>The catapult the player steers is destroyed: he is off it (no leave prompt, no reload bar) and walks
	/// with W again.</summary>
	[Fact]
	public void playerWhoseEngineIsDestroyedWalksAgain()
	{
		CustomBattleData level = BattleTests.level(BattleTests.at(-2, 150, 150), BattleTests.at(BattleTests.id("Swordsman", true), 150, 250));
		level.spectateOnly = false;
		level.weaponPrefabIndex = 1; // Catapult
		Session s = BattleTests.start(BattleTests.bundle("Siege", level));
		s.run("wait 2");
		UnityEngine.Object.Destroy(GameObject.Find("Catapult(Clone)"));
		s.run("frames 2");
		Vector3 start = s.player();
		s.run("key W down", "wait 1", "key W up");
		Assert.True(Vector3.Distance(start, s.player()) > 3f);
		Assert.DoesNotContain(s.run("show"), l => l.Contains("SiegeNoticeText") || l.Contains("ReloadProgress"));
	}

	/// <summary>The player leaves his catapult with G beside a crewed ballista nearer to him; once the ballista is
	/// destroyed, the catapult (within 5 m) is offered.</summary>
	[Fact]
	public void aDestroyedEngineNearerThanAFreeOneLeavesItOffered()
	{
		CustomBattleData level = BattleTests.level(BattleTests.at(-2, 150, 150), BattleTests.at(BattleTests.id("Swordsman", true), 150, 290), BattleTests.at(BattleTests.id("Ballista", false), 153.5f, 150));
		level.spectateOnly = false;
		level.weaponPrefabIndex = 1; // Catapult
		Session s = BattleTests.start(BattleTests.bundle("Siege", level));
		s.run("wait 2", "key G", "frames 2");
		Assert.DoesNotContain(s.run("show"), l => l.Contains("SiegeNoticeText"));
		UnityEngine.Object.Destroy(GameObject.Find("Ballista_Ally(Clone)"));
		s.run("frames 2");
		Assert.Contains(s.run("show"), l => l.EndsWith("SiegeNoticeText [Text] \"Press G to use Catapult\""));
	}

	/// <summary>A second click on the catapult while its arm still swings (about 14 frames) fires nothing more and
	/// throws nothing: one stone flies.</summary>
	[Fact]
	public void aSecondClickDuringTheCatapultSwingFiresNothingMore()
	{
		CustomBattleData level = BattleTests.level(BattleTests.at(-2, 150, 150), BattleTests.at(BattleTests.id("Swordsman", true), 150, 250));
		level.spectateOnly = false;
		level.weaponPrefabIndex = 1;
		var lines = BattleTests.play(BattleTests.bundle("Siege", level), "wait 5.6", "button 0", "frames 4", "button 0", "frames 30", "world");
		Assert.DoesNotContain(lines, l => l.Contains("Exception"));
		Assert.Single(lines, l => l.StartsWith("  Stone(Clone) "));
	}
}
