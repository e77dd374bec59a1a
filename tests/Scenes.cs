using System;
using System.Collections.Generic;
using System.Reflection;
using GlobalMap;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EPage = MainMenuUIController.EPage;

/// <summary>
/// The scenes' part: what each scene of the game holds when it loads (its root objects, their UI hierarchy, a camera,
/// and the fields the scene sets), as the editor's scene files would create it. The game's own code does the rest.
/// <see cref="Boot"/> starts behind the licence gate; from then on every load of a scene below builds its objects.
/// </summary>
public static class Scenes
{
	/// <summary>Loads the GameLoader scene, as Preloader does once the licence is granted; the next frame builds it.</summary>
	public static void Boot()
	{
		SceneManager.sceneLoaded -= Build;
		SceneManager.sceneLoaded += Build;
		SceneManager.LoadScene("GameLoader");
	}

	/// <summary>Boots and runs frames until the main menu is up and the loading screen has gone (at most ten seconds).</summary>
	public static MainMenuUIController BootToMainMenu()
	{
		Boot();
		WaitForLoad(() => MainMenuUIController.instance != null);
		return MainMenuUIController.instance;
	}

	/// <summary>Runs frames until the loaded scene's controller is there and the loading screen has gone (at most ten seconds).</summary>
	public static void WaitForLoad(Func<bool> loaded)
	{
		for (int i = 0; i < 600 && (!loaded() || UnityEngine.Object.FindObjectOfType<LoadingScreen>() != null); i++)
		{
			FrameLoop.Step();
		}
	}

	static void Build(Scene scene, LoadSceneMode mode)
	{
		switch (scene.name)
		{
			case "GameLoader":
				GameLoader();
				break;
			case "MainMenu":
				MainMenu();
				break;
			case "GlobalMap":
				Globe();
				break;
			case "CAMP_2D":
				Camp2D();
				break;
			default:
				if (Array.Exists(HistoricalBattlesSettings.Load().scenes, battle => battle.scene == scene.name))
				{
					BattleLevel();
				}
				break;
		}
	}

