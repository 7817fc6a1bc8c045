using System.IO;
using System.Linq;
using Xunit;

/// <summary>The custom battle editor, driven through the host as a player would.</summary>
public class EditorTests
{
	static string line(System.Collections.Generic.List<string> lines, string start)
	{
		// Enumerable.Last throws if no line matches, so a missing line fails the test.
		return lines.Last(l => l.Contains(start));
	}

	[Fact]
	public void siegeModeButtonOpensTheEditorInMode2()
	{
		var lines = TestHost.run("click GameModeButton", "click SiegeModeButton", "frames 3", "show");
		Assert.Contains("scene: CustomBattleEditor", lines);
		// The siege button opens the editor with the dropdown already at index 2.
		Assert.Contains("GamemodeDropdown [Dropdown] 2 \"Siege\"", line(lines, "GamemodeDropdown"));
	}

	[Fact]
	public void saveMistakesAndNonBattleFilesAreRefused()
	{
		string data = TestHost.newDataFolder(), dir = Path.Combine(data, "saves");
		// The fixtures are an empty folder, a name already taken, valid XML of the wrong shape,
		// and text that is not XML.
		Directory.CreateDirectory(Path.Combine(dir, "empty"));
		File.WriteAllText(Path.Combine(dir, "taken.xml"), "<x/>");
		File.WriteAllText(Path.Combine(dir, "other.xml"), "<Settings><a>1</a></Settings>");
		File.WriteAllText(Path.Combine(dir, "broken.xml"), "not xml");
		var lines = GameHost.run(data, "CustomBattleEditor", "click SaveAsButton", "set PathInputField " + Path.Combine(dir, "empty"),
			"click BrowseUpButton", "show", "click FileSaveButton", "set FileNameInputField taken", "click FileSaveButton",
			"click CloseButton", "click LoadButton", "set PathInputField " + dir, "click other.xml", "show", "click broken.xml", "show");
		// Browsing up from "empty" returns to the saves folder.
		Assert.Contains(lines, l => l.EndsWith("PathInputField [InputField] \"" + dir + "\""));
		Assert.Contains("You have to add a file name", lines);
		Assert.Contains("This file does already exists", lines);
		// Three files were written above, so a count of 3 means neither failed save added a file.
		Assert.Equal(2, Directory.GetFiles(dir).Length - 1);
		Assert.Contains(lines, l => l.EndsWith("MessageText [Text] \"The selected file is not valid!\""));
		// broken.xml gives the last message, which differs from the one for other.xml.
		Assert.EndsWith("\"An error occured!\\nPlease check the selected file\"", line(lines, "MessageText"));
	}

	/// <summary>Formations of five (a horse preview first, which runs no Update error), then a castle and a swordsman put on
	/// its wall's walkway (4.2 m up: the editor places on the PlacementLayer).</summary>
	[Fact]
	public void redAndBlueFormationsArePlacedButNotThroughTheUI()
	{
		var lines = GameHost.run(TestHost.newDataFolder(), "CustomBattleEditor", "set TroopAmountSlider 5", "click RedTroop8", "mouse 900 500", "frames 5", "click RedTroop1", "click Circle",
			"mouse 900 500", "button 0", "key Escape", "click UnitTypeSwitch", "click BlueTroop1", "click Line", "mouse 1000 600", "button 0",
			"hover BlueUnitsText", "button 0", "mouse 1000 600", "key Escape", "frames 2", "show",
			"click Object1", "mouse 960 250", "button 0", "key Escape", "set TroopAmountSlider 1", "click UnitTypeSwitch", "click RedTroop1", "mouse 872 285", "button 0", "key Escape", "world");
		Assert.EndsWith("\"5\"", line(lines, "RedUnitsText"));
		Assert.EndsWith("\"5\"", line(lines, "BlueUnitsText"));
		Assert.DoesNotContain(lines, l => l.Contains("_AI.Update()"));
		// Reads y from the last "(x, y, z)" of a world line, e.g. "(1.0, 4.2, 3.0)" gives 4.2.
		System.Func<string, float> y = l => float.Parse(l.Substring(l.LastIndexOf('(') + 1).Split(',')[1], System.Globalization.CultureInfo.InvariantCulture);
		Assert.Equal(y(line(lines, "  Castle(Clone) (")) + 4.2f, y(line(lines, "  Swordsman_Enemy(Clone) (")), 1);
	}

