// Part of the host, which plays the Unity engine's part: one builder per scene name, in build order.
// Each builder makes only the objects the scripts find by name or tag and the serialized fields they read.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
	public static void register()
	{
		Engine.registerScene("LoadingScene", loadingScene);
		Engine.registerScene("MainMenu", mainMenu);
		Engine.registerScene("CustomBattleEditor", customBattleEditor);
		Engine.registerScene("CustomBattleRuntime", customBattleRuntime);
		Engine.registerScene("CampaignLevelSelection", campaignLevelSelection);
		for (int i = 1; i <= 3; i++)
		{
			int level = i;
			Engine.registerScene("CampaignLevel_" + level, () => campaignLevel(level));
		}
		Engine.registerScene("EndlessArena_Light", endlessArena);
		Engine.registerScene("EndlessArena_Medium", endlessArena);
		Engine.registerScene("EndlessArena_Hard", endlessArena);
		Engine.registerScene("Conquest", conquest);
		Engine.registerScene("KingOfTheHill", kingOfTheHill);
		Engine.registerScene("IconGenerator", iconGenerator);
	}

	// ---- building blocks ----

	public static GameObject obj(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go;
	}

	public static GameObject ui(string name, Transform parent, params Type[] components)
	{
		Type[] all = new Type[components.Length + 1];
		all[0] = typeof(RectTransform);
		components.CopyTo(all, 1);
		return obj(name, parent, all);
	}

	public static Transform canvas(string name = "Canvas")
	{
		GameObject go = ui(name, null);
		if (GameObject.FindObjectOfType<EventSystem>() == null)
		{
			obj("EventSystem", null, typeof(EventSystem));
		}
		return go.transform;
	}

	public static Text text(string name, Transform parent, string value)
	{
		Text t = ui(name, parent, typeof(Text)).GetComponent<Text>();
		t.text = value;
		return t;
	}

	public static Button button(string name, Transform parent, string label, UnityAction onClick)
	{
		GameObject go = ui(name, parent, typeof(Image), typeof(Button));
		text("Text", go.transform, label);
		if (onClick != null)
		{
			go.GetComponent<Button>().onClick.AddListener(onClick);
		}
		return go.GetComponent<Button>();
	}

	public static GameObject panel(string name, Transform parent)
	{
		return ui(name, parent, typeof(Image));
	}

	public static Camera camera(string name, Vector3 position, Vector3 euler)
	{
		GameObject go = obj(name, null, typeof(Camera));
		go.tag = "MainCamera";
		go.transform.position = position;
		go.transform.eulerAngles = euler;
		return go.GetComponent<Camera>();
	}

	// ---- scenes ----

	static void loadingScene()
	{
		obj("LoadingScene", null, typeof(LoadingScene));
		GameObject music = obj("AmbientMusic", null, typeof(AudioSource), typeof(AmbientMusic));
		music.GetComponent<AmbientMusic>().audioClips = new[] { Assets.clip("Music_1", 120f), Assets.clip("Music_2", 90f), Assets.clip("Music_3", 150f) };
		obj("SceneTimeFix", null, typeof(SceneTimeFix));
		obj("ScreenshotController", null, typeof(ScreenshotController));
		camera("Main Camera", Vector3.zero, Vector3.zero);
	}

	static void mainMenu()
	{
		camera("Main Camera", new Vector3(0f, 5f, -10f), new Vector3(10f, 0f, 0f));
		Transform c = canvas();
		MainMenu menu = obj("MainMenu", null, typeof(MainMenu)).GetComponent<MainMenu>();
		menu.versionText = text("VersionText", c, "");
		menu.releaseText = text("ReleaseText", c, "Release notes");
		button("GameModeButton", c, "Play", menu.showGameModeSelectionPanel);
		GameObject modes = panel("GameModeSelectionPanel", c);
		menu.GameModeSelectionPanel = modes;
		button("EndlessArena1Button", modes.transform, "Endless Arena Light", () => menu.loadEndlessGame(1));
		button("EndlessArena2Button", modes.transform, "Endless Arena Medium", () => menu.loadEndlessGame(2));
		button("EndlessArena3Button", modes.transform, "Endless Arena Hard", () => menu.loadEndlessGame(3));
		button("CustomBattleButton", modes.transform, "Custom Battle", menu.customBattle);
		button("SiegeModeButton", modes.transform, "Siege Battle", null).gameObject.AddComponent<SiegeModeButton>();
		button("QuitButton", c, "Quit", menu.closeGame);
		menu.equipmentPanel = panel("EquipmentPanel", c);
	}

	// ---- custom battle ----

	static void customBattleEditor()
	{
		camera("Main Camera", new Vector3(150f, 60f, 60f), new Vector3(40f, 0f, 0f));
		Transform c = canvas();
		// UI with its own Start comes before the editor, so its Start runs before the editor hides it.
		UI_FileBrowser browser = fileBrowser(c);
		Tooltip tooltip = ui("Tooltip", c, typeof(Image), typeof(Tooltip)).GetComponent<Tooltip>();
		tooltip.childText = text("TooltipText", tooltip.transform, "");
		MessageSystem messages = ui("MessageSystem", c, typeof(Image), typeof(MessageSystem)).GetComponent<MessageSystem>();
		messages.text = text("MessageText", messages.transform, "");
		UnitBehaviourPanel behaviour = panel("UnitBehaviourPanel", c).AddComponent<UnitBehaviourPanel>();
		behaviour.defaultBehaviourToggle = edToggle("DefaultBehaviourToggle", behaviour.transform, true);
		behaviour.guardModeToggle = edToggle("GuardModeToggle", behaviour.transform, false);
		behaviour.defaultRangeToggle = edToggle("DefaultRangeToggle", behaviour.transform, true);
		behaviour.doubleRangeToggle = edToggle("DoubleRangeToggle", behaviour.transform, false);
		behaviour.halfRangeToggle = edToggle("HalfRangeToggle", behaviour.transform, false);
		behaviour.quarterRangeToggle = edToggle("QuarterRangeToggle", behaviour.transform, false);
		behaviour.errorText = text("BehaviourErrorText", behaviour.transform, "The selected units have different behaviours");

		GameObject go = new GameObject("CustomBattleEditor");
		go.SetActive(false);
		CustomBattleEditor e = go.AddComponent<CustomBattleEditor>();
		e.fileBrowser = browser;
		e.messageSystem = messages;
		e.unitBehaviourPanel = behaviour;
		e.environmentGenerator = environmentGenerator();
		e.loadButton = button("LoadButton", c, "Load", null);
		e.saveButton = button("SaveButton", c, "Save", null);
		e.saveAsButton = button("SaveAsButton", c, "Save as", null);
		e.playButton = button("PlayButton", c, "Play", null);
		e.revertButton = button("RevertButton", c, "Undo", null);
		e.helpButton = button("HelpButton", c, "Help", null);
		e.helpPanel = panel("HelpPanel", c);
		text("HelpText", e.helpPanel.transform, "Left click places or selects, drag selects, Y/X rotate, Delete removes, Escape cancels");
		e.equipmentButton = button("EquipmentButton", c, "Equipment", null);
		e.equipmentPanel = equipmentPanel(c);

		Transform settings = panel("SettingsPanel", c).transform;
		e.terrainTypeDropdown = edDropdown("TerrainTypeDropdown", settings, "Grassland", "Desert", "Snow", "RedKingdom");
		e.flatTerrainToggle = edToggle("FlatTerrainToggle", settings, false);
		e.grassToggle = edToggle("GrassToggle", settings, false);
		e.rocksToggle = edToggle("RocksToggle", settings, false);
		e.treesToggle = edToggle("TreesToggle", settings, false);
		e.weatherToggle = edToggle("WeatherToggle", settings, false);
		e.newTerrainSeedButton = button("NewSeedButton", settings, "New seed", null);
		e.spectateOnlyToggle = edToggle("SpectateOnlyToggle", settings, false);
		e.teamkillEnabledToggle = edToggle("TeamkillToggle", settings, false);
		e.gamemodeDropdown = edDropdown("GamemodeDropdown", settings, "Battle", "Reach the target", "Siege");
		e.placePlayerButton = button("PlacePlayerButton", settings, "Place player", null);
		e.placeTargetObjectButton = button("PlaceTargetButton", settings, "Place target", null);
		e.placeKingButton = button("PlaceKingButton", settings, "Place king", null);

		e.objectsScrollView = edScrollView("ObjectsScrollView", c, "Object", 8, typeof(ObjectSelectionImage)).GetComponent<ScrollRect>();
		e.enemyScrollView = edScrollView("RedTroopsScrollView", c, "RedTroop", 24, typeof(TroopSelectionImage));
		e.allyScrollView = edScrollView("BlueTroopsScrollView", c, "BlueTroop", 24, typeof(TroopSelectionImage));
		e.unitTypeSwitch = panel("UnitTypeSwitch", c).AddComponent<UI_Switch>();
		text("Text", panel("LeftSideOption", e.unitTypeSwitch.transform).transform, "Red");
		text("Text", panel("RightSideOption", e.unitTypeSwitch.transform).transform, "Blue");
		e.troopAmountSlider = edSlider("TroopAmountSlider", c, 1f, 100f, 10f);
		e.troopDistanceSlider = edSlider("TroopDistanceSlider", c, 0f, 10f, 1f);
		foreach (CustomBattleEditor.PlacementShape shape in Enum.GetValues(typeof(CustomBattleEditor.PlacementShape)))
		{
			ui(shape.ToString(), c, typeof(Image), typeof(PlacementShapeSprite)).GetComponent<PlacementShapeSprite>().placementShape = shape;
		}

		e.playerPrefab = Resources.Load<GameObject>("Prefabs/Character");
		e.targetMarkerPrefab = Resources.Load<GameObject>("Prefabs/TargetMarker");
		e.kingPrefab = Resources.Load<GameObject>("Prefabs/King");
		e.unitRangeCircle = Engine.asset(() => new GameObject("RangeCircle", typeof(MeshRenderer)));
		e.highlightedObjectMaterial = edMaterial("HighlightedObject");
		e.blueUnitRangeCircle = edMaterial("BlueRangeCircle");
		e.redUnitRangeCircle = edMaterial("RedRangeCircle");
		e.highlightedRedMaterial = edMaterial("HighlightedRed");
		e.highlightedBlueMaterial = edMaterial("HighlightedBlue");
		e.defaultEnemyMaterial = edMaterial("Enemy");
		e.defaultAlliedMaterial = edMaterial("Ally");

		e.backToMenuPanel = panel("BackToMenuPanel", c);
		button("BackToMenuButton", e.backToMenuPanel.transform, "Back to menu", null).gameObject.AddComponent<SceneLoadButton>().sceneName = "MainMenu";
		button("StayButton", e.backToMenuPanel.transform, "Stay", () => e.backToMenuPanel.SetActive(false));
		e.loadingScreenPanel = panel("LoadingPanel", c);
		e.loadingScreenProgressbar = ui("LoadingBar", e.loadingScreenPanel.transform, typeof(Image)).GetComponent<Image>();
		e.loadingScreenProgressbar.fillAmount = 0f;
		e.blueUnitsText = text("BlueUnitsText", c, "0");
		e.redUnitsText = text("RedUnitsText", c, "0");
		e.selectionImageRect = (RectTransform)panel("SelectionRect", c).transform;
		e.selectionPanel = panel("SelectionPanel", c);
		e.deleteUnitsButton = button("DeleteButton", e.selectionPanel.transform, "Delete", null);
		e.swapFactionButton = button("SwapFactionButton", e.selectionPanel.transform, "Swap faction", null);
		e.rotate90DegreesButton = button("Rotate90Button", e.selectionPanel.transform, "Rotate 90", null);
		e.rotate45DegreesButton = button("Rotate45Button", e.selectionPanel.transform, "Rotate 45", null);
		go.SetActive(true);
	}

	/// <summary>The save/load browser: header, path field, up and close buttons, file name field, save button and a list with its row template (icon, label).</summary>
	static UI_FileBrowser fileBrowser(Transform parent)
	{
		UI_FileBrowser b = panel("FileBrowser", parent).AddComponent<UI_FileBrowser>();
		b.headerText = text("HeaderText", b.transform, "Files");
		b.browseUpButton = button("BrowseUpButton", b.transform, "Up", null);
		b.pathInputField = edInput("PathInputField", b.transform);
		b.closeButton = button("CloseButton", b.transform, "Close", null);
		b.createFileNameInputField = edInput("FileNameInputField", b.transform);
		b.saveButton = button("FileSaveButton", b.transform, "Save", null);
		b.scrollRect = ui("FileList", b.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
		b.scrollRect.content = (RectTransform)ui("Content", b.scrollRect.transform).transform;
		b.itemTemplate = panel("ItemTemplate", b.scrollRect.content);
		ui("Icon", b.itemTemplate.transform, typeof(Image));
		text("Text", b.itemTemplate.transform, "");
		return b;
	}

	/// <summary>The terrain generator with its environment prefab lists.</summary>
	static RandomEnvironmentGenerator environmentGenerator()
	{
		return obj("RandomEnvironmentGenerator", null, typeof(RandomEnvironmentGenerator)).GetComponent<RandomEnvironmentGenerator>();
	}

	/// <summary>The equipment panel (J5): weapon/shield images, texts and arrows, armour toggles and the Melee/Distance/Siege switch. Awake builds the weapon list, so it is built active.</summary>
	public static EquipmentPanel equipmentPanel(Transform parent)
	{
		GameObject go = panel("EquipmentPanel", parent);
		go.SetActive(false);
		EquipmentPanel p = go.AddComponent<EquipmentPanel>();
		Transform t = go.transform;
		p.weaponImage = ui("WeaponImage", t, typeof(Image)).GetComponent<Image>();
		p.shieldImage = ui("ShieldImage", t, typeof(Image)).GetComponent<Image>();
		p.weaponText = text("WeaponText", t, "");
		p.shieldText = text("ShieldText", t, "");
		p.wUpButton = button("WeaponUpButton", t, "<", null);
		p.wDownButton = button("WeaponDownButton", t, ">", null);
		p.sUpButton = button("ShieldUpButton", t, ">", null);
		p.sDownButton = button("ShieldDownButton", t, "<", null);
		p.helmetToggle = edToggle("HelmetToggle", t, false);
		p.chestPlateToggle = edToggle("ChestPlateToggle", t, false);
		p.heavyChestPlateToggle = edToggle("HeavyChestPlateToggle", t, false);
		p.armPlateToggle = edToggle("ArmPlateToggle", t, false);
		p.legPlateToggle = edToggle("LegPlateToggle", t, false);
		p.uiSwitch = panel("StyleSwitch", t).AddComponent<UI_SwitchThree>();
		string[] labels = { "Melee", "Distance", "Siege" };
		string[] sides = { "LeftSideOption", "MiddleSideOption", "RightSideOption" };
		for (int i = 0; i < 3; i++)
		{
			GameObject option = ui(sides[i], p.uiSwitch.transform, typeof(Image), typeof(UI_SwitchThreeItem));
			text("Text", option.transform, labels[i]);
		}
		button("CloseEquipmentButton", t, "Close", p.close);
		go.SetActive(true);
		return p;
	}

	static Toggle edToggle(string name, Transform parent, bool on)
	{
		Toggle t = ui(name, parent, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
		t.isOn = on;
		return t;
	}

	static Slider edSlider(string name, Transform parent, float min, float max, float value)
	{
		Slider s = ui(name, parent, typeof(Slider)).GetComponent<Slider>();
		s.wholeNumbers = true;
		s.minValue = min;
		s.maxValue = max;
		s.value = value;
		return s;
	}

	static Dropdown edDropdown(string name, Transform parent, params string[] options)
	{
		Dropdown d = ui(name, parent, typeof(Image), typeof(Dropdown)).GetComponent<Dropdown>();
		foreach (string o in options)
		{
			d.options.Add(new Dropdown.OptionData(o));
		}
		return d;
	}

	static InputField edInput(string name, Transform parent)
	{
		InputField f = ui(name, parent, typeof(Image), typeof(InputField)).GetComponent<InputField>();
		f.textComponent = text("Text", f.transform, "");
		return f;
	}

	/// <summary>A scroll view whose content holds count icon slots (Image, the slot script, TextTooltip), named prefix1..prefixN.</summary>
	static GameObject edScrollView(string name, Transform parent, string prefix, int count, Type slot)
	{
		ScrollRect view = ui(name, parent, typeof(ScrollRect)).GetComponent<ScrollRect>();
		view.content = (RectTransform)ui("Content", view.transform).transform;
		for (int i = 1; i <= count; i++)
		{
			ui(prefix + i, view.content, typeof(Image), slot, typeof(TextTooltip));
		}
		return view.gameObject;
	}

	static Material edMaterial(string name)
	{
		return new Material(Shader.Find("Standard")) { name = name };
	}

	static void customBattleRuntime()
	{
	}

	// ---- campaign ----

	static void campaignLevelSelection()
	{
	}

	static void campaignLevel(int level)
	{
	}

	// ---- endless arena ----

	static void endlessArena()
	{
	}

	// ---- conquest and king of the hill ----

	static void conquest()
	{
	}

	static void kingOfTheHill()
	{
	}

	// ---- icon generator ----

	static void iconGenerator()
	{
	}
}
