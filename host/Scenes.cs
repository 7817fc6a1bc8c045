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
		music.GetComponent<AmbientMusic>().fixedSceneMusic = new[] { new AmbientMusic.FixedSceneMusic { sceneName = "EndlessArena_Light", clip = Assets.clip("Arena_Music", 60f) } };
		obj("SceneTimeFix", null, typeof(SceneTimeFix));
		obj("ScreenshotController", null, typeof(ScreenshotController));
		camera("Main Camera", Vector3.zero, Vector3.zero);
	}

	static void mainMenu()
	{
		GameObject rig = obj("CameraRig", null);
		Camera cam = camera("Main Camera", Vector3.zero, Vector3.zero);
		cam.transform.SetParent(rig.transform, false);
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
		button("SiegeModeButton", modes.transform, "Siege Mode", null).gameObject.AddComponent<SiegeModeButton>();
		button("CampaignButton", modes.transform, "Campaign", null).gameObject.AddComponent<SceneLoadButton>().sceneName = "CampaignLevelSelection";
		panelButton("ConquestModeButton", modes.transform, "Conquest", "ConquestPanel", c);
		panelButton("KingOfTheHillModeButton", modes.transform, "King of the Hill", "KingOfTheHillPanel", c);
		GameObject multiplayer = panel("MultiplayerPanel", c);
		text("MultiplayerText", multiplayer.transform, "Multiplayer");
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
		button("EquipmentButton", c, "Equipment", null).gameObject.AddComponent<SetActiveButton>().panel = menu.equipmentPanel;
		modePanels(c, menu.equipmentPanel.GetComponent<EquipmentPanel>());
	}

	/// <summary>A GamemodePanelButton and the panel it toggles.</summary>
	static GameObject panelButton(string name, Transform parent, string label, string panelName, Transform panelParent)
	{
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
		settings.GetComponent<RectTransform>().anchoredPosition = flyout.hiddenPosition;
		flyout.flyOutButton = button("SettingsButton", c, "Settings", null);
		flyout.flyInButton = button("SettingsCloseButton", c, "Close settings", null);
		foreach (string name in new[] { "music", "soundEffects", "blood", "dismemberment" })
		{
			BooleanPlayerPrefsToggle t = toggle(char.ToUpper(name[0]) + name.Substring(1) + "Toggle", settings.transform, true).gameObject.AddComponent<BooleanPlayerPrefsToggle>();
			t.playerPrefsValue = name;
			t.settingsVariableName = name;
		}
		foreach (string name in new[] { "musicVolume", "soundEffectVolume", "mouseSensitivity" })
		{
			bool sensitivity = name == "mouseSensitivity";
			Slider s = slider(char.ToUpper(name[0]) + name.Substring(1) + "Slider", settings.transform, sensitivity ? 1f : 0f, sensitivity ? 10f : 1f, (float)typeof(Settings).GetField(name).GetValue(null));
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
		button("EquipmentCloseButton", p.transform, "Close", () => p.SetActive(false));
		return e;
	}

	// ---- custom battle ----

	static void customBattleEditor()
	{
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

	/// <summary>MainMenu's ConquestPanel and KingOfTheHillPanel: map selector, sliders, toggles and the Play buttons.</summary>
	static void modePanels(Transform c, EquipmentPanel equipment)
	{
		Transform p = c.Find("ConquestPanel");
		ConquestPlayButton cq = button("ConquestPlayButton", p, "Play", null).gameObject.AddComponent<ConquestPlayButton>();
		cq.mapSelector = mapSelector("Conquest", p, Assets.conquestMaps());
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
		s.gameObject.AddComponent<SliderValueToText>().displayText = text(name + "Text", parent, "");
		return s;
	}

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
