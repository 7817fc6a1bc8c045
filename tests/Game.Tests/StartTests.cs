/*
 * Checks through TestHost that starting the game opens the main menu with its version text and
 * lasting objects, and seeds default camera pose values in PlayerPrefs that a later start leaves
 * alone.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	[Fact]
	public void startLoadsMainMenuWithVersionAndSeedsCameraPose()
	{
		var lines = TestHost.run("show");
		Assert.Contains("scene: MainMenu", lines);
		Assert.Contains(lines, l => l.Contains("[Text] \"Version:\\nFull Release 1\""));
		Assert.DoesNotContain(lines, l => l.Contains("GameModeSelectionPanel/"));
		Assert.DoesNotContain(lines, l => l.Contains("ReleaseText"));
		Assert.NotNull(GameObject.Find("AmbientMusic"));
		Assert.NotNull(GameObject.Find("SceneTimeFix"));
		Assert.NotNull(GameObject.Find("ScreenshotController"));
		// The last argument compares to 3 decimal places, so stored floats need only round to
		// these values.
		Assert.Equal(4.19f, PlayerPrefs.GetFloat("cameraPosX"), 3);
		Assert.Equal(3.91f, PlayerPrefs.GetFloat("cameraPosY"), 3);
		Assert.Equal(0f, PlayerPrefs.GetFloat("cameraPosZ"), 3);
		Assert.Equal(25f, PlayerPrefs.GetFloat("cameraRotX"), 3);
		Assert.Equal(270f, PlayerPrefs.GetFloat("cameraRotY"), 3);
		Assert.Equal(0f, PlayerPrefs.GetFloat("cameraRotZ"), 3);
	}

	[Fact]
	public void savedCameraKeyKeepsItsValue()
	{
		string data = TestHost.newDataFolder();
		// The first start in this folder seeds the defaults, which the next line then overwrites.
		TestHost.runIn(data, "LoadingScene");
		PlayerPrefs.SetFloat("cameraPosX", 1.5f);
		// The second start reuses the same data folder, so it must keep the 1.5 rather than seed
		// 4.19 again.
		TestHost.runIn(data, "LoadingScene");
		Assert.Equal(1.5f, PlayerPrefs.GetFloat("cameraPosX"), 3);
	}
}
