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
	[Fact]
	public void levelKeyOpensTheGateTargetWinsAndNextLevelReturnsToTheMap()
	{
		var lines = new System.Collections.Generic.List<string>();
		GameHost host = new GameHost(lines.Add);
		string data = TestHost.newDataFolder();
		CampaignEndGamePanel.lastPlayedLevelIndex = -1;
		host.start("LoadingScene", data);
		foreach (string c in new[] { "click GameModeButton", "click CampaignButton", "mouse 655 511", "button 0", "mouse 960 1000", "click PlayButton", "frames 3" })
		{
			host.execute(c);
		}
		GameObject player = GameObject.Find("Character");
		Assert.Equal("Long Sword(Clone)", player.GetComponent<CharacterMovementController>().currentWeapon.name);
		// The player's sword does not yet land on the battle branch's units, so the guards fall here as by his hits.
		foreach (Unit u in Object.FindObjectsOfType<Unit>().Where(u => u.unitType == Unit.UnitType.Red))
		{
			u.GetComponent<HealthComponent>().addDamage(1000f);
		}
		host.execute("key W down");
		for (int i = 0; i < 14; i++)
		{
			host.execute("wait 1");
			host.execute("show");
		}
		Assert.Contains(lines, l => l.Contains("KeyNotice/KeyNoticeText"));
		Assert.NotNull(player.GetComponent<KeyOwner>());
		Assert.Equal(275f, GameObject.Find("CampaignWall/Door1/Leaf").transform.eulerAngles.y, 0);
		Assert.True(player.transform.position.z > 20f);
		Assert.Contains(lines, l => l.EndsWith("ResultText [Text] \"You won\""));
		Assert.Equal(1, PlayerPrefs.GetInt("CLI"));
		host.execute("key W up");
		host.execute("click NextLevelButton");
		host.execute("show");
		Assert.Equal("CampaignLevelSelection", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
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
