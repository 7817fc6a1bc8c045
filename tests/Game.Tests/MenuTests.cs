/*
 * Drives the main menu, the settings and equipment panels, and the camera and sound controls
 * through TestHost commands. Each test asserts on the printed "show" and "world" lines and on live
 * scene objects. Settings and PlayerPrefs outlive a run, so the tests that change them give them a
 * fresh data folder or set the static Settings values back before ending.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// LastIndexOf returns -1 when from is missing, and Skip(-1) skips nothing, so the whole output
	/// is searched in that case.
	/// </summary>
	static bool shown(System.Collections.Generic.List<string> lines, string from, string element)
	{
		int start = lines.LastIndexOf(from);
		return lines.Skip(start).Any(l => l.Contains(element));
	}

	[Fact]
	public void menuNavigationOpensOnePanelAtATimeAndLoadsScenes()
	{
		var lines = TestHost.run("click GameModeButton", "click ConquestModeButton", "click KingOfTheHillModeButton",
			"click MultiplayerButton", "show", "click MultiplayerButton", "click CreditsButton", "click WebsiteButton", "show");
		// Opening King of the Hill after Conquest must leave only the newer panel active.
		Assert.False(GameObject.Find("Canvas").transform.Find("ConquestPanel").gameObject.activeSelf);
		Assert.True(GameObject.Find("Canvas").transform.Find("KingOfTheHillPanel").gameObject.activeSelf);
		int first = lines.IndexOf("scene: MainMenu");
		// The first show comes after the first Multiplayer click. The span ends at the URL line,
		// so it covers only that first show.
		Assert.Contains(lines.Skip(first).TakeWhile(l => l != "OpenURL: https://www.example.com"), l => l.Contains("MultiplayerPanel/MultiplayerText"));
		// The last show comes after the second Multiplayer click and the Credits click, so no line
		// under MultiplayerPanel may remain in it.
		Assert.False(shown(lines, "scene: MainMenu", "MultiplayerPanel/"));
		Assert.True(shown(lines, "scene: MainMenu", "CreditsPanel/CreditsText"));
		Assert.Contains("OpenURL: https://www.example.com", lines);

		lines = TestHost.run("click GameModeButton", "click EndlessArena2Button", "frames 2");
		Assert.Equal("EndlessArena_Medium", SceneManager.GetActiveScene().name);
		TestHost.run();
		Object.FindObjectOfType<MainMenu>().loadEndlessGame(4);
		// loadEndlessGame(4) must leave MainMenu active after a frame.
		Engine.frame();
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

		TestHost.run("click GameModeButton", "click CampaignButton", "frames 2");
		Assert.Equal("CampaignLevelSelection", SceneManager.GetActiveScene().name);
		TestHost.run("click GameModeButton", "click CustomBattleButton", "frames 2");
		Assert.Equal("CustomBattleEditor", SceneManager.GetActiveScene().name);
		lines = TestHost.run("click QuitButton", "show");
		Assert.Contains("Application quit", lines);
		// After Quit, the trailing show prints no MainMenu scene header.
		Assert.DoesNotContain("scene: MainMenu", lines);
	}

	[Fact]
	public void settingsAreSavedAndRestoredOnTheNextStart()
	{
		string data = TestHost.newDataFolder();
		TestHost.runIn(data, "LoadingScene", "click SettingsButton", "set MusicToggle off", "set BloodToggle off", "set SoundEffectVolumeSlider 0.25", "set MouseSensitivitySlider 8");
		Assert.False(Settings.music);
		Assert.Equal(0.25f, Settings.soundEffectVolume);
		// The static values are overwritten before the restart, so what the second run shows can
		// only come from what the first run saved.
		Settings.music = true;
		Settings.blood = true;
		Settings.soundEffectVolume = 1f;
		Settings.mouseSensitivity = 5f;
		var lines = TestHost.runIn(data, "LoadingScene", "show");
		Assert.Contains(lines, l => l.EndsWith("MusicToggle [Toggle] off"));
		// The slider value 0.25 is shown as "25%" and the sensitivity 8 as "8".
		Assert.Contains(lines, l => l.EndsWith("SoundEffectVolumeText [Text] \"25%\""));
		Assert.Contains(lines, l => l.EndsWith("MouseSensitivityText [Text] \"8\""));
		Assert.False(Settings.music);
		Assert.False(Settings.blood);
		// Dismemberment was never touched, so it keeps its true value.
		Assert.True(Settings.dismemberment);
		Assert.Equal(8f, Settings.mouseSensitivity);
		Assert.False(GameObject.Find("AmbientMusic").GetComponent<AudioSource>().isPlaying);
		// Settings are static and shared with the other tests, so they are set back before the
		// test ends.
		Settings.music = Settings.blood = true;
		Settings.soundEffectVolume = 1f;
		Settings.mouseSensitivity = 5f;
	}

	[Fact]
	public void cameraButtonsRepeatWhileHeldAndSaveThePose()
	{
		string data = TestHost.newDataFolder();
		TestHost.runIn(data, "LoadingScene", "hover CameraUpButton", "button 0 down", "wait 0.5", "button 0 up", "hover CameraRotateDownButton", "button 0 down", "frames 9", "button 0 up");
		// Compared with the restored pose checked at the end (3.91 and 25), half a second of Up
		// raises Y by about 0.24–0.39. Nine frames of RotateDown add about 1°.
		Assert.InRange(PlayerPrefs.GetFloat("cameraPosY"), 4.15f, 4.3f);
		Assert.InRange(PlayerPrefs.GetFloat("cameraRotX"), 25.9f, 26.1f);
		Transform cam = GameObject.Find("CameraRig/Main Camera").transform;
		Assert.Equal(PlayerPrefs.GetFloat("cameraPosY"), cam.localPosition.y, 3);
		float savedY = PlayerPrefs.GetFloat("cameraPosY");
		// The arena is loaded in the same data folder, so its camera, parented to Character, must
		// start at the saved height.
		TestHost.runIn(data, "EndlessArena_Light", "frames 2");
		Assert.Equal(savedY, Camera.main.transform.localPosition.y, 3);
		Assert.Same(GameObject.Find("Character").transform, Camera.main.transform.parent);
		TestHost.run("click CameraRestoreButton");
		Assert.Equal(3.91f, PlayerPrefs.GetFloat("cameraPosY"), 3);
		Assert.Equal(25f, PlayerPrefs.GetFloat("cameraRotX"), 3);
	}

	[Fact]
	public void musicPlaysFollowsVolumeAndStopsWhenSwitchedOff()
	{
		TestHost.run("frames 2");
		AudioSource music = GameObject.Find("AmbientMusic").GetComponent<AudioSource>();
		Assert.True(music.isPlaying);
		Assert.NotNull(music.clip);
		Settings.musicVolume = 0.3f;
		// Volume changes reach the AudioSource within a single frame.
		Engine.frame();
		Assert.Equal(0.3f, music.volume, 3);
		Settings.music = false;
		Engine.frame();
		Assert.False(music.isPlaying);
		Settings.music = true;
		Settings.musicVolume = 1f;
		// Six times sixty frames pass with music back on, and it must be playing afterwards.
		for (int i = 0; i < 6 * 60; i++)
		{
			Engine.frame();
		}
		Assert.True(music.isPlaying);
	}

	[Fact]
	public void soundEffectsMakeAPositionalSourceOnlyWhileSwitchedOn()
	{
		string data = TestHost.newDataFolder();
		TestHost.runIn(data, "LoadingScene", "click SettingsButton", "set SoundEffectsToggle off");
		SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Kill, new Vector3(1f, 2f, 3f));
		// With effects off, playSoundEffect must not create any object named AudioSource.
		Assert.DoesNotContain(Engine.liveObjects(), o => o.name == "AudioSource");
		TestHost.runIn(data, "LoadingScene", "click SettingsButton", "set SoundEffectsToggle on", "set SoundEffectVolumeSlider 0.5");
		SoundEffectController.playSoundEffect(SoundEffectController.EffectType.Kill, new Vector3(1f, 2f, 3f));
		AudioSource effect = GameObject.Find("AudioSource").GetComponent<AudioSource>();
		Assert.True(effect.isPlaying);
		Assert.Equal(0.5f, effect.volume, 3);
		Assert.Equal(new Vector3(1f, 2f, 3f), effect.transform.position);
		// The one-shot source removes itself within 70 frames.
		for (int i = 0; i < 70; i++)
		{
			Engine.frame();
		}
		Assert.Null(GameObject.Find("AudioSource"));
		// Only the volume is set back here; the toggle was already switched on again above.
		Settings.soundEffectVolume = 1f;
	}
}

public class EquipmentTests
{
	[Fact]
	public void equipmentPicksShowTheirNamesAndReachTheMatchPlayer()
	{
		// The menu's panel offers no siege weapon (Conquest and King of the Hill take none): its Siege option does nothing.
		var lines = TestHost.run("click EquipmentButton", "show", "click MiddleSideOption", "show", "click LeftSideOption", "show", "click WeaponUpButton", "click ShieldDownButton", "click ArmPlateToggle", "click RightSideOption", "show");
		// Splits the output into one group per show, each group starting after its scene header.
		// Lines before the first header are dropped, so shows[k] is the k-th show.
		var shows = new System.Collections.Generic.List<System.Collections.Generic.List<string>>();
		foreach (string l in lines)
		{
			if (l.StartsWith("scene: "))
			{
				shows.Add(new System.Collections.Generic.List<string>());
			}
			else if (shows.Count > 0)
			{
				shows[shows.Count - 1].Add(l);
			}
		}
		Assert.Contains("  Canvas/EquipmentPanel/WeaponText [Text] \"Weapon\\n(Sword)\"", shows[0]);
		Assert.Contains("  Canvas/EquipmentPanel/WeaponText [Text] \"Weapon\\n(Bow)\"", shows[1]);
		// With the bow picked, the shield text is hidden.
		Assert.DoesNotContain(shows[1], l => l.Contains("ShieldText"));
		Assert.Contains("  Canvas/EquipmentPanel/ShieldText [Text] \"Shield\\n(Shield3)\"", shows[2]);
		Assert.Contains("  Canvas/EquipmentPanel/WeaponText [Text] \"Weapon\\n(Long Sword)\"", shows[3]);
		Assert.Contains("  Canvas/EquipmentPanel/ShieldText [Text] \"Shield\\n(None)\"", shows[3]);
		EquipmentPanel panel = Object.FindObjectOfType<EquipmentPanel>();
		Assert.True(panel.useArmPlate);

		// A fresh panel with one WeaponUp click must hand a long sword to the player in the King
		// of the Hill match.
		TestHost.run("click EquipmentButton", "click WeaponUpButton", "click EquipmentCloseButton", "click GameModeButton", "click KingOfTheHillModeButton", "click KingOfTheHillPlayButton", "frames 5");
		Assert.Equal("KingOfTheHill", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Weapon held = GameObject.Find("Character(Clone)").GetComponentInChildren<Weapon>();
		Assert.Equal("LongSword(Clone)", held.name);
	}
}
