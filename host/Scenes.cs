// Part of the host, which plays the Unity engine's part: one builder per scene name, in build order.
// Each builder makes only the objects the scripts find by name or tag and the serialized fields they read.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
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
		button("QuitButton", c, "Quit", menu.closeGame);
		menu.equipmentPanel = panel("EquipmentPanel", c);

		// J6: a background battle around the look point; J14: level bundles.
		MainMenuEnvironment env = obj("MainMenuEnvironment", null, typeof(MainMenuEnvironment)).GetComponent<MainMenuEnvironment>();
		env.environmentGenerator = generator();
		env.unitManager = obj("UnitManager", null, typeof(UnitManager)).GetComponent<UnitManager>();
		env.environmentLookPoint = obj("EnvironmentLookPoint", null);
		env.environmentLookPoint.transform.position = new Vector3(150f, 0f, 150f);
		LevelBundlesPanel bundles = panel("LevelBundlesPanel", c).AddComponent<LevelBundlesPanel>();
		bundles.scrollView = ui("BundleScrollView", bundles.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
		bundles.scrollViewContent = ui("Content", bundles.scrollView.transform).GetComponent<RectTransform>();
		bundles.notExpandedSprite = Assets.sprite("NotExpanded");
		bundles.expandedSprite = Assets.sprite("Expanded");
		bundles.targetPrefab = Resources.Load<GameObject>("Prefabs/TargetPoint");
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
			GameObject row = ui("LevelRow", null);
			row.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 30f);
			button("LevelButton", row.transform, "", null);
			return row;
		});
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
	}

	static void customBattleRuntime()
	{
		Camera cam = camera("Main Camera", new Vector3(150f, 20f, 130f), new Vector3(30f, 0f, 0f));
		Transform c = battleUI();
		TimeController time = GameObject.Find("TimeController").GetComponent<TimeController>();
		PauseMenu pause = c.Find("PauseMenu").GetComponent<PauseMenu>();
		UnitManager units = obj("UnitManager", null, typeof(UnitManager)).GetComponent<UnitManager>();
		GameStatePanel state = panel("GameStatePanel", c).AddComponent<GameStatePanel>();
		state.blueAmountText = text("BlueAmountText", state.transform, "");
		state.redAmountText = text("RedAmountText", state.transform, "");

		EndGamePanel end = ui("EndGamePanel", null, typeof(EndGamePanel)).GetComponent<EndGamePanel>();
		end.unitManager = units;
		end.timeController = time;
		end.pauseMenu = pause;
		end.background = panel("EndGameBackground", end.transform).GetComponent<Image>();
		end.resultText = text("ResultText", end.background.transform, "");
		end.backgroundPauseMenu = panel("EndGameMenu", end.transform).GetComponent<Image>();
		button("BackToMenuButton", end.backgroundPauseMenu.transform, "Back to menu", () => SceneManager.LoadScene("MainMenu"));
		button("ReturnToEditorButton", end.backgroundPauseMenu.transform, "Return to editor", end.loadCustomBattleEditor);
		end.redWinColor = Color.red;
		end.blueWinColor = Color.blue;
		end.goodColor = Color.green;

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

	static void campaignLevelSelection()
	{
	}

	static void campaignLevel(int level)
	{
	}

	// ---- endless arena ----

	/// <summary>The parts every battle scene needs: TimeController, CursorController, and on the canvas the HUD
	/// (crosshair, pickup notices, bow crosshair, key notice, reload bar, siege notice) and the PauseMenu with its
	/// panel and SpectateHUD prefab. Returns the canvas.</summary>
	public static Transform battleUI()
	{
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
		hud.keyNotice = panel("KeyNotice", hud.transform);
		text("KeyNoticeText", hud.keyNotice.transform, "You picked up the key!");
		hud.reloadBackground = panel("ReloadBackground", hud.transform);
		hud.reloadProgress = panel("ReloadProgress", hud.reloadBackground.transform).GetComponent<Image>();
		hud.siegeNoticeBackground = panel("SiegeNotice", hud.transform);
		hud.siegeNoticeText = text("SiegeNoticeText", hud.siegeNoticeBackground.transform, "");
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
		hud.pauseSprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
		hud.continueSprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
		hud.timeScaleSlider = ui("TimeScaleSlider", hud.toolbar.transform, typeof(Slider)).GetComponent<Slider>();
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
		Mesh ground = new Mesh { vertices = new[] { new Vector3(-40, 0, -40), new Vector3(-40, 0, 40), new Vector3(40, 0, 40), new Vector3(40, 0, -40) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
		floor.GetComponent<MeshFilter>().sharedMesh = ground;
		floor.GetComponent<MeshCollider>().sharedMesh = ground;
		arena.arenaObject = floor;
		arena.possibleUnitPointsMeshFilter = points("FanPoints", arena.transform, 120, 32f, 4f, 16f);
		arena.possibleFlagPointsMeshFilter = points("FlagPoints", arena.transform, 40, 36f, 20f, 45f);
		arena.characterFanAmount = 30;
		arena.flagAmount = 12;
		arena.confettiAmount = 20;
		arena.characterFanMaterials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
		arena.flagMaterials = arena.characterFanMaterials;
		arena.characterFanPrefabs = Engine.asset(() => new[] { obj("Fan", null, typeof(MeshFilter), typeof(MeshRenderer)), fanWaving() });
		arena.flagPrefabs = Engine.asset(() => new[] { flag() });
		arena.confetti_red = Engine.asset(() => obj("Confetti_Red", null, typeof(ParticleSystem)));
		arena.confetti_blue = Engine.asset(() => obj("Confetti_Blue", null, typeof(ParticleSystem)));
		arena.spawnPoints = new GameObject[4];
		for (int i = 0; i < 4; i++)
		{
			arena.spawnPoints[i] = obj("SpawnPoint" + (i + 1), arena.transform);
			arena.spawnPoints[i].transform.position = Quaternion.Euler(0f, 90f * i, 0f) * new Vector3(0f, 0.1f, 20f);
		}
		obj("GladiatorArenaAmbience", null, typeof(AudioSource), typeof(AudioChorusFilter), typeof(GladiatorArenaAmbience)).GetComponent<AudioSource>().clip = Assets.clip("Crowd", 60f);
		obj("UnitManager", null, typeof(UnitManager));
		GameObject player = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Character"), new Vector3(0f, 0.1f, 0f), Quaternion.identity);
		player.name = "Character";
		// The variants differ in how much the player can take: Light 200, Medium 100, Hard 50 health.
		string variant = SceneManager.GetActiveScene().name;
		player.GetComponent<HealthComponent>().maxHealth = variant.EndsWith("Light") ? 200f : variant.EndsWith("Medium") ? 100f : 50f;
		Assets.arm(player, Assets.sword());
		Transform c = battleUI();
		GladiatorArenaScreen screen = ui("GladiatorArenaScreen", c, typeof(GladiatorArenaScreen)).GetComponent<GladiatorArenaScreen>();
		screen.backgroundImage = panel("ScorePanel", screen.transform).GetComponent<Image>();
		screen.scoreText = text("ScoreText", screen.backgroundImage.transform, "");
		screen.newHighscoreImage = panel("NewHighscore", screen.backgroundImage.transform).GetComponent<Image>();
		text("NewHighscoreText", screen.newHighscoreImage.transform, "New highscore!");
		screen.dedicatedPauseMenu = panel("ArenaMenu", screen.transform).GetComponent<Image>();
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
		cheer.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.3f), new Keyframe(1f, 0f)));
		Animation a = fan.GetComponent<Animation>();
		a.clip = cheer;
		a.AddClip(cheer, "Cheer");
		a.enabled = false;
		return fan;
	}

	static GameObject flag()
	{
		GameObject pole = obj("Flag", null, typeof(MeshRenderer));
		obj("Cloth", pole.transform, typeof(MeshFilter), typeof(MeshRenderer));
		return pole;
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
