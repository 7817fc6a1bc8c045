using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CampaignTests
{
	// Screen points of the map's nodes 1..3 (flags 4 m apart, seen by the map camera).
	const string node1 = "mouse 655 511", node2 = "mouse 960 511", node3 = "mouse 1265 511";

	static string dataWithProgress(int completed)
	{
		string data = TestHost.newDataFolder();
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.txt"), "CLI\ti" + completed + "\n");
		CampaignEndGamePanel.lastPlayedLevelIndex = -1;
		return data;
	}

	static string material(int node)
	{
		return GameObject.Find("LevelNode_" + node + "/Flag").GetComponent<SkinnedMeshRenderer>().sharedMaterial.name;
	}

	[Fact]
	public void mapUnlocksByProgressPreviewsAndPlaysTheChosenLevel()
	{
		var lines = TestHost.runIn(dataWithProgress(1), "LoadingScene", "click GameModeButton", "click CampaignButton",
			node3, "button 0", "show", node2, "button 0", "show");
		Assert.Equal(new[] { "Unlocked", "Current", "Locked" }, new[] { material(1), material(2), material(3) });
		int first = lines.IndexOf("scene: CampaignLevelSelection"), second = lines.LastIndexOf("scene: CampaignLevelSelection");
		Assert.DoesNotContain(lines.Skip(first).Take(second - first), l => l.Contains("ChapterText"));
		Assert.Contains(lines.Skip(second), l => l.EndsWith("ChapterText [Text] \"CHAPTER 1\""));
		Assert.Contains(lines.Skip(second), l => l.EndsWith("LevelNameText [Text] \"THE ARCHERS\""));
		Assert.DoesNotContain(lines.Skip(second), l => l.Contains("BackToMenuButton"));
		TestHost.runIn(dataWithProgress(1), "CampaignLevelSelection", node2, "button 0", "mouse 960 1000", "click PlayButton");
		Assert.Equal("CampaignLevel_2", SceneManager.GetActiveScene().name);
		Assert.Equal("Long Sword", CampaignLevelData.weaponPrefab.name);
		Assert.Null(CampaignLevelData.shieldPrefab);
	}
}

public class CampaignLevelTests
{
	/// <summary>Position (x, z) of a `world` line.</summary>
	static Vector3 position(string worldLine)
	{
		int start = worldLine.IndexOf(" (") + 2;
		string[] xyz = worldLine.Substring(start, worldLine.IndexOf(')', start) - start).Split(',');
		return new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), 0f, float.Parse(xyz[2], CultureInfo.InvariantCulture));
	}

	[Fact]
	public void levelKeyOpensTheGateTargetWinsAndNextLevelReturnsToTheMap()
	{
		var lines = new List<string>();
		GameHost host = new GameHost(lines.Add);
		CampaignEndGamePanel.lastPlayedLevelIndex = -1;
		host.start("LoadingScene", TestHost.newDataFolder());
		foreach (string c in new[] { "click GameModeButton", "click CampaignButton", "mouse 655 511", "button 0", "mouse 960 1000", "click PlayButton", "frames 3", "mouse 960 540" })
		{
			host.execute(c);
		}
		GameObject player = GameObject.Find("Character");
		Assert.Equal("Long Sword(Clone)", player.GetComponent<CharacterMovementController>().currentWeapon.name);
		// Fought as at the keyboard: walk on (W) while no guard is within 4 m, stand while one is, and swing (LMB)
		// when it is within 2.6 m, once per 0.6 s swing; until the result shows or the player falls.
		bool walking = false, over = false;
		int sinceSwing = 6;
		for (int i = 0; i < 300 && !over; i++)
		{
			int from = lines.Count;
			host.execute("world");
			List<string> world = lines.Skip(from).ToList();
			string me = world.First(l => l.StartsWith("  Character ("));
			float nearest = world.Where(l => l.Contains(" Red ")).Select(l => Vector3.Distance(position(l), position(me))).DefaultIfEmpty(99f).Min();
			if (walking != nearest > 4f)
			{
				walking = !walking;
				host.execute(walking ? "key W down" : "key W up");
			}
			if (nearest <= 2.6f && sinceSwing >= 6)
			{
				host.execute("button 0");
				sinceSwing = 0;
			}
			host.execute("frames 6");
			sinceSwing++;
			from = lines.Count;
			host.execute("show");
			over = me.Contains("health 0") || lines.Skip(from).Any(l => l.Contains("ResultText [Text] \"Y"));
		}
		host.execute("key W up");
		Assert.Contains(lines, l => l.EndsWith("KeyNotice/KeyNoticeText [Text] \"You picked up the key!\""));
		Assert.NotNull(player.GetComponent<KeyOwner>());
		Assert.DoesNotContain(Object.FindObjectsOfType<Unit>(), u => u.unitType == Unit.UnitType.Red);
		Assert.Equal(275f, GameObject.Find("CampaignWall/Door1/Leaf").transform.eulerAngles.y, 0);
		Assert.True(player.transform.position.z > 20f);
		Assert.Contains(lines, l => l.EndsWith("ResultText [Text] \"You won\""));
		Assert.Equal(1, PlayerPrefs.GetInt("CLI"));
		host.execute("click NextLevelButton");
		host.execute("show");
		Assert.Equal("CampaignLevelSelection", SceneManager.GetActiveScene().name);
		Assert.Contains(lines, l => l.EndsWith("LevelNameText [Text] \"THE ARCHERS\""));
		Assert.Equal("Current", GameObject.Find("LevelNode_2/Flag").GetComponent<SkinnedMeshRenderer>().sharedMaterial.name);
		CampaignEndGamePanel.lastPlayedLevelIndex = -1;
	}

	[Fact]
	public void deathShowsADeathMessageAndNoNextLevel()
	{
		var lines = TestHost.runIn(TestHost.newDataFolder(), "CampaignLevel_1", "wait 16", "show");
		Assert.Contains(lines, l => EndGamePanel.deathMessages.Any(m => l.EndsWith("ResultText [Text] \"" + m + "\"")));
		Assert.Contains(lines, l => l.EndsWith("NextLevelButton [Button, disabled] \"Next level\""));
		Assert.Equal(0, PlayerPrefs.GetInt("CLI"));
	}
}
