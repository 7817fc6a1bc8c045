using System.IO;
using System.Linq;
using Xunit;

/// <summary>The custom battle editor (J8–J13, J15), driven through the host as a player would.</summary>
public class EditorTests
{
	static string line(System.Collections.Generic.List<string> lines, string start)
	{
		return lines.Last(l => l.Contains(start));
	}

	[Fact]
	public void siegeModeButtonOpensTheEditorInMode2()
	{
		var lines = TestHost.run("click GameModeButton", "click SiegeModeButton", "frames 3", "show");
		Assert.Contains("scene: CustomBattleEditor", lines);
		Assert.Contains("GamemodeDropdown [Dropdown] 2 \"Siege\"", line(lines, "GamemodeDropdown"));
	}

	[Fact]
	public void saveMistakesAndNonBattleFilesAreRefused()
	{
		string data = TestHost.newDataFolder(), dir = Path.Combine(data, "saves");
		Directory.CreateDirectory(Path.Combine(dir, "empty"));
		File.WriteAllText(Path.Combine(dir, "taken.xml"), "<x/>");
		File.WriteAllText(Path.Combine(dir, "other.xml"), "<Settings><a>1</a></Settings>");
		File.WriteAllText(Path.Combine(dir, "broken.xml"), "not xml");
		var lines = GameHost.run(data, "CustomBattleEditor", "click SaveAsButton", "set PathInputField " + Path.Combine(dir, "empty"),
			"click BrowseUpButton", "show", "click FileSaveButton", "set FileNameInputField taken", "click FileSaveButton",
			"click CloseButton", "click LoadButton", "set PathInputField " + dir, "click other.xml", "show", "click broken.xml", "show");
		Assert.Contains(lines, l => l.EndsWith("PathInputField [InputField] \"" + dir + "\""));
		Assert.Contains("You have to add a file name", lines);
		Assert.Contains("This file does already exists", lines);
		Assert.Equal(2, Directory.GetFiles(dir).Length - 1);
		Assert.Contains(lines, l => l.EndsWith("MessageText [Text] \"The selected file is not valid!\""));
		Assert.EndsWith("\"An error occured!\\nPlease check the selected file\"", line(lines, "MessageText"));
	}

	[Fact]
	public void redAndBlueFormationsArePlacedButNotThroughTheUI()
	{
		var lines = GameHost.run(TestHost.newDataFolder(), "CustomBattleEditor", "set TroopAmountSlider 5", "click RedTroop1", "click Circle",
			"mouse 900 500", "button 0", "key Escape", "click UnitTypeSwitch", "click BlueTroop1", "click Line", "mouse 1000 600", "button 0",
			"hover BlueUnitsText", "button 0", "mouse 1000 600", "key Escape", "frames 2", "show");
		Assert.EndsWith("\"5\"", line(lines, "RedUnitsText"));
		Assert.EndsWith("\"5\"", line(lines, "BlueUnitsText"));
	}
}
