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
	}
}