	[Fact]
	public void savedBattleIsWrittenAsXmlAndLoadsBack()
	{
		string data = TestHost.newDataFolder(), dir = Path.Combine(data, "battles");
		Directory.CreateDirectory(Path.Combine(dir, "saves"));
		var lines = GameHost.run(data, "CustomBattleEditor", "set TroopAmountSlider 3", "click RedTroop1", "mouse 900 500", "button 0", "key Escape",
			"frames 2", "world", "click SaveAsButton", "set PathInputField " + dir, "click saves", "set FileNameInputField mybattle", "click FileSaveButton",
			"mouse 5 5", "button 0 down", "mouse 1915 1075", "button 0 up", "key Delete", "frames 2", "show",
			"click LoadButton", "set PathInputField " + Path.Combine(dir, "saves"), "click mybattle.xml", "frames 3", "show", "world");
		string file = Path.Combine(dir, "saves", "mybattle.xml");
		Assert.Contains(lines, l => l.EndsWith("MessageText [Text] \"Game saved at:\\n" + file + "\""));
		// Three saved swordsmen make three CustomBattleObject elements.
		Assert.Equal(3, System.Xml.Linq.XDocument.Load(file).Descendants("CustomBattleObject").Count());
		int saved = lines.FindIndex(l => l.Contains("Game saved at"));
		var before = lines.Take(saved).Where(l => l.StartsWith("  Swordsman_Enemy")).ToList();
		Assert.Equal(3, before.Count);
		int load = lines.FindLastIndex(l => l.Contains("RedUnitsText"));
		// Before the load the red count reads 0, and after it 3.
		Assert.EndsWith("\"0\"", lines.Take(load).Last(l => l.Contains("RedUnitsText")));
		Assert.EndsWith("\"3\"", lines[load]);
		// Loaded units stand exactly where the saved ones stood.
		Assert.Equal(before, lines.Skip(load).Where(l => l.StartsWith("  Swordsman_Enemy")).ToList());
	}

	[Fact]
	public void savingWhileTheDrivesAreListedWritesNoFile()
	{
		string name = "battle" + System.Guid.NewGuid().ToString("N");
		var lines = GameHost.run(TestHost.newDataFolder(), "CustomBattleEditor", "click SaveAsButton", "set FileNameInputField " + name, "click FileSaveButton", "show");
		Assert.Contains("You have to choose a folder", lines);
		Assert.DoesNotContain(lines, l => l.Contains("Game saved at"));
		// Without a chosen folder, nothing is written at the file system root.
		Assert.False(File.Exists("/" + name + ".xml"));
	}

	[Fact]
	public void siegeModeLeavesALaterCustomBattleInItsOwnMode()
	{
		var lines = TestHost.run("click GameModeButton", "click SiegeModeButton", "frames 3", "key Escape", "click BackToMenuButton", "frames 3",
			"click GameModeButton", "click CustomBattleButton", "frames 3", "show");
		// The editor loads twice, once for siege and once for the custom battle, and the second
		// time it is back in mode 0.
		Assert.Equal(2, lines.Count(l => l == "Loading scene CustomBattleEditor"));
		Assert.Contains("GamemodeDropdown [Dropdown] 0 \"Battle\"", line(lines, "GamemodeDropdown"));
	}

	[Fact]
	public void undoingAPlacementRemovesItsRidersAndCrews()
	{
		var lines = GameHost.run(TestHost.newDataFolder(), "CustomBattleEditor", "set TroopAmountSlider 1", "click RedTroop8", "mouse 900 500", "button 0",
			"click RedTroop10", "mouse 900 700", "button 0", "click RedTroop13", "mouse 1000 600", "button 0", "key Escape", "frames 2", "world",
			"click RevertButton", "click RevertButton", "click RevertButton", "frames 2", "world");
		// The last terrain line starts the second world dump, taken after the three undos.
		int undo = lines.LastIndexOf("  Terrain (0.0, 0.0, 0.0)");
		Assert.Contains(lines.Take(undo), l => l.StartsWith("  HorseRider_Enemy(Clone)"));
		Assert.Contains(lines.Take(undo), l => l.StartsWith("  SiegeCrew_Enemy(Clone)"));
		// Undoing the three placements also removed the riders and crews they brought.
		Assert.DoesNotContain(lines.Skip(undo), l => l.Contains(" Red"));
	}
}
