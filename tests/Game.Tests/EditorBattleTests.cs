/*
 * Exercises the custom battle editor as a player would, by typing commands into a `Session` that
 * opens on the "CustomBattleEditor" scene. Each test builds units, terrain or special objects,
 * then asserts on the scene objects and on the text of the last `show` output. `shown` picks the
 * UI line to check, and `at` turns world positions into mouse commands for clicks and box
 * selections. `battle` plays the setup, waits for Start while time is frozen, and then polls until
 * a result is shown. xUnit creates a new class instance for each test, so each test begins with
 * its own session.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The editor's terrain, special objects, selection and battles, typed as a player would.</summary>
public class EditorBattleTests
{
	/// <summary>
	/// Created when the class is constructed, so each test gets a new editor scene.
	/// </summary>
	readonly Session session = new Session("CustomBattleEditor");

	List<string> run(params string[] commands)
	{
		return session.run(commands);
	}

	/// <summary>The last `show` line for a UI path's end, e.g. "RedUnitsText [Text] \"3\"".</summary>
	string shown(string name)
	{
		// Returns null when no line matches, and `battle` relies on that to keep polling. `Trim`
		// removes the tree indent.
		return run("show").LastOrDefault(l => l.Contains("/" + name + " ["))?.Trim();
	}

	static string at(Vector3 p)
	{
		// The invariant culture keeps a dot as the decimal separator in any locale. The screen
		// depth z is dropped.
		return "mouse " + p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
	}

	static CustomBattleEditorUnit[] units(Unit.UnitType side)
	{
		// Only non-player units on the given side are returned, in the order `FindObjectsOfType`
		// gives them.
		return Object.FindObjectsOfType<CustomBattleEditorUnit>().Where(u => u.unitType == side && !u.isPlayer).ToArray();
	}

	/// <summary>Heights of the terrain mesh and where its children stand.</summary>
	static string layout()
	{
		GameObject t = GameObject.Find("Terrain");
		// Builds a fingerprint: the sum of the vertex heights to three decimals, followed by each
		// child's name and position. Two equal strings mean the same heights and the same placed
		// objects.
		return t.GetComponent<MeshFilter>().mesh.vertices.Sum(v => v.y).ToString("0.000") + string.Join(";",
			t.GetComponentsInChildren<Transform>().Select(c => c.name + c.position));
	}

	[Fact]
	public void terrainFollowsSeedTypeAndToggles()
	{
		run("set TreesToggle on");
		string trees = layout();
		run("set RocksToggle on");
		Assert.NotEqual(trees, layout());
		// Turning rocks off again must restore the exact layout that trees alone gave, for the
		// same seed.
		run("set RocksToggle off");
		Assert.Equal(trees, layout());
		run("set WeatherToggle on", "set TerrainTypeDropdown Snow");
		Assert.NotNull(GameObject.Find("Terrain/Snow(Clone)"));
		// Exactly one mesh collider may exist after the snow weather is added.
		Assert.Single(Object.FindObjectsOfType<MeshCollider>());
		run("set WeatherToggle off", "set TerrainTypeDropdown Grassland", "click NewSeedButton");
		Assert.NotEqual(trees, layout());
		// Each triangle joins neighbouring rows: none wraps from a column's last row to the next column's first.
		Mesh mesh = GameObject.Find("Terrain").GetComponent<MeshFilter>().mesh;
		Vector3[] v = mesh.vertices;
		int[] tri = mesh.triangles;
		// Checks the first two vertices of each triangle. If their z values differ by more than 1,
		// that triangle wraps between columns.
		Assert.DoesNotContain(Enumerable.Range(0, tri.Length / 3), i => Mathf.Abs(v[tri[3 * i]].z - v[tri[3 * i + 1]].z) > 1);
	}

	[Fact]
	public void specialObjectsAndGearReachTheBattle()
	{
		run("set SpectateOnlyToggle on", "click PlacePlayerButton");
		Assert.EndsWith("\"You cannot place a playable unit in spectate only mode!\"", shown("MessageText"));
		run("set SpectateOnlyToggle off", "click PlaceTargetButton");
		Assert.EndsWith("\"You cannot place a target object in this gamemode!\"", shown("MessageText"));
		// The helmet and both leg plates are chosen, which gives 3 armor pieces. Gamemode 1
		// accepts a target, and the target is placed 15 pixels right of the player.
		run("click EquipmentButton", "click MiddleSideOption", "set HelmetToggle on", "set LegPlateToggle on", "click EquipmentCloseButton", "set GamemodeDropdown 1",
			"click PlacePlayerButton", "mouse 960 540", "button 0", "click PlaceTargetButton", "mouse 975 540", "button 0", "wait 0.6");
		GameObject player = Object.FindObjectsOfType<CustomBattleEditorUnit>().Single(u => u.isPlayer).gameObject;
		Assert.Equal(3, player.GetComponentsInChildren<Armor>().Length);
		run("click PlayButton", "frames 3", "click StartButton", "frames 5");
		// The sorted armor names on the battle character must match the editor's choice.
		Assert.Equal(new[] { "Helmet(Clone)", "LeftLegPlate(Clone)", "RightLegPlate(Clone)" }, Object.FindObjectOfType<CharacterMovementController>().GetComponentsInChildren<Armor>().Select(a => a.name).OrderBy(n => n));
		Assert.EndsWith("\"You won!\"", shown("ResultText"));
		run("click ReturnToEditorButton", "frames 3", "click PlaceKingButton", "mouse 900 500", "button 0", "frames 2");
		// Placing a king adds one custom object with id -1 and one red editor unit with id -4.
		Assert.Single(Object.FindObjectsOfType<CustomBattleCustomObject>(), o => o.id == -1);
		Assert.Single(Object.FindObjectsOfType<CustomBattleEditorUnit>(), o => o.id == -4 && o.unitType == Unit.UnitType.Red);
		Assert.EndsWith("\"Warning! You are trying to spectate a siege battle. This is possible but not recommended\"", shown("MessageText"));
	}

	[Fact]
	public void selectRotateSwapDeleteUndoAndGuard()
	{
		run("hover RedTroop1");
		Assert.StartsWith("Canvas/Tooltip/TooltipText [Text] \"<i>A light swordsman.</i>", shown("TooltipText"));
		// Three red troops are placed in one click, and Escape leaves placing mode.
		run("set TroopAmountSlider 3", "click RedTroop1", "mouse 900 500", "button 0", "key Escape", "frames 2");
		CustomBattleEditorUnit[] red = units(Unit.UnitType.Red);
		float yaw = red[0].transform.eulerAngles.y;
		Vector3[] screen = red.Select(u => Camera.main.WorldToScreenPoint(u.transform.position)).ToArray();
		// Drags a box from 30 pixels beyond the smallest screen corner of the units to 30 pixels
		// beyond the largest, which selects all three.
		run(at(screen.Aggregate(Vector3.Min) - Vector3.one * 30f), "button 0 down", at(screen.Aggregate(Vector3.Max) + Vector3.one * 30f), "button 0 up", "frames 1", "click Rotate90Button");
		// Rotation wraps at 360 degrees, so a yaw of 300 becomes 30.
		Assert.Equal((yaw + 90f) % 360f, red[0].transform.eulerAngles.y, 1);
		run("click SwapFactionButton", "frames 2");
		Assert.EndsWith("\"3\"", shown("BlueUnitsText"));
		Assert.EndsWith("\"0\"", shown("RedUnitsText"));
		CustomBattleEditorUnit blue = units(Unit.UnitType.Blue)[0];
		// Clicks one unit above the blue unit's origin to select only that unit, then changes its
		// behaviour toggles.
		run(at(Camera.main.WorldToScreenPoint(blue.transform.position + Vector3.up)), "button 0", "set DefaultBehaviourToggle off", "set GuardModeToggle on", "set HalfRangeToggle on");
		Assert.True(blue.guardMode && blue.halfRange && !blue.defaultBehaviour);
		run("key Delete", "frames 2");
		Assert.EndsWith("\"2\"", shown("BlueUnitsText"));
		// Revert undoes the delete, so the blue count returns from 2 to 3.
		run("click RevertButton", "frames 2");
		Assert.EndsWith("\"3\"", shown("BlueUnitsText"));
	}

	[Fact]
	public void playChecksPerGameMode()
	{
		// The checks run in this order: target, then spectate mode, then player.
		run("set GamemodeDropdown 1", "click PlayButton");
		Assert.EndsWith("\"You have to place a target object in settings flyout to play this gamemode\"", shown("MessageText"));
		run("click PlaceTargetButton", "mouse 960 540", "button 0", "set SpectateOnlyToggle on", "click PlayButton");
		Assert.EndsWith("\"You cannot play this gamemode in spectate only mode\"", shown("MessageText"));
		run("set SpectateOnlyToggle off", "click PlayButton");
		Assert.EndsWith("\"You have to place a player to play this gamemode\"", shown("MessageText"));
		run("set GamemodeDropdown 2");
		// Switching to gamemode 2 removes the target placed for gamemode 1.
		Assert.Empty(Object.FindObjectsOfType<CustomBattleCustomObject>());
		run("click PlayButton", "frames 3");
		Assert.EndsWith("\"You have to place a king in settings flyout to play this gamemode\"", shown("MessageText"));
		// A failed check keeps the editor scene open.
		Assert.Equal("CustomBattleEditor", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	/// <summary>Plays: the battle waits, time frozen, for Start, then runs until the end panel shows its text.</summary>
	string battle()
	{
		run("click PlayButton", "frames 3", "wait 1");
		Assert.Equal(0f, Time.timeScale);
		run("click StartButton");
		// Polls at most 30 times, 60 frames each time, which is 1800 frames in all. The result is
		// null if no end panel appeared in that time.
		for (int i = 0; i < 30 && shown("ResultText") == null; i++)
		{
			run("frames 60");
		}
		return shown("ResultText");
	}

	[Fact]
	public void kingKilledWinsAndThePlayersDeathLoses()
	{
		// `UnitTypeSwitch` changes the placing side to blue, and three blue troops are placed
		// beside the red king.
		run("set GamemodeDropdown 2", "click PlaceKingButton", "mouse 900 500", "button 0", "set TroopAmountSlider 3", "click UnitTypeSwitch",
			"click BlueTroop1", "mouse 915 505", "button 0", "key Escape");
		Assert.EndsWith("\"You won!\"", battle());
		Assert.DoesNotContain(run("world"), l => l.StartsWith("  King_Enemy(Clone)") && l.Contains(" Red "));
		// Five red troops stand beside the player while the target is far away, so the player is
		// expected to die.
		run("click ReturnToEditorButton", "frames 3", "set GamemodeDropdown 1", "set TroopAmountSlider 5",
			"click RedTroop1", "mouse 1300 700", "button 0", "key Escape", "click PlacePlayerButton", "mouse 1305 700", "button 0",
			"click PlaceTargetButton", "mouse 600 400", "button 0");
		string end = battle();
		Assert.Contains(EndGamePanel.deathMessages, m => end.EndsWith("\"" + m + "\""));
	}

	[Fact]
	public void battleFromTheEditorEndsAndReturns()
	{
		run("set TroopAmountSlider 1", "click RedTroop1", "mouse 900 500", "button 0", "key Escape", "click UnitTypeSwitch",
			"click BlueTroop1", "mouse 1000 520", "button 0", "key Escape");
		// One soldier fights on each side.
		string result = battle(), blue = shown("BlueAmountText"), red = shown("RedAmountText");
		// The winner is the side whose opponent's count reads 0. Exactly one count may be 0.
		Assert.EndsWith(blue.EndsWith("\"0\"") ? "\"Red guys won!\"" : "\"Blue guys won!\"", result);
		Assert.True(blue.EndsWith("\"0\"") != red.EndsWith("\"0\""));
		run("click ReturnToEditorButton", "frames 3");
		// Returning to the editor restores the placed units and the normal time scale.
		Assert.EndsWith("\"1\"", shown("BlueUnitsText"));
		Assert.EndsWith("\"1\"", shown("RedUnitsText"));
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void differingBehavioursBehindASiegeEngineAreNotEditedTogether()
	{
		// A RedTroop10 is placed first, followed by two RedTroop1 units. The test relies on
		// `units` returning the unit with `Catapult_AI` at index 0.
		run("set TroopAmountSlider 1", "click RedTroop10", "mouse 900 500", "button 0", "click RedTroop1", "mouse 1000 520", "button 0",
			"mouse 1100 540", "button 0", "key Escape", "frames 2");
		CustomBattleEditorUnit[] red = units(Unit.UnitType.Red);
		Assert.NotNull(red[0].GetComponent<Catapult_AI>());
		run(at(Camera.main.WorldToScreenPoint(red[1].transform.position + Vector3.up)), "button 0", "set DefaultBehaviourToggle off", "set GuardModeToggle on");
		// Only red[1] is given guard mode, so the two foot units now differ.
		Assert.True(red[1].guardMode && !red[2].guardMode);
		Vector3[] screen = red.Select(u => Camera.main.WorldToScreenPoint(u.transform.position)).ToArray();
		run(at(screen.Aggregate(Vector3.Min) - Vector3.one * 30f), "button 0 down", at(screen.Aggregate(Vector3.Max) + Vector3.one * 30f), "button 0 up", "frames 1");
		Assert.Equal("Canvas/UnitBehaviourPanel/BehaviourErrorText [Text] \"The selected units have different behaviours\"", shown("BehaviourErrorText"));
		// When the selected behaviours are mixed, the guard toggle is locked and the error text is
		// shown.
		Assert.False(GameObject.Find("GuardModeToggle").GetComponent<UnityEngine.UI.Toggle>().interactable);
	}
}
