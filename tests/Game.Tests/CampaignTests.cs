/*
 * Drives the campaign through scripted input and asserts on the scene, the shown UI text and the
 * saved progress kept under the key "CLI". `CampaignTests` seeds a progress count and checks which
 * map nodes unlock, which nodes show a preview and which level the Play button loads.
 * `CampaignLevelTests` fights through levels with a `Session` and checks the win and death panels,
 * whether progress is saved, and the return to the map. Tests that touch the static
 * `CampaignEndGamePanel.lastPlayedLevelIndex` reset it to -1 before running, and some reset it
 * again after.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CampaignTests
{
	// Screen points of the map's nodes 1..3 (flags 4 m apart, seen by the map camera).
	const string node1 = "mouse 655 511", node2 = "mouse 960 511", node3 = "mouse 1265 511";

	/// <summary>A data folder whose saved campaign progress (CLI) is the given level count, as the game saves it.</summary>
	static string dataWithProgress(int completed)
	{
		// The loading scene runs in the fresh folder first, and only then is the progress written.
		string data = TestHost.newDataFolder();
		TestHost.runIn(data, "LoadingScene");
		PlayerPrefs.SetInt("CLI", completed);
		// This index is static, so it is shared across tests; resetting it keeps a level played by
		// an earlier test from carrying into this map.
		CampaignEndGamePanel.lastPlayedLevelIndex = -1;
		return data;
	}

	/// <summary>
	/// Returns the name of the shared material on a node's flag, which the assertions read as
	/// Unlocked, Current or Locked.
	/// </summary>
	static string material(int node)
	{
		return GameObject.Find("LevelNode_" + node + "/Flag").GetComponent<SkinnedMeshRenderer>().sharedMaterial.name;
	}

	[Fact]
	public void mapUnlocksByProgressPreviewsAndPlaysTheChosenLevel()
	{
		// With progress 1, the third node is clicked first and the second node after it, with a
		// `show` after each click.
		var lines = TestHost.runIn(dataWithProgress(1), "LoadingScene", "click GameModeButton", "click CampaignButton",
			node3, "button 0", "show", node2, "button 0", "show");
		// A count of 1 marks node 1 completed, node 2 current and node 3 locked.
		Assert.Equal(new[] { "Unlocked", "Current", "Locked" }, new[] { material(1), material(2), material(3) });
		// These two scene lines bound the output that follows the click on the locked third node.
		// That output must hold no chapter preview, while the output after the second node's click
		// must.
		int first = lines.IndexOf("scene: CampaignLevelSelection"), second = lines.LastIndexOf("scene: CampaignLevelSelection");
		Assert.DoesNotContain(lines.Skip(first).Take(second - first), l => l.Contains("ChapterText"));
		Assert.Contains(lines.Skip(second), l => l.EndsWith("ChapterText [Text] \"CHAPTER 1\""));
		Assert.Contains(lines.Skip(second), l => l.EndsWith("LevelNameText [Text] \"THE ARCHERS\""));
		Assert.DoesNotContain(lines.Skip(second), l => l.Contains("BackToMenuButton"));
		// A fresh run loads the map scene directly. The mouse moves off the nodes before Play is
		// clicked.
		TestHost.runIn(dataWithProgress(1), "CampaignLevelSelection", node2, "button 0", "mouse 960 1000", "click PlayButton");
		Assert.Equal("CampaignLevel_2", SceneManager.GetActiveScene().name);
		Assert.Equal("Long Sword", CampaignLevelData.weaponPrefab.name);
		Assert.Null(CampaignLevelData.shieldPrefab);
	}
}

public class CampaignLevelTests
{
	[Fact]
	public void levelKeyOpensTheGateTargetWinsAndNextLevelReturnsToTheMap()
	{
		CampaignEndGamePanel.lastPlayedLevelIndex = -1;
		Session s = new Session("LoadingScene");
		// Plays the first node, which is level 1.
		s.run("click GameModeButton", "click CampaignButton", "mouse 655 511", "button 0", "mouse 960 1000", "click PlayButton", "frames 3", "mouse 960 540");
		GameObject player = GameObject.Find("Character");
		Assert.Equal("Long Sword(Clone)", player.GetComponent<CharacterMovementController>().currentWeapon.name);
		// Fought on through the guards until the result shows or the player falls.
		s.fight(() => s.run("world").Any(l => l.StartsWith("  Character (") && l.Contains("health 0")) || s.run("show").Any(l => l.Contains("ResultText [Text] \"Y")));
		// `lines` refers to the session's list, so the later `show` lines are checked through this
		// same reference.
		List<string> lines = s.lines;
		Assert.Contains(lines, l => l.EndsWith("KeyNotice/KeyNoticeText [Text] \"You picked up the key!\""));
		Assert.NotNull(player.GetComponent<KeyOwner>());
		Assert.DoesNotContain(Object.FindObjectsOfType<Unit>(), u => u.unitType == Unit.UnitType.Red);
		// The door leaf must have turned to 275 degrees on y, and the player must have passed
		// beyond z = 20, which means the player went through the gate.
		Assert.Equal(275f, GameObject.Find("CampaignWall/Door1/Leaf").transform.eulerAngles.y, 0);
		Assert.True(player.transform.position.z > 20f);
		Assert.Contains(lines, l => l.EndsWith("ResultText [Text] \"You won\""));
		// Winning level 1 raises the progress from 0 to 1, so node 2 becomes current.
		Assert.Equal(1, PlayerPrefs.GetInt("CLI"));
		s.run("click NextLevelButton", "show");
		Assert.Equal("CampaignLevelSelection", SceneManager.GetActiveScene().name);
		Assert.Contains(lines, l => l.EndsWith("LevelNameText [Text] \"THE ARCHERS\""));
		Assert.Equal("Current", GameObject.Find("LevelNode_2/Flag").GetComponent<SkinnedMeshRenderer>().sharedMaterial.name);
		CampaignEndGamePanel.lastPlayedLevelIndex = -1;
	}

	[Fact]
	public void deathShowsADeathMessageAndNoNextLevel()
	{
		// No input is sent in level 1, and after 16 seconds the player's death panel is expected.
		var lines = TestHost.runIn(TestHost.newDataFolder(), "CampaignLevel_1", "wait 16", "show");
		Assert.Contains(lines, l => EndGamePanel.deathMessages.Any(m => l.EndsWith("ResultText [Text] \"" + m + "\"")));
		Assert.Contains(lines, l => l.EndsWith("NextLevelButton [Button, disabled] \"Next level\""));
		// A death leaves the progress at 0.
		Assert.Equal(0, PlayerPrefs.GetInt("CLI"));
	}

	[Fact]
	public void nextLevelAfterTheLastLevelReturnsToTheMap()
	{
		CampaignEndGamePanel.lastPlayedLevelIndex = -1;
		Session s = new Session("LoadingScene");
		// With progress 2, the third node is open.
		PlayerPrefs.SetInt("CLI", 2);
		s.run("click GameModeButton", "click CampaignButton", "mouse 1265 511", "button 0", "mouse 960 1000", "click PlayButton", "frames 3", "mouse 960 540");
		Assert.Equal("CampaignLevel_3", SceneManager.GetActiveScene().name);
		s.fight(() => s.run("world").Any(l => l.StartsWith("  Character (") && l.Contains("health 0")) || s.run("show").Any(l => l.Contains("ResultText [Text] \"Y")));
		Assert.Contains(s.lines, l => l.EndsWith("ResultText [Text] \"You won\""));
		List<string> lines = s.run("click NextLevelButton", "show");
		Assert.Equal("CampaignLevelSelection", SceneManager.GetActiveScene().name);
		Assert.DoesNotContain(lines, l => l.Contains("Exception"));
		// After the last level, Next level must still land on the map without an exception.
		Assert.Contains(lines, l => l.EndsWith("BackToMenuButton [Button] \"Back to menu\""));
		CampaignEndGamePanel.lastPlayedLevelIndex = -1;
	}
}