	/// <summary>The boot scene: the analytics object that GameLoader keeps, and GameLoader, for a new start of the program (its once-a-session flags down, the game's random table read from its start, the game's plain singletons empty).</summary>
	public static void GameLoader()
	{
		typeof(global::GameLoader).GetField("inited", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		typeof(LevelManager).GetField("destroyInProgress", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		typeof(RandomHelper).GetField("_randomInd", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
		foreach (Type type in typeof(global::GameLoader).Assembly.GetTypes())
		{
			FieldInfo instance = type.IsGenericTypeDefinition ? null : type.GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (instance != null && !instance.IsInitOnly && !typeof(UnityEngine.Object).IsAssignableFrom(instance.FieldType))
			{
				instance.SetValue(null, null);
			}
		}
		new GameObject("GAv4").AddComponent<GoogleAnalyticsV4>();
		new GameObject("GameLoader").AddComponent<global::GameLoader>();
	}

	/// <summary>
	/// The main menu: the lobby's sound, a screen canvas with MainMenuUIController, its pages (hidden) with their buttons and each one's Back,
	/// the right panel with its buttons, the stack panel of the campaign's choices, the help button and window, the revision label, the
	/// windows layer and the lock. The menu loads the globe itself (GlobalMap, additive).
	/// </summary>
	public static MainMenuUIController MainMenu()
	{
		new GameObject("LobbySound").AddComponent<LobbySound>();
		GameObject root = Canvas("MainMenu");
		root.SetActive(false);
		MainMenuUIController menu = root.AddComponent<MainMenuUIController>();
		menu.revision = Rect("Revision", root.transform, new Vector2(-860, -520), new Vector2(200, 20)).AddComponent<Text>();
		Wire(menu, root.transform);
		menu.windowsController.gameObject.SetActive(false);
		menu.helpManager.gameObject.SetActive(false);
		((GameObject)typeof(UI.Controller<MainMenuUIController>).GetField("lockObject", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu)).SetActive(false);

		UIPage_MainMenu_RightPanel panel = menu.rightPanel;
		panel.transform.localPosition = new Vector3(760, 0, 0);
		panel.contentGO = Rect("Content", panel.transform, Vector2.zero, new Vector2(300, 600));
		Button(panel.contentGO.transform, 0, "MainMenu/NewCampaign", panel.OnNewCampaignClick);
		Button(panel.contentGO.transform, 1, "MainMenu/HistoricalBattle", panel.OnHistoricalBattleClick);
		Button(panel.contentGO.transform, 2, "MainMenu/OwnBattle", panel.OnOwnBattleClick);
		Button(panel.contentGO.transform, 3, "MainMenu/Load", panel.OnLoadClick);
		Button(panel.contentGO.transform, 4, "MainMenu/Options", panel.OnOptionsClick);
		Button(panel.contentGO.transform, 5, "MainMenu/Credits", panel.OnCreditsClick);
		Button(panel.contentGO.transform, 6, "MainMenu/Exit", panel.OnExitClick);

		MainMenuUIController.Pages pages = menu.pages;
		pages.campaignIntro = Page<UIPage_MainMenu_CampaignIntro>(root);
		Button(pages.campaignIntro, pages.campaignIntro.OnNextClick, 400, -300);
		pages.chooseWestPointAcademy = Ancestry(root, EPage.WestPointAcademy, EPage.CampaignIntro, EPage.MexicanWar, 1);
		pages.chooseMexicanWar = Ancestry(root, EPage.MexicanWar, EPage.WestPointAcademy, EPage.PeaceTime, 2);
		pages.choosePeaceTime = Ancestry(root, EPage.PeaceTime, EPage.MexicanWar, EPage.ChooseSideCampaign, 3);
		pages.chooseSideCampaign = Page<UIPage_MainMenu_ChooseSideCampaign>(root);
		pages.chooseSideCampaign.id = 4;
		Button(pages.chooseSideCampaign, pages.chooseSideCampaign.OnNorthClick, -200, 0);
		Button(pages.chooseSideCampaign, pages.chooseSideCampaign.OnSouthClick, 200, 0);
		UIPage_MainMenu_ChooseDifficultyCampaign difficulty = pages.chooseDifficultyCampaign = Page<UIPage_MainMenu_ChooseDifficultyCampaign>(root);
		difficulty.id = 5;
		difficulty.rankImage = new Image[3];
		difficulty.rankNorth = new Sprite[3];
		difficulty.rankSouth = new Sprite[3];
		UnityAction[] campaignLevels = { difficulty.OnEasyClick, difficulty.OnNormalClick, difficulty.OnHardClick };
		for (int i = 0; i < 3; i++)
		{
			difficulty.rankImage[i] = Rect("Rank" + i, difficulty.transform, new Vector2(-300 + i * 300, 200), new Vector2(64, 64)).AddComponent<Image>();
			difficulty.rankNorth[i] = Resources.Load<Sprite>("GUI/Ranks/North" + i);
			difficulty.rankSouth[i] = Resources.Load<Sprite>("GUI/Ranks/South" + i);
			Button(difficulty, campaignLevels[i], -300 + i * 300, 0);
		}
		// The no-adaptation toggles under Easy and Hard.
		difficulty.noAdaptationToggle.transform.localPosition = new Vector3(-300, -100, 0);
		difficulty.toggle.transform.localPosition = new Vector3(300, -100, 0);
		UIPage_MainMenu_TakeALead lead = pages.takeALead = Page<UIPage_MainMenu_TakeALead>(root);
		lead.northFlag = Resources.Load<Sprite>("GUI/Flags/North");
		lead.southFlag = Resources.Load<Sprite>("GUI/Flags/South");
		lead.nameField.onValueChanged.AddListener(text => lead.OnNameChanged());
		lead.nameField.transform.localPosition = new Vector3(0, -180, 0);
		((RectTransform)lead.nameField.transform).sizeDelta = ((RectTransform)Field<Text>(lead.nameField, "m_TextComponent").transform).sizeDelta = new Vector2(300, 40);
		lead.advicerToggle.transform.localPosition = new Vector3(0, -300, 0);
		lead.applyButton.transform.localPosition = new Vector3(400, -300, 0);
		lead.applyButton.onClick.AddListener(lead.OnNextClick);
		// The choices so far at the left, one under another, each hidden until it is made: the three paths' names, the side's flag and the rank.
		var stack = (StackPanel)Part(typeof(StackPanel), root.transform);
		stack.transform.localPosition = new Vector3(-760, 0, 0);
		for (int i = 1; i <= 5; i++)
		{
			GameObject choice = Field<GameObject>(stack, "choice" + i);
			choice.transform.localPosition = new Vector3(0, 300 - i * 100, 0);
			Field<Component>(stack, i <= 3 ? "choice" + i + "Text" : "choice" + i + "Image").transform.SetParent(choice.transform, false);
			choice.SetActive(false);
		}
		foreach (var (field, sprites) in new[] { ("sides", new[] { lead.southFlag, lead.northFlag }), ("ranksNorth", difficulty.rankNorth), ("rankSouth", difficulty.rankSouth) })
		{
			typeof(StackPanel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(stack, sprites);
		}
		UIPage_MainMenu_ChooseHistoricalBattle historical = pages.chooseHistoricalBattle = Page<UIPage_MainMenu_ChooseHistoricalBattle>(root);
		Template<UIPage_MainMenu_ChooseHistoricalBattle_SceneElement>(historical);
		var list = Field<ScrollRect>(historical, "scenesScroll");
		list.transform.localPosition = new Vector3(-500, 0, 0);
		list.content.sizeDelta = new Vector2(400, 100);
		list.content.gameObject.AddComponent<HorizontalLayoutGroup>();
		Scenes.Field<RectTransform>(historical, "sceneElement").gameObject.AddComponent<LayoutElement>().preferredWidth = 200;
		Field<Text>(historical, "battleDescriptionText").transform.localPosition = new Vector3(400, 200, 0);
		Field<RectTransform>(historical, "battleDescriptionPanel").localPosition = new Vector3(400, 200, 0);
		Button proceed = Field<Button>(historical, "continueButton");
		proceed.transform.localPosition = new Vector3(400, -300, 0);
		proceed.onClick.AddListener(historical.OnContinueClick);
		UIPage_MainMenu_ChooseOwnBattle own = pages.chooseOwnBattle = Page<UIPage_MainMenu_ChooseOwnBattle>(root);
		Template<UIPage_MainMenu_ChooseOwnBattle_SceneElement>(own);
		// The page copies its row as it stands: the row in the scene is shown, in a list of its own.
		RectTransform ownRow = Field<RectTransform>(own, "sceneElement");
		ownRow.gameObject.SetActive(true);
		ownRow.gameObject.AddComponent<LayoutElement>().preferredWidth = 200;
		GameObject ownList = Rect("List", own.transform, new Vector2(-500, 0), new Vector2(400, 100));
		ownList.AddComponent<HorizontalLayoutGroup>();
		ownRow.SetParent(ownList.transform, false);
		Field<Text>(own, "battleDescriptionText").transform.localPosition = new Vector3(400, 200, 0);
		Field<RectTransform>(own, "battleDescriptionPanel").localPosition = new Vector3(400, 200, 0);
		Button ownProceed = Field<Button>(own, "continueButton");
		ownProceed.transform.localPosition = new Vector3(400, -300, 0);
		ownProceed.onClick.AddListener(own.OnContinueClick);
		UIPage_MainMenu_ChooseSide side = pages.chooseSideBasic = Page<UIPage_MainMenu_ChooseSide>(root);
		Button north = Field<Button>(side, "northButton");
		north.transform.localPosition = new Vector3(-200, 0, 0);
		north.onClick.AddListener(side.OnNorthClick);
		Button south = Field<Button>(side, "southButton");
		south.transform.localPosition = new Vector3(200, 0, 0);
		south.onClick.AddListener(side.OnSouthClick);
		UI.MainMenu.ChooseDifficulty.RootController basic = pages.chooseDifficultyBasic = Page<UI.MainMenu.ChooseDifficulty.RootController>(root);
		basic.rankImage = new Image[3];
		basic.rankNorth = difficulty.rankNorth;
		basic.rankSouth = difficulty.rankSouth;
		for (int i = 0; i < 3; i++)
		{
			basic.rankImage[i] = Rect("Rank" + i, basic.transform, new Vector2(-300 + i * 300, 200), new Vector2(64, 64)).AddComponent<Image>();
		}
		UnityAction[] levels = { basic.OnEasyClick, basic.OnNormalClick, basic.OnHardClick };
		for (int i = 0; i < 3; i++)
		{
			Button(basic, levels[i], -300 + i * 300, 0);
		}
		pages.chooseCommander = Page<UIPage_MainMenu_ChooseCommander>(root);
		pages.chooseCustomScenario = Page<UIPage_MainMenu_ChooseCustomScenario>(root);
		Button(pages.chooseCustomScenario, pages.chooseCustomScenario.OnScenarioClick, -200, 0);
		Button(pages.chooseCustomScenario, pages.chooseCustomScenario.OnCustomClick, 200, 0);
		pages.load = Page<UI.MainMenu.Load.RootController>(root);
		LoadGame(pages.load.transform, pages.load.OnBack);
		pages.options = Page<UI.MainMenu.Options.RootController>(root);
		UI.Shared.Options.RootController options = Options(pages.options.transform);
		Event(options, "OnCancel").AddListener(pages.options.OnBack);
		// Default and Reload between Back and Apply.
		((RectTransform)Button(options, options.OnDefaultClick, -75, -360).transform).sizeDelta = new Vector2(140, 50);
		((RectTransform)Button(options, options.OnReloadClick, 75, -360).transform).sizeDelta = new Vector2(140, 50);
		pages.credits = Page<UIPage_MainMenu_Credits>(root);
		menu.pages = pages;
		// Each page's Back, at its lower left, unless the page has its own (the load list).
		foreach (UIPage_Base page in root.GetComponentsInChildren<UIPage_Base>(true))
		{
			if (page.GetType().GetMethod("OnBackClick") != null && page.transform.Find("OnBackClick") == null)
			{
				Button(page, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), page, "OnBackClick"), -400, -300);
			}
		}
		Button(menu, () => menu.OnHelpClick("mainmenu.html"), -800, 500).name = "helpButton";
		Help(menu.helpManager, root.transform);

		root.SetActive(true);
		return menu;
	}

	/// <summary>The help window (hidden) over the rest of the screen, as the battle's: the manager sizes its own rectangle, its backing
	/// takes the clicks under it, and its close button is at the top right.</summary>
	static void Help(HelpManager help, Transform root)
	{
		UnityEngine.Object.DestroyImmediate(Field<RectTransform>(help, "rectTransform").gameObject);
		typeof(HelpManager).GetField("rectTransform", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(help, help.transform);
		help.transform.SetParent(root, false);
		help.transform.SetAsLastSibling();
		((RectTransform)help.transform).sizeDelta = new Vector2(1200, 800);
		help.gameObject.AddComponent<Image>();
		Button close = Button(help, help.Hide, 560, 370);
		close.name = "closeButton";
		((RectTransform)close.transform).sizeDelta = new Vector2(60, 40);
	}

	/// <summary>
	/// The options screen under the parent, laid out as the battle's: the panels in the scroll view, the language, video
	/// and sound rows, the input scheme, the key buttons in four columns and the charge toggle, Back and Apply below. Each
	/// control's change previews (the volumes) and refreshes Apply, Apply applies; each dropdown's template holds its list's item.
	/// </summary>
	public static UI.Shared.Options.RootController Options(Transform parent)
	{
		var screen = (UI.Shared.Options.RootController)Part(typeof(UI.Shared.Options.RootController), parent, 3);
		((RectTransform)screen.transform).sizeDelta = new Vector2(900, 800);
		void Place(Component part, float x, float y, float width, float height)
		{
			part.transform.localPosition = new Vector3(x, y, 0);
			((RectTransform)part.transform).sizeDelta = new Vector2(width, height);
		}
		ScrollRect scroll = Field<ScrollRect>(screen, "scroll");
		Place(scroll, 0, 40, 860, 640);
		Place(scroll.viewport, 0, 0, 860, 640);
		Place(scroll.content, 0, 0, 860, 640);
		foreach (string panel in new[] { "languagePanel", "videoPanel", "soundPanel", "controlsPanel" })
		{
			Field<Component>(screen, panel).transform.SetParent(scroll.content, false);
		}
		Place(Field<Dropdown>(screen.GetComponentInChildren<UI.Shared.Options.Language>(true), "language"), 0, 280, 300, 40);
		var video = screen.GetComponentInChildren<UI.Shared.Options.Video>(true);
		Place(Field<Dropdown>(video, "resolution"), -200, 220, 300, 40);
		Place(Field<Toggle>(video, "windowToggle"), 100, 220, 40, 40);
		Place(Field<Toggle>(video, "vSyncToggle"), 200, 220, 40, 40);
		var sound = screen.GetComponentInChildren<UI.Shared.Options.Sound>(true);
		Place(Field<Slider>(sound, "music"), -200, 160, 300, 30);
		Place(Field<Slider>(sound, "sfx"), 200, 160, 300, 30);
		var controls = screen.GetComponentInChildren<UI.Shared.Options.Controls>(true);
		Place(Field<Slider>(controls, "legacyStandart"), 0, 100, 300, 30);
		UI.Shared.Options.HotKeyElement[] keys = controls.GetComponentsInChildren<UI.Shared.Options.HotKeyElement>(true);
		for (int i = 0; i < keys.Length; i++)
		{
			keys[i].gameObject.AddComponent<Image>();
			Place(keys[i], -315 + i % 4 * 210, 50 - i / 4 * 50, 200, 40);
			Place(Field<Text>(keys[i], "text"), 0, 0, 200, 40);
		}
		Place(Field<Toggle>(controls, "chargeOnRDC"), 0, -210, 40, 40);
		Place(Field<Button>(screen, "applyButton"), 250, -360, 200, 50);
		Place(Button(screen, screen.OnBackClick, 0, 0), -250, -360, 200, 50);
		Field<Slider>(sound, "music").onValueChanged.AddListener(value => sound.UpdateMusic());
		Field<Slider>(sound, "sfx").onValueChanged.AddListener(value => sound.UpdateVolume());
		foreach (Slider slider in screen.GetComponentsInChildren<Slider>(true))
		{
			slider.onValueChanged.AddListener(value => screen.UpdateChanged());
		}
		foreach (Toggle toggle in screen.GetComponentsInChildren<Toggle>(true))
		{
			toggle.onValueChanged.AddListener(value => screen.UpdateChanged());
		}
		foreach (Dropdown dropdown in screen.GetComponentsInChildren<Dropdown>(true))
		{
			dropdown.onValueChanged.AddListener(value => screen.UpdateChanged());
			Place(dropdown.captionText, 0, 0, 300, 40);
			// The list drops below the dropdown, an item a row.
			Place(dropdown.template, 0, -40, 300, 40);
			GameObject item = Rect("Item", dropdown.template, Vector2.zero, new Vector2(300, 40));
			item.AddComponent<Image>();
			item.AddComponent<Toggle>();
			Rect("Label", item.transform, Vector2.zero, new Vector2(300, 40)).AddComponent<Text>();
			dropdown.template.gameObject.SetActive(false);
		}
		Field<Button>(screen, "applyButton").onClick.AddListener(screen.OnApplyClick);
		return screen;
	}

	/// <summary>The globe behind the menu and the camp: the main camera with its camera controller and particles, the map's HUD template, and a marker for each place that the shipped battle lists and campaigns name.</summary>
	public static void Globe()
	{
		var camera = new GameObject("Main Camera") { tag = "MainCamera" };
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 100, -10);
		var controller = camera.AddComponent<GlobalMap.CameraController>();
		controller.particles = new GameObject("Particles").AddComponent<ParticleSystem>();
		controller.particles.transform.SetParent(camera.transform, false);

		GameObject map = Canvas("GlobalMap");
		map.SetActive(false);
		var root = map.AddComponent<GlobalMap.RootController>();
		root.markerHUD = (RectTransform)Part(typeof(MarkerHUD), map.transform).transform;
		root.markerHUD.gameObject.AddComponent<Animator>();
		root.markerHUD.gameObject.SetActive(false);
		HistoricalBattlesSettings historical = HistoricalBattlesSettings.Load();
		OwnBattlesSettings own = OwnBattlesSettings.Load();
		var markers = new HashSet<string>();
		foreach (HistoricalBattleSettings battle in historical != null ? historical.scenes : new HistoricalBattleSettings[0])
		{
			markers.Add(battle.sceneMarker);
		}
		foreach (OwnBattleSettings battle in own != null ? own.scenes : new OwnBattleSettings[0])
		{
			markers.Add(battle.historicalBattle[0].sceneMarker);
		}
		foreach (string side in new[] { "North", "South" })
		{
			CampaignSettings campaign = Resources.Load<CampaignSettings>("Campaign/" + side);
			foreach (CampaignSettings.Stage stage in campaign != null ? campaign.stages : new CampaignSettings.Stage[0])
			{
				markers.Add(stage.mainBattle.sceneMarker);
				foreach (Campaign.BattleSettings battle in stage.secondaryBattles)
				{
					markers.Add(battle.sceneMarker);
				}
			}
		}
		markers.Remove("");
		markers.Remove(null);
		foreach (string name in markers)
		{
			new GameObject(name).AddComponent<BattleMarker>().header = "GlobalMap/" + name;
		}
		map.SetActive(true);
	}

	/// <summary>A battle level's scene: a main camera looking down (the fixed view of its camera switcher; the free one tilts), a terrain of one patch rising gently from one edge to
	/// the other, with its collider and LOS object, the SceneLoader with the level's prefabs, which starts the battle, the battle's sound and
	/// the in-game UI on the UI root.</summary>
	public static SceneLoader BattleLevel()
	{
		var camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 600, 0);
		camera.AddComponent<Camera>();
		camera.AddComponent<PhysicsRaycaster>();
		var view = camera.AddComponent<CameraController>();
		typeof(CameraController).GetField("angle", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, 90f);
		typeof(CameraController).GetField("maxAngularSpeed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, 60f);
		view.viewChange = new AnimationCurve(new Keyframe(0, 90), new Keyframe(10, 90));
		view.offsetY = 0;
		var switcher = new GameObject("CameraSwitcher");
		switcher.SetActive(false);
		var modes = switcher.AddComponent<CameraSwitcher>();
		modes.cameraController = view;
		modes.fixedMode = new CameraSwitcher.CameraMode { viewChange = view.viewChange, offsetY = 0 };
		modes.freeMode = new CameraSwitcher.CameraMode { viewChange = new AnimationCurve(new Keyframe(0, 40), new Keyframe(10, 70)), offsetY = 300 };
		switcher.SetActive(true);
		var los = new GameObject("LOS").AddComponent<LOS>();
		los.tileSize = 62.5f * 128 / 1500;
		los.width = 16;
		los.height = 16;
		los.binary = Resources.Load<TextAsset>("Terrain/FlatLOS");
		var terrain = new GameObject("Terrain");
		var patch = new GameObject("Patch_00_00");
		patch.transform.SetParent(terrain.transform);
		patch.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(1, 1) };
		var plane = new Mesh { vertices = new[] { new Vector3(-500, 0, -500), new Vector3(-500, 10, 500), new Vector3(500, 10, 500), new Vector3(500, 0, -500) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
		patch.AddComponent<MeshFilter>().sharedMesh = plane;
		patch.AddComponent<MeshCollider>().sharedMesh = plane;
		patch.layer = LayerMask.NameToLayer("TerrainMesh");
		patch.AddComponent<TerrainPatch>();
		new GameObject("mapsigns").transform.SetParent(terrain.transform);
		var go = new GameObject("SceneLoader");
		go.SetActive(false);
		var loader = go.AddComponent<SceneLoader>();
		loader.playerPreferencesPrefab = Resources.Load<GameObject>("Prefabs/Battle/PlayerPreferences");
		loader.unitPreferencesPrefab = Resources.Load<GameObject>("Prefabs/Battle/UnitPreferences");
		loader.terrainManagerPrefab = Resources.Load<GameObject>("Prefabs/Battle/TerrainManager");
		loader.unitManagerPrefab = Resources.Load<GameObject>("Prefabs/Battle/UnitManager");
		loader.shootEffectsPrefab = Resources.Load<GameObject>("Prefabs/Battle/ShootEffects");
		loader.screenShotPrefab = Resources.Load<GameObject>("Prefabs/Battle/ScreenShot");
		loader.lordaTorUI = Resources.Load<GameObject>("GUI/Prefabs/LordaTorUI");
		go.SetActive(true);
		new GameObject("BattleSound").AddComponent<BattleSound>();
		new GameObject("IngameUI").AddComponent<IngameUIController>();
		return loader;
	}

	/// <summary>Moves the mouse onto the object and clicks it with the left button: three frames.</summary>
	public static void Click(Component target)
	{
		Click(Point(target));
	}

	/// <summary>The screen point at the fractions of the object's width and height from its lower left corner (its centre by default).</summary>
	public static Vector3 Point(Component target, float x = 0.5f, float y = 0.5f)
	{
		var rect = (RectTransform)target.transform;
		return rect.TransformPoint(new Vector3(rect.rect.xMin + rect.rect.width * x, rect.rect.yMin + rect.rect.height * y, 0));
	}

	/// <summary>Moves the mouse to the screen point and clicks there with the button (0 left, 1 right): three frames.</summary>
	public static void Click(Vector3 screen, int button = 0)
	{
		Input.SetMousePosition(screen);
		FrameLoop.Step();
		Input.SetMouseButton(button, true);
		FrameLoop.Step();
		Input.SetMouseButton(button, false);
		FrameLoop.Step();
	}

	static GameObject Canvas(string name)
	{
		GameObject root = Rect(name, null, new Vector2(960, 540), new Vector2(1920, 1080));
		root.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
		root.AddComponent<GraphicRaycaster>();
		return root;
	}

	static GameObject Rect(string name, Transform parent, Vector2 position, Vector2 size)
	{
		var go = new GameObject(name);
		RectTransform rect = go.AddComponent<RectTransform>();
		rect.SetParent(parent, false);
		rect.sizeDelta = size;
		rect.localPosition = position;
		return go;
	}

	static Button Button(Transform parent, int row, string term, UnityAction click)
	{
		GameObject go = Rect(term.Substring(term.IndexOf('/') + 1), parent, new Vector2(0, 240 - row * 60), new Vector2(260, 44));
		go.AddComponent<Image>();
		Button button = go.AddComponent<Button>();
		button.onClick.AddListener(click);
		GameObject label = Rect("Text", go.transform, Vector2.zero, new Vector2(260, 44));
		label.AddComponent<Text>();
		label.AddComponent<Localize>().mTerm = term;
		return button;
	}

	/// <summary>A button on the page at the place given, named after the handler that its click calls.</summary>
	static Button Button(Component page, UnityAction click, float x, float y)
	{
		GameObject go = Rect(click.Method.Name, page.transform, new Vector2(x, y), new Vector2(260, 44));
		go.AddComponent<Image>();
		Button button = go.AddComponent<Button>();
		button.onClick.AddListener(click);
		return button;
	}

	static T Page<T>(GameObject root) where T : Component
	{
		var page = (T)Part(typeof(T), root.transform);
		page.gameObject.SetActive(false);
		return page;
	}

	static UIPage_MainMenu_ChooseAncestry Ancestry(GameObject root, EPage present, EPage previous, EPage next, int id)
	{
		UIPage_MainMenu_ChooseAncestry page = Page<UIPage_MainMenu_ChooseAncestry>(root);
		page.presentPage = present;
		page.previousPage = previous;
		page.nextPage = next;
		page.id = id;
		UnityEngine.Object.DestroyImmediate(page.defaultElement.gameObject);
		string[] names = { "Tactics", "Strategy", "Logistics", "Artillery", "Infantry", "Cavalry", "Army", "Business", "Politics" };
		for (int choice = 2; choice >= 0; choice--)
		{
			var element = (UIPage_MainMenu_ChooseAncestry_Element)Part(typeof(UIPage_MainMenu_ChooseAncestry_Element), page.transform);
			element.transform.localPosition = new Vector3(-300 + choice * 300, 0, 0);
			element.id = id;
			element.choice = choice;
			element.commander = Path(id, choice);
			Field<Text>(element, "header").gameObject.AddComponent<Localize>().mTerm = "MainMenu/" + present + "/" + names[id * 3 + choice - 3];
			page.defaultElement = element;
		}
		return page;
	}

	/// <summary>The commander points that a choice on a campaign path page gives: each path trains other skills.</summary>
	static PlayerController.CommanderData Path(int page, int choice)
	{
		var data = new PlayerController.CommanderData();
		switch (page * 3 + choice)
		{
			case 3: data.organization = 2; data.reconnaissance = 1; break;
			case 4: data.politics = 1; data.organization = 1; data.reconnaissance = 1; break;
			case 5: data.logistics = 2; data.economy = 1; break;
			case 6: data.training = 1; data.logistics = 1; break;
			case 7: data.training = 2; break;
			case 8: data.reconnaissance = 2; break;
			case 9: data.training = 1; data.medicine = 1; break;
			case 10: data.economy = 2; break;
			case 11: data.politics = 2; break;
		}
		return data;
	}

	/// <summary>A list row template (inactive) in the field sceneElement or the one named, under the page's first scroll view or the page.</summary>
	static void Template<T>(Component page, string field = "sceneElement") where T : Component
	{
		Template(typeof(T), page, field);
	}

	static void Template(Type type, Component page, string field)
	{
		ScrollRect scroll = page.GetComponentInChildren<ScrollRect>(true);
		Transform parent = scroll != null ? (Transform)scroll.content : page.transform;
		Component row = Part(type, parent, 2);
		row.gameObject.SetActive(false);
		page.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(page, row.transform);
	}

	static UnityEvent Event(Component target, string field)
	{
		return Field<UnityEvent>(target, field);
	}

	/// <summary>A serialized field of a part, as the scene sees it.</summary>
	public static T Field<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	/// <summary>
	/// A UI part: a child object with the component, whose serialized references are filled as the scene fills them:
	/// with the component above it that has the type, else a new child object holding it (objects, controls and
	/// texts down to the seventh level of the scene, counted from the depth given, a list row's counted as a page's);
	/// events and arrays are made empty; a selection mark is hidden; a toggle is in no group; the colours that the camp's
	/// panels give their texts and images by the state shown (<see cref="Colors"/>) are set.
	/// </summary>
	public static Component Part(Type type, Transform parent, int depth = 0)
	{
		GameObject go = Rect(type.Name, parent, Vector2.zero, new Vector2(100, 100));
		Component c = go.AddComponent(type);
		if (c is Selectable && go.GetComponent<Graphic>() == null)
		{
			go.AddComponent<Image>();
		}
		Wire(c, go.transform, depth);
		return c;
	}

	/// <summary>The camp's state colours by their field's name: the normal ones opaque white, the others plainly apart.</summary>
	static readonly Dictionary<string, Color> Colors = new Dictionary<string, Color>
	{
		{ "normalTextColor", new Color(1f, 1f, 1f) },
		{ "disabledTextColor", new Color(0.9f, 0.2f, 0.2f) },
		{ "availableColor", new Color(1f, 1f, 1f) },
		{ "assignedColor", new Color(1f, 0.8f, 0.2f) },
		{ "disabledColor", new Color(0.5f, 0.5f, 0.5f) },
		{ "blockedColor", new Color(0.25f, 0.25f, 0.25f) },
	};

	static void Wire(Component c, Transform parent, int depth = 0)
	{
		for (Transform t = depth == 0 ? parent : null; t != null; t = t.parent)
		{
			depth++;
		}
		for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.FieldType == typeof(Color) && Colors.TryGetValue(f.Name, out Color color))
				{
					f.SetValue(c, color);
					continue;
				}
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.GetValue(c) != null)
				{
					continue;
				}
				Type type = f.FieldType;
				if (type == typeof(GameObject))
				{
					GameObject go = Rect(f.Name, parent, Vector2.zero, new Vector2(100, 100));
					go.SetActive(!f.Name.StartsWith("select"));
					f.SetValue(c, go);
				}
				else if (type == typeof(RectTransform))
				{
					f.SetValue(c, Rect(f.Name, parent, Vector2.zero, new Vector2(100, 100)).transform);
				}
				else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform) && type != typeof(ToggleGroup))
				{
					Component above = null;
					for (Transform up = parent; up != null && above == null; up = up.parent)
					{
						above = up.GetComponent(type);
					}
					if (above != null)
					{
						f.SetValue(c, above);
					}
					else if (depth < 7)
					{
						Component part = Part(type, parent, depth + 1);
						part.name = f.Name;
						f.SetValue(c, part);
					}
				}
				else if (type.IsArray)
				{
					f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0));
				}
				else if (type == typeof(UnityEvent))
				{
					f.SetValue(c, new UnityEvent());
				}
			}
		}
	}

	/// <summary>
	/// The army camp: Camp2DLoader with its prefabs, the camp's sounds, and a screen canvas with Camp2DUIController, its
	/// pages (hidden), windows, menu, static and camp content, the menu's and the help's buttons and the help window. The camp loads the globe itself (GlobalMap, additive).
	/// </summary>
	public static Camp2DUIController Camp2D()
	{
		var loader = new GameObject("Camp2DLoader");
		loader.SetActive(false);
		Camp2DLoader camp = loader.AddComponent<Camp2DLoader>();
		camp.playerPreferencesPrefab = Resources.Load<GameObject>("Prefabs/Camp2D/PlayerPreferences");
		camp.screenShotPrefab = Resources.Load<GameObject>("Prefabs/Camp2D/ScreenShot");
		loader.SetActive(true);
		new GameObject("CampSound").AddComponent<CampSound>();

		GameObject root = Canvas("Camp2D");
		root.SetActive(false);
		var ui = (Camp2DUIController)Part(typeof(Camp2DUIController), root.transform);
		ui.helpManager.gameObject.SetActive(false);
		Camp2DUIController.Pages pages = ui.pages;
		pages.army = CampPage<UI.Camp2D.Army.RootController>(root);
		UI.Camp2D.Army.RootController army = pages.army;
		foreach (Component hidden in new Component[] { army.brigadeInfo, army.brigadeNew, army.corpsInfo, army.corpsNew, army.divisionInfo, army.divisionNew, army.fameShop })
		{
			hidden.gameObject.SetActive(false);
			hidden.transform.localPosition = new Vector3(500, 0, 0);
		}
		Template<UI.Camp2D.Army.CorpsList.CorpsElement>(army.corpsList, "generalPrefab");
		Rows(army.corpsList, "generalPrefab", -900, 420, 150);
		GameObject newCorps = army.corpsList.GetComponentInChildren<UI.Camp2D.Army.CorpsList.NewElement>(true).gameObject;
		newCorps.AddComponent<Image>();
		newCorps.AddComponent<LayoutElement>().preferredWidth = 150;
		foreach (string offer in new[] { "Officer", "Weapon", "Gold", "Recruits" })
		{
			Template(typeof(UI.Camp2D.Army.FameShop.Element).Assembly.GetType("UI.Camp2D.Army.FameShop." + offer + "Element"), army.fameShop, offer.ToLower() + "ElementPrefab");
			Rows(army.fameShop, offer.ToLower() + "ElementPrefab", 200, 0);
		}
		Field<Button>(army.fameShop, "orderButton").onClick.AddListener(army.fameShop.OnOrderClick);
		Field<Button>(army.fameShop, "orderButton").transform.localPosition = new Vector3(0, -350, 0);
		Place(army.fameShop, "shopFreeReputation", 0, 100, 100, 40);
		Template<UI.Camp2D.Army.CorpsContent.DivisionElement>(army.corpsContent, "divisionPrefab");
		var division = army.corpsContent.GetComponentInChildren<UI.Camp2D.Army.CorpsContent.DivisionElement>(true);
		// Its header first, then its brigades and its new brigade in a row of their own, which the division orders from its start.
		Transform brigades = Rect("Brigades", division.transform, Vector2.zero, new Vector2(600, 100)).transform;
		Template<UI.Camp2D.Army.CorpsContent.BrigadeElement>(division, "brigadePrefab");
		Field<Transform>(division, "brigadePrefab").SetParent(brigades, false);
		var newBrigade = (UI.Camp2D.Army.CorpsContent.NewBrigade.RootController)Part(typeof(UI.Camp2D.Army.CorpsContent.NewBrigade.RootController), brigades, 3);
		Field<GameObject>(newBrigade, "normalState").AddComponent<UI.Camp2D.Army.CorpsContent.NewBrigade.NormalState>();
		Field<GameObject>(newBrigade, "normalState").AddComponent<Image>();
		Field<GameObject>(newBrigade, "lockedState").AddComponent<UI.Camp2D.Army.CorpsContent.NewBrigade.LockedState>();
		Field<GameObject>(newBrigade, "lockedState").AddComponent<Image>();
		Rows(army.corpsContent, "divisionPrefab", -900, 150, 600);
		// The corps' divisions share the screen's width: 600 each while they fit, all narrower alike past that.
		Field<Transform>(army.corpsContent, "divisionPrefab").GetComponent<LayoutElement>().minWidth = 0;
		((RectTransform)Field<Transform>(army.corpsContent, "divisionPrefab").parent).sizeDelta = new Vector2(1800, 100);
		Rows(division, "brigadePrefab", 0, 0, 100);
		division.gameObject.AddComponent<HorizontalLayoutGroup>();
		// A division's header, its brigades and its new brigade share its width likewise: 100 each while they fit, each one's
		// parts across its whole width.
		foreach (Component tile in new Component[] { Field<Transform>(division, "brigadePrefab"), newBrigade, division.GetComponentInChildren<UI.Camp2D.Army.CorpsContent.DivisionHeader>(true) })
		{
			LayoutElement size = tile.GetComponent<LayoutElement>() ?? tile.gameObject.AddComponent<LayoutElement>();
			size.minWidth = 0;
			size.preferredWidth = 100;
			foreach (RectTransform part in tile.transform)
			{
				part.anchorMin = new Vector2(0, part.anchorMin.y);
				part.anchorMax = new Vector2(1, part.anchorMax.y);
				part.sizeDelta = new Vector2(0, part.sizeDelta.y);
			}
		}
		typeof(UI.Camp2D.Army.CorpsContent.DivisionElement).GetField("createBrigade", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(division, newBrigade);
		Place(Field<Component>(army.corpsContent, "header"), "corpsName", 0, 70, 100, 20);
		var supply = army.corpsContent.GetComponentInChildren<UI.Camp2D.Army.CorpsContent.SupplyElement>(true);
		supply.transform.localPosition = new Vector3(300, 150, 0);
		Button(supply, supply.DecreaseMoney, -200, 0);
		Button(supply, supply.IncreaseMoney, 200, 0);
		Rename(army.corpsInfo.header, army.corpsInfo.header.OnRenameClick, army.corpsInfo.header.OnNameChanged);
		Field<Button>(army.corpsInfo.statsState.upgradePanel, "cancelButton").onClick.AddListener(army.corpsInfo.statsState.OnCancelClick);
		Field<Button>(army.corpsInfo.statsState.upgradePanel, "cancelButton").transform.localPosition = new Vector3(300, -300, 0);
		UI.Camp2D.Army.BrigadeNew.StatsState.RootController newStats = army.brigadeNew.statsState;
		Field<Slider>(newStats.soldiersPanel, "soldiersSlider").onValueChanged.AddListener(value => newStats.soldiersPanel.UpdateSoldiersText());
		SoldiersSlider(newStats.soldiersPanel, 0, 0);
		Costs(newStats.createPanel);
		Field<Button>(newStats.createPanel, "createButton").onClick.AddListener(newStats.OnCreateClick);
		Field<Button>(newStats.createPanel, "createButton").transform.localPosition = new Vector3(0, -300, 0);
		newStats.weaponPanel.transform.localPosition = new Vector3(-150, 250, 0);
		newStats.officerPanel.transform.localPosition = new Vector3(150, 250, 0);
		Button(newStats, newStats.OnCancelClick, 300, -300);
		var newHeader = army.brigadeNew.GetComponentInChildren<UI.Camp2D.Army.BrigadeNew.Header>(true);
		Rename(newHeader, newHeader.OnRenameClick, newHeader.OnNameChanged);
		var kind = Field<UI.Camp2D.Army.BrigadeNew.KindState.RootController>(army.brigadeNew, "kindState");
		UnityAction[] kinds = { kind.OnInfantryClick, kind.OnCavalryClick, kind.OnArtilleryClick, kind.OnSkirmisherClick };
		for (int i = 0; i < kinds.Length; i++)
		{
			GameObject button = Rect(kinds[i].Method.Name, kind.transform, new Vector2(-300 + i * 200, 0), new Vector2(180, 44));
			button.AddComponent<Image>();
			button.AddComponent<Button>().onClick.AddListener(kinds[i]);
		}
		Template<UI.Camp2D.Army.BrigadeNew.WeaponState.StockWeaponElement>(army.brigadeNew.weaponState, "weaponPrefab");
		Rows(army.brigadeNew.weaponState, "weaponPrefab", -300, 250);
		WeaponParts(army.brigadeNew.weaponState);
		Field<Button>(army.brigadeNew.weaponState, "applyButton").onClick.AddListener(army.brigadeNew.weaponState.OnApplyClick);
		Field<Button>(army.brigadeNew.weaponState, "applyButton").transform.localPosition = new Vector3(300, -300, 0);
		Button(army.brigadeNew.weaponState, army.brigadeNew.weaponState.OnCancelClick, 0, -300);
		Field<Button>(army.corpsNew.GetComponentInChildren<UI.Camp2D.Army.CorpsNew.StatsState.CreatePanel>(true), "createButton").onClick.AddListener(army.corpsNew.OnCreateClick);
		Field<Button>(army.corpsNew.GetComponentInChildren<UI.Camp2D.Army.CorpsNew.StatsState.CreatePanel>(true), "createButton").transform.localPosition = new Vector3(0, -300, 0);
		Part(typeof(UI.Camp2D.Army.CorpsNew.StatsState.OfficerPanel), Field<Component>(army.corpsNew, "statsState").transform).transform.localPosition = new Vector3(150, 250, 0);
		Button(Field<Component>(army.corpsNew, "statsState"), army.corpsNew.OnCancelClick, 300, -300);
		var corpsNewHeader = army.corpsNew.GetComponentInChildren<UI.Camp2D.Army.CorpsNew.Header>(true);
		Rename(corpsNewHeader, corpsNewHeader.OnRenameClick, corpsNewHeader.OnNameChanged);
		Field<Button>(army.divisionNew.GetComponentInChildren<UI.Camp2D.Army.DivisionNew.StatsState.CreatePanel>(true), "createButton").onClick.AddListener(army.divisionNew.OnCreateClick);
		Field<Button>(army.divisionNew.GetComponentInChildren<UI.Camp2D.Army.DivisionNew.StatsState.CreatePanel>(true), "createButton").transform.localPosition = new Vector3(0, -300, 0);
		army.divisionNew.statsState.officerPanel.transform.localPosition = new Vector3(150, 250, 0);
		Field<Component>(army.divisionInfo.statsState, "officerPanel").transform.localPosition = new Vector3(150, 250, 0);
		Field<Component>(army.divisionInfo.statsState, "statsPanel").transform.localPosition = new Vector3(-150, 250, 0);
		Button(army.divisionNew.statsState, army.divisionNew.OnCancelClick, 300, -300);
		army.brigadeInfo.GetComponentInChildren<UI.Camp2D.Army.BrigadeInfo.StatsState.WeaponPanel>(true).gameObject.AddComponent<MouseOver>();
		UI.Camp2D.Army.BrigadeInfo.StatsState.RootController brigadeStats = army.brigadeInfo.statsState;
		UI.Camp2D.Army.BrigadeInfo.StatsState.SoldiersPanel soldiers = brigadeStats.soldiersPanel;
		Field<Slider>(soldiers, "soldiersSlider").onValueChanged.AddListener(value => soldiers.UpdateSoldiersText());
		Toggle rookie = Field<Toggle>(soldiers, "rookieToggle"), veteran = Field<Toggle>(soldiers, "veteranToggle");
		rookie.onValueChanged.AddListener(on => { veteran.isOn = !on; soldiers.OnLevelChange(); soldiers.SetRookie(); });
		veteran.onValueChanged.AddListener(on => { rookie.isOn = !on; soldiers.OnLevelChange(); soldiers.SetRookie(); });
		SoldiersSlider(soldiers, -300, -180);
		Place(soldiers, "rookieToggle", -50, -80, 80, 40);
		Place(soldiers, "veteranToggle", 50, -80, 80, 40);
		brigadeStats.statsPanel.transform.localPosition = new Vector3(150, 0, 0);
		Costs(brigadeStats.upgradePanel);
		Field<Button>(brigadeStats.upgradePanel, "applyButton").onClick.AddListener(brigadeStats.OnApplyClick);
		Field<Button>(brigadeStats.upgradePanel, "applyButton").transform.localPosition = new Vector3(0, -300, 0);
		Field<Button>(brigadeStats.upgradePanel, "cancelButton").onClick.AddListener(brigadeStats.OnCancelClick);
		Field<Button>(brigadeStats.upgradePanel, "cancelButton").transform.localPosition = new Vector3(300, -300, 0);
		Image star = Field<Image>(brigadeStats.perkPanel, "starProgress");
		star.gameObject.AddComponent<UI.Camp2D.Army.BrigadeInfo.StatsState.UnitProgressToolTip>();
		star.transform.localPosition = new Vector3(0, 60, 0);
		((RectTransform)star.transform).sizeDelta = new Vector2(100, 10);
		brigadeStats.weaponPanel.transform.localPosition = new Vector3(-150, 250, 0);
		var officer = army.brigadeInfo.GetComponentInChildren<UI.Camp2D.Army.BrigadeInfo.StatsState.OfficerPanel>(true);
		officer.transform.localPosition = new Vector3(150, 250, 0);
		Image progress = Field<Image>(officer, "officerProgress");
		progress.gameObject.AddComponent<OfficerProgressToolip>().officerPanel = officer;
		progress.transform.localPosition = new Vector3(0, -60, 0);
		((RectTransform)progress.transform).sizeDelta = new Vector2(100, 10);
		var brigadeHeader = army.brigadeInfo.GetComponentInChildren<UI.Camp2D.Army.BrigadeInfo.Header>(true);
		Field<Button>(brigadeHeader, "deleteButon").transform.localPosition = new Vector3(0, 400, 0);
		Field<Button>(brigadeHeader, "deleteButon").onClick.AddListener(brigadeHeader.OnDismissClick);
		Button(brigadeHeader, brigadeHeader.OnStatsClick, 300, 400);
		Rename(brigadeHeader, brigadeHeader.OnRenameClick, brigadeHeader.OnNameChanged);
		var dismiss = army.brigadeInfo.GetComponentInChildren<UI.Camp2D.Army.BrigadeInfo.DismissConfirmation>(true);
		Button(dismiss, dismiss.OnOkClick, -150, -150);
		Button(dismiss, dismiss.OnCancelClick, 150, -150);
		Template<UI.Camp2D.Army.BrigadeInfo.WeaponState.StockWeaponElement>(army.brigadeInfo.weaponState, "weaponPrefab");
		Rows(army.brigadeInfo.weaponState, "weaponPrefab", -300, 250);
		WeaponParts(army.brigadeInfo.weaponState);
		Field<Button>(army.brigadeInfo.weaponState, "applyButton").transform.localPosition = new Vector3(300, -300, 0);
		Button(army.brigadeInfo.weaponState, army.brigadeInfo.weaponState.OnCancelClick, 0, -300);
		Template<UI.Camp2D.Army.BrigadeInfo.InfoState.BattleElement>(Field<Component>(army.brigadeInfo, "infoState"), "battleElement");
		Field<Button>(army.brigadeInfo.weaponState, "applyButton").onClick.AddListener(army.brigadeInfo.weaponState.OnApplyClick);
		foreach (MonoBehaviour state in army.GetComponentsInChildren<MonoBehaviour>(true))
		{
			if (state.GetType().FullName.EndsWith(".OfficerState.RootController"))
			{
				var select = (UI.Shared.SelectOfficer.RootController)Part(typeof(UI.Shared.SelectOfficer.RootController), state.transform, 2);
				Template(typeof(UI.Shared.SelectOfficer.RootController).Assembly.GetType("UI.Shared.SelectOfficer.ReserveElement"), select, "reserveOfficerPrefab");
				Template(typeof(UI.Shared.SelectOfficer.RootController).Assembly.GetType("UI.Shared.SelectOfficer.AcademyElement"), select, "academyOfficerPrefab");
				Rows(select, "reserveOfficerPrefab", -800, 0);
				Rows(select, "academyOfficerPrefab", -800, 0);
				Field<Component>(select, "currentOfficerPanel").transform.localPosition = new Vector3(-200, 0, 0);
				Button apply = Field<Button>(select, "applyButton");
				apply.interactable = false;
				apply.transform.localPosition = new Vector3(300, -300, 0);
				apply.onClick.AddListener(select.OnApplyClick);
				Button(select, select.OnCancelClick, 0, -300);
			}
		}
		ArmyPerks(army);
		UI.Camp2D.Armory.RootController armory = pages.armory = CampPage<UI.Camp2D.Armory.RootController>(root);
		Template<UI.Camp2D.Armory.ShopWeaponElement>(armory.shopPanel, "weaponPrefab");
		Template<UI.Camp2D.Armory.StockWeaponElement>(armory.armoryPanel, "weaponPrefab");
		Rows(armory.shopPanel, "weaponPrefab", -800, 100);
		Rows(armory.armoryPanel, "weaponPrefab", -800, -150);
		armory.actioPanel.transform.localPosition = new Vector3(400, 0, 0);
		Field<Button>(armory.actioPanel, "sellBuyButton").transform.localPosition = new Vector3(0, -150, 0);
		// Its weapon, the count with the slider between dec and inc, the cost and the trade's name one under another above the button.
		string[] parts = { "weaponNameText", "weaponTypeText", "countText", "countSlider", "costText", "sellBuyText" };
		for (int i = 0; i < parts.Length; i++)
		{
			Place(armory.actioPanel, parts[i], 0, 160 - i * 40, 200, 30);
		}
		Place(armory.actioPanel, "decButton", -140, 40, 40, 40);
		Place(armory.actioPanel, "incButton", 140, 40, 40, 40);
		SliderButtons(armory.actioPanel, Field<Slider>(armory.actioPanel, "countSlider"));
		Field<Slider>(armory.actioPanel, "countSlider").onValueChanged.AddListener(value => armory.actioPanel.UpdateCount());
		Field<Button>(armory.actioPanel, "sellBuyButton").onClick.AddListener(armory.actioPanel.OnSellBuyClick);
		armory.infantryButton.onClick.AddListener(armory.OnInfantryClick);
		armory.cavalryButton.onClick.AddListener(armory.OnCavalryClick);
		armory.artilleryButton.onClick.AddListener(armory.OnArtilleryClick);
		armory.skirmishersButton.onClick.AddListener(armory.OnSkirmishersClick);
		Button[] categories = { armory.infantryButton, armory.cavalryButton, armory.artilleryButton, armory.skirmishersButton };
		for (int i = 0; i < categories.Length; i++)
		{
			categories[i].transform.localPosition = new Vector3(-300 + i * 200, 350, 0);
		}
		UI.Camp2D.Barracks.RootController barracks = pages.barracks = CampPage<UI.Camp2D.Barracks.RootController>(root);
		Template<UI.Camp2D.Barracks.AcademyOfficerElement>(barracks.academyPanel, "officerPrefab");
		Template<UI.Camp2D.Barracks.ReserveOfficerElement>(barracks.reservePanel, "officerPrefab");
		Rows(barracks.academyPanel, "officerPrefab", -800, 100);
		Rows(barracks.reservePanel, "officerPrefab", -800, -150);
		barracks.actioPanel.transform.localPosition = new Vector3(400, 0, 0);
		Field<Button>(barracks.actioPanel, "sellBuyButton").transform.localPosition = new Vector3(0, -150, 0);
		Field<Button>(barracks.actioPanel, "sellBuyButton").onClick.AddListener(barracks.actioPanel.OnSellBuyClick);
		pages.career = CampPage<UI.Camp2D.Career.RootController>(root);
		var careerHeader = pages.career.GetComponentInChildren<UI.Camp2D.Career.Header>(true);
		Place(careerHeader, "genName", -200, 440, 300, 30);
		Place(careerHeader, "reputationValue", 100, 440, 100, 30);
		var battles = pages.career.GetComponentInChildren<UI.Camp2D.Career.BattleStats>(true);
		Template<UI.Camp2D.Career.BattleElement>(battles, "elementPrefab");
		Rows(battles, "elementPrefab", -600, 350, 200);
		var ribbons = (UI.Camp2D.Career.RibbonPanel)Part(typeof(UI.Camp2D.Career.RibbonPanel), pages.career.transform);
		Template<UI.Camp2D.Career.RibbonElement>(ribbons, "ribbonPrefab");
		Rows(ribbons, "ribbonPrefab", -600, 220);
		var stats = pages.career.GetComponentInChildren<UI.Camp2D.Career.CommanderStats>(true);
		string[] skills = { "Politics", "Economy", "Medicine", "Training", "Organization", "Logistics", "Reconnaissance" };
		Type[] hints = { typeof(PoliticHint), typeof(EconomicsHint), typeof(MedicineHint), typeof(TrainingHint), typeof(ArmyHint), typeof(LogisticsHint), typeof(ReconHint) };
		foreach (string skill in skills)
		{
			var element = Field<UI.Camp2D.Career.StatElement>(stats, skill.ToLower());
			element.transform.localPosition = new Vector3(-600 + Array.IndexOf(skills, skill) * 200, 0, 0);
			Field<Button>(element, "decButton").transform.localPosition = new Vector3(0, -120, 0);
			Place(element, "valueText", 0, 80, 100, 30);
			Wire(element.gameObject.AddComponent(hints[Array.IndexOf(skills, skill)]), element.transform);
			Field<Button>(element, "incButton").onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), stats, "Inc" + skill));
			Field<Button>(element, "decButton").onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), stats, "Dec" + skill));
		}
		Field<Button>(stats, "applyButton").onClick.AddListener(stats.OnApplyClick);
		Field<Button>(stats, "applyButton").transform.localPosition = new Vector3(0, -300, 0);
		// The commander's values in a row below the skills.
		Text[] values = Array.FindAll(stats.GetComponentsInChildren<Text>(true), text => text.transform.parent == stats.transform);
		for (int i = 0; i < values.Length; i++)
		{
			values[i].transform.localPosition = new Vector3(-585 + i * 130, -200, 0);
			values[i].rectTransform.sizeDelta = new Vector2(120, 40);
		}
		pages.map = CampPage<UI.Camp2D.Map.RootController>(root);
		foreach (UI.Camp2D.Map.CurrentBattleInfo.StandardReward reward in pages.map.GetComponentsInChildren<UI.Camp2D.Map.CurrentBattleInfo.StandardReward>(true))
		{
			typeof(UI.Camp2D.Map.CurrentBattleInfo.StandardReward).GetField("arrowSprites", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(reward, new[] { Resources.Load<Sprite>("GUI/Arrows/Up"), Resources.Load<Sprite>("GUI/Arrows/Down") });
		}
		var info = Field<UI.Camp2D.Map.CurrentBattleInfo.RootController>(pages.map, "currentBattleInfo");
		var crossBattle = new CrossBattleRewardElement[2];
		for (int i = 0; i < crossBattle.Length; i++)
		{
			crossBattle[i] = (CrossBattleRewardElement)Part(typeof(CrossBattleRewardElement), info.transform);
			crossBattle[i].gameObject.SetActive(false);
		}
		typeof(UI.Camp2D.Map.CurrentBattleInfo.RootController).GetField("crossBattleElements", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(info, crossBattle);
		Button(info, info.OnBattleClick, 0, -400);
		typeof(UI.Camp2D.Map.CurrentBattleInfo.Recon).GetField("flags", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pages.map.GetComponentInChildren<UI.Camp2D.Map.CurrentBattleInfo.Recon>(true), new[] { Resources.Load<Sprite>("GUI/Flags/South"), Resources.Load<Sprite>("GUI/Flags/North") });
		pages.campaignWin = CampPage<UI.Camp2D.CampaignWin.RootController>(root);
		pages.campaignLoss = CampPage<UI.Camp2D.CampaignLoss.RootController>(root);
		Button(pages.campaignWin, pages.campaignWin.OnMainMenuClick, 0, -400);
		Button(pages.campaignLoss, pages.campaignLoss.OnMainMenuClick, 0, -400);
		ui.pages = pages;
		Camp2DUIController.Windows windows = ui.windows;
		windows.battleReward = CampPage<UI.Camp2D.BattleReward.RootController>(root);
		windows.newMedal = CampPage<UI.Camp2D.NewMedal.RootController>(root);
		windows.poster = CampPage<UI.Camp2D.Poster.RootController>(root);
		Button(windows.battleReward, windows.battleReward.OnOkClick, 0, -300);
		Template<UI.Camp2D.Poster.Element>(windows.poster, "elementPrefab");
		var additional = Field<UI.Camp2D.BattleReward.AdditionalReward>(windows.battleReward, "additionalReward");
		foreach (string reward in new[] { "Weapon", "Officer", "Brigade", "Captures", "Medal", "Notification" })
		{
			Template(typeof(UI.Camp2D.BattleReward.AdditionalReward).Assembly.GetType("UI.Camp2D.BattleReward." + reward + "Element"), additional, reward.ToLower() + "ElementPrefab");
		}
		ui.windows = windows;
		CampMenu(ui.menu);
		Field<Button>(ui.staticContent.resPanel, "fameShopButton").onClick.AddListener(ui.staticContent.resPanel.OnFameShopClick);
		Field<Button>(ui.staticContent.resPanel, "fameShopButton").transform.localPosition = new Vector3(800, 480, 0);
		// The gold, recruits and reputation along the bottom right, left of the mode selector.
		Place(ui.staticContent.resPanel, "goldCountText", 350, -500, 100, 30);
		foreach (var (counter, text, x) in new[] { ("recruits", "recruitsCountText", 460), ("reputation", "reputationValue", 570) })
		{
			Place(ui.staticContent.resPanel, counter, x, -500, 100, 30);
			Place(Field<Component>(ui.staticContent.resPanel, counter), text, 0, 0, 100, 30);
		}
		ui.staticContent.modeSelector.gameObject.SetActive(false);
		ui.staticContent.battleStartPanel.gameObject.SetActive(false);
		ui.staticContent.modeSelector.transform.localPosition = ui.staticContent.battleStartPanel.transform.localPosition = new Vector3(800, -480, 0);
		foreach (Camp2DUIController.EPage page in new[] { Camp2DUIController.EPage.Army, Camp2DUIController.EPage.Armory, Camp2DUIController.EPage.Barracks, Camp2DUIController.EPage.Career })
		{
			var header = (UI.Camp2D.StaticContent.PageHeaderButton)Part(typeof(UI.Camp2D.StaticContent.PageHeaderButton), ui.staticContent.transform);
			header.name = page.ToString();
			header.transform.localPosition = new Vector3(-300 + (int)page * 200, 500, 0);
			((RectTransform)header.transform).sizeDelta = new Vector2(180, 60);
			header.gameObject.AddComponent<Image>();
			typeof(UI.Camp2D.StaticContent.PageHeaderButton).GetField("page", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(header, page);
		}
		UI.Camp2D.StaticContent.TimePanel time = root.GetComponentInChildren<UI.Camp2D.StaticContent.TimePanel>(true);
		time.rankNorth = new Sprite[3];
		time.rankSouth = new Sprite[3];
		for (int i = 0; i < 3; i++)
		{
			time.rankNorth[i] = Resources.Load<Sprite>("GUI/Ranks/North" + i);
			time.rankSouth[i] = Resources.Load<Sprite>("GUI/Ranks/South" + i);
		}
		time.difficultyLevel.gameObject.AddComponent<DifficultyHint>();
		time.difficultyLevel.transform.localPosition = new Vector3(-935, 510, 0);
		time.difficultyLevel.rectTransform.sizeDelta = new Vector2(40, 40);
		// The side's flag, the year, the date and the stage along the bottom left.
		Place(time, "sideFlag", -935, -500, 40, 40);
		Place(time, "yearText", -860, -500, 100, 30);
		Place(time, "dayAndMonthText", -740, -500, 120, 30);
		Place(time, "stageDescription", -520, -500, 300, 30);
		// The adviser: its advices, each shown by the part of the camp that it speaks of, in the advice panel above a
		// blocker; the panel's close button hides it.
		var advicer = new GameObject("AdviceManagerCamp");
		advicer.SetActive(false);
		var advices = advicer.AddComponent<AdviceManagerCamp>();
		advices.showAdvice = true;
		advices.blocker = Rect("Blocker", root.transform, Vector2.zero, new Vector2(1920, 1080));
		advices.blocker.AddComponent<Image>();
		advices.blocker.SetActive(false);
		var panel = (AdviceCampElement)Part(typeof(AdviceCampElement), root.transform);
		panel.rectTransform = (RectTransform)panel.transform;
		panel.minHeight = 60;
		GameObject close = Rect("Close", panel.transform, new Vector2(40, 40), new Vector2(30, 30));
		close.AddComponent<Image>();
		close.AddComponent<Button>().onClick.AddListener(panel.Hide);
		panel.gameObject.SetActive(false);
		ui.adviceElements = new[] { panel };
		Advice Advice(string id, string header, int priority, Component at)
		{
			var advice = new Advice { id = id, header = header, priority = priority, uiPosition = (RectTransform)at.transform };
			typeof(Advice).GetField("message", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(advice, (LocalizedString)("Advice/" + id));
			return advice;
		}
		advices.availableAdvices = new List<Advice>
		{
			Advice("checkSupply", "Supplies", 90, ui.staticContent.modeSelector),
			Advice("officerDeath", "No officer", 70, army.corpsContent),
			Advice("unitUpdate", "New skill", 50, army.corpsContent),
			Advice("generalUpdate", "The general's perk", 60, army.corpsList),
		};
		advicer.SetActive(true);
		ui.mouseHint = new UI.Controller.StandartMouseHint
		{
			textHint = Hint<MouseHint.TextHint>(root.transform),
			extendingHint = Hint<MouseHint.ExtendingHint>(root.transform),
			perkHint = Hint<MouseHint.PerkHint>(root.transform),
			medalHint = Hint<MouseHint.MedalHint>(root.transform),
		};
		// The menu opens over the pages, and the help over all; their buttons are at the top left.
		ui.menu.transform.SetParent(root.transform, false);
		UI.Camp2D.StaticContent.RootController content = ui.staticContent;
		content.menuPanel.transform.localPosition = new Vector3(-780, 500, 0);
		Button(content.menuPanel, content.menuPanel.OnMenuClick, 0, 0);
		Button(content, () => content.OnHelpClick("camp.html"), -500, 500).name = "helpButton";
		Help(ui.helpManager, root.transform);
		root.SetActive(true);
		return ui;
	}

	/// <summary>
	/// The army page's perks: the brigade's and the corps' perk panels, each with its perk window, a group of the brigade's
	/// window with a star for each tier up to its own, one of the corps' with the rank that opens it; and above the corps'
	/// perks, its commander's panel and its totals.
	/// </summary>
	static void ArmyPerks(UI.Camp2D.Army.RootController army)
	{
		UI.Camp2D.Army.BrigadeInfo.StatsState.RootController brigade = army.brigadeInfo.statsState;
		Component[] tiers = Perks(brigade.perkPanel, brigade.selectPerkWnd, typeof(UI.Camp2D.Army.BrigadeInfo.StatsState.SelectPerkElement), brigade.selectPerkWnd.OnAssignClick);
		for (int i = 0; i < tiers.Length; i++)
		{
			var group = (UI.Camp2D.Army.BrigadeInfo.StatsState.SelectPerkGroup)tiers[i];
			group.stars = new Image[i + 1];
			for (int star = 0; star <= i; star++)
			{
				group.stars[star] = Rect("Star" + star, group.transform, new Vector2(-80 - star * 40, 0), new Vector2(30, 30)).AddComponent<Image>();
			}
		}
		UI.Camp2D.Army.CorpsInfo.StatsState.RootController corps = army.corpsInfo.statsState;
		tiers = Perks(corps.perkPanel, corps.selectPerkWnd, typeof(UI.Camp2D.Army.CorpsInfo.StatsState.SelectPerkElement), corps.selectPerkWnd.OnAssignClick);
		for (int i = 0; i < tiers.Length; i++)
		{
			typeof(UI.Camp2D.Army.CorpsInfo.StatsState.SelectPerkGroup).GetField("rank", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tiers[i], Config.gameSettings.officer.minRank.corps + i);
			Field<Image>(tiers[i], "rankImg").transform.localPosition = new Vector3(-100, 0, 0);
		}
		Part(typeof(UI.Camp2D.Army.CorpsInfo.StatsState.OfficerPanel), corps.transform).transform.localPosition = new Vector3(150, 250, 0);
		Part(typeof(UI.Camp2D.Army.CorpsInfo.StatsState.StatsPanel), corps.transform).transform.localPosition = new Vector3(-150, 250, 0);
	}

	/// <summary>
	/// A perk panel's three slots side by side, and below it its perk window (hidden): a group a tier, one under another,
	/// each with its row of perks (the template hidden, its copies side by side), and Assign under them. Returns the groups.
	/// </summary>
	static Component[] Perks(Component panel, Component window, Type element, UnityAction assign)
	{
		FieldInfo slots = panel.GetType().GetField("elements", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		FieldInfo groups = window.GetType().GetField("groups", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		Array slot = Array.CreateInstance(slots.FieldType.GetElementType(), 3);
		var group = (Component[])Array.CreateInstance(groups.FieldType.GetElementType(), 3);
		panel.transform.localPosition = new Vector3(-300, 30, 0);
		window.transform.localPosition = new Vector3(-400, -200, 0);
		for (int i = 0; i < 3; i++)
		{
			Component part = Part(slots.FieldType.GetElementType(), panel.transform, 2);
			part.transform.localPosition = new Vector3(-100 + i * 100, 0, 0);
			slot.SetValue(part, i);
			group[i] = Part(groups.FieldType.GetElementType(), window.transform, 2);
			Component perk = Part(element, Rect("Perks", group[i].transform, Vector2.zero, new Vector2(100, 100)).transform, 2);
			perk.gameObject.SetActive(false);
			group[i].GetType().GetField("elementPrefab", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(group[i], perk.transform);
			Rows(group[i], "elementPrefab", 0, 100 - i * 100, 100);
		}
		slots.SetValue(panel, slot);
		groups.SetValue(window, group);
		Button button = Field<Button>(window, "assignButton");
		button.transform.localPosition = new Vector3(0, -200, 0);
		button.onClick.AddListener(assign);
		window.gameObject.SetActive(false);
		return group;
	}

	/// <summary>
	/// The camp menu (hidden): its normal panel's buttons one under another, its save, load and options panels, each
	/// panel's Back to the normal one. The save panel (hidden) holds the save list, which shows and hides the panel as it
	/// opens and closes: the new save's name field above the saved rows, which stand side by side, Save, Delete (off until a
	/// saved row is picked) and Back apart below them, and its saved notification (hidden).
	/// </summary>
	static void CampMenu(UI.Camp2D.Menu.RootController menu)
	{
		UI.Camp2D.Menu.Normal.RootController normal = menu.normalState;
		UnityAction[] clicks = { normal.OnSaveClick, normal.OnLoadClick, normal.OnOptionsClick, normal.OnExitClick, normal.OnBackClick };
		for (int i = 0; i < clicks.Length; i++)
		{
			Button(normal, clicks[i], -600, 160 - i * 80);
		}
		var save = (UI.Shared.SaveGame.RootController)Part(typeof(UI.Shared.SaveGame.RootController), menu.saveState.transform, 2);
		Event(save, "OnBack").AddListener(menu.saveState.OnBackClick);
		Field<UI.Shared.SaveGame.Notification>(save, "notification").gameObject.SetActive(false);
		ScrollRect saves = Field<ScrollRect>(save, "scroll");
		saves.content.sizeDelta = new Vector2(800, 100);
		saves.content.gameObject.AddComponent<HorizontalLayoutGroup>();
		Template<UI.Shared.SaveGame.SlotElement>(save, "slotPrefab");
		Field<RectTransform>(save, "slotPrefab").gameObject.AddComponent<Image>();
		Field<RectTransform>(save, "slotPrefab").gameObject.AddComponent<LayoutElement>().preferredWidth = 200;
		var slot = Field<UI.Shared.SaveGame.NewElement>(save, "newElement");
		slot.gameObject.AddComponent<Image>();
		((RectTransform)slot.transform).sizeDelta = new Vector2(200, 100);
		slot.transform.localPosition = new Vector3(0, 150, 0);
		save.saveButton.transform.localPosition = new Vector3(300, -300, 0);
		save.saveButton.onClick.AddListener(save.OnSaveClick);
		Button delete = Field<Button>(save, "deleteButton");
		delete.transform.localPosition = new Vector3(0, -300, 0);
		delete.onClick.AddListener(save.OnDeleteClick);
		delete.interactable = false;
		Button(save, save.OnBackClick, -300, -300);
		Field<InputField>(slot, "nameInput").onValueChanged.AddListener(text => slot.OnNameChanged());
		Field<InputField>(slot, "nameInput").onEndEdit.AddListener(text => slot.OnEndEdit());
		LoadGame(menu.loadState.transform, menu.loadState.OnBackClick, 2);
		Event(Options(menu.optionsState.transform), "OnCancel").AddListener(menu.optionsState.OnBackClick);
		foreach (Component state in new Component[] { menu.normalState, menu.saveState, menu.loadState, menu.optionsState, menu })
		{
			state.gameObject.SetActive(false);
		}
	}

	/// <summary>The shared load list under the parent: its rows side by side, its tabs, Load and Delete joined and side by side
	/// above them, Load and Delete off until a row is picked; its Back button, and its Back calls the action given.</summary>
	static void LoadGame(Transform parent, UnityAction back, int depth = 0)
	{
		var load = (UI.Shared.LoadGame.RootController)Part(typeof(UI.Shared.LoadGame.RootController), parent, depth);
		Event(load, "OnBack").AddListener(back);
		Template<UI.Shared.LoadGame.SlotElement>(load, "slotPrefab");
		ScrollRect saves = Field<ScrollRect>(load, "scroll");
		saves.content.sizeDelta = new Vector2(600, 100);
		saves.content.gameObject.AddComponent<HorizontalLayoutGroup>();
		Field<RectTransform>(load, "slotPrefab").gameObject.AddComponent<LayoutElement>().preferredWidth = 200;
		UnityAction[] tabs = { load.OnCampaignClick, load.OnHistoricalClick, load.OnCustomClick, load.OnLoadClick, load.OnDeleteClick };
		string[] buttons = { "campaignButton", "historicalButton", "customButton", "loadButton", "deleteButton" };
		for (int i = 0; i < buttons.Length; i++)
		{
			Button button = Field<Button>(load, buttons[i]);
			button.transform.localPosition = new Vector3(-300 + i * 200, 400, 0);
			button.onClick.AddListener(tabs[i]);
			button.interactable = i < 3;
		}
		Button(load, load.OnBackClick, -400, -300);
	}

	/// <summary>A unit's name in the header: its input field on the name's own object (which the rename selects), the rename
	/// button (the header's own, or one named after its handler) left of it, and the edit's end renaming the unit.</summary>
	static void Rename(Component header, UnityAction click, UnityAction changed)
	{
		Button rename = (Button)header.GetType().GetField("renameButton", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(header);
		if (rename == null)
		{
			rename = Button(header, click, 0, 0);
		}
		else
		{
			rename.onClick.AddListener(click);
		}
		var name = header.GetComponentInChildren<UI.Camp2D.Army.UnitNameInput>(true);
		UnityEngine.Object.DestroyImmediate(Field<InputField>(name, "inputField").gameObject);
		name.gameObject.AddComponent<Image>();
		InputField input = name.gameObject.AddComponent<InputField>();
		Wire(input, name.transform);
		typeof(UI.Camp2D.Army.UnitNameInput).GetField("inputField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(name, input);
		Event(name, "onChanged").AddListener(changed);
		name.transform.localPosition = new Vector3(-200, 400, 0);
		rename.transform.localPosition = new Vector3(-400, 400, 0);
	}

	/// <summary>A mouse hint of the camp (hidden): the controller shows its own rectangle at the mouse, it takes no clicks, and
	/// its text wraps at 300.</summary>
	static T Hint<T>(Transform parent) where T : Component
	{
		GameObject go = Rect(typeof(T).Name, parent, Vector2.zero, new Vector2(300, 60));
		go.SetActive(false);
		T hint = go.AddComponent<T>();
		typeof(T).GetField("rectTransform")?.SetValue(hint, go.transform);
		typeof(T).GetField("maxWidth", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(hint, 300f);
		go.AddComponent<CanvasGroup>().blocksRaycasts = false;
		Wire(hint, go.transform);
		return hint;
	}

	/// <summary>Sets the list at the place given and lays its rows (copies of the template in the field), each as wide as given
	/// whatever their number and taking the pointer over its whole width, side by side from there.</summary>
	static void Rows(Component list, string template, float x, float y, float width = 120)
	{
		list.transform.localPosition = new Vector3(x, y, 0);
		Transform row = Field<Transform>(list, template);
		LayoutElement size = row.gameObject.AddComponent<LayoutElement>();
		size.minWidth = size.preferredWidth = width;
		if (row.GetComponent<Graphic>() == null)
		{
			row.gameObject.AddComponent<Image>();
		}
		var rows = (RectTransform)row.parent;
		if (rows.GetComponent<HorizontalLayoutGroup>() == null)
		{
			rows.gameObject.AddComponent<HorizontalLayoutGroup>();
			rows.pivot = new Vector2(0, 0.5f);
			rows.sizeDelta = new Vector2(6 * width, 100);
		}
	}

	/// <summary>Sets the panel's part in the field at the place given, of the size given.</summary>
	static void Place(Component panel, string field, float x, float y, float width, float height)
	{
		var rect = (RectTransform)Field<Component>(panel, field).transform;
		rect.localPosition = new Vector3(x, y, 0);
		rect.sizeDelta = new Vector2(width, height);
	}

	/// <summary>A brigade page's weapon list: the current weapon's panel, the count and the cost side by side below its rows,
	/// under the corps' tiles.</summary>
	static void WeaponParts(Component weapons)
	{
		Place(weapons, "currentWeaponPanel", -150, -220, 100, 80);
		Place(weapons, "weaponCount", 0, -220, 100, 40);
		Place(weapons, "weaponCost", 150, -220, 100, 40);
	}

	/// <summary>A brigade page's soldiers panel at the place given: its slider counts whole guns (a battery's) or soldiers, its
	/// dec and inc buttons are either side of it, and its count, maximum, label and kind image above it.</summary>
	static void SoldiersSlider(Component panel, float x, float y)
	{
		panel.transform.localPosition = new Vector3(x, y, 0);
		Slider slider = Field<Slider>(panel, "soldiersSlider");
		slider.wholeNumbers = true;
		Place(panel, "decButton", -80, 0, 40, 40);
		Place(panel, "incButton", 80, 0, 40, 40);
		SliderButtons(panel, slider);
		Place(panel, "soldiersCountText", -60, 65, 80, 20);
		Place(panel, "maxCountText", 60, 65, 80, 20);
		Place(panel, "soldiersLabel", 0, 90, 200, 20);
		Place(panel, "kindImage", 0, 130, 40, 40);
	}

	/// <summary>A brigade page's cost in gold, the horse for a cavalry's and the cost in recruits, side by side above its button.</summary>
	static void Costs(Component panel)
	{
		Place(panel, "createCostGold", -100, -200, 100, 40);
		Place(panel, "horseIcon", 0, -200, 40, 40);
		Place(panel, "createCostRecruits", 100, -200, 100, 40);
	}

	/// <summary>The panel's dec and inc buttons step the slider down and up by one, a hold repeating.</summary>
	static void SliderButtons(Component panel, Slider slider)
	{
		foreach (string button in new[] { "decButton", "incButton" })
		{
			var step = Field<Button>(panel, button).gameObject.AddComponent<UI.Element.SliderButton>();
			typeof(UI.Element.SliderButton).GetField("slider", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(step, slider);
			typeof(UI.Element.SliderButton).GetField("deltaValue", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(step, button == "decButton" ? -1f : 1f);
		}
	}

	static T CampPage<T>(GameObject root) where T : Component
	{
		var page = (T)Part(typeof(T), root.transform);
		page.gameObject.SetActive(false);
		return page;
	}
}
