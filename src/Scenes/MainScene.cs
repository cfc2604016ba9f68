/*
 * Builds the main game scene in code. It is driven by Build, whose call order decides creation
 * order. Each builder makes its objects, then wires them into component fields and button
 * listeners. Managers sit under one "Game" object, and level configs, unlock lands and prefabs are
 * filled from enum values and GameAssets. BuildMenu is public because LoaderScene calls it. It
 * also creates the EventSystem that the host's "type" command reads through EventSystem.current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game scene: the cameras, the managers, the level and the interface. Objects are made in
/// the order their Awake must run: the Managers before the rest. The menu and its event system are
/// built into the loader scene (BuildMenu), since the loader's engagement screen opens the menu's
/// user panel before this scene loads, and Game.Init reads Menu.instance.
/// </summary>
public static class MainScene
{
	public static void Build()
	{
		// BuildCameras runs before BuildManagers, so the tagged main camera exists before any
		// manager is created.
		BuildCameras();
		LandsContent.BuildCredits();
		BuildManagers();
		BuildLevel();
		BuildInterface();
		// Music and the debug tools are linked only after the managers, level and interface they
		// refer to exist.
		DayContent.LinkMusic();
		DebugContent.Build();
		LandsContent.BuildMainScene();
		// Placeholder linking comes last, so it sees every object the steps above created.
		SceneKit.LinkScenePlaceholders();
	}

	static T UI<T>(string name, GameObject parent) where T : Component
	{
		// Shared shape of most interface elements: a RectTransform plus one component, returned as
		// that component.
		return SceneKit.Make(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
	}

	public static void BuildMenu()
	{
		var eventSystem = SceneKit.Make("EventSystem", (Transform)null, typeof(EventSystem));
		// This is the only EventSystem built in the code shown; the host's "type" command finds
		// the selected input field through EventSystem.current.
		eventSystem.tag = "EventSystem";

		var go = SceneKit.Make("Menu", (Transform)null, typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup), typeof(Animator));
		var menu = go.AddComponent<Menu>();
		menu.menuMusic = DayContent.menuTrack;
		menu.pattern = UI<Image>("Pattern", go);
		menu.pattern.material = new Material((Shader)null);
		menu.emblem = UI<Image>("Emblem", go);
		menu.shine = UI<Image>("Shine", go);
		menu.shieldDecoration = UI<Image>("Shield Decoration", go);
		menu.shieldAntlers = UI<Image>("Shield Antlers", go);
		menu.shieldCandles = UI<Image>("Shield Candles", go);
		menu.shieldCrown = UI<Image>("Shield Crown", go);
		menu.dayCounter = UI<Text>("Day Counter", go);
		menu.continueButton = UI<Button>("Continue", go);
		menu.saveAndQuitButton = UI<Button>("Save And Quit", go);
		menu.switchPlayerButton = UI<Button>("Switch Player", go);
		menu.leaderboardsButton = UI<Button>("Leaderboards", go);
		menu.achievementsButton = UI<Button>("Achievements", go);
		menu.mapButton = UI<Button>("Map Button", go);
		menu.googlePlayIcon = UI<RectTransform>("Google Play Icon", go);
		menu.loadTestButtons = UI<RectTransform>("Load Test Buttons", go);
		menu.usernameText = SceneKit.Make("Username", go, typeof(RectTransform), typeof(LocalizedText)).GetComponent<LocalizedText>();

		menu.optionsPanel = UI<CanvasGroup>("Options", go);
		var options = menu.optionsPanel.gameObject;
		menu.soundVolume = UI<Text>("Sound Volume", options);
		menu.musicVolume = UI<Text>("Music Volume", options);
		menu.zoom = UI<Text>("Zoom", options);
		menu.zoomButtonLeft = UI<Button>("Zoom Left", options);
		menu.zoomButtonRight = UI<Button>("Zoom Right", options);
		menu.fullScreenToggle = UI<Toggle>("Full Screen", options);
		menu.blazonOption = UI<RectTransform>("Blazon", options);
		menu.blazonInput = UI<InputField>("Blazon Input", menu.blazonOption.gameObject);
		menu.confirmNewGamePanel = UI<CanvasGroup>("Confirm New Game", go);
		// Main menu buttons run down in 40-unit steps: New Game at y -40, Map -80, Credits -120,
		// Options -160, Save And Quit -200.
		LandsContent.MenuButton("New Game", go, 0, -40, "menuNewGame").onClick.AddListener(menu.OnButtonNewGame);
		// This overload takes an existing button (mapButton from above) instead of a name, so the
		// button referenced by menu fields is the one positioned and wired here.
		LandsContent.MenuButton(menu.mapButton, 0, -80).onClick.AddListener(menu.OnButtonMap);
		LandsContent.MenuButton("Credits", go, 0, -120, "menuCredits").onClick.AddListener(menu.OnButtonCreditsPlay);
		LandsContent.MenuButton("Yes", menu.confirmNewGamePanel.gameObject, -20, -300, "menuYes").onClick.AddListener(menu.OnButtonNewGameConfirmed);
		LandsContent.MenuButton("No", menu.confirmNewGamePanel.gameObject, 20, -300, "menuNo").onClick.AddListener(menu.OnButtonHideCurrentPanel);
		menu.userPanel = UI<CanvasGroup>("User", go);

		MetaContent.Options(menu);
		MetaContent.Button("Options Button", go, 0, -160).onClick.AddListener(menu.OnButtonOptions);
		MetaContent.Button("Previous Language", options, -40, 0).onClick.AddListener(menu.OnButtonPreviousLanguage);
		MetaContent.Button("Next Language", options, 40, 0).onClick.AddListener(menu.OnButtonNextLanguage);
		MetaContent.Button("Sound Down", options, -40, -40).onClick.AddListener(menu.OnButtonSoundDown);
		MetaContent.Button("Sound Up", options, 40, -40).onClick.AddListener(menu.OnButtonSoundUp);
		MetaContent.Button("Music Down", options, -40, -80).onClick.AddListener(menu.OnButtonMusicDown);
		MetaContent.Button("Music Up", options, 40, -80).onClick.AddListener(menu.OnButtonMusicUp);
		menu.zoomButtonLeft.onClick.AddListener(menu.OnButtonZoomDown);
		menu.zoomButtonRight.onClick.AddListener(menu.OnButtonZoomUp);
		menu.fullScreenToggle.onValueChanged.AddListener(menu.OnToggleFullScreen);
		MetaContent.Button("Set Blazon", menu.blazonOption.gameObject, 40, 0).onClick.AddListener(menu.OnButtonSetBlazon);
		menu.switchPlayerButton.onClick.AddListener(menu.OnButtonSwitchPlayer);
		menu.leaderboardsButton.onClick.AddListener(menu.OnButtonLeaderboards);
		menu.achievementsButton.onClick.AddListener(menu.OnButtonAchievements);
		var map = SceneKit.Make("Map", go, typeof(RectTransform), typeof(Animator), typeof(CanvasGroup));
		// The map shows alone after a game ends, while the menu's group is switched off.
		map.GetComponent<CanvasGroup>().ignoreParentGroups = true;
		menu.map = map.AddComponent<Map>();
		LandsContent.BuildMap(menu.map);
		menu.continueButton.onClick.AddListener(menu.OnButtonContinue);
		LandsContent.MenuButton(menu.saveAndQuitButton, 0, -200).onClick.AddListener(menu.OnButtonSaveAndQuit);
		LandsContent.MenuButton("Back", options, 0, -240, "menuBack").onClick.AddListener(menu.OnButtonHideCurrentPanel);
		// The Load A button is added and wired before its container is deactivated, so it exists
		// but stays hidden until something reactivates the container.
		LandsContent.MenuButton("Load A", menu.loadTestButtons.gameObject, 0, -240).onClick.AddListener(menu.OnButtonLoadA);
		menu.loadTestButtons.gameObject.SetActive(false);
		// The map's back and action buttons are stored in Map fields as well as wired, so Map code
		// can reach them; Previous Land is only wired.
		menu.map.backButton = LandsContent.MenuButton("Back", map, -100, -150, "menuBack");
		menu.map.backButton.onClick.AddListener(menu.map.OnButtonBack);
		menu.map.actionButton = LandsContent.MenuButton("Action", map, 0, -150, "menuNewGame");
		menu.map.actionButton.onClick.AddListener(menu.map.OnButtonAction);
		menu.map.nextLandButton = LandsContent.MenuButton("Next Land", map, 300, 150);
		menu.map.nextLandButton.onClick.AddListener(menu.map.OnButtonNextLand);
		LandsContent.MenuButton("Previous Land", map, -300, 150).onClick.AddListener(menu.map.OnButtonPreviousLand);
	}

	static void BuildCameras()
	{
		var main = SceneKit.Make("Main Camera", (Transform)null, typeof(Camera));
		main.tag = "MainCamera";
		var camera = main.AddComponent<MainCamera>();
		DayContent.SetUp(camera);
		SceneKit.Make("Listener", main, typeof(AudioListener));
		camera.reflectionCamera = SceneKit.Make("Reflection Camera", main, typeof(Camera)).GetComponent<Camera>();
		camera.screenMaterial = new Material((Shader)null);
		camera.alphaFillMaterial = new Material((Shader)null);
		DayContent.BuildSky(main);
		// The water is a root object, not a child of the camera, and gets its own material.
		SceneKit.Make("Water", (Transform)null, typeof(MeshRenderer), typeof(MeshFilter), typeof(Water)).GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);

		var ui = SceneKit.Make("Interface Camera", (Transform)null, typeof(Camera));
		ui.tag = "InterfaceCamera";
	}

	static void BuildManagers()
	{
		// Game is a child of Managers, and every manager component below is added to that one Game
		// object.
		var go = SceneKit.Make("Game", SceneKit.Make("Managers", (Transform)null, typeof(Managers)));
		// The persistence mode applies to the whole Game object that carries all the managers.
		go.AddComponent<Persistent>().mode = PersistMode.RestoreExisting;

		var holder = go.AddComponent<Holder>();
		holder.levelConfigs = new List<LevelConfig>();
		// One config per Land value, in enum order, each named after the land's ToString.
		foreach (Land land in Enum.GetValues(typeof(Land))) {
			holder.levelConfigs.Add(GameAssets.LevelConfig(land.ToString()));
		}
		DayContent.SetUp(holder);
		holder.coinPrefab = GameAssets.coin;
		holder.coinIndicator = GameAssets.coinIndicator;
		holder.firePrefab = GameAssets.fire;
		SpecialsContent.LinkHolder(holder);

		go.AddComponent<Stats>();
		go.AddComponent<World>();
		go.AddComponent<PoolManager>().poolRequests = SceneKit.Asset<PoolRequests>("Pool Requests");
		// The request list is filled on the asset assigned just above, read back through
		// GetComponent.
		go.GetComponent<PoolManager>().poolRequests.requestedPrefabs = new List<GameObject>();

		var achievements = go.AddComponent<AchievementManager>();
		// An empty array, so the achievement manager starts with no achievements defined.
		achievements.achievements = new Achievement[0];
		achievements.logText = UI<Text>("Achievement Log", SceneKit.Make("Achievement Canvas", go, typeof(Canvas)));

		go.AddComponent<Kingdom>();

		DayContent.SetUp(go.AddComponent<Director>());

		go.AddComponent<TutorialManager>();
		go.AddComponent<Game>();
		go.AddComponent<IntroSequence>();
		MenuContent.Managers(go);

		var unlocks = go.AddComponent<UnlockManager>();
		unlocks.unlockableOnLand = new List<Land>();
		foreach (Unlockable u in Enum.GetValues(typeof(Unlockable))) {
			// Every unlockable is assigned Land.One, one entry per Unlockable value in enum order.
			unlocks.unlockableOnLand.Add(Land.One);
		}

		go.AddComponent<AudioManager>();
		DayContent.SetUp(go.AddComponent<Blender>());
		DayContent.SetUp(go.AddComponent<AmbientManager>());
		go.AddComponent<PersistentManager>();
		EnemyContent.SetUp(go.AddComponent<EnemyManager>());
		RulerContent.Touch(go.AddComponent<TouchControls>());
		TownContent.LinkManagers(go);
		MetaContent.Managers(go);
	}

	static void BuildLevel()
	{
		var go = SceneKit.Make("Level", (Transform)null);
		// One child per ContentLayers value, named after it; only the GameLayer child is tagged.
		foreach (ContentLayers layer in Enum.GetValues(typeof(ContentLayers))) {
			var child = SceneKit.Make(layer.ToString(), go);
			if (layer == ContentLayers.GameLayer) {
				child.tag = "GameLayer";
			}
		}
		var level = go.AddComponent<Level>();
		level.ground = SceneKit.Make("Ground", go, typeof(BoxCollider2D));
		level.ground.tag = "Ground";
		// Width 1000 with offset (0, -1) makes the ground span x -500 to 500 and y -2 to 0, so its
		// top surface is at y = 0.
		level.ground.GetComponent<BoxCollider2D>().size = new Vector2(1000, 2);
		level.ground.GetComponent<BoxCollider2D>().offset = new Vector2(0, -1);
		level.scatterableObjects = new List<ScatteredObject>();
	}

	static void BuildInterface()
	{
		var overlayObject = SceneKit.Make("Interface Overlay", (Transform)null, typeof(Canvas));
		var overlay = overlayObject.AddComponent<InterfaceOverlay>();
		overlay.vignette = SceneKit.Make("Vignette", overlayObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		overlay.dayCounter = UI<Text>("Day Counter", overlayObject);
		overlay.gameOverDays = UI<Text>("Game Over Days", overlayObject);
		overlay.gameOverText = SceneKit.Make("Game Over Text", overlayObject, typeof(RectTransform), typeof(LocalizedText)).GetComponent<Text>();
		overlay.gameOverDaysPanel = UI<Image>("Game Over Days Panel", overlayObject);
		overlay.watermark = UI<Text>("Watermark", overlayObject);

		var hints = SceneKit.Make("Touch Hints", (Transform)null, typeof(RectTransform), typeof(Canvas));
		var touchHints = hints.AddComponent<TouchHints>();
		touchHints.crosshair = UI<RectTransform>("Crosshair", hints);
		touchHints.left = SceneKit.Make("Left", hints, typeof(Animator)).GetComponent<Animator>();
		touchHints.leftRun = SceneKit.Make("Left Run", hints, typeof(Animator)).GetComponent<Animator>();
		touchHints.right = SceneKit.Make("Right", hints, typeof(Animator)).GetComponent<Animator>();
		touchHints.rightRun = SceneKit.Make("Right Run", hints, typeof(Animator)).GetComponent<Animator>();

		SceneKit.Make("Screen", (Transform)null, typeof(ScreenManager));

		var curtain = SceneKit.Make("Curtain", (Transform)null, typeof(SpriteFX));
		// Each of these tags (Curtain, SaveIcon, CoinBag, AmbientEmitters) is given to a single
		// object here; a lookup through Require.UniqueGameObjectWithTag would throw if a second
		// object took the same tag.
		curtain.tag = "Curtain";
		var saveIcon = SceneKit.Make("Save Icon", (Transform)null, typeof(SpriteFX));
		saveIcon.tag = "SaveIcon";

		var bagObject = SceneKit.Make("Coin Bag", (Transform)null);
		bagObject.tag = "CoinBag";
		var bag = bagObject.AddComponent<CoinBag>();
		// The bag's coin prefab is the one GameAssets.Register built, so Register must have run
		// before this scene is built.
		bag.bagCoinPrefab = GameAssets.bagCoin;
		bag.front = SceneKit.Make("Front", bagObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		bag.back = SceneKit.Make("Back", bagObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		bag.closed = SceneKit.Make("Closed", bagObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		bag.text = UI<Text>("Text", bagObject);

		var emitters = SceneKit.Make("Ambient Emitters", (Transform)null);
		emitters.tag = "AmbientEmitters";
	}
}
