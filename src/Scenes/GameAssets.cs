/*
 * Builds the shared assets and prefabs in code and registers each one under a Resources path.
 * Other scene builders then read them through public static fields or by path. Register runs in
 * dependency order: fonts, then the language setup that loads those fonts, then the fire, hats,
 * horse, coin and player. The other content classes register after these. The prefab builders
 * share one pattern: Prefab with components, tuned fields, Persistent with its path,
 * LinkPlaceholders, and finally RegisterResource under that path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The assets the code loads by path or links in the inspector: fonts, the language setup, and
/// placeholder prefabs (the game's components, blank art), each registered at its Resources path.
/// </summary>
public static class GameAssets
{
	public static HatPreset crownHat;
	public static HatPreset santaHat;
	public static Steed horse;
	public static Player player;
	public static Fire fire;
	public static Coin coin;
	public static SpriteRenderer coinIndicator;
	public static BagCoin bagCoin;

	public static void Register()
	{
		foreach (var font in new[] { "Kingdom", "stgotic", "KingdomMenu", "Zpix" }) {
			// The fonts go under "Fonts/" paths, the same paths FontSettings passes to
			// Resources.Load inside LanguageSetup, so they are registered first.
			EngineHost.RegisterResource("Fonts/" + font, new Font(font));
		}
		EngineHost.RegisterResource("Languages/_SETUP", LanguageSetup());

		fire = Fire();
		// The hats and the horse are built before Player, which copies these three references into
		// its fields.
		crownHat = Hat("Crown");
		santaHat = Hat("Santa");
		horse = Steed("Horse", "Prefabs/Steeds/Horse");
		coin = Coin();
		player = Player();
		// The indicator gets its tag on the prefab, so every copy made from it carries
		// "PayableHighlight".
		coinIndicator = SceneKit.Prefab("Coin Indicator", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		coinIndicator.tag = "PayableHighlight";
		bagCoin = SceneKit.Prefab("Bag Coin", typeof(SpriteRenderer), typeof(BagCoin)).GetComponent<BagCoin>();
		RulerContent.Register();
		SpecialsContent.Register();
		LandsContent.Register();
		TownContent.Register();
		DayContent.Register();
		EnemyContent.Register();
	}

	/// <summary>
	/// The layout and pace of one land: the block groups the blocks scene offers, and the code's
	/// default season starts.
	/// </summary>
	public static LevelConfig LevelConfig(string land)
	{
		// Each call makes a fresh asset named after the land, so every land gets its own config
		// object.
		var config = SceneKit.Asset<LevelConfig>("Land " + land);
		config.startingCoins = 6;
		config.autumnStart = new IntRange(10, 12);
		config.winterStart = new IntRange(20, 22);
		config.waveMultiplierTimeframe = new IntRange(0, 1);
		config.incomeMultiplier = 1f;
		config.groupCounts = new List<LevelGroupCount>();
		// One entry per LevelBlockGroup value, in enum order, each count taken from
		// BlocksScene.Count for that group.
		foreach (LevelBlockGroup group in Enum.GetValues(typeof(LevelBlockGroup))) {
			config.groupCounts.Add(new LevelGroupCount { group = group, count = BlocksScene.Count(group) });
		}
		return config;
	}

	/// <summary>
	/// A coin: the droppable with its animator and sprite, and the physical collider it lands with
	/// as its first child.
	/// </summary>
	static Coin Coin()
	{
		var go = SceneKit.Prefab("Coin", typeof(SpriteFX), typeof(Animator), typeof(CircleCollider2D), typeof(Rigidbody2D));
		go.tag = "Coin";
		go.layer = LayerMask.NameToLayer(Layers.Coins);
		// The root collider is only a trigger, so the coin's contact with the ground comes from
		// the child collider below.
		go.GetComponent<CircleCollider2D>().isTrigger = true;
		go.GetComponent<SpriteRenderer>().sprite = Blank(0.5f, 0.5f);
		// The child sits on the CollideWithGround layer with a 0.2 radius, separate from the Coins
		// layer the trigger root uses.
		var body = SceneKit.Make("Physical Collider", go, typeof(CircleCollider2D));
		body.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
		body.GetComponent<CircleCollider2D>().radius = 0.2f;
		var coin = go.AddComponent<Coin>();
		coin.moveSpeed = 4f;
		coin.moveCurve = AnimationCurve.Linear(0, 0, 1, 1);
		var persistent = go.AddComponent<Persistent>();
		// The same string serves as the Persistent path and as the resource key in
		// RegisterResource, so the object can be reloaded from the path it records.
		persistent.path = "Prefabs/Objects/Coin";
		SceneKit.LinkPlaceholders(go);
		EngineHost.RegisterResource(persistent.path, go);
		return coin;
	}

	/// <summary>
	/// The ruler: mover, wallet and hit points, with the crown and torch the rider shows, on a
	/// standard horse.
	/// </summary>
	static Player Player()
	{
		var go = SceneKit.Prefab("Player", typeof(Wallet), typeof(Damageable), typeof(Animator));
		go.tag = "Player";
		go.layer = LayerMask.NameToLayer(Layers.Player);
		// A single hit point.
		go.GetComponent<Damageable>().initialHitPoints = 1;
		var wallet = go.GetComponent<Wallet>();
		wallet.showCoinBag = true;
		var player = go.AddComponent<Player>();
		player.standardSteedPrefab = horse;
		player.crownHat = crownHat;
		player.santaHat = santaHat;
		player.keyDownThreshold = 0.3f;
		player.timeBetweenCoins = 0.2f;
		player.timeBeforeTransaction = 0.5f;
		go.GetComponent<Mover>().maxAccelerationPerFrame = 0.5f;
		SceneKit.LinkPlaceholders(go);
		var persistent = go.AddComponent<Persistent>();
		persistent.path = "Prefabs/Characters/Player";
		EngineHost.RegisterResource(persistent.path, go);
		return player;
	}

	/// <summary>
	/// A fire: its light and its glow.
	/// </summary>
	static Fire Fire()
	{
		var go = SceneKit.Prefab("Fire");
		SceneKit.Make("Light", go, typeof(Light));
		SceneKit.Make("Glow", go, typeof(SpriteRenderer));
		var fire = go.AddComponent<Fire>();
		fire.sizeToStrengthCurve = AnimationCurve.Linear(0, 0, 1, 1);
		var flame = SceneKit.Prefab("Flame", typeof(Flame)).GetComponent<Flame>();
		flame.size = new Vector2(0.25f, 0.25f);
		fire.flamePrefabs = new List<Flame> { flame };
		SceneKit.LinkPlaceholders(go);
		return fire;
	}

	static Sprite Blank(float width, float height)
	{
		return SceneKit.Blank(width, height);
	}

	static LanguageSetup LanguageSetup()
	{
		var texts = SceneKit.Asset<Texts>("English");
		texts.languageName = "English";
		texts.regularFont = FontSettings("Regular", "Fonts/Kingdom", 16);
		texts.bigTextFont = FontSettings("BigText", "Fonts/stgotic", 32);
		texts.menuFont = FontSettings("Menu", "Fonts/KingdomMenu", 16);
		MetaContent.English(texts);
		MenuContent.English(texts);

		var setup = SceneKit.Asset<LanguageSetup>("_SETUP");
		setup.defaultTexts = texts;
		setup.languages = new List<LanguageSetup.SystemLanguageMapping> {
			new LanguageSetup.SystemLanguageMapping { included = true, texts = texts, systemLanguage = SystemLanguage.English },
			MetaContent.French(texts)
		};
		return setup;
	}

	static FontSettings FontSettings(string name, string fontPath, int size)
	{
		var settings = SceneKit.Asset<FontSettings>(name);
		settings.font = Resources.Load<Font>(fontPath);
		settings.size = size;
		return settings;
	}

	static HatPreset Hat(string name)
	{
		var hat = SceneKit.Asset<HatPreset>(name);
		hat.kingSprite = SceneKit.Blank(1, 1);
		hat.queenSprite = SceneKit.Blank(1, 1);
		hat.separateSprite = SceneKit.Blank(1, 1);
		return hat;
	}

	/// <summary>
	/// A steed with its riders: the King and Queen (each with a Crown), the passenger seat and
	/// the physical collider that stands on the ground.
	/// </summary>
	public static Steed Steed(string name, string path)
	{
		// The two-by-two trigger with offset (0, 1) spans local y 0 to 2, from the feet up.
		var go = SceneKit.Prefab(name, typeof(SpriteFX), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(Animator), typeof(FixedTransform), typeof(Mover));
		go.layer = LayerMask.NameToLayer(Layers.Player);
		go.GetComponent<BoxCollider2D>().isTrigger = true;
		go.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
		go.GetComponent<BoxCollider2D>().offset = new Vector2(0, 1);
		var steed = go.AddComponent<Steed>();
		steed.walkSpeed = 1.5f;
		steed.runSpeed = 5f;
		steed.forestSpeedMultiplier = 1f;
		steed.walkStaminaRate = 0.01f;
		steed.runStaminaRate = 0.05f;
		steed.standStaminaRate = 0.02f;
		steed.eatDuration = 2f;
		steed.tiredDuration = 5f;
		steed.wellFedDuration = 10f;
		steed.rearingDuration = 1f;
		steed.rearingCooldown = 5f;
		var persistent = go.AddComponent<Persistent>();
		persistent.path = path;
		SceneKit.LinkPlaceholders(go);

		// The ground collider is one by half a unit with offset (0, 0.25), spanning local y 0 to
		// 0.5, and it sits on the CollideWithGround layer.
		var body = SceneKit.Make("PhysicalCollider", go, typeof(BoxCollider2D));
		body.tag = "PhysicalCollider";
		body.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
		body.GetComponent<BoxCollider2D>().size = new Vector2(1, 0.5f);
		body.GetComponent<BoxCollider2D>().offset = new Vector2(0, 0.25f);
		// King and Queen are built alike: a one-by-two sprite, a Crown child, and a Torch child
		// holding a FirePlaceholder.
		foreach (var rider in new[] { "King", "Queen" }) {
			var r = SceneKit.Make(rider, go, typeof(SpriteFX));
			r.GetComponent<SpriteRenderer>().sprite = SceneKit.Blank(1, 2);
			SceneKit.Make("Crown", r, typeof(SpriteFX));
			SceneKit.Make("FirePlaceholder", SceneKit.Make("Torch", r), typeof(FirePlaceholder));
		}
		SceneKit.Make("Passenger", go);
		// The path is given by the caller, so each steed is registered at the path it also records
		// in Persistent.
		EngineHost.RegisterResource(path, go);
		return steed;
	}
}
