// Part of the host, which plays the Unity engine's part: one builder per scene name, in build order.
// Each builder makes only the objects the scripts find by name or tag and the serialized fields they read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// Registers one campaign level scene per row of campaignLevels, named CampaignLevel_1 to
	/// CampaignLevel_N. The three endless arena names share a single builder, which reads the
	/// active scene's name to tell them apart.
	/// </summary>
	public static void register()
	{
		Engine.registerScene("LoadingScene", loadingScene);
		Engine.registerScene("MainMenu", mainMenu);
		Engine.registerScene("CustomBattleEditor", customBattleEditor);
		Engine.registerScene("CustomBattleRuntime", customBattleRuntime);
		Engine.registerScene("CampaignLevelSelection", campaignLevelSelection);
		for (int i = 1; i <= campaignLevels.Length; i++)
		{
			// Copies the loop counter so each lambda keeps its own level number. Without the copy,
			// every lambda would see the counter's final value.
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

	/// <summary>
	/// Always puts a RectTransform first, so every UI object is a RectTransform. The host's world
	/// command relies on this to skip UI roots.
	/// </summary>
	public static GameObject ui(string name, Transform parent, params Type[] components)
	{
		Type[] all = new Type[components.Length + 1];
		all[0] = typeof(RectTransform);
		components.CopyTo(all, 1);
		return obj(name, parent, all);
	}

	/// <summary>
	/// A canvas here is just a named RectTransform root. An EventSystem is added only when none can
	/// be found, so a scene gets one at most.
	/// </summary>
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

	/// <summary>
	/// Every button has an Image, a Button and a child named "Text" holding its label. The host's
	/// show command prints that label and its find falls back to it. A null onClick leaves the
	/// listener list empty, for attached scripts to use.
	/// </summary>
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

	/// <summary>
	/// The MainCamera tag lets code that looks up the main camera by tag find this one.
	/// </summary>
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
		// Three rotating music clips are given, with lengths in seconds. Only EndlessArena_Light
		// gets a fixed clip of its own.
		obj("LoadingScene", null, typeof(LoadingScene));
		GameObject music = obj("AmbientMusic", null, typeof(AudioSource), typeof(AmbientMusic));
		music.GetComponent<AmbientMusic>().audioClips = new[] { Assets.clip("Music_1", 120f), Assets.clip("Music_2", 90f), Assets.clip("Music_3", 150f) };
		music.GetComponent<AmbientMusic>().fixedSceneMusic = new[] { new AmbientMusic.FixedSceneMusic { sceneName = "EndlessArena_Light", clip = Assets.clip("Arena_Music", 60f) } };
		obj("SceneTimeFix", null, typeof(SceneTimeFix));
		obj("ScreenshotController", null, typeof(ScreenshotController));
		camera("Main Camera", Vector3.zero, Vector3.zero);
	}

	static void mainMenu()
	{
		// The menu camera sits at the rig's origin as its child. CameraSettings later receives the
		// camera object itself.
		GameObject rig = obj("CameraRig", null);
		Camera cam = camera("Main Camera", Vector3.zero, Vector3.zero);
		cam.transform.SetParent(rig.transform, false);
		Transform c = canvas();
		MainMenu menu = obj("MainMenu", null, typeof(MainMenu)).GetComponent<MainMenu>();
		menu.versionText = text("VersionText", c, "");
		menu.releaseText = text("ReleaseText", c, "Release notes");
		// The Play button opens the mode selection panel, and all the mode buttons below are
		// children of that panel.
		button("GameModeButton", c, "Play", menu.showGameModeSelectionPanel);
		GameObject modes = panel("GameModeSelectionPanel", c);
		menu.GameModeSelectionPanel = modes;
		// The numbers 1, 2 and 3 passed to loadEndlessGame match the Light, Medium and Hard
		// labels.
		button("EndlessArena1Button", modes.transform, "Endless Arena Light", () => menu.loadEndlessGame(1));
		button("EndlessArena2Button", modes.transform, "Endless Arena Medium", () => menu.loadEndlessGame(2));
		button("EndlessArena3Button", modes.transform, "Endless Arena Hard", () => menu.loadEndlessGame(3));
		button("CustomBattleButton", modes.transform, "Custom Battle", menu.customBattle);
		button("SiegeModeButton", modes.transform, "Siege Mode", null).gameObject.AddComponent<SiegeModeButton>();
		button("CampaignButton", modes.transform, "Campaign", null).gameObject.AddComponent<SceneLoadButton>().sceneName = "CampaignLevelSelection";
		panelButton("ConquestModeButton", modes.transform, "Conquest", "ConquestPanel", c);
		panelButton("KingOfTheHillModeButton", modes.transform, "King of the Hill", "KingOfTheHillPanel", c);
		GameObject multiplayer = panel("MultiplayerPanel", c);
		text("MultiplayerText", multiplayer.transform, "Multiplayer");
		// The multiplayer and credits panels are built with their contents and then deactivated,
		// so both start hidden until their buttons show them.
		multiplayer.SetActive(false);
		button("MultiplayerButton", c, "Multiplayer", null).gameObject.AddComponent<MultiplayerPanelButton>().panel = multiplayer;
		GameObject credits = panel("CreditsPanel", c);
		text("CreditsText", credits.transform, "Credits");
		credits.SetActive(false);
		button("CreditsButton", c, "Credits", null).gameObject.AddComponent<SetActiveButton>().panel = credits;
		button("CreditsCloseButton", credits.transform, "Close", () => credits.SetActive(false));
		button("WebsiteButton", c, "Website", null).gameObject.AddComponent<URLButton>().url = "https://www.example.com";
		button("QuitButton", c, "Quit", menu.closeGame);
		settingsPanel(c);
		cameraSettings(c, cam.gameObject);
		menu.equipmentPanel = equipmentPanel(c).gameObject;
		// Conquest and King of the Hill take no siege weapon: the menu's panel does not offer it.
		menu.equipmentPanel.transform.Find("StyleSwitch/RightSideOption").GetComponent<UI_SwitchThreeItem>().interactable = false;
		button("EquipmentButton", c, "Equipment", null).gameObject.AddComponent<SetActiveButton>().panel = menu.equipmentPanel;
		modePanels(c, menu.equipmentPanel.GetComponent<EquipmentPanel>());
		// A background battle around the look point; level bundles.
		MainMenuEnvironment env = obj("MainMenuEnvironment", null, typeof(MainMenuEnvironment)).GetComponent<MainMenuEnvironment>();
		env.environmentGenerator = generator();
		env.unitManager = obj("UnitManager", null, typeof(UnitManager)).GetComponent<UnitManager>();
		env.environmentLookPoint = obj("EnvironmentLookPoint", null);
		// The background battle is built around the point (150, 0, 150).
		env.environmentLookPoint.transform.position = new Vector3(150f, 0f, 150f);
		LevelBundlesPanel bundles = panel("LevelBundlesPanel", c).AddComponent<LevelBundlesPanel>();
		bundles.scrollView = ui("BundleScrollView", bundles.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
		bundles.scrollViewContent = ui("Content", bundles.scrollView.transform).GetComponent<RectTransform>();
		bundles.notExpandedSprite = Assets.sprite("NotExpanded");
		bundles.expandedSprite = Assets.sprite("Expanded");
		bundles.targetPrefab = Resources.Load<GameObject>("Prefabs/TargetPoint");
		bundles.playerPrefab = Resources.Load<GameObject>("Prefabs/Character");
		bundles.kingPrefab = Assets.king();
		// The bundle row template is 400 by 40 and has a name label, an author label and a "+"
		// ExpandButton. The host reaches a row's button by its name label, as in
		// "Skirmish/ExpandButton".
		bundles.bundlePrefab = Engine.asset(() =>
		{
			LevelBundlePrefab row = ui("BundleRow", null, typeof(LevelBundlePrefab)).GetComponent<LevelBundlePrefab>();
			row.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 40f);
			row.nameText = text("BundleName", row.transform, "");
			row.authorText = text("BundleAuthor", row.transform, "");
			row.expandButton = button("ExpandButton", row.transform, "+", null);
			return row.gameObject;
		});
		bundles.bundleLevelPrefab = Engine.asset(() =>
		{
			// Each level row is 400 by 30 and holds a single LevelButton whose label starts empty.
			GameObject row = ui("LevelRow", null);
			row.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 30f);
			button("LevelButton", row.transform, "", null);
			return row;
		});
	}

	/// <summary>A GamemodePanelButton and the panel it toggles.</summary>
	static GameObject panelButton(string name, Transform parent, string label, string panelName, Transform panelParent)
	{
		// The toggled panel goes under panelParent, the canvas, rather than next to its button.
		// modePanels later finds it there by name.
		GameObject p = panel(panelName, panelParent);
		button(name, parent, label, null).gameObject.AddComponent<GamemodePanelButton>().panel = p;
		return p;
	}

	public static Toggle toggle(string name, Transform parent, bool isOn)
	{
		GameObject go = ui(name, parent, typeof(Image), typeof(Toggle));
		go.GetComponent<Toggle>().isOn = isOn;
		return go.GetComponent<Toggle>();
	}

	/// <summary>
	/// The range is set before the value, so a value such as 5 on a 1 to 10 slider is given against
	/// its final range.
	/// </summary>
	public static Slider slider(string name, Transform parent, float min, float max, float value)
	{
		GameObject go = ui(name, parent, typeof(Slider));
		Slider s = go.GetComponent<Slider>();
		s.minValue = min;
		s.maxValue = max;
		s.value = value;
		return s;
	}

	/// <summary>Settings fly in and out, so their Start runs at load and saved settings apply.</summary>
	static void settingsPanel(Transform c)
	{
		GameObject settings = panel("SettingsPanel", c);
		UI_Flyout flyout = settings.AddComponent<UI_Flyout>();
		flyout.defaultPosition = new Vector2(0f, 0f);
		flyout.hiddenPosition = new Vector2(-2000f, 0f);
		// The panel starts at its hidden position, 2000 to the left. Its open and close buttons
		// sit on the canvas, outside the panel.
		settings.GetComponent<RectTransform>().anchoredPosition = flyout.hiddenPosition;
		flyout.flyOutButton = button("SettingsButton", c, "Settings", null);
		flyout.flyInButton = button("SettingsCloseButton", c, "Close settings", null);
		// Each name becomes a toggle named after it with the first letter raised, so "music" gives
		// MusicToggle. Every toggle starts on and uses the same name as both its saved-preference
		// key and its settings variable.
		foreach (string name in new[] { "music", "soundEffects", "blood", "dismemberment" })
		{
			BooleanPlayerPrefsToggle t = toggle(char.ToUpper(name[0]) + name.Substring(1) + "Toggle", settings.transform, true).gameObject.AddComponent<BooleanPlayerPrefsToggle>();
			t.playerPrefsValue = name;
			t.settingsVariableName = name;
		}
		foreach (string name in new[] { "musicVolume", "soundEffectVolume", "mouseSensitivity" })
		{
			// The volumes run from 0 to 1 and start at 1, and their labels show percentages. Mouse
			// sensitivity runs from 1 to 10, starts at 5, and shows its plain value.
			bool sensitivity = name == "mouseSensitivity";
			Slider s = slider(char.ToUpper(name[0]) + name.Substring(1) + "Slider", settings.transform, sensitivity ? 1f : 0f, sensitivity ? 10f : 1f, sensitivity ? 5f : 1f);
			FloatPlayerPrefsSlider f = s.gameObject.AddComponent<FloatPlayerPrefsSlider>();
			f.playerPrefsValue = name;
			f.settingsVariableName = name;
			SliderValueToText label = s.gameObject.AddComponent<SliderValueToText>();
			label.displayText = text(char.ToUpper(name[0]) + name.Substring(1) + "Text", settings.transform, "");
			label.modifyToPercent = !sensitivity;
		}
	}

	static void cameraSettings(Transform c, GameObject cameraObject)
	{
		GameObject p = panel("CameraSettingsPanel", c);
		CameraSettings settings = p.AddComponent<CameraSettings>();
		settings.cameraObject = cameraObject;
		// The restore button gets no CameraSettingsButton. Only the six move and rotate buttons
		// made by cameraButton carry one.
		settings.restoreButton = button("CameraRestoreButton", p.transform, "Restore", null);
		settings.posUp = cameraButton("CameraUpButton", p.transform, "Up");
		settings.posDown = cameraButton("CameraDownButton", p.transform, "Down");
		settings.posFront = cameraButton("CameraFrontButton", p.transform, "Front");
		settings.posBack = cameraButton("CameraBackButton", p.transform, "Back");
		settings.rotUp = cameraButton("CameraRotateUpButton", p.transform, "Rotate up");
		settings.rotDown = cameraButton("CameraRotateDownButton", p.transform, "Rotate down");
	}

	static Button cameraButton(string name, Transform parent, string label)
	{
		Button b = button(name, parent, label, null);
		b.gameObject.AddComponent<CameraSettingsButton>();
		return b;
	}

	/// <summary>The equipment panel (active at load, so its Awake builds the weapon list) with its style switch.</summary>
	public static EquipmentPanel equipmentPanel(Transform parent)
	{
		GameObject p = panel("EquipmentPanel", parent);
		GameObject sw = ui("StyleSwitch", p.transform);
		// The three style options are made as children of StyleSwitch before UI_SwitchThree is
		// added, so they already exist when the switch component is attached. Each option has a
		// label child named "Text".
		foreach (string[] option in new[] { new[] { "LeftSideOption", "Melee" }, new[] { "MiddleSideOption", "Distance" }, new[] { "RightSideOption", "Siege" } })
		{
			GameObject item = ui(option[0], sw.transform, typeof(Image), typeof(UI_SwitchThreeItem));
			text("Text", item.transform, option[1]);
		}
		UI_SwitchThree uiSwitch = sw.AddComponent<UI_SwitchThree>();
		EquipmentPanel e = p.AddComponent<EquipmentPanel>();
		e.uiSwitch = uiSwitch;
		e.weaponImage = ui("WeaponImage", p.transform, typeof(Image)).GetComponent<Image>();
		e.shieldImage = ui("ShieldImage", p.transform, typeof(Image)).GetComponent<Image>();
		e.weaponText = text("WeaponText", p.transform, "");
		e.shieldText = text("ShieldText", p.transform, "");
		e.wUpButton = button("WeaponUpButton", p.transform, "<", null);
		e.wDownButton = button("WeaponDownButton", p.transform, ">", null);
		e.sUpButton = button("ShieldUpButton", p.transform, "<", null);
		e.sDownButton = button("ShieldDownButton", p.transform, ">", null);
		e.helmetToggle = toggle("HelmetToggle", p.transform, false);
		e.chestPlateToggle = toggle("ChestPlateToggle", p.transform, false);
		e.heavyChestPlateToggle = toggle("HeavyChestPlateToggle", p.transform, false);
		e.armPlateToggle = toggle("ArmPlateToggle", p.transform, false);
		e.legPlateToggle = toggle("LegPlateToggle", p.transform, false);
		// Close only deactivates the panel. The EquipmentButton in the main menu reactivates it.
		button("EquipmentCloseButton", p.transform, "Close", () => p.SetActive(false));
		return e;
	}

	/// <summary>A RandomEnvironmentGenerator named as the scenes' field names it.</summary>
	static RandomEnvironmentGenerator generator()
	{
		RandomEnvironmentGenerator g = obj("RandomEnvironmentGenerator", null, typeof(RandomEnvironmentGenerator)).GetComponent<RandomEnvironmentGenerator>();
		Assets.environment(g);
		return g;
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
		behaviour.defaultBehaviourToggle = toggle("DefaultBehaviourToggle", behaviour.transform, true);
		behaviour.guardModeToggle = toggle("GuardModeToggle", behaviour.transform, false);
		behaviour.defaultRangeToggle = toggle("DefaultRangeToggle", behaviour.transform, true);
		behaviour.doubleRangeToggle = toggle("DoubleRangeToggle", behaviour.transform, false);
		behaviour.halfRangeToggle = toggle("HalfRangeToggle", behaviour.transform, false);
		behaviour.quarterRangeToggle = toggle("QuarterRangeToggle", behaviour.transform, false);
		behaviour.errorText = text("BehaviourErrorText", behaviour.transform, "The selected units have different behaviours");

		// The editor object stays inactive while every reference is assigned and is only activated
		// at the end. This way its scripts start with all their fields filled.
		GameObject go = new GameObject("CustomBattleEditor");
		go.SetActive(false);
		CustomBattleEditor e = go.AddComponent<CustomBattleEditor>();
		e.fileBrowser = browser;
		e.messageSystem = messages;
		e.unitBehaviourPanel = behaviour;
		e.environmentGenerator = generator();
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
		// The options' order sets their indexes: Grassland 0, Desert 1, Snow 2 and RedKingdom 3.
		// The host's set command matches these texts to indexes.
		e.terrainTypeDropdown = edDropdown("TerrainTypeDropdown", settings, "Grassland", "Desert", "Snow", "RedKingdom");
		e.flatTerrainToggle = toggle("FlatTerrainToggle", settings, false);
		e.grassToggle = toggle("GrassToggle", settings, false);
		e.rocksToggle = toggle("RocksToggle", settings, false);
		e.treesToggle = toggle("TreesToggle", settings, false);
		e.weatherToggle = toggle("WeatherToggle", settings, false);
		e.newTerrainSeedButton = button("NewSeedButton", settings, "New seed", null);
		e.spectateOnlyToggle = toggle("SpectateOnlyToggle", settings, false);
		e.teamkillEnabledToggle = toggle("TeamkillToggle", settings, false);
		// The game mode indexes are Battle 0, "Reach the target" 1 and Siege 2.
		e.gamemodeDropdown = edDropdown("GamemodeDropdown", settings, "Battle", "Reach the target", "Siege");
		e.placePlayerButton = button("PlacePlayerButton", settings, "Place player", null);
		e.placeTargetObjectButton = button("PlaceTargetButton", settings, "Place target", null);
		e.placeKingButton = button("PlaceKingButton", settings, "Place king", null);

		// There are 8 object slots and 24 troop slots for each side, named for example Object1 to
		// Object8 and RedTroop1 to RedTroop24.
		e.objectsScrollView = edScrollView("ObjectsScrollView", c, "Object", 8, typeof(ObjectSelectionImage)).GetComponent<ScrollRect>();
		e.enemyScrollView = edScrollView("RedTroopsScrollView", c, "RedTroop", 24, typeof(TroopSelectionImage));
		e.allyScrollView = edScrollView("BlueTroopsScrollView", c, "BlueTroop", 24, typeof(TroopSelectionImage));
		e.unitTypeSwitch = panel("UnitTypeSwitch", c).AddComponent<UI_Switch>();
		// The unit type switch has Red as its left option and Blue as its right.
		text("Text", panel("LeftSideOption", e.unitTypeSwitch.transform).transform, "Red");
		text("Text", panel("RightSideOption", e.unitTypeSwitch.transform).transform, "Blue");
		e.troopAmountSlider = slider("TroopAmountSlider", c, 1f, 100f, 10f);
		e.troopDistanceSlider = slider("TroopDistanceSlider", c, 0f, 10f, 1f);
		// One PlacementShapeSprite is made for each value of the enum, and each object is named
		// after its value.
		foreach (CustomBattleEditor.PlacementShape shape in Enum.GetValues(typeof(CustomBattleEditor.PlacementShape)))
		{
			ui(shape.ToString(), c, typeof(Image), typeof(PlacementShapeSprite)).GetComponent<PlacementShapeSprite>().placementShape = shape;
		}

		e.playerPrefab = Resources.Load<GameObject>("Prefabs/Character");
		e.targetMarkerPrefab = Resources.Load<GameObject>("Prefabs/TargetPoint");
		e.kingPrefab = Assets.king();
		e.unitRangeCircle = Engine.asset(() => new GameObject("RangeCircle", typeof(MeshRenderer)));
		e.highlightedObjectMaterial = edMaterial("HighlightedObject");
		e.blueUnitRangeCircle = edMaterial("BlueRangeCircle");
		e.redUnitRangeCircle = edMaterial("RedRangeCircle");
		e.highlightedRedMaterial = edMaterial("HighlightedRed");
		e.highlightedBlueMaterial = edMaterial("HighlightedBlue");
		e.defaultEnemyMaterial = edMaterial("Enemy");
		e.defaultAlliedMaterial = edMaterial("Ally");

		e.backToMenuPanel = panel("BackToMenuPanel", c);
		// BackToMenuButton loads MainMenu, while Stay only hides the panel again.
		button("BackToMenuButton", e.backToMenuPanel.transform, "Back to menu", null).gameObject.AddComponent<SceneLoadButton>().sceneName = "MainMenu";
		button("StayButton", e.backToMenuPanel.transform, "Stay", () => e.backToMenuPanel.SetActive(false));
		e.loadingScreenPanel = panel("LoadingPanel", c);
		e.loadingScreenProgressbar = ui("LoadingBar", e.loadingScreenPanel.transform, typeof(Image)).GetComponent<Image>();
		// The loading bar's fill starts at 0.
		e.loadingScreenProgressbar.fillAmount = 0f;
		e.blueUnitsText = text("BlueUnitsText", c, "0");
		e.redUnitsText = text("RedUnitsText", c, "0");
		// The cast holds because ui always adds a RectTransform.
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
		// The row template sits inside the list content and has an Icon image and a "Text" label.
		// The host's find can reach browser entries by that label.
		b.itemTemplate = panel("ItemTemplate", b.scrollRect.content);
		ui("Icon", b.itemTemplate.transform, typeof(Image));
		text("Text", b.itemTemplate.transform, "");
		return b;
	}

	/// <summary>
	/// Options are appended in the order given, so each option's index is its position in the
	/// argument list.
	/// </summary>
	static Dropdown edDropdown(string name, Transform parent, params string[] options)
	{
		Dropdown d = ui(name, parent, typeof(Image), typeof(Dropdown)).GetComponent<Dropdown>();
		foreach (string o in options)
		{
			d.options.Add(new Dropdown.OptionData(o));
		}
		return d;
	}

	/// <summary>
	/// The field displays its text through a child Text named "Text".
	/// </summary>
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
			// Slots are numbered from 1, so a prefix of "Object" with a count of 8 gives Object1
			// to Object8. Each slot gets an Image, the given slot script and a TextTooltip.
			ui(prefix + i, view.content, typeof(Image), slot, typeof(TextTooltip));
		}
		return view.gameObject;
	}

	static Material edMaterial(string name)
	{
		// Each material uses the Standard shader and carries the given name.
		return new Material(Shader.Find("Standard")) { name = name };
	}

	static void customBattleRuntime()
	{
		Camera cam = camera("Main Camera", new Vector3(150f, 20f, 130f), new Vector3(30f, 0f, 0f));
		Transform c = battleUI();
		// battleUI has just created the TimeController and PauseMenu, so these lookups by name
		// find them.
		TimeController time = GameObject.Find("TimeController").GetComponent<TimeController>();
		PauseMenu pause = c.Find("PauseMenu").GetComponent<PauseMenu>();
		UnitManager units = obj("UnitManager", null, typeof(UnitManager)).GetComponent<UnitManager>();
		GameStatePanel state = panel("GameStatePanel", c).AddComponent<GameStatePanel>();
		state.blueAmountText = text("BlueAmountText", state.transform, "");
		state.redAmountText = text("RedAmountText", state.transform, "");

		// The end game panel is a root of its own, not a child of the canvas. Its menu offers a
		// return to MainMenu or to the editor through loadCustomBattleEditor.
		EndGamePanel end = ui("EndGamePanel", null, typeof(EndGamePanel)).GetComponent<EndGamePanel>();
		end.unitManager = units;
		end.timeController = time;
		end.pauseMenu = pause;
		end.background = panel("EndGameBackground", end.transform).GetComponent<Image>();
		end.resultText = text("ResultText", end.background.transform, "");
		end.backgroundPauseMenu = panel("EndGameMenu", end.transform).GetComponent<Image>();
		button("BackToMenuButton", end.backgroundPauseMenu.transform, "Back to menu", null).gameObject.AddComponent<SceneLoadButton>().sceneName = "MainMenu";
		button("ReturnToEditorButton", end.backgroundPauseMenu.transform, "Return to editor", end.loadCustomBattleEditor);
		end.redWinColor = Color.red;
		end.blueWinColor = Color.blue;
		end.goodColor = Color.green;

		// The start canvas receives the camera, time controller, pause menu, end panel and unit
		// manager, and its Start button calls startGame.
		CustomBattleStartCanvas start = ui("CustomBattleStartCanvas", c, typeof(CustomBattleStartCanvas)).GetComponent<CustomBattleStartCanvas>();
		start.environmentGenerator = generator();
		start.timeController = time;
		start.pauseMenu = pause;
		start.endGamePanel = end;
		start.sceneCamera = cam;
		start.unitManager = units;
		button("StartButton", start.transform, "Start", start.startGame);
	}

	// ---- campaign ----

	/// <summary>The campaign levels: name, description, and the weapon and shield (by prefab name) the player takes in.</summary>
	static readonly string[][] campaignLevels =
	{
		new[] { "The Gate", "Take the key from the guards and pass the wall.", "Long Sword", null },
		new[] { "The Archers", "Archers hold the field before the wall. Find the key carrier.", "Long Sword", null },
		new[] { "The Last Stand", "No more keys: the gate stands open, reach the marker alive.", "Long Sword", null },
	};

	/// <summary>
	/// The shield list or the weapon list is searched for the first prefab whose name equals the
	/// given name exactly, with Assets.sword() appended to the weapons. The result is null when
	/// nothing matches, and a null name never matches.
	/// </summary>
	static GameObject campaignGear(string name, bool shield)
	{
		WeaponDatabase db = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase");
		return (shield ? db.shields.Select(s => s.prefab) : db.weapons.Select(w => w.prefab).Append(Assets.sword())).FirstOrDefault(p => p != null && p.name == name);
	}

	/// <summary>The map: a flag node per level in a row along x (4 m apart), seen by the panning camera.</summary>
	static void campaignLevelSelection()
	{
		Camera cam = camera("Main Camera", new Vector3(0f, 4f, -12f), new Vector3(10f, 0f, 0f));
		CampaignLevelSelectionCamera pan = cam.gameObject.AddComponent<CampaignLevelSelectionCamera>();
		pan.minPos = new Vector3(-4f, 0f, 0f);
		// With three levels the nodes stand at x = -4, 0 and 4, and the camera may pan from x = -4
		// to 4 times the level count.
		pan.maxPos = new Vector3(4f * campaignLevels.Length, 0f, 0f);
		CampaignLevelSelection selection = obj("CampaignLevelSelection", null, typeof(CampaignLevelSelection)).GetComponent<CampaignLevelSelection>();
		selection.lockedMaterial = new Material(Shader.Find("Standard")) { name = "Locked" };
		selection.unlockedMaterial = new Material(Shader.Find("Standard")) { name = "Unlocked" };
		selection.currentMaterial = new Material(Shader.Find("Standard")) { name = "Current" };
		for (int i = 0; i < campaignLevels.Length; i++)
		{
			CampaignLevelNode node = obj("LevelNode_" + (i + 1), null, typeof(BoxCollider), typeof(CampaignLevelNode)).GetComponent<CampaignLevelNode>();
			node.transform.position = new Vector3(4f * i - 4f, 0f, 0f);
			// The box runs from the ground up to 3 m and is 1.5 m wide and 0.5 m deep.
			node.GetComponent<BoxCollider>().size = new Vector3(1.5f, 3f, 0.5f);
			node.GetComponent<BoxCollider>().center = new Vector3(0f, 1.5f, 0f);
			obj("Flag", node.transform, typeof(SkinnedMeshRenderer), typeof(Cloth)).transform.localPosition = new Vector3(0.5f, 2.5f, 0f);
			node.levelIndex = i;
			// Each node gets its index from 0, the name and description from its row, a blank 64
			// by 64 icon, and the gear looked up by name.
			node.levelName = campaignLevels[i][0];
			node.levelDescription = campaignLevels[i][1];
			node.levelIcon = Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), Vector2.zero);
			node.weaponPrefab = campaignGear(campaignLevels[i][2], false);
			node.shieldPrefab = campaignGear(campaignLevels[i][3], true);
		}
		Transform c = canvas();
		CampaignLevelPreviewScreen preview = ui("CampaignLevelPreviewScreen", c, typeof(CampaignLevelPreviewScreen)).GetComponent<CampaignLevelPreviewScreen>();
		selection.previewScreen = preview;
		preview.backgroundImage = ui("LevelIcon", preview.transform, typeof(Image)).GetComponent<Image>();
		preview.chapterText = text("ChapterText", preview.transform, "");
		preview.levelNameText = text("LevelNameText", preview.transform, "");
		preview.levelDescriptionText = text("LevelDescriptionText", preview.transform, "");
		preview.playButton = button("PlayButton", preview.transform, "Play", null);
		button("PreviewCloseButton", preview.transform, "Close", preview.Hide);
		preview.backToMenuButton = button("BackToMenuButton", preview.transform, "Back to menu", null);
		preview.backToMenuButton.gameObject.AddComponent<SceneLoadButton>().sceneName = "MainMenu";
		// Every child except the last is deactivated. In creation order the last child is
		// BackToMenuButton, so the icon, texts, play button and close button start hidden while
		// the back button stays visible.
		for (int i = 0; i < preview.transform.childCount - 1; i++)
		{
			preview.transform.GetChild(i).gameObject.SetActive(false);
		}
	}

	/// <summary>A door leaf on its hinge at x (on the wall), swung open by its own legacy Animation clip.</summary>
	static Animation campaignDoor(string name, Transform wall, float x, float openAngle)
	{
		GameObject hinge = obj(name, wall, typeof(Animation));
		hinge.transform.localPosition = new Vector3(x, 0f, 0f);
		// The leaf is 2 m wide and 4 m tall with its bottom on the ground. It is offset 1 m toward
		// the middle, so Door1's hinge at x = -2 covers -2 to 0 and Door2's hinge at x = 2 covers
		// 0 to 2.
		Assets.block("Leaf", hinge.transform, new Vector3(x < 0f ? 1f : -1f, 2f, 0f), new Vector3(2f, 4f, 0.3f));
		AnimationClip clip = new AnimationClip { name = name + "Open", length = 2f };
		// The curve turns the child named "Leaf" from 0 to openAngle over 2 seconds. Door1 uses
		// -85 and Door2 uses 85, so the two leaves swing in opposite directions.
		clip.SetCurve("Leaf", typeof(Transform), "localEulerAngles.y", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, openAngle)));
		Animation a = hinge.GetComponent<Animation>();
		// The clip does not play at load. It is stored under its own name, for example Door1Open,
		// so it can be played by that name.
		a.playAutomatically = false;
		a.clip = clip;
		a.AddClip(clip, clip.name);
		return a;
	}

	/// <summary>A level: the player starts at z = -30, red units hold the field before the wall (z = 10), the
	/// target is behind it at z = 25. The last level has no doors and no key.</summary>
	static void campaignLevel(int level)
	{
		// Only the final level, for example level 3 of 3, counts as last. It gets no wall, doors
		// or key.
		bool last = level == campaignLevels.Length;
		GameObject terrain = obj("TerrainPlane", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
		terrain.layer = LayerMask.NameToLayer("TerrainPlane");
		terrain.GetComponent<BoxCollider>().center = new Vector3(0f, -0.5f, 0f);
		terrain.GetComponent<BoxCollider>().size = new Vector3(300f, 1f, 300f);
		obj("TargetMarker", null, typeof(MeshRenderer)).transform.position = new Vector3(0f, 0f, 25f);
		CampaignController controller = obj("CampaignController", null, typeof(CampaignController)).GetComponent<CampaignController>();
		controller.lastLevel = last;
		// The level number minus one gives the terrain type value, so level 1 uses value 0 and
		// level 2 uses value 1.
		controller.terrainType = (CustomBattleData.CustomTerrainData.TerrainType)(level - 1);
		if (!last)
		{
			controller.campaignWall = obj("CampaignWall", null);
			// The wall's z position comes from Assets.campaignWallZ. Both door hinges are children
			// of the wall.
			controller.campaignWall.transform.position = new Vector3(0f, 0f, Assets.campaignWallZ);
			controller.door1Animation = campaignDoor("Door1", controller.campaignWall.transform, -2f, -85f);
			controller.door2Animation = campaignDoor("Door2", controller.campaignWall.transform, 2f, 85f);
		}
		controller.environmentGenerator = generator();
		UnitManager units = obj("UnitManager", null, typeof(UnitManager)).GetComponent<UnitManager>();
		EnemyDatabase.EnemyDatabaseEnemy[] red = Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase").getRedUnits();
		foreach (string troop in campaignTroops[level - 1])
		{
			// A troop such as "Archer -3 4" takes the first red unit whose prefab name starts with
			// "Archer" and places it at x = -3, z = 4.
			string[] t = troop.Split(' ');
			GameObject prefab = red.First(e => e.prefab.name.StartsWith(t[0])).prefab;
			// The instance is renamed to the prefab's name, which drops the suffix that
			// instantiation adds.
			UnityEngine.Object.Instantiate(prefab, new Vector3(float.Parse(t[1]), 0f, float.Parse(t[2])), Quaternion.identity).name = prefab.name;
		}
		// The player starts at z = -30, turned 90 degrees about the vertical axis.
		GameObject player = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Character"), new Vector3(0f, 0f, -30f), Quaternion.Euler(0f, 90f, 0f));
		player.name = "Character";
		Transform c = battleUI();
		CampaignEndGamePanel end = campaignEndGamePanel(c);
		controller.endGamePanel = end;
		end.unitManager = units;
		// This lookup must come after battleUI, which creates TimeController.
		end.timeController = GameObject.Find("TimeController").GetComponent<TimeController>();
		end.pauseMenu = c.GetComponentInChildren<PauseMenu>();
	}

	/// <summary>The red troops of each level: prefab name (of the enemy database) and place x z. Guards stand 12 m
	/// apart on the way to the gate, so the player meets them one at a time.</summary>
	static readonly string[][] campaignTroops =
	{
		new[] { "Swordsman 0 -8", "Swordsman 0 4" },
		new[] { "Swordsman 0 -8", "Archer -3 4", "Archer 3 4" },
		new[] { "Swordsman 0 -8", "Swordsman 0 4", "Swordsman 0 16" },
	};

	/// <summary>The campaign's end panel: result, and retry (child 0), next level and menu buttons.</summary>
	static CampaignEndGamePanel campaignEndGamePanel(Transform c)
	{
		CampaignEndGamePanel end = ui("EndGamePanel", c, typeof(CampaignEndGamePanel)).GetComponent<CampaignEndGamePanel>();
		end.background = panel("ResultBackground", end.transform).GetComponent<Image>();
		end.resultText = text("ResultText", end.background.transform, "");
		end.backgroundPauseMenu = panel("EndGameMenu", end.transform).GetComponent<Image>();
		// RetryButton is made first, so it is child 0 of EndGameMenu. It gets no listener here.
		button("RetryButton", end.backgroundPauseMenu.transform, "Retry", null);
		end.nextLevelButton = button("NextLevelButton", end.backgroundPauseMenu.transform, "Next level", null);
		button("MenuButton", end.backgroundPauseMenu.transform, "Back to menu", null).gameObject.AddComponent<SceneLoadButton>().sceneName = "MainMenu";
		end.redWinColor = Color.red;
		end.blueWinColor = Color.blue;
		end.goodColor = Color.green;
		return end;
	}

	// ---- endless arena ----

	/// <summary>The parts every battle scene needs: TimeController, CursorController, and on the canvas the HUD
	/// (crosshair, pickup notices, bow crosshair, key notice, reload bar, siege notice) and the PauseMenu with its
	/// panel and SpectateHUD prefab. Returns the canvas.</summary>
	public static Transform battleUI()
	{
		// Both controllers are roots named TimeController and CursorController. Several builders
		// look them up with GameObject.Find, so these names must not change.
		obj("TimeController", null, typeof(TimeController));
		obj("CursorController", null, typeof(CursorController));
		Transform c = canvas();
		HUD hud = ui("HUD", c, typeof(HUD)).GetComponent<HUD>();
		hud.crosshair = panel("Crosshair", hud.transform).GetComponent<Image>();
		hud.crosshairDefaultColor = Color.white;
		hud.crosshairAimColor = Color.red;
		hud.pickUpNotice = panel("PickupNotice", hud.transform).GetComponent<Image>();
		hud.pickUpText = text("PickupText", hud.pickUpNotice.transform, "");
		hud.pickUpShieldNotice = panel("PickupShieldNotice", hud.transform).GetComponent<Image>();
		hud.pickUpShieldText = text("PickupShieldText", hud.pickUpShieldNotice.transform, "");
		hud.bowCrosshair = panel("BowCrosshair", hud.transform).GetComponent<Image>();
		hud.bowCrosshair.sprite = Assets.sprite("BowCrosshair");
		hud.keyNotice = panel("KeyNotice", hud.transform);
		text("KeyNoticeText", hud.keyNotice.transform, "You picked up the key!");
		hud.reloadBackground = panel("ReloadBackground", hud.transform);
		hud.reloadProgress = panel("ReloadProgress", hud.reloadBackground.transform).GetComponent<Image>();
		hud.siegeNoticeBackground = panel("SiegeNotice", hud.transform);
		hud.siegeNoticeText = text("SiegeNoticeText", hud.siegeNoticeBackground.transform, "");
		// The pause menu is a direct child of the canvas named PauseMenu, which is how
		// customBattleRuntime finds it.
		PauseMenu pause = ui("PauseMenu", c, typeof(PauseMenu)).GetComponent<PauseMenu>();
		pause.backGroundPanel = panel("PausePanel", pause.transform).GetComponent<Image>();
		pause.continueButton = button("ContinueButton", pause.backGroundPanel.transform, "Continue", null);
		pause.spectateButton = button("SpectateButton", pause.backGroundPanel.transform, "Spectate", null);
		pause.retryButton = button("RetryButton", pause.backGroundPanel.transform, "Retry", null);
		pause.backToMenuButton = button("BackToMenuButton", pause.backGroundPanel.transform, "Back to menu", null);
		pause.SpectateHUDPrefab = Engine.asset(spectateHUD);
		return c;
	}

	/// <summary>The SpectateHUD prefab: its own canvas with the toolbar (pause/continue, speed slider and label,
	/// screenshot button).</summary>
	static GameObject spectateHUD()
	{
		SpectateHUD hud = ui("SpectateHUD", null, typeof(SpectateHUD)).GetComponent<SpectateHUD>();
		hud.toolbar = panel("Toolbar", hud.transform);
		hud.pauseContinueButton = button("PauseContinueButton", hud.toolbar.transform, "Pause", null);
		// Pause and continue each get their own 1 by 1 sprite.
		hud.pauseSprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
		hud.continueSprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
		hud.timeScaleSlider = ui("TimeScaleSlider", hud.toolbar.transform, typeof(Slider)).GetComponent<Slider>();
		// The speed runs from 0.1 to 2 and starts at 1, which matches the label's starting "100%".
		hud.timeScaleSlider.minValue = 0.1f;
		hud.timeScaleSlider.maxValue = 2f;
		hud.timeScaleSlider.value = 1f;
		hud.timeScaleText = text("TimeScaleText", hud.toolbar.transform, "100%");
		hud.screenshotButton = button("ScreenshotButton", hud.toolbar.transform, "Screenshot", null);
		return hud.gameObject;
	}

	/// <summary>A mesh of the given points only (vertices, no triangles): the arena's seat and flag points.</summary>
	static MeshFilter points(string name, Transform parent, int count, float radius, float low, float high)
	{
		Vector3[] v = new Vector3[count];
		for (int i = 0; i < count; i++)
		{
			// The points are spread evenly around the circle, so 120 points lie 3 degrees apart.
			// Heights cycle in four steps through i % 4: from 4 to 16 they are 4, 8, 12 and 16,
			// and from 20 to 45 they are about 20, 28.3, 36.7 and 45.
			float a = i * 2f * Mathf.PI / count;
			v[i] = new Vector3(Mathf.Cos(a) * radius, low + (high - low) * (i % 4) / 3f, Mathf.Sin(a) * radius);
		}
		MeshFilter f = obj(name, parent, typeof(MeshFilter)).GetComponent<MeshFilter>();
		f.sharedMesh = new Mesh { vertices = v };
		return f;
	}

	static void endlessArena()
	{
		Arena arena = obj("Arena", null, typeof(Arena)).GetComponent<Arena>();
		GameObject floor = obj("ArenaFloor", arena.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
		// the floor, and the stands' wall round it (31 m out, 20 m high) that stops what misses
		List<Vector3> v = new List<Vector3> { new Vector3(-40, 0, -40), new Vector3(-40, 0, 40), new Vector3(40, 0, 40), new Vector3(40, 0, -40) };
		// The floor is two triangles over an 80 by 80 square.
		List<int> tris = new List<int> { 0, 1, 2, 0, 2, 3 };
		// There are 24 wall segments of 15 degrees each, closing the full circle. Each adds four
		// vertices, bottom and top at both ends, and two triangles that index those four
		// just-added vertices. The mesh ends with 100 vertices.
		for (int i = 0; i < 24; i++)
		{
			Vector3 a = Quaternion.Euler(0f, 15f * i, 0f) * new Vector3(0f, 0f, 31f), b = Quaternion.Euler(0f, 15f * (i + 1), 0f) * new Vector3(0f, 0f, 31f);
			v.AddRange(new[] { a, a + Vector3.up * 20f, b + Vector3.up * 20f, b });
			tris.AddRange(new[] { v.Count - 4, v.Count - 3, v.Count - 2, v.Count - 4, v.Count - 2, v.Count - 1 });
		}
		Mesh ground = new Mesh { vertices = v.ToArray(), triangles = tris.ToArray() };
		// The same mesh is used both for drawing and for collision.
		floor.GetComponent<MeshFilter>().sharedMesh = ground;
		floor.GetComponent<MeshCollider>().sharedMesh = ground;
		arena.arenaObject = floor;
		// Fan seats lie on a 32 m circle, just outside the 31 m wall, between 4 m and 16 m up.
		// Flag points lie 36 m out, between 20 m and 45 m up.
		arena.possibleUnitPointsMeshFilter = points("FanPoints", arena.transform, 120, 32f, 4f, 16f);
		arena.possibleFlagPointsMeshFilter = points("FlagPoints", arena.transform, 40, 36f, 20f, 45f);
		arena.characterFanAmount = 30;
		arena.flagAmount = 12;
		arena.confettiAmount = 20;
		arena.characterFanMaterials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
		// Flags use the same two materials as the fans.
		arena.flagMaterials = arena.characterFanMaterials;
		arena.characterFanPrefabs = Engine.asset(() => new[] { obj("Fan", null, typeof(MeshFilter), typeof(MeshRenderer)), fanWaving() });
		arena.flagPrefabs = Engine.asset(() => new[] { flag() });
		arena.confetti_red = Engine.asset(() => obj("Confetti_Red", null, typeof(ParticleSystem)));
		arena.confetti_blue = Engine.asset(() => obj("Confetti_Blue", null, typeof(ParticleSystem)));
		arena.spawnPoints = new GameObject[4];
		for (int i = 0; i < 4; i++)
		{
			arena.spawnPoints[i] = obj("SpawnPoint" + (i + 1), arena.transform);
			// Spawn points are 20 m from the center at 90 degree steps and 0.1 m up: (0, 0.1, 20),
			// then (20, 0.1, 0), then (0, 0.1, -20), then (-20, 0.1, 0).
			arena.spawnPoints[i].transform.position = Quaternion.Euler(0f, 90f * i, 0f) * new Vector3(0f, 0.1f, 20f);
		}
		obj("GladiatorArenaAmbience", null, typeof(AudioSource), typeof(AudioChorusFilter), typeof(GladiatorArenaAmbience)).GetComponent<AudioSource>().clip = Assets.clip("Crowd", 60f);
		obj("UnitManager", null, typeof(UnitManager));
		GameObject player = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Character"), new Vector3(0f, 0.1f, 0f), Quaternion.identity);
		player.name = "Character";
		// The variants differ in how much the player can take: Light 200, Medium 100, Hard 50 health.
		string variant = SceneManager.GetActiveScene().name;
		// Any variant name not ending in Light or Medium gets 50 health, which covers Hard.
		player.GetComponent<HealthComponent>().maxHealth = variant.EndsWith("Light") ? 200f : variant.EndsWith("Medium") ? 100f : 50f;
		Assets.arm(player, Assets.sword());
		Transform c = battleUI();
		GladiatorArenaScreen screen = ui("GladiatorArenaScreen", c, typeof(GladiatorArenaScreen)).GetComponent<GladiatorArenaScreen>();
		screen.backgroundImage = panel("ScorePanel", screen.transform).GetComponent<Image>();
		screen.scoreText = text("ScoreText", screen.backgroundImage.transform, "");
		screen.newHighscoreImage = panel("NewHighscore", screen.backgroundImage.transform).GetComponent<Image>();
		text("NewHighscoreText", screen.newHighscoreImage.transform, "New highscore!");
		screen.dedicatedPauseMenu = panel("ArenaMenu", screen.transform).GetComponent<Image>();
		// Retry reloads whichever arena variant is currently active, taken from the scene name.
		button("ArenaRetryButton", screen.dedicatedPauseMenu.transform, "Retry", null).gameObject.AddComponent<SceneLoadButton>().sceneName = SceneManager.GetActiveScene().name;
		button("ArenaMenuButton", screen.dedicatedPauseMenu.transform, "Back to menu", null).gameObject.AddComponent<SceneLoadButton>().sceneName = "MainMenu";
		screen.player = player;
		screen.timeController = GameObject.Find("TimeController").GetComponent<TimeController>();
		screen.cursorController = GameObject.Find("CursorController").GetComponent<CursorController>();
		screen.goodColor = Color.green;
		screen.badColor = Color.red;
	}

	/// <summary>A fan that cheers with its own legacy Animation (the arena turns it on).</summary>
	static GameObject fanWaving()
	{
		GameObject fan = obj("FanWaving", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(Animation));
		AnimationClip cheer = new AnimationClip { name = "Cheer", length = 1f, wrapMode = WrapMode.Loop };
		// An empty path animates the fan itself. It rises 0.3 m and falls back within 1 second,
		// looping.
		cheer.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.3f), new Keyframe(1f, 0f)));
		Animation a = fan.GetComponent<Animation>();
		a.clip = cheer;
		a.AddClip(cheer, "Cheer");
		a.enabled = false;
		return fan;
	}

	static GameObject flag()
	{
		// A flag is a pole with a Cloth child that has its own mesh.
		GameObject pole = obj("Flag", null, typeof(MeshRenderer));
		obj("Cloth", pole.transform, typeof(MeshFilter), typeof(MeshRenderer));
		return pole;
	}

	// ---- conquest and king of the hill ----

	/// <summary>MainMenu's ConquestPanel and KingOfTheHillPanel: map selector, sliders, toggles and the Play buttons.</summary>
	static void modePanels(Transform c, EquipmentPanel equipment)
	{
		// The panels are found by the names panelButton gave them in mainMenu, so this must run
		// after those panelButton calls.
		Transform p = c.Find("ConquestPanel");
		ConquestPlayButton cq = button("ConquestPlayButton", p, "Play", null).gameObject.AddComponent<ConquestPlayButton>();
		cq.mapSelector = mapSelector("Conquest", p, Assets.conquestMaps());
		// Each slider takes a minimum, maximum and start value. For example, tickets run from 10
		// to 500 and start at 200.
		cq.playerAmountSlider = setting("ConquestPlayerAmount", p, 1, 30, 10);
		cq.ticketsSlider = setting("ConquestTickets", p, 10, 500, 200);
		cq.respawnTimeSlider = setting("ConquestRespawnTime", p, 1, 30, 5);
		cq.flagCaptureSlider = setting("ConquestFlagCaptureTime", p, 1, 30, 10);
		cq.fairTeamsToggle = toggle("ConquestFairTeamsToggle", p, true);
		cq.infantryOnlyToggle = toggle("ConquestInfantryOnlyToggle", p, false);
		cq.equipmentPanel = equipment;
		p = c.Find("KingOfTheHillPanel");
		KingOfTheHillPlayButton k = button("KingOfTheHillPlayButton", p, "Play", null).gameObject.AddComponent<KingOfTheHillPlayButton>();
		k.mapSelector = mapSelector("KingOfTheHill", p, Assets.kingOfTheHillMaps());
		k.playerAmount = setting("KingOfTheHillPlayerAmount", p, 1, 30, 10);
		k.captureTime = setting("KingOfTheHillCaptureTime", p, 1, 10, 3);
		k.respawnTime = setting("KingOfTheHillRespawnTime", p, 1, 30, 5);
		k.fairTeams = toggle("KingOfTheHillFairTeamsToggle", p, true);
		k.equipmentPanel = equipment;
	}

	static MapSelector mapSelector(string mode, Transform parent, Map[] maps)
	{
		// The selector and its buttons are named after the mode, for example ConquestMapSelector
		// and ConquestMapLeftButton.
		MapSelector m = ui(mode + "MapSelector", parent, typeof(Image), typeof(MapSelector)).GetComponent<MapSelector>();
		m.maps = maps;
		m.leftButton = button(mode + "MapLeftButton", m.transform, "<", null);
		m.rightButton = button(mode + "MapRightButton", m.transform, ">", null);
		return m;
	}

	/// <summary>A whole-number slider with its value label.</summary>
	static Slider setting(string name, Transform parent, float min, float max, float value)
	{
		Slider s = slider(name + "Slider", parent, min, max, value);
		s.wholeNumbers = true;
		// The label is named after the setting plus "Text" and sits beside the slider under the
		// same parent, not inside it.
		s.gameObject.AddComponent<SliderValueToText>().displayText = text(name + "Text", parent, "");
		return s;
	}

	/// <summary>Conquest: the game panel with a progress bundle per flag of the chosen map, tickets, respawn panel, end panel.</summary>
	static void conquest()
	{
		Transform c = battleUI();
		TimeController time = GameObject.Find("TimeController").GetComponent<TimeController>();
		ConquestGamePanel g = ui("ConquestGamePanel", c, typeof(ConquestGamePanel)).GetComponent<ConquestGamePanel>();
		g.tc = time;
		g.environmentGenerator = generator();
		g.unitManager = obj("UnitManager", null, typeof(Conquest_UnitManager)).GetComponent<UnitManager>();
		// There is one bar for each flag of the chosen map. With no map chosen there are none, and
		// the bars are lettered A, B and C for indexes 0, 1 and 2.
		g.flags = new ConquestGamePanel.ConquestFlagProgressBundle[ConquestData.mapPrefab != null ? ConquestData.mapPrefab.GetComponent<ConquestMap>().flags.Length : 0];
		for (int i = 0; i < g.flags.Length; i++)
		{
			Slider bar = slider("FlagProgressbar_" + (char)('A' + i), g.transform, 0f, 1f, 0f);
			bar.fillRect = ui("Fill", bar.transform, typeof(Image)).GetComponent<RectTransform>();
			g.flags[i] = new ConquestGamePanel.ConquestFlagProgressBundle { progressbar = bar };
		}
		g.neutralColor = Color.white;
		g.blueColor = Color.blue;
		g.redColor = Color.red;
		g.blueTicketsText = text("BlueTicketsText", g.transform, "");
		g.blueTicketsProgressbar = panel("BlueTicketsProgressbar", g.transform).GetComponent<Image>();
		g.redTicketsText = text("RedTicketsText", g.transform, "");
		g.redTicketsProgressbar = panel("RedTicketsProgressbar", g.transform).GetComponent<Image>();
		g.currentFlagProgressbar = panel("CurrentFlagProgressbar", panel("CurrentFlag", g.transform).transform).GetComponent<Image>();
		g.neutralFlagMaterial = Assets.flagMaterial("Neutral");
		g.blueFlagMaterial = Assets.flagMaterial("Blue");
		g.redFlagMaterial = Assets.flagMaterial("Red");
		// The out argument stores the panel's slider directly in the game panel's
		// respawnProgressbar field.
		g.respawnPanel = respawnPanel(c, out g.respawnProgressbar);
		endPanel<ConquestEndGamePanel>(c, g.unitManager, time).conquestGamePanel = g;
	}

	/// <summary>King of the Hill: timer sliders and texts, respawn panel and camera, the hill flag, end panel.</summary>
	static void kingOfTheHill()
	{
		Transform c = battleUI();
		TimeController time = GameObject.Find("TimeController").GetComponent<TimeController>();
		KingOfTheHillGamePanel g = ui("KingOfTheHillGamePanel", c, typeof(KingOfTheHillGamePanel)).GetComponent<KingOfTheHillGamePanel>();
		g.tc = time;
		g.environmentGenerator = generator();
		// The mode's own unit manager subclass is stored in the field under its base type.
		g.unitManager = obj("UnitManager", null, typeof(KingOfTheHill_UnitManager)).GetComponent<UnitManager>();
		// Both team bars start full, at 1.
		g.blueTeamProgressbar = slider("BlueTeamProgressbar", g.transform, 0f, 1f, 1f);
		g.blueTeamText = text("BlueTeamText", g.transform, "");
		g.redTeamProgressbar = slider("RedTeamProgressbar", g.transform, 0f, 1f, 1f);
		g.redTeamText = text("RedTeamText", g.transform, "");
		g.respawnPanel = respawnPanel(c, out g.respawnProgressbar);
		g.respawnCamera = obj("RespawnCamera", null, typeof(Camera)).GetComponent<Camera>();
		g.ownerFlagPrefab = Assets.hillFlag();
		g.neutralFlagMaterial = Assets.flagMaterial("Neutral");
		g.blueFlagMaterial = Assets.flagMaterial("Blue");
		g.redFlagMaterial = Assets.flagMaterial("Red");
		endPanel<KingOfTheHillEndGamePanel>(c, g.unitManager, time).kingOfTheHillGamePanel = g;
	}

	static GameObject respawnPanel(Transform c, out Slider progressbar)
	{
		GameObject p = panel("RespawnPanel", c);
		text("RespawnText", p.transform, "Respawning...");
		progressbar = slider("RespawnProgressbar", p.transform, 0f, 1f, 0f);
		// The respawn slider runs from 0 to 1, starts at 0, and carries a ProgressbarLerp.
		progressbar.gameObject.AddComponent<ProgressbarLerp>();
		return p;
	}

	/// <summary>A mode's end panel: result background and text, and its own menu (retry, back to menu).</summary>
	static T endPanel<T>(Transform c, UnitManager units, TimeController time) where T : EndGamePanel
	{
		// The panel is named after its type, for example ConquestEndGamePanel or
		// KingOfTheHillEndGamePanel.
		T end = ui(typeof(T).Name, c, typeof(T)).GetComponent<T>();
		end.unitManager = units;
		end.timeController = time;
		end.pauseMenu = c.GetComponentInChildren<PauseMenu>();
		end.background = panel("EndGameBackground", end.transform).GetComponent<Image>();
		end.resultText = text("ResultText", end.background.transform, "");
		end.backgroundPauseMenu = panel("EndGameMenu", end.transform).GetComponent<Image>();
		// Retry reloads the current scene by name, and the menu button loads MainMenu.
		button("EndRetryButton", end.backgroundPauseMenu.transform, "Retry", null).gameObject.AddComponent<SceneLoadButton>().sceneName = SceneManager.GetActiveScene().name;
		button("EndBackToMenuButton", end.backgroundPauseMenu.transform, "Back to menu", null).gameObject.AddComponent<SceneLoadButton>().sceneName = "MainMenu";
		end.redWinColor = Color.red;
		end.blueWinColor = Color.blue;
		end.goodColor = Color.green;
		return end;
	}

	// ---- icon generator ----

	/// <summary>
	/// The icon generator first, so its Start lists only the units placed here (not the riders their
	/// Start spawns); then the camera, the environment generator and a foot unit, a horse and an
	/// elephant (its rider comes from the prefab), placed as scene objects keep the prefab's name.
	/// </summary>
	static void iconGenerator()
	{
		IconGenerator icons = obj("IconGenerator", null, typeof(IconGenerator)).GetComponent<IconGenerator>();
		// Icons render into a 512 by 512 texture with a 24-bit depth buffer. The icon camera is
		// placed and turned as the generator's own unit camera settings say.
		icons.iconRenderTexture = new RenderTexture(512, 512, 24);
		icons.unitPos = new Vector3(0f, 0f, 0f);
		icons.unitCameraPosition = new Vector3(0f, 2f, -6f);
		icons.unitCameraRotation = new Vector3(10f, 0f, 0f);
		camera("Icon Camera", icons.unitCameraPosition, icons.unitCameraRotation);
		generator();
		GameObject[] prefabs = Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase").enemies.Select(e => e.prefab).ToArray();
		// Picks, in the enemy database's order, the first unit with neither horse nor elephant AI,
		// the first with horse AI, and the first with elephant AI. First throws if any of the
		// three is missing.
		GameObject[] picked =
		{
			prefabs.First(p => p.GetComponent<Horse_AI>() == null && p.GetComponent<Elephant_AI>() == null),
			prefabs.First(p => p.GetComponent<Horse_AI>() != null),
			prefabs.First(p => p.GetComponent<Elephant_AI>() != null)
		};
		for (int i = 0; i < picked.Length; i++)
		{
			// The three units stand at x = 20, 40 and 60 with z = 20, each keeping its prefab's
			// name.
			GameObject unit = UnityEngine.Object.Instantiate(picked[i], new Vector3(20f * (i + 1), 0f, 20f), Quaternion.identity);
			unit.name = picked[i].name;
		}
	}
}
