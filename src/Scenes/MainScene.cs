using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game scene: the menu, the cameras, the managers, the level and the interface. Objects are
/// made in the order their Awake must run: the Menu before the Managers, the Managers before the rest.
/// </summary>
public static class MainScene
{
	public static void Build()
	{
		var eventSystem = SceneKit.Make("EventSystem", (Transform)null, typeof(EventSystem));
		eventSystem.tag = "EventSystem";

		BuildMenu();
		BuildCameras();
		BuildManagers();
		BuildLevel();
		BuildInterface();
		foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>()) {
			if (root.parent == null) {
				SceneKit.LinkPlaceholders(root.gameObject);
			}
		}
	}

	static T UI<T>(string name, GameObject parent) where T : Component
	{
		return SceneKit.Make(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
	}

	static void BuildMenu()
	{
		var go = SceneKit.Make("Menu", (Transform)null, typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup), typeof(Animator));
		var menu = go.AddComponent<Menu>();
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
		menu.userPanel = UI<CanvasGroup>("User", go);

		var map = SceneKit.Make("Map", go, typeof(RectTransform), typeof(Animator), typeof(CanvasGroup));
		menu.map = map.AddComponent<Map>();
	}

	static void BuildCameras()
	{
		var main = SceneKit.Make("Main Camera", (Transform)null, typeof(Camera));
		main.tag = "MainCamera";
		var camera = main.AddComponent<MainCamera>();
		camera.seekSpeedByDistance = AnimationCurve.Linear(0, 0, 10, 10);
		camera.leadOverTime = AnimationCurve.Linear(0, 0, 1, 1);
		SceneKit.Make("Listener", main, typeof(AudioListener));
		camera.reflectionCamera = SceneKit.Make("Reflection Camera", main, typeof(Camera)).GetComponent<Camera>();
		camera.screenMaterial = new Material((Shader)null);
		camera.alphaFillMaterial = new Material((Shader)null);
		SceneKit.Make("Water", (Transform)null, typeof(MeshRenderer), typeof(MeshFilter), typeof(Water)).GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);

		var ui = SceneKit.Make("Interface Camera", (Transform)null, typeof(Camera));
		ui.tag = "InterfaceCamera";
	}

	static void BuildManagers()
	{
		var go = SceneKit.Make("Managers", (Transform)null);
		go.AddComponent<Managers>();

		var holder = go.AddComponent<Holder>();
		holder.levelConfigs = new List<LevelConfig>();
		foreach (Land land in Enum.GetValues(typeof(Land))) {
			holder.levelConfigs.Add(GameAssets.LevelConfig(land.ToString()));
		}
		holder.music = new List<AudioEmitter>();
		holder.coinPrefab = GameAssets.coin;
		holder.coinIndicator = GameAssets.coinIndicator;
		holder.firePrefab = GameAssets.fire;

		go.AddComponent<Stats>();
		go.AddComponent<World>();
		go.AddComponent<PoolManager>().poolRequests = SceneKit.Asset<PoolRequests>("Pool Requests");
		go.GetComponent<PoolManager>().poolRequests.requestedPrefabs = new List<GameObject>();

		var achievements = go.AddComponent<AchievementManager>();
		achievements.achievements = new Achievement[0];
		achievements.logText = UI<Text>("Achievement Log", SceneKit.Make("Achievement Canvas", go, typeof(Canvas)));

		go.AddComponent<Kingdom>();

		var director = go.AddComponent<Director>();
		director.firstDay = GameAssets.day;
		director.firstAutumnDay = GameAssets.day;
		director.firstWinterDay = GameAssets.day;
		director.regularDays = new List<Day> { GameAssets.day };
		director.bossDays = new List<Day> { GameAssets.day };
		director.recoveryDays = new List<Day> { GameAssets.day };

		go.AddComponent<TutorialManager>();
		go.AddComponent<Game>();
		go.AddComponent<IntroSequence>();

		var unlocks = go.AddComponent<UnlockManager>();
		unlocks.unlockableOnLand = new List<Land>();
		foreach (Unlockable u in Enum.GetValues(typeof(Unlockable))) {
			unlocks.unlockableOnLand.Add(Land.One);
		}

		go.AddComponent<AudioManager>();
		go.AddComponent<Blender>().initialStack = new BlenderState[0];
		var ambient = go.AddComponent<AmbientManager>();
		ambient.forestState = GameAssets.forestState;
		ambient.ambientMixer = new UnityEngine.Audio.AudioMixer();
		go.AddComponent<PersistentManager>();
		go.AddComponent<EnemyManager>();
		go.AddComponent<TouchControls>();
	}

	static void BuildLevel()
	{
		var go = SceneKit.Make("Level", (Transform)null);
		foreach (ContentLayers layer in Enum.GetValues(typeof(ContentLayers))) {
			var child = SceneKit.Make(layer.ToString(), go);
			if (layer == ContentLayers.GameLayer) {
				child.tag = "GameLayer";
			}
		}
		var level = go.AddComponent<Level>();
		level.ground = SceneKit.Make("Ground", go, typeof(BoxCollider2D));
		level.ground.tag = "Ground";
		level.ground.GetComponent<BoxCollider2D>().size = new Vector2(1, 2);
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

		SceneKit.Make("Credits", (Transform)null, typeof(Credits));
		SceneKit.Make("Screen", (Transform)null, typeof(ScreenManager));

		var curtain = SceneKit.Make("Curtain", (Transform)null, typeof(SpriteFX));
		curtain.tag = "Curtain";
		var saveIcon = SceneKit.Make("Save Icon", (Transform)null, typeof(SpriteFX));
		saveIcon.tag = "SaveIcon";

		var bagObject = SceneKit.Make("Coin Bag", (Transform)null);
		bagObject.tag = "CoinBag";
		var bag = bagObject.AddComponent<CoinBag>();
		bag.bagCoinPrefab = GameAssets.bagCoin;
		bag.front = SceneKit.Make("Front", bagObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		bag.back = SceneKit.Make("Back", bagObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		bag.closed = SceneKit.Make("Closed", bagObject, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		bag.text = UI<Text>("Text", bagObject);

		var emitters = SceneKit.Make("Ambient Emitters", (Transform)null);
		emitters.tag = "AmbientEmitters";
	}
}
